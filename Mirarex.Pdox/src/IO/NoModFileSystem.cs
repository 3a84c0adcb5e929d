using System;
using System.Collections.Generic;
using System.Linq;
using Mirarex.Common.IO;

namespace Mirarex.Pdox.IO
{
    /// <summary>
    /// A file system with no mod support. All resolve paths go to the game data directory.
    /// </summary>
    public sealed class NoModFileSystem : GameFileSystem
    {
        public NoModFileSystem(DirectoryPath gamePath, Logger logger)
            : base(gamePath, logger)
        {
        }

        public override string SystemName { get { return "NoMod"; } }

        /// <summary>
        /// Creates a new <see cref="PathResolver"/> for a mod with mod support.
        /// </summary>
        public override PathResolver CreateResolverForBase()
        {
            return new NoModPathResolver(GamePath);
        }

        /// <summary>
        /// Returns an empty enumerable collection.
        /// </summary>
        public override IEnumerable<Mod> EnumerateMods()
        {
            return Enumerable.Empty<Mod>();
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <exception cref="NotSupportedException"></exception>
        public override PathResolver CreateResolverForMod(Mod mod)
        {
            throw new NotSupportedException(); // No mods so we don't have to support them
        }
    }
}
