using System.IO;

namespace PlaceBlockGroup
{
    /// <summary>
    /// Where the plug-in runs from.
    /// </summary>
    public class ApplicationFolders
    {
        public string AssemblyLocation { get; set; }

        /// <summary>
        /// The full path of the assembly file.
        /// </summary>
        public string AppExecutable => Path.GetFullPath(this.AssemblyLocation);
    }
}
