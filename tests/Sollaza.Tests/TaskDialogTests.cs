/*
 * Each test builds a TaskDialog, runs its blocking Show on a new STA thread through Ui.Start,
 * drives the window from the test thread (or from a thread the dialog's own event starts), then
 * joins the UI thread with Ui.Ends before asserting. The HostFixture argument puts every test in
 * the shared, non-parallel host collection.
 */
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Linq;
using Sollaza.Controls;
using Xunit;

namespace Sollaza.Tests
{
    /// <summary>
    /// Sollaza.Controls.TaskDialog (004), which 001 and 002 show.
    /// </summary>
    [Collection("Host")]
    public class TaskDialogTests
    {
        public TaskDialogTests(HostFixture host)
        {
        }

        [Fact]
        public void ShowReturnsTheIdOfTheClickedButton()
        {
            TaskDialogResult result = null;
            var dialog = new TaskDialog { MainInstruction = "Pick a button", CommonButtons = TaskDialog.CommonButtonTypes.OK | TaskDialog.CommonButtonTypes.Retry };
            // Show blocks until the dialog closes, so it runs on its own thread; result is written
            // there and read only after Ui.Ends has joined that thread.
            Thread thread = Ui.Start(() => result = dialog.Show());

            Ui.Click(Ui.WaitFor("Pick a button"), "Retry");

            Ui.Ends(thread);
            // The test expects the id of a common button to equal the matching DialogResult value.
            Assert.Equal((int)DialogResult.Retry, result.SelectedButtonID);
        }

        [Fact]
        public void ClickButtonFromAnotherThreadRaisesButtonClickOnTheDialogsThreadThenEnds()
        {
            TaskDialogResult result = null;
            int clicked = 0;
            Thread clickThread = null;
            var dialog = new TaskDialog { MainInstruction = "Working", CommonButtons = TaskDialog.CommonButtonTypes.Cancel, ProgressBarStyle = TaskDialog.ProgressBarStyles.Marquee };
            // ClickButton is called from a fresh thread, not the dialog's, so the click has to
            // cross threads to reach the window.
            dialog.DialogCreated += (sender, e) => new Thread(() => e.Window.ClickButton(DialogResult.Cancel)).Start();
            dialog.ButtonClick += (sender, e) =>
            {
                clicked = e.ButtonID;
                clickThread = Thread.CurrentThread;
            };
            Thread thread = Ui.Start(() => result = dialog.Show());

            Ui.Ends(thread);
            Assert.Equal((int)DialogResult.Cancel, clicked);
            // The ButtonClick handler must have run on the thread that Ui.Start created to run
            // Show.
            Assert.Same(thread, clickThread);
            Assert.Equal((int)DialogResult.Cancel, result.SelectedButtonID);
        }

        [Fact]
        public void LinkClickRaisesHyperlinkClickWithItsAddress()
        {
            string href = null;
            var dialog = new TaskDialog
            {
                Content = "Read <A HREF=\"http://help.example/updates\">the guide</A> first.",
                EnableHyperlinks = true,
                CommonButtons = TaskDialog.CommonButtonTypes.Close
            };
            dialog.HyperlinkClick += (sender, e) => href = e.HRef;
            Thread thread = Ui.Start(() => dialog.Show());

            // The anchor markup is expected not to be shown, so the window is found by the
            // content's plain text.
            var window = Ui.WaitFor("Read the guide first.");
            window.Invoke((MethodInvoker)(() =>
            {
                var label = Ui.Controls(window).OfType<LinkLabel>().Single();
                // OnLinkClicked is protected, so reflection calls it on the window's thread to
                // raise LinkClicked for the first link without a mouse.
                typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(label, new object[] { new LinkLabelLinkClickedEventArgs(label.Links[0]) });
            }));
            // Closing the dialog lets Show return, so the UI thread can end.
            Ui.Click(window, "Close");

            Ui.Ends(thread);
            Assert.Equal("http://help.example/updates", href);
        }
    }
}
