using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sollaza.Tests
{
    /// <summary>
    /// What the tests share: a temporary registry, Desktop and local data folder, the installed
    /// products, and the feed stand-in on a free loopback port (reached as the HTTP proxy).
    /// </summary>
    public sealed class HostFixture : IDisposable
    {
        public const string DiskAware = "194aa4ce-5a97-47b4-98ea-5a6901144bec";
        public const string PaidAndFree = "5e1ec7ed-0000-4000-8000-000000000001";

        public readonly string Temp = Path.Combine(Path.GetTempPath(), "sollaza-tests-" + Guid.NewGuid().ToString("N"));
        public readonly string Desktop;
        public readonly string Products;
        readonly Process _feeds;

        public HostFixture()
        {
            Desktop = Directory.CreateDirectory(Path.Combine(Temp, "Desktop")).FullName;
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Temp, "registry"));
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Desktop);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Temp, "data"));

            Products = WriteProducts("3.0.120");
            Environment.SetEnvironmentVariable("MSI_PRODUCTS", Products);
            string releases = Path.Combine(Temp, "releases.txt");
            File.WriteAllLines(releases, new[]
            {
                "{" + DiskAware + "}\tfree\t3.1.40\t1033\tSollaza DiskAware 3.1\thttp://www.vendor.example/diskaware/3.1",
                "{" + PaidAndFree + "}\tfree\t1.1\t1033\tTest Product 1.1\thttp://www.vendor.example/test/1.1",
                "{" + PaidAndFree + "}\tpaid\t2.0\t1033\tTest Product 2.0\thttp://www.vendor.example/test/2.0",
            });

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string root = Path.GetDirectoryName(typeof(HostFixture).Assembly.Location);
            while (!Directory.Exists(Path.Combine(root, "stubs")))
                root = Path.GetDirectoryName(root);
            var start = new ProcessStartInfo("python3", "\"" + Path.Combine(root, "stubs", "feeds", "server.py") + "\" " + port) { UseShellExecute = false };
            start.EnvironmentVariables["FEEDS_RELEASES"] = releases;
            _feeds = Process.Start(start);
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
            // The stand-in answers https with its own certificate, which the tests trust as stubs/run.sh does.
            string feedsCertificate = new X509Certificate2(Path.Combine(root, "stubs", "feeds", "feeds.example.pem")).GetCertHashString();
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                errors == SslPolicyErrors.None || certificate.GetCertHashString() == feedsCertificate;
            Ui.Until(() =>
            {
                try { new TcpClient("127.0.0.1", port).Close(); return true; }
                catch (SocketException) { return false; }
            }, "the feed stand-in to listen");
        }

        /// <summary>
        /// A products file with DiskAware at the given version (none when null) and the product
        /// that has paid and free releases. DiskAware's name is longer than the 32 characters that
        /// the installer is first asked for.
        /// </summary>
        public string WriteProducts(string diskAwareVersion)
        {
            string path = Path.Combine(Temp, "products-" + diskAwareVersion + ".txt");
            File.WriteAllLines(path, new[]
            {
                diskAwareVersion == null ? "" : "{" + DiskAware + "}\t{6F1E2C4A-3B2D-4E5F-8A9B-0C1D2E3F4A5B}\tSollaza DiskAware Professional Edition\t" + diskAwareVersion + "\t1033\t",
                "{" + PaidAndFree + "}\t{7A2B3C4D-0000-4000-8000-000000000002}\tTest Product 1.0\t1.0\t1033\t",
            });
            return path;
        }

        public void Dispose()
        {
            _feeds.Kill();
            Directory.Delete(Temp, true);
        }
    }

    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }

    /// <summary>
    /// Drives windows the way a user would, from the test thread.
    /// </summary>
    static class Ui
    {
        public static void Until(Func<bool> condition, string what)
        {
            for (var deadline = DateTime.Now.AddSeconds(20); !condition(); Thread.Sleep(50))
            {
                if (DateTime.Now > deadline)
                    throw new TimeoutException("Waited in vain for " + what);
            }
        }

        /// <summary>
        /// Runs the code on a new STA thread, as a program's UI thread.
        /// </summary>
        public static Thread Start(Action run)
        {
            var thread = new Thread(() => run()) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return thread;
        }

        public static void Ends(Thread thread)
        {
            Assert.True(thread.Join(20000), "The UI thread did not end");
        }

        /// <summary>
        /// Waits for an open window (other than except) that shows the text.
        /// </summary>
        public static Form WaitFor(string text, Form except = null)
        {
            Form found = null;
            Until(() =>
            {
                Form[] forms;
                try { forms = Application.OpenForms.Cast<Form>().ToArray(); }
                catch (InvalidOperationException) { return false; }
                found = forms.FirstOrDefault(form => form != except && Text(form).Contains(text));
                return found != null;
            }, "a window showing \"" + text + "\"");
            return found;
        }

        /// <summary>
        /// Runs the function on the control's thread. A window whose thread ends before it runs
        /// the call never answers: that throws TimeoutException instead of waiting for ever.
        /// </summary>
        public static T Invoke<T>(Control control, Func<T> function)
        {
            IAsyncResult result = control.BeginInvoke(function);
            if (!result.AsyncWaitHandle.WaitOne(5000))
                throw new TimeoutException("The window's thread did not answer");
            return (T)control.EndInvoke(result);
        }

        /// <summary>
        /// All the visible texts of a window; empty for a window that is closing.
        /// </summary>
        public static string Text(Form form)
        {
            try
            {
                return Invoke(form, () => form.Visible ? string.Join("\n", Controls(form).Where(c => c.Visible).Select(c => c.Text)) : "");
            }
            catch (Exception e) when (e is ObjectDisposedException || e is InvalidOperationException || e is TimeoutException)
            {
                return "";
            }
        }

        /// <summary>
        /// The target of the one link that the window shows.
        /// </summary>
        public static string Link(Form form)
        {
            return Invoke(form, () => (string)Controls(form).OfType<LinkLabel>().Single().Links[0].LinkData);
        }

        public static System.Collections.Generic.IEnumerable<Control> Controls(Control parent)
        {
            return new[] { parent }.Concat(parent.Controls.Cast<Control>().SelectMany(Controls));
        }

        /// <summary>
        /// Clicks the button with that text; the click runs on the window's thread while the test
        /// goes on, as a user's would.
        /// </summary>
        public static void Click(Form form, string button)
        {
            form.BeginInvoke((Action)(() => Controls(form).OfType<Button>().Single(b => b.Visible && b.Text == button).PerformClick()));
        }
    }
}
