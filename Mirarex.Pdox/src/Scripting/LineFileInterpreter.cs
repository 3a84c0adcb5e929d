/*
 * Reads text into a Document with one childless ElementNode per non-blank line, named with the
 * line as read, untrimmed; Save always throws, so this format is read-only.
 */
using System;
using System.IO;

namespace Mirarex.Pdox.Scripting
{
	public sealed class LineFileInterpreter : DocumentInterpreter
	{
		public override string Format
		{
			get { return "line-file"; }
		}

		public override Document FromTextReader(TextReader textReader)
		{
			var doc = new Document();

			string line;
			while ((line = textReader.ReadLine()) != null)
			{
				if (!string.IsNullOrWhiteSpace(line))
					doc.Add(new ElementNode(line));
			}

			return doc;
		}

		public override void Save(TextWriter writer, Node node)
		{
			throw new NotSupportedException();
		}
	}
}
