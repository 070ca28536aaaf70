/*
 * Runs the update-check program through its assembly entry point and steps through the dialogs it
 * shows. Each test checks the text the dialogs carry and that the program's Thread ends after the
 * last click. The tests change process-wide state, such as the program's static _cancelled field
 * and environment variables, and put it back. That is sound only because xUnit does not run tests
 * of the same collection, here Host, in parallel.
 */
using System;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Sollaza.Tests
{
    /// <summary>
    /// The check-for-updates program (001), started through its entry point with the stand-ins.
    /// </summary>
    [Collection("Host")]
    public class CheckForUpdatesTests
    {
        /// <summary>
        /// The assembly is reached through its Resources type, and EntryPoint is the Main method
        /// that StartProgram invokes by reflection.
        /// </summary>
        static readonly MethodInfo Main = typeof(DiskAware.CheckForUpdates.Properties.Resources).Assembly.EntryPoint;
        readonly HostFixture _host;

        public CheckForUpdatesTests(HostFixture host)
        {
            _host = host;
        }

        static Thread StartProgram()
        {
            // Each start is a new process of the program, which begins uncancelled.
            Main.DeclaringType.GetField("_cancelled", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            // GetField returns null if _cancelled is renamed or stops being static, and SetValue
            // then throws. Invoke passes null arguments, so the entry point must keep taking no
            // parameters.
            return Ui.Start(() => Main.Invoke(null, null));
        }

        [Fact]
        public void NewerReleaseShowsNewVersionWithALinkToTheFeedsLink()
        {
            Thread program = StartProgram();

            var dialog = Ui.WaitFor("A new version is available.");
            Assert.DoesNotContain("<A", Ui.Text(dialog));
            string link = Ui.Link(dialog);
            Assert.Equal("http://www.vendor.example/diskaware/3.1", link);
            Ui.Click(dialog, "Cancel");
            Ui.Ends(program);
        }

        /// <summary>
        /// The version 3.1.40 expects the no-updates text, while null expects the not-installed
        /// error. For null, the error's title and message are matched as one string joined by \n.
        /// </summary>
        [Theory]
        [InlineData("3.1.40", "No updates available.")]
        [InlineData(null, "There was an error\nThe product with the upgrade code {194AA4CE-5A97-47B4-98EA-5A6901144BEC} is not installed.")]
        public void NoNewerReleaseOrNoInstalledProductEndsInItsDialog(string installedVersion, string expected)
        {
            Environment.SetEnvironmentVariable("MSI_PRODUCTS", _host.WriteProducts(installedVersion));
            try
            {
                Thread program = StartProgram();
                Ui.Click(Ui.WaitFor(expected), "OK");
                Ui.Ends(program);
            }
            finally
            {
                // Puts the host's product list back even when an assertion fails, so the next test
                // starts from it.
                Environment.SetEnvironmentVariable("MSI_PRODUCTS", _host.Products);
            }
        }

        [Fact]
        public void OfflineAsksToCheckTheConnectionAndRetryChecksAgainAndShowsTheResult()
        {
            Environment.SetEnvironmentVariable("WININET_OFFLINE", "1");
            try
            {
                Thread first = StartProgram();
                var dialog = Ui.WaitFor("Check your internet connection.");
                Ui.Click(dialog, "Retry");

                // Still offline, so the second check asks again.
                var again = Ui.WaitFor("Check your internet connection.", dialog);
                Ui.Click(again, "Cancel");
                // The first program is only expected to end once the second dialog's text has gone
                // empty.
                Ui.Until(() => Ui.Text(again) == "", "the dialog to close");
                Ui.Ends(first);

                // Back online, Retry shows what the check found.
                Thread program = StartProgram();
                var offline = Ui.WaitFor("Check your internet connection.");
                // Cleared before Retry is clicked, so the retried check already runs online. The
                // finally block clears it again in case an assertion fails first.
                Environment.SetEnvironmentVariable("WININET_OFFLINE", null);
                Ui.Click(offline, "Retry");
                Ui.Click(Ui.WaitFor("A new version is available."), "Cancel");
                Ui.Ends(program);
            }
            finally
            {
                Environment.SetEnvironmentVariable("WININET_OFFLINE", null);
            }
        }
    }
}
