// Stand-in for the service library that src/Program.cs references: the real one can't be had here.
// Holds the global managers and the log: once activateLog is called, log appends a dated line to one file.
using System;
using System.IO;

namespace LibServiceApicrypt
{
    public static class globalVar
    {
        private static readonly object _logLock = new object();
        private static string _logFile;
        private static string _logLevel;
        private static string _logSize;
        private static string _logFlag;

        public static ApicAuthorisedSoftware SoftwareManager { get; set; }

        public static ApicSessionManager SessionManager { get; set; }

        public static void activateLog(string folder, string level, string size, string flag)
        {
            _logFile = Path.Combine(folder, "LibServiceApicrypt.log");
            _logLevel = level;
            _logSize = size;
            _logFlag = flag;
        }

        internal static void log(string message)
        {
            if (_logFile == null)
                return;
            lock (_logLock)
                File.AppendAllText(_logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + message + Environment.NewLine);
        }
    }
}
