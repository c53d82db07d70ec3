/*
 * Tests the sync time-out monitor, the log purge of a background pass and the performance log
 * through the static state in clsObjects and clsLog, using a fresh TestEnvironment per test whose
 * LogText the asserts read. Because the log settings are static, Dispose puts the level back to
 * All and the size limit back to 0, so one test's changes do not reach the next. Each test sets
 * state, calls one entry point, then checks both the state and the log text.
 */
using System;
using System.IO;
using BackgroundProcessor;
using Xunit;

namespace BackgroundProcessor.Tests
{
    // The sync time-out monitor, the log purge of a background pass and the performance log.
    public class BackgroundTests : IDisposable
    {
        TestEnvironment Env = new TestEnvironment();

        public void Dispose()
        {
            clsLog.LogLevel = clsLog.eLogLevel.All;
            clsLog.MaxLogFileSizeKB = 0;
            Env.Dispose();
        }

        [Fact]
        public void MonitorClearsAStalledSyncAndLeavesARecentOne()
        {
            // With a 30-minute time-out, a last action 10 minutes ago is inside the limit and
            // leaves the sync alone, while 31 minutes ago is past it, so only the second monitor
            // call clears the sync.
            clsObjects.DataSyncClientTimeout = 30;
            clsObjects.DataSync = new clsDataSync();
            clsObjects.DataSyncInProgress = true;
            clsObjects.BackgroundRunning = true;

            clsObjects.DataSyncLastActionTime = DateTime.Now.AddMinutes(-10);
            clsMain.RunBackgroundMonitor(true);
            Assert.NotNull(clsObjects.DataSync);
            Assert.True(clsObjects.DataSyncInProgress);
            Assert.True(clsObjects.BackgroundRunning);

            clsObjects.DataSyncLastActionTime = DateTime.Now.AddMinutes(-31);
            clsMain.RunBackgroundMonitor(true);
            Assert.Null(clsObjects.DataSync);
            Assert.False(clsObjects.DataSyncInProgress);
            Assert.False(clsObjects.BackgroundRunning);
            Assert.Contains("Client Sync Timeout", Env.LogText());
        }

        [Fact]
        public void BackgroundPassPurgesALogOverItsSize()
        {
            clsObjects.ComputerType = clsObjects.eComputerType.Unconfigured;
            // A 1 KB limit against a log of 2049 bytes (2048 x's and a newline) puts the log over
            // its size before the pass starts.
            clsLog.MaxLogFileSizeKB = 1;
            File.WriteAllText(clsLog.LogFullName, new string('x', 2048) + "\n");

            clsMain.RunBackgroundProcess(false);

            // The old content must survive in the purged copy, and the live log must restart under
            // 1 KB.
            string strPurged = clsLog.LogFolder + "BackgroundProcessor (purged).log";
            Assert.StartsWith(new string('x', 2048), File.ReadAllText(strPurged));
            Assert.Contains("Log file was purged", Env.LogText());
            Assert.True(new FileInfo(clsLog.LogFullName).Length < 1024);
        }

        [Fact]
        public void PerformanceLineIsWrittenOnlyAtAnAllowedLevel()
        {
            // At Normal a line asked for at Extended is held back; at Extended the same call goes
            // through, and LogMemAvailable adds the memory figure the pattern expects.
            clsLog.LogLevel = clsLog.eLogLevel.Normal;
            clsLog.LogPerformance("Hidden pass", clsLog.eLogLevel.Extended);
            Assert.DoesNotContain("Hidden pass", Env.LogText());

            clsLog.LogLevel = clsLog.eLogLevel.Extended;
            clsLog.LogMemAvailable = true;
            clsLog.LogPerformance("Shown pass", clsLog.eLogLevel.Extended);
            Assert.Matches("Performance: Shown pass - CPU: [0-9]+% - Memory Available: [0-9]+ MB", Env.LogText());
        }
    }
}
