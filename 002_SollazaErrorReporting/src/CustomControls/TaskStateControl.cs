using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Sollaza.ErrorReporting.Properties;

namespace Sollaza.ErrorReporting.CustomControls
{
    /// <summary>
    /// Shows one task's state as an icon beside a label; the label is bold only while the task is
    /// in progress.
    /// </summary>
    public class TaskStateControl : UserControl
    {
        private TaskState _taskState;
        private Font _boldFont;
        private IContainer components;
        private PictureBox pictureBox;
        private Label label;

        public TaskStateControl()
        {
            InitializeComponent();
        }

        private Font BoldFont
        {
            get
            {
                // The bold font is built from the control's Font on first use and then reused for
                // later state changes.
                LazyInitializer.EnsureInitialized(ref _boldFont, () => new Font(Font, FontStyle.Bold));
                return _boldFont;
            }
        }

        [Category("Appearance")]
        public string StateText
        {
            get { return label.Text; }
            set { label.Text = value; }
        }

        [Category("Appearance")]
        public TaskState TaskState
        {
            get { return _taskState; }
            set
            {
                _taskState = value;

                switch (_taskState)
                {
                    case TaskState.Pending:
                        pictureBox.Image = null;
                        label.Font = Font;
                        break;
                    case TaskState.InProgress:
                        pictureBox.Image = Resources.TaskInProgressImage;
                        label.Font = BoldFont;
                        break;
                    case TaskState.Complete:
                        pictureBox.Image = Resources.TaskCompleteImage;
                        label.Font = Font;
                        break;
                    default:
                        // Only Pending, InProgress and Complete are accepted; any other value
                        // throws.
                        throw new ArgumentException();
                }
            }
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TaskStateControl));
            pictureBox = new PictureBox();
            label = new Label();
            ((ISupportInitialize)pictureBox).BeginInit();
            SuspendLayout();
            resources.ApplyResources(pictureBox, "pictureBox");
            pictureBox.Name = "pictureBox";
            pictureBox.TabStop = false;
            resources.ApplyResources(label, "label");
            label.Name = "label";
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(pictureBox);
            Controls.Add(label);
            Name = "TaskStateControl";
            ((ISupportInitialize)pictureBox).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
