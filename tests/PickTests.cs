using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using PlaceBlockGroup.Drawing;
using Xunit;

namespace PlaceBlockGroupC3D.Tests
{
    public class PickTests
    {
        public PickTests()
        {
            // The alignment starts at station 1000 and runs along y = 0 from x 0 to 300; the
            // polyline lies north of it, from y 50.
            TestDrawing.Open("ALIGNMENT Main 1000 0,0 300,0", "POLYLINE 0,50 100,50 100,150");
        }

        [Fact]
        public void PickingAnAlignmentGivesTheCurveTheAlignmentAndItsName()
        {
            // 40,5 is 5 from the alignment and 45 from the polyline, so the alignment is picked.
            TestDrawing.Type("40,5");
            Curve curve = null;
            Alignment alignment = null;
            string message = null;

            BlockGroupUtility.PromptUserForEntity(ref curve, ref alignment, ref message);

            Assert.IsType<Alignment>(curve);
            Assert.Same(curve, alignment);
            Assert.Equal("Main", message);
        }

        [Fact]
        public void PickingAPolylineGivesTheCurveAndItsTypeButNoAlignment()
        {
            // 90,60 is 10 from the polyline and 60 from the alignment.
            TestDrawing.Type("90,60");
            Curve curve = null;
            Alignment alignment = null;
            string message = null;

            BlockGroupUtility.PromptUserForEntity(ref curve, ref alignment, ref message);

            Assert.IsType<Polyline>(curve);
            Assert.Null(alignment);
            Assert.Equal("Polyline", message);
        }

        [Fact]
        public void ACancelledPickLeavesEverythingAsItWas()
        {
            var output = TestDrawing.Type("");
            Curve curve = null;
            Alignment alignment = null;
            string message = "before";

            BlockGroupUtility.PromptUserForEntity(ref curve, ref alignment, ref message);

            Assert.Null(curve);
            Assert.Null(alignment);
            Assert.Equal("before", message);
            Assert.Contains("No entity selected", output.ToString());
        }

        [Fact]
        public void ReadPointFromCurveGivesTheClosestPointOrTheStartWhenCancelled()
        {
            Alignment alignment = BlockGroupUtility.GetAlignmentByName("Main");
            // The empty line cancels the second prompt.
            TestDrawing.Type("30,7", "");

            Point3d picked = BlockGroupUtility.ReadPointFromCurve(alignment);
            Point3d cancelled = BlockGroupUtility.ReadPointFromCurve(alignment);

            Assert.Equal(30, picked.X, 9);
            Assert.Equal(0, picked.Y, 9);
            Assert.Equal(alignment.StartPoint, cancelled);
        }

        [Fact]
        public void FormatPointStringGivesAStationOnAnAlignmentElseTheCoordinates()
        {
            Alignment alignment = BlockGroupUtility.GetAlignmentByName("Main");

            // 1000 + 250.5 gives station 1250.5, written as hundreds plus the rest: 12+50.5.
            Assert.Equal("12+50.5", BlockGroupUtility.FormatPointString(new Point3d(250.5, 0, 0), alignment));
            Assert.Equal("(12.5, 3, 0)", BlockGroupUtility.FormatPointString(new Point3d(12.5, 3, 0), null));
        }

        [Fact]
        public void GetAlignmentByNameFindsOnlyAnAlignmentOfThatName()
        {
            Assert.Equal("Main", BlockGroupUtility.GetAlignmentByName("Main").Name);
            // The type name of a polyline does not match any alignment's name, so nothing is
            // found.
            Assert.Null(BlockGroupUtility.GetAlignmentByName("Polyline"));
        }
    }
}
