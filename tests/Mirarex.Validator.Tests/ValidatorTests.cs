/*
 * These tests build throwaway game and data folders on disk, run the shipped game definitions
 * against them and check the reported errors, along with definition loading, persisted settings
 * and the filterable error list. Each TempFolder creates a fresh folder and makes it the app's
 * data path, so settings written during a test land there and are deleted with it. Tests run one
 * at a time because every TempFolder and the extension-path calls change the same static AppPaths
 * settings. Files are added before validating, since each Validate call reads the folder as it
 * stands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Mirarex.Common.IO;
using Mirarex.Pdox.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mirarex.Validator.Tests
{
	/// <summary>A folder for a test's game or data, deleted after it.</summary>
	public sealed class TempFolder : IDisposable
	{
		/// <summary>
		/// A new GUID per instance keeps the folders of different tests apart; Add writes under
		/// this root and Dispose deletes it.
		/// </summary>
		public readonly DirectoryPath Path = new DirectoryPath(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "validator-" + Guid.NewGuid()));

		public TempFolder()
		{
			Directory.CreateDirectory(Path);
			// Registry and scheme settings saved during the test go to this folder, so nothing
			// carries over from one test to the next.
			AppPaths.SetDataPath(Path);
		}

		/// <summary>
		/// Missing parent folders are created first; returning this lets a test chain calls inside
		/// its using header.
		/// </summary>
		public TempFolder Add(string relativePath, string text)
		{
			var file = Path.ChildFile(relativePath);
			Directory.CreateDirectory(file.ParentDirectory);
			File.WriteAllText(file, text);
			return this;
		}

		public void Dispose()
		{
			Directory.Delete(Path, true);
		}
	}

	public class ValidationTests
	{
		/// <summary>
		/// Loads the game definition copied beside the test binaries as extensions/&lt;key&gt;.txt.
		/// </summary>
		private static GameValidator Shipped(string key)
		{
			return new GameValidator(new DirectoryPath(AppDomain.CurrentDomain.BaseDirectory).ChildDirectory("extensions").ChildFile(key + ".txt"));
		}

		/// <summary>
		/// Each reported error is appended to the list, and the progress callback is ignored; a
		/// null mod name checks the base game alone.
		/// </summary>
		private static List<ValidationError> Validate(GameValidator game, TempFolder folder, string mod, CancellationToken token = default(CancellationToken))
		{
			var errors = new List<ValidationError>();
			game.Validate(folder.Path, mod, errors.Add, (job, file) => { }, token);
			return errors;
		}

		[Fact]
		public void ValidatingAGameAndAModFindsTheirBrokenFiles()
		{
			// Only events/broken.txt is malformed, so good.txt and the area file with its colour
			// block and numbers must pass; the mod's descriptor and files sit under data, the
			// folder that userdir.txt names.
			using (var game = new TempFolder()
				.Add("events/good.txt", "namespace = a\r\n")
				.Add("events/broken.txt", "country_event = {\r\n\tid = 1\r\n\tid = }\r\n")
				.Add("map/area.txt", "my_area = { color = { 1 2 3 } 10 11 }\r\n")
				.Add("userdir.txt", "data")
				.Add("data/mod/mine.mod", "name = \"Mine\"\r\npath = \"mod/mine\"")
				.Add("data/mod/mine/decisions/d.txt", "decisions = { x = { \r\n"))
			{
				var eu4 = Shipped("Eu4");
				Assert.Equal("Eu4", eu4.Key);
				Assert.Equal("Europa Universalis IV", eu4.ToString());

				var baseErrors = Validate(eu4, game, null);
				var error = Assert.Single(baseErrors);
				Assert.Equal("events" + Path.DirectorySeparatorChar + "broken.txt", error.Title);
				// On the third line, "\tid = }", the tab is column 1, so the closing bracket falls
				// at column 7.
				Assert.Equal("Token \"}\" at line 3, column 7 must be a literal or opening bracket. (line 3, column 7)", error.Message);
				Assert.Equal(SourceType.Vanilla, error.SourceType);
				Assert.True(error.CanShowDetails && error.CanCorrectProblem);

				var modErrors = Validate(eu4, game, "mine");
				// Base game errors come before the mod's own errors.
				Assert.Equal(new[] { SourceType.Vanilla, SourceType.CurrentMod }, modErrors.Select(e => e.SourceType).ToArray());
				// Mod file titles start with a literal backslash after <mod>, while the rest of
				// the path uses the platform separator.
				Assert.Equal(@"<mod>\decisions" + Path.DirectorySeparatorChar + "d.txt", modErrors[1].Title);
			}
		}

		[Fact]
		public void AModThatIsMissingOrCorruptIsAnErrorWithNoActions()
		{
			// zip.mod points to an archive that is never written, and bad.mod cannot be parsed.
			using (var game = new TempFolder()
				.Add("userdir.txt", "data")
				.Add("data/mod/zip.mod", "name = \"Zip\"\r\npath = \"mod/zip\"\r\narchive = \"mod/zip.zip\"")
				.Add("data/mod/bad.mod", "name = {")
				.Add("events/broken.txt", "a = {"))
			{
				var missing = Validate(Shipped("Ck2"), game, "Other");
				// An unknown mod name yields "Mod not found" plus an error for the unreadable
				// descriptor; events/broken.txt goes unreported, so no files are checked.
				Assert.Equal(new[] { "Mod not found", "Error" }, missing.Select(e => e.Title));
				Assert.Contains("bad.mod", missing[1].Message);

				var corrupt = Validate(Shipped("Ck2"), game, "Zip");
				Assert.Contains("zip", corrupt[0].Message);
				// The title is the descriptor's full path.
				Assert.Equal(game.Path.ChildFile("data/mod/zip.mod").Path, corrupt[0].Title);
				Assert.All(corrupt, e => Assert.True(e.SourceType == SourceType.Highest && !e.CanShowDetails && !e.CanCorrectProblem));
			}
		}

		[Fact]
		public void OnlySelectedJobsRunAndACancelledRunStops()
		{
			using (var game = new TempFolder()
				.Add("tfh/events/broken.txt", "a = {")
				.Add("localisation/text.csv", "KEY;English;x\r\nBROKEN\r\n"))
			{
				var hoi3 = Shipped("Hoi3Tfh");
				var separator = Path.DirectorySeparatorChar;
				// This definition checks both tfh/events and the localisation CSV, and their
				// errors arrive in that order.
				Assert.Equal(new[] { "tfh" + separator + "events" + separator + "broken.txt", "localisation" + separator + "text.csv" }, Validate(hoi3, game, "").Select(e => e.Title));

				// Clearing IsSelected skips that job on the next run, leaving only the CSV error.
				hoi3.Jobs.Single(j => j.Name == "Events").IsSelected = false;
				Assert.StartsWith("Expected 2 columns, but actually 1 columns at line 2.", Assert.Single(Validate(hoi3, game, "")).Message);

				// A token that is already cancelled produces no errors at all.
				Assert.Empty(Validate(hoi3, game, "", new CancellationToken(true)));
			}
		}
	}

	public class DefinitionTests
	{
		[Fact]
		public void DefinitionsLoadAndOneThatCannotBeReadIsReported()
		{
			// There is one valid definition, one that fails to parse and one naming a file system
			// that does not exist.
			using (var data = new TempFolder()
				.Add("extensions/Good.txt", "key = Good\r\nname = \"Good game\"\r\nfile_system = NoMod\r\njob = { name = Lines path = text pattern = \"*.txt\" format = line-file hidden = yes }")
				.Add("extensions/Broken.txt", "key = Broken\r\nname = {")
				.Add("extensions/Unknown.txt", "key = X\r\nname = X\r\nfile_system = Other"))
			{
				AppPaths.SetExtensionPath(data.Path.ChildDirectory("extensions"));
				var manager = new ValidationManager(new DynamicErrors());
				var notes = new List<string>();
				manager.Context.Notifier.Notification += (sender, e) => notes.Add(e.Message);
				// The handler is attached before Initialize so that the notes raised while loading
				// are captured.
				manager.Initialize();

				var game = Assert.Single(manager.Games);
				Assert.Equal("Good", game.Key);
				var job = Assert.Single(game.Jobs);
				// A hidden job is still selected and still runs.
				Assert.True(job.IsHidden && job.IsSelected);
				Assert.Equal("Lines", job.ToString());
				// Each of the two rejected definitions produces one note, and neither becomes a
				// game.
				Assert.Equal(2, notes.Count);
				Assert.Contains(notes, n => n.Contains("Broken.txt"));
				Assert.Contains(notes, n => n.Contains("Unknown file system \"Other\""));
			}
		}
	}

	public class SettingsTests
	{
		[Fact]
		public void RegistryKeepsWhatIsCommittedAndDropsTheRestOnReset()
		{
			using (new TempFolder())
			{
				var registry = new Registry();
				var hive = registry.MainHive;
				hive.SetString("Key with spaces", @"C:\Program Files\Editor\");
				hive.SetString("Formula", "a=b");
				hive.SetString("FontSize", "12.5");
				// Commit saves the current values; Reset below returns the hive to this state,
				// undoing the change, the addition and the removal.
				registry.Commit();

				hive.SetString("Formula", "changed");
				hive.SetString("Added", "x");
				hive.Remove("FontSize");
				registry.Reset();

				Assert.Same(hive, registry.MainHive);
				// A new Registry reads the committed value back from the data folder, with spaces
				// and backslashes intact.
				Assert.Equal(@"C:\Program Files\Editor\", new Registry().MainHive.GetString("Key with spaces", null));
				Assert.Equal("a=b", hive.GetString("Formula", null));
				Assert.Null(hive.GetString("Added", null));
				Assert.Equal(12.5, hive.GetDouble("FontSize", -1));
				// The three entries are the key with spaces, Formula and FontSize.
				Assert.Equal(3, hive.Count);
			}
		}

		[Fact]
		public void ValuesThatDoNotParseGiveTheDefault()
		{
			using (new TempFolder())
			{
				var hive = new Registry().MainHive;
				hive.SetString("Size", "12,5");
				hive.SetString("Flag", "yes");
				// "12,5" does not parse as a double, so the default of -1 is returned.
				Assert.Equal(-1, hive.GetDouble("Size", -1));
				// "yes" is not a bool, so the default applies; "False" below does parse.
				Assert.True(hive.GetBool("Flag", true));
				hive.SetString("Flag", "False");
				Assert.False(hive.GetBool("Flag", true));
				// Setting a key again replaces its entry rather than adding a second one.
				Assert.Single(hive, e => e.Key == "Flag");
			}
		}

		[Fact]
		public void ASchemeAndTheFilterLevelAreKeptIntoTheNextRun()
		{
			using (var data = new TempFolder())
			{
				// This folder is never created, so no game definitions load.
				AppPaths.SetExtensionPath(data.Path.ChildDirectory("none"));
				var manager = new ValidationManager(new DynamicErrors());
				var schemes = new SchemeCollection(manager.Context);
				schemes.Remember("Eu4", "Mine", @"C:\Games\Old");
				schemes.Remember("Eu4", null, @"C:\Games\Eu4");
				var changed = new List<string>();
				schemes.Schemes[0].PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
				// Remembering the same game and mod again updates the existing scheme in place,
				// raising only GamePath.
				schemes.Remember("Eu4", "Mine", @"C:\Games\New");
				Assert.Equal(new[] { "GamePath" }, changed);

				schemes.Save();
				manager.Errors.ErrorShowLevel = SourceType.BaseMod;
				// Close saves the filter level that the next manager reads back.
				manager.Close();

				var next = new ValidationManager(new DynamicErrors());
				next.Initialize();
				Assert.Equal(SourceType.BaseMod, next.Errors.ErrorShowLevel);
				var kept = new SchemeCollection(next.Context).Schemes;
				Assert.Equal(new[] { @"C:\Games\New", @"C:\Games\Eu4" }, kept.Select(s => s.GamePath));
				// A scheme remembered with a null mod comes back with an empty name.
				Assert.Equal(new[] { "Mine", "" }, kept.Select(s => s.ModName));
				Assert.All(kept, s => Assert.Equal("Eu4", s.GameKey));
			}
		}
	}

	public class ErrorListTests
	{
		[Fact]
		public void TheFilterLevelHidesAndShowsErrorsAndCopiesTheShownOnes()
		{
			using (var game = new TempFolder().Add("events/broken.txt", "a = {"))
			{
				// The first job of the Ck2 definition checks one file directly, through the base
				// resolver of a file system without mods.
				var vanilla = new GameValidator(Shipped()).Jobs[0].Check(CFilePath.CreatePath("events/broken.txt", new NoModFileSystem(game.Path, new NullLogger()).CreateResolverForBase()));
				var noFile = new ValidationError("Mod not found", "No mod named \"X\" was found.");
				var errors = new DynamicErrors { vanilla, noFile };

				// At Dlc the vanilla error is hidden and the one with no source stays visible.
				errors.ErrorShowLevel = SourceType.Dlc;
				Assert.Equal(new[] { noFile }, errors);
				errors.ErrorShowLevel = SourceType.Vanilla;
				Assert.Equal(new[] { vanilla, noFile }, errors);

				Assert.Equal(
					"--- Error 1 of 2 ---\r\nevents" + Path.DirectorySeparatorChar + "broken.txt\r\nThe file was not properly closed by a closing bracket. (line -1, column -1)\r\n" +
					"--- Error 2 of 2 ---\r\nMod not found\r\nNo mod named \"X\" was found.\r\n",
					errors.CopyErrors().Replace(Environment.NewLine, "\r\n"));

				// Removing noFile leaves nothing at Dlc, and the vanilla error comes back first at
				// Vanilla.
				errors.MassRemoveErrors(new[] { noFile });
				errors.ErrorShowLevel = SourceType.Dlc;
				Assert.Empty(errors);
				errors.ErrorShowLevel = SourceType.Vanilla;
				Assert.Equal(0, errors.IndexOf(vanilla));
				// Clear runs while every error is shown, and switching the level afterwards brings
				// none back.
				errors.Clear();
				errors.ErrorShowLevel = SourceType.Dlc;
				errors.ErrorShowLevel = SourceType.Vanilla;
				Assert.Empty(errors);
			}
		}

		private static FilePath Shipped()
		{
			return new DirectoryPath(AppDomain.CurrentDomain.BaseDirectory).ChildDirectory("extensions").ChildFile("Ck2.txt");
		}

		/// <summary>
		/// Discards every message the file system logs.
		/// </summary>
		private sealed class NullLogger : Mirarex.Pdox.Logger
		{
			public void Info(string message)
			{
			}
		}
	}
}
