using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace PlaceBlockGroup.Drawing
{
    public class PointMonitorEventHandlers
    {
        /// <summary>
        /// Prompts for a point and gives the curve's closest point to it; a cancelled pick gives the
        /// curve's start point.
        /// </summary>
        public Point3d GetPointOnCurve(Curve curve)
        {
            PromptPointResult result = Active.Editor.GetPoint("\nSelect a point on the curve");
            if (result.Status != PromptStatus.OK)
            {
                return curve.StartPoint;
            }
            return curve.GetClosestPointTo(result.Value, false);
        }

        /// <summary>
        /// Tells the user at the cursor to pick the side to offset.
        /// </summary>
        public void SelectOffset_PointMonitor(object sender, PointMonitorEventArgs e)
        {
            e.AppendToolTipText("Pick the side to offset");
        }
    }
}
