using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Sollaza.Controls
{
    /// <summary>
    /// A task dialog: caption, main instruction, content, an icon, an optional marquee progress
    /// bar and a row of buttons, shown modally in a <see cref="TaskDialogWindow"/>.
    /// Button ids are DialogResult values (OK 1, Cancel 2, Retry 4, Yes 6) and 8 for Close.
    /// </summary>
    public class TaskDialog
    {
        /// <summary>
        /// The common buttons; several can be combined.
        /// </summary>
        [Flags]
        public enum CommonButtonTypes
        {
            None = 0,
            OK = 0x1,
            Cancel = 0x8,
            Retry = 0x10,
            Close = 0x20,
        }

        /// <summary>
        /// The common icons; None shows no icon.
        /// </summary>
        public enum CommonIconTypes
        {
            None,
            Error,
            Information,
        }

        /// <summary>
        /// The progress bar styles; None shows no progress bar.
        /// </summary>
        public enum ProgressBarStyles
        {
            None,
            Marquee,
        }

        /// <summary>
        /// The custom buttons, shown before the common buttons in the order they were added.
        /// </summary>
        public class ButtonCollection : List<KeyValuePair<int, string>>
        {
            /// <summary>
            /// Adds a button whose click ends the dialog with the given id.
            /// </summary>
            public void Add(DialogResult id, string text)
            {
                Add(new KeyValuePair<int, string>((int)id, text));
            }
        }

        private readonly ButtonCollection _customButtons = new ButtonCollection();

        public string Caption { get; set; }
        public string MainInstruction { get; set; }
        public string Content { get; set; }
        public CommonButtonTypes CommonButtons { get; set; }
        public CommonIconTypes CommonIcon { get; set; }

        /// <summary>
        /// Shown instead of the common icon when set.
        /// </summary>
        public Icon CustomIcon { get; set; }
        public ButtonCollection CustomButtons { get { return _customButtons; } }
        public ProgressBarStyles ProgressBarStyle { get; set; }

        /// <summary>
        /// When set, Esc and the close box end the dialog as Cancel; otherwise they do nothing.
        /// </summary>
        public bool AllowDialogCancellation { get; set; }
        public bool CanBeMinimized { get; set; }

        /// <summary>
        /// When set, &lt;A HREF="..."&gt;text&lt;/A&gt; in Content shows as a link that raises
        /// HyperlinkClick; otherwise Content shows as written.
        /// </summary>
        public bool EnableHyperlinks { get; set; }

        /// <summary>
        /// Raised when the window is built, before it is shown.
        /// </summary>
        public event EventHandler<TaskDialogEventArgs> DialogConstructed;

        /// <summary>
        /// Raised after DialogConstructed, once the window's handle exists, before the user can act.
        /// </summary>
        public event EventHandler<TaskDialogEventArgs> DialogCreated;

        /// <summary>
        /// Raised when a button is clicked, or ClickButton is called, before the dialog ends.
        /// </summary>
        public event EventHandler<TaskDialogButtonClickEventArgs> ButtonClick;
        public event EventHandler<TaskDialogHyperlinkClickEventArgs> HyperlinkClick;

        /// <summary>
        /// Shows the dialog modally on the calling thread.
        /// </summary>
        public TaskDialogResult Show()
        {
            return Show(null);
        }

        /// <summary>
        /// Shows the dialog modally, owned by owner. When the owner belongs to another thread, the
        /// dialog runs on the owner's thread, as a window message would.
        /// </summary>
        public TaskDialogResult Show(IWin32Window owner)
        {
            var ownerControl = owner as Control;
            if (ownerControl != null && ownerControl.InvokeRequired)
            {
                return (TaskDialogResult)ownerControl.Invoke(new Func<TaskDialogResult>(() => Show(owner)));
            }

            using (var window = new TaskDialogWindow(this))
            {
                window.StartPosition = owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
                window.ShowDialog(owner);
                return new TaskDialogResult(window.SelectedButtonID);
            }
        }

        internal void OnDialogConstructed(TaskDialogEventArgs e)
        {
            DialogConstructed?.Invoke(this, e);
        }

        internal void OnDialogCreated(TaskDialogEventArgs e)
        {
            DialogCreated?.Invoke(this, e);
        }

        internal void OnButtonClick(TaskDialogButtonClickEventArgs e)
        {
            ButtonClick?.Invoke(this, e);
        }

        internal void OnHyperlinkClick(TaskDialogHyperlinkClickEventArgs e)
        {
            HyperlinkClick?.Invoke(this, e);
        }
    }

    /// <summary>
    /// What Show returns: the id of the button that ended the dialog.
    /// </summary>
    public class TaskDialogResult
    {
        public int SelectedButtonID { get; private set; }

        internal TaskDialogResult(int selectedButtonID)
        {
            SelectedButtonID = selectedButtonID;
        }
    }

    public class TaskDialogEventArgs : EventArgs
    {
        /// <summary>
        /// The open dialog.
        /// </summary>
        public TaskDialogWindow Window { get; private set; }

        internal TaskDialogEventArgs(TaskDialogWindow window)
        {
            Window = window;
        }
    }

    public class TaskDialogButtonClickEventArgs : TaskDialogEventArgs
    {
        public int ButtonID { get; private set; }

        internal TaskDialogButtonClickEventArgs(TaskDialogWindow window, int buttonID)
            : base(window)
        {
            ButtonID = buttonID;
        }
    }

    public class TaskDialogHyperlinkClickEventArgs : TaskDialogEventArgs
    {
        public string HRef { get; private set; }

        internal TaskDialogHyperlinkClickEventArgs(TaskDialogWindow window, string href)
            : base(window)
        {
            HRef = href;
        }
    }
}
