/*
 * What the main window shows and runs: the games, the chosen game, folder and mod, and the
 * errors. Run validates on a background thread; errors reach Errors through the Dispatcher,
 * gathered for ErrorWait between hand-overs, and the status log hears which job runs and, at most
 * once per StatusWait, which file is read. A negative wait hands each over at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Mirarex.Common.IO;
using Mirarex.Pdox.IO;

namespace Mirarex.Validator
{
	public sealed class ValidationManager : INotifyPropertyChanged
	{
		private GameValidator selectedGame;
		private string gamePath;
		private string modName;
		private CancellationTokenSource cancellation;
		private volatile bool running;

		public ValidationManager(DynamicErrors errors)
		{
			Errors = errors;
			Context = new ValidationContext();
			Errors.TextEditor = Context.TextEditor;
			Games = new List<GameValidator>();
			StatusWait = TimeSpan.FromMilliseconds(200);
			ErrorWait = TimeSpan.FromMilliseconds(200);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public ValidationContext Context { get; private set; }

		public DynamicErrors Errors { get; private set; }

		public IList<GameValidator> Games { get; private set; }

		public GameValidator SelectedGame
		{
			get { return selectedGame; }
			set { selectedGame = value; RaisePropertyChanged("SelectedGame"); }
		}

		public string GamePath
		{
			get { return gamePath; }
			set { gamePath = value; RaisePropertyChanged("GamePath"); }
		}

		public string ModName
		{
			get { return modName; }
			set { modName = value; RaisePropertyChanged("ModName"); }
		}

		public TimeSpan StatusWait { get; set; }

		public TimeSpan ErrorWait { get; set; }

		/// <summary>
		/// Reads a game from each definition in the extension folder; one that can't be read is
		/// left out and notified.
		/// </summary>
		public void Initialize()
		{
			if (AppPaths.ExtensionPath.Exists())
			{
				foreach (var file in Directory.GetFiles(AppPaths.ExtensionPath, "*.txt").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
				{
					try
					{
						Games.Add(new GameValidator(FilePath.Create(file)));
					}
					catch (Exception ex)
					{
						Context.Notifier.Notify("Could not read the game definition " + file + ": " + ex.Message);
					}
				}
			}
			Errors.ErrorShowLevel = Context.Saver.ErrorShowLevel;
		}

		public void Run(Dispatcher dispatcher)
		{
			if (running) return;
			running = true;

			Errors.Clear();
			var game = SelectedGame;
			var path = new DirectoryPath(GamePath);
			var mod = ModName;
			cancellation = new CancellationTokenSource();
			var token = cancellation.Token;
			new Thread(() => RunCore(dispatcher, game, path, mod, token)) { IsBackground = true }.Start();
		}

		private void RunCore(Dispatcher dispatcher, GameValidator game, DirectoryPath path, string mod, CancellationToken token)
		{
			var pending = new List<ValidationError>();
			var count = 0;
			var lastHandOver = DateTime.UtcNow;
			var lastStatus = DateTime.MinValue;
			Action handOver = () =>
			{
				var batch = pending;
				pending = new List<ValidationError>();
				lastHandOver = DateTime.UtcNow;
				dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { foreach (var error in batch) Errors.Add(error); }));
			};

			try
			{
				game.Validate(path, mod, error =>
				{
					count++;
					pending.Add(error);
					if (DateTime.UtcNow - lastHandOver >= ErrorWait) handOver();
				}, (job, file) =>
				{
					if (file == null)
						Context.Notifier.Notify("Running " + job.Name + "...");
					else if (DateTime.UtcNow - lastStatus >= StatusWait)
					{
						lastStatus = DateTime.UtcNow;
						Context.Notifier.Notify("Reading " + file.DisplayString);
					}
				}, token);
				handOver();
				if (token.IsCancellationRequested) Context.Notifier.Notify("Validation cancelled.");
				Context.Notifier.Notify("Found " + count + " error(s).");
			}
			catch (Exception ex)
			{
				// Thrown again on the UI thread, where the program logs it, tells it and ends.
				dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { throw new InvalidOperationException("The validation failed.", ex); }));
			}
			finally
			{
				running = false;
			}
		}

		public void Abort()
		{
			if (cancellation != null) cancellation.Cancel();
		}

		public void Close()
		{
			Abort();
			Context.Saver.ErrorShowLevel = Errors.ErrorShowLevel;
			Context.Saver.Save();
		}

		private void RaisePropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
