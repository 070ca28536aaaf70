/*
 * Exercises the error-reporting forms and helpers directly, with TestReport playing the host's
 * IErrorReport and recording what the dialogs make it do. The dialogs run through Ui.Start and are
 * driven by clicks on their button texts. The tests cover sending with success and failure, local
 * saving switched on by a registry value, the progress and fatal forms, and the trace log that
 * InternalDiagnostics attaches. They also cover TaskStateControl's look per state and
 * AttachmentCollection's cleanup. The registry key, Desktop folder and attachment files are
 * restored or deleted within the test that changes them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Sollaza.ErrorReporting;
using Sollaza.ErrorReporting.CustomControls;
using Sollaza.ErrorReporting.Forms;
using Xunit;

namespace Sollaza.Tests
{
    /// <summary>
    /// The error-reporting dialogs and diagnostics (002), with the host's part played by the test.
    /// </summary>
    [Collection("Host")]
    public class ErrorReportingTests
    {
        readonly HostFixture _host;

        public ErrorReportingTests(HostFixture host)
        {
            _host = host;
        }

        /// <summary>
        /// The host's report: sending raises the steps and ends as told; saving writes a file.
        /// </summary>
        class TestReport : IErrorReport
        {
            public string ReportID;
            public string SendError;
            public bool SendThrows;
            public string SavedTo;

            public Exception Exception { get; } = new InvalidOperationException("The disk is full");
            public bool CanSend => true;
            public event EventHandler<SendReportEventArgs> OnReportStep;

            /// <summary>
            /// Raises the first three steps unconditionally, then either throws an IOException
            /// carrying SendError or raises Finished with ReportID, SendError and failed =
            /// SendError != null. With SendError set and SendThrows false, Finished reports a
            /// failure and Send returns false. OnReportStep is raised with no null check, so Send
            /// expects the form to have subscribed.
            /// </summary>
            public bool Send()
            {
                foreach (var step in new[] { ReportStep.PreparingReport, ReportStep.ConnectingToServer, ReportStep.Transfering })
                    OnReportStep(this, new SendReportEventArgs(step, null, null, false));
                if (SendThrows)
                    throw new IOException(SendError);
                OnReportStep(this, new SendReportEventArgs(ReportStep.Finished, ReportID, SendError, SendError != null));
                return SendError == null;
            }

            /// <summary>
            /// Records the path, so a test can check the folder and file name the form chose.
            /// </summary>
            public bool Save(string filePath)
            {
                File.WriteAllText(filePath, Exception.ToString());
                SavedTo = filePath;
                return true;
            }
        }

        /// <summary>
        /// Opens the report dialog for the report, clicks the button and returns the result dialog
        /// that shows the text, with the report dialog's thread.
        /// </summary>
        static Form Report(TestReport report, string button, string result, out Thread thread)
        {
            // The same text names the dialog to wait for and the button to click on it.
            thread = Ui.Start(() => new ReportExceptionForm(report).ShowDialog());
            Ui.Click(Ui.WaitFor(button), button);
            return Ui.WaitFor(result);
        }

        [Fact]
        public void SentReportEndsInSuccessWithTheIdInTheSupportLink()
        {
            // A fresh GUID per run means the link can only contain it if the form used the id
            // given in Finished.
            var report = new TestReport { ReportID = Guid.NewGuid().ToString() };

            var dialog = Report(report, "Send report", "Error report sent", out Thread thread);

            string link = Ui.Link(dialog);
            Assert.Contains(report.ReportID, link);
            Ui.Click(dialog, "Close");
            Ui.Ends(thread);
        }

        /// <summary>
        /// With false, the failure is reported through Finished; with true, Send throws after the
        /// Transfering step. Both must end in the same failure dialog carrying the message.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FailedSendEndsInFailureWithItsMessage(bool sendThrows)
        {
            var report = new TestReport { SendError = "The report server refused the report", SendThrows = sendThrows };

            var dialog = Report(report, "Send report", "The error report could not be sent", out Thread thread);

            Assert.Contains(report.SendError, Ui.Text(dialog));
            Ui.Click(dialog, "Close");
            Ui.Ends(thread);
        }

        [Fact]
        public void LocalSaveOffersOnlySaveAndWritesTheReportOnTheDesktop()
        {
            // AllowLocalSave = 1 under HKLM makes the form offer only Save; the finally block
            // deletes the whole key tree again.
            using (var key = Registry.LocalMachine.CreateSubKey(@"Software\Sollaza\Common\ErrorReporting"))
                key.SetValue("AllowLocalSave", 1);
            try
            {
                var report = new TestReport();
                Thread thread = Ui.Start(() => new ReportExceptionForm(report).ShowDialog());
                var form = Ui.WaitFor("Save report");
                Assert.DoesNotContain("Send report", Ui.Text(form));

                Ui.Click(form, "Save report");
                var dialog = Ui.WaitFor("Error report saved");

                Assert.Equal(_host.Desktop, Path.GetDirectoryName(report.SavedTo));
                // The name must be any prefix, then " error report (", a date of four-digit year
                // and two-digit month and day, three two-digit time fields joined by hyphens, ")"
                // and the .saencryptedreport extension.
                Assert.Matches(@"^.+ error report \(\d{4}-\d\d-\d\d \d\d-\d\d-\d\d\)\.saencryptedreport$", Path.GetFileName(report.SavedTo));
                Assert.True(File.Exists(report.SavedTo));
                Assert.Contains(Path.GetFileNameWithoutExtension(report.SavedTo), Ui.Text(dialog));
                Ui.Click(dialog, "Close");
                Ui.Ends(thread);

                // With no Desktop folder the save fails, and the dialog says so.
                Directory.Delete(_host.Desktop, true);
                dialog = Report(new TestReport(), "Save report", "The error report could not be saved", out thread);
                Assert.Contains("Could not find", Ui.Text(dialog));
                Ui.Click(dialog, "Close");
                Ui.Ends(thread);
            }
            finally
            {
                // Recreated even when an assertion fails, since the second half deletes the
                // Desktop folder and later tests use it.
                Directory.CreateDirectory(_host.Desktop);
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\Sollaza\Common\ErrorReporting");
            }
        }

        [Fact]
        public void ProgressWindowsWithNoReportCloseThemselves()
        {
            // Neither form is given a report, so only the ending of each thread is checked.
            Ui.Ends(Ui.Start(() => new SendProgressForm().ShowDialog()));
            Ui.Ends(Ui.Start(() => new SaveProgressForm().ShowDialog()));
        }

        [Fact]
        public void DiagnosticsTraceToATemporaryLogThatIsAttachedAndDeleted()
        {
            using (new InternalDiagnostics(SourceLevels.Verbose))
            {
                Trace.TraceInformation("2 items read");
            }

            string log = InternalDiagnostics.Attachments["Trace log"];
            // Single fails if the message is missing or logged more than once. Split at tabs, the
            // line must have five columns: column 1 is the calling method as type full name plus
            // method name, then the process id and the managed thread id. The last column ends in
            // the "Information: 0 :" header that TraceInformation writes with event id 0.
            string[] columns = File.ReadAllLines(log).Single(line => line.EndsWith("2 items read")).Split('\t');
            Assert.Equal(5, columns.Length);
            Assert.Equal(GetType().FullName + "." + nameof(DiagnosticsTraceToATemporaryLogThatIsAttachedAndDeleted), columns[1]);
            Assert.Equal(Process.GetCurrentProcess().Id.ToString(), columns[2]);
            Assert.Equal(Thread.CurrentThread.ManagedThreadId.ToString(), columns[3]);
            Assert.EndsWith("Information: 0 : 2 items read", columns[4]);

            // Disposing the attachments, not leaving the InternalDiagnostics scope, is what
            // removes the log, which the test still reads after the using block.
            InternalDiagnostics.Attachments.Dispose();
            Assert.False(File.Exists(log));
        }

        [Fact]
        public void FatalExceptionDialogShowsTheMessage()
        {
            Thread thread = Ui.Start(() => new FatalExceptionForm(new IOException("Drive E: went away")).ShowDialog());

            Ui.Click(Ui.WaitFor("Drive E: went away"), "Close");
            Ui.Ends(thread);
        }

        [Fact]
        public void TaskStateShowsItsImageAndIsBoldOnlyInProgress()
        {
            var control = new TaskStateControl();
            var image = control.Controls.OfType<PictureBox>().Single();
            var label = control.Controls.OfType<Label>().Single();

            Assert.Null(image.Image);
            Assert.False(label.Font.Bold);
            control.TaskState = TaskState.InProgress;
            Assert.NotNull(image.Image);
            Assert.True(label.Font.Bold);
            control.TaskState = TaskState.Complete;
            Assert.NotNull(image.Image);
            Assert.False(label.Font.Bold);
            control.TaskState = TaskState.Pending;
            Assert.Null(image.Image);
            // 3 is not one of the states set above and must be refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => control.TaskState = (TaskState)3);
        }

        [Fact]
        public void AttachmentCollectionDeletesAReplacedFileToo()
        {
            string first = Path.GetTempFileName();
            string second = Path.GetTempFileName();
            var attachments = new AttachmentCollection();

            attachments.AddAndDeleteWhenDone("Trace log", first);
            // The second add under the same name replaces the first path, yet Dispose must still
            // delete both files.
            attachments.AddAndDeleteWhenDone("Trace log", second);
            Assert.Equal(second, attachments["Trace log"]);
            attachments.Dispose();

            Assert.False(File.Exists(first));
            Assert.False(File.Exists(second));
        }
    }
}
