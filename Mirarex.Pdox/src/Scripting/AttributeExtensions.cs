/*
 * Formats a string with its arguments by the current culture's number and date rules.
 */
using System.Globalization;

namespace Mirarex.Pdox.Scripting
{
	public static class AttributeExtensions
	{
		public static string FormatCurrentCulture(this string format, params object[] args)
		{
			return string.Format(CultureInfo.CurrentCulture, format, args);
		}
	}
}
