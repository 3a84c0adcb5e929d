/*
 * Builds the app's three routed UI commands. Each gets its text from
 * LocalizationManager.ResourceManager and one keyboard gesture, so construction needs that manager
 * set and each localization key present. CorrectProblem and DoMainAction share the same text.
 * Gestures are read from the registry's main hive, which lets users change shortcuts there.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Mirarex.Wpf;

namespace Mirarex.Validator
{
	public class ValCommands
	{
		private readonly Registry registry;

		public readonly RoutedUICommand ShowDetails;
		public readonly RoutedUICommand CorrectProblem;
		public readonly RoutedUICommand DoMainAction;

		public ValCommands(Registry registry)
		{
			this.registry = registry;

			ShowDetails = MakeUiCommand("MainWindow_ShowDetails", "ShowDetails", Key.I, ModifierKeys.Control);
			CorrectProblem = MakeUiCommand("MainWindow_CorrectProblemHeader", "CorrectProblem", Key.U, ModifierKeys.Control);
			DoMainAction = MakeUiCommand("MainWindow_CorrectProblemHeader", "DoMainAction", Key.Return, ModifierKeys.None);
		}

		private RoutedUICommand MakeUiCommand(string localizationKey, string key, Key shortcutKey, ModifierKeys shortcutModifiers)
		{
			return new RoutedUICommand(
						LocalizationManager.ResourceManager.GetObject(localizationKey).ToString(),
						key,
						typeof(ValCommands), new InputGestureCollection { GetKeyComboForCommand(key, shortcutKey, shortcutModifiers) }
			              );
		}

		/// <summary>
		/// In the designer the defaults are returned and the registry is left alone. Otherwise, for
		/// command ShowDetails the hive entries are CommandKeys.ShowDetails.Key and
		/// CommandKeys.ShowDetails.Modifier.
		/// </summary>
		private KeyGesture GetKeyComboForCommand(string commandName, Key defaultKey, ModifierKeys defaultModifier)
		{
			if (App.IsInDesignMode) return new KeyGesture(defaultKey, defaultModifier);

			string cKey = "CommandKeys." + commandName + ".Key";
			string cModifier = "CommandKeys." + commandName + ".Modifier";

			var key = registry.MainHive.GetString(cKey, string.Empty);
			var modifier = registry.MainHive.GetString(cModifier, string.Empty);

			if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(modifier))
			{ //we haven't loaded key combo from registry yet
				registry.MainHive.SetString(cKey, defaultKey.ToString());
				registry.MainHive.SetString(cModifier, Enum.Format(typeof(ModifierKeys), defaultModifier, "G"));

				return new KeyGesture(defaultKey, defaultModifier);
			}

			// Enum.Parse also accepts comma-separated flags such as Control, Shift for the
			// modifier. An unknown name throws.
			Key loadedKey = (Key)Enum.Parse(typeof(Key), key);
			ModifierKeys loadedModifier = (ModifierKeys)Enum.Parse(typeof(ModifierKeys), modifier);

			return new KeyGesture(loadedKey, loadedModifier);
		}
	}
}
