using System;
using System.Drawing;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Sollaza.ErrorReporting.Properties;
using Microsoft.Win32;

namespace Sollaza.ErrorReporting.Forms
{
    /// <summary>
    /// Dialog that offers to send the error or diagnostics report, or to save it to the desktop
    /// when sending is not offered.
    /// Form that displays an exception report
    /// </summary>
    public partial class ReportExceptionForm : Form
    {
        private readonly IErrorReport _errorReport;
        private bool? _isOnline;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportExceptionForm"/> class.
        /// </summary>
        public ReportExceptionForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportExceptionForm"/> class.
        /// </summary>
        /// <param name="reportingService">The reporting service.</param>
        public ReportExceptionForm(IErrorReport reportingService)
            : this()
        {
            _errorReport = reportingService;
        }

        /// <summary>
        /// Sending is offered only when the local-save setting is off and either the report says it
        /// can send or a server answers a ping. The ping result is cached in _isOnline, so the ping
        /// runs at most once per form.
        /// </summary>
        private bool CanSendReport
        {
            get
            {
                // The machine-wide setting wins over everything else and forces the save-only
                // layout.
                if (AllowLocalSaveSettingEnabled())
                {
                    return false;
                }
                
                if (_errorReport != null && _errorReport.CanSend)
                {
                    return true;
                }

                if (_isOnline == null)
                {
                    // don't detect this more than once to prevent a performance hit because of the ping
                    _isOnline = DetectServerConnection();
                }

                // DetectServerConnection never returns null, so this branch only guards the
                // nullable field.
                if (_isOnline == null)
                {
                    return false;
                }

                return _isOnline.Value;
            }
        }

        /// <summary>
        /// Reads the AllowLocalSave value under the machine-wide key; a missing key or value, a
        /// non-integer value or any read error all count as off.
        /// </summary>
        private bool AllowLocalSaveSettingEnabled()
        {
            RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(@"Software\Sollaza\Common\ErrorReporting");
            // OpenSubKey returns null when the key does not exist, which counts as the setting
            // being off.
            if (baseKey == null)
            {
                return false;
            }

            try
            {
                object value = baseKey.GetValue("AllowLocalSave");
                // The cast throws for a value that is not a boxed int, such as a string, and the
                // catch turns that into false. The value must be a DWORD; a zero or absent value
                // also means off.
                return value != null && (int)value != 0;
            }
            catch
            {
                return false;
            }
            finally
            {
                // The key is closed on every path, including when the cast throws.
                baseKey.Close();
            }
        }

        /// <summary>
        /// The second host is pinged only if the first does not answer. Each Send blocks the UI
        /// thread until it times out, and any exception, such as having no network, counts as
        /// offline.
        /// </summary>
        private bool DetectServerConnection()
        {
            try
            {
                using (var ping = new Ping())
                {
                    // Ping.Send is synchronous, so the UI thread waits for each reply or timeout. A
                    // PingException, such as for an unresolvable name, counts as offline.
                    PingReply reply = ping.Send("sawebservice.red-gate.com");
                    return reply.Status == IPStatus.Success || ping.Send("www.vendor.example").Status == IPStatus.Success;
                }
            }
            catch
            {
                // ping fails. Maybe the machine is offline?
                return false;
            }
        }

        /// <summary>
        /// Shows exactly one of the send and save buttons; in the save case the save button becomes
        /// the Enter-key default.
        /// </summary>
        private void ReportExceptionForm_Load(object sender, EventArgs e)
        {
            // set up main form with information from the executable
            Text = AssemblyInformation.Title;
            assemblyIconPictureBox.Image = AssemblyInformation.Icon.ToBitmap();
            mainInstructionLabel.ForeColor = ThemeManager.GetMainInstructionColor();
            UpdateContent();

            if (CanSendReport)
            {
                saveReportButton.Visible = false;
                saveReportButton.Enabled = false;
            }
            else
            {
                sendReportButton.Enabled = false;
                sendReportButton.Visible = false;
                // Right-aligns the save button where the hidden send button ended, e.g. send Right
                // 300 and save Width 90 give Left 210.
                saveReportButton.Left = sendReportButton.Right - saveReportButton.Width;
                // The designer makes sendReportButton the AcceptButton, so Enter is moved to the
                // visible save button.
                AcceptButton = saveReportButton;
            }
        }

