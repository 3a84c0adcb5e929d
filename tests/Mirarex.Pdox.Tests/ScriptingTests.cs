/*
 * Tests the document interpreters in Mirarex.Pdox.Scripting, mostly through DocTypes.X.FromText
 * and ToText. For PDO they cover reading values, blocks, lists, comments, nameless, conditional
 * and scripted-effect blocks, syntax errors with their codes and positions, writing, and round
 * trips. They also cover the tree query and edit helpers, CSV reading under its options and the
 * errors those options cause, line files, and the StringWindow cursor.
 */
using System;
using System.IO;
using System.Linq;
using Mirarex.Common.IO;
using Mirarex.Pdox.Scripting;
using Mirarex.Pdox.Scripting.Csv;
using Mirarex.Pdox.Scripting.Pdo;
using Xunit;
using CsvErrors = Mirarex.Pdox.Scripting.Csv.ErrorCodes;
using Range = Mirarex.Pdox.Scripting.Range;
using PdoErrors = Mirarex.Pdox.Scripting.Pdo.ErrorCodes;

namespace Mirarex.Pdox.Tests
{
	public class PdoReadingTests
	{
		[Fact]
		public void ReadsValuesBlocksListsCommentsAndSpecialBlocks()
		{
			var doc = DocTypes.Pdo.FromText(
				"a = b # note\r\n" +
				"title = \"Two words\"\r\n" +
				"block = { x = 1 list = { p q r } }\r\n" +
				"{ y = 2 }\r\n" +
				"[[cond] z = 3 ]\r\n" +
				"effects = { $EFFECT$ }\r\n");

			var a = doc.CoerceElement("a");
			Assert.Equal("b", a.CoerceString());
			Assert.Equal(new Range(0, 1, 1, 5, 1, 6), new Range(a));
			// The comment text keeps the space after '#'.
			Assert.Equal(" note", doc.Children().OfType<CommentNode>().Single().Comment);

			var title = doc.CoerceElement("title");
			Assert.Equal("Two words", title.CoerceString());
			Assert.True(title.HadQuotes());
			Assert.Equal(2, title.StartLine);

			var block = doc.CoerceElement("block");
			Assert.Equal("1", block.CoerceElement("x").CoerceString());
			Assert.Equal(new[] { "p", "q", "r" }, block.CoerceElement("list").GetListValues());
			// Bare words in a block become elements marked as list items.
			Assert.True(block.CoerceElement("list").Elements().First().IsListItem());

			var nameless = doc.Elements().Single(e => e.IsNamelessNode());
			Assert.Equal("2", nameless.CoerceElement("y").CoerceString());

			// "[[cond] z = 3 ]" is read as an element named special-conditional, holding
			// conditional-name and conditional-body children.
			var conditional = doc.CoerceElement("special-conditional");
			Assert.Equal("cond", conditional.CoerceElement("conditional-name").CoerceString());
			Assert.Equal("3", conditional.CoerceElement("conditional-body").CoerceElement("z").CoerceString());

			// A $...$ word inside a block becomes a childless element tagged with the
			// scripted-effect metadata.
			var effect = doc.CoerceElement("effects").CoerceElement("$EFFECT$");
			Assert.Contains(PdoDocument.PdoEu4ScriptedEffectBlock, effect.Metadata);
			Assert.False(effect.HasChildren);
		}

		[Fact]
		public void ReadsComparisonsAsAssignmentsAndEscapedQuotes()
		{
			// >= and < are read like '=', and only the right-hand value is asserted.
			// Backslash-escaped quotes come back as plain quotes.
			var doc = DocTypes.Pdo.FromText("limit = { age >= 16 size < 3 } text = \"say \\\"hi\\\"\"");
			var limit = doc.CoerceElement("limit");
			Assert.Equal("16", limit.CoerceElement("age").CoerceString());
			Assert.Equal("3", limit.CoerceElement("size").CoerceString());
			Assert.Equal("say \"hi\"", doc.CoerceElement("text").CoerceString());
		}

