/*
 * Tests the game file systems of Mirarex.Pdox.IO against throwaway game folders made of tiny text
 * files and mod descriptors. Each test builds a folder, creates one file system over it, and
 * checks several things: which mods are enumerated, which problems are thrown and which are only
 * recorded, and whether each resolved file comes from the current mod, a base mod or vanilla.
 * GameFolder is also the Logger each file system gets, so its Info messages land in Log for
 * assertions. The last test runs the example program's entry point and captures its console
 * output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mirarex.Common.IO;
using Mirarex.Pdox.IO;
using Xunit;

namespace Mirarex.Pdox.Tests
{
	/// <summary>A game folder built for a test, deleted after it.</summary>
	public sealed class GameFolder : IDisposable, Logger
	{
		/// <summary>
		/// A GUID keeps every instance's folder distinct. Nothing is created until Add writes the
		/// first file.
		/// </summary>
		public readonly DirectoryPath Path = new DirectoryPath(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-" + Guid.NewGuid()));
		public readonly List<string> Log = new List<string>();

		/// <summary>
		/// Creates any missing parent folders and returns this, so calls chain. The default text is
		/// a one-line assignment.
		/// </summary>
		public GameFolder Add(string relativePath, string text = "a = b\r\n")
		{
			var file = Path.ChildFile(relativePath);
			Directory.CreateDirectory(file.ParentDirectory);
			File.WriteAllText(file, text);
			return this;
		}

		public void Info(string message)
		{
			Log.Add(message);
		}

		public void Dispose()
		{
			// Recursive delete, removing every file the test added.
			Directory.Delete(Path, true);
		}
	}

	public class ModTests
	{
		/// <summary>
		/// Turns backslashes into slashes so the expected strings read the same on every platform,
		/// for example "Vanilla events/a.txt".
		/// </summary>
		private static string Display(CFilePath file)
		{
			return file.SourceType + " " + file.DisplayString.Replace('\\', '/');
		}

		[Fact]
		public void NoModSystemHasNoModsAndResolvesIntoTheGame()
		{
			using (var game = new GameFolder().Add("events/a.txt"))
			{
				var system = new NoModFileSystem(game.Path, game);
				Assert.Empty(system.EnumerateMods());
				// The no-mod system throws for any mod resolver request, even with null.
				Assert.Throws<NotSupportedException>(() => system.CreateResolverForMod(null));
				// A backslash path resolves to the same file as its slash form.
				var file = CFilePath.CreatePath("events\\a.txt", system.CreateResolverForBase());
				Assert.Equal(game.Path.ChildFile("events/a.txt"), file.Resolve());
				Assert.Equal("Vanilla events/a.txt", Display(file));
				Assert.Contains("Using file system", game.Log[0]);
			}
		}

		[Fact]
		public void ClausewitzModReplacesAndExtendsFolders()
		{
			using (var game = new GameFolder()
				.Add("events/a.txt").Add("events/b.txt").Add("common/c.txt").Add("history/h.txt")
				.Add("mod/MyMod.mod", "name = \"My Mod\"\r\nreplace = common\r\nextend = events\r\n")
				.Add("mod/MyMod/events/a.txt").Add("mod/MyMod/common/d.txt").Add("mod/MyMod/history/h.txt"))
			{
				var system = new ClausewitzFileSystem(game.Path, game);
				var mod = system.EnumerateMods().Single();
				// A mod matches its descriptor name in any case ("my mod") and also its file name
				// ("MYMOD").
				Assert.True(mod.IsInstanceOfMod("my mod") && mod.IsInstanceOfMod("MYMOD"));
				var resolver = system.CreateResolverForMod(mod);

				// events is extended: the mod's a.txt hides vanilla a.txt, while vanilla b.txt
				// still shows. The results are sorted because their order is not what is tested.
				Assert.Equal(new[] { "CurrentMod <mod>/events/a.txt", "Vanilla events/b.txt" },
					CDirectory.GetFiles(resolver, "events", "*.txt").Select(Display).OrderBy(s => s));
				// common is replaced: only the mod's d.txt is listed, and vanilla c.txt is gone.
				Assert.Equal(new[] { "CurrentMod <mod>/common/d.txt" }, CDirectory.GetFiles(resolver, "common").Select(Display));
				// history is neither replaced nor extended, so the mod's history/h.txt is ignored
				// and the vanilla file resolves.
				Assert.Equal("Vanilla history/h.txt", Display(CFilePath.CreatePath("history/h.txt", resolver)));
				// A directory inside a replaced folder belongs to the current mod.
				Assert.Equal(SourceType.CurrentMod, CDirectoryPath.CreatePath("common", resolver).SourceType);
				// A mod of a different system's type is refused with ArgumentException.
				Assert.Throws<ArgumentException>(() => system.CreateResolverForMod(new Hoi3TfhMod()));
			}
		}

		[Fact]
		public void UnreadableClausewitzDescriptorIsACorruptModFile()
		{
			using (var game = new GameFolder().Add("mod/Bad.mod", "name = { "))
			{
				// The unclosed brace fails at enumeration, and the exception carries the
				// descriptor's file.
				var ex = Assert.Throws<CorruptModFileException>(() => new ClausewitzFileSystem(game.Path, game).EnumerateMods());
				Assert.Equal(game.Path.ChildFile("mod/Bad.mod"), ex.File);
			}
		}

		[Fact]
		public void Eu4ModResolvesThroughItsDependenciesToTheGame()
		{
			// userdir.txt points mods to data/mod. Main depends on Dep and on a missing "Gone",
			// Dep depends back on Main, and broken.mod has an unclosed quote.
			using (var game = new GameFolder()
				.Add("userdir.txt", "data\r\n")
				.Add("events/a.txt").Add("events/b.txt").Add("events/c.txt").Add("decisions/base.txt")
				.Add("data/mod/main.mod", "name = \"Main\"\r\npath = \"mod/main\"\r\ndependencies = { \"Dep\" \"Gone\" }\r\nreplace_path = \"decisions\"")
				.Add("data/mod/main/events/a.txt")
				.Add("data/mod/main/decisions/own.txt")
				.Add("data/mod/dep.mod", "name = \"Dep\"\r\npath = \"mod/dep\"\r\ndependencies = { \"Main\" }")
				.Add("data/mod/dep/events/b.txt")
				.Add("data/mod/nopath.mod", "name = \"No path\"")
				.Add("mod/broken.mod", "name = \"Broken"))
			{
				var system = new Eu4FileSystem(game.Path, game);
				var mods = system.EnumerateMods().ToList();
				// "No path" is still listed, with an Error. broken.mod is not listed but is
				// recorded as an Error in system.Errors instead of being thrown.
				Assert.Equal(new[] { "Dep", "Main", "No path" }, mods.Select(m => m.ModName).OrderBy(s => s));
				Assert.Equal("Missing node 'path'.", mods.Single(m => m.ModName == "No path").Error);
				// A mod with an error never matches its own name.
				Assert.False(mods.Single(m => m.ModName == "No path").IsInstanceOfMod("No path"));
				Assert.Contains(system.Errors, e => e.Item1 == GameFileSystem.ErrorType.Error && e.Item2.Contains("broken.mod"));

				var resolver = system.CreateResolverForMod(mods.Single(m => m.IsInstanceOfMod("main")));
				// The missing dependency is only a Warning, and it is recorded when the resolver
				// is built.
				Assert.Contains(system.Errors, e => e.Item1 == GameFileSystem.ErrorType.Warning && e.Item2.Contains("\"Gone\""));

				var events = CDirectory.GetFiles(resolver, "events", "*.txt", SearchOption.AllDirectories);
				// The order runs current mod, then dependency, then vanilla, and the Main–Dep
				// cycle does not stop resolution.
				Assert.Equal(new[] { "CurrentMod <mod>/events/a.txt", "BaseMod data/mod/dep/events/b.txt", "Vanilla events/c.txt" }, events.Select(Display));
				// replace_path hides vanilla decisions/base.txt from the listing.
				Assert.Equal(new[] { "CurrentMod <mod>/decisions/own.txt" }, CDirectory.GetFiles(resolver, "decisions").Select(Display));
				// Even a path that exists only in vanilla is attributed to the current mod inside
				// a replaced folder.
				Assert.Equal(SourceType.CurrentMod, CFilePath.CreatePath("decisions/base.txt", resolver).SourceType);
				// A folder that nowhere exists gives an empty result, not an exception.
				Assert.Empty(CDirectory.GetFiles(resolver, "missing"));
			}
		}

		[Fact]
		public void UserdirOutsideTheGameMayHaveNoModsAndShowsItsFilesWhole()
		{
			using (var docs = new GameFolder())
			using (var game = new GameFolder().Add("events/c.txt"))
			{
				// userdir.txt holds an absolute path outside the game. That folder has no mod
				// folder yet, so enumeration is simply empty.
				game.Add("userdir.txt", docs.Path);
				Assert.Empty(new Eu4FileSystem(game.Path, game).EnumerateMods());

				// These descriptors give absolute mod paths inside the user folder.
				docs.Add("mod/main.mod", "name = Main\r\npath = \"" + docs.Path + "/mod/main\"\r\ndependencies = { Dep }").Add("mod/main/x.txt")
					.Add("mod/dep.mod", "name = Dep\r\npath = \"" + docs.Path + "/mod/dep\"").Add("mod/dep/events/b.txt");
				var system = new Eu4FileSystem(game.Path, game);
				var resolver = system.CreateResolverForMod(system.EnumerateMods().Single(m => m.ModName == "Main"));
				// Files outside the game show their full path, slash-normalized. Main has no
				// events of its own, so nothing is CurrentMod.
				Assert.Equal(new[] { "BaseMod " + docs.Path.ChildFile("mod/dep/events/b.txt").Path.Replace('\\', '/'), "Vanilla events/c.txt" },
					CDirectory.GetFiles(resolver, "events").Select(Display));
			}
		}

		[Fact]
		public void Ck2ReadsModsFromTheGameWhenUserdirPointsBackAtIt()
		{
			using (var game = new GameFolder().Add("mod/m.mod", "name = \"M\"\r\npath = \"mod/m\"\r\narchive = \"mod/m.zip\""))
			{
				// userdir.txt now names the game folder itself.
				game.Add("userdir.txt", game.Path);
				var system = new Ck2FileSystem(game.Path, game);
				var mod = system.EnumerateMods().Single();
				Assert.Contains("Userdir is same as current dir so not enumerating", game.Log);
				// An archive mod enumerates fine but fails when its resolver is built, with a
				// message mentioning zip.
				var ex = Assert.Throws<CorruptModFileException>(() => system.CreateResolverForMod(mod));
				Assert.Contains("zip", ex.Message);
				Assert.Equal("Crusader Kings II", system.GameDocumentsFolder);
			}
		}

		[Fact]
		public void Hoi3TfhModGoesBeforeItsDependencyTheExpansionAndTheGame()
		{
			// Hoi3Tfh reads mods from tfh/mod. Main's path is relative to tfh, while Dep's path
			// starts at the game folder.
			using (var game = new GameFolder()
				.Add("events/a.txt").Add("events/b.txt").Add("events/c.txt").Add("events/d.txt").Add("common/x.txt")
				.Add("tfh/events/d.txt")
				.Add("tfh/mod/Main.mod", "name = \"Main\"\r\npath = \"mod/Main\"\r\ndependencies = { \"Dep\" }\r\nreplace_path = \"common\"")
				.Add("tfh/mod/Main/events/a.txt")
				.Add("tfh/mod/Dep.mod", "name = \"Dep\"\r\npath = \"tfh/mod/Dep\"")
				.Add("tfh/mod/Dep/events/b.txt"))
			{
				var system = new Hoi3TfhFileSystem(game.Path, game);
				var mod = system.EnumerateMods().Single(m => m.IsInstanceOfMod("main"));
				var resolver = system.CreateResolverForMod(mod);

				// Each file comes from a different layer. The game's own events/d.txt is hidden by
				// the expansion's tfh/events/d.txt.
				Assert.Equal(new[] { "CurrentMod <mod>/events/a.txt", "BaseMod tfh/mod/Dep/events/b.txt", "Vanilla events/c.txt", "Vanilla tfh/events/d.txt" },
					CDirectory.GetFiles(resolver, "events", "*.txt").Select(Display));
				// replace_path common empties the folder even though the game has common/x.txt.
				Assert.Empty(CDirectory.GetFiles(resolver, "common"));
				// The base resolver also prefers the expansion's file over the game's.
				Assert.Equal("Vanilla tfh/events/d.txt", Display(CFilePath.CreatePath("events/d.txt", system.CreateResolverForBase())));
			}
		}

		[Fact]
		public void Hoi3TfhModWithNoPathOrFolderIsCorrupt()
		{
			// a.mod has only an archive and no path. b.mod names a folder that is never created.
			using (var game = new GameFolder().Add("tfh/mod/a.mod", "name = a\r\narchive = a.zip").Add("tfh/mod/b.mod", "name = b\r\npath = mod/b"))
			{
				// Unlike Eu4, a missing path here throws at enumeration, with the reason in the
				// inner exception.
				var ex = Assert.Throws<CorruptModFileException>(() => new Hoi3TfhFileSystem(game.Path, game).EnumerateMods());
				Assert.Contains("'path'", ex.InnerException.Message);

				// With a.mod gone, enumeration succeeds. A missing mod folder and a missing
				// dependency then throw when the resolver is built, where Eu4 only warned.
				File.Delete(game.Path.ChildFile("tfh/mod/a.mod"));
				game.Add("tfh/mod/c.mod", "name = c\r\npath = mod/c\r\ndependencies = { Gone }").Add("tfh/mod/c/x.txt");
				var system = new Hoi3TfhFileSystem(game.Path, game);
				Assert.Throws<CorruptModFileException>(() => system.CreateResolverForMod(system.EnumerateMods().Single(m => m.ModName == "b")));
				var gone = Assert.Throws<CorruptModFileException>(() => system.CreateResolverForMod(system.EnumerateMods().Single(m => m.ModName == "c")));
				Assert.Contains("\"Gone\"", gone.Message);
			}
		}

		[Fact]
		public void ExampleTellsACorruptDescriptorAndItsReason()
		{
			using (var game = new GameFolder().Add("tfh/mod/bad.mod", "name = \"Bad\""))
			{
				var output = new StringWriter();
				Console.SetOut(output);
				// Loads the example assembly by name and calls its Main with five arguments, so
				// the base resolver is used. The boxed int it returns is the exit code.
				var code = Assembly.Load("Mirarex.Pdox.Example").EntryPoint.Invoke(null, new object[] { new[] { "files", game.Path.ToString(), "Hoi3Tfh", "events", "*.txt" } });
				Assert.Equal(1, code);
				// The captured output holds nothing else, because the example's Logger drops Info
				// messages.
				Assert.Equal("Corrupt mod file: " + game.Path.ChildFile("tfh/mod/bad.mod") + " (Missing node 'path'.)", output.ToString().Trim());
			}
		}
	}
}
