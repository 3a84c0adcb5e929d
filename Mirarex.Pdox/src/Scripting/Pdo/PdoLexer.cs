/*
 * Turns a character stream into tokens for the Pdo reader: brackets, equals signs, literals and
 * comments. Tokens wait in a queue, and PopToken and PeekToken refill it through EnsureQueueCount.
 * That method reads one token at a time and moves comment tokens straight into the given parent
 * node as CommentNodes, so callers see no comment tokens. ReadNextToken takes each token's start
 * and end index, line and column from the reader. The literal helpers share one StringBuilder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using Mirarex.Common.IO;

namespace Mirarex.Pdox.Scripting.Pdo
{
	internal sealed class PdoLexer
	{		
		private const int QuoteChar = '\"';
		private readonly System.Text.StringBuilder builder = new System.Text.StringBuilder();
		private readonly LineInfoTextReader reader;
		private readonly List<Token> tokenQueue = new List<Token>();
		/// <summary>
		/// The last token read, comments included; ReadNextToken uses it to decide whether '&lt;'
		/// starts a literal or acts as an operator.
		/// </summary>
		private Token prevToken;
		#region Constructors
		public PdoLexer(LineInfoTextReader reader)
		{
			this.reader = reader;
		}
		#endregion

		#region Methods and Functions
		public Token PopToken(ElementNode parentNode)
		{
			if (tokenQueue.Count == 0) EnsureQueueCount(parentNode);
			// This holds only if the stream still had a token; at end of input the queue stays
			// empty, so callers check EnsureQueueCount first.
			Contract.Assume(tokenQueue.Count > 0);
			var token = tokenQueue[0];
			tokenQueue.RemoveAt(0);
			return token;
		}

		public Token PeekToken(ElementNode parentNode)
		{
			if (tokenQueue.Count == 0) EnsureQueueCount(parentNode);
			Contract.Assume(tokenQueue.Count > 0);
			return tokenQueue[0];
		}

		public bool EnsureQueueCount(ElementNode parentNode)
		{
			// The loop repeats because a comment token is removed again after being attached,
			// which leaves the queue empty; a '[[' pair adds two tokens in one read.
			while (tokenQueue.Count < 1)
			{
				if (!ReadNextToken(prevToken)) return false;
				var last = tokenQueue.Count - 1;
				prevToken = tokenQueue[last];
				if (tokenQueue[last].TokenType == TokenType.Comment)
				{
					var node = new CommentNode(tokenQueue[last].Value);
					tokenQueue[last].ApplyLocationToNode(node);
					parentNode.Add(node);
					tokenQueue.RemoveAt(last);
				}
			}
			return true;
		}
		
		/// <summary>
		/// Reads the next token and adds it to the queue.
		/// </summary>
		/// <param name="prevToken">The previous token.</param>
		private bool ReadNextToken(Token prevToken)
		{
			int val;
			// The start position is captured before reading and reset after each whitespace
			// character, so a token's range begins at its first character rather than at the
			// preceding spaces.
			var lastLine = reader.Line;
			var lastCol = reader.Column;
			var lastIndex = reader.Index;
			while ((val = reader.Read()) != -1)
			{
				var ch = (char) val;
				Token token;
				switch (ch)
				{
					case '{':
						token = new Token(TokenType.OpeningBracket, "{");
						break;
					case '}':
						token = new Token(TokenType.ClosingBracket, "}");
						break;						
					case '<':
						// After an equals sign, '<' begins a literal; anywhere else it becomes an
						// equals-sign token, so "a < 5" lexes as literal, equals, literal.
						if (prevToken.TokenType == TokenType.EqualsSign)
						{
							goto default;
						}
						goto case '=';
					case '[':
						// A '[[' pair yields two opening-bracket tokens in one call, the first
						// ranged over the first '[' only. A single '[' instead reads up to ']' as
						// a literal with its flag set.
						if (reader.Peek() == '[')
						{
							// This is a hack around the tokenizer for the search-and-replace syntax.
							token = new Token(TokenType.OpeningBracket, "[");
							token.SetRange(lastIndex, lastLine, lastCol, reader.Index, reader.Line, reader.Column);
							tokenQueue.Add(token);
							reader.Read();
							token = new Token(TokenType.OpeningBracket, "[");							
						}
						else
						{
							token = new Token(TokenType.Literal, ReadToEndOfQuotedLiteral(']'), true);
						}
						break;
					case ']':
						token = new Token(TokenType.ClosingBracket, "]");
						break;
					case '=':
					case '>':
						// "==", ">=" and "<=" are consumed as one token, and '=', '>' and '<' all
						// yield the same "=" value, so the comparison kind is not kept.
						if (reader.Peek() == '=')
						{
							reader.Read();
						}
						token = new Token(TokenType.EqualsSign, "=");
						break;
					case '!':
					case '#':						
					case ';':
						// '!', '#' and ';' all start a comment that runs to the end of the line;
						// at end of input the comment text is empty.
						token = new Token(TokenType.Comment, reader.ReadLine() ?? string.Empty);
						break;
					case '"':
						token = new Token(TokenType.Literal, ReadToEndOfQuotedLiteral('"'), true);
						break;
					default:
						// Letters, digits and the listed punctuation start an unquoted literal;
						// whitespace is skipped, and any other character is a parse error.
						if (char.IsLetterOrDigit(ch) || ch == '\'' || ch == '.' || ch == '-' || ch == '+' || ch == '_' || ch == '[' || ch == ']' || (ch == '<' || ch == '>' || ch == '\\' || ch == '/') || ch == '$') token = new Token(TokenType.Literal, ReadToEndOfUnquotedLiteral(ch)); else {
							if (char.IsWhiteSpace(ch))
							{
								lastLine = reader.Line;
								lastCol = reader.Column;
								lastIndex = reader.Index;
								continue;								
							}
							// If this was a valid character, it would have been caught by the General Stuff
							// I have separate error messages for the smart-quote characters because those were where annoying errors.
							var message = "Invalid character \"{0}\" at line {1}, column {2}";
							if (ch == '“' || ch == '”') message = "Invalid smart-quote character: {0}\r\nUse \" instead.\r\nLine: {1} Column: {2}";
							throw new ParseException(string.Format(message, ch, lastLine, lastCol), ErrorCodes.InvalidChar, new Range(lastIndex, lastLine, lastCol, reader.Index, reader.Line, reader.Column));
						}
						break;
				}

				token.SetRange(lastIndex, lastLine, lastCol, reader.Index, reader.Line, reader.Column);
				tokenQueue.Add(token);
				return true;
			}
			return false;
		}

		[ContractInvariantMethod]
		private void ObjectInvariant()
		{
		}

		#region Private Methods

		private string ReadToEndOfQuotedLiteral(char closingQuote)
		{
			// The caller has already consumed the opening quote. A backslash escapes the closing
			// quote or another backslash; before any other character it is kept, so "a\nb" stays a
			// backslash followed by n.
			builder.Clear();
			int firstIndex = reader.Index;
			int firstLine = reader.Line;
			int firstColumn = reader.Column;			
			int val;
			while ((val = reader.Read()) != closingQuote && val != -1)
			{
				if (val == '\\')
				{
					val = reader.Read();
					if (val != closingQuote && val != '\\')
					{
						builder.Append('\\');
					}
					
				}

				builder.Append((char) val);
			}

			// The error range covers only the first character after the opening quote.
			if (val == -1) throw new ParseException("Double quote does not have matching double quote.", ErrorCodes.ExpectedDoubleQuote, new Range(firstIndex, firstLine, firstColumn, firstIndex + 1, firstLine, firstColumn + 1));

			return builder.ToString();
		}

		private string ReadToEndOfUnquotedLiteral(char firstLetter)
		{
			builder.Remove(0, builder.Length);
			builder.Append(firstLetter);


			char ch;
			// Peek returns -1 at end of input, which casts to char.MaxValue; NotTerminatingChar
			// treats that as a terminator, so the literal ends at end of file.
			while (!char.IsWhiteSpace(ch = (char) reader.Peek()) && NotTerminatingChar(ch))
			{
				// A double quote inside an unquoted literal, as in abc"d, is an error rather than
				// a terminator.
				if (ch == QuoteChar) 
				{
					throw new ParseException("Invalid character [\"] at line " + reader.Line + ", column " + reader.Column, ErrorCodes.InvalidChar, new Range(reader.Index, reader.Line, reader.Column, reader.Index + 1, reader.Line, reader.Column + 1));
				}
				reader.Read();
				builder.Append(ch);

			}

			return builder.ToString();
		}

		/// <summary>
		/// Checks to see if the character can be considered part of a literal.
		/// </summary>
		/// <param name="ch">The char.</param>
		/// <returns><c>true</c> if the char can be part of a literal; otherwise <c>false</c>.</returns>
		private static bool NotTerminatingChar(char ch)
		{
			// These characters end a literal without being consumed, so the next ReadNextToken
			// sees them; whitespace is checked by the caller.
			switch (ch)
			{
				case '=':
				case '#':
				case '{':
				case '}':
				case '!':
				case ';':
				case ']':
				case char.MaxValue:
					return false;
				default:
					return true;
			}
		}

		#endregion

		#endregion
	}
}
