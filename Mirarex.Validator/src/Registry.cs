/*
 * The user's settings, kept in registry.txt in AppPaths.DataPath. Commit writes the main hive;
 * Reset reloads the same hive from the file, dropping what was not committed.
 */
using System.Collections.Generic;
using System.Linq;
using Mirarex.Common.IO;

namespace Mirarex.Validator
{
	public class Registry
	{
		private readonly FilePath file = AppPaths.DataPath.ChildFile("registry.txt");

		public Registry()
		{
			MainHive = new Hive();
			Reset();
		}

		public Hive MainHive { get; private set; }

		public void Commit()
		{
			KeyValueFile.Write(file, MainHive.Select(entry => new KeyValuePair<string, string>(entry.Key, entry.Value)));
		}

		public void Reset()
		{
			MainHive.Clear();
			foreach (var pair in KeyValueFile.Read(file))
				MainHive.SetString(pair.Key, pair.Value);
		}
	}
}
