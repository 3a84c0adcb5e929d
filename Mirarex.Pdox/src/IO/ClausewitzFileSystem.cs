using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mirarex.Common.IO;
using Mirarex.Pdox.Scripting;
using static Mirarex.Pdox.Scripting.DocTypes;

namespace Mirarex.Pdox.IO
{
    public sealed class ClausewitzFileSystem : GameFileSystem
    {

        private IEnumerable<Mod> mods;

        public ClausewitzFileSystem(DirectoryPath gamePath, Logger logger)
            : base(gamePath, logger)
        {
        }

        public override string SystemName { get { return "Clausewitz"; } }

        public override IEnumerable<Mod> EnumerateMods()
        {
            return mods ?? (mods = Directory.EnumerateFiles(GamePath.ChildDirectory("mod"), "*.mod", SearchOption.TopDirectoryOnly).Select(FromFileName).ToList());
        }

        private static Mod FromFileName(string fileName)
        {
            try
            {
                return new ClausewitzMod(FilePath.Create(fileName));
            }
            catch (Exception ex)
            {
                throw new CorruptModFileException("Corrupt mod file: " + fileName, ex, FilePath.Create(fileName));
            }
        }

        /// <summary>
        /// Creates a new <see cref="PathResolver"/> for a mod with mod support.
        /// </summary>
        public override PathResolver CreateResolverForBase()
        {
            return new NoModPathResolver(GamePath);
        }

        /// <summary>
        /// Creates a new <see cref="PathResolver"/> for a mod that is the base for a specified other mod.
        /// </summary>
        /// <exception cref="ArgumentException"><paramref name="mod"/> is not a mod associated with this <see cref="GameFileSystem"/>.</exception>
        public override PathResolver CreateResolverForMod(Mod mod)
        {
            if (mod is ClausewitzMod == false)
                throw new ArgumentException("mod");
            return new ClausewitzModPathResolver(GamePath, ((ClausewitzMod) mod).ModPath);
        }
    }
}
