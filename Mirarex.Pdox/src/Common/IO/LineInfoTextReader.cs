using System.IO;
using System.Text;

namespace Mirarex.Common.IO
{
	/// <summary>
	/// Reads from a <see cref="TextReader"/> and keeps the position of the next character to read:
	/// Index counts characters from 0, Line and Column count from 1.
	/// </summary>
	public sealed class LineInfoTextReader
	{
		private readonly TextReader reader;

		public LineInfoTextReader(TextReader reader)
		{
			this.reader = reader;
			Line = 1;
			Column = 1;
		}

		public int Index { get; private set; }
		public int Line { get; private set; }
		public int Column { get; private set; }

		public int Peek()
		{
			return reader.Peek();
		}

		public int Read()
		{
			int ch = reader.Read();
			if (ch == -1)
				return ch;

			Index++;
			if (ch == '\n')
			{
				Line++;
				Column = 1;
			}
			else
			{
				Column++;
			}
			return ch;
		}

		/// <summary>
		/// Reads to the end of the line and past its "\n", "\r\n" or "\r"; null at the end of the text.
		/// </summary>
		public string ReadLine()
		{
			if (Peek() == -1)
				return null;

			var builder = new StringBuilder();
			int ch;
			while ((ch = Read()) != -1 && ch != '\n')
			{
				if (ch == '\r')
				{
					if (Peek() == '\n')
						Read();
					else
					{
						Line++;
						Column = 1;
					}
					break;
				}
				builder.Append((char)ch);
			}
			return builder.ToString();
		}
	}
}
