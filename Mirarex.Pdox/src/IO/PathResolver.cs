/*
 * Base class for turning file and directory paths into a resolved location and a SourceType, with
 * one shared resolver rooted at the working directory. Subclasses supply resolution, display text
 * and file listing. They can call DirectoryGetFiles, which returns an empty list for a missing
 * directory and drops extension-wildcard over-matches.
 */
using System.Diagnostics.Contracts;
using System.Linq;
using System.IO;
using System;
using System.Collections.Generic;
using io = System.IO;
using Mirarex.Common.IO;

namespace Mirarex.Pdox.IO {
	[ContractClass(typeof(PathResolverContract))]
	public abstract class PathResolver {
		public static PathResolver App { get { return _app; } }
		static readonly PathResolver _app;
		protected DirectoryPath RootPath { get; private set; }

		public abstract FilePath Resolve(FilePath path, out SourceType sourceType);
		public abstract DirectoryPath Resolve(DirectoryPath path, out SourceType sourceType);
		public abstract string GetDisplayString(SmartPath resolvedPath);
		public abstract IList<CFilePath> GetFiles(DirectoryPath path, string searchPattern, SearchOption searchOption);

		public abstract bool HasMod { get; }
		public abstract bool IsAppResolver { get; }

		protected PathResolver(DirectoryPath rootPath) { RootPath = rootPath; }

		/// <summary>
		/// Runs once before the type is first used, so App keeps the working directory of that
		/// moment even if the directory changes later.
		/// </summary>
		static PathResolver() {
			_app = new ApplicationPathResolver(DirectoryPath.Create(Environment.CurrentDirectory));
		}
		private void ObjectInvariant() {
		}
		/// <summary>
		/// True only for exactly five characters of the form '*.' plus three letters, such as
		/// "*.txt"; "*.tx1" and "*.text" give false.
		/// </summary>
		bool Is3CharExtensionWildcard(string searchPattern) {
			if (searchPattern.Length != 5) return false;
			if (searchPattern[0] != '*' || searchPattern[1] != '.') return false;
			for (int c = 2; c < 5; c++) {
				if (!Char.IsLetter(searchPattern[c])) return false;
			}
			return true;
		}
		protected IList<string> DirectoryGetFiles(string path, string searchPattern, SearchOption searchOption) {
			// A missing directory gives an empty list instead of an exception.
			if (!io.Directory.Exists(path)) return new List<string>();
			var files = io.Directory.EnumerateFiles(path, searchPattern, searchOption);
			// A three-letter extension pattern also matches longer extensions, so "*.txt" can
			// return "a.txte"; keeping only names that end with ".txt" (any case) removes them.
			if (Is3CharExtensionWildcard(searchPattern)) {
				files = files.Where(s => s.EndsWith(searchPattern.Substring(1), StringComparison.OrdinalIgnoreCase));
			}
			return files.ToList();
		}
	}

	internal abstract class PathResolverContract : PathResolver {
		private PathResolverContract() : base(null) { }
		public override FilePath Resolve(FilePath path, out SourceType sourceType) {
			sourceType = SourceType.CurrentMod;
			return default(FilePath);
		}
		public override DirectoryPath Resolve(DirectoryPath path, out SourceType sourceType) {
			sourceType = SourceType.CurrentMod;
			return default(DirectoryPath);
		}
		public override string GetDisplayString(SmartPath resolvedPath) {
			return default(string);
		}
		public override IList<CFilePath> GetFiles(DirectoryPath path, string searchPattern, SearchOption searchOption) { return default(IList<CFilePath>); }
	}
}
