/*
 * Base for error details; each subclass names its data type, which ScriptingException.Dump prints.
 */
namespace Mirarex.Pdox.Scripting
{
	public abstract class ParseErrorInfo
	{
		public abstract string DataType { get; }
	}
}
