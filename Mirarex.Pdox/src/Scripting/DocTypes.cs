/*
 * Exposes ready interpreters: Csv builds a new CsvDocument from the given options on each call,
 * while the PDO and line-file interpreters are shared static instances.
 */
using System.Diagnostics.CodeAnalysis;

using Mirarex.Pdox.Scripting.Csv;
using Mirarex.Pdox.Scripting.Pdo;

namespace Mirarex.Pdox.Scripting
{
	public static class DocTypes
	{
		[SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
		public static CsvDocument Csv(CsvInterpreterOptions options)
		{
			return new CsvDocument(options);
		}

		public static readonly PdoDocument Pdo = new PdoDocument(false);
		/// <summary>
		/// Same PDO interpreter as Pdo, except that true is passed as the flag PdoReader receives
		/// on every read.
		/// </summary>
		public static readonly PdoDocument PdoWithEu4AreasHack = new PdoDocument(true);
		public static readonly LineFileInterpreter LineFile = new LineFileInterpreter();
	}
}