		[Fact]
		public void ScriptedEffectAtTheEndOfTheFileIsABlock()
		{
			// The effect is still recognised with no closing block or newline after it, and ToText
			// writes it back.
			var doc = DocTypes.Pdo.FromText("a = b\r\n$EFFECT$");
			Assert.Contains(PdoDocument.PdoEu4ScriptedEffectBlock, doc.CoerceElement("$EFFECT$").Metadata);
			Assert.Contains("$EFFECT$", DocTypes.Pdo.ToText(doc));
		}

		/// <summary>
		/// Each case gives the expected code and start line and column. Errors found only at the
		/// end of the input, such as an unclosed brace or "a b", report -1 for both.
		/// </summary>
		[Theory]
		[InlineData("a = b }", PdoErrors.UnexpectedClosingBracket, 1, 7)]
		[InlineData("a = { b = c", PdoErrors.ExpectedClosingBracket, -1, -1)]
		[InlineData("a = { b c = d }", PdoErrors.ExpectedLiteral, 1, 11)]
		[InlineData("a b", PdoErrors.ExpectedClosingBracket, -1, -1)]
		[InlineData("a = }", PdoErrors.ExpectedLiteralOrOpenBracket, 1, 5)]
		[InlineData("a = \"open", PdoErrors.ExpectedDoubleQuote, 1, 6)]
		[InlineData("a = b\nc = ?", PdoErrors.InvalidChar, 2, 5)]
		[InlineData("a", PdoErrors.UnexpectedEndOfFile, 1, 1)]
		[InlineData("a = { x = 1 b c }", PdoErrors.ExpectedEqualsSign, 1, 15)]
		public void SyntaxErrorsComeAsParseExceptions(string text, string code, int line, int column)
		{
			var ex = Assert.Throws<ParseException>(() => DocTypes.Pdo.FromText(text));
			Assert.Equal(code, ex.ErrorCode);
			Assert.Equal(line, ex.Range.StartLine);
			Assert.Equal(column, ex.Range.StartColumn);
			Assert.False(string.IsNullOrEmpty(ex.Message));
			// Besides the position, the exception names the interpreter instance and the document
			// format that failed.
			Assert.Same(DocTypes.Pdo, ex.Interpreter);
			Assert.Equal(PdoDocument.DocType, ex.Format);
		}

		[Fact]
		public void SmartQuotesGetTheirOwnMessage()
		{
			// The text uses typographic quotes U+201C and U+201D.
			var ex = Assert.Throws<ParseException>(() => DocTypes.Pdo.FromText("a = \u201cb\u201d"));
			Assert.StartsWith("Invalid smart-quote character", ex.Message);
		}

		[Fact]
		public void AreasHackAcceptsValuesWithoutEqualsBesideAColor()
		{
			const string areas = "my_area = { color = { 1 2 3 } 10 11 12 }\r\nsingle_area = { color = { 4 5 6 } 13 }";
			// The plain interpreter rejects bare values next to an assignment in one block.
			Assert.Throws<ParseException>(() => DocTypes.Pdo.FromText(areas));

			// With the areas hack, each block becomes a list root of its bare values, while color
			// stays its own child list.
			var doc = DocTypes.PdoWithEu4AreasHack.FromText(areas);
			var area = doc.CoerceElement("my_area");
			Assert.True(area.IsListRoot());
			Assert.Equal(new[] { "10", "11", "12" }, area.GetListValues());
			Assert.Equal(new[] { "1", "2", "3" }, area.CoerceElement("color").GetListValues());
			Assert.Equal(new[] { "13" }, doc.CoerceElement("single_area").GetListValues());

			// The hack only applies beside color. Without it the same shape is still an
			// ExpectedEqualsSign error.
			var withoutColor = Assert.Throws<ParseException>(() => DocTypes.PdoWithEu4AreasHack.FromText("area = { x = 1 2 3 }"));
			Assert.Equal(PdoErrors.ExpectedEqualsSign, withoutColor.ErrorCode);
		}
	}

