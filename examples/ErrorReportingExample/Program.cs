using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sollaza.ErrorReporting;
using Sollaza.ErrorReporting.Forms;

namespace ErrorReportingExample
{
    /// <summary>
    /// Host of the error-reporting library: reads the text file named on the command line and traces
    /// it. /diagnostics[:level] turns the trace log on; /fatal shows a failure in the fatal dialog
    /// instead of the report dialog.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            try
            {
                using (new InternalDiagnostics())
                {
                    string path = args.FirstOrDefault(arg => arg != "/fatal" && !arg.StartsWith("/diagnostics"));
                    foreach (string line in File.ReadAllLines(path))
                    {
                        Trace.TraceInformation(line);
                    }
                }
            }
            catch (Exception ex)
            {
                if (args.Contains("/fatal"))
                {
                    new FatalExceptionForm(ex).ShowDialog();
                }
                else
                {
                    new ReportExceptionForm(new FolderErrorReport(ex)).ShowDialog();
                }

                // A SubmitDiagnosticsException deletes its attachments when disposed.
                (ex as IDisposable)?.Dispose();
            }
        }
    }

    /// <summary>
    /// The host's error report. Sending writes the report into the folder named by the
    /// ERROR_REPORTS_FOLDER setting (default: error-reports in the temporary folder), which stands
    /// in for the report server.
    /// </summary>
    class FolderErrorReport : IErrorReport
    {
        public FolderErrorReport(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }

        public bool CanSend
        {
            get { return true; }
        }

        public event EventHandler<SendReportEventArgs> OnReportStep;

        public bool Send()
        {
            Step(ReportStep.PreparingReport, null, null, false);
            string report = ReportText();
            string folder = Environment.GetEnvironmentVariable("ERROR_REPORTS_FOLDER")
                ?? Path.Combine(Path.GetTempPath(), "error-reports");
            string reportID = Guid.NewGuid().ToString();
            try
            {
                Step(ReportStep.ConnectingToServer, null, null, false);
                Directory.CreateDirectory(folder);
                Step(ReportStep.Transfering, null, null, false);
                File.WriteAllText(Path.Combine(folder, reportID + ".txt"), report);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Step(ReportStep.Finished, null, ex.Message, true);
                return false;
            }
            Step(ReportStep.Finished, reportID, null, false);
            return true;
        }

        public bool Save(string filePath)
        {
            File.WriteAllText(filePath, ReportText());
            return true;
        }

        void Step(ReportStep step, string reportID, string errorMessage, bool failed)
        {
            OnReportStep?.Invoke(this, new SendReportEventArgs(step, reportID, errorMessage, failed));
        }

        /// <summary>
        /// The exception, the diagnostics properties and each attached file's name and contents.
        /// </summary>
        string ReportText()
        {
            var text = new System.Text.StringBuilder();
            text.AppendLine(Exception.ToString());
            foreach (var property in InternalDiagnostics.Properties)
            {
                text.AppendLine(property.Key + ": " + property.Value);
            }
            foreach (var attachment in InternalDiagnostics.Attachments)
            {
                text.AppendLine(attachment.Key + " (" + attachment.Value + "):");
                text.AppendLine(File.ReadAllText(attachment.Value));
            }
            return text.ToString();
        }
    }
}