        /// <summary>
        /// Fills in the label texts, then enlarges the panel and the window by the height the
        /// labels gained.
        /// Updates the content to show appropriate text.
        /// </summary>
        private void UpdateContent()
        {
            // ensure correct layout by saving current positioning
            int originalMainInstructionBottom = mainInstructionLabel.Bottom;
            int originalContentBottom = contentLabel.Bottom;

            // Assign some MaximumSizes to make autosizing correctly with text wrapping.
            // Guidelines suggest all labels in standard task dialogs are 327 pixels wide, 
            // which is easily accommodated but we'll be flexible.
            SetLabelMaximumSize(mainInstructionLabel);
            SetLabelMaximumSize(contentLabel);

            // The diagnostics texts replace the designer texts before formatting, so they also go
            // through the {0} title substitution below.
            if (_errorReport.Exception is SubmitDiagnosticsException)
            {
                mainInstructionLabel.Text = Resources.SubmitDiagnosticsExceptionMainInstruction;
                contentLabel.Text = Resources.SubmitDiagnosticsExceptionContent;
                saveReportButton.Text = Resources.SaveDiagnosticsButton;
                sendReportButton.Text = Resources.SendDiagnosticsButton;
            }

            // The resource texts carry a {0} placeholder for the title. A stray brace in a
            // localized string makes string.Format throw FormatException.
            mainInstructionLabel.Text = string.Format(mainInstructionLabel.Text, AssemblyInformation.Title);
            contentLabel.Text = string.Format(contentLabel.Text, AssemblyInformation.Title);

            int mainInstructionBottom = mainInstructionLabel.Bottom;
            int mainInstructionHeightDelta = mainInstructionBottom - originalMainInstructionBottom;
            // move the content label down by the new height
            contentLabel.Top += mainInstructionHeightDelta;

            // This is measured after the move above, so it includes mainInstructionHeightDelta
            // as well as the content label's own growth. Example: main grows 15 and content 30,
            // giving 45 here, which is the whole growth, and the form moving up 22.
            int contentBottom = contentLabel.Bottom;

            // adjust the panel and form by the increase in the two string labels
            int windowResizeHeightDelta = contentBottom - originalContentBottom;
            contentPanel.Height += windowResizeHeightDelta;
            Height += windowResizeHeightDelta;

            // move the window up half of the resize height because we want it to still be centered
            Top -= windowResizeHeightDelta / 2;
        }

        /// <summary>
        /// Width limit = parent client width - right padding - label Left, e.g. 400 - 10 - 60 =
        /// 330, with unbounded height so the text wraps.
        /// Sets the label maximum size to the value some standards suggest so the labels 
        /// always wrap the text at the appropriate time and autosize correctly.
        /// </summary>
        /// <param name="label">The label.</param>
        private void SetLabelMaximumSize(Label label)
        {
            int maximumWidth = label.Parent.ClientRectangle.Width - label.Parent.Padding.Right - label.Left;
            label.MaximumSize = new Size(maximumWidth, int.MaxValue);
        }

        /// <summary>
        /// Handles the Paint event of the contentPanel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.PaintEventArgs"/> instance containing the event data.</param>
        private void contentPanel_Paint(object sender, PaintEventArgs e)
        {
            var panel = (Control)sender;
            // This draws a one-pixel separator along the panel's bottom edge. ClientRectangle's
            // Right and Bottom are exclusive, hence the -1.
            e.Graphics.DrawLine(
                SystemPens.ControlLight,
                panel.ClientRectangle.Left,
                panel.ClientRectangle.Bottom - 1,
                panel.ClientRectangle.Right - 1,
                panel.ClientRectangle.Bottom - 1);
        }

        /// <summary>
        /// Handles the Click event of the sendReportButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void sendReportButton_Click(object sender, EventArgs e)
        {
            // Both buttons stay disabled while the progress window is open, so the report cannot
            // be sent twice or the dialog cancelled midway.
            sendReportButton.Enabled = false;
            cancelButton.Enabled = false;
            
            using (var progressForm = new SendProgressForm(_errorReport))
            {
                // This blocks until SendProgressForm closes itself, which happens only after the
                // Finished step.
                progressForm.ShowDialog();
            
                if (progressForm.Failed)
                {
                    ShowFailure(Resources.ErrorSendingReport, progressForm.ErrorMessage);
                }
                else
                {
                    // A null ReportID becomes Guid.Empty so Guid.Parse does not throw on null; a
                    // string that is not a GUID would still throw.
                    ShowSendSuccess(Guid.Parse(progressForm.ReportID ?? Guid.Empty.ToString()));
                }
            }
            
            // The form closes whichever result dialog was shown.
            Close();
        }

        private void ShowFailure(string mainInstruction, string errorMessage)
        {
            new Sollaza.Controls.TaskDialog
            {
                Caption = AssemblyInformation.Title,
                CommonIcon = Sollaza.Controls.TaskDialog.CommonIconTypes.Error,
                CommonButtons = Sollaza.Controls.TaskDialog.CommonButtonTypes.Close,
                AllowDialogCancellation = true,
                MainInstruction = mainInstruction,
                Content = errorMessage
            }.Show(this);
        }

