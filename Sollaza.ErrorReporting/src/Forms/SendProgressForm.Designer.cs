namespace Sollaza.ErrorReporting.Forms
{
    partial class SendProgressForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel contentPanel;
        private System.Windows.Forms.Label mainInstructionLabel;
        private System.Windows.Forms.PictureBox assemblyIconPictureBox;
        private System.Windows.Forms.Button cancelButton;
        private Sollaza.ErrorReporting.CustomControls.TaskStateControl preparingReportTaskStateControl;
        private Sollaza.ErrorReporting.CustomControls.TaskStateControl connectingToServerTaskStateControl;
        private Sollaza.ErrorReporting.CustomControls.TaskStateControl sendingReportTaskStateControl;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SendProgressForm));
            this.contentPanel = new System.Windows.Forms.Panel();
            this.sendingReportTaskStateControl = new Sollaza.ErrorReporting.CustomControls.TaskStateControl();
            this.connectingToServerTaskStateControl = new Sollaza.ErrorReporting.CustomControls.TaskStateControl();
            this.preparingReportTaskStateControl = new Sollaza.ErrorReporting.CustomControls.TaskStateControl();
            this.mainInstructionLabel = new System.Windows.Forms.Label();
            this.assemblyIconPictureBox = new System.Windows.Forms.PictureBox();
            this.cancelButton = new System.Windows.Forms.Button();
            this.contentPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.assemblyIconPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.BackColor = System.Drawing.SystemColors.Window;
            this.contentPanel.Controls.Add(this.sendingReportTaskStateControl);
            this.contentPanel.Controls.Add(this.connectingToServerTaskStateControl);
            this.contentPanel.Controls.Add(this.preparingReportTaskStateControl);
            this.contentPanel.Controls.Add(this.mainInstructionLabel);
            this.contentPanel.Controls.Add(this.assemblyIconPictureBox);
            resources.ApplyResources(this.contentPanel, "contentPanel");
            this.contentPanel.Name = "contentPanel";
            // 
            // sendingReportTaskStateControl
            // 
            resources.ApplyResources(this.sendingReportTaskStateControl, "sendingReportTaskStateControl");
            this.sendingReportTaskStateControl.Name = "sendingReportTaskStateControl";
            this.sendingReportTaskStateControl.StateText = "Sending report";
            this.sendingReportTaskStateControl.TaskState = Sollaza.ErrorReporting.CustomControls.TaskState.Pending;
            // 
            // connectingToServerTaskStateControl
            // 
            resources.ApplyResources(this.connectingToServerTaskStateControl, "connectingToServerTaskStateControl");
            this.connectingToServerTaskStateControl.Name = "connectingToServerTaskStateControl";
            this.connectingToServerTaskStateControl.StateText = "Connecting to server";
            this.connectingToServerTaskStateControl.TaskState = Sollaza.ErrorReporting.CustomControls.TaskState.Pending;
            // 
            // preparingReportTaskStateControl
            // 
            resources.ApplyResources(this.preparingReportTaskStateControl, "preparingReportTaskStateControl");
            this.preparingReportTaskStateControl.Name = "preparingReportTaskStateControl";
            this.preparingReportTaskStateControl.StateText = "Preparing report";
            this.preparingReportTaskStateControl.TaskState = Sollaza.ErrorReporting.CustomControls.TaskState.InProgress;
            // 
            // mainInstructionLabel
            // 
            resources.ApplyResources(this.mainInstructionLabel, "mainInstructionLabel");
            this.mainInstructionLabel.Name = "mainInstructionLabel";
            // 
            // assemblyIconPictureBox
            // 
            resources.ApplyResources(this.assemblyIconPictureBox, "assemblyIconPictureBox");
            this.assemblyIconPictureBox.Name = "assemblyIconPictureBox";
            this.assemblyIconPictureBox.TabStop = false;
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // SendProgressForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.contentPanel);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SendProgressForm";
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SendProgressForm_FormClosing);
            this.Load += new System.EventHandler(this.SendProgressForm_Load);
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.assemblyIconPictureBox)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
