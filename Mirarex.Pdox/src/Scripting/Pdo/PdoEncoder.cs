/*
 * Encode removes every double-quote character from a string; Decode returns its input unchanged.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Mirarex.Pdox.Scripting.Pdo
{
	public static class PdoEncoder
	{
		public static string Encode(string original)
		{
			if (original.Contains('"'))
				original = original.Replace("\"", "");

			return original;
		}

		public static string Decode(string encoded)
		{
			return encoded;
		}
	}
}
