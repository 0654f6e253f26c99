using PlaceBlockGroupHost;
using Xunit;

namespace PlaceBlockGroupC3D.Tests
{
    public class HostTests
    {
        [Fact]
        public void TheHostRunsThePbgCommandUpToThePaletteAndRejectsAnUnknownOne()
        {
            var output = TestDrawing.Type("pbg", "nothing");

            int exitCode = Host.Main(new[] { TestDrawing.WriteFile("POLYLINE 0,0 100,0") });

            // The exit code stays 0 even though one command fails and another is unknown.
            Assert.Equal(0, exitCode);
            Assert.DoesNotContain("Unknown command \"pbg\"", output.ToString());
            // Mono has no WPF: the command stops at the palette's form.
            Assert.Contains("PBG failed: System.TypeLoadException", output.ToString());
            Assert.Contains("PlaceBlockGroupForm", output.ToString());
            Assert.Contains("Unknown command \"nothing\".", output.ToString());
        }
    }
}
