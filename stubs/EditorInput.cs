// Stand-in for AutoCAD's Autodesk.AutoCAD.EditorInput: the command line is standard input and
// output. Only the members PlaceBlockGroupC3D calls.
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Linq;

namespace Autodesk.AutoCAD.EditorInput
{
    /// <summary>
    /// Each prompt reads a typed point through ReadPoint, which turns a blank line into Cancel and
    /// an unreadable one into Error. GetPoint passes the accepted point to PointMonitor, and
    /// GetEntity turns it into the nearest curve of model space.
    /// </summary>
    public enum PromptStatus
    {
        OK,
        Cancel,
        Error
    }

    public delegate void PointMonitorEventHandler(object sender, PointMonitorEventArgs e);

    public class PointMonitorEventArgs : EventArgs
    {
        private readonly Point3d point;

        internal PointMonitorEventArgs(Point3d point)
        {
            this.point = point;
        }

        /// <summary>
        /// The tooltip shows at the cursor: here, a line with the point.
        /// </summary>
        public void AppendToolTipText(string value)
        {
            Console.WriteLine("{0} {1}", this.point, value);
        }
    }

    public class PromptPointResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value)
        {
            this.Status = status;
            this.Value = value;
        }

        public PromptStatus Status { get; }

        public Point3d Value { get; }
    }

    public class PromptEntityResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId objectId)
        {
            this.Status = status;
            this.ObjectId = objectId;
        }

        public PromptStatus Status { get; }

        public ObjectId ObjectId { get; }
    }

    /// <summary>
    /// The typed command line: a prompt reads one line, "x,y" or "x,y,z"; an empty line or the end
    /// of input cancels.
    /// </summary>
    public class Editor
    {
        private readonly Database database;

        internal Editor(Database database)
        {
            this.database = database;
        }

        public event PointMonitorEventHandler PointMonitor;

        public void WriteMessage(string message, params object[] parameter)
        {
            Console.Write(parameter.Length == 0 ? message : string.Format(message, parameter));
        }

        public PromptPointResult GetPoint(string message)
        {
            PromptStatus status = this.ReadPoint(message, out Point3d point);
            if (status == PromptStatus.OK)
            {
                // AutoCAD raises PointMonitor over and over as the cursor moves; this stub raises
                // it only once, after a point is accepted.
                this.PointMonitor?.Invoke(this, new PointMonitorEventArgs(point));
            }
            return new PromptPointResult(status, point);
        }

        /// <summary>
        /// The point picked selects the curve in model space nearest to it.
        /// </summary>
        public PromptEntityResult GetEntity(string message)
        {
            PromptStatus status = this.ReadPoint(message, out Point3d point);
            if (status != PromptStatus.OK)
            {
                return new PromptEntityResult(status, default(ObjectId));
            }
            BlockTable blockTable = (BlockTable)this.database.BlockTableId.Resolve();
            Curve nearest = ((BlockTableRecord)blockTable[BlockTableRecord.ModelSpace].Resolve()).Cast<ObjectId>()
                .Select(id => id.Resolve()).OfType<Curve>()
                .OrderBy(curve => curve.GetClosestPointTo(point, false).DistanceTo(point)).FirstOrDefault();
            if (nearest == null)
            {
                this.WriteMessage("\nNothing found.\n");
                return new PromptEntityResult(PromptStatus.Error, default(ObjectId));
            }
            return new PromptEntityResult(PromptStatus.OK, nearest.Id);
        }

        private PromptStatus ReadPoint(string message, out Point3d point)
        {
            this.WriteMessage(message + ": ");
            string line = Console.In.ReadLine();
            point = default(Point3d);
            if (string.IsNullOrWhiteSpace(line))
            {
                return PromptStatus.Cancel;
            }
            if (!Point3d.TryParse(line, out point))
            {
                this.WriteMessage("\nNot a point: " + line + "\n");
                return PromptStatus.Error;
            }
            return PromptStatus.OK;
        }
    }
}
