/*
 * Shows a modal progress window while an error report is saved to a file on a background thread,
 * then closes it when the save ends. Load starts an STA background thread running ThreadProc,
 * which calls Save and records Failed and ErrorMessage. OnThreadComplete then marshals back to the
 * UI thread, sets _saveComplete and closes the form. Until that flag is set, FormClosing refuses
 * every close, so the cancel button and the window's close box do nothing during the save. Callers
 * read Failed and ErrorMessage after ShowDialog returns.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Sollaza.ErrorReporting.CustomControls;
using Sollaza.ErrorReporting.Properties;

namespace Sollaza.ErrorReporting.Forms
{
    public class SaveProgressForm : Form
    {
        internal string ErrorMessage { get; private set; }
        internal bool Failed { get; private set; }
        private bool _saveComplete;
        private readonly IErrorReport _errorReport;
        private readonly string _outputFilePath;
        private IContainer components;
        private Panel contentPanel;
        private Label mainInstructionLabel;
        private PictureBox assemblyIconPictureBox;
        private Button cancelButton;
        private TaskStateControl preparingReportTaskStateControl;

        public SaveProgressForm()
        {
            InitializeComponent();
        }

        public SaveProgressForm(IErrorReport errorReport, string outputFilePath)
            : this()
        {
            _errorReport = errorReport;
            _outputFilePath = outputFilePath;
        }

        private void SaveProgressForm_Load(object sender, EventArgs e)
        {
            // Diagnostics submissions replace the default heading, and a null report keeps it.
            if (_errorReport != null && _errorReport.Exception is SubmitDiagnosticsException)
            {
                mainInstructionLabel.Text = Resources.SavingDiagnosticsMainInstruction;
            }
            
            Text = AssemblyInformation.Title;
            mainInstructionLabel.ForeColor = ThemeManager.GetMainInstructionColor();
            assemblyIconPictureBox.Image = AssemblyInformation.Icon.ToBitmap();

            // A background thread does not keep the process alive on exit, and the apartment state
            // has to be set before Start.
            var submitReportThread = new Thread(ThreadProc) { IsBackground = true };
            submitReportThread.SetApartmentState(ApartmentState.STA);
            submitReportThread.Start();
        }

        private void SaveProgressForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!_saveComplete)
            {
                // This also blocks the cancel button, whose DialogResult would otherwise close the
                // form.
                e.Cancel = true;
            }
        }

        private void ThreadProc()
        {
            try
            {
                if (_errorReport != null)
                {
                    // A false return sets Failed but leaves ErrorMessage null; with a null report
                    // Failed stays false and the form still closes.
                    Failed = !_errorReport.Save(_outputFilePath);
                }
            }
            catch (Exception ex)
            {
                // A failed save is recorded for the caller instead of ending the process.
                Failed = true;
                ErrorMessage = ex.Message;
            }
            finally
            {
                // Runs in finally so the window closes even when Save throws, after the failure
                // has been recorded.
                OnThreadComplete();
            }
        }

        private void OnThreadComplete()
        {
            if (InvokeRequired)
            {
                // BeginInvoke queues the call on the UI thread without blocking the worker, which
                // then finishes.
                BeginInvoke((MethodInvoker)OnThreadComplete);
                return;
            }
            
            // The flag must be set before Close, or FormClosing would cancel this close too.
            _saveComplete = true;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SaveProgressForm));
            contentPanel = new Panel();
            preparingReportTaskStateControl = new TaskStateControl();
            mainInstructionLabel = new Label();
            assemblyIconPictureBox = new PictureBox();
            cancelButton = new Button();
            contentPanel.SuspendLayout();
            ((ISupportInitialize)assemblyIconPictureBox).BeginInit();
            SuspendLayout();
            contentPanel.BackColor = SystemColors.Window;
            contentPanel.Controls.Add(preparingReportTaskStateControl);
            contentPanel.Controls.Add(mainInstructionLabel);
            contentPanel.Controls.Add(assemblyIconPictureBox);
            resources.ApplyResources(contentPanel, "contentPanel");
            contentPanel.Name = "contentPanel";
            resources.ApplyResources(preparingReportTaskStateControl, "preparingReportTaskStateControl");
            preparingReportTaskStateControl.Name = "preparingReportTaskStateControl";
            preparingReportTaskStateControl.StateText = "Preparing report";
            preparingReportTaskStateControl.TaskState = TaskState.InProgress;
            resources.ApplyResources(mainInstructionLabel, "mainInstructionLabel");
            mainInstructionLabel.Name = "mainInstructionLabel";
            resources.ApplyResources(assemblyIconPictureBox, "assemblyIconPictureBox");
            assemblyIconPictureBox.Name = "assemblyIconPictureBox";
            assemblyIconPictureBox.TabStop = false;
            resources.ApplyResources(cancelButton, "cancelButton");
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Name = "cancelButton";
            cancelButton.UseVisualStyleBackColor = true;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            Controls.Add(contentPanel);
            Controls.Add(cancelButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SaveProgressForm";
            ShowInTaskbar = false;
            TopMost = true;
            FormClosing += SaveProgressForm_FormClosing;
            Load += SaveProgressForm_Load;
            contentPanel.ResumeLayout(false);
            contentPanel.PerformLayout();
            ((ISupportInitialize)assemblyIconPictureBox).EndInit();
            ResumeLayout(false);
        }
    }
}
