/*
 * Writes a node tree back out as Pdo text by recursing through it, indenting each nesting level
 * one more tab. Metadata and shape decide how an element is written. List-marked elements go on
 * one braced line, single-text elements become name = value, and square-bracket elements become a
 * [[name] ... ] block. Childless elements become empty braces or a bare scripted-effect name, and
 * all others a multi-line braced block. Text goes through PdoEncoder and is quoted when it holds
 * characters other than letters, digits and the special set.
 */
using System;
using System.Linq;

namespace Mirarex.Pdox.Scripting.Pdo
{
	internal static class PdoWriter
	{
		private static readonly char[] special = new[] { '-', '.', '+', '_' };

		#region Public Methods
		public static void Write(Node node, System.IO.TextWriter writer)
		{
			WriteRec(node, writer, string.Empty);
		}

		private static bool NeedsQuotes(string str)
		{
			// Empty text needs quotes so the value stays visible; "red_1" is written bare, while
			// "two words" is quoted because of the space.
			if (str.Length == 0)
				return true;

			foreach (var c in str)
				if (!char.IsLetterOrDigit(c) && !special.Contains(c))
					return true;
			return false;
		}
		#endregion

		#region Private Methods

		private static void WriteRec(Node node, System.IO.TextWriter writer, string tab)
		{
			var newTab = tab + "\t";
			
			switch (node.NodeType)
			{
				case NodeType.Comment:
				{
					// Comments can run multiple lines, so each line is written separately
					string[] lines = ((CommentNode) node).Comment.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
					// The separator starts empty so that newlines go only between comment lines;
					// the caller writes the final newline.
					var separator = string.Empty;
					foreach (var line in lines)
					{
						writer.Write(separator);
						writer.Write(tab);
						writer.Write("# ");
						writer.Write(line.Trim());
						separator = writer.NewLine;
					}
				}
					break;
				case NodeType.Document: {
					foreach (var item in ((Document) node).Children())
					{
						WriteRec(item, writer, tab);
						writer.WriteLine();
					}
				}
					break;
				case NodeType.Element: {
					var element = (ElementNode) node;

					// Nameless nodes are written as bare braces with no name or equals sign.
					var isNamelessNode = element.HasMetadata && element.Metadata.Contains(PdoDocument.PdoNamelessMetadataKey);

					if (element.HasMetadata && element.Metadata.Contains(PdoDocument.PdoListMetadataKey))
					{						
						writer.Write(tab);
						writer.Write(isNamelessNode ? "{ " : element.Name + " = { ");
						// Named children, such as an area's color, come before the list's values.
						foreach (var other in element.Elements().Where(e => e.Name != PdoDocument.PdoListItemName))
						{
							// Non-item children are written with no indent so they stay on the
							// list's single line.
							WriteRec(other, writer, string.Empty);
							writer.Write(" ");
						}
						// The foreach casts each child of an Item element to TextNode, so any
						// other child type there throws InvalidCastException.
						foreach (TextNode sub in element.Elements(PdoDocument.PdoListItemName).SelectMany(e => e.Children()))
						{
							var text = PdoEncoder.Encode(sub.Text);
							writer.Write(NeedsQuotes(text) ? "\"" + text + "\" " : text + " ");
						}
						writer.Write("}");
					}
					else if (element.ChildCount == 1 && element[0].NodeType == NodeType.Text)
					{
						var text = PdoEncoder.Encode(((TextNode) element[0]).Text);
						bool needsQuotes;
						// The needs-quotes metadata keeps a value quoted even when its text alone
						// would not need quotes.
						if (element.HasMetadata && element.Metadata.Contains(PdoDocument.PdoNeedsQuotesMetadataKey)) needsQuotes = true;
						else needsQuotes = NeedsQuotes(text);
						writer.Write(tab);
						writer.Write(element.Name);
						writer.Write(" = ");
						if (needsQuotes) writer.Write('\"');
						writer.Write(text);
						if (needsQuotes) writer.Write('\"');
					}
					else if (element.HasMetadata && element.Metadata.Contains(PdoDocument.PdoSquareBracketHackMetadataKey))
					{
						writer.Write(tab);
						// The condition name is written first, then each body child one tab deeper
						// and a lone ']' at the end, which is the same shape the reader's
						// square-bracket handling accepts.
						writer.Write("[[" + element.CoerceElement("conditional-name").CoerceString() + "]");
						writer.WriteLine();
						foreach (var item in element.CoerceElement("conditional-body").Children())
						{
							WriteRec(item, writer, newTab);
							writer.WriteLine();
						}
						writer.Write(tab);
						writer.Write("]");
					}
					else if (!element.HasChildren)
					{
						writer.Write(tab);
						if (element.HasMetadata && element.Metadata.Contains(PdoDocument.PdoEu4ScriptedEffectBlock))
							writer.Write(element.Name);
						else
							writer.Write(isNamelessNode ? "{ }" : element.Name + " = { }");
					}
					else
					{
						writer.Write(tab);
						if (isNamelessNode)
						{
							writer.Write(" { ");
						}
						else
						{
							writer.Write(element.Name);
							writer.Write(" = { ");
						}

						writer.WriteLine();
						foreach (var item in element.Children())
						{
							WriteRec(item, writer, newTab);
							writer.WriteLine();
						}
						writer.Write(tab);
						writer.Write("}");
					}
				}
					break;
				case NodeType.Text: {
					writer.Write(((TextNode) node).Text);
				}
					break;
				default:
					// Any other node type has no Pdo form and stops the write with an exception.
					throw new Exception();
			}
		}

		#endregion
	}
}
