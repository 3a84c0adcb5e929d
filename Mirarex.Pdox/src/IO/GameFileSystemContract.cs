/*
 * Code Contracts class for GameFileSystem. It declares that Errors stays non-null, that SystemName
 * is non-empty, and that the resolver methods and the mod list never return null. Its bodies
 * return null only so they compile, since the contract tools read the Ensures calls.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace Mirarex.Pdox.IO
{
    [ContractClassFor(typeof(GameFileSystem))]
    internal abstract class GameFileSystemContract : GameFileSystem
    {
#pragma warning disable 169
#pragma warning disable 649

        [ContractInvariantMethod]
        private void Invariants()
        {
            Contract.Invariant(Errors != null);
        }

#pragma warning restore 169
#pragma warning restore 649

        /// <summary>
        /// Never constructed, so the null arguments passed to the base constructor are never used.
        /// </summary>
        private GameFileSystemContract()
            : base(null, null)
        {

        }

        public override string SystemName
        {
            get
            {
                Contract.Ensures(!string.IsNullOrEmpty(Contract.Result<string>()));
                return null;
            }
        }

        public override PathResolver CreateResolverForBase()
        {
            Contract.Ensures(Contract.Result<PathResolver>() != null);
            return null;
        }

        public override PathResolver CreateResolverForMod(Mod mod)
        {
            Contract.Ensures(Contract.Result<PathResolver>() != null);
            return null;
        }

        public override IEnumerable<Mod> EnumerateMods()
        {
            Contract.Ensures(Contract.Result<IEnumerable<Mod>>() != null);
            return null;
        }
    }
}
