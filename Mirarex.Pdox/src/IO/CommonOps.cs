/*
 * Turns a resolved absolute path into a short label relative to the game root, and prefixes it
 * with <mod>\ when it lies inside the given mod folder.
 */
using Mirarex.Common.IO;

namespace Mirarex.Pdox.IO
{
    public static class CommonOps
    {
        public static string GetModDisplayString(SmartPath resolvedPath, DirectoryPath rootPath, DirectoryPath modDirPath)
        {
            var basicDisplayString = resolvedPath.ToString().Remove(0, rootPath.ToString().Length + 1);
            bool fromMod = basicDisplayString.StartsWith(modDirPath.ToString());
            if (fromMod)
                basicDisplayString = basicDisplayString.Remove(0, modDirPath.ToString().Length + 1);
            return (fromMod ? @"<mod>\" : "") + basicDisplayString;
        }
    }
}
