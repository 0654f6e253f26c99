using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using PlaceBlockGroup.AECObjects;
using PlaceBlockGroup.ITF;
using System;
using System.Windows;

namespace PlaceBlockGroup
{
    public class Program
    {
        public static AppLogger log;
        public static AppSettings settings;

        public static ObjectIdCollection ExternalCollection { get; set; }

        public static AECMergeDatabase aecdb { get; set; }

        /// <summary>
        /// The PBG command opens the Place Block Group palette.
        /// </summary>
        [Autodesk.AutoCAD.Runtime.CommandMethod("PBG")]
        public static void PBG()
        {
            Forms.FormLoader.MainUserForm();
        }

        /// <summary>
        /// This handler is empty, so attaching it to property changes saves nothing.
        /// </summary>
        public static void SaveSettings(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Both logging calls hand the text to a message generator built on a log message channel,
        /// so log output and user notice share one path.
        /// </summary>
        public static void Log(string message)
        {
            MessageGenerator messageGenerator = new MessageGenerator(new LogMessage());
            messageGenerator.SendMessageToUser(message);
        }
        public static void LogEx(Exception ex)
        {
            MessageGenerator messageGenerator = new MessageGenerator(new LogMessage());
            messageGenerator.SendExceptionToUser(ex);
        }
    }
}
