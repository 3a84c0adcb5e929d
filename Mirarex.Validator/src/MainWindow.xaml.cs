/*
 * Main validator window: Window_Loaded builds the ValidationManager and, from its Context, the
 * scheme collection, font settings and commands, then makes the manager the DataContext. Validate
 * and Cancel start and abort runs, while the error list's commands, buttons and double-clicks show
 * details, correct, delete or copy the selected ValidationError items. A scheme holds a game key,
 * game path and mod name; selecting a scheme or editing the selected one copies these into the
 * manager, and each validation remembers them. Many handlers use the manager field, which is null
 * until Window_Loaded runs, and Window_Closing saves everything before closing the manager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

using Mirarex.Pdox.Scripting;

using Mirarex.Validator.Properties;

using CL = Mirarex.Pdox.IO;

namespace Mirarex.Validator
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public sealed partial class MainWindow : Window, INotifyPropertyChanged
	{
		public MainWindow()
		{
			InitializeComponent();
			Title = Properties.Resources.MainWindow_Title.FormatCurrentCulture(_Internal.VersionName, Assembly.GetExecutingAssembly().GetName().Version);
		}

		/// <summary>
		/// Depth-first search of the visual tree that returns the first descendant of type T,
		/// checking each child before its own descendants, or null when none is found.
		/// </summary>
		private static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
		{
			for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
			{
				var child = VisualTreeHelper.GetChild(obj, i);
				if (child != null && child is T) return (T)child;
				var childOfChild = FindVisualChild<T>(child);
				if (childOfChild != null) return childOfChild;
			}
			return default(T);
		}

		#region Event handlers

		private void Window_Loaded(Object sender, RoutedEventArgs e)
		{
			manager = new ValidationManager(new DynamicErrors());
			// The scheme collection is built only here, so the SchemeCollection binding is
			// refreshed right after; it read null before this point.
			schemeCollection = new SchemeCollection(manager.Context);
			RaisePropertyChanged("SchemeCollection");
			fontSettings = new FontSettings(manager.Context.Registry);
			ValCommands = new ValCommands(manager.Context.Registry);
			// Dispatcher.Invoke runs the append on the window's thread, so a notification raised
			// on any thread can write to the status log; subscribing before Initialize lets
			// messages raised during it reach the log too.
			manager.Context.Notifier.Notification += (nSender, nE) => Dispatcher.Invoke(new Action(() =>
			{
				txtStatusLog.AppendText(nE.Message);
				txtStatusLog.AppendText("\r\n");
				txtStatusLog.ScrollToEnd();
			}));
			manager.Initialize();

			// Each binding object is shared by the error list and its context menu, and the
			// context menu gets only ShowDetails and CorrectProblem, not DoMainAction.
			var showDetailsBinding = new CommandBinding(ValCommands.ShowDetails, OnShowDetails, OnCanShowDetails);
			var correctProblemBinding = new CommandBinding(ValCommands.CorrectProblem, OnCorrectProblem, OnCanCorrectProblem);
			var doMainActionBinding = new CommandBinding(ValCommands.DoMainAction, OnDoMainAction, OnCanDoMainAction);

			var errorLogBindings = errorLog.CommandBindings;
			errorLogBindings.Add(showDetailsBinding);
			errorLogBindings.Add(correctProblemBinding);
			errorLogBindings.Add(doMainActionBinding);

			var contextMenuBindings = errorLogContextMenu.CommandBindings;
			contextMenuBindings.Add(showDetailsBinding);
			contextMenuBindings.Add(correctProblemBinding);

			// Restores the saved window position and size through the native window handle, which
			// exists by the time Loaded fires.
			WindowPlacement.SetPlacement(new WindowInteropHelper(this).Handle, manager.Context.Saver.WindowPlacementInfo);

			// Single throws unless exactly one TextBlock in the filter combo has a Tag equal to
			// the manager's current ErrorShowLevel.
			cmbErrorFilter.SelectedItem = cmbErrorFilter.Items.OfType<TextBlock>().Single(i => (CL.SourceType)i.Tag == manager.Errors.ErrorShowLevel);

			GameValidatorToStringConverter.Games = manager.Games;

			Resources["GameValidatorList"] = manager.Games;

			// A scheme selected during XAML loading was ignored by ResetPropertiesFromScheme
			// because the manager was still null, so the current selection is applied here.
			ResetPropertiesFromScheme(cmbScheme.SelectedItem as Scheme);

			if (App.Diagnostic)
			{
				manager.StatusWait = TimeSpan.FromTicks(-1);
				manager.ErrorWait = TimeSpan.FromTicks(-1);
			}

			DataContext = manager;

			// With no games to choose from, validation stays disabled.
			if (manager.Games.Count == 0) btnValidate.IsEnabled = false;

			var scrollViewer = FindVisualChild<ScrollViewer>(errorLog);
			// Exposes the list's vertical scrollbar visibility through its Tag so XAML bindings
			// can react to it; this needs the list's ScrollViewer to exist by now.
			errorLog.SetBinding(TagProperty, new Binding("ComputedVerticalScrollBarVisibility") { Source = scrollViewer });

			var now = DateTime.Now;
			// Only when the local date is April 1 does this add text to the title and show a modal
			// message; on other days it does nothing.
			if (now.Month == 4 && now.Day == 1)
			{
				Title += " - TRIAL VERSION - Expires in 1 day(s)";
				MessageBox.Show(
					"You have been using the trial version of the Validator, "
					+ "which expires in 1 day(s). "
					+ "In order to continue using the Validator, you can purchase a license at the cost of $599 a year, "
					+ "or the low cost of $79 a month. "
					+ "Please see the Validator information threads for more details.",
					"Trial version expiring");
			}
		}

		/// <summary>
		/// A run starts only when the game path is an existing directory and a game is selected;
		/// before it starts, the current game key, mod name and path are remembered as a scheme and
		/// the status log is cleared.
		/// </summary>
		private void ValidateClick(Object sender, RoutedEventArgs e)
		{
			if (!Directory.Exists(txtGamePath.Text))
			{
				MessageBox.Show("Invalid directory path '" + txtGamePath.Text + "'.");
			}
			else if (manager.SelectedGame == null)
			{
				MessageBox.Show("Select a game to validate.");
			}
			else
			{
				schemeCollection.Remember(manager.SelectedGame.Key, manager.ModName, manager.GamePath);
				txtStatusLog.Clear();
				manager.Run(Dispatcher);
			}
		}

		private void CancelClick(Object sender, RoutedEventArgs e)
		{
			manager.Abort();
		}

		private void Window_Closing(Object sender, CancelEventArgs e)
		{
			// The window can close before Window_Loaded set the manager, in which case there is
			// nothing to save.
			if (manager == null) return;

			// Placement is stored before Saver.Save so the current window position is written; the
			// manager is closed only after every save.
			manager.Context.Saver.WindowPlacementInfo = WindowPlacement.GetPlacement(new WindowInteropHelper(this).Handle);

			schemeCollection.Save();
			manager.Context.Registry.Commit();
			manager.Context.Saver.Save();

			manager.Close();
		}

		private void OnAnyErrorSelected(Object sender, CanExecuteRoutedEventArgs e)
		{
			var source = (ListBox)sender;
			e.CanExecute = source.SelectedItems.Count != 0;
		}

		private void OnCanShowDetails(Object sender, CanExecuteRoutedEventArgs e)
		{
			var source = (ListBox)sender;
			// Details need exactly one selected error, since OnShowDetails acts on SelectedItem
			// alone.
			e.CanExecute = source.SelectedItems.Count == 1 && ((ValidationError)source.SelectedItem).CanShowDetails;
		}

		private void OnShowDetails(Object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;
			var error = (ValidationError)((ListBox)sender).SelectedItem;
			if (error.CanShowDetails) error.ShowDetails(manager.Errors);
		}

		/// <summary>
		/// Handler for a control inside an error's item template: the error is that control's
		/// DataContext, and the item is then selected so the list follows the button that was used.
		/// </summary>
		private void ShowErrorDetails(Object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			var ve = GetValidationError(sender);
			if (ve.CanShowDetails) ve.ShowDetails(manager.Errors);
			if (errorLog.SelectedItem != ve) errorLog.SelectedItem = ve;
		}


		private void OnCanCorrectProblem(Object sender, CanExecuteRoutedEventArgs e)
		{
			var source = (ListBox)sender;
			e.CanExecute = source.SelectedItems.Cast<ValidationError>().Any(item => item.CanCorrectProblem);
		}

		/// <summary>
		/// Corrects every selected error that allows it and skips the rest, matching
		/// OnCanCorrectProblem, which enables the command when at least one selected error can be
		/// corrected.
		/// </summary>
		private void OnCorrectProblem(Object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;
			foreach (var error in ((ListBox)sender).SelectedItems.Cast<ValidationError>().Where(error => error.CanCorrectProblem))
			{
				error.CorrectProblem(manager.Errors);
			}
		}

		private void CorrectProblem(Object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			var ve = GetValidationError(sender);
			if (ve.CanCorrectProblem) ve.CorrectProblem(manager.Errors);
			if (errorLog.SelectedItem != ve) errorLog.SelectedItem = ve;
		}

		private void OnDeleteErrors(Object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;
			var source = (ListBox)sender;
			var toRemove = source.SelectedItems.Cast<ValidationError>().ToList();
			RemoveErrorsMaintainingPosition(toRemove);
		}

		private void DeleteError(Object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			var ve = GetValidationError(sender);
			RemoveErrorMaintainingPosition(ve);
		}

		/// <summary>
		/// Writes one block per selected error, for example with three selected: "--- Error 1 of 3
		/// ---", the title when not empty, then the message.
		/// </summary>
		private void OnCopyErrors(Object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;
			var source = (ListBox)sender;
			var builder = new StringBuilder();
			var count = 1;
			foreach (ValidationError error in source.SelectedItems)
			{
				builder.AppendLine("--- Error " + count++ + " of " + source.SelectedItems.Count + " ---");
				if (!String.IsNullOrEmpty(error.Title)) builder.AppendLine(error.Title);
				builder.AppendLine(error.Message);
			}
			Clipboard.SetText(builder.ToString());
		}

		private void OnCanDoMainAction(Object sender, CanExecuteRoutedEventArgs e)
		{
			var items = ((ListBox)sender).SelectedItems;
			// CanExecute starts false and turns true once any selected error can show details or
			// be corrected.
			foreach (ValidationError item in items) if (item.CanCorrectProblem || item.CanShowDetails) e.CanExecute = true;
		}

		private void OnDoMainAction(Object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;
			var items = ((ListBox)sender).SelectedItems.OfType<ValidationError>().ToList();
			// For each error, showing details wins over correcting; the selection is copied to a
			// list first because both actions may change the error list.
			foreach (var item in items) if (item.CanShowDetails) item.ShowDetails(manager.Errors); else if (item.CanCorrectProblem) item.CorrectProblem(manager.Errors);
		}

		/// <summary>
		/// Restores the selection to the same index when the removed error was selected. Example:
		/// with five errors and index 3 selected, removing it leaves four, and since 4 &gt; 3 index
		/// 3 now selects the next error; removing selected index 4 leaves nothing to select there.
		/// </summary>
		private void RemoveErrorMaintainingPosition(ValidationError error)
		{
			var index = manager.Errors.IndexOf(error);
			var wasSelected = errorLog.SelectedIndex == index;
			manager.Errors.Remove(error);
			if (wasSelected && errorLog.Items.Count > index) errorLog.SelectedIndex = index;
		}

		/// <summary>
		/// The list must not be empty, since Min throws on an empty sequence; selection moves to
		/// the lowest removed index when that index still exists after removal.
		/// </summary>
		private void RemoveErrorsMaintainingPosition(List<ValidationError> errors)
		{
			var lowestIndex = errors.Min(e => manager.Errors.IndexOf(e));
			manager.Errors.MassRemoveErrors(errors);
			if (errorLog.Items.Count > lowestIndex) { errorLog.SelectedIndex = lowestIndex; }
			errorLog.ScrollIntoView(errorLog.SelectedItem);
		}

		/// <summary>
		/// Skips the action when SwallowDoubleClick already saw this event: a double-click with
		/// timestamp 5000 that SwallowDoubleClick recorded does nothing here.
		/// </summary>
		private void ErrorDoubleClick(Object sender, MouseButtonEventArgs e)
		{
			if (e.Timestamp != cachedTimestamp)
			{
				var ve = GetValidationError(sender);
				if (ve.CanShowDetails) ve.ShowDetails(manager.Errors);
				else if (ve.CanCorrectProblem) ve.CorrectProblem(manager.Errors);
			}
		}

		private void SwallowDoubleClick(Object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
			cachedTimestamp = e.Timestamp;
		}

		/// <summary>
		/// Walks up the visual parents from the clicked element; if no ListBoxItem lies on that
		/// path, the click was outside every error and the selection is cleared.
		/// </summary>
		private void ClickOutsideHandler(Object sender, MouseButtonEventArgs e)
		{
			var dep = e.OriginalSource as DependencyObject;

			while (dep != null)
			{
				if (dep is ListBoxItem) break;
				dep = VisualTreeHelper.GetParent(dep);
			}

			if (!(dep is ListBoxItem)) errorLog.SelectedIndex = -1;
		}

		private static ValidationError GetValidationError(Object sender)
		{
			return (ValidationError)((Control)sender).DataContext;
		}

		private void OptionsClick(Object sender, RoutedEventArgs e)
		{
			new OptionsWindow(manager.Context.Registry, manager.Context.TextEditor, fontSettings).ShowDialog();
		}

		private void CopyErrorsClick(Object sender, RoutedEventArgs e)
		{
			Clipboard.SetText(manager.Errors.CopyErrors());
		}

		public SchemeCollection SchemeCollection
		{
			get
			{
				Contract.Ensures(Contract.Result<SchemeCollection>() != null);
				return schemeCollection;
			}
		}

		/// <summary>
		/// Created in Window_Loaded from the registry; its commands are bound to the error list
		/// there.
		/// </summary>
		public ValCommands ValCommands { get; private set; }

		#region Scheme-related methods

		private void ComboBox_SelectionChanged(Object sender, SelectionChangedEventArgs e)
		{
			// Unsubscribe to any removed schemes
			foreach (Scheme scheme in e.RemovedItems.OfType<Scheme>()) scheme.PropertyChanged -= OnSchemePropertyChanged;

			// Listen to updates on added schemes
			foreach (Scheme scheme in e.AddedItems.OfType<Scheme>())
			{
				scheme.PropertyChanged += OnSchemePropertyChanged;
				// Applies the newly selected scheme's game, mod and path to the manager.
				ResetPropertiesFromScheme(scheme);
			}
		}

		/// <summary>
		/// Keeps the manager in step when the selected scheme itself is edited, since
		/// ComboBox_SelectionChanged subscribes only the selected scheme.
		/// </summary>
		private void OnSchemePropertyChanged(Object sender, PropertyChangedEventArgs e)
		{
			var scheme = (Scheme)sender;
			ResetPropertiesFromScheme(scheme);
		}

		/// <summary>
		/// Resets properties used in tab 1, called mainly when the scheme is changed, or the saved scheme is updated.
		/// </summary>
		/// <param name="scheme">The scheme to load parameters from.</param>
		private void ResetPropertiesFromScheme(Scheme scheme)
		{
			// Does nothing before the manager exists or for an empty scheme; a scheme whose game
			// key matches no game leaves no game selected.
			if (manager == null || scheme == null || scheme.IsEmpty) return;

			manager.GamePath = scheme.GamePath;
			manager.ModName = scheme.ModName;
			manager.SelectedGame = manager.Games.FirstOrDefault(g => g.Key == scheme.GameKey);
		}

		private void DeleteSchemeClick(Object sender, EventArgs e)
		{
			var button = (Button)sender;
			// The delete button sits in the scheme's template, so its DataContext is the scheme to
			// remove.
			var scheme = (Scheme)button.DataContext;
			schemeCollection.Schemes.Remove(scheme);
		}

		#endregion

		private void OptionsButtonClick(Object sender, RoutedEventArgs e)
		{
			var optionsButton = (Button)sender;
			// Opens the button's own context menu placed at the button, so a left click shows it.
			var contextMenu = optionsButton.ContextMenu;
			contextMenu.PlacementTarget = optionsButton;
			contextMenu.IsOpen = true;
		}

		private void OptionsSelectAll(Object sender, RoutedEventArgs e)
		{
			// Select all, clear all and invert act only on jobs that are not hidden, leaving
			// hidden jobs' selection as it was.
			foreach (var job in (from ValidatorJob job in Options.Items where !job.IsHidden select job)) {
				job.IsSelected = true;
			}
		}

		private void OptionsClearAll(Object sender, RoutedEventArgs e)
		{
			foreach (var job in from ValidatorJob job in Options.Items where !job.IsHidden select job) job.IsSelected = false;
		}

		private void OptionsAltSel(Object sender, RoutedEventArgs e)
		{
			foreach (var job in from ValidatorJob job in Options.Items where !job.IsHidden select job) job.IsSelected = !job.IsSelected;
		}

		private void cmbErrorFilter_SelectionChanged(Object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Count != 1) return;
			// The filter combo can change selection before Window_Loaded creates the manager, so
			// such changes are ignored here.
			if (manager == null || manager.Errors == null) return;

			var item = (TextBlock)e.AddedItems[0];

			// Each filter TextBlock carries its SourceType in Tag, which becomes the manager's
			// ErrorShowLevel.
			manager.Errors.ErrorShowLevel = (CL.SourceType)item.Tag;
		}

		#endregion

		#region Pseudo-constants/fields

		private ValidationManager manager;
		private SchemeCollection schemeCollection;
		private FontSettings fontSettings;
		/// <summary>
		/// Timestamp of the last double-click handled by SwallowDoubleClick, compared in
		/// ErrorDoubleClick.
		/// </summary>
		private Int32 cachedTimestamp;

		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		private void RaisePropertyChanged(String propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion
	}
}
