/*
 * Where the program keeps its data (log, registry, saver) and finds its game definitions. Both
 * default to the program's folder; the -dataDir: and -extensionDir: switches change them.
 */
using System;
using Mirarex.Common.IO;

namespace Mirarex.Validator
{
	public static class AppPaths
	{
		private static readonly DirectoryPath programPath = new DirectoryPath(AppDomain.CurrentDomain.BaseDirectory);

		static AppPaths()
		{
			DataPath = programPath;
			ExtensionPath = programPath.ChildDirectory("extensions");
		}

		public static DirectoryPath DataPath { get; private set; }

		public static DirectoryPath ExtensionPath { get; private set; }

		public static void SetDataPath(DirectoryPath path)
		{
			DataPath = path;
		}

		public static void SetExtensionPath(DirectoryPath path)
		{
			ExtensionPath = path;
		}
	}
}
