using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace Sollaza.Controls
{
    /// <summary>
    /// The open task dialog. Calls from another thread run on the window's thread, as a window
    /// message would; a window that is not open ignores them.
    /// </summary>
    public class TaskDialogWindow : Form
    {
        const int DialogWidth = 400;
        const int Spacing = 12;
        const int ButtonHeight = 23;

        static readonly Regex Hyperlink = new Regex("<A\\s+HREF=\"([^\"]*)\">(.*?)</A>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        readonly TaskDialog _dialog;
        readonly Dictionary<int, Button> _buttons = new Dictionary<int, Button>();
        readonly ProgressBar _progressBar;
        readonly Thread _thread = Thread.CurrentThread;

        /// <summary>
        /// The id of the button that ended the dialog; 0 while it is open.
        /// </summary>
        internal int SelectedButtonID { get; private set; }

        internal TaskDialogWindow(TaskDialog dialog)
        {
            _dialog = dialog;
            Text = dialog.Caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = dialog.CanBeMinimized;
            ShowIcon = false;

            var contentPanel = new Panel { BackColor = SystemColors.Window, Width = DialogWidth };
            Controls.Add(contentPanel);

            int left = Spacing;
            int top = Spacing;
            Icon icon = dialog.CustomIcon;
            if (icon == null && dialog.CommonIcon == TaskDialog.CommonIconTypes.Error)
                icon = SystemIcons.Error;
            else if (icon == null && dialog.CommonIcon == TaskDialog.CommonIconTypes.Information)
                icon = SystemIcons.Information;
            if (icon != null)
            {
                contentPanel.Controls.Add(new PictureBox
                {
                    Image = icon.ToBitmap(),
                    SizeMode = PictureBoxSizeMode.Zoom,
                    Bounds = new Rectangle(Spacing, Spacing, 32, 32)
                });
                left += 32 + Spacing;
            }

            int textWidth = DialogWidth - left - Spacing;
            var mainInstructionLabel = new Label
            {
                Text = dialog.MainInstruction,
                Font = new Font(Font.FontFamily, 12f),
                ForeColor = Color.FromArgb(0, 0x33, 0x99)
            };
            top = AddLabel(contentPanel, mainInstructionLabel, left, top, textWidth);
            top = AddLabel(contentPanel, CreateContentLabel(dialog.Content, dialog.EnableHyperlinks), left, top, textWidth);

            if (dialog.ProgressBarStyle == TaskDialog.ProgressBarStyles.Marquee)
            {
                // The bar stands still until StartProgressBarMarquee is called.
                _progressBar = new ProgressBar
                {
                    Style = ProgressBarStyle.Marquee,
                    MarqueeAnimationSpeed = 0,
                    Bounds = new Rectangle(left, top, textWidth, 15)
                };
                contentPanel.Controls.Add(_progressBar);
                top = _progressBar.Bottom + Spacing;
            }
            contentPanel.Height = Math.Max(top, icon == null ? 0 : 32 + 2 * Spacing);

            var buttons = new List<KeyValuePair<int, string>>(dialog.CustomButtons);
            AddCommonButton(buttons, dialog.CommonButtons, TaskDialog.CommonButtonTypes.OK, (int)DialogResult.OK, "OK");
            AddCommonButton(buttons, dialog.CommonButtons, TaskDialog.CommonButtonTypes.Retry, (int)DialogResult.Retry, "Retry");
            AddCommonButton(buttons, dialog.CommonButtons, TaskDialog.CommonButtonTypes.Cancel, (int)DialogResult.Cancel, "Cancel");
            AddCommonButton(buttons, dialog.CommonButtons, TaskDialog.CommonButtonTypes.Close, 8, "Close");

            // The buttons stand right-aligned in one row under the content, the first one default.
            int right = DialogWidth - Spacing;
            int buttonTop = contentPanel.Bottom + Spacing;
            for (int i = buttons.Count - 1; i >= 0; i--)
            {
                int id = buttons[i].Key;
                var button = new Button { Text = buttons[i].Value, TabIndex = i, UseVisualStyleBackColor = true };
                button.Size = new Size(Math.Max(75, TextRenderer.MeasureText(button.Text, Font).Width + 20), ButtonHeight);
                button.Location = new Point(right - button.Width, buttonTop);
                button.Click += delegate { OnButtonClick(id); };
                right = button.Left - 6;
                _buttons[id] = button;
                Controls.Add(button);
                if (i == 0)
                    AcceptButton = button;
            }
            ClientSize = new Size(DialogWidth, buttonTop + ButtonHeight + Spacing);
        }

        static void AddCommonButton(List<KeyValuePair<int, string>> buttons, TaskDialog.CommonButtonTypes commonButtons, TaskDialog.CommonButtonTypes type, int id, string text)
        {
            if ((commonButtons & type) != 0)
                buttons.Add(new KeyValuePair<int, string>(id, text));
        }

        /// <summary>
        /// Places a label sized to its text wrapped at width, and returns the top of what follows it.
        /// An empty text takes no room.
        /// </summary>
        static int AddLabel(Control parent, Label label, int left, int top, int width)
        {
            if (string.IsNullOrEmpty(label.Text))
                return top;

            label.Bounds = new Rectangle(new Point(left, top), label.GetPreferredSize(new Size(width, 0)));
            parent.Controls.Add(label);
            return label.Bottom + Spacing;
        }

        /// <summary>
        /// With hyperlinks on, each &lt;A HREF="..."&gt;text&lt;/A&gt; shows its text as a link.
        /// </summary>
        Label CreateContentLabel(string content, bool enableHyperlinks)
        {
            if (!enableHyperlinks || content == null)
                return new Label { Text = content };

            var text = new StringBuilder();
            var links = new List<LinkLabel.Link>();
            int end = 0;
            foreach (Match match in Hyperlink.Matches(content))
            {
                text.Append(content, end, match.Index - end);
                links.Add(new LinkLabel.Link(text.Length, match.Groups[2].Length, match.Groups[1].Value));
                text.Append(match.Groups[2].Value);
                end = match.Index + match.Length;
            }
            text.Append(content, end, content.Length - end);

            var label = new LinkLabel { Text = text.ToString() };
            label.Links.Clear();
            foreach (LinkLabel.Link link in links)
                label.Links.Add(link);
            label.LinkClicked += (sender, e) => _dialog.OnHyperlinkClick(new TaskDialogHyperlinkClickEventArgs(this, (string)e.Link.LinkData));
            return label;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _dialog.OnDialogConstructed(new TaskDialogEventArgs(this));
            _dialog.OnDialogCreated(new TaskDialogEventArgs(this));
        }

        /// <summary>
        /// Raises ButtonClick and records the id as the result; false when the dialog has already
        /// ended.
        /// </summary>
        bool End(int id)
        {
            if (SelectedButtonID != 0)
                return false;

            _dialog.OnButtonClick(new TaskDialogButtonClickEventArgs(this, id));
            SelectedButtonID = id;
            return true;
        }

        void OnButtonClick(int id)
        {
            if (End(id))
                Close();
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData != Keys.Escape)
                return base.ProcessDialogKey(keyData);

            if (_dialog.AllowDialogCancellation)
                OnButtonClick((int)DialogResult.Cancel);
            return true;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The close box ends the dialog as Cancel only when cancellation is allowed.
            if (SelectedButtonID == 0 && e.CloseReason == CloseReason.UserClosing)
            {
                if (_dialog.AllowDialogCancellation)
                    End((int)DialogResult.Cancel);
                else
                    e.Cancel = true;
            }
            base.OnFormClosing(e);
        }

        void Run(Action action)
        {
            if (!IsHandleCreated)
                return;

            // Mono's InvokeRequired is false until the window has loaded, so the window's own
            // thread is compared, and the call is always queued to it.
            if (Thread.CurrentThread == _thread)
                action();
            else
                EndInvoke(BeginInvoke(action));
        }

        /// <summary>
        /// Acts as a click on the button: ButtonClick is raised, then the dialog ends with that id.
        /// </summary>
        public void ClickButton(DialogResult id)
        {
            Run(() => OnButtonClick((int)id));
        }

        public void SetButtonEnabled(DialogResult id, bool enabled)
        {
            Run(() => _buttons[(int)id].Enabled = enabled);
        }

        public void StartProgressBarMarquee(int speed)
        {
            Run(() =>
            {
                if (_progressBar != null)
                    _progressBar.MarqueeAnimationSpeed = speed;
            });
        }
    }
}
