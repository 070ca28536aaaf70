using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace Sollaza.Tests
{
    /// <summary>
    /// The background update watcher (004) and the feed rules it rests on.
    /// </summary>
    [Collection("Host")]
    public class UpdateWatcherTests
    {
        const string Schedule = @"Software\Sollaza\Common\{" + HostFixture.DiskAware + @"}\ProductUpdates";

        public UpdateWatcherTests(HostFixture host)
        {
            Registry.LocalMachine.DeleteSubKeyTree(Schedule, false);
        }

        static DateTime Read(string name)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(Schedule))
                return DateTime.Parse((string)key.GetValue(name));
        }

        static void Write(string name, object value)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(Schedule))
                key.SetValue(name, value is DateTime ? ((DateTime)value).ToString("O") : value);
        }

        /// <summary>
        /// Runs a watcher until its check has stored the next check time, and returns what it
        /// notified.
        /// </summary>
        static List<ProductUpdateEventArgs> Watch()
        {
            var found = new List<ProductUpdateEventArgs>();
            DateTime start = DateTime.Now;
            using (var watcher = new ProductUpdateWatcher(HostFixture.DiskAware))
            {
                watcher.ProductUpdateAvailable += (sender, e) => found.Add(e);
                watcher.StartAsync();
                Ui.Until(() => StoredNextCheckTime() > start.AddDays(6), "the check");
            }
            return found;
        }

        /// <summary>
        /// NextCheckTime as Mono's registry file holds it; MinValue while it is missing or being
        /// written. When one of two open handles on a key closes, Mono drops the key's values for
        /// the other one too, so the test opens no handle while the watcher's thread uses one.
        /// </summary>
        static DateTime StoredNextCheckTime()
        {
            string values = Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"), "LocalMachine", Schedule.ToLowerInvariant().Replace('\\', '/'), "values.xml");
            try
            {
                var document = new XmlDocument();
                document.Load(values);
                XmlNode value = document.SelectSingleNode("/values/value[@name='NextCheckTime']");
                return value == null ? DateTime.MinValue : DateTime.Parse(value.InnerText);
            }
            catch (Exception e) when (e is IOException || e is XmlException)
            {
                return DateTime.MinValue;
            }
        }

        static void AssertDaysAhead(double days, DateTime time)
        {
            Assert.InRange(time, DateTime.Now.AddDays(days).AddMinutes(-1), DateTime.Now.AddDays(days));
        }

        [Fact]
        public void FirstCheckNotifiesOnceAndAWatcherOnTheSameRegistryDoesNotNotifyAgain()
        {
            var found = Watch();

            var update = Assert.Single(found);
            Assert.Equal("Sollaza DiskAware 3.1", update.UpdateProductDisplayName);
            Assert.Equal("Sollaza DiskAware Professional Edition", update.CurrentProductDisplayName);
            Assert.True(update.IsFree);
            using (var key = Registry.LocalMachine.OpenSubKey(Schedule))
                Assert.Equal("Sollaza DiskAware 3.1", key.GetValue("LastFoundVersion"));
            AssertDaysAhead(14, Read("NextNotifyTime"));
            AssertDaysAhead(7, Read("NextCheckTime"));

            // A week later, the same version is found again before its reminder is due.
            Write("NextCheckTime", DateTime.Now.AddDays(-1));
            Assert.Empty(Watch());
            AssertDaysAhead(7, Read("NextCheckTime"));
        }

        [Fact]
        public void ReminderIsSentOnceWhenTheNotifyTimeHasPassed()
        {
            Write("LastFoundVersion", "Sollaza DiskAware 3.1");
            Write("NextNotifyTime", DateTime.Now.AddDays(-1));
            Write("NextCheckTime", DateTime.Now.AddDays(-1));

            Assert.Single(Watch());
            Assert.Equal(DateTime.MaxValue, Read("NextNotifyTime"));
        }

        [Fact]
        public void PaidFeedIsReadBeforeTheFreeOne()
        {
            ProductUpdateEventArgs update = null;
            var watcher = new ProductUpdateWatcher(HostFixture.PaidAndFree);
            watcher.ProductUpdateAvailable += (sender, e) => update = e;

            watcher.CheckForUpdatesNow();

            Assert.Equal("Test Product 2.0", update.UpdateProductDisplayName);
            Assert.False(update.IsFree);
            Assert.Equal("http://www.vendor.example/test/2.0", update.UpdateUrl);
        }
    }
}
