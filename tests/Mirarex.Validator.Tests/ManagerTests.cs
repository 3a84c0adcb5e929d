/*
 * Integration tests for ValidationManager over a temporary Ck2 game folder. Manager sets the
 * extension path, initializes, selects Ck2 and points it at the folder. Run drives a validation on
 * this thread's Dispatcher, pumping frames until a notification starting "Found" or a 20-second
 * timer stops it, and collects every notification message. The tests cover the error count and
 * notification order, abort and a second run during the first, opening the text editor at an
 * error's line, and which lines the log keeps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Mirarex.Common.IO;
using Xunit;

namespace Mirarex.Validator.Tests
{
	public class ManagerTests
	{
		private static ValidationManager Manager(TempFolder game)
		{
			AppPaths.SetExtensionPath(new DirectoryPath(AppDomain.CurrentDomain.BaseDirectory).ChildDirectory("extensions"));
			var manager = new ValidationManager(new DynamicErrors());
			manager.Initialize();
			manager.SelectedGame = manager.Games.Single(g => g.Key == "Ck2");
			manager.GamePath = game.Path;
			return manager;
		}

		/// <summary>Runs the manager on this thread's Dispatcher until it tells the count of errors.</summary>
		private static List<string> Run(ValidationManager manager, Action<string> onNote)
		{
			var notes = new List<string>();
			var dispatcher = Dispatcher.CurrentDispatcher;
			var found = false;
			DispatcherFrame frame = null;
			// Sets found and ends only the frame being pumped. It is queued through the dispatcher
			// so it runs on the test thread.
			Action stop = () => { found = true; frame.Continue = false; };
			manager.Context.Notifier.Notification += (sender, e) =>
			{
				// The lock guards the list against notifications raised off the test thread.
				lock (notes) notes.Add(e.Message);
				onNote(e.Message);
				if (e.Message.StartsWith("Found")) dispatcher.BeginInvoke(DispatcherPriority.Normal, stop);
			};
			// The timer fires once after 20 seconds so a run that never reports "Found" still ends
			// the wait.
			using (new Timer(state => dispatcher.BeginInvoke(DispatcherPriority.Normal, stop), null, 20000, Timeout.Infinite))
			{
				manager.Run(dispatcher);
				// Frames are pushed until stop has run.
				while (!found)
				{
					frame = new DispatcherFrame();
					Dispatcher.PushFrame(frame);
				}
			}
			return notes;
		}

		[Fact]
		public void RunFillsTheErrorsThroughTheDispatcherAndTellsTheProgress()
		{
			using (var game = new TempFolder()
				.Add("userdir.txt", "data")
				.Add("events/a.txt", "a = {").Add("events/b.txt", "b = {").Add("decisions/c.txt", "c = {"))
			{
				var manager = Manager(game);
				manager.ErrorWait = TimeSpan.FromTicks(-1);
				manager.StatusWait = TimeSpan.FromHours(1);
				var notes = Run(manager, note => { });

				// Each of the three files has an unclosed brace, giving one error per file.
				Assert.Equal(3, manager.Errors.Count);
				// The status wait lets one file of the run be told, the first.
				Assert.StartsWith("Reading events" + Path.DirectorySeparatorChar, notes[1]);
				// With the one reading note removed, the rest is a fixed sequence.
				notes.RemoveAt(1);
				Assert.Equal(new[] { "Running Events...", "Running Common...", "Running Decisions...", "Running Localisation...", "Found 3 error(s)." }, notes);
			}
		}

		[Fact]
		public void AbortStopsBeforeTheNextFileAndASecondRunWaits()
		{
			using (var game = new TempFolder().Add("userdir.txt", "data").Add("events/a.txt", "a = {"))
			{
				var manager = Manager(game);
				// A second Run while the first runs does nothing.
				var notes = Run(manager, note => { if (note.StartsWith("Running")) { manager.Run(Dispatcher.CurrentDispatcher); manager.Abort(); } });

				// Aborting on the first "Running" note stops before events/a.txt is read, so no
				// error is found.
				Assert.Empty(manager.Errors);
				Assert.Equal(new[] { "Running Events...", "Validation cancelled.", "Found 0 error(s)." }, notes);
			}
		}

		[Fact]
		public void CorrectOpensTheFileAtTheErrorsLineInTheTextEditor()
		{
			using (var game = new TempFolder().Add("userdir.txt", "data").Add("events/a.txt", "a = b\r\nc = }"))
			{
				var manager = Manager(game);
				// The shell writes argument {1} into "{0}.line". The assertion shows {0} is the
				// file and {1} the error's line.
				manager.Context.TextEditor.Path = "/bin/sh";
				manager.Context.TextEditor.CommandLine = "-c \"echo {1} > '{0}.line'\"";
				Run(manager, note => { });

				var error = manager.Errors.Single();
				error.CorrectProblem(manager.Errors);
				var line = game.Path.ChildFile("events/a.txt.line");
				// The editor runs apart from the test, so the test polls for the file for up to
				// about five seconds.
				for (var i = 0; i < 100 && !line.Exists(); i++) Thread.Sleep(50);
				Assert.Equal("2", File.ReadAllText(line).Trim());
			}
		}

		[Fact]
		public void TheLogKeepsLinesAtOrAboveItsLevel()
		{
			using (var data = new TempFolder())
			{
				Log.EnsureLoaded(LogLevel.W);
				Log.EnsureLoaded(LogLevel.D);
				Log.I("Test", "hidden line");
				Log.E("Test", "shown line");

				var lines = File.ReadAllLines(data.Path.ChildFile("log.txt"));
				Assert.Equal(2, lines.Length);
				Assert.EndsWith("Log started at level W.", lines[0]);
				Assert.EndsWith(" E Test: shown line", lines[1]);
			}
		}
	}
}
