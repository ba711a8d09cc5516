/*
 * Runs the built program as a child process under datefudge at a fixed UTC time and asserts on its
 * standard output, where the hub and Pushover clients print the alert text. Most tests share one
 * lazily started weekday run. Others run with the "2SD" argument, or insert far-future snapshot
 * rows into MySQL and delete them afterwards. One hides a page so the run fails, then reads the
 * mail appended to the SMTP log after its earlier length.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using MySql.Data.MySqlClient;
using Xunit;

namespace Futures5MinuteCheck.Tests
{
    // Each test runs the built program under datefudge, as a scheduled run would start it, against
    // the stand-ins and the sample that stubs/start loaded.
    public class ProgramTests
    {
        /// <summary>
        /// Swaps tests/bin for src/bin in the test output directory, so the src project must be
        /// built with the same configuration and target framework as the tests, or the dll is not
        /// found.
        /// </summary>
        static readonly string Program = Path.Combine(AppContext.BaseDirectory.Replace(
            Path.Combine("tests", "bin"), Path.Combine("src", "bin")), "Futures5MinuteCheck.dll");
        /// <summary>
        /// Four levels up from bin/&lt;configuration&gt;/&lt;framework&gt;/ under tests reaches the
        /// directory that holds both tests and stubs.
        /// </summary>
        static readonly string Stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs"));
        /// <summary>
        /// STUBS_RUN overrides the directory holding smtp.log; without it the log is read from
        /// /tmp/futures-stubs.
        /// </summary>
        static readonly string SmtpLog = Path.Combine(Environment.GetEnvironmentVariable("STUBS_RUN") ?? "/tmp/futures-stubs", "smtp.log");
        const string Weekday = "2026-12-14 15:00:00"; // Monday, 10:00 in New York

        // The sample's alerts, as the bands in stubs/sample.sql and the prices on stubs/pages give them.
        const string ZbAlerts = "Period:5 ZB buy signal at 120.625, current price is 120.5.| $$$$ Period:10 2D ALERT$$$$$  ZB buy signal at 120.75, current price is 120.5.| ";
        const string ClAlerts = "Period:5 CL sell signal at 80.52, current price is 80.50.|$$$$ Period:10 2D ALERT$$$$$  CL sell signal at 80.50, current price is 80.50.|";
        const string BzAlerts = "Period:5 BZ sell signal at 84.00, current price is 84.12.|Period:10 BZ buy signal at 84.15, current price is 84.12.| ";
        const string PairAlerts = "Period:5 CLBZ sell signal at -3.70, current price is -3.62.|$$$$ Period:10 2D ALERT$$$$$  CLBZ buy signal at -3.55, current price is -3.62.| ";
        /// <summary>
        /// The sample run starts on first access and its output is reused by every test that reads
        /// SampleRun, so those tests cost one process between them.
        /// </summary>
        static readonly Lazy<string> SampleRun = new Lazy<string>(() => Run(Weekday));

        /// <summary>
        /// Starts "datefudge &lt;utc&gt; dotnet &lt;dll&gt; &lt;args&gt;", so the program sees the
        /// faked clock. ArgumentList passes each value as its own argument with no quoting. Only
        /// standard output is captured.
        /// </summary>
        static string Run(string utc, params string[] args)
        {
            var start = new ProcessStartInfo("datefudge") { RedirectStandardOutput = true };
            foreach (var arg in new[] { utc, "dotnet", Program })
                start.ArgumentList.Add(arg);
            foreach (var arg in args)
                start.ArgumentList.Add(arg);
            using (var process = Process.Start(start))
            {
                // Reading to the end before waiting keeps the child from blocking on a full output
                // pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// Both prefixes are what the two clients print, so their absence means neither was called.
        /// </summary>
        static void AssertNothingPushed(string output)
        {
            Assert.DoesNotContain("Notification hub", output);
            Assert.DoesNotContain("Pushover", output);
        }

        [Fact]
        public void ClosedHoursPrintOnlyTheWeekday()
        {
            // Outside trading hours the program prints only the weekday name and a newline, with
            // no price or push line.
            Assert.Equal("Saturday\n", Run("2026-12-12 15:00:00"));
            Assert.Equal("Sunday\n", Run("2026-12-13 22:00:00"));  // 17:00 in New York
            Assert.Equal("Monday\n", Run("2026-12-14 22:30:00"));  // 17:30 in New York
            Assert.Equal("Tuesday\n", Run("2026-07-14 21:30:00")); // 17:30 in New York, daylight saving
            // 23:30 UTC in December is 18:30 in New York (UTC-5), after the Sunday open, so the
            // check runs and prints prices.
            Assert.StartsWith("ZB Current price:120.5\n", Run("2026-12-13 23:30:00")); // Sunday 18:30: checks
        }

        [Fact]
        public void CmeCheckAlertsOnTheLargestVolumeClose()
        {
            // ZB: tick quote 120'16 and bands in 32nds; CL: the middle row has the largest volume, and
            // its fourth newest snapshot is not read; GC: no band crossed, so nothing before BZ.
            Assert.Contains("Pushover: Future Alert: " + ZbAlerts + ClAlerts + "Period:5 BZ", SampleRun.Value);
            // No Period:30 band yields an alert in the sample.
            Assert.DoesNotContain("Period:30", SampleRun.Value);
        }

        [Fact]
        public void IceCheckAlertsOnTheQuotePagePrice()
        {
            // The ICE alerts for BZ follow CL's directly and come before the CLBZ pair's.
            Assert.Contains(ClAlerts + BzAlerts + "Period:5 CLBZ", SampleRun.Value);
        }

        [Fact]
        public void PairCheckAlertsOnTheExpressionOfItsLegs()
        {
            // The pair's leg prices are printed as an expression, here CL 80.50 minus BZ 84.12.
            Assert.Contains("80.50-84.12\n", SampleRun.Value);
            Assert.Contains(BzAlerts + PairAlerts + "\n", SampleRun.Value);
        }

        [Fact]
        public void AlertTextReachesTheHubAndPushover()
        {
            string alerts = ZbAlerts + ClAlerts + BzAlerts + PairAlerts;
            // The hub receives the alert text inside a JSON data.message field, and the hub name
            // printed is the configured hub path.
            Assert.Contains("\nNotification hub <hub-name>: {\"data\":{\"message\":\"" + alerts + "\"}}\n", SampleRun.Value);
            Assert.Contains("\nPushover: Future Alert: " + alerts + "\n", SampleRun.Value);
        }

        [Fact]
        public void TwoSdModeAlertsOnTheTwoSdBands()
        {
            // Each 2SD band is also its 2D band; the quote-page query gives no period.
            string alerts = "$$$$$$$$$ 2SD ALERT $$$$$$$$$" +
                "$$$$ Period:10 2D ALERT$$$$$  ZB buy signal at 120.7500, current price is 120.5.| " +
                "$$$$ Period:10 2D ALERT$$$$$  CL sell signal at 80.5000, current price is 80.50.|" +
                "$$$$ Period: 2D ALERT$$$$$  BZ sell signal at 84.0000, current price is 84.12.|" +
                "$$$$ Period: 2D ALERT$$$$$  BZ buy signal at 84.1500, current price is 84.12.| " +
                "$$$$ Period:10 2D ALERT$$$$$  CLBZ buy signal at -3.5500, current price is -3.62.| ";
            // The extra "2SD" argument switches the run to the 2SD bands.
            Assert.Contains("\nPushover: Future Alert: " + alerts + "\n", Run(Weekday, "2SD"));
        }

        [Fact]
        public void NoBandCrossedPushesNothing()
        {
            // Three newer snapshots of every future, with bands no price reaches.
            string insert = "INSERT INTO futurespredict (future, SNAPSHOTDATE, PERIOD, SELL05, BUY05, SELL1, BUY1) " +
                "SELECT DISTINCT future, @date, 1, @high, @low, @high, @low FROM futurespredict";
            using (var conn = new MySqlConnection("Database=myoptions;Data Source=127.0.0.1;User Id=futures;Password=futures"))
            {
                conn.Open();
                try
                {
                    // Adds one row per distinct future for each of 2099-01-01 to 2099-01-03. Each
                    // row has period 1 and bands of plus or minus 1,000,000, so no price crosses
                    // them.
                    for (int day = 1; day <= 3; day++)
                    {
                        var command = new MySqlCommand(insert, conn);
                        command.Parameters.AddWithValue("@date", new DateTime(2099, 1, day));
                        command.Parameters.AddWithValue("@high", 1000000);
                        command.Parameters.AddWithValue("@low", -1000000);
                        command.ExecuteNonQuery();
                    }
                    string output = Run(Weekday);
                    Assert.Contains("GC Current price:2650.3\n", output);
                    Assert.DoesNotContain("signal", output);
                    AssertNothingPushed(output);
                }
                finally
                {
                    // Runs even when an assert fails, removing every row dated from 2099-01-01 so
                    // later runs see the sample again.
                    var delete = new MySqlCommand("DELETE FROM futurespredict WHERE SNAPSHOTDATE >= @date", conn);
                    delete.Parameters.AddWithValue("@date", new DateTime(2099, 1, 1));
                    delete.ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public void FailedCheckSendsTheExceptionByMail()
        {
            string page = Path.Combine(Stubs, "pages/trading/metals/gold.html");
            // Only mail written after this length is read, so earlier runs' mail in the same log
            // is ignored.
            long seen = new FileInfo(SmtpLog).Length;
            // Renaming the gold page makes its fetch return 404. The finally block renames it
            // back, whatever the run does.
            File.Move(page, page + ".off");
            string output;
            try
            {
                output = Run(Weekday);
            }
            finally
            {
                File.Move(page + ".off", page);
            }
            AssertNothingPushed(output);
            string mail;
            // ReadWrite sharing lets the log be opened while another process may still have it
            // open for writing.
            using (var log = new FileStream(SmtpLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                log.Seek(seen, SeekOrigin.Begin);
                mail = new StreamReader(log).ReadToEnd();
            }
            Assert.Contains("b'Subject: Future 10 minute check failed'", mail);
            // The body is base64, one b'...' line each.
            string body = string.Concat(mail.Split('\n').SkipWhile(line => line != "b''").Skip(1)
                .TakeWhile(line => line.StartsWith("b'")).Select(line => line.Substring(2, line.Length - 3)));
            string text = Encoding.UTF8.GetString(Convert.FromBase64String(body));
            Assert.StartsWith("System.Net.WebException: The remote server returned an error: (404)", text);
            // The stack trace in the mail names the method whose fetch failed.
            Assert.Contains("at Futures5MinuteCheck.Program.GetFutures", text);
        }
    }
}
