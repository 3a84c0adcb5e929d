/*
 * A small command-line tool with two modes. In the first it parses a file as PDO and writes it
 * back as text. In the second it builds the game file system named on the command line, lists its
 * mods, and lists the files of a folder as the chosen resolver gives them. Exit code 0 means
 * success, 1 a parse error, corrupt mod file or unmatched mod, and 2 bad usage or an unknown file
 * system. Program serves as its own Logger and is handed to every file system it builds.
 */
using System;
using System.IO;
using Mirarex.Common.IO;
using Mirarex.Pdox;
using Mirarex.Pdox.IO;
using Mirarex.Pdox.Scripting;

// parse FILE: the file written back as PDO, or its syntax error.
// files GAME_DIR SYSTEM FOLDER PATTERN [MOD]: the game's mods, then the files of FOLDER as the
// resolver for MOD (or the base game) gives them.
class Program : Logger
{
	/// <summary>
	/// Discards every message, so file-system logging never mixes into the console output. A test
	/// compares that output exactly.
	/// </summary>
	public void Info(string message)
	{
	}

	static int Main(string[] args)
	{
		if (args.Length == 2 && args[0] == "parse")
		{
			try
			{
				Console.Write(DocTypes.Pdo.ToText(DocTypes.Pdo.FromFile(FilePath.Create(args[1]))));
				return 0;
			}
			catch (ParseException ex)
			{
				// StartLine and StartColumn are -1 when the error sits at the end of the input,
				// such as an unclosed brace.
				Console.WriteLine("{0} (line {1}, column {2}, {3})", ex.Message, ex.Range.StartLine, ex.Range.StartColumn, ex.ErrorCode);
				return 1;
			}
		}
		if ((args.Length == 5 || args.Length == 6) && args[0] == "files")
		{
			var gamePath = new DirectoryPath(Path.GetFullPath(args[1]));
			GameFileSystem system;
			switch (args[2])
			{
				case "NoMod": system = new NoModFileSystem(gamePath, new Program()); break;
				case "Clausewitz": system = new ClausewitzFileSystem(gamePath, new Program()); break;
				case "Hoi3Tfh": system = new Hoi3TfhFileSystem(gamePath, new Program()); break;
				case "Ck2": system = new Ck2FileSystem(gamePath, new Program()); break;
				case "Eu4": system = new Eu4FileSystem(gamePath, new Program()); break;
				default: Console.WriteLine("Unknown file system " + args[2]); return 2;
			}
			// With five arguments the base-game resolver is used from the start. With six it stays
			// null until a mod matches args[5].
			PathResolver resolver = args.Length == 5 ? system.CreateResolverForBase() : null;
			try
			{
				foreach (var mod in system.EnumerateMods())
				{
					Console.WriteLine("mod: " + mod.ModName + (mod.Error == null ? "" : " (" + mod.Error + ")"));
					// The loop keeps going after a match, so if several mods match, the last one
					// wins.
					if (args.Length == 6 && mod.IsInstanceOfMod(args[5]))
						resolver = system.CreateResolverForMod(mod);
				}
			}
			catch (CorruptModFileException ex)
			{
				// Puts the inner exception's message in parentheses, for example "Corrupt mod
				// file: <path> (Missing node 'path'.)".
				Console.WriteLine(ex.Message + (ex.InnerException == null ? "" : " (" + ex.InnerException.Message + ")"));
				return 1;
			}
			// With six arguments, reaching here null means no enumerated mod matched the name.
			if (resolver == null)
			{
				Console.WriteLine("Mod not found: " + args[5]);
				return 1;
			}
			foreach (var error in system.Errors)
				Console.WriteLine(error.Item1 + ": " + error.Item2);
			// Each line is the source type, a tab, then the display string.
			foreach (var file in CDirectory.GetFiles(resolver, args[3], args[4], SearchOption.AllDirectories))
				Console.WriteLine(file.SourceType + "\t" + file.DisplayString);
			return 0;
		}
		Console.WriteLine("usage: parse FILE | files GAME_DIR SYSTEM FOLDER PATTERN [MOD]");
		return 2;
	}
}
