/*
 * Parses delimited text into a Document tree according to a frozen set of CsvInterpreterOptions.
 * The options themselves are added as the first node, followed by an optional Header node and then
 * one node per input line: Entry, renamed Comment when the first cell starts with the comment
 * symbol, or EmptyLine. ToParts reads and splits each line, checks its column count and records
 * index, line and column ranges for every cell. Parse errors get this interpreter and the partial
 * document attached before being rethrown. Save writes only text nodes.
 */
using System;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using Mirarex.Common.IO;


namespace Mirarex.Pdox.Scripting.Csv
{
	/// <summary>
	/// A standard CSV file.
	/// </summary>
	public sealed class  CsvDocument : DocumentInterpreter
	{
		/// <summary>
		/// Represents a substring of a line and its range.
		/// </summary>
		private struct Text
		{
			/// <summary>
			/// The value of the text.
			/// </summary>
			public string Value;

			/// <summary>
			/// The range of the string.
			/// </summary>
			public Range Range;
		}

        public const string DocType = "CSV-file-0";

		private readonly CsvInterpreterOptions options;
		
		#region Constructors
		public CsvDocument(CsvInterpreterOptions options)
		{
			// Freezing the caller's options makes them read-only from here on, so later setter
			// calls on that same object throw; the parse relies on settings not changing between
			// lines.
			options.Freeze();
			this.options = options;
		}
		#endregion

		#region Properties
		public override string Format
		{
			get { return DocType; }
		}

		public CsvInterpreterOptions Options
		{
			get { return options; }
		}

		/// <summary>
		/// Separator array for string.Split, built on the first ToParts call from ColumnSeperator;
		/// since the options are frozen it never needs rebuilding.
		/// </summary>
		private string[] sep;
		#endregion

		#region Methods
		public override Document FromTextReader(TextReader textReader)
		{
			var doc         = new Document();
			try {
				return InternalFromTextReader(textReader, doc);
			} catch (ParseException ex)
			{
				// Attaching this interpreter and the partly built document lets the error report
				// show what had been parsed before the failure.
				ex.AttachParserInfo(this, doc);
				throw;
			}
		}

		private Document InternalFromTextReader(TextReader textReader, Document ret)
		{
			var reader = new LineInfoTextReader(textReader);

			#region File Options
			// Add file options
			ret.Add(options.ToElementNode());
			#endregion

			#region Check for header
			// Check for header
			Text[] parts;
			if (options.HasHeader)
			{
				parts = ToParts(reader);
				// A null result means the input was empty; a zero-length result means the first
				// line was blank, or was a comment line with the wrong column count, so there is
				// no header either way.
				if (parts == null || parts.Length == 0)
					throw new ParseException("Header expected.", ErrorCodes.HeaderExpected,
					                         new Range(0, 1, 1, reader.Index, reader.Line, reader.Column));
				ret.Add(ParseHeader(parts));
			}
			#endregion

			while ((parts = ToParts(reader)) != null)
			{
				if (parts.Length == 0)
				{
					var blankNode = new ElementNode("EmptyLine");									
					// ReadLine has already moved past the blank line, so the start position is
					// taken as two characters and one line back from the reader's current
					// position.
					blankNode.SetStartingPosition(reader.Index-2, reader.Line-1, 1);
					blankNode.SetEndingPosition(reader.Index, reader.Line, reader.Column);
					ret.Add(blankNode);
					continue;
				}

				var node = new ElementNode("Entry");
				node.SetStartingPosition(parts[0].Range.StartIndex, parts[0].Range.StartLine, parts[0].Range.StartColumn);
				node.SetEndingPosition(parts[parts.Length - 1].Range.EndIndex, parts[parts.Length - 1].Range.EndLine, parts[parts.Length - 1].Range.EndColumn);

				for (int i = 0; i < parts.Length; i++)
				{
					// Skipped columns keep their numbering, because element names use the original
					// index i; with column 1 ignored, a three-column line yields elements 0 and 2.
					if (options.IgnoredColumns.Contains(i)) continue;

					var element = new ElementNode(i.ToString());
					var textNode = new TextNode(parts[i].Value);

					parts[i].Range.ApplyTo(element);
					parts[i].Range.ApplyTo(textNode);

					element.Add(textNode);
					node.Add(element);
				}

				ret.Add(node);
				// Only the first cell is checked, so a comment symbol in a later cell leaves the
				// line an Entry.
				if (!string.IsNullOrEmpty(options.CommentSymbol) && parts[0].Value.StartsWith(options.CommentSymbol)) node.Name = "Comment";
			}

			return ret;
		}


