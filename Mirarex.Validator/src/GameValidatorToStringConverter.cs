/*
 * Convert maps a key string to the first GameValidator in the static Games list with that Key,
 * giving null for a null or unknown key; Games must be set first. ConvertBack maps a validator
 * back to its Key, and null to an empty string.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Mirarex.Validator
{
	[ValueConversion(typeof(GameValidator), typeof(string))]
	public sealed class GameValidatorToStringConverter : IValueConverter
	{
		internal static IList<GameValidator> Games
		{ private get; set; }

		public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null) return null;

			var name = (string)value;
			return Games.FirstOrDefault(v => v.Key == name);
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
		{
			return value == null ? string.Empty : ((GameValidator)value).Key;
		}
	}
}
