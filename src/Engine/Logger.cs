using System;
using Zeta.EnterpriseLibrary.Logging;

namespace WeldaZo.Engine
{
    /// <summary>
    /// Writes every message to LogCentral and optionally echoes it to the console.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// toCosole2 controls only the console echo; the central log always gets the entry.
        /// </summary>
        public static void LogInfo(string text, bool toCosole2)
        {
            LogCentral.Current.LogInfo(text);
            if (toCosole2) Console.WriteLine(text);
        }

        /// <summary>
        /// The exception goes only to the central log; the console shows the text alone.
        /// </summary>
        public static void LogInfo(string text, Exception t, bool toCosole2)
        {
            LogCentral.Current.LogInfo(text, t);
            if (toCosole2) Console.WriteLine(text);
        }

        public static void LogWarn(string text, bool toCosole2)
        {
            LogCentral.Current.LogWarn(text);
            if (toCosole2) Console.WriteLine(text);
        }

        public static void LogWarn(string text, Exception t, bool toCosole2)
        {
            LogCentral.Current.LogWarn(text, t);
            if (toCosole2) Console.WriteLine(text);
        }

        public static void LogError(string text, bool toCosole2)
        {
            LogCentral.Current.LogError(text);
            if (toCosole2) Console.WriteLine(text);
        }

        public static void LogError(string text, Exception t, bool toCosole2)
        {
            LogCentral.Current.LogError(text, t);
            if (toCosole2) Console.WriteLine(text);
        }
    }
}
