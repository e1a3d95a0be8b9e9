using System;
using System.IO;

namespace NorleRio
    {
    /// <summary>
    /// A log file in the program's folder, a line with its time for each message.
    /// </summary>
    public class MessLog
        {
        private string fileName;

        public MessLog(string fileName)
            {
            this.fileName = ApplicationPath() + fileName;
            }

        public void Flush(string mess)
            {
            File.AppendAllText(this.fileName, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, mess, Environment.NewLine));
            }

        /// <summary>
        /// The program's folder, with a trailing separator.
        /// </summary>
        public static string ApplicationPath()
            {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            }
        }
    }
