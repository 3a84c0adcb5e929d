/*
 * The program's log, log.txt in AppPaths.DataPath. The first EnsureLoaded opens it and writes a
 * first line, so the file stays open while the program runs and a second copy fails to clear it.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace Mirarex.Validator
{
	public static class Log
	{
		private static bool loaded;
		private static LogLevel level;

		public static void EnsureLoaded(LogLevel logLevel)
		{
			if (loaded) return;

			Trace.Listeners.Add(new ClearTraceListener(AppPaths.DataPath.ChildFile("log.txt")));
			Trace.AutoFlush = true;
			level = logLevel;
			loaded = true;
			Trace.WriteLine(Format(LogLevel.I, typeof(Log).Name, "Log started at level " + logLevel + "."));
		}

		public static void I(string tag, string message)
		{
			Write(LogLevel.I, tag, message);
		}

		public static void E(string tag, string message)
		{
			Write(LogLevel.E, tag, message);
		}

		private static void Write(LogLevel messageLevel, string tag, string message)
		{
			if (messageLevel >= level) Trace.WriteLine(Format(messageLevel, tag, message));
		}

		private static string Format(LogLevel messageLevel, string tag, string message)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}: {3}", DateTime.Now, messageLevel, tag, message);
		}
	}
}
