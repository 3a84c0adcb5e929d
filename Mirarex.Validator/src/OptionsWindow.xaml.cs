/*
 * Options dialog that edits the text editor path and command line, the font family and size, and
 * entries of the registry's main hive. OK copies the text fields into the text editor and font
 * settings, commits the registry and closes; Cancel resets the registry and closes without writing
 * the text fields. Adding and deleting hive entries changes the hive at once, so only Commit or
 * Reset decides what remains.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mirarex.Validator
{
	/// <summary>
	/// Interaction logic for OptionsWindow.xaml
	/// </summary>
	public sealed partial class OptionsWindow : Window
	{
		private readonly Registry registry;
		private readonly TextEditor textEditor;
		private readonly FontSettings fontSettings;

		public OptionsWindow(Registry registry, TextEditor textEditor, FontSettings fontSettings)
		{
			this.registry = registry;
			this.textEditor = textEditor;
			this.fontSettings = fontSettings;

			InitializeComponent();

			hiveItems.ItemsSource = registry.MainHive;
		}

		private void CancelClick(Object sender, RoutedEventArgs e)
		{
			registry.Reset();
			Close();
		}

		private void DeleteEntryClick(Object sender, RoutedEventArgs e)
		{
			var hive = registry.MainHive;
			// The clicked element's DataContext is the entry shown in that row, and it is removed
			// by key.
			var entry = (RegistryEntry)((FrameworkElement)e.Source).DataContext;
			hive.Remove(entry.Key);
		}

		private static IList<FontFamily> GetFonts()
		{
			// System fonts whose Source contains "ExtraGlyphlets" are left out of the font list.
			return Fonts.SystemFontFamilies.Where(font => !font.Source.Contains("ExtraGlyphlets")).ToList();
		}

		private void NewEntryClick(Object sender, RoutedEventArgs e)
		{
			var hive = registry.MainHive;
			new NewRegistryEntryWindow(hive).ShowDialog();
		}

		private void OkClick(Object sender, RoutedEventArgs e)
		{
			textEditor.Path = txtTextEditorPath.Text;
			textEditor.CommandLine = txtTextEditorCommandLine.Text;

			fontSettings.FontFamily = (FontFamily)cmbFont.SelectedItem;
			Double val;
			// Parsed with the current culture and NumberStyles.Float, which allows a sign, decimal
			// point and exponent but no group separators; with en-US "12.5" gives 12.5, while
			// "1,000" fails and leaves the size unchanged.
			if (Double.TryParse(txtFontSize.Text, NumberStyles.Float, NumberFormatInfo.CurrentInfo, out val))
			{
				fontSettings.FontSize = val;
			}

			registry.Commit();
			Close();
		}

		private void Window_Loaded(Object sender, RoutedEventArgs e)
		{
			txtTextEditorCommandLine.Text = textEditor.CommandLine;
			txtTextEditorPath.Text = textEditor.Path;
			cmbFont.ItemsSource = GetFonts();
			cmbFont.SelectedItem = fontSettings.FontFamily;
			txtFontSize.Text = fontSettings.FontSize.ToString(NumberFormatInfo.CurrentInfo);

			// The warning stays visible unless the hive has "RegistrySettings.HideWarning" set to
			// true; a missing key counts as false.
			if (registry.MainHive.GetBool("RegistrySettings.HideWarning", false))
			{
				txtRegistryWarning.Visibility = Visibility.Collapsed;
			}
		}
	}
}
