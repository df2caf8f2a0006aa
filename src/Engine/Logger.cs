/*
 * Sends each message to the shared LogCentral.Current logger at info, warn or error level and,
 * when asked, echoes the same text to the console. Every method writes to the central log first
 * and to the console second, so a console write comes only after the central call has returned.
 */
using System;
using Zeta.EnterpriseLibrary.Logging;

namespace WeldaZo.Engine
{
    public static class Logger
    {
        /// <summary>
        /// toConsole controls only the console echo; the central log always gets the entry.
        /// </summary>
        public static void LogInfo(string text, bool toConsole)
        {
            LogCentral.Current.LogInfo(text);
            if (toConsole) Console.WriteLine(text);
        }

        public static void LogInfo(string text, Exception exception, bool toConsole)
        {
            LogCentral.Current.LogInfo(text, exception);
            // Only the text is echoed here; the exception object goes to the central log alone, so
            // the console shows no exception details.
            if (toConsole) Console.WriteLine(text);
        }

        public static void LogWarn(string text, bool toConsole)
        {
            LogCentral.Current.LogWarn(text);
            if (toConsole) Console.WriteLine(text);
        }

        public static void LogWarn(string text, Exception exception, bool toConsole)
        {
            LogCentral.Current.LogWarn(text, exception);
            if (toConsole) Console.WriteLine(text);
        }

        public static void LogError(string text, bool toConsole)
        {
            LogCentral.Current.LogError(text);
            if (toConsole) Console.WriteLine(text);
        }

        public static void LogError(string text, Exception exception, bool toConsole)
        {
            LogCentral.Current.LogError(text, exception);
            if (toConsole) Console.WriteLine(text);
        }
    }
}
