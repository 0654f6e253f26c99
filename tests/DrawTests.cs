/*
 * Drives Draw and BlockGroupUtility against the stub drawing and command line: each test opens a
 * drawing from text lines, changes Settings.Default, places a group and reads back the block
 * references, mostly as stations along the curve. Settings.Default and the PayItemUtility pay
 * items are static, so the constructor resets every setting the tests change; xUnit builds a new
 * instance for each test and runs one class's tests one at a time.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using PlaceBlockGroup;
using PlaceBlockGroup.AECObjects;
using PlaceBlockGroup.Drawing;
using PlaceBlockGroup.Properties;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xunit;

namespace PlaceBlockGroupC3D.Tests
{
    public class DrawTests
    {
        /// <summary>
        /// Static, so the file is written once for the class; it is the path the missing-block
        /// message names.
        /// </summary>
        private static readonly string Library = TestDrawing.WriteFile("BLOCK SIGN-A", "BLOCK SIGN-B", "BLOCK SIGN-C");

        /// <summary>
        /// Choose appends to these, so index 0 is the constructor's block and a later Choose adds
        /// index 1.
        /// </summary>
        private readonly ObservableCollection<Block> upstream = new ObservableCollection<Block>();
        private readonly ObservableCollection<Block> center = new ObservableCollection<Block>();
        private readonly ObservableCollection<Block> downstream = new ObservableCollection<Block>();

        public DrawTests()
        {
            // Defaults, as the tests bear out: Increment counted from the curve's start, the
            // center block as anchor, side cells off, upstream 5 before the center and downstream
            // 5 after.
            Settings s = Settings.Default;
            s.userSpacingStyle = "Increment";
            s.userJustificationCell = "Center Block";
            s.userJustificationEdge = "Origin";
            s.userEnableUpstreamCell = false;
            s.userEnableDownstreamCell = false;
            s.userUpstreamCellPlacement = "0-Upstream";
            s.userDownstreamCellPlacement = "0-Downstream";
            s.userUpstreamSpacing = 5;
            s.userDownstreamSpacing = 5;
            // SIGN-B has no level and lands on layer 0; SIGN-A goes on SIGNS and SIGN-C on POSTS.
            PayItemUtility.UpstreamPayItem = Choose(this.upstream, "SIGN-B", "");
            PayItemUtility.CenterPayItem = Choose(this.center, "SIGN-A", "SIGNS");
            PayItemUtility.DownstreamPayItem = Choose(this.downstream, "SIGN-C", "POSTS");
        }

        [Fact]
        public void AGroupPicksItsCurveAndRangeAndPlacesEachCellByIncrement()
        {
            Document doc = TestDrawing.Open("POLYLINE 0,0 60,0 60,100");
            Settings.Default.userEnableUpstreamCell = true;
            Settings.Default.userEnableDownstreamCell = true;
            // The first point picks the only curve; the other two come nearest to (60,10) and
            // (60,50), stations 70 and 110, which become the range.
            TestDrawing.Type("61,50", "65,10", "55,50");
            Curve curve = null;
            Alignment alignment = null;
            string name = null;
            BlockGroupUtility.PromptUserForEntity(ref curve, ref alignment, ref name);
            Draw draw = this.NewDraw(curve, BlockGroupUtility.ReadPointFromCurve(curve), BlockGroupUtility.ReadPointFromCurve(curve), 20);
            draw.UpstreamOffset = -3;
            draw.CenterOffset = 2;

            // Centers fall at 80 and 100, the multiples of 20 from 70 to 110, with upstream 5
            // before and downstream 5 after. Travel is +y, so offset 2 moves right to x 62, -3
            // left to x 57, and rotation is pi/2.
            draw.DrawBlocks();

            var placed = TestDrawing.ModelSpace<BlockReference>(doc.Database)
                .Select(r => string.Format("{0} {1:0.##},{2:0.##} {3:0.####} {4}", r.Name, r.Position.X, r.Position.Y, r.Rotation, r.Layer));
            Assert.Equal(
                new[]
                {
                    "SIGN-B 57,15 1.5708 0", "SIGN-A 62,20 1.5708 SIGNS", "SIGN-C 60,25 1.5708 POSTS",
                    "SIGN-B 57,35 1.5708 0", "SIGN-A 62,40 1.5708 SIGNS", "SIGN-C 60,45 1.5708 POSTS",
                },
                placed);
            // Layers SIGNS and POSTS did not exist before; placing adds them.
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                LayerTable layers = (LayerTable)tr.GetObject(doc.Database.LayerTableId, OpenMode.ForRead);
                Assert.True(layers.Has("SIGNS") && layers.Has("POSTS"));
            }
        }

        /// <summary>
        /// Curve 200 long, range 10 to 150: End Points and Each Vertex ignore the range; Increment
        /// from Origin takes multiples of 40 inside it, from an edge steps from 10 or back from
        /// 150; spacing 0 gives one cell. For a span of 140, Even gives two gaps of 70 and Max
        /// Spacing three of 46.67, none over 60.
        /// </summary>
        [Theory]
        [InlineData("Once", "Origin", 40, new double[] { 10 })]
        [InlineData("End Points", "Origin", 40, new double[] { 0, 200 })]
        [InlineData("Each Vertex", "Origin", 40, new double[] { 0, 100, 200 })]
        [InlineData("Increment", "Origin", 40, new double[] { 40, 80, 120 })]
        [InlineData("Increment", "Upstream Edge", 40, new double[] { 10, 50, 90, 130 })]
        [InlineData("Increment", "Downstream  Edge", 40, new double[] { 30, 70, 110, 150 })]
        [InlineData("Increment", "Origin", 0, new double[] { 10 })]
        [InlineData("Even", "Origin", 60, new double[] { 10, 80, 150 })]
        [InlineData("Max Spacing", "Origin", 60, new double[] { 10, 56.6667, 103.3333, 150 })]
        public void EachSpacingStyleGivesItsStations(string style, string edge, double spacing, double[] stations)
        {
            Settings.Default.userSpacingStyle = style;
            Settings.Default.userJustificationEdge = edge;

            Assert.Equal(stations, this.PlaceAlong("POLYLINE 0,0 100,0 100,100", 10, 150, spacing));
        }

        [Fact]
        public void TheJustificationCellStandsAtEachAnchorAndAloneForOnce()
        {
            Settings.Default.userEnableUpstreamCell = true;
            Settings.Default.userEnableDownstreamCell = true;
            Settings.Default.userJustificationCell = "Downstream  Block";
            Settings.Default.userJustificationEdge = "Upstream Edge";

            // Anchors 10, 30 and 50 step from the upstream edge; the downstream cell stands on
            // each, the center 5 before it and the upstream 5 before that.
            Assert.Equal(new double[] { 0, 5, 10, 20, 25, 30, 40, 45, 50 }, this.PlaceAlong("POLYLINE 0,0 100,0", 10, 50, 20));

            Settings.Default.userSpacingStyle = "Once";
            Settings.Default.userJustificationCell = "Upstream Block";
            // With Once only the justification cell is placed, at the begin.
            Assert.Equal(new double[] { 10 }, this.PlaceAlong("POLYLINE 0,0 100,0", 10, 50, 20));
        }

        [Fact]
        public void EachSidePlacesItsCellBeforeOnOrAfterTheCenterAndNotOffTheCurve()
        {
            Settings.Default.userEnableUpstreamCell = true;
            Settings.Default.userEnableDownstreamCell = true;
            Settings.Default.userUpstreamCellPlacement = "Centered";
            Settings.Default.userDownstreamCellPlacement = "0-Upstream";
            Settings.Default.userDownstreamSpacing = 15;

            // Centered puts each upstream cell on its center; 0-Upstream puts the downstream cell
            // 15 before it, at 5 and 25, and the one at -15, off the curve, is dropped.
            Assert.Equal(new double[] { 0, 0, 5, 20, 20, 25, 40, 40 }, this.PlaceAlong("POLYLINE 0,0 40,0", 0, 40, 20));

            Settings.Default.userUpstreamCellPlacement = "0-Downstream";
            Settings.Default.userDownstreamCellPlacement = "0-Downstream";
            // Upstream falls at 5, 25 and 45, downstream at 15, 35 and 55; 45 and 55 lie past the
            // end at 40 and are dropped.
            Assert.Equal(new double[] { 0, 5, 15, 20, 25, 35, 40 }, this.PlaceAlong("POLYLINE 0,0 40,0", 0, 40, 20));
        }

        [Fact]
        public void ACellGoesToItsOffsetCurveElseItsOffsetAtRightAngles()
        {
            Settings.Default.userEnableUpstreamCell = true;
            Settings.Default.userEnableDownstreamCell = true;
            Settings.Default.userSpacingStyle = "Once";
            Settings.Default.userJustificationCell = "Center Block";
            Document doc = TestDrawing.Open("POLYLINE 0,0 100,0");
            Curve curve = TestDrawing.ModelSpace<Curve>(doc.Database)[0];
            Draw draw = this.NewDraw(curve, new Point3d(20, 0, 0), new Point3d(80, 0, 0), 0);
            // The stub offsets positive distances to the right of travel, so this curve runs along
            // y -4.
            draw.CenterBlockOffsetCurve = (Curve)curve.GetOffsetCurves(4)[0];
            draw.CenterOffset = 4;

            // Each Once placement adds one cell at station 20 to the same model space: the center
            // on its offset curve, then the upstream 3 to the left, then the downstream with no
            // offset.
            draw.DrawBlocks();
            Settings.Default.userJustificationCell = "Upstream Block";
            draw.UpstreamOffset = -3;
            draw.DrawBlocks();
            Settings.Default.userJustificationCell = "Downstream  Block";
            draw.DrawBlocks();

            Assert.Equal(
                new[] { "20,-4", "20,3", "20,0" },
                TestDrawing.ModelSpace<BlockReference>(doc.Database).Select(r => string.Format("{0:0.##},{1:0.##}", r.Position.X, r.Position.Y)));
        }

        [Fact]
        public void ABlockComesFromTheDrawingOrItsLibraryAndOneNeitherHasIsSkipped()
        {
            Document doc = TestDrawing.Open("BLOCK LOCAL", "POLYLINE 0,0 100,0");
            Settings.Default.userEnableUpstreamCell = true;
            Settings.Default.userEnableDownstreamCell = true;
            Settings.Default.userSpacingStyle = "End Points";
            PayItemUtility.CenterPayItem = Choose(this.center, "LOCAL", "");
            // LOCAL is in the drawing, so it is placed although its library path names no file.
            this.center[1].LibraryFilePath = "missing.dwg";
            PayItemUtility.UpstreamPayItem = Choose(this.upstream, "MISSING", "");
            var output = TestDrawing.Type();

            this.PlaceAlong(doc, 0, 100, 0);

            // Stations 0 and 100 each get LOCAL; SIGN-C fits only after 0, and MISSING is in
            // neither drawing nor library.
            Assert.Equal(new[] { "LOCAL", "SIGN-C", "LOCAL" }, TestDrawing.ModelSpace<BlockReference>(doc.Database).Select(r => r.Name));
            Assert.Contains("Block MISSING is not in " + Library, output.ToString());
        }

        [Fact]
        public void WithoutACenterBlockNothingIsPlaced()
        {
            Document doc = TestDrawing.Open("POLYLINE 0,0 100,0");
            Settings.Default.userEnableUpstreamCell = true;
            // The upstream cell is enabled, yet nothing is placed without a center.
            PayItemUtility.CenterPayItem = null;
            var output = TestDrawing.Type();

            this.PlaceAlong(doc, 0, 100, 20);

            Assert.Empty(TestDrawing.ModelSpace<BlockReference>(doc.Database));
            Assert.Contains("No center cell is chosen", output.ToString());
        }

        /// <summary>
        /// Adds a block of the library to the collection and makes its pay item the chosen one.
        /// </summary>
        private static PayItem Choose(Collection<Block> blocks, string name, string level)
        {
            PayItem payItem = new PayItem();
            payItem.attributes.Block = name;
            payItem.attributes.Id = "ID-" + name;
            blocks.Add(new Block { payitem = payItem, Name = name, Id = "ID-" + name, Description = name, Level = level, LibraryFilePath = Library });
            return payItem;
        }

        private Draw NewDraw(Curve curve, Point3d begin, Point3d end, double spacing)
        {
            // The curve's own ends are the selected ends that End Points places at.
            return new Draw(this.upstream, this.center, this.downstream)
            {
                CurveEntity = curve,
                SelectedCurveStartingPoint = curve.StartPoint,
                SelectedCurveEndingPoint = curve.EndPoint,
                BeginPoint = begin,
                EndPoint = end,
                SpacingAmount = spacing,
            };
        }

        /// <summary>
        /// Places the group on a drawing holding this curve, between the two stations; gives the
        /// stations of the cells placed, in order.
        /// </summary>
        private double[] PlaceAlong(string curveLine, double begin, double end, double spacing)
        {
            return this.PlaceAlong(TestDrawing.Open(curveLine), begin, end, spacing);
        }

        private double[] PlaceAlong(Document doc, double begin, double end, double spacing)
        {
            // Each reference reads back as the station of its nearest curve point, rounded to 4
            // places and sorted, so results ignore placement order and offsets.
            Curve curve = TestDrawing.ModelSpace<Curve>(doc.Database)[0];
            this.NewDraw(curve, curve.GetPointAtDist(begin), curve.GetPointAtDist(end), spacing).DrawBlocks();
            return TestDrawing.ModelSpace<BlockReference>(doc.Database).Select(r => Math.Round(curve.GetDistAtPoint(r.Position), 4)).OrderBy(s => s).ToArray();
        }
    }
}