        private void ShowSendSuccess(Guid reportID)
        {
            string subject = string.Format("My recent error report ({0})", reportID);
            // The report ID goes into the support page's subject field.
            // EscapeDataString percent-encodes the spaces and parentheses so the whole subject
            // stays one query value.
            string ticketUrl = string.Format("http://support.vendor.example/anonymous_requests/new?ticket[subject]={0}", Uri.EscapeDataString(subject));

            var dialog = new Sollaza.Controls.TaskDialog
            {
                Caption = AssemblyInformation.Title,
                CustomIcon = AssemblyInformation.Icon,
                CommonButtons = Sollaza.Controls.TaskDialog.CommonButtonTypes.Close,
                AllowDialogCancellation = true,
                MainInstruction = _errorReport.Exception is SubmitDiagnosticsException ? Resources.DiagnosticsSentMainInstruction : Resources.ReportSentMainInstruction,
                Content = string.Format(Resources.ReportSentContent, ticketUrl),
                EnableHyperlinks = true,
            };
            dialog.HyperlinkClick += taskDialog_HyperlinkClick;
            dialog.Show(this);
        }

        /// <summary>
        /// Opens whatever link the task dialog reports, using the shell's default handler.
        /// </summary>
        private static void taskDialog_HyperlinkClick(object sender, Sollaza.Controls.TaskDialogHyperlinkClickEventArgs e)
        {
            // The link opens through the shell, so the user's default handler deals with it.
            System.Diagnostics.Process.Start(e.HRef);
        }

        /// <summary>
        /// Handles the Click event of the saveReportButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void saveReportButton_Click(object sender, EventArgs e)
        {
            saveReportButton.Enabled = false;
            cancelButton.Enabled = false;

            // The time is read once so every field comes from the same moment. Fields are
            // zero-padded, e.g. month 3 becomes 03, and hyphens separate the time parts because
            // colons are not allowed in file names. Seconds are the finest unit, so two saves
            // within one second get the same name.
            // Prepare filename
            DateTime now = DateTime.Now;

            string fileName;
            if (_errorReport.Exception is SubmitDiagnosticsException)
            {
                fileName = string.Format(
                    "{0} diagnostics ({1:D4}-{2:D2}-{3:D2} {4:D2}-{5:D2}-{6:D2}).saencryptedreport",
                    AssemblyInformation.Title,
                    now.Year,
                    now.Month,
                    now.Day,
                    now.Hour,
                    now.Minute,
                    now.Second);
            }
            else
            {
                fileName = string.Format(
                    "{0} error report ({1:D4}-{2:D2}-{3:D2} {4:D2}-{5:D2}-{6:D2}).saencryptedreport",
                    AssemblyInformation.Title,
                    now.Year,
                    now.Month,
                    now.Day,
                    now.Hour,
                    now.Minute,
                    now.Second);
            }
            
            string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), fileName);
            using (var progressForm = new SaveProgressForm(_errorReport, filePath))
            {
                // ShowDialog returns only after the worker thread has closed the progress window.
                progressForm.ShowDialog();

                if (progressForm.Failed)
                {
                    ShowFailure(Resources.ErrorSavingReport, progressForm.ErrorMessage);
                }
                else
                {
                    ShowSaveSuccess(filePath);
                }
            }
            
            Close();
        }

        /// <summary>
        /// Shows the saved file's name without its extension: the resource's {0} receives the file
        /// name without the .saencryptedreport extension.
        /// </summary>
        private void ShowSaveSuccess(string filePath)
        {
            var dialog = new Sollaza.Controls.TaskDialog
                         {
                             Caption = AssemblyInformation.Title,
                             CustomIcon = AssemblyInformation.Icon,
                             CommonButtons = Sollaza.Controls.TaskDialog.CommonButtonTypes.Close,
                             AllowDialogCancellation = true,
                             MainInstruction = _errorReport.Exception is SubmitDiagnosticsException ? Resources.DiagnosticsSavedMainInstruction : Resources.ReportSavedMainInstruction,
                             Content = string.Format( _errorReport.Exception is SubmitDiagnosticsException ? Resources.DiagnosticsSavedContent : Resources.ReportSavedContent, Path.GetFileNameWithoutExtension(filePath)),
                             EnableHyperlinks = true,
                         };
            dialog.HyperlinkClick += taskDialog_HyperlinkClick;
            dialog.Show(this);
        }
    }
}
