/*
 * Two-way binding converter that negates a bool in both directions. A null value becomes true
 * either way, and a value that is not a bool throws on the cast.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Mirarex.Validator
{
	[ValueConversion(typeof(bool), typeof(bool))]
	public sealed class InverseBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null) return true;
			return !(bool)value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null) return true;
			return !(bool)value;
		}
	}
}
