/*
 * Cursor over a slice of a string that starts at startIndex and runs for length characters.
 * Position is relative to the slice and starts at -1, before the first character. MoveNext and the
 * Peek methods step and then read Current, which throws outside the slice. The ReadUntil methods
 * return the text after the cursor up to a stop and advance the cursor.
 */
using System;
using System.Diagnostics.Contracts;

namespace Mirarex.Pdox.Scripting
{
	public sealed class StringWindow
	{
		private readonly string data;
		private readonly int startIndex;
		private readonly int endIndex;
		private int position;

		public StringWindow(string data)
			: this(data, 0, data.Length)
		{
		}

		public StringWindow(string data, int startIndex, int length)
		{
			this.data = data;
			this.startIndex = startIndex;
			// endIndex is inclusive: a start of 4 with a length of 3 covers indices 4 to 6, so
			// Length gives 6 - 4 + 1 = 3.
			this.endIndex = startIndex + length - 1;
			Reset();
		}

		public void Reset()
		{
			position = -1;
		}

		public void MoveToEnd()
		{
			position = Length;
		}

		public int Length
		{
			get { return endIndex - startIndex + 1; }
		}

		public char Current
		{
			get
			{
				if (Position < 0 || Position >= Length)
					throw new IndexOutOfRangeException();

				return data[startIndex + Position];
			}
		}

		public int Position
		{
			get { return position; }
			set
			{
				if (value < -1 || value > data.Length)
					throw new IndexOutOfRangeException("value");

				position = value;
			}
		}

		public bool CanMoveForward
		{
			get { return position + 1 < Length; }
		}

		public bool CanMoveBackward
		{
			get { return Position > 0; }
		}

		public char MoveNext()
		{
			Position++;
			return Current;
		}

		public char MoveBack()
		{
			Position--;
			return Current;
		}

		public char PeekNext()
		{
			Position++;
			var r = Current;
			Position--;
			return r;
		}

		public char PeekBack()
		{
			Position--;
			var r = Current;
			Position++;
			return r;
		}

		public string ReadUntil(char ch)
		{
			return ReadUntil(ch.ToString());
		}

		public string ReadUntil(string str)
		{
			// The search runs from just after the cursor to endIndex inclusive. For the slice
			// "a,b" at start 0 with Position -1, ReadUntil(",") finds index 1, returns "a" and
			// sets Position to 1, on the separator's last character.
			var offset = startIndex + Position + 1;
			var chIndex = data.IndexOf(str, offset, endIndex - offset + 1);
			if (chIndex == -1)
			{
				var oldPosition = Position + 1;
				MoveToEnd();
				return data.Substring(startIndex + oldPosition, endIndex - startIndex - oldPosition + 1);
			}

			var result = data.Substring(startIndex + Position + 1, chIndex - startIndex - Position - 1);
			Position = chIndex - startIndex + str.Length - 1;
			return result;
		}

		public string ReadUntil(Predicate<char> condition)
		{
			var offset = startIndex + Position + 1;
			var found = false;
			while (CanMoveForward)
			{
				var last = MoveNext();
				if (found = condition(last))
					break;
			}
			// With no match, the loop stops on the last character and includes it. On a match, the
			// matching character is left out of the result, but Position stays on it.
			if (!found)
				return data.Substring(offset, startIndex + Position - offset + 1);

			return data.Substring(offset, startIndex + Position - offset);
		}

		public bool MoveIfNextIs(char ch)
		{
			if (PeekNext() == ch)
			{
				Position++;
				return true;
			}
			return false;
		}

		public bool MoveIfNextIs(string str)
		{
			if (string.CompareOrdinal(data, startIndex + position + 1, str, 0, str.Length) == 0)
			{
				Position += str.Length;
				return true;
			}
			return false;
		}

		public bool MoveIfNextIs(Predicate<char> condition)
		{
			if (condition(PeekNext()))
			{
				Position++;
				return true;
			}
			return false;
		}

		public StringWindow SubWindow(int startIndex, int length)
		{
			return new StringWindow(data, this.startIndex + startIndex, length);
		}
	}
}
