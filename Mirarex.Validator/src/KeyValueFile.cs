/*
 * Reads and writes files of user-typed settings, one key=value a line. They are read as line
 * files and split at the first '=', so keys may hold spaces and values any character.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mirarex.Common.IO;
using Mirarex.Pdox.Scripting;

namespace Mirarex.Validator
{
	internal static class KeyValueFile
	{
		public static IList<KeyValuePair<string, string>> Read(FilePath file)
		{
			if (!file.Exists()) return new List<KeyValuePair<string, string>>();

			return (from line in DocTypes.LineFile.FromFile(file).Elements().Select(e => e.Name)
					let index = line.IndexOf('=')
					where index >= 0
					select new KeyValuePair<string, string>(line.Substring(0, index), line.Substring(index + 1))).ToList();
		}

		public static void Write(FilePath file, IEnumerable<KeyValuePair<string, string>> pairs)
		{
			File.WriteAllLines(file, pairs.Select(pair => pair.Key + "=" + pair.Value));
		}
	}
}
