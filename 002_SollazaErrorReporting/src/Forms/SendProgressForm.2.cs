using System;
using System.Threading;
using System.Windows.Forms;
using Sollaza.ErrorReporting.CustomControls;
using Sollaza.ErrorReporting.Properties;

namespace Sollaza.ErrorReporting.Forms
{
    /// <summary>
    /// This form is displayed while an error report is being sent; it gradually updates itself
    /// as the send progresses, by checking the reportStep parameter of SendReportEventArgs.
    /// </summary>
    public partial class SendProgressForm : Form
    {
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
            if (_errorReport.Exception is SubmitDiagnosticsException)
            {
                mainInstructionLabel.Text = Resources.SendingDiagnosticsMainInstruction;
            }
            
            Text = AssemblyInformation.Title;
            mainInstructionLabel.ForeColor = ThemeManager.GetMainInstructionColor();
            assemblyIconPictureBox.Image = AssemblyInformation.Icon.ToBitmap();

            // The thread starts from Load so the window handle exists before the worker calls
            // BeginInvoke. As a background thread it does not keep the process alive on exit.
            Thread sendThread = new Thread(ThreadProc) { IsBackground = true };
            sendThread.SetApartmentState(ApartmentState.STA);
            sendThread.Start();
        }
        
        /// <summary>
        /// Handles the FormClosing event of the SendProgressForm control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.FormClosingEventArgs"/> instance containing the event data.</param>
        private void SendProgressForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // prevent this form from closing if we haven't finished sending
            if (!_sendComplete)
                e.Cancel = true;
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
                // if we're not on the form's thread, we need to marshal the modification 
                BeginInvoke(new MethodInvoker(() => SendStateChanged(reportStep)));
                // BeginInvoke rather than Invoke lets the worker continue without waiting for the
                // UI thread.
                return;
            }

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
                   // This is set before Close so FormClosing lets this close through.
                   _sendComplete = true;
                   Close();
                   
                   break;

                default:
                    // An unknown step throws on the UI thread, since this point is reached after
                    // marshalling.
                    throw new ArgumentException();
            }
        }

        private void ThreadProc()
        {
            try
            {
                if (_errorReport != null)
                {
                    try
                    {
                        // The handler is subscribed before Send so no step events are missed. It
                        // runs on whichever thread raises the event.
                        _errorReport.OnReportStep += _errorReport_OnReportStep;
                        _errorReport.Send();
                    }
                    finally
                    {
                        // For a non-null report, this runs whether Send returns or throws, so the
                        // dialog receives Finished.
                        SendStateChanged(ReportStep.Finished);
                    }
                }
            }
            catch (Exception ex)
            {
                // These are set after any values from step events, so an exception always leaves
                // Failed true with the exception's message.
                Failed = true;
                ErrorMessage = ex.Message;
                SendStateChanged(ReportStep.Finished);
            }
        }
        
        internal string ReportID
        {
            get;
            private set;
        }

        internal string ErrorMessage
        {
            get;
            private set;
        }

        internal bool Failed
        {
            get;
            private set;
        }

        private void _errorReport_OnReportStep(object sender, SendReportEventArgs e)
        {
            // An empty ID on a later step does not overwrite one already received.
            if (!string.IsNullOrEmpty(e.ReportID))
            {
                ReportID = e.ReportID;
            }

            // These are overwritten on every step, so the caller reads the last step's values.
            ErrorMessage = e.ErrorMessage;
            Failed = e.Failed;

            SendStateChanged(e.Step);
        }
    }
}
