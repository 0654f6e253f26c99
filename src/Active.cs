using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace PlaceBlockGroup
{
    /// <summary>
    /// The active document of the host, its drawing and its command line.
    /// </summary>
    public static class Active
    {
        public static Document Document => Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

        public static Database Database => Document.Database;

        public static Editor Editor => Document.Editor;

        /// <summary>
        /// Writes the text on a line of its own to the command line.
        /// </summary>
        public static void InfoMessage(string message)
        {
            Editor.WriteMessage("\n{0}\n", message);
        }
    }
}
