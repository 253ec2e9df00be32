using System;
using System.IO;

namespace ValleVex.Helpers
{
    /// <summary>
    /// The log file behind TesterLog. Its methods may throw; TesterLog swallows every failure.
    /// </summary>
    public class LogHelper
    {
        /// <summary>
        /// The one shared instance.
        /// </summary>
        public static LogHelper Log { get; } = new LogHelper();

        public string LogFilePath { get; private set; }

        /// <summary>
        /// Creates the folder when it is missing; every entry then goes to the file in it.
        /// </summary>
        public void Setup(string folder, string fileName)
        {
            Directory.CreateDirectory(folder);

            LogFilePath = Path.Combine(folder, fileName);
        }

        /// <summary>
        /// Appends the message to the log file as one line.
        /// </summary>
        public void WriteLog(string message)
        {
            File.AppendAllText(LogFilePath, message + Environment.NewLine);
        }
    }
}
