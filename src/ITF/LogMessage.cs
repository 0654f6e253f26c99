using System;
using System.IO;

namespace PlaceBlockGroup.ITF
{
    /// <summary>
    /// Appends each message as a dated line to PlaceBlockGroup.log in the temp folder.
    /// </summary>
    public class LogMessage
    {
        public static string LogFilePath => Path.Combine(Path.GetTempPath(), "PlaceBlockGroup.log");

        public void Send(string message)
        {
            File.AppendAllText(LogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
        }
    }
}
