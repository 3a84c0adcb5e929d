/*
 * Finds mod descriptor files for a game, parses each into a mod with its folder, replaced folders
 * and named dependencies, and builds a resolver that maps game-relative paths onto a chosen mod,
 * its dependencies, or the base game. The file system scans mod folders once and caches the list,
 * and that cached list is what a mod resolver searches to resolve dependency names. The resolver
 * fixes a breadth-first dependency order at construction, and both path resolution and file
 * listing walk that order, letting earlier mods win. CDirectoryPath and CFilePath pair an
 * unresolved relative path with a resolver and resolve lazily on first use.
 */
using System;
using System.IO;
using System.Linq;
using Mirarex.Common.IO;

using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace Mirarex.Pdox.IO
{
	#region Clausewitz Paths

    /// <summary>
    /// Pairs an unresolved directory path with the resolver that will map it, so the same relative
    /// path can point to different folders under different mods.
    /// </summary>
    public sealed class CDirectoryPath
	{
		/// <summary>
		/// Shared placeholder built with the application resolver.
		/// </summary>
		public static readonly CDirectoryPath Empty = CreateApplicationPath( "<empty path>" );

		private readonly PathResolver resolver;
        private readonly DirectoryPath path;
        /// <summary>
        /// Filled on the first Resolve call and reused afterwards, together with sourceType, so the
        /// resolver runs at most once per instance.
        /// </summary>
        private DirectoryPath resolved;
        private SourceType sourceType;

		private CDirectoryPath( DirectoryPath path, PathResolver resolver )
		{
			this.resolver = resolver;
			this.path = path;
		}

		public static CDirectoryPath CreateApplicationPath( string path )
		{
			return CreatePath( path, PathResolver.App );
		}

		public static CDirectoryPath CreatePath( string path, PathResolver resolver )
		{
			return new CDirectoryPath( DirectoryPath.Create( path ), resolver );
		}

		public static CDirectoryPath CreateApplicationPath( DirectoryPath path )
		{
			return CreatePath( path, PathResolver.App );
		}

		public static CDirectoryPath CreatePath( DirectoryPath path, PathResolver resolver )
		{
			return new CDirectoryPath( path, resolver );
		}

		public string DisplayString
		{
			get { return resolver.GetDisplayString( Resolve() ); }
		}

        public DirectoryPath Resolve()
		{
			// The out argument writes sourceType in the same call that fills the cache, so both
			// fields are set together.
			return this.resolved ?? ( this.resolved = resolver.Resolve( this.path, out this.sourceType ) );
		}

		/// <summary>
		/// Passes the unresolved path, not the resolved one, so a mod resolver can merge listings
		/// from every mod folder and the base game.
		/// </summary>
		public IList<CFilePath> GetFiles( string searchPattern, SearchOption searchOption )
		{
			return resolver.GetFiles( path, searchPattern, searchOption );
		}

		public SourceType SourceType
		{
			get
			{
                // Resolve is called only for its side effect of setting sourceType; before the
                // first call the field holds its default value.
                Resolve();
				return sourceType;
			}
		}

        private void ObjectInvariant()
        {
            Contract.Invariant(resolver != null);
            Contract.Invariant(path != null);
        }
	}

    /// <summary>
    /// File counterpart of CDirectoryPath: a relative file path bound to a resolver, resolved
    /// lazily and cached.
    /// </summary>
    public sealed class CFilePath
	{
		public static readonly CFilePath Empty = CreateApplicationPath( "<empty path>" );

		private readonly PathResolver resolver;
        private readonly FilePath path;
        private FilePath resolved;
        private SourceType sourceType;

        private CFilePath(FilePath path, PathResolver resolver)
		{
			this.resolver = resolver;
			this.path = path;
		}

		public static CFilePath CreateApplicationPath( string path )
		{
			return CreatePath( path, PathResolver.App );
		}

		public static CFilePath CreatePath( string path, PathResolver resolver )
		{
			return new CFilePath( FilePath.Create( path ), resolver );
		}

        public static CFilePath CreateApplicationPath(FilePath path)
		{
			return CreatePath( path, PathResolver.App );
		}

        public static CFilePath CreatePath(FilePath path, PathResolver resolver)
		{
			return new CFilePath( path, resolver );
		}

		public string DisplayString
		{
			get { return resolver.GetDisplayString( Resolve() ); }
		}

        public FilePath Resolve()
		{
			return resolved ?? ( resolved = resolver.Resolve( path, out sourceType ) );
		}

		public CDirectoryPath ParentDirectory
		{
			// The parent keeps the same resolver, so it resolves through the same mod order as
			// this file.
			get { return CDirectoryPath.CreatePath( path.ParentDirectory, resolver ); }
		}

        /// <summary>
        /// Returns the path as given, before any mod or base-game mapping.
        /// </summary>
        public FilePath BaseFilePath()
		{
			return path;
		}

		public SourceType SourceType
		{
			get
			{
                Resolve();
				return sourceType;
			}
		}

		#region Comparison Operator Overloads

		public static bool operator ==( CFilePath a, CFilePath b )
		{
			if ( ReferenceEquals( a, null ) )
				return ReferenceEquals( b, null );
			if ( ReferenceEquals( b, null ) )
				return false;
			// Equality looks only at the unresolved path and ignores the resolver, so the same
			// relative file under two different resolvers compares equal.
			return a.path == b.path;
		}

		public static bool operator !=( CFilePath a, CFilePath b )
		{
			return !( a == b );
		}

		public override bool Equals( object obj )
		{
			if ( !( obj is CFilePath ) )
				return false;
			return this == (CFilePath)obj;
		}

		public override int GetHashCode()
		{
			// Hashes the same field that == compares, so equal instances share a hash code in sets
			// and dictionaries.
			return path.GetHashCode();
		}

		#endregion

		public bool IsAppPath
		{
			// True only when this path was created with the application resolver.
			get { return resolver.IsAppResolver; }
		}

        private void ObjectInvariant()
        {
            Contract.Invariant(resolver != null);
            Contract.Invariant(path != null);
        }
	}

	#endregion

    /// <summary>
    /// Shared mod discovery and resolver creation for the two game variants below; subclasses
    /// supply only the documents folder name and the system name.
    /// </summary>
    public abstract class Clausewitz2FileSystem : GameFileSystem
    {
        /// <summary>
        /// Null until EnumerateMods runs; after that it holds the fully materialised mod list that
        /// mod resolvers search for dependencies.
        /// </summary>
        private IList<Clausewitz2Mod> mods;

        public Clausewitz2FileSystem(DirectoryPath gamePath, Logger logger)
            : base(gamePath, logger)
        {

        }

        /// <summary>
        /// Folder name under the personal documents publisher folder, used to find the default mod
        /// directory when userdir.txt gives no data path.
        /// </summary>
        public abstract string GameDocumentsFolder
        { 
            get;
        }


        public override IEnumerable<Mod> EnumerateMods()
        {
            // ToList forces the lazy LoadMods iterator once, so directory scanning and its log
            // lines happen on the first call only.
            return mods ?? (mods = LoadMods().ToList());
        }

        private IEnumerable<Clausewitz2Mod> GetModsInPath( DirectoryPath path )
        {
            // Only top-level .mod files are read; descriptors that fail to parse come back as null
            // from FromFileName and are dropped here.
            return
                from m in Directory.EnumerateFiles( path, "*.mod", SearchOption.TopDirectoryOnly )
                select FromFileName( m ) into m
                where m != null
                select m;
        }

        /// <summary>
        /// Yields mods from up to two places: always the game's own mod folder, then either the
        /// folder named in userdir.txt or the default documents folder, never both.
        /// </summary>
        private IEnumerable<Clausewitz2Mod> LoadMods()
        {
            logger.Info("Loading mod list...");
            
            if (GamePath.ChildDirectory("mod").Exists())
            {
                logger.Info("Mod dir exists in game path " + GamePath + ", enumerating");

                foreach (Clausewitz2Mod m in GetModsInPath(GamePath.ChildDirectory("mod")))
                {
                    logger.Info("Found mod " + m);
                    yield return m;
                }
            }

            FilePath userDir = GamePath.ChildFile("userdir.txt");

            // Any non-blank userdir.txt turns off the default folder, even when it points back at
            // the game folder and so adds no new mods.
            bool useDefaults = true;

            if (userDir.Exists())
            {
                logger.Info("Found userdir file at " + userDir);
                string userDataPath = File.ReadAllText(userDir);
                logger.Info("Userdir data path: " + userDataPath);

                if (userDataPath.Trim().Length > 0)
                {
                    logger.Info("Using data path of " + userDataPath);
                    useDefaults = false;

                    DirectoryPath userDataPathResolved = DirectoryPath.Create(userDataPath.Trim());
                    logger.Info("Using actual data path of: " + userDataPathResolved);

                    if (!Path.IsPathRooted(userDataPathResolved))
                    {
                        // A relative data path is taken against the game folder, e.g. "data" under
                        // C:\Game becomes C:\Game\data.
                        userDataPathResolved = GamePath + userDataPathResolved;
                        logger.Info("Revised data path to: " + userDataPathResolved);
                    }

                    // Compares full paths case-insensitively with trailing backslashes removed, so
                    // C:\Game\ and c:\game match; in that case the game's mod folder has already
                    // been scanned above and is skipped to avoid listing every mod twice.
                    if (string.Compare(Path.GetFullPath(GamePath).TrimEnd('\\'), Path.GetFullPath(userDataPathResolved).TrimEnd('\\'), StringComparison.InvariantCultureIgnoreCase) != 0)
                    {
                        logger.Info("Enumerating from userdir in " + userDataPathResolved);

                        if (userDataPathResolved.ChildDirectory("mod").Exists())
                            foreach (Clausewitz2Mod m in GetModsInPath(userDataPathResolved.ChildDirectory("mod")))
                            {
                                logger.Info("Found mod " + m);
                                yield return m;
                            }
                    }
                    else
                    {
                        logger.Info("Userdir is same as current dir so not enumerating");
                    }
                }
                else
                {
                    logger.Info("Data path is empty so not using it");
                }
            }

            if (useDefaults)
            {
                logger.Info("Examining default directory");

                // Default location: personal documents folder, then the fixed publisher folder,
                // then GameDocumentsFolder, then mod.
                var defaultDir = new DirectoryPath(Environment.GetFolderPath(Environment.SpecialFolder.Personal))
                               .ChildDirectory("Paradox Interactive")
                               .ChildDirectory(GameDocumentsFolder)
                               .ChildDirectory("mod");

                logger.Info("Default directory data path is: " + defaultDir);

                if (defaultDir.Exists())
                {
                    logger.Info("Data path exists");

                    foreach (Clausewitz2Mod m in GetModsInPath(defaultDir))
                    {
                        logger.Info("Found mod " + m);
                        yield return m;
                    }
                }
                else
                {
                    logger.Info("Data path does not exist");
                }
            }
        }

        /// <summary>
        /// Turns a descriptor that cannot be read into a recorded Error entry instead of an
        /// exception, so one bad file does not stop enumeration.
        /// </summary>
        private Clausewitz2Mod FromFileName( string fileName )
        {
			try
			{
                FilePath file = FilePath.Create( fileName );
				return new Clausewitz2Mod( file );
			}
			catch (Exception e)
			{
                Errors.Add(Tuple.Create(ErrorType.Error, "Could not load mod file: " + fileName + " [" + e.Message + "]"));
			}
            return null;
        }

        /// <summary>
        /// Base-game resolver rooted at GamePath, used when no mod is selected.
        /// </summary>
        public override PathResolver CreateResolverForBase()
        {
            return new NoModPathResolver(GamePath);
        }

        /// <summary>
        /// Only mods produced by this class are accepted. The cached mods list is passed along, so
        /// EnumerateMods must have run first; otherwise it is null and the resolver constructor
        /// throws ArgumentNullException. Passing this lets the resolver add dependency warnings to
        /// Errors.
        /// </summary>
        public override PathResolver CreateResolverForMod( Mod mod )
        {
            if ( !( mod is Clausewitz2Mod ) )
                throw new ArgumentException( "mod" );

            return new Clausewitz2ModPathResolver( GamePath, (Clausewitz2Mod)mod, mods, this );
        }
    }

    public sealed class Ck2FileSystem : Clausewitz2FileSystem
    {
        public Ck2FileSystem(DirectoryPath gamePath, Logger logger)
            : base(gamePath, logger)
        {

        }

        /// <summary>
        /// Used by the default mod folder lookup in LoadMods.
        /// </summary>
        public override string GameDocumentsFolder
        {
            get
            { 
                return "Crusader Kings II";
            }
        }

        public override string SystemName
        {
            get
            {
                return "Ck2";
            }
        }
    }


    public sealed class Eu4FileSystem : Clausewitz2FileSystem
    {
        public Eu4FileSystem(DirectoryPath gamePath, Logger logger)
            : base(gamePath, logger)
        {

        }

        /// <summary>
        /// Used by the default mod folder lookup in LoadMods.
        /// </summary>
        public override string GameDocumentsFolder
        {
            get
            {
                return "Europa Universalis IV";
            }
        }

        public override string SystemName
        {
            get
            {
                return "Eu4";
            }
        }
    }

    /// <summary>
    /// One parsed .mod descriptor. When the descriptor has no path node, Error is set and ModPath,
    /// ReplacePaths and Dependencies stay null.
    /// </summary>
    public sealed class Clausewitz2Mod : Mod
    {
        public List<DirectoryPath> ReplacePaths { get; private set; }
        public DirectoryPath ModPath { get; private set; }
        public FilePath OriginalModFilePath { get; private set; } 
        private readonly string modName;
        public List<string> Dependencies { get; private set; }
        public bool HasArchiveNode { get; private set; }

        public override string ToString()
        {
            return string.Format("Clausewitz2Mod ModName={0} ModPath={1} OriginalModFilePath={2}", ModName, ModPath, OriginalModFilePath);
        }

        /// <summary>
        /// replace_path may appear as a single value or as a list of items; both forms yield a
        /// sequence of strings.
        /// </summary>
        private IEnumerable<string> GetReplacePaths(Scripting.ElementNode replacePathNode)
        {
            if (replacePathNode.IsValueElement)
            {
                return new List<string> { replacePathNode.CoerceString() };
            }

            return from e in replacePathNode.Elements("Item") select e.CoerceString();
        }

        public Clausewitz2Mod( FilePath path )
		{
            OriginalModFilePath = path;
		    string modText = File.ReadAllText( path );
            // Escaped quotes are removed from the text before parsing.
            Scripting.Document doc = Scripting.DocTypes.Pdo.FromText( modText.Replace( "\\\"", "" ) );

            modName = doc.CoerceElement( "name" ).CoerceString();
            Scripting.ElementNode pathNode = doc.Element( "path" );
            Scripting.ElementNode archiveNode = doc.Element("archive");

            if (pathNode == null)
            {
                if (archiveNode != null)
                {
                    Error = "Missing the 'path' attribute. Even if you have set 'archive', the Validator cannot read zip files. You must set the 'path' attribute and unzip the files to where the 'path' attribute specifies.";
                }
                else
                {
                    Error = "Missing node 'path'.";
                }
            }
            else
            {
                string modPath = pathNode.CoerceString();
                // A relative path is taken from the descriptor's grandparent folder: a descriptor
                // at C:\Game\mod\foo.mod with path "mod/foo" gives C:\Game\mod\foo.
                ModPath = Path.IsPathRooted(modPath) ?
                    new DirectoryPath(modPath) :
                    path.ParentDirectory.ParentDirectory.ChildDirectory(modPath);

                HasArchiveNode = archiveNode != null;
                // Every replace_path node contributes, and each may hold one or several folders.
                ReplacePaths = 
                    (from e in doc.Elements("replace_path").SelectMany(GetReplacePaths)
                     select new DirectoryPath(e)).ToList();

                Scripting.ElementNode dependencyNode = doc.Element("dependencies");

                // Dependencies are kept as names; they are matched to mods only when a resolver is
                // built.
                if (dependencyNode != null)
                    Dependencies = (from e in dependencyNode.Elements("Item") select e.CoerceString()).ToList();
                else
                    Dependencies = new List<string>();
            }
        }

		public override string ModName
		{
            get { return modName; }
		}

		/// <summary>
		/// Matches a name against either the descriptor name or the mod folder's own name, ignoring
		/// case; a mod that failed to load never matches.
		/// </summary>
		public override bool IsInstanceOfMod( string name )
		{
			if ( ModName == null || ModPath == null )
			{
				return false;
			}

			return ModName.Equals( name, StringComparison.OrdinalIgnoreCase ) || ModPath.Name.Equals( name, StringComparison.OrdinalIgnoreCase );
        }

        private void ObjectInvariant()
        {
            Contract.Invariant(ReplacePaths != null);
            Contract.Invariant(Dependencies != null);
            Contract.Invariant(ModPath != null);
        }
    }

    /// <summary>
    /// Maps relative paths for one selected mod: that mod first, then its dependencies in
    /// breadth-first order, then the base game root.
    /// </summary>
    internal sealed class Clausewitz2ModPathResolver : PathResolver
    {
		readonly Clausewitz2Mod mod;
		/// <summary>
		/// Index 0 is always the selected mod; later entries are its dependencies in the order the
		/// queue below produced.
		/// </summary>
		readonly List<Clausewitz2Mod> dependencySortedMods = new List<Clausewitz2Mod>();

        internal Clausewitz2ModPathResolver( DirectoryPath rootPath, Clausewitz2Mod mod, IList<Clausewitz2Mod> allMods, Clausewitz2FileSystem system )
            : base( rootPath )
        {
			if ( rootPath == null )
			{
				throw new ArgumentNullException( "rootPath" );
			}

			if ( mod == null )
			{
				throw new ArgumentNullException( "mod" );
			}

			if ( allMods == null )
			{
				throw new ArgumentNullException( "allMods" );
			}

			if ( system == null )
			{
				throw new ArgumentNullException( "system" );
			}

            DirectoryPath fullPath = mod.ModPath;
			
			if ( fullPath == null )
			{
				throw new NullReferenceException( "fullPath is null" );
			}

            // The mod folder must exist on disk at construction, since resolution probes files
            // inside it and packed archives are not read.
            if (!fullPath.Exists())
            {
                if (mod.HasArchiveNode)
                    throw new CorruptModFileException("The path " + fullPath + " does not exist. Note that even if you have the 'archive' node set, you must have files in this path. The Validator does not support looking at zip files.", null, mod.OriginalModFilePath);
                else
                    throw new CorruptModFileException("The path " + fullPath + " does not exist.", null, mod.OriginalModFilePath);
            }

            this.mod = mod;

            // breadth first = item with most related dependencies will appear first 
            //  (avoids a mod appearing earlier in the path than a related one that should
            //  appear first)
            var queue = new Queue<Clausewitz2Mod>();

            queue.Enqueue(mod);

            // Example: A depends on B and C, and B depends on C. The loop dequeues A, giving [A]
            // and queuing B and C; then B, giving [A,B] and queuing C; then C, giving [A,B,C]; the
            // second C is skipped. The Contains check also ends dependency cycles.
            while (queue.Count != 0)
            {          
                Clausewitz2Mod tmp = queue.Dequeue();

                if (dependencySortedMods.Contains(tmp))
                {
                    continue;
                }

                if (tmp == null)
                {
                    throw new NullReferenceException("tmp is null");
                }


                // A dependency whose descriptor failed to load stops the whole resolver with an
                // exception that names the dependency.
                if (!string.IsNullOrEmpty(tmp.Error))
                {
                    throw new CorruptModFileException("[Dependency '" + tmp.ModName + "'] " + tmp.Error, null, tmp.OriginalModFilePath);
                }

                dependencySortedMods.Add(tmp);

                foreach (string dep in tmp.Dependencies)
                {
                    // Names are compared with ==, so matching is exact and case-sensitive, unlike
                    // IsInstanceOfMod.
                    List<Clausewitz2Mod> found = allMods.Where(m => m.ModName == dep).ToList();

                    // A missing dependency only produces a warning and is left out of the order.
                    if (found.Count == 0)
                    {
                        string err = "The dependency of name \"" + dep + "\" was not found. It was required as a dependency of \"" + tmp.ModName + "\". Check that this is not an error of some sort.\r\n";
                        system.Errors.Add(Tuple.Create(GameFileSystem.ErrorType.Warning, err));
                        continue;
                    }

                    if (found.Count > 1)
                    {
                        string err = "There were " + found.Count + " instances of the mod with name \"" + dep + "\". ";
                        err += "It was required as a dependency of \"" + tmp.ModName + "\". ";
                        err += "These include the following: ";    

                        foreach (Clausewitz2Mod m in found)
                        {
                            err += "\"" + m.OriginalModFilePath + "\", ";
                        }

                        err += "\r\nThe Validator will arbitrarily choose one of them, but you should really look into this, unless you are doing something funny like using symbolic links.";
                        system.Errors.Add(Tuple.Create(GameFileSystem.ErrorType.Warning, err));
                    }

                    // When several mods share the name, the first in enumeration order is used.
                    queue.Enqueue(found[0]);
                }
            }
		}

        /// <summary>
        /// Removes the folder prefix plus its separator. E.g. mod folder C:\M\foo and resolved
        /// C:\M\foo\common\a.txt give &lt;mod&gt;\common\a.txt; any other path under the root has the
        /// root prefix removed instead, and a path outside it is shown whole.
        /// </summary>
        string GetModDisplayString(SmartPath resolvedPath, DirectoryPath rootPath, DirectoryPath modDirPath )
		{
			string resultString = resolvedPath.ToString();
            bool isModFile = resultString.StartsWith( modDirPath.ToString() );

            if (isModFile)
                resultString = resultString.Remove( 0, modDirPath.ToString().Length + 1 );
            else if ( rootPath.IsRootOf( resolvedPath ) )
                resultString = resultString.Remove( 0, rootPath.ToString().Length + 1 );

			return ( isModFile ? @"<mod>\" : "" ) + resultString;
		}

		public override string GetDisplayString( SmartPath resolvedPath )
		{
			return GetModDisplayString( resolvedPath, RootPath, mod.ModPath );
		}

        /// <summary>
        /// Wraps each merged relative name in a CFilePath bound to this resolver, keeping the first
        /// of any names that differ only by case.
        /// </summary>
        public override IList<CFilePath> GetFiles(DirectoryPath path, string searchPattern, SearchOption searchOption)
        {
            List<CFilePath> result = new List<CFilePath>();
            IList<string> files = GetFilesInternal(path, searchPattern, searchOption);
            IList<string> dupeList = new List<string>();

            foreach ( string file in files )
            {
                Contract.Assume( !string.IsNullOrEmpty( file ) );
                if ( !dupeList.Any( fi => fi.Equals( file, StringComparison.OrdinalIgnoreCase ) ) )
                {
                    result.Add( CFilePath.CreatePath( file, this ) );
                    dupeList.Add( file );
                }
            }

            return result;
        }

        /// <summary>
        /// The first mod in dependency order wins when its folder has the path or one of its
        /// replace paths is a root of it. In that case the mod path is returned even if it does not
        /// exist, which hides the base game copy of a replaced folder.
        /// </summary>
        public override DirectoryPath Resolve(DirectoryPath path, out SourceType sourceType)
		{
			sourceType = SourceType.Vanilla;

            // use absolute path if it is absolute
			if ( path.Path.Length > 1 && path.Path[ 1 ] == ':' )
				return path;

			for ( int i = 0; i < dependencySortedMods.Count; ++i )
			{
                DirectoryPath modResolved = dependencySortedMods[i].ModPath + path;
				if ( modResolved.Exists() || dependencySortedMods[ i ].ReplacePaths.Any( p => p.IsRootOf(path) ) )
				{
					// Index 0 is the selected mod itself; anything found in a dependency is
					// labelled BaseMod.
					sourceType = i == 0 ? SourceType.CurrentMod : SourceType.BaseMod;
					return modResolved;
				}
			}

			return RootPath + path;
		}

        public override FilePath Resolve(FilePath path, out SourceType sourceType)
		{
			sourceType = SourceType.Vanilla;

            // use absolute path if it is absolute
			if ( path.Path.Length > 1 && path.Path[ 1 ] == ':' )
				return path;

			for ( int i = 0; i < dependencySortedMods.Count; ++i )
			{
                FilePath modResolved = dependencySortedMods[i].ModPath + path;
				if ( modResolved.Exists() || dependencySortedMods[ i ].ReplacePaths.Any( p => p.IsRootOf(path) ) )
				{
					sourceType = i == 0 ? SourceType.CurrentMod : SourceType.BaseMod;
					return modResolved;
				}
			}

			return RootPath + path;
		}

        /// <summary>
        /// Gets all the files in the current path that meets the specified search criteria. It excludes files in the root
        /// path that are overridden by a mod.
        /// </summary>
        /// <param name="path">The path from which to based the relative paths.</param>
        /// <param name="searchPattern">The search criteria.</param>
        /// <param name="searchOption">One of the enumeration values that indicates whether the search should include subdirectories.</param>
        /// <returns>The full file names that meet the specified search criteria and are within the path.</returns>
        private IList<string> GetFilesInternal( DirectoryPath path, string searchPattern, SearchOption searchOption )
        {
            // Use a HashSet as we only want unique lists, and the HashSet will not add duplicates.
            HashSet<string> files = new HashSet<string>( StringComparer.OrdinalIgnoreCase );
            // Goes false as soon as a mod in the order replaces exactly this folder, which hides
            // every base-game file in it.
            bool addRootFiles = true;

            // We need the root path in order to shorten our file paths.
            int rootPathLength = ( (string)RootPath ).Length + 1;

            // Results are relative names, made by removing each folder prefix plus one separator,
            // so the same file from several sources collapses into one set entry.
            for ( int i = 0; i < dependencySortedMods.Count; ++i )
			{
                Clausewitz2Mod mod = dependencySortedMods[i];
                int modPathLength = ( (string)mod.ModPath ).Length + 1;
                DirectoryPath modFullPath = mod.ModPath + path;

                // This will add all of the files from the mod that is at the same relative path.
                if ( modFullPath.Exists() )
                {
                    foreach ( string file in DirectoryGetFiles( modFullPath, searchPattern, searchOption ) )
                        files.Add( file.Remove( 0, modPathLength ) );
                }
                
                // If the mod specifies that the path is to be replaced, do not add any of the root files.
                if ( mod.ReplacePaths.Any( p => path == p ) )
				{
                    addRootFiles = false;
					break;
				}
            }

            if ( addRootFiles )
            {
                foreach ( string file in DirectoryGetFiles( RootPath + path, searchPattern, searchOption ) )
                    files.Add( file.Remove( 0, rootPathLength ) );
            }

            List<string> filesArray = new List<string>( files );
            // Sorted case-insensitively so the listing order does not depend on which folder
            // supplied each file.
            filesArray.Sort( StringComparer.OrdinalIgnoreCase.Compare );
            return filesArray;
        }

        public override bool HasMod
        {
            get { return true; }
        }

        public override bool IsAppResolver
        {
            get { return false; }
        }
    }
}
