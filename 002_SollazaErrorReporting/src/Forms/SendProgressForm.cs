using System;
using System.Windows.Forms;
using System.Drawing;
using Sollaza.ErrorReporting.Properties;
using Sollaza.ErrorReporting.CustomControls;
using System.Threading;

namespace Sollaza.ErrorReporting.Forms
{
    public partial class SendProgressForm : Form
    {
        internal string ReportID { get; private set; }
        internal string ErrorMessage { get; private set; }
        internal bool Failed { get; private set; }
        private bool _sendComplete;
        private readonly IErrorReport _errorReport;

        public SendProgressForm()
        {
            InitializeComponent();
        }

        public SendProgressForm(IErrorReport reportingService)
            : this()
        {
            _errorReport = reportingService;
        }

        private void SendProgressForm_Load(object sender, EventArgs e)
        {
            if (_errorReport.Exception is SubmitDiagnosticsException)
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

        private void SendProgressForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!_sendComplete)
            {
                // This also blocks the cancel button and the window's close box while sending.
                e.Cancel = true; // don't close until sending is finished
            }
        }

        private void SendStateChanged(ReportStep reportStep)
        {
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
                    try
                    {
                        // Subscribing before Send means no step event is missed.
                        _errorReport.OnReportStep += new EventHandler<SendReportEventArgs>(_errorReport_OnReportStep);
                        _errorReport.Send();
                    }
                    finally
                    {
                        // Finished is posted whether Send returns or throws; when it throws, the
                        // outer catch records the failure and posts Finished again.
                        SendStateChanged(ReportStep.Finished);
                    }
                }
            }
            catch (Exception ex)
            {
                Failed = true;
                ErrorMessage = ex.Message;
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
