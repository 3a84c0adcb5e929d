/*
 * Maps every relative path straight onto the game folder, reports Vanilla for every lookup, and
 * lists files as names relative to that folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mirarex.Common.IO;

namespace Mirarex.Pdox.IO
{
    /// <summary>
    /// Resolves paths for a game with no concept of mods.
    /// This resolver always resolves to the game's directory.
    /// </summary>
    public sealed class NoModPathResolver : PathResolver
    {
        /// <summary>
        /// Length of the root text plus one separator, removed from absolute paths to make them
        /// relative; for example, C:\Game gives 8.
        /// </summary>
        private readonly int rootPathLength;

        public NoModPathResolver(DirectoryPath rootPath)
            : base(rootPath)
        {
            this.rootPathLength = rootPath.ToString().Length + 1;
        }

        public override string GetDisplayString(SmartPath resolvedPath)
        {
            return resolvedPath.Path.Remove(0, rootPathLength);
        }

        /// <summary>
        /// Each listed path has the root prefix trimmed to give a root-relative name before it is
        /// wrapped as a CFilePath for this resolver.
        /// </summary>
        public override IList<CFilePath> GetFiles(DirectoryPath path, string searchPattern, SearchOption searchOption)
        {
            return
                DirectoryGetFiles(RootPath.ChildDirectory(path), searchPattern, searchOption)
                    .Select(p => CFilePath.CreatePath(p.Remove(0, rootPathLength), this))
                    .ToList();
        }

        public override DirectoryPath Resolve(DirectoryPath path, out SourceType sourceType)
        {
            sourceType = SourceType.Vanilla;
            // A ':' as second character means a drive-qualified path such as C:\x, which is
            // returned unchanged.
            if (path.Path.Length > 1 && path.Path[1] == ':') // Full path
                return path;
            return RootPath.ChildDirectory(path);
        }

        public override FilePath Resolve(FilePath path, out SourceType sourceType)
        {
            sourceType = SourceType.Vanilla;
            if (path.Path.Length > 1 && path.Path[1] == ':') // Full path
                return path;
            return RootPath.ChildFile(path);
        }

        public override bool HasMod { get { return false; } }
        public override bool IsAppResolver { get { return false; } }
    }
}
