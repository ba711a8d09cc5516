using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Futures5MinuteCheck.Tests
{
    // Each test runs the built program under datefudge, as a scheduled run would start it.
    public class ProgramTests
    {
        static readonly string Program = Path.Combine(AppContext.BaseDirectory.Replace(
            Path.Combine("tests", "bin"), Path.Combine("src", "bin")), "Futures5MinuteCheck.dll");

        static string Run(string utc, params string[] args)
        {
            var start = new ProcessStartInfo("datefudge") { RedirectStandardOutput = true };
            foreach (var arg in new[] { utc, "dotnet", Program })
                start.ArgumentList.Add(arg);
            foreach (var arg in args)
                start.ArgumentList.Add(arg);
            using (var process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void ClosedHoursPrintOnlyTheWeekday()
        {
            Assert.Equal("Saturday\n", Run("2026-12-12 15:00:00"));
            Assert.Equal("Sunday\n", Run("2026-12-13 22:00:00"));  // 17:00 in New York
            Assert.Equal("Monday\n", Run("2026-12-14 22:30:00"));  // 17:30 in New York
            Assert.Equal("Tuesday\n", Run("2026-07-14 21:30:00")); // 17:30 in New York, daylight saving
        }
    }
}
