/*
 * Token kinds for Pdo scripts and string codes for its parse errors, covering unexpected brackets,
 * end of file, missing tokens and invalid characters.
 */
namespace Mirarex.Pdox.Scripting.Pdo {
	enum TokenType {
		Comment,
		Literal,
		EqualsSign,
		OpeningBracket,
		ClosingBracket,
	}
	public static class ErrorCodes {
		public const string UnexpectedClosingBracket = "UNEXPECTED-CLOSING_BRACKET";
		public const string UnexpectedEndOfFile = "UNEXPECTED-EOF";
		public const string ExpectedEqualsSign = "EXPECTED-EQUALS_SIGN";
		public const string ExpectedLiteral = "EXPECTED-LITERAL";
		public const string ExpectedLiteralOrOpenBracket = "EXPECTED-LITERAL_OR_OPENING_BRACKET";
		public const string ExpectedClosingBracket = "EXPECTED-CLOSING_BRACKET";
		public const string ExpectedDoubleQuote = "EXPECTED-DOUBLE_QUOTE";
		public const string ExpectedSpecialChar = "EXPECTED-SPECIAL_CHAR";
		public const string InvalidChar = "INVALID-CHAR";

		/// <summary>
		/// Catch-all code for failures that no other constant describes.
		/// </summary>
		public const string Misc = "DUNNO";
	}
}
