/*
 * Resolves paths against the application directory instead of a game or mod directory. File
 * listings search under the root path and wrap each hit as a CFilePath bound to this resolver.
 * Both Resolve overloads hand back the input path unchanged and report it as coming from the
 * current mod.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mirarex.Common.IO;

namespace Mirarex.Pdox.IO
{
	public sealed class ApplicationPathResolver : PathResolver
	{
		#region Constructors
		public ApplicationPathResolver(DirectoryPath appPath) : base(appPath) {}
		#endregion

		public override string GetDisplayString(SmartPath path)
		{
			return "<appdir>\\" + path.Path;
		}


		public override IList<CFilePath> GetFiles(DirectoryPath path, string searchPattern, SearchOption searchOption)
		{
			// The relative directory is joined onto RootPath before searching, so callers pass
			// paths relative to the application directory.
			return DirectoryGetFiles(RootPath.ChildDirectory(path), searchPattern, searchOption).Select(
				p => CFilePath.CreatePath(p, this)).ToList();
		}


		public override DirectoryPath Resolve(DirectoryPath path, out SourceType sourceType)
		{
			sourceType = SourceType.CurrentMod;
			return path;
		}


		public override FilePath Resolve(FilePath path, out SourceType sourceType)
		{
			sourceType = SourceType.CurrentMod;
			return path;
		}

		public override bool HasMod
		{
			get { return false; }
		}

		public override bool IsAppResolver
		{
			get { return true; }
		}
	}
}
