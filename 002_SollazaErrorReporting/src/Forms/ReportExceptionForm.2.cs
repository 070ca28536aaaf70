using System;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Sollaza.ErrorReporting.Forms;
using Sollaza.ErrorReporting.Properties;
using Microsoft.Win32;

namespace Sollaza.ErrorReporting.Forms
{
    /// <summary>
    /// Form that displays an exception report
    /// </summary>
    public partial class ReportExceptionForm : Form
    {
        private bool? _isOnline;
        private readonly IErrorReport _errorReport;
            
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
        /// Send is offered only when the local-save setting is off and either the report says it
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
                    return false;
                
                if (_errorReport != null && _errorReport.CanSend)
                    return true;

                if (!_isOnline.HasValue)
                    _isOnline = DetectServerConnection();

                if (!_isOnline.HasValue)
                    return false;

                return _isOnline.Value;
            }
        }

        private bool AllowLocalSaveSettingEnabled()
        {
            RegistryKey accountKey = Registry.LocalMachine.OpenSubKey(@"Software\Sollaza\Common\ErrorReporting");

            // OpenSubKey returns null when the key does not exist, which counts as the setting
            // being off.
            if (accountKey == null)
                return false;

            try
            {
                object value = accountKey.GetValue("AllowLocalSave");
                // The value must be a DWORD. Any other type fails the cast, and the catch turns
                // that into false. A zero or absent value also means off.
                return value != null && ((int) value) != 0;
            }
            catch
            {
                return false;
            }
            finally
            {
                accountKey.Close();
            }
        }

        private bool DetectServerConnection()
        {
            try
            {
                using (Ping pingSender = new Ping())
                {
                    // The second host is pinged only if the first does not answer. Ping.Send is
                    // synchronous, so the UI thread waits for each reply or timeout. A
                    // PingException, such as for an unresolvable name, counts as offline.
                    return pingSender.Send("sawebservice.red-gate.com").Status == IPStatus.Success ||
                        pingSender.Send("www.sollaza.example").Status == IPStatus.Success;
                }
            }
            catch
            {
                return false;
            }
        }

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

                // shift the save button to the right
                saveReportButton.Left = sendReportButton.Right - saveReportButton.Width;
                // The designer makes sendReportButton the AcceptButton, so Enter is moved to the
                // visible save button.
                AcceptButton = saveReportButton;
            }
        }

        /// <summary>
        /// Updates the content to show appropriate text.
        /// </summary>
        private void UpdateContent()
        {
            // ensure correct layout by saving current positioning
            int oldMainInstructionBottom = mainInstructionLabel.Bottom;
            int oldContentBottom = contentLabel.Bottom;

            // Assign some MaximumSizes to make autosizing correctly with text wrapping.
            // Guidelines suggest all labels in standard task dialogs are 327 pixels wide, 
            // which is easily accommodated but we'll be flexible.
            SetLabelMaximumSize(mainInstructionLabel);
            SetLabelMaximumSize(contentLabel);

            // update text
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

            // calculate increase in label heights
            int mainInstructionHeightIncrease = mainInstructionLabel.Bottom - oldMainInstructionBottom;

            // move the content label down by the new height
            contentLabel.Top += mainInstructionHeightIncrease;

            // This is measured after the move above, so it includes mainInstructionHeightIncrease
            // as well as the content label's own growth. Example: main grows 15 and content 30,
            // giving 45 here, a total of 60, and the form moving up 30.
            int contentHeightIncrease = contentLabel.Bottom - oldContentBottom;

            // adjust the panel and form by the increase in the two string labels
            int totalHeightIncrease = mainInstructionHeightIncrease + contentHeightIncrease;
            contentPanel.Height += totalHeightIncrease;
            Height += totalHeightIncrease;
            // move the form up by half of the new height
            Top -= totalHeightIncrease / 2;
        }

        /// <summary>
        /// Sets the label maximum size to the value some standards suggest so the labels 
        /// always wrap the text at the appropriate time and autosize correctly.
        /// </summary>
        /// <param name="label">The label.</param>
        private void SetLabelMaximumSize(Label label)
        {
            // The width runs from the label's left edge to the parent's inner right edge, and the
            // height is unbounded, so text wraps and the label grows downward. Example: client
            // width 400, right padding 12 and left 60 give 328.
            int possibleLabelSize = label.Parent.ClientRectangle.Width - label.Parent.Padding.Right - label.Left;
            label.MaximumSize = new Size( possibleLabelSize, int.MaxValue);
        }

        /// <summary>
        /// Handles the Paint event of the contentPanel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.PaintEventArgs"/> instance containing the event data.</param>
        private void contentPanel_Paint(object sender, PaintEventArgs e)
        {
            var control = (Control)sender;
            // This draws a one-pixel separator along the panel's bottom edge. ClientRectangle's
            // Right and Bottom are exclusive, hence the -1.
            e.Graphics.DrawLine(
                SystemPens.ControlLight, 
                control.ClientRectangle.Left, 
                control.ClientRectangle.Bottom - 1,
                control.ClientRectangle.Right - 1, 
                control.ClientRectangle.Bottom - 1);
        }

        /// <summary>
        /// Handles the Click event of the sendReportButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void sendReportButton_Click(object sender, EventArgs e)
        {
            // The buttons are disabled before the modal progress dialog opens, so a queued second
            // click cannot start another send.
            sendReportButton.Enabled = false;
            cancelButton.Enabled = false;

            using (var sendProgressForm = new SendProgressForm(_errorReport))
            {
                // This blocks until SendProgressForm closes itself, which happens only after the
                // Finished step.
                sendProgressForm.ShowDialog();

                if (sendProgressForm.Failed)
                {
                    ShowSendFailure(sendProgressForm.ErrorMessage);
                }
                else
                {
                    // A null ReportID shows Guid.Empty in the success message. A non-null value
                    // that is not a GUID makes Guid.Parse throw FormatException.
                    ShowSendSuccess(Guid.Parse(sendProgressForm.ReportID ?? Guid.Empty.ToString()));
                }
            }

            Close();
        }

        private void ShowSendFailure(string errorMessage)
        {
            var mainInstruction = Resources.ErrorSendingReport;
            var content = errorMessage;
            var caption = AssemblyInformation.Title;

            var taskDialog =
                new Sollaza.Controls.TaskDialog
                {
                    Caption = caption,
                    CommonIcon = Sollaza.Controls.TaskDialog.CommonIconTypes.Error,
                    CommonButtons = Sollaza.Controls.TaskDialog.CommonButtonTypes.Close,
                    AllowDialogCancellation = true,
                    MainInstruction = mainInstruction,
                    Content = content
                };

            taskDialog.Show(this);
        }

        private void ShowSendSuccess(Guid reportID)
        {
            var caption = AssemblyInformation.Title;
            var reportLinkRef = string.Format("My recent error report ({0})", reportID);
            // The report ID goes into the support page's subject field, escaped so spaces and
            // reserved characters keep the query valid.
            var supportSite = string.Format("http://support.sollaza.example/anonymous_requests/new?ticket[subject]={0}", Uri.EscapeDataString(reportLinkRef));

            var taskDialog =
                new Sollaza.Controls.TaskDialog
                {
                    Caption = caption,
                    CustomIcon = AssemblyInformation.Icon,
                    CommonButtons = Sollaza.Controls.TaskDialog.CommonButtonTypes.Close,
                    AllowDialogCancellation = true,
                    MainInstruction = _errorReport.Exception is SubmitDiagnosticsException ? Resources.DiagnosticsSentMainInstruction : Resources.ReportSentMainInstruction,
                    Content = string.Format(Resources.ReportSentContent, supportSite),
                    EnableHyperlinks = true
                };

            taskDialog.HyperlinkClick += taskDialog_HyperlinkClick;
            taskDialog.Show(this);
        }

        private static void taskDialog_HyperlinkClick(object sender, Controls.TaskDialogHyperlinkClickEventArgs e)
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

            // Prepare filename
            DateTime now = DateTime.Now;
            string fileName;

            if (_errorReport.Exception is SubmitDiagnosticsException)
            {
                // Time parts are zero-padded and joined with hyphens because ':' is not allowed in
                // Windows file names. Seconds are the finest unit, so two saves within one second
                // get the same name.
                fileName = string.Format("{0} diagnostics ({1:D4}-{2:D2}-{3:D2} {4:D2}-{5:D2}-{6:D2}).saencryptedreport", 
                    AssemblyInformation.Title, now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
            }
            else
            {
                fileName = string.Format("{0} error report ({1:D4}-{2:D2}-{3:D2} {4:D2}-{5:D2}-{6:D2}).saencryptedreport",
                AssemblyInformation.Title, now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
            }

            string desktopDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string filePath = System.IO.Path.Combine(desktopDirectory, fileName);

            using (var saveProgressForm = new SaveProgressForm(_errorReport, filePath))
            {
                saveProgressForm.ShowDialog();
                ShowSaveSuccess(filePath);
            }

            Close();
        }

        private void ShowSaveSuccess(string filePath)
        {
            // The resource's {0} receives the file name without the .saencryptedreport extension.
            var content = string.Format(_errorReport.Exception is SubmitDiagnosticsException ? Resources.DiagnosticsSavedContent : Resources.ReportSavedContent, System.IO.Path.GetFileNameWithoutExtension(filePath));

            var taskDialog =
                new Sollaza.Controls.TaskDialog
                {
                    Caption = AssemblyInformation.Title,
                    CustomIcon = AssemblyInformation.Icon,
                    CommonButtons = Sollaza.Controls.TaskDialog.CommonButtonTypes.Close,
                    AllowDialogCancellation = true,
                    MainInstruction = _errorReport.Exception is SubmitDiagnosticsException ? Resources.DiagnosticsSavedMainInstruction : Resources.ReportSavedMainInstruction,
                    Content = content,
                    EnableHyperlinks = true
                };

            taskDialog.HyperlinkClick += taskDialog_HyperlinkClick;
            taskDialog.Show(this);
        }
    }
}