		private static ElementNode ParseHeader(Text[] parts)
		{
			var ret = new ElementNode("Header");

			ret.SetStartingPosition(0, 1, 1);
			int end = parts.Last().Range.EndIndex;
			ret.SetEndingPosition(end, 1, end+1);

			for (int i = 0; i < parts.Length; i++)
			{
				var element = new ElementNode(i.ToString());
				var textNode = new TextNode(parts[i].Value);
				
				var range = parts[i].Range;
				range.ApplyTo(element);
				range.ApplyTo(textNode);

				element.Add(textNode);
				ret.Add(element);
			}
			return ret;
		}

		private Text[] ToParts(LineInfoTextReader reader)
		{
			if (sep == null) sep = new[] {options.ColumnSeperator};

			int firstIndex = reader.Index;
			int firstLine = reader.Line;
			int firstColumn = reader.Column;
			string line = reader.ReadLine();
			if (line == null)
				return null;
			var range = new Range(firstIndex, firstLine, firstColumn, reader.Index, reader.Line, reader.Column);
			if (line.Trim().Length == 0)
			{
				if (options.EmptyLinesAllowed) return new Text[0];
				throw new ParseException("Illegal empty line at line " + firstLine, ErrorCodes.IllegalEmptyLine, range);
			}

			// The symbol may appear anywhere in the line; such a line with the wrong column count
			// is returned as empty instead of throwing.
			bool isCommentLine = options.AllowCommentLine && line.Contains(options.CommentSymbol);
			string[] parts = line.Split(sep,StringSplitOptions.None);
			if (parts.Length < options.ColumnCount || (parts.Length > options.ColumnCount && !options.AllowExtraColumns))
			{
				if (isCommentLine)
				{
					return new Text[0];
				}
				throw new ParseException(String.Format("Expected {0} columns, but actually {1} columns at line {2}.",
				                                       options.ColumnCount, parts.Length, firstLine),
				                         ErrorCodes.IncorrectColumnCount, range);
			}

			// With ColumnCount 3, the line "a,b,c,d" is accepted only with AllowExtraColumns, and
			// it yields 3 cells, or 4 when IncludeExtraColumns is also on.
			Text[] mutableParts = new Text[options.IncludeExtraColumns ? parts.Length : options.ColumnCount];
			int index = firstIndex;
			int column = 1;
			for (int i = 0; i < mutableParts.Length; i++)
			{
				mutableParts[i].Value = parts[i];
				// For "ab,c" starting at index 10, cell 0 spans index 10 to 12 and column 1 to 3.
				// Index and column then advance by 2 plus the separator length of 1, so cell 1
				// spans index 13 to 14 and column 4 to 5.
				mutableParts[i].Range = new Range(index, firstLine, column, index + parts[i].Length, firstLine, column + parts[i].Length);
				index += parts[i].Length + options.ColumnSeperator.Length;
				column += parts[i].Length + options.ColumnSeperator.Length;
			}

			return mutableParts;
		}

		public override void Save(TextWriter writer, Node node)
		{
			// Only bare text nodes can be written; any other node raises NotSupportedException.
			if (node is TextNode)
			{
				 writer.Write(((TextNode) node).Text);
			}
			else
			{
				throw new NotSupportedException();
			}
		}


		[ContractInvariantMethod]
		private void ObjectInvariant()
		{
			Contract.Invariant(options != null);
		}
		#endregion
	}
}
