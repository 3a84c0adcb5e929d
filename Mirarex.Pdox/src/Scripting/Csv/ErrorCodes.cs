/*
 * String codes naming CSV parse errors: empty lines, column counts, missing header.
 */
namespace Mirarex.Pdox.Scripting.Csv {
	public static class ErrorCodes {
		public const string IllegalEmptyLine = "ILLEGAL-EMPTY-LINE";
		public const string IncorrectColumnCount = "INCORRECT-COLUMN-COUNT";
		public const string HeaderExpected = "HEADER-EXPECTED";
	}
}
