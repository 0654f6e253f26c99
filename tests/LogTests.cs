using PlaceBlockGroup;
using PlaceBlockGroup.ITF;
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlaceBlockGroupC3D.Tests
{
    public class LogTests
    {
        [Fact]
        public void LogAndLogExEachAppendTheirLineToTheLogFile()
        {
            // A fresh GUID marks this run's lines, since the log file is appended to and may hold
            // lines from earlier runs.
            string marker = Guid.NewGuid().ToString();

            Program.Log("message " + marker);
            Program.LogEx(new InvalidOperationException("failure " + marker));

            string log = File.ReadAllText(LogMessage.LogFilePath);
            Assert.Contains("message " + marker, log);
            Assert.Contains("System.InvalidOperationException: failure " + marker, log);
        }
    }
}
