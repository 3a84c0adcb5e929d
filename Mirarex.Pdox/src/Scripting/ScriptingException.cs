/*
 * Abstract exception whose text form is a framed diagnostic dump. Dump writes banner lines, then
 * the message, target site, stack trace, inner exception and the ParseInfo data type, and then
 * lets the subclass add its part through DumpOverride before the closing banner. The Extra Sealing
 * region seals inherited members by forwarding them to the base, so subclasses cannot override
 * them. ToString in that region returns the dump.
 */
using System;
using System.Collections;
using System.Diagnostics.Contracts;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;

namespace Mirarex.Pdox.Scripting
{
	public abstract class ScriptingException : Exception
	{
		protected abstract void DumpOverride(StringBuilder builder);
		
		public ParseErrorInfo ParseInfo { get; private set; }

		protected ScriptingException(ParseErrorInfo parseInfo)
		{
			ParseInfo = parseInfo;
		}

		protected ScriptingException(ParseErrorInfo parseInfo, string message)
			: base(message)
		{
			ParseInfo = parseInfo;
		}

		protected ScriptingException(ParseErrorInfo parseInfo, string message, Exception innerException)
			: base(message, innerException)
		{
			ParseInfo = parseInfo;
		}

		public void Dump(StringBuilder builder)
		{
			// ParseInfo is only assumed to be non-null; if a subclass passed null, the DataType
			// line below throws NullReferenceException.
			Contract.Assume(ParseInfo != null);

			builder.AppendLine();
			builder.AppendLine();
			builder.AppendLine("################################################");
			builder.AppendLine("UNHANDLED PARSE EXCEPTION");
			builder.AppendLine("################################################");
			builder.AppendLine("################################################");
			builder.AppendLine("START OF DUMP");
			builder.AppendLine("################################################");
			builder.AppendLine();
			if (!string.IsNullOrEmpty(Message))
				builder.AppendLine("Message: " + Message);

			if (TargetSite != null)
				builder.AppendLine(string.Format("Target Site: {0}", TargetSite));

			// StackTrace stays null until the exception has been thrown, so a dump of an instance
			// that was never thrown skips this part.
			if (StackTrace != null)
				builder.AppendLine("Stack Trace: ").AppendLine(StackTrace).AppendLine();

			if (InnerException != null)
				builder.AppendLine("Inner Exception: ").AppendLine(InnerException.ToString()).AppendLine();

			builder.AppendLine("Data Type: " + ParseInfo.DataType);

			builder.AppendLine().AppendLine();

			DumpOverride(builder);

			builder.AppendLine("################################################");
			builder.AppendLine("END OF DUMP");
			builder.AppendLine("################################################");
		}

		public string Dump()
		{
			// 500 is only the starting capacity; the builder grows as needed.
			var builder = new StringBuilder(500);
			Dump(builder);
			return builder.ToString();
		}

		#region Extra Sealing

		public sealed override IDictionary Data
		{
			get
			{
				return base.Data;
			}
		}

		public sealed override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		public sealed override Exception GetBaseException()
		{
			return base.GetBaseException();
		}

		public sealed override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public sealed override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		public sealed override string HelpLink
		{
			get
			{
				return base.HelpLink;
			}
			set
			{
				base.HelpLink = value;
			}
		}

		public sealed override string Message
		{
			get
			{
				return base.Message;
			}
		}

		public sealed override string Source
		{
			get
			{
				return base.Source;
			}
			set
			{
				base.Source = value;
			}
		}

		public sealed override string StackTrace
		{
			get
			{
				return base.StackTrace;
			}
		}

		/// <summary>
		/// Dump reads Message, StackTrace and the other parts directly and never calls this method,
		/// so there is no recursion.
		/// </summary>
		public sealed override string ToString()
		{
			return Dump();
		}

		#endregion
	}
}
