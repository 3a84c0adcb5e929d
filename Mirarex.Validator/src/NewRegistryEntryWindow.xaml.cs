/*
 * Dialog that adds one string entry to the Hive handed in by the caller. Add rejects an empty key,
 * or a key the hive already holds, with a message box and keeps the dialog open. Otherwise it
 * stores the value with SetString and closes. Cancel closes without changing anything.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;

namespace Mirarex.Validator
{
	public sealed partial class NewRegistryEntryWindow : Window
	{
		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
		[Obsolete("For designer use only")]
		public NewRegistryEntryWindow()
		{
			InitializeComponent();
		}

		[SuppressMessage("Microsoft.Security", "CA2000:Dispose objects before losing scope")]
		public NewRegistryEntryWindow(Hive hive)
		{
			InitializeComponent();
			this.hive = hive;
		}

		void AddClick(object sender, RoutedEventArgs e)
		{
			// Both checks compare exactly and are case-sensitive, so a key made only of spaces
			// passes.
			if (txtKey.Text == string.Empty)
				MessageBox.Show("Key cannot be empty.");
			else if (hive.Any(en => en.Key == txtKey.Text))
				MessageBox.Show("Key already in this hive.");
			else
			{
				hive.SetString(txtKey.Text, txtValue.Text);
				Close();
			}
		}

		void CancelClick(object sender, RoutedEventArgs e)
		{
			Close();
		}

		readonly Hive hive;
	}
}
