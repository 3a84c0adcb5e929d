/*
 * Describes one HoI3 TfH mod from its .mod descriptor: its name, its folder under tfh, its
 * replace_path prefixes and the names of mods it depends on. The parameterless constructor instead
 * builds an entry for the tfh folder itself, with no replace paths or dependencies, which the
 * resolver places last in its search order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirarex.Common.IO;
using Mirarex.Pdox.Scripting;
using static Mirarex.Pdox.Scripting.DocTypes;

namespace Mirarex.Pdox.IO
{
    public sealed class Hoi3TfhMod : Mod
    {
        private readonly string modName;

        public List<DirectoryPath> ReplacePaths { get; private set; }
        public List<string> Dependencies { get; private set; }
        public DirectoryPath ModPath { get; private set; }
        public bool HasArchiveNode { get; private set; }
        public FilePath OriginalModFilePath { get; private set; }

        /// <summary>
        /// OriginalModFilePath stays null here and HasArchiveNode stays false.
        /// </summary>
        public Hoi3TfhMod()
        {
            ReplacePaths = new List<DirectoryPath>();
            Dependencies = new List<string>();
            modName = "tfh";
            ModPath = DirectoryPath.Create("tfh");
        }

        public Hoi3TfhMod(FilePath path)
        {
            OriginalModFilePath = path;
            var doc = Pdo.FromFile(path);
            modName = doc.CoerceElement("name").CoerceString();

            var pathElement = doc.Element("path");
            var archiveElement = doc.Element("archive");

            // A descriptor with archive but no path gets a message saying zipped mods are not
            // read; a descriptor with neither gets the plain missing-node message.
            if (pathElement == null)
            {
                if (archiveElement != null)
                {
                    throw new CorruptModFileException("Missing the 'path' attribute. Even if you have set 'archive', the Validator cannot read zip files. " +
                        "You must set the 'path' attribute and unzip the files to where the 'path' attribute specifies.", null, path);
                }
                throw new CorruptModFileException("Missing node 'path'.", null, path);
            }

            DirectoryPath localModPath = new DirectoryPath(pathElement.CoerceString());
            // Paths are made relative to the game root under tfh: mod\mymod becomes tfh\mod\mymod,
            // while a path already starting with the text tfh, in any case, is kept as is.
            if (localModPath.Path.StartsWith("tfh", StringComparison.OrdinalIgnoreCase) == false)
                localModPath = DirectoryPath.Create("tfh") + localModPath;
            ModPath = localModPath;

            HasArchiveNode = archiveElement != null;

            // replace_path entries mark directories whose deeper contents this mod hides from the
            // resolver's search.
            ReplacePaths = doc.Elements("replace_path").Select(e => new DirectoryPath(e.CoerceString())).ToList();

            var dependencies = doc.Element("dependencies");
            // Dependencies come from Item elements inside dependencies; a missing node gives an
            // empty list rather than null.
            if (dependencies != null)
                Dependencies = dependencies.Elements("Item").Select(e => e.CoerceString()).ToList();
            else
                Dependencies = new List<string>();
        }

        public override string ModName { get { return modName; } }

        public override bool IsInstanceOfMod(string name)
        {
            // Matches ignoring case on either the declared name or the Name of ModPath.
            return ModName.Equals(name, StringComparison.OrdinalIgnoreCase) || ModPath.Name.Equals(name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
