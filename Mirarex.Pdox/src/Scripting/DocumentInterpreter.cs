/*
 * Base for format readers and writers: a subclass supplies FromTextReader, Save to a TextWriter
 * and Format, and every other overload wraps a string, file or stream in a reader or writer and
 * forwards to one of those. The file overloads also record the path in the resulting Document's
 * Source, while FromStream does not. Each wrapper disposes the reader or writer it creates, so
 * FromStream also closes the stream it was given. DocumentInterpreterContract holds the
 * code-contract conditions for the abstract members.
 */
using System;
using System.Diagnostics.Contracts;
using System.IO;
using System.Text;

using Mirarex.Common.IO;

namespace Mirarex.Pdox.Scripting
{
	[ContractClass(typeof(DocumentInterpreterContract))]
	public abstract class DocumentInterpreter
	{
		public abstract Document FromTextReader(TextReader textReader);

		public virtual Document FromText(string text)
		{
			return FromTextReader(new StringReader(text));
		}
		
		public virtual Document FromFile(FilePath path)
		{
			using (var reader = new StreamReader(path))
			{
				var doc = FromTextReader(reader);
				doc.Source = path;
				return doc;
			}
		}

		public virtual Document FromFile(FilePath path, Encoding encoding)
		{
			using (var reader = new StreamReader(path, encoding))
			{
				var doc = FromTextReader(reader);
				doc.Source = path;
				return doc;
			}
		}
		
		public virtual Document FromFile(FilePath path, bool detectEncodingFromByteOrderMarks)
		{
			using (var reader = new StreamReader(path, detectEncodingFromByteOrderMarks))
			{
				var doc = FromTextReader(reader);
				doc.Source = path;
				return doc;
			}
		}
		
		public virtual Document FromStream(Stream stream)
		{
			using (var reader = new StreamReader(stream))
			{
				return FromTextReader(reader);
			}
		}

		public abstract void Save(TextWriter writer, Node node);

		public virtual void Save(FilePath path, Node node)
		{
			// Passing false overwrites any existing file instead of appending to it.
			using (var writer = new StreamWriter(path, false))
			{
				Save(writer, node);
			}
		}

		public virtual void Save(FilePath path, Node node, Encoding encoding)
		{
			using (var writer = new StreamWriter(path, false, encoding))
			{
				Save(writer, node);
			}
		}

		public virtual string ToText(Node node)
		{
			using (var writer = new StringWriter())
			{
				Save(writer, node);
				// The accumulated text is read here, while the writer is still open inside the
				// using block.
				return writer.ToString();
			}
		}

		public abstract string Format { get; }
	}

	[ContractClassFor(typeof(DocumentInterpreter))]
	abstract class DocumentInterpreterContract : DocumentInterpreter
	{
		public override Document FromTextReader(TextReader textReader)
		{
			// Every FromTextReader override must return a non-null Document, and FromFile relies
			// on that when it sets Source.
			Contract.Ensures(Contract.Result<Document>() != null);

			return null;
		}

		public override void Save(TextWriter writer, Node node)
		{
			Contract.Requires<ArgumentNullException>(writer != null);
			Contract.Requires<ArgumentNullException>(node != null);
		}
		public override string Format
		{
			get
			{
				Contract.Ensures(Contract.Result<string>() != null);

				return null;
			}
		}
	}
}
