/*
 * Tries System.Windows.Clipboard.SetText up to ten times, sleeping 10 ms after each COMException.
 * It returns as soon as one attempt succeeds. After ten failures it shows a message box and the
 * text is not copied; other exceptions are not caught.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace Mirarex.Validator
{
	/// <summary>
	/// A repeated COMException is handled with a sleep and a try later.
	/// </summary>
	internal static class Clipboard
	{
		public static void SetText(string text)
		{
			const int maxRetry = 10;
			for (int i = 0; i < maxRetry; ++i)
			{
				try {
					System.Windows.Clipboard.SetText(text);
				}
				catch (COMException) {
					Thread.Sleep(10);
					continue;
				}
				return;
			}
			const string message = "The clipboard is unavailable at the moment. This problem could be caused by terminal services.";
			MessageBox.Show(message);
		}
	}
}
