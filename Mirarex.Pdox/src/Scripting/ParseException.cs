/*
 * Parse failure that carries an error code and a source Range; the interpreter and the document
 * being built are attached later through AttachParserInfo.
 */
using System;
using System.Diagnostics.Contracts;
using System.Security.Permissions;

namespace Mirarex.Pdox.Scripting
{
	public sealed class ParseException : Exception
	{
		public ParseException(string message, string errorCode, Range range)
			: base(message)
		{
			ErrorCode = errorCode;
			Range = range;
		}
        
		public void AttachParserInfo(DocumentInterpreter interpreter, Node currentDocument)
		{
			Interpreter = interpreter;
			CurrentDocument = currentDocument;
		}

		public Range Range { get; private set; }
		/// <summary>
		/// Reads through Interpreter, so it throws until AttachParserInfo has been called with a
		/// non-null interpreter.
		/// </summary>
		public string Format { get { return Interpreter.Format; } }
		public DocumentInterpreter Interpreter { get; private set; }
		public Node CurrentDocument { get; private set; }
		public string ErrorCode { get; private set; }

		[ContractInvariantMethod]
		void ObjectInvariant()
		{
			Contract.Invariant(ErrorCode != null);
			Contract.Invariant(Range != null);
		}
	}
}
