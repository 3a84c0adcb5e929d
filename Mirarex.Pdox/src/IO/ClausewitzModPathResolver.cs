/*
 * Resolves game-relative paths for one Clausewitz mod. The mod's .mod descriptor is read once, and
 * its replace and extend entries become directory prefixes, each with a mode. A lookup uses the
 * mode of the first prefix that covers the path: with none it goes to the game folder, with extend
 * it prefers the mod's copy when one exists, and with replace it always points into the mod. File
 * listing merges the mod and game folders by the same rule and returns names relative to the game
 * root, without the mod folder, and deduplicated ignoring case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mirarex.Common.IO;
using Mirarex.Pdox.Scripting;
using static Mirarex.Pdox.Scripting.DocTypes;

namespace Mirarex.Pdox.IO
{
    internal sealed class ClausewitzModPathResolver : PathResolver
    {
        #region Resolve mode enum

        /// <summary>
        /// Pairs a directory prefix from the descriptor with the mode it grants to every path
        /// beneath it.
        /// </summary>
        private struct Resolution
        {
            public DirectoryPath Path { get; private set; }
            public ResolveMode Mode { get; private set; }

            public Resolution(DirectoryPath path, ResolveMode mode)
                : this()
            {
                Path = path;
                Mode = mode;
            }
        }

        /// <summary>
        /// None is the enum's default value, so GetResolveMode yields it when no prefix matches.
        /// </summary>
        private enum ResolveMode
        {
            None,
            Extend,
            Replace
        }

        #endregion

        #region Init and constants

        private const string ModBaseDir = "mod";

        /// <summary>
        /// Relative path mod\&lt;ModPath&gt;; combined with RootPath it reaches the mod's files,
        /// and it is stripped from listed names.
        /// </summary>
        private readonly DirectoryPath modDirPath;
        /// <summary>
        /// Replace entries are added before extend entries, so when prefixes of both kinds cover a
        /// path, replace wins.
        /// </summary>
        private readonly List<Resolution> resolveTargets = new List<Resolution>();

        internal ClausewitzModPathResolver(DirectoryPath rootPath, string modPath)
            : base(rootPath)
        {
            // init
            this.modDirPath = new DirectoryPath(ModBaseDir).ChildDirectory(modPath);

            // Reads the descriptor again from rootPath\mod\<modPath>.mod, where modPath is the
            // file stem taken by ClausewitzMod.
            var doc = Pdo.FromFile(rootPath.ChildDirectory(ModBaseDir).ChildFile(modPath + ".mod"));

            resolveTargets.AddRange(GetTargets(doc, "replace", ResolveMode.Replace));
            resolveTargets.AddRange(GetTargets(doc, "extend", ResolveMode.Extend));
        }

        private static IEnumerable<Resolution> GetTargets(Document doc, string key, ResolveMode resolveMode)
        {
            // Every element with this key becomes one prefix, in document order.
            return doc.Elements(key).Select(e => new Resolution(new DirectoryPath(e.CoerceString()), resolveMode));
        }

        #endregion

        #region Game object methods

        public override string GetDisplayString(SmartPath resolvedPath)
        {
            return CommonOps.GetModDisplayString(resolvedPath, RootPath, modDirPath);
        }

        #endregion

        #region Resolving

        /// <summary>
        /// Wraps each name from GetFilesInternal as a CFilePath bound to this resolver and skips
        /// names already taken under a case-insensitive comparison; each check is a linear scan of
        /// fullList.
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

            // A ':' as second character marks a drive-qualified path such as C:\x, which is
            // returned as is and reported as Vanilla.
            if (path.Path.Length > 1 && path.Path[1] == ':') // Full path
                return path;

            var basePath = RootPath + path;
            if (modDirPath == null)
                return basePath;

            var modPath = RootPath + modDirPath + path;

            // Example: with replace "history", history\a.txt resolves into the mod folder even if
            // the file is absent there; with extend "common", common\b.txt falls back to the game
            // folder when the mod lacks it.
            switch (GetResolveMode(path))
            {
                case ResolveMode.None:
                    return basePath;
                case ResolveMode.Extend:
                    if (modPath.Exists())
                    {
                        sourceType = SourceType.CurrentMod;
                        return modPath;
                    }
                    return basePath;
                case ResolveMode.Replace:
                    sourceType = SourceType.CurrentMod;
                    return modPath;
                default:
                    throw new Exception();
            }
        }

        public override FilePath Resolve(FilePath path, out SourceType sourceType)
        {
            sourceType = SourceType.Vanilla;

            if (path.Path.Length > 1 && path.Path[1] == ':') // Full path
                return path;
            var basePath = RootPath + path;
            if (modDirPath == null)
                return basePath;

            var modPath = RootPath + modDirPath + path;

            // Same choice as the DirectoryPath overload, applied to a file path.
            switch (GetResolveMode(path))
            {
                case ResolveMode.None:
                    return basePath;
                case ResolveMode.Extend:
                    if (modPath.Exists())
                    {
                        sourceType = SourceType.CurrentMod;
                        return modPath;
                    }
                    return basePath;
                case ResolveMode.Replace:
                    sourceType = SourceType.CurrentMod;
                    return modPath;
                default:
                    throw new Exception();
            }
        }

        #endregion

        #region Helpers

        private ResolveMode GetResolveMode(SmartPath basePath)
        {
            if (resolveTargets == null)
                return ResolveMode.None;
            // Takes the mode of the first target whose path is a root of the given path;
            // FirstOrDefault gives None when no target is.
            return resolveTargets.Where(resolution => resolution.Path.IsRootOf(basePath)).Select(resolution => resolution.Mode).FirstOrDefault();
        }

        private IList<string> GetFilesInternal(DirectoryPath path, string searchPattern, SearchOption searchOption)
        {
            var initList = new List<string>();
            var resolveMode = GetResolveMode(path);

            if (resolveMode == ResolveMode.None)
            {
                IList<string> fromBase = DirectoryGetFiles(RootPath + path, searchPattern, searchOption);
                initList.AddRange(fromBase);
            }
            else if (resolveMode == ResolveMode.Extend)
            {
                // In extend mode, mod files are listed before game files; names are made relative
                // below, so a file present in both collapses to one name.
                DirectoryPath fromMod = RootPath + modDirPath + path;
                if (fromMod.Exists())
                    initList.AddRange(DirectoryGetFiles(fromMod, searchPattern, searchOption));
                IList<string> fromBase = DirectoryGetFiles(RootPath + path, searchPattern, searchOption);
                initList.AddRange(fromBase);
            }
            else if (resolveMode == ResolveMode.Replace)
            {
                // In replace mode the game folder is not listed at all.
                IList<string> fromMod = DirectoryGetFiles(RootPath + modDirPath + path, searchPattern, searchOption);
                initList.AddRange(fromMod);
            }

            var fullList = new List<String>(initList.Count);
            foreach (var file in initList)
            {
                // Strips the root and its separator. For example, with root text C:\Game and mod
                // dir mod\foo, C:\Game\mod\foo\common\a.txt becomes mod\foo\common\a.txt, and then
                // common\a.txt.
                string relFile = file.Remove(0, RootPath.ToString().Length + 1);
                if (relFile.StartsWith(modDirPath.ToString()))
                    relFile = relFile.Remove(0, modDirPath.ToString().Length + 1);
                // Duplicate relative names are dropped ignoring case and the first is kept, which
                // in extend mode is the mod's spelling.
                if (fullList.Any(fi => fi.Equals(relFile, StringComparison.OrdinalIgnoreCase)) == false)
                {
                    fullList.Add(relFile);
                }
            }

            return fullList;
        }

        #endregion

        public override bool HasMod { get { return true; } }
        public override bool IsAppResolver { get { return false; } }
    }
}