	public class PdoWritingTests
	{
		[Fact]
		public void WrittenTreeReadsBackEqual()
		{
			const string text = "# head\r\na = b\r\nname = \"Two words\"\r\nblock = { x = 1 list = { p q } empty = { } inner = { y = \"\" } }\r\n{ z = 2 }";
			var doc = DocTypes.Pdo.FromText(text);
			var written = DocTypes.Pdo.ToText(doc);
			// A value with a space keeps its quotes, and a short list is written on one line.
			Assert.Contains("name = \"Two words\"", written);
			Assert.Contains("list = { p q }", written);
			// DeepEquals compares the whole tree read back from the written text.
			Assert.True(doc.DeepEquals(DocTypes.Pdo.FromText(written)));

			var file = FilePath.Create(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt"));
			try
			{
				DocTypes.Pdo.Save(file, doc);
				var read = DocTypes.Pdo.FromFile(file);
				Assert.True(doc.DeepEquals(read));
				// A document read from a file records that file as its Source.
				Assert.Equal(file, read.Source);
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void SpecialFormsAreWrittenAsTheyWereRead()
		{
			var lines = new[] { "list = { \"two words\" w }", "{ u v }", "{ }", "[[cond]", "\tz = 3", "]", "$EFFECT$" };
			// Splitting on newline characters and dropping empties shows each form comes back
			// exactly, with the conditional body on its own tab-indented line.
			Assert.Equal(lines, DocTypes.Pdo.ToText(DocTypes.Pdo.FromText(string.Join("\r\n", lines))).Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries));

			var areas = DocTypes.PdoWithEu4AreasHack;
			Assert.StartsWith("area = { color = { 1 2 3 } 10 11 }", areas.ToText(areas.FromText("area = { color = { 1 2 3 } 10 11 }")));

			var doc = new Document();
			// Both \n and \r\n split a comment, so each line gets its own '#' line.
			doc.Add(new CommentNode("one\ntwo\r\nthree"));
			Assert.Equal(new[] { "# one", "# two", "# three" }, DocTypes.Pdo.ToText(doc).Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
		}

		[Fact]
		public void QuotesFollowTheValueAndTheQuoteStatus()
		{
			var element = new ElementNode("key", "plain_value-1.5");
			var doc = new Document();
			doc.Add(element);
			// Letters, digits, underscore, hyphen and dot need no quotes. The line ends in
			// Environment.NewLine.
			Assert.Equal("key = plain_value-1.5\r\n".Replace("\r\n", Environment.NewLine), DocTypes.Pdo.ToText(doc));

			element.SetQuoteStatus(true);
			Assert.Contains("key = \"plain_value-1.5\"", DocTypes.Pdo.ToText(doc));
			element.SetQuoteStatus(false);
			Assert.False(element.HadQuotes());

			// Inner quotes are dropped from the written value rather than escaped.
			element.SetText("has \"inner\" quotes");
			Assert.Contains("key = \"has inner quotes\"", DocTypes.Pdo.ToText(doc));
		}
	}

	public class TreeTests
	{
		[Fact]
		public void QueriesAndEditsTheTree()
		{
			var doc = DocTypes.Pdo.FromText("a = 1 b = { c = 2 c = 3 } list = { x y }");
			var b = doc.CoerceElement("b");
			// Elements(name) returns every duplicate key, in document order.
			Assert.Equal(new[] { "2", "3" }, b.Elements("c").Select(e => e.CoerceString()));
			Assert.Equal("3", b.Element(e => e.CoerceString() == "3").CoerceString());
			// Element returns null for a missing key, while CoerceElement throws
			// KeyNotFoundException. CoerceString on a block throws InvalidOperationException.
			Assert.Null(doc.Element("missing"));
			Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => doc.CoerceElement("missing"));
			Assert.Throws<InvalidOperationException>(() => b.CoerceString());
			Assert.Same(doc, b.Parent);

			// SetText turns the block into a value element, and the value reads back trimmed.
			b.SetText(" new ");
			Assert.True(b.IsValueElement);
			Assert.Equal("new", b.CoerceString());

			var list = doc.CoerceElement("list");
			// Item2 of each list tuple is the item's text.
			Assert.Equal(new[] { "x", "y" }, list.GetListItems().Select(t => t.Item2));
			Assert.Empty(b.GetListValuesOrEmpty());
			// GetListValues throws on a non-list, while GetListValuesOrEmpty gives an empty
			// result.
			Assert.Throws<InvalidOperationException>(() => b.GetListValues());

			// An ElementNode cannot be given a Document as its child.
			Assert.Throws<InvalidOperationException>(() => new ElementNode("x", new Document()));
		}
	}

	public class CsvTests
	{
		private static CsvInterpreterOptions Options()
		{
			// Semicolon-separated, three columns, '#' comments, and lines longer than three
			// columns allowed.
			return new CsvInterpreterOptions { ColumnCount = 3, ColumnSeperator = ";", CommentSymbol = "#", AllowExtraColumns = true };
		}

		[Fact]
		public void ReadsHeaderEntriesCommentsAndEmptyLines()
		{
			var options = Options();
			options.SetIgnoredColumns(new[] { 1 });
			// The node order is Options, then Header, then a Comment for "#note;x;y", an
			// EmptyLine, and finally the Entry.
			var doc = DocTypes.Csv(options).FromText("key;english;french\r\n#note;x;y\r\n\r\nHELLO;Hello;Bonjour;extra\r\n");

			Assert.Equal("Options", ((ElementNode)doc[0]).Name);
			var header = doc.CoerceElement("Header");
			Assert.Equal("english", header.CoerceElement("1").CoerceString());
			Assert.Equal("Comment", ((ElementNode)doc[2]).Name);
			Assert.Equal("EmptyLine", ((ElementNode)doc[3]).Name);
			var entry = doc.CoerceElement("Entry");
			// Column 1 is ignored, and the fourth value "extra" is absent because
			// IncludeExtraColumns is not set here.
			Assert.Equal(new[] { "0", "2" }, entry.Elements().Select(e => e.Name));
			Assert.Equal("Bonjour", entry.CoerceElement("2").CoerceString());
			Assert.Equal(4, entry.StartLine);
			Assert.Equal(new Range(45, 4, 13, 52, 4, 20), new Range(entry.CoerceElement("2")));
		}

		[Fact]
		public void ColumnsAndLinesThatBreakTheOptionsAreErrors()
		{
			var tooFew = Assert.Throws<ParseException>(() => DocTypes.Csv(Options()).FromText("a;b;c\r\nx;y\r\n"));
			Assert.Equal(CsvErrors.IncorrectColumnCount, tooFew.ErrorCode);
			Assert.Equal(2, tooFew.Range.StartLine);
			Assert.Equal(CsvDocument.DocType, tooFew.Format);

			// These options set no separator, and commas split "a,b,c" into too many columns. The
			// " " line counts as empty.
			var strict = new CsvInterpreterOptions { ColumnCount = 2, HasHeader = false, EmptyLinesAllowed = false };
			Assert.Equal(CsvErrors.IncorrectColumnCount, Assert.Throws<ParseException>(() => DocTypes.Csv(strict).FromText("a,b,c")).ErrorCode);
			Assert.Equal(CsvErrors.IllegalEmptyLine, Assert.Throws<ParseException>(() => DocTypes.Csv(strict).FromText("a,b\r\n \r\n")).ErrorCode);
			// An empty text fails when a header is expected.
			Assert.Equal(CsvErrors.HeaderExpected, Assert.Throws<ParseException>(() => DocTypes.Csv(Options()).FromText("")).ErrorCode);

			var comments = new CsvInterpreterOptions { ColumnCount = 3, CommentSymbol = "#", AllowCommentLine = true };
			var doc = DocTypes.Csv(comments).FromText("a,b,c\r\n# short comment\r\n");
			// With AllowCommentLine, a comment line shorter than ColumnCount is stored as an
			// EmptyLine node. The three-column comment in the first test gave a Comment node.
			Assert.Equal("EmptyLine", ((ElementNode)doc[2]).Name);
		}

		[Fact]
		public void OptionsGoToAndFromAnElementNodeAndFreezeOnUse()
		{
			var options = Options();
			options.IncludeExtraColumns = true;
			options.SetIgnoredColumns(new[] { 0, 2 });
			// The options go to an element node, through PDO text, and back.
			var node = DocTypes.Pdo.FromText(DocTypes.Pdo.ToText(options.ToElementNode())).CoerceElement("Options");
			var read = CsvInterpreterOptions.FromElementNode(node);

			Assert.Equal(3, read.ColumnCount);
			Assert.Equal(";", read.ColumnSeperator);
			Assert.Equal("#", read.CommentSymbol);
			// HasHeader and EmptyLinesAllowed come back true without ever being set.
			Assert.True(read.AllowExtraColumns && read.IncludeExtraColumns && read.HasHeader && read.EmptyLinesAllowed);
			Assert.Equal(new[] { 0, 2 }, read.IgnoredColumns);

			// Building an interpreter freezes the options, and every setter then throws.
			DocTypes.Csv(read);
			Assert.True(read.Frozen);
			Assert.Throws<InvalidOperationException>(() => read.ColumnCount = 4);
			Assert.Throws<InvalidOperationException>(() => read.SetIgnoredColumns(new int[0]));
		}
	}

	public class LineFileTests
	{
		[Fact]
		public void EachNonBlankLineIsAnElement()
		{
			// Blank and whitespace-only lines are dropped. Each element's name is the whole line,
			// '=' included.
			var doc = DocTypes.LineFile.FromText("first line\r\n\r\n  \nsecond=x\n");
			Assert.Equal(new[] { "first line", "second=x" }, doc.Elements().Select(e => e.Name));
			Assert.Equal("line-file", DocTypes.LineFile.Format);
		}
	}

	public class StringWindowTests
	{
		[Fact]
		public void ReadsUntilMovesAndMakesSubWindows()
		{
			// Index 3, length 14 covers exactly "key=value;rest", stopping before ']'.
			var window = new StringWindow("xx[key=value;rest]yy").SubWindow(3, 14);
			Assert.Equal(14, window.Length);
			// ReadUntil returns the text before the delimiter and leaves the delimiter current, so
			// the next character is 'v'.
			Assert.Equal("key", window.ReadUntil('='));
			Assert.Equal('v', window.PeekNext());
			Assert.False(window.MoveIfNextIs("vx"));
			Assert.True(window.MoveIfNextIs("val"));
			Assert.Equal("ue", window.ReadUntil(";"));
			// After "ue", ';' is current, so 'r' is next. The predicate form then steps over 'e'.
			Assert.True(window.MoveIfNextIs('r'));
			Assert.True(window.MoveIfNextIs(char.IsLetter));
			// With no '!', reading stops at the window's end and never reaches "]yy".
			Assert.Equal("st", window.ReadUntil('!'));
			Assert.False(window.CanMoveForward);

			var digits = new StringWindow("12ab");
			Assert.Equal("12", digits.ReadUntil(c => !char.IsDigit(c)));
			// A new window reads from its first character, and reading stops with the non-digit
			// current.
			Assert.Equal('a', digits.Current);
			Assert.Equal("b", digits.ReadUntil(c => false));
			Assert.Equal("ab", new StringWindow("ab;").ReadUntil(c => c == ';'));
		}
	}
}
