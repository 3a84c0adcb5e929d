/*
 * Value type for one lexer token. Its type, optional text and flag are fixed at construction,
 * while the six position fields are public and mutable so that SetRange can fill them afterwards.
 * The positions are then copied onto a Node or into a Range.
 */
using System.Diagnostics.CodeAnalysis;

namespace Mirarex.Pdox.Scripting.Pdo
{
	internal struct Token
	{
		private readonly TokenType tokenType;

		public int StartIndex;
		public int StartLine;
		public int StartColumn;
		public int EndIndex;
		public int EndLine;
		public int EndColumn;
		private readonly string value;
		private readonly bool flag;

		public TokenType TokenType
		{
			get { return tokenType; }
		}

		/// <summary>
		/// Can return null, this is intentional.
		/// </summary>
		public string Value
		{
			get { return value; }
		}

		public bool Flag
		{
			get { return flag; }
		}

		public Token(TokenType type, string value)
			: this()
		{
			tokenType = type;
			this.value = value;
			this.flag = false;
		}

		public Token(TokenType type, string value, bool flag)
			: this(type, value)
		{
			this.flag = flag;
		}

		/// <summary>
		/// Because Token is a struct, this changes only the copy it is called on, so it must run on
		/// the variable that is read later.
		/// </summary>
		public void SetRange(int startIndex, int startLine, int startColumn, int endIndex, int endLine, int endColumn)
		{
			StartIndex = startIndex;
			StartLine = startLine;
			StartColumn = startColumn;
			EndIndex = endIndex;
			EndLine = endLine;
			EndColumn = endColumn;
		}

		public override string ToString()
		{
			return Value ?? string.Empty;
		}

		public void ApplyLocationToNode(Node node)
		{
			node.SetStartingPosition(StartIndex, StartLine, StartColumn);
			node.SetEndingPosition(EndIndex, EndLine, EndColumn);
		}

		public Range GetRange()
		{
			return new Range(StartIndex, StartLine, StartColumn, EndIndex, EndLine, EndColumn);
		}
	}
}
