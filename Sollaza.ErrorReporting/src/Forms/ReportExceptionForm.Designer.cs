namespace Sollaza.ErrorReporting.Forms
{
    partial class ReportExceptionForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel contentPanel;
        private System.Windows.Forms.PictureBox assemblyIconPictureBox;
        private System.Windows.Forms.Label mainInstructionLabel;
        private System.Windows.Forms.Button sendReportButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label contentLabel;
        private System.Windows.Forms.Button saveReportButton;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportExceptionForm));
            this.contentPanel = new System.Windows.Forms.Panel();
            this.contentLabel = new System.Windows.Forms.Label();
            this.mainInstructionLabel = new System.Windows.Forms.Label();
            this.assemblyIconPictureBox = new System.Windows.Forms.PictureBox();
            this.sendReportButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.saveReportButton = new System.Windows.Forms.Button();
            this.contentPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.assemblyIconPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.BackColor = System.Drawing.SystemColors.Window;
            this.contentPanel.Controls.Add(this.contentLabel);
            this.contentPanel.Controls.Add(this.mainInstructionLabel);
            this.contentPanel.Controls.Add(this.assemblyIconPictureBox);
            resources.ApplyResources(this.contentPanel, "contentPanel");
            this.contentPanel.Name = "contentPanel";
            this.contentPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.contentPanel_Paint);
            // 
            // contentLabel
            // 
            resources.ApplyResources(this.contentLabel, "contentLabel");
            this.contentLabel.Name = "contentLabel";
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
            // sendReportButton
            // 
            resources.ApplyResources(this.sendReportButton, "sendReportButton");
            this.sendReportButton.Name = "sendReportButton";
            this.sendReportButton.UseVisualStyleBackColor = true;
            this.sendReportButton.Click += new System.EventHandler(this.sendReportButton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // saveReportButton
            // 
            resources.ApplyResources(this.saveReportButton, "saveReportButton");
            this.saveReportButton.Name = "saveReportButton";
            this.saveReportButton.UseVisualStyleBackColor = true;
            this.saveReportButton.Click += new System.EventHandler(this.saveReportButton_Click);
            // 
            // ReportExceptionForm
            // 
            this.AcceptButton = this.sendReportButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.saveReportButton);
            this.Controls.Add(this.sendReportButton);
            this.Controls.Add(this.contentPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ReportExceptionForm";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.ReportExceptionForm_Load);
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.assemblyIconPictureBox)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
