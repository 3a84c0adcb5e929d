/*
 * Handles application start-up. It reads command-line switches and starts logging. If logging
 * fails with an IOException, it brings another running copy of the process to the front and exits.
 * After a normal start it applies the optional data and extension directories and installs a
 * handler that logs an unhandled dispatcher exception, tells the user and shuts down.
 * IsInDesignMode lets other classes skip registry work inside the designer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Mirarex.Common.IO;
using Mirarex.Pdox.Scripting;
using Mirarex.Wpf;

namespace Mirarex.Validator
{
	public sealed partial class App : Application
	{
		public static readonly string Tag = typeof(App).Name;

		[DllImport("user32.dll")]
		static extern bool SetForegroundWindow(IntPtr hWnd);

		internal static bool Diagnostic
		{
			get; private set;
		}

		private	static bool? isInDesignMode;
		internal static bool IsInDesignMode
		{
			get
			{
				// Computed once and cached; the nullable field separates "not checked yet" from
				// false.
				if (isInDesignMode.HasValue) return isInDesignMode.Value;
				isInDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());
				return isInDesignMode.Value;
			}
		}

		[Obfuscation(Feature = "renaming", Exclude = false)]
		private static CultureInfo CreateTestCulture()
		{
			return new CultureInfo("se-NO");
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters")]
		[Obfuscation(Feature = "renaming", Exclude = false)]
		private static void TestLocalization()
		{
			CultureInfo testCulture = CreateTestCulture();

			LocalizationManager.UICulture = testCulture;
			Thread.CurrentThread.CurrentCulture = testCulture;
			Thread.CurrentThread.CurrentUICulture = testCulture;
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			// Both switches are matched exactly. -locTest moves LocalizationManager and the
			// thread's culture and UI culture to a fixed test culture. -diagnostic raises logging
			// from level W to level D.
			if (e.Args.Any(a => a == "-locTest"))
				TestLocalization();
			if (e.Args.Any(a => a == "-diagnostic"))
				Diagnostic = true;

			try {
				Log.EnsureLoaded(Diagnostic ? LogLevel.D : LogLevel.W);
			} catch (IOException) { //this is probably due to two instances of the app. Focus the other instance.
				// Looks for other processes with this process's name. Only when there is exactly
				// one, and it has a main window, is that window brought forward. Either way the
				// app shuts down and StartupCore is skipped.
				int id = Process.GetCurrentProcess().Id;
				var procs = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Where(p => p.Id != id).ToList();
				if (procs.Count == 1)
				{
					IntPtr main = procs[0].MainWindowHandle;
					if (main != IntPtr.Zero)
						SetForegroundWindow(main);
				}
				Shutdown();
				return;
			}

			StartupCore(e);
		}

		private void StartupCore(StartupEventArgs e)
		{
			Log.EnsureLoaded(Diagnostic ? LogLevel.D : LogLevel.W);
			SetPath(e.Args, "-extensionDir:", AppPaths.SetExtensionPath);
			SetPath(e.Args, "-dataDir:", AppPaths.SetDataPath);
			DispatcherUnhandledException += App_DispatcherUnhandledException;
		}

		/// <summary>
		/// Takes the first argument that starts with key, ignoring case, and passes the rest of it
		/// as a DirectoryPath: -DataDir:Mods gives Mods. With no such argument setAction is never
		/// called.
		/// </summary>
		private static void SetPath(IEnumerable<string> args, string key, Action<DirectoryPath> setAction)
		{
			var arg = args.FirstOrDefault(a => a.StartsWith(key, StringComparison.OrdinalIgnoreCase));
			if (arg == null) return;
			setAction(new DirectoryPath(arg.Substring(key.Length)));
		}

		[Obfuscation(Feature = "renaming", Exclude = false)]
		private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			Log.E(Tag, Mirarex.Validator.Properties.Resources.App_FatalErrorFormat.FormatCurrentCulture(DateTime.UtcNow, Assembly.GetExecutingAssembly().GetName().Version, e.Exception, _Internal.VersionName));
			MessageBox.Show(Mirarex.Validator.Properties.Resources.App_FatalErrorMessage);
			e.Handled = true;
			DispatcherUnhandledException -= App_DispatcherUnhandledException;
			Shutdown();
		}
	}
}
