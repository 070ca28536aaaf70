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
    /// A task state control represents a task that takes an undeterminable amount of time;
    /// it can be pending, in progress, or complete
    /// </summary>
    public partial class TaskStateControl : UserControl
    {
        private TaskState _taskState;
        private Font _boldFont;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskStateControl"/> class.
        /// </summary>
        public TaskStateControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets the bold font.
        /// </summary>
        /// <value>The bold font.</value>
        private Font BoldFont
        {
            get
            {
                // The bold font is built from the control's Font on first use and then reused for
                // later state changes.
                // The bold font is built once from the control's Font at first use. A later change
                // to Font is not reflected in it.
                LazyInitializer.EnsureInitialized(ref _boldFont, () => new Font(Font, FontStyle.Bold));
                return _boldFont;
            }
        }

        /// <summary>
        /// Gets or sets the state text.
        /// </summary>
        /// <value>The state text.</value>
        [Category("Appearance")]
        public string StateText
        {
            get { return label.Text; }
            set { label.Text = value; }
        }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        [Category("Appearance")]
        public TaskState TaskState
        {
            get { return _taskState; }
            set
            {
                _taskState = value;

                // Only InProgress is bold, while Pending and Complete restore the control's own
                // Font. The designer sets this property in InitializeComponent, so these
                // assignments also run during construction.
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
                        // Values outside the three TaskState members throw ArgumentException.
                        throw new ArgumentException();
                }
            }
        }
    }
}
