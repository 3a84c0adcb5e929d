using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mirarex.Pdox.Scripting;
using static Mirarex.Pdox.Scripting.DocTypes;
using Mirarex.Common.IO;

namespace Mirarex.Pdox.IO
{
    public sealed class Hoi3TfhFileSystem : GameFileSystem
    {
        private IList<Hoi3TfhMod> mods;

        public Hoi3TfhFileSystem(DirectoryPath gamePath, Logger logger)
            : base(gamePath, logger)
        {
        }

        public override string SystemName { get { return "Hoi3Tfh"; } }

        public override IEnumerable<Mod> EnumerateMods()
        {
            return mods ?? (mods = Directory.EnumerateFiles(GamePath.ChildDirectory("tfh").ChildDirectory("mod"), "*.mod", SearchOption.TopDirectoryOnly).Select(FromFileName).ToList());
        }

        private static Hoi3TfhMod FromFileName(string fileName)
        {
            try
            {
                return new Hoi3TfhMod(FilePath.Create(fileName));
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
            return new Hoi3TfhModPathResolver(GamePath);
        }

        /// <summary>
        /// Creates a new <see cref="PathResolver"/> for a mod that is the base for a specified other mod.
        /// </summary>
        /// <exception cref="ArgumentException"><paramref name="mod"/> is not a mod associated with this <see cref="GameFileSystem"/>.</exception>
        public override PathResolver CreateResolverForMod(Mod mod)
        {
            if (mod is Hoi3TfhMod == false)
                throw new ArgumentException("mod");
            return new Hoi3TfhModPathResolver(GamePath, (Hoi3TfhMod) mod, mods);
        }
    }
}
