using System;

namespace Mirarex.Common.IO
{
	/// <summary>
	/// A file or folder path. Backslashes and slashes both separate its parts, and both are kept
	/// as this machine's separator, so a path written on Windows works here too. Two paths are
	/// equal when their text is, ignoring case.
	/// </summary>
	public abstract class SmartPath
	{
		protected SmartPath(string path)
		{
			path = path.Replace('\\', System.IO.Path.DirectorySeparatorChar).Replace('/', System.IO.Path.DirectorySeparatorChar);
			if (path.Length > 1)
				path = path.TrimEnd(System.IO.Path.DirectorySeparatorChar);
			Path = path;
		}

		public string Path { get; private set; }

		public string Name
		{
			get { return System.IO.Path.GetFileName(Path); }
		}

		public DirectoryPath ParentDirectory
		{
			get { return new DirectoryPath(System.IO.Path.GetDirectoryName(Path)); }
		}

		public abstract bool Exists();

		/// <summary>
		/// True when this path is the same folder as <paramref name="other"/> or one above it.
		/// </summary>
		public bool IsRootOf(SmartPath other)
		{
			return other == this || other.Path.StartsWith(Path + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
		}

		public override string ToString()
		{
			return Path;
		}

		public static implicit operator string(SmartPath path)
		{
			return ReferenceEquals(path, null) ? null : path.Path;
		}

		public static bool operator ==(SmartPath a, SmartPath b)
		{
			if (ReferenceEquals(a, null))
				return ReferenceEquals(b, null);
			return !ReferenceEquals(b, null) && string.Equals(a.Path, b.Path, StringComparison.OrdinalIgnoreCase);
		}

		public static bool operator !=(SmartPath a, SmartPath b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return this == obj as SmartPath;
		}

		public override int GetHashCode()
		{
			return StringComparer.OrdinalIgnoreCase.GetHashCode(Path);
		}
	}
}
