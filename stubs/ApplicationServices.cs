// Stand-in for AutoCAD's Autodesk.AutoCAD.ApplicationServices (and .Core): documents and system
// variables, only the members PlaceBlockGroupC3D calls.
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using System;
using System.Collections.Generic;
using System.IO;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public delegate void SystemVariableChangedEventHandler(object sender, SystemVariableChangedEventArgs e);

    public class SystemVariableChangedEventArgs : EventArgs
    {
        internal SystemVariableChangedEventArgs(string name, bool changed)
        {
            this.Name = name;
            this.Changed = changed;
        }

        public string Name { get; }

        public bool Changed { get; }
    }

    /// <summary>
    /// An open drawing with its command line.
    /// </summary>
    public class Document
    {
        internal Document(Database database)
        {
            this.Database = database;
            this.Editor = new Editor(database);
        }

        public Database Database { get; }

        public Editor Editor { get; }

        public TransactionManager TransactionManager => this.Database.TransactionManager;

        /// <summary>
        /// The stand-in runs one command at a time, so the lock has nothing to hold off.
        /// </summary>
        public DocumentLock LockDocument()
        {
            return new DocumentLock();
        }
    }

    public class DocumentLock : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; private set; }

        /// <summary>
        /// Reads a drawing file of the stand-in and makes it the active document and the working
        /// drawing.
        /// </summary>
        public Document Open(string fileName, bool forReadOnly)
        {
            Database database = new Database(false, false);
            database.ReadDwgFile(fileName, FileShare.Read, true, string.Empty);
            this.MdiActiveDocument = new Document(database);
            HostApplicationServices.WorkingDatabase = database;
            return this.MdiActiveDocument;
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        private static readonly Dictionary<string, object> SystemVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "COLORTHEME", (short)0 },
            { "OSMODE", (short)4133 },
        };

        public static event SystemVariableChangedEventHandler SystemVariableChanged;

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static object GetSystemVariable(string name)
        {
            return SystemVariables[name];
        }

        public static void SetSystemVariable(string name, object value)
        {
            if (!SystemVariables.ContainsKey(name))
            {
                throw new ArgumentException("No such system variable: " + name, nameof(name));
            }
            SystemVariables[name] = value;
            SystemVariableChanged?.Invoke(null, new SystemVariableChangedEventArgs(name, true));
        }
    }
}
