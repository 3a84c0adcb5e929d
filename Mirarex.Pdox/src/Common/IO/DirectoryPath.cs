/*
 * Folder path that builds paths below itself. ChildDirectory and ChildFile normalize the name as a
 * path before joining it, and the two + operators forward to them.
 */
using System.IO;

namespace Mirarex.Common.IO
{
	public sealed class DirectoryPath : SmartPath
	{
		public DirectoryPath(string path)
			: base(path)
		{
		}

		public static DirectoryPath Create(string path)
		{
			return new DirectoryPath(path);
		}

		public DirectoryPath ChildDirectory(string name)
		{
			// The name goes through the SmartPath constructor first, so "mods/x/" is joined as
			// "mods" and "x" with the local separator and no trailing one.
			return new DirectoryPath(System.IO.Path.Combine(Path, new DirectoryPath(name)));
		}

		public FilePath ChildFile(string name)
		{
			return FilePath.Create(System.IO.Path.Combine(Path, new DirectoryPath(name)));
		}

		public override bool Exists()
		{
			return Directory.Exists(Path);
		}

		public static DirectoryPath operator +(DirectoryPath root, DirectoryPath path)
		{
			return root.ChildDirectory(path);
		}

		public static FilePath operator +(DirectoryPath root, FilePath path)
		{
			return root.ChildFile(path);
		}
	}
}
