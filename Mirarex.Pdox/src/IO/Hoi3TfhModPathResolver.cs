/*
 * Resolves paths for HoI3 TfH by searching an ordered list of folders: the chosen mod, then its
 * dependencies breadth-first, then the tfh folder, and finally the game root. A lookup returns the
 * first folder that holds the path or whose mod replaces a covering directory, and reports whether
 * that was the current mod, a dependency or the base. Listing unions files from those folders in
 * the same order, stops after the first replacing mod, and returns sorted relative names without
 * duplicates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mirarex.Common.IO;

namespace Mirarex.Pdox.IO
{
    /// <summary>
    /// Handles the mods for HoI3:TfH.
    /// Note that directory separators are sensitive.
    /// </summary>
    internal sealed class Hoi3TfhModPathResolver : PathResolver
    {
        /// <summary>
        /// Requires the mod's folder to exist; allMods is searched only when some mod in the chain
        /// names dependencies.
        /// </summary>
        internal Hoi3TfhModPathResolver(DirectoryPath rootPath, Hoi3TfhMod mod, IList<Hoi3TfhMod> allMods)
            : base(rootPath)
        {
            var modFullPath = rootPath + mod.ModPath;
            if (modFullPath.Exists() == false)
            {
                if (mod.HasArchiveNode)
                    throw new CorruptModFileException("The path " + modFullPath + " does not exist. " +
                        "Note that even if you have the 'archive' node set, you must have files in this path. The Validator does not support looking at zip files.", null, mod.OriginalModFilePath);
                throw new CorruptModFileException("The path " + modFullPath + " does not exist.", null, mod.OriginalModFilePath);
            }

            this.mod = mod;

            // Breadth-first: the mod goes in first, and each dequeued mod not yet listed is
            // appended and its dependencies queued. A mod reached twice keeps its first position,
            // so dependency cycles end.
            var dependenciesQueue = new Queue<Hoi3TfhMod>();
            dependenciesQueue.Enqueue(mod);

            while (dependenciesQueue.Count > 0)
            {
                var currentMod = dependenciesQueue.Dequeue();
                // Contains compares by reference, since neither Mod class here overrides Equals.
                if (dependencySortedMods.Contains(currentMod))
                    continue;

                dependencySortedMods.Add(currentMod);

                // Dependencies are matched by exact, case-sensitive name; an unknown name aborts
                // construction with an exception tied to the descriptor of the mod that listed it.
                foreach (var dep in currentMod.Dependencies)
                    dependenciesQueue.Enqueue(allMods.FirstOrDefault(m => m.ModName == dep) ?? throw new CorruptModFileException(
                        "The dependency \"" + dep + "\" of \"" + currentMod.ModName + "\" was not found.", null, currentMod.OriginalModFilePath));
            }

            // The tfh folder entry goes last, so it ranks below every mod, and its index marks
            // Vanilla results.
            dependencySortedMods.Add(new Hoi3TfhMod());
        }

        /// <summary>
        /// Only the tfh entry is listed, so index 0 is also the last index and every hit reports
        /// Vanilla.
        /// </summary>
        public Hoi3TfhModPathResolver(DirectoryPath rootPath)
            : base(rootPath)
        {
            mod = new Hoi3TfhMod();
            dependencySortedMods.Add(mod);
        }

        private readonly Hoi3TfhMod mod;
        private readonly List<Hoi3TfhMod> dependencySortedMods = new List<Hoi3TfhMod>();

        public override string GetDisplayString(SmartPath resolvedPath)
        {
            // For paths whose text lacks "mod", only the root is stripped unless the remainder
            // begins with BLAH_BLAH. Other paths are checked against the current mod's folder
            // only, so files from dependency mods keep their folder in the label.
            if (resolvedPath.ToString().Contains("mod") == false) // It's in the base game path.
                return CommonOps.GetModDisplayString(resolvedPath, RootPath, DirectoryPath.Create("BLAH_BLAH"));
            return CommonOps.GetModDisplayString(resolvedPath, RootPath, mod.ModPath);
        }

        /// <summary>
        /// GetFilesInternal already returns case-insensitively unique names, so the check here
        /// drops nothing further; each name is wrapped as a CFilePath for this resolver.
        /// </summary>
        public override IList<CFilePath> GetFiles(DirectoryPath path, string searchPattern, SearchOption searchOption)
        {
            var list = new List<CFilePath>();
            var filePaths = GetFilesInternal(path, searchPattern, searchOption);
            var fullList = new List<string>();

            foreach (var file in filePaths)
            {
                System.Diagnostics.Contracts.Contract.Assume(!string.IsNullOrEmpty(file));
                if (fullList.Any(fi => fi.Equals(file, StringComparison.OrdinalIgnoreCase)) == false)
                {
                    list.Add(CFilePath.CreatePath(file, this));
                    fullList.Add(file);
                }
            }

            return list;
        }

        /// <summary>
        /// Resolves a path to a location of the game file, prioritizing mod files over base game files.
        /// </summary>
        public override DirectoryPath Resolve(DirectoryPath path, out SourceType sourceType)
        {
            sourceType = SourceType.Vanilla;

            if (path.Path.Length > 1 && path.Path[1] == ':') // Full path
                return path;

            // Example: with the order current, depA, tfh, a file found only under depA's folder
            // returns that path as BaseMod. A path under a replace_path of the current mod returns
            // the current mod's path as CurrentMod even when the file is absent.
            for (int i = 0; i < dependencySortedMods.Count; i++)
            {
                var totalpath = RootPath + dependencySortedMods[i].ModPath + path;
                if (totalpath.Exists() || dependencySortedMods[i].ReplacePaths.Any(p => p.IsRootOf(path)))
                {
                    if (i == dependencySortedMods.Count - 1)
                    {
                        sourceType = SourceType.Vanilla;
                    }
                    else if (i == 0)
                    {
                        sourceType = SourceType.CurrentMod;
                    }
                    else
                    {
                        sourceType = SourceType.BaseMod;
                    }
                    return totalpath;
                }
            }
            // If no folder matches, the game-root location is returned as Vanilla, whether or not
            // it exists.
            return RootPath + path;
        }

        public override FilePath Resolve(FilePath path, out SourceType sourceType)
        {
            sourceType = SourceType.Vanilla;

            if (path.Path.Length > 1 && path.Path[1] == ':') // Full path
                return path;

            // Same search as the DirectoryPath overload, applied to a file path.
            for (int i = 0; i < dependencySortedMods.Count; i++)
            {
                var totalpath = RootPath + dependencySortedMods[i].ModPath + path;
                if (totalpath.Exists() || dependencySortedMods[i].ReplacePaths.Any(p => p.IsRootOf(path)))
                {
                    if (i == dependencySortedMods.Count - 1)
                    {
                        sourceType = SourceType.Vanilla;
                    }
                    else if (i == 0)
                    {
                        sourceType = SourceType.CurrentMod;
                    }
                    else
                    {
                        sourceType = SourceType.BaseMod;
                    }
                    return totalpath;
                }
            }
            return RootPath + path;
        }

        private IList<string> GetFilesInternal(DirectoryPath path, string searchPattern, SearchOption searchOption)
        {
            var uniqueFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            bool notReplaced = true;
            // Length of the root text plus a separator; for example, C:\Game gives 8.
            int rootLength = RootPath.ToString().Length + 1;
            for (int i = 0; i < dependencySortedMods.Count; i++)
            {
                var dependencyMod = dependencySortedMods[i];
                // Adds the mod folder and its separator: with ModPath text tfh\mod\x the prefix
                // length is 8 + 9 + 1 = 18.
                int modlength = rootLength + dependencyMod.ModPath.ToString().Length + 1;

                var fromDependencyMod = RootPath + dependencyMod.ModPath + path;
                if (fromDependencyMod.Exists())
                {
                    foreach (var item in DirectoryGetFiles(fromDependencyMod, searchPattern, searchOption))
                        uniqueFiles.Add(item.Remove(0, modlength));
                }

                // A mod that replaces a covering directory still contributes its own files, but
                // later mods, the tfh folder and the game root are then skipped.
                if (dependencyMod.ReplacePaths.Any(p => p.IsRootOf(path)))
                {
                    notReplaced = false;
                    break;
                }
            }
            // Game-root files are added only when no mod in the list replaced the directory.
            if (notReplaced)
            {
                foreach (var item in DirectoryGetFiles(RootPath + path, searchPattern, searchOption))
                    uniqueFiles.Add(item.Remove(0, rootLength));
            }

            // The set has already merged names that differ only in case, and the sort ignores case
            // too.
            var initList = new List<string>(uniqueFiles);
            initList.Sort(StringComparer.OrdinalIgnoreCase.Compare);

            return initList;
        }

        public override bool HasMod { get { return true; } }
        public override bool IsAppResolver { get { return false; } }
    }
}
