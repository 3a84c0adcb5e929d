/*
 * A file path that can be made only through Create. It gives its name without extension and checks
 * that the file exists.
 */
using System.IO;

namespace Mirarex.Common.IO
{
	public sealed class FilePath : SmartPath
	{
		private FilePath(string path)
			: base(path)
		{
		}

		public static FilePath Create(string path)
		{
			return new FilePath(path);
		}

		public string NameWithoutExtension
		{
			get { return System.IO.Path.GetFileNameWithoutExtension(Path); }
		}

		public override bool Exists()
		{
			return File.Exists(Path);
		}
	}
}
