/*
 * PDO interpreter that hands reading to PdoReader together with its eu4AreasHack flag, and hands
 * writing to PdoWriter. The constants are metadata keys and fixed element names that mark list
 * roots, quoted values and nameless nodes.
 */
using System.IO;

namespace Mirarex.Pdox.Scripting.Pdo
{
	public sealed class PdoDocument : DocumentInterpreter
	{
		private readonly bool eu4AreasHack;
		internal const string PdoListMetadataKey = "pdo:list";
		internal const string PdoEu4AreasHackMetadataKey = "pdo:eu4-areas-hack";
		public const string PdoEu4ScriptedEffectBlock = "pdo:eu4-scripted-effect-block";
		internal const string PdoNeedsQuotesMetadataKey = "pdo:need-quotes";
		internal const string PdoNamelessMetadataKey = "pdo:nameless-node";
		internal const string PdoSquareBracketHackMetadataKey = "pdo:square-bracket-hack";

		public const string PdoListItemName = "Item";
		internal const string PdoNamelessName = "Nameless";
		public const string DocType = "PDO-0";

		/// <summary>
		/// The constructor is internal, so outside this assembly the instances come only from the
		/// fields in DocTypes.
		/// </summary>
		internal PdoDocument(bool eu4AreasHack)
		{
			this.eu4AreasHack = eu4AreasHack;
		}

		public override string Format { get { return DocType; } }

		public override Document FromTextReader(TextReader textReader)
		{
			return PdoReader.Read(textReader, eu4AreasHack);
		}

		public override void Save(TextWriter writer, Node node)
		{
			PdoWriter.Write(node, writer);
		}
	}
}
