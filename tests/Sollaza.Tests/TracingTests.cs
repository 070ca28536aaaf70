/*
 * Tests of the rotating trace log files, each in its own folder under local application data. Log
 * registers a CustomTraceListener, writes one line through Trace, then unregisters and closes it.
 * As the tests expect, each listener, or each write after a Close, moves on to the next numbered
 * file, and after ten files the oldest one is overwritten.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Sollaza.Tracing;
using Xunit;

namespace Sollaza.Tests
{
    /// <summary>
    /// The rotating trace log files (003).
    /// </summary>
    [Collection("Host")]
    public class TracingTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own log folder.
        /// </summary>
        readonly string _location = Guid.NewGuid().ToString("N");

        public TracingTests(HostFixture host)
        {
        }

        string Folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Sollaza\\Tracing\\Logs", _location);

        void Log(string message)
        {
            var listener = new CustomTraceListener { FileNamePrefix = "test", FileLocation = _location };
            Trace.Listeners.Add(listener);
            try
            {
                Trace.WriteLine(message);
            }
            finally
            {
                // Unregistering before Close keeps later Trace writes from other tests from
                // reaching this listener and reopening a file.
                Trace.Listeners.Remove(listener);
                listener.Close();
            }
        }

        [Fact]
        public void LinesLandInTheFirstFileWithTimeIdsAndMethod()
        {
            Log("disk scanned");

            string line = File.ReadAllText(Path.Combine(Folder, "test.0.log"));
            // The expected method is Log, the frame that called Trace.WriteLine, not the test
            // method.
            string method = GetType().FullName + "." + nameof(Log);
            // One line: time to the second, process id/managed thread id, calling method, message.
            Assert.Matches(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d, " + Process.GetCurrentProcess().Id + "/" + Thread.CurrentThread.ManagedThreadId + ", " + method + ", disk scanned\r?\n$", line);
        }

        [Fact]
        public void AWriteAfterCloseOpensTheNextFile()
        {
            var listener = new CustomTraceListener { FileNamePrefix = "test", FileLocation = _location };
            Trace.Listeners.Add(listener);
            try
            {
                Trace.WriteLine("before close");
                listener.Close();
                // The listener is still registered, so this write after Close opens test.1.log.
                Trace.WriteLine("after close");
            }
            finally
            {
                Trace.Listeners.Remove(listener);
                listener.Close();
            }

            Assert.Contains("after close", File.ReadAllText(Path.Combine(Folder, "test.1.log")));
        }

        [Fact]
        public void EachListenerTakesTheNextFileAndAtTenTheOldestIsReused()
        {
            Log("first");
            Log("second");
            Log("third");
            // Three listeners, three files: test.0, test.1, test.2.
            Assert.Contains("third", File.ReadAllText(Path.Combine(Folder, "test.2.log")));

            // Seven more listeners, with i from 3 to 9, fill test.3 to test.9.
            for (int i = 3; i < 10; i++)
                Log("more");
            string[] files = Directory.GetFiles(Folder).Select(Path.GetFileName).OrderBy(name => name).ToArray();
            Assert.Equal(Enumerable.Range(0, 10).Select(i => "test." + i + ".log"), files);
            foreach (string file in Directory.GetFiles(Folder))
                File.SetLastWriteTime(file, DateTime.Now.AddHours(-1));
            // test.4 is now the oldest by last write time, so it is the one the eleventh listener
            // should reuse and overwrite.
            File.SetLastWriteTime(Path.Combine(Folder, "test.4.log"), DateTime.Now.AddHours(-2));

            Log("eleventh");

            Assert.Equal(10, Directory.GetFiles(Folder).Length);
            Assert.Contains("eleventh", File.ReadAllText(Path.Combine(Folder, "test.4.log")));
            Assert.DoesNotContain("more", File.ReadAllText(Path.Combine(Folder, "test.4.log")));
        }
    }
}
