/*
 * Reads one .mod descriptor and takes its name element as the mod name. It takes the descriptor
 * file's name without extension as ModPath, which the resolver uses as the mod's folder under mod.
 */
using System;
using Mirarex.Common.IO;
using Mirarex.Pdox.Scripting;
using static Mirarex.Pdox.Scripting.DocTypes;

namespace Mirarex.Pdox.IO
{
    public sealed class ClausewitzMod : Mod
    {
        private readonly string modName;

        public ClausewitzMod(FilePath path)
        {
            var doc = Pdo.FromFile(path);
            modName = doc.CoerceElement("name").CoerceString();
            ModPath = path.NameWithoutExtension;
        }

        public override string ModName { get { return modName; } }
        public string ModPath { get; private set; }

        public override bool IsInstanceOfMod(string name)
        {
            // Matching ignores case, so a caller can name the mod by its declared name or by its
            // file stem.
            return ModName.Equals(name, StringComparison.OrdinalIgnoreCase) || ModPath.Equals(name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
