using System;
using System.Windows.Forms;
using System.Drawing;
using Sollaza.ErrorReporting.Properties;
using Sollaza.ErrorReporting.CustomControls;
using System.Threading;

namespace Sollaza.ErrorReporting.Forms
{
    /// <summary>
    /// This form is displayed while an error report is being sent; it gradually updates itself
    /// as the send progresses, by checking the reportStep parameter of SendReportEventArgs.
    /// </summary>
    public partial class SendProgressForm : Form
    {
        internal string ReportID { get; private set; }
        internal string ErrorMessage { get; private set; }
        internal bool Failed { get; private set; }
        /// <summary>
        /// Only the Finished step sets this. Until then FormClosing cancels every close, including
        /// the Cancel button and the window's close box.
        /// </summary>
        private bool _sendComplete;
        private readonly IErrorReport _errorReport;

        /// <summary>
        /// Initializes a new instance of the <see cref="SendProgressForm"/> class.
        /// </summary>
        public SendProgressForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SendProgressForm"/> class.
        /// </summary>
        /// <param name="reportingService">The reporting service.</param>
        public SendProgressForm(IErrorReport reportingService)
            : this()
        {
            _errorReport = reportingService;
        }

        /// <summary>
        /// Handles the Load event of the SendProgressForm control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void SendProgressForm_Load(object sender, EventArgs e)
        {
            // Update the diagnostics message if SubmitDiagnostics was clicked
            if (_errorReport != null && _errorReport.Exception is SubmitDiagnosticsException)
            {
                mainInstructionLabel.Text = Resources.SendingDiagnosticsMainInstruction;
            }
            Text = AssemblyInformation.Title;
            mainInstructionLabel.ForeColor = ThemeManager.GetMainInstructionColor();
            assemblyIconPictureBox.Image = AssemblyInformation.Icon.ToBitmap();
            // The thread starts in Load, so the window handle already exists for InvokeRequired
            // and BeginInvoke. IsBackground keeps it from holding the process open.
            Thread thread = new Thread(ThreadProc) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Handles the FormClosing event of the SendProgressForm control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.FormClosingEventArgs"/> instance containing the event data.</param>
        private void SendProgressForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!_sendComplete)
            {
                // This also blocks the cancel button and the window's close box while sending.
                e.Cancel = true; // don't close until sending is finished
            }
        }

        /// <summary>
        /// Updates the reporting form based on which step in the report process has occured
        /// </summary>
        /// <param name="reportStep">
        /// The step that the report process has reached
        /// </param>
        /// <exception cref="System.ArgumentException">
        /// Thrown if the reportStep parameter is not a valid value from the ReportStep enum
        /// </exception>
        private void SendStateChanged(ReportStep reportStep)
        {
            // we need to check whether we're on the correct thread to modify UI controls
            if (InvokeRequired)
            {
                // BeginInvoke queues the update on the UI thread so the worker never blocks
                // waiting on the form.
                BeginInvoke((MethodInvoker)delegate
                {
                    SendStateChanged(reportStep);
                });
            }
            else
            {
                // Each step sets all three rows, so a skipped or repeated step still leaves a
                // consistent display.
                switch (reportStep)
                {
                    case ReportStep.PreparingReport:
                        preparingReportTaskStateControl.TaskState = TaskState.InProgress;
                        connectingToServerTaskStateControl.TaskState = TaskState.Pending;
                        sendingReportTaskStateControl.TaskState = TaskState.Pending;
                        break;
                    case ReportStep.ConnectingToServer:
                        preparingReportTaskStateControl.TaskState = TaskState.Complete;
                        connectingToServerTaskStateControl.TaskState = TaskState.InProgress;
                        sendingReportTaskStateControl.TaskState = TaskState.Pending;
                        break;
                    case ReportStep.Transfering:
                        preparingReportTaskStateControl.TaskState = TaskState.Complete;
                        connectingToServerTaskStateControl.TaskState = TaskState.Complete;
                        sendingReportTaskStateControl.TaskState = TaskState.InProgress;
                        break;
                    case ReportStep.Finished:
                        // The flag must be set before Close, or FormClosing cancels the close.
                        _sendComplete = true;
                        this.Close();
                        break;
                    default:
                        // An unknown step throws on the UI thread, since this point is reached after
                        // marshalling.
                        throw new ArgumentException();
                }
            }
        }

        private void ThreadProc()
        {
            try
            {
                if (_errorReport != null)
                {
                    // Subscribing before Send means no step event is missed. The handler
                    // runs on whichever thread raises the event.
                    _errorReport.OnReportStep += new EventHandler<SendReportEventArgs>(_errorReport_OnReportStep);
                    _errorReport.Send();
                }
            }
            catch (Exception ex)
            {
                // These are set after any values from step events, so an exception always leaves
                // Failed true with the exception's message.
                Failed = true;
                ErrorMessage = ex.Message;
            }
            finally
            {
                // This posts Finished once, whether Send returns or throws, and only after the catch
                // has recorded a failure, so the caller never reads a failed send as sent.
                SendStateChanged(ReportStep.Finished);
            }
        }

        private void _errorReport_OnReportStep(object sender, SendReportEventArgs e)
        {
            // A later step without an id keeps the id already received.
            if (!string.IsNullOrEmpty(e.ReportID)) { ReportID = e.ReportID; }
            // Each step overwrites the message and failure flag, so the last step reported wins.
            ErrorMessage = e.ErrorMessage;
            Failed = e.Failed;
            SendStateChanged(e.Step);
        }
    }
}
