/*
 * Tests the installer logger by reading its log file back from disk: one test checks the tagged
 * line each level writes, and the other checks that an oversized log is replaced when a logger is
 * constructed.
 */
using System;
using System.IO;
using Xunit;

namespace ZsSetup
{
    public class LoggerTests
    {
        private static readonly string logPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\DewMobile\Zapya\Logs\" + $"\\ZsInstaller.log";

        private static string ReadLog()
        {
            // FileShare.ReadWrite lets this read open the file even while another handle holds it
            // open for writing.
            using (var stream = new FileStream(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void EachLevelAddsATaggedLineWithItsCallerAndMessage()
        {
            // A fresh GUID keeps lines from earlier runs from satisfying the asserts.
            string msg = Guid.NewGuid().ToString();

            Logger.Instance.Error(msg + " e");
            Logger.Instance.Warn(msg + " w");
            Logger.Instance.Info(msg + " i");
            Logger.Instance.Debug(msg + " d");

            string log = ReadLog();
            string caller = nameof(EachLevelAddsATaggedLineWithItsCallerAndMessage);
            Assert.Contains($"[E]: [{caller}] {msg} e", log);
            Assert.Contains($"[W]: [{caller}] {msg} w", log);
            Assert.Contains($"[I]: [{caller}] {msg} i", log);
            Assert.Contains($"[D]: [{caller}] {msg} d", log);
        }

        [Fact]
        public void ALogOverOneMegabyteIsStartedAfreshWhenALoggerStarts()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(logPath));
            // The file gets 11 plus 1048576 characters, just over one megabyte.
            File.WriteAllText(logPath, "old content" + new string('x', 1048576));

            // Building a new Logger through its non-public constructor reruns its startup
            // handling, which the shared Instance would not.
            Activator.CreateInstance(typeof(Logger), nonPublic: true);

            string log = ReadLog();
            Assert.DoesNotContain("old content", log);
            Assert.Contains("New log started.", log);
        }
    }
}
