/*
 * Appends each message as one line to a log file in the per-version folder, opening and closing
 * the file on every call.
 */
using System.IO;

namespace TelneBex
{
    internal class Logger
    {
        private static readonly string logFileName = @"SonicStudioApp.log";
        private static readonly string logFilePath = Common.tempFolderPath + @"\" + logFileName;
        
        public static void Log(string lines)
        {
            StreamWriter streamWriter = new StreamWriter(logFilePath, true);
            streamWriter.WriteLine(lines);
            streamWriter.Close();
        }    
    }
}
