/*
 * Hands LocExtension the program's resources and rewrites every live extension's target when
 * the UI culture changes.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace Mirarex.Wpf
{
	public static class LocalizationManager
	{
		/// <summary>
		/// Every registered extension; dead ones are dropped only when UICulture is set.
		/// </summary>
		private static readonly List<LocExtension> localizations = new List<LocExtension>();
		private static CultureInfo uiCulture;

		public static ResourceManager ResourceManager
		{
			get { return Mirarex.Validator.Properties.Resources.ResourceManager; }
		}

		public static CultureInfo UICulture
		{
			get { return uiCulture; }
			set
			{
				uiCulture = value;
				// Dead extensions are removed before updating, so UpdateTargetValue runs only on
				// live ones.
				localizations.RemoveAll(localization => !localization.IsAlive);
				foreach (var localization in localizations)
					localization.UpdateTargetValue();
			}
		}

		public static void AddLocalization(LocExtension localization)
		{
			// Nothing is removed here; a later UICulture set prunes the ones no longer alive.
			localizations.Add(localization);
		}
	}
}
