/*
 * A game as its definition in the extensions folder gives it: its key, name, file system and
 * jobs. Validate builds the file system and the resolver for the base game or the named mod,
 * reports what keeps them from loading, then runs each selected job. It needs no Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Mirarex.Common.IO;
using Mirarex.Pdox;
using Mirarex.Pdox.IO;
using Mirarex.Pdox.Scripting;
using Mirarex.Pdox.Scripting.Csv;
using Mirarex.Pdox.Scripting.Pdo;

namespace Mirarex.Validator
{
	public sealed class GameValidator
	{
		public static readonly string Tag = typeof(GameValidator).Name;

		private readonly Func<DirectoryPath, Logger, GameFileSystem> createFileSystem;

		private sealed class LogLogger : Logger
		{
			public void Info(string message)
			{
				Log.I(Tag, message);
			}
		}

		/// <summary>
		/// Reads a definition; throws where it can't be read.
		/// </summary>
		public GameValidator(FilePath definition)
		{
			var doc = DocTypes.Pdo.FromFile(definition);
			Key = doc.CoerceElement("key").CoerceString();
			Name = doc.CoerceElement("name").CoerceString();
			createFileSystem = FileSystemFactory(doc.CoerceElement("file_system").CoerceString());
			Jobs = doc.Elements("job").Select(CreateJob).ToList();
		}

		public string Key { get; private set; }

		public string Name { get; private set; }

		public IList<ValidatorJob> Jobs { get; private set; }

		private static Func<DirectoryPath, Logger, GameFileSystem> FileSystemFactory(string systemName)
		{
			switch (systemName)
			{
				case "NoMod": return (path, logger) => new NoModFileSystem(path, logger);
				case "Clausewitz": return (path, logger) => new ClausewitzFileSystem(path, logger);
				case "Hoi3Tfh": return (path, logger) => new Hoi3TfhFileSystem(path, logger);
				case "Ck2": return (path, logger) => new Ck2FileSystem(path, logger);
				case "Eu4": return (path, logger) => new Eu4FileSystem(path, logger);
				default: throw new FormatException("Unknown file system \"" + systemName + "\".");
			}
		}

		private static ValidatorJob CreateJob(ElementNode job)
		{
			var format = job.CoerceElement("format").CoerceString();
			DocumentInterpreter interpreter;
			if (format == PdoDocument.DocType)
				interpreter = IsYes(job, "eu4_areas_hack") ? DocTypes.PdoWithEu4AreasHack : DocTypes.Pdo;
			else if (format == CsvDocument.DocType)
				interpreter = DocTypes.Csv(CsvInterpreterOptions.FromElementNode(job.CoerceElement("Options")));
			else if (format == DocTypes.LineFile.Format)
				interpreter = DocTypes.LineFile;
			else
				throw new FormatException("Unknown format \"" + format + "\".");

			return new ValidatorJob(job.CoerceElement("name").CoerceString(), job.CoerceElement("path").CoerceString(),
				job.CoerceElement("pattern").CoerceString(), interpreter, IsYes(job, "hidden"));
		}

		private static bool IsYes(ElementNode job, string name)
		{
			var element = job.Element(name);
			return element != null && element.CoerceString() == "yes";
		}

		/// <summary>
		/// Reports each error found; progress hears of each job as it starts (with no file) and of
		/// each file before it is read.
		/// Stops before the next file once the token is cancelled.
		/// </summary>
		public void Validate(DirectoryPath gamePath, string modName, Action<ValidationError> report, Action<ValidatorJob, CFilePath> progress, CancellationToken token)
		{
			var fileSystem = createFileSystem(gamePath, new LogLogger());
			PathResolver resolver = null;
			try
			{
				if (string.IsNullOrEmpty(modName))
					resolver = fileSystem.CreateResolverForBase();
				else
				{
					var mod = fileSystem.EnumerateMods().FirstOrDefault(m => m.IsInstanceOfMod(modName));
					if (mod == null) report(new ValidationError("Mod not found", "No mod named \"" + modName + "\" was found."));
					else resolver = fileSystem.CreateResolverForMod(mod);
				}
			}
			catch (CorruptModFileException ex)
			{
				report(new ValidationError(ex.File, ex.Message));
			}

			foreach (var error in fileSystem.Errors)
				report(new ValidationError(error.Item1.ToString(), error.Item2));
			if (resolver == null) return;

			foreach (var job in Jobs.Where(j => j.IsSelected))
			{
				progress(job, null);
				foreach (var file in job.GetFiles(resolver))
				{
					if (token.IsCancellationRequested) return;
					progress(job, file);
					var error = job.Check(file);
					if (error != null) report(error);
				}
			}
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
