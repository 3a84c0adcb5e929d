/*
 * The text editor that Correct opens a file in, kept in the registry. The command line takes {0}
 * the file and {1} the line. With no editor path the file opens with the program the system
 * gives it.
 */
using System.Diagnostics;
using Mirarex.Pdox.Scripting;

namespace Mirarex.Validator
{
	public class TextEditor
	{
		private const string pathKey = "TextEditor.Path";
		private const string commandLineKey = "TextEditor.CommandLine";

		private readonly Registry registry;

		public TextEditor(Registry registry)
		{
			this.registry = registry;
		}

		public string Path
		{
			get { return registry.MainHive.GetString(pathKey, string.Empty); }
			set { registry.MainHive.SetString(pathKey, value); }
		}

		public string CommandLine
		{
			get { return registry.MainHive.GetString(commandLineKey, "\"{0}\""); }
			set { registry.MainHive.SetString(commandLineKey, value); }
		}

		public void Open(string file, int line)
		{
			if (string.IsNullOrEmpty(Path)) Process.Start(file);
			else Process.Start(Path, CommandLine.FormatCurrentCulture(file, line));
		}
	}
}
