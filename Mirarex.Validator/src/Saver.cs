/*
 * What the program keeps between runs: the window placement, the error filter level and the
 * schemes, in saver.txt in AppPaths.DataPath. Each scheme is three lines, its game key first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirarex.Common.IO;
using Mirarex.Pdox.IO;

namespace Mirarex.Validator
{
	/// <summary>
	/// Loads saver.txt when made and writes all of it back on Save.
	/// </summary>
	public sealed class Saver
	{
		private const string windowPlacementKey = "WindowPlacement";
		private const string errorShowLevelKey = "ErrorShowLevel";
		private const string gameKeyKey = "Scheme.GameKey";
		private const string modNameKey = "Scheme.ModName";
		private const string gamePathKey = "Scheme.GamePath";

		/// <summary>
		/// The path is taken when the Saver is made, so AppPaths.DataPath must be set before that.
		/// </summary>
		private readonly FilePath file = AppPaths.DataPath.ChildFile("saver.txt");

		public Saver()
		{
			Schemes = new List<Scheme>();
			// A missing file yields no pairs, leaving no placement, the default SourceType and no
			// schemes.
			foreach (var pair in KeyValueFile.Read(file))
			{
				SourceType level;
				// Scheme keys depend on order: a game key starts a scheme, and the mod name and
				// path that follow fill the last one. So GameKey=a, ModName=m, GameKey=b gives two
				// schemes, the second with null mod and path. Scheme lines before any game key,
				// unknown keys and levels that don't parse are skipped.
				if (pair.Key == windowPlacementKey) WindowPlacementInfo = pair.Value;
				else if (pair.Key == errorShowLevelKey && Enum.TryParse(pair.Value, out level)) ErrorShowLevel = level;
				else if (pair.Key == gameKeyKey) Schemes.Add(new Scheme { GameKey = pair.Value });
				else if (pair.Key == modNameKey && Schemes.Count != 0) Schemes.Last().ModName = pair.Value;
				else if (pair.Key == gamePathKey && Schemes.Count != 0) Schemes.Last().GamePath = pair.Value;
			}
		}

		public string WindowPlacementInfo { get; set; }

		public SourceType ErrorShowLevel { get; set; }

		public IList<Scheme> Schemes { get; set; }

		public void Save()
		{
			var pairs = new List<KeyValuePair<string, string>>
			{
				new KeyValuePair<string, string>(windowPlacementKey, WindowPlacementInfo),
				new KeyValuePair<string, string>(errorShowLevelKey, ErrorShowLevel.ToString()),
			};
			foreach (var scheme in Schemes)
			{
				pairs.Add(new KeyValuePair<string, string>(gameKeyKey, scheme.GameKey));
				// A null value is written as a bare "key=" line and reads back as an empty string.
				pairs.Add(new KeyValuePair<string, string>(modNameKey, scheme.ModName));
				pairs.Add(new KeyValuePair<string, string>(gamePathKey, scheme.GamePath));
			}
			KeyValueFile.Write(file, pairs);
		}
	}
}
