using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using Mirarex.Common.IO;

namespace Mirarex.Pdox.IO
{
    [ContractClass(typeof(GameFileSystemContract))]
    public abstract class GameFileSystem
    {
        public enum ErrorType
        {
            Info,
            Warning,
            Error
        }

        protected readonly Logger logger;

        protected GameFileSystem(DirectoryPath gamePath, Logger logger)
        {
            logger.Info("Using file system " + this);
            GamePath = gamePath;
            Errors = new List<Tuple<ErrorType, string>>();
            this.logger = logger;
        }

        /// <summary>File system name, e.g <see cref="ClausewitzFileSystem"/></summary> 
        public abstract string SystemName { get; }

        /// <summary>
        /// Creates a new <see cref="PathResolver"/> for a mod with mod support.
        /// </summary>
        public abstract PathResolver CreateResolverForBase();

        /// <summary>
        /// Creates a new <see cref="PathResolver"/> for a mod that is the base for a specified other mod.
        /// </summary>
        /// <exception cref="ArgumentException"><paramref name="mod"/> is not a mod associated with this <see cref="GameFileSystem"/>.</exception>
        public abstract PathResolver CreateResolverForMod(Mod mod);

        /// <summary>
        /// Finds and parses all mod files.
        /// </summary>
        public abstract IEnumerable<Mod> EnumerateMods();

        /// <summary>The directory of the source data of the game.</summary>
        protected DirectoryPath GamePath { get; private set; }

        public List<Tuple<ErrorType, string>> Errors { get; private set; }
    }
}
