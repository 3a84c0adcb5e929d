/*
 * Keeps the font family and size in Application.Current.Resources under the keys FontFamily and
 * FontSize, backed by the registry's main hive. The constructor loads the stored values into the
 * resources. Each setter writes to the hive and then reloads, so the getters, which read the
 * resources, always reflect the stored settings.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Mirarex.Validator
{
	public class FontSettings
	{
		private const string fontFamilyKey = "FontFamily";
		private const string fontSizeKey = "FontSize";

		private readonly Registry registry;

		public FontSettings(Registry registry)
		{
			this.registry = registry;
			LoadFontSettings();
		}

		/// <summary>
		/// A stored family name must match the name of exactly one installed system font, since
		/// Single throws otherwise. An empty name falls back to TextElement's default family. A
		/// size of -1, which is also what an unset entry returns, falls back to TextElement's
		/// default size.
		/// </summary>
		private void LoadFontSettings()
		{
			if(!string.IsNullOrEmpty(registry.MainHive.GetString(fontFamilyKey, string.Empty)))
			{
				string family = registry.MainHive.GetString(fontFamilyKey, string.Empty);
				Application.Current.Resources[fontFamilyKey] = Fonts.SystemFontFamilies.Single(f => f.ToString() == family);
			}
			else
				Application.Current.Resources[fontFamilyKey] = TextElement.FontFamilyProperty.DefaultMetadata.DefaultValue;

			if (registry.MainHive.GetDouble(fontSizeKey, -1) != -1)
			{
				Application.Current.Resources[fontSizeKey] = registry.MainHive.GetDouble(fontSizeKey, -1);
			}
			else
				Application.Current.Resources[fontSizeKey] = TextElement.FontSizeProperty.DefaultMetadata.DefaultValue;
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public FontFamily FontFamily
		{
			get
			{
				return (FontFamily)Application.Current.Resources[fontFamilyKey];
			}

			set
			{
				registry.MainHive.SetString(fontFamilyKey, value.ToString());
				LoadFontSettings();
			}
		}

		public double FontSize
		{
			get
			{
				return (double)Application.Current.Resources[fontSizeKey];
			}

			// The size is written as an invariant-culture string, so 12.5 is never stored as 12,5
			// whatever the current culture is.
			set
			{
				registry.MainHive.SetString(fontSizeKey, value.ToString(NumberFormatInfo.InvariantInfo));
				LoadFontSettings();
			}
		}
	}
}
