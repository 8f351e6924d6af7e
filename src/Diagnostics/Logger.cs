using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Diagnostics
{
    internal static class Logger
    {
        private static readonly object syncRoot = new object();

        /// <summary>
        /// Must be set before logging. While it is null, every write fails and the message is
        /// dropped.
        /// </summary>
        internal static string LogFilePath;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Log(string message)
        {
            Write(message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AppendLog_Error(string message, bool handled)
        {
            Write((handled ? "Handled error: " : "Error: ") + message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogError(string message)
        {
            Write("Error: " + message);
        }

        /// <summary>
        /// The lock serializes appends within this process. Any exception is swallowed, so logging
        /// never throws to the caller. Timestamps use local time.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Write(string message)
        {
            AppStartup.Bootstrap.Initialize();
            try
            {
                lock (syncRoot)
                    File.AppendAllText(LogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
            }
            catch
            {
            }
        }
    }
}
