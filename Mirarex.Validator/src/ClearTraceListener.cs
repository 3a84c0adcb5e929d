/*
 * Trace listener for a file path that deletes any existing file at that path while it is being
 * constructed, after the base constructor runs.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Mirarex.Validator
{
	public sealed class ClearTraceListener : TextWriterTraceListener
	{
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
		public ClearTraceListener(string path) : base(path)
		{
			File.Delete(path);
		}
	}
}
