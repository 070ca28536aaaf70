/*
 * Shows a fixed-size, topmost dialog that reports a fatal exception using the application's title,
 * icon and the exception's message. On Load it applies the title, icon and theme colour, then
 * UpdateLabels fills the labels' format placeholders and grows the content panel and window by
 * whatever height the wrapped text added. The window is then moved up by half that growth so it
 * stays centred. The exception passed to the second constructor supplies the content text. The
 * panel's Paint handler draws a separator along its bottom edge.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Sollaza.ErrorReporting.Forms
{
    public class FatalExceptionForm : Form
    {
        private readonly Exception _exception;
        private IContainer components;
        private Panel contentPanel;
        private PictureBox assemblyIconPictureBox;
        private Label mainInstructionLabel;
        private Button cancelButton;
        private Label contentLabel;
        private Button contactSupportButton;

        public FatalExceptionForm()
        {
            InitializeComponent();
        }

        public FatalExceptionForm(Exception exception)
            : this()
        {
            _exception = exception;
        }

        private void FatalExceptionForm_Load(object sender, EventArgs e)
        {
            Text = AssemblyInformation.Title;
            assemblyIconPictureBox.Image = AssemblyInformation.Icon.ToBitmap();
            mainInstructionLabel.ForeColor = ThemeManager.GetMainInstructionColor();
            UpdateLabels();
        }

        private void UpdateLabels()
        {
            // Bottoms are recorded before any text changes so the height the auto-sized labels
            // gain can be measured afterwards.
            int originalMainInstructionBottom = mainInstructionLabel.Bottom;
            int originalContentBottom = contentLabel.Bottom;

            // Width limits must be in place before the text is set, so that the auto-sized labels
            // wrap instead of widening.
            SetLabelMaximumSize(mainInstructionLabel);
            SetLabelMaximumSize(contentLabel);

            // The designer text acts as the format string, and its {0} receives the application
            // title.
            mainInstructionLabel.Text = string.Format(mainInstructionLabel.Text, AssemblyInformation.Title);
            contentLabel.Text = string.Format(contentLabel.Text, _exception.Message);

            int mainInstructionBottom = mainInstructionLabel.Bottom;
            int mainInstructionHeightDelta = mainInstructionBottom - originalMainInstructionBottom;
            // Example: if the main instruction grows from bottom 40 to 58, the content label moves
            // down 18 so the two labels do not overlap.
            contentLabel.Top += mainInstructionHeightDelta;

            // Measured after the move, so this already holds the main instruction's growth too.
            int contentBottom = contentLabel.Bottom;
            int windowResizeHeightDelta = contentBottom - originalContentBottom;

            contentPanel.Height += windowResizeHeightDelta;
            Height += windowResizeHeightDelta;

            // move the window up half of the resize height because we want it to still be centered
            Top -= windowResizeHeightDelta / 2;
        }

        private void SetLabelMaximumSize(Label label)
        {
            // The width runs from the label's left edge to the parent's right padding, e.g. 500 -
            // 12 - 70 = 418, and the unbounded height lets the text wrap.
            int maximumWidth = label.Parent.ClientRectangle.Width - label.Parent.Padding.Right - label.Left;
            label.MaximumSize = new Size(maximumWidth, int.MaxValue);
        }

        private void contentPanel_Paint(object sender, PaintEventArgs e)
        {
            var panel = (Control)sender;
            // ClientRectangle.Bottom and Right are exclusive, so subtracting 1 puts the line on
            // the last visible pixel row.
            e.Graphics.DrawLine(
                SystemPens.ControlLight,
                panel.ClientRectangle.Left,
                panel.ClientRectangle.Bottom - 1,
                panel.ClientRectangle.Right - 1,
                panel.ClientRectangle.Bottom - 1);
        }

        /// <summary>
        /// Hands a fixed support address to the shell; because the button's DialogResult is Cancel,
        /// the click also closes the modal dialog.
        /// </summary>
        private void contactSupportButton_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://support.vendor.example");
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FatalExceptionForm));
            contentPanel = new Panel();
            contentLabel = new Label();
            mainInstructionLabel = new Label();
            assemblyIconPictureBox = new PictureBox();
            cancelButton = new Button();
            contactSupportButton = new Button();
            contentPanel.SuspendLayout();
            ((ISupportInitialize)assemblyIconPictureBox).BeginInit();
            SuspendLayout();
            contentPanel.BackColor = SystemColors.Window;
            contentPanel.Controls.Add(contentLabel);
            contentPanel.Controls.Add(mainInstructionLabel);
            contentPanel.Controls.Add(assemblyIconPictureBox);
            resources.ApplyResources(contentPanel, "contentPanel");
            contentPanel.Name = "contentPanel";
            contentPanel.Paint += contentPanel_Paint;
            resources.ApplyResources(contentLabel, "contentLabel");
            contentLabel.Name = "contentLabel";
            resources.ApplyResources(mainInstructionLabel, "mainInstructionLabel");
            mainInstructionLabel.Name = "mainInstructionLabel";
            resources.ApplyResources(assemblyIconPictureBox, "assemblyIconPictureBox");
            assemblyIconPictureBox.Name = "assemblyIconPictureBox";
            assemblyIconPictureBox.TabStop = false;
            resources.ApplyResources(cancelButton, "cancelButton");
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Name = "cancelButton";
            cancelButton.UseVisualStyleBackColor = true;
            resources.ApplyResources(contactSupportButton, "contactSupportButton");
            contactSupportButton.DialogResult = DialogResult.Cancel;
            contactSupportButton.Name = "contactSupportButton";
            contactSupportButton.UseVisualStyleBackColor = true;
            contactSupportButton.Click += contactSupportButton_Click;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            Controls.Add(contactSupportButton);
            Controls.Add(cancelButton);
            Controls.Add(contentPanel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FatalExceptionForm";
            TopMost = true;
            Load += FatalExceptionForm_Load;
            contentPanel.ResumeLayout(false);
            contentPanel.PerformLayout();
            ((ISupportInitialize)assemblyIconPictureBox).EndInit();
            ResumeLayout(false);
        }
    }
}
