/*
 * Abstract mod description: subclasses supply its name and name matching, and may record an error.
 */
using Mirarex.Common.IO;

namespace Mirarex.Pdox.IO
{
    public abstract class Mod
    {
        public abstract string ModName { get; }

        public abstract bool IsInstanceOfMod(string name);

        public string Error { get; protected set; }
    }
}
