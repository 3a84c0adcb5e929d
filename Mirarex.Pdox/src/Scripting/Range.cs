/*
 * Immutable source span made of start and end index, line and column, copied from a Node or Token
 * and able to write itself back onto a Node. Equality compares all six numbers, and Null marks an
 * unknown span with -1 in every field.
 */
using System;

namespace Mirarex.Pdox.Scripting
{
	public sealed class Range : IEquatable<Range>
	{
		public static readonly Range Null = new Range(-1, -1, -1, -1, -1, -1);

		public int StartLine { get; private set; }
		public int StartColumn { get; private set; }
		public int StartIndex { get; private set; }

		public int EndLine { get; private set; }
		public int EndColumn { get; private set; }
		public int EndIndex { get; private set; }

		public Range(int startIndex, int startLine, int startColumn, int endIndex, int endLine, int endColumn)
		{
			StartIndex = startIndex;
			StartLine = startLine;
			StartColumn = startColumn;
			EndIndex = endIndex;
			EndLine = endLine;
			EndColumn = endColumn;
		}

		public Range(Node node)
			: this(node.StartIndex, node.StartLine, node.StartColumn, node.EndIndex, node.EndLine, node.EndColumn)
		{
		}

		public override int GetHashCode()
		{
			// All six fields take part, so equal ranges always produce equal hashes.
			return StartLine ^ StartColumn ^ StartIndex ^ EndLine ^ EndColumn ^ EndIndex;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is Range))
				return false;

			return Equals((Range)obj);
		}

		public bool Equals(Range other)
		{
			if (other == null)
				return false;

			return StartLine == other.StartLine &&
				StartColumn == other.StartColumn &&
				StartIndex == other.StartIndex &&
				EndLine == other.EndLine &&
				EndColumn == other.EndColumn &&
				EndIndex == other.EndIndex;
		}

		public override string ToString()
		{
			return string.Format("<{0} : {1}, {2}> |- <{3} : {4}, {5}>", StartIndex, StartLine, StartColumn, EndIndex, EndLine, EndColumn);
		}

		public void ApplyTo(Node node)
		{
			node.SetStartingPosition(StartIndex, StartLine, StartColumn);
			node.SetEndingPosition(EndIndex, EndLine, EndColumn);
		}
	}
}
