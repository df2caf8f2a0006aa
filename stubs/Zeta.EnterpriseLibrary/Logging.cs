// Stands in for Zeta.EnterpriseLibrary.Logging (Zeta.EnterpriseLibrary is served by no package registry).
using System;
using System.Diagnostics;

namespace Zeta.EnterpriseLibrary.Logging
{
	/// <summary>
	/// The central log. It writes through System.Diagnostics.Trace, so the application's
	/// configuration decides where the lines go.
	/// </summary>
	public class LogCentral
	{
		private static readonly LogCentral _current = new LogCentral();

		public static LogCentral Current
		{
			get { return _current; }
		}

		public void LogInfo(string text)
		{
			log("INFO", text, null);
		}

		public void LogInfo(string text, Exception exception)
		{
			log("INFO", text, exception);
		}

		public void LogWarn(string text)
		{
			log("WARN", text, null);
		}

		public void LogWarn(string text, Exception exception)
		{
			log("WARN", text, exception);
		}

		public void LogError(string text)
		{
			log("ERROR", text, null);
		}

		public void LogError(string text, Exception exception)
		{
			log("ERROR", text, exception);
		}

		/// <summary>
		/// Expands %NAME% environment variables; null stays null.
		/// </summary>
		public static string ExpandFilePathMacros(string text)
		{
			return text == null ? null : Environment.ExpandEnvironmentVariables(text);
		}

		private static void log(string level, string text, Exception exception)
		{
			Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}", DateTime.Now, level, text,
				exception == null ? string.Empty : Environment.NewLine + exception));
			Trace.Flush();
		}
	}
}
