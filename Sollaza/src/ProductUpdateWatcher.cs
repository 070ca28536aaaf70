using System;
using System.Xml;
using System.Timers;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Sollaza.MediaSOS.CheckForUpdates.Properties;

namespace Sollaza
{
    /// <summary>
    /// Represents an exception where no internet connection is detected.
    /// </summary>
    public class NoInternetConnectionException : Exception
    {
        /// <summary>
        /// New instance of the NoInternetConnectionException class.
        /// </summary>
        public NoInternetConnectionException()
        {
        }
    }

    /// <summary>
    /// Contains information about a product update.
    /// </summary>
    public class ProductUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// The product display name as currently installed (including the version number if in the ProductName).
        /// </summary>
        public readonly string CurrentProductDisplayName;

        /// <summary>
        /// The product build/version number.
        /// </summary>
        public readonly string CurrentVersion;

        /// <summary>
        /// The updated product's display name.
        /// </summary>
        public readonly string UpdateProductDisplayName;

        /// <summary>
        /// The Url to obtain the update at.
        /// </summary>
        public readonly string UpdateUrl;

        /// <summary>
        /// If true, then the update is free, otherwise it's a paid upgrade.
        /// </summary>
        public readonly bool IsFree;

        internal ProductUpdateEventArgs(string currentProductDisplayName, string currentVersion, string updateProductDisplayName, string updateUrl, bool isFree)
        {
            this.CurrentProductDisplayName = currentProductDisplayName;
            this.CurrentVersion = currentVersion;
            this.UpdateProductDisplayName = updateProductDisplayName;
            this.UpdateUrl = updateUrl;
            this.IsFree = isFree;
        }
    }

    /// <summary>
    /// Polls the update feeds to determine if any updates are available
    /// </summary>
    public class ProductUpdateWatcher : IDisposable
    {
        Thread _thread;
        EventWaitHandle _threadStopEvent;

        /// <summary>
        /// The windows installer upgrade code for the product.
        /// </summary>
        readonly Guid _productUpgradeCode;

        /// <summary>
        /// Static constructor for the ProductUpdateWatcher class.
        /// </summary>
        static ProductUpdateWatcher()
        {
            try
            {
                RegistrySettings.BaseKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\Sollaza\Common");
            }
            catch (Exception e) when (e is UnauthorizedAccessException || e is System.Security.SecurityException)
            {
                // a standard user may not write the machine-wide hive, so the schedule is kept per user.
                RegistrySettings.BaseKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Sollaza\Common");
            }
        }

        #region IsConnectedToInternet
        [Flags]
        private enum InternetConnectionState_e : int
        {
            INTERNET_CONNECTION_MODEM = 0x1,
            INTERNET_CONNECTION_LAN = 0x2,
            INTERNET_CONNECTION_PROXY = 0x4,
            INTERNET_RAS_INSTALLED = 0x10,
            INTERNET_CONNECTION_OFFLINE = 0x20,
            INTERNET_CONNECTION_CONFIGURED = 0x40,
        }
        [DllImport("wininet.dll", CharSet = CharSet.Auto)]
        private extern static bool InternetGetConnectedState(ref InternetConnectionState_e lpdwFlags, int dwReserved);
        static bool IsConnectedToInternet()
        {
            InternetConnectionState_e flags = 0;
            return InternetGetConnectedState(ref flags, 0);
        }
        #endregion

        #region Public Members
        /// <summary>
        /// Called when we have detected an update for the product.
        /// </summary>
        public event EventHandler<ProductUpdateEventArgs> ProductUpdateAvailable;

        /// <summary>
        /// Called when there are no updates.
        /// </summary>
        public event EventHandler<EventArgs> NoProductUpdatesAvailable;

        /// <summary>
        /// Instantiates the ProductUpdateWatcher class with the passed in product upgrade code.
        /// </summary>
        /// <param name="productUpgradeCode"></param>
        public ProductUpdateWatcher(string productUpgradeCode)
            : this(new Guid(productUpgradeCode))
        {
        }

        /// <summary>
        /// Instantiates the ProductUpdateWatcher class with the passed in product upgrade code.
        /// </summary>
        /// <param name="productUpgradeCode"></param>
        public ProductUpdateWatcher(Guid productUpgradeCode)
        {
            _productUpgradeCode = productUpgradeCode;
        }

        public void StartAsync()
        {
            Trace.TraceInformation("ProductUpdateWatcher.StartAsync");
            _threadStopEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
            _thread = new Thread(DoWork);
            _thread.Start();
        }

        /// <summary>
        /// Disposes of the product update watcher.
        /// </summary>
        public void Dispose()
        {
            // signal the thread to stop, and then wait till we're finished...
            if (_thread != null)
            {
                _threadStopEvent.Set();
                _thread.Join();
                _threadStopEvent.Close();
                _thread = null;
            }
        }

        /// <summary>
        /// Checks for product updates right now.
        /// </summary>
        /// <returns></returns>
        public void CheckForUpdatesNow()
        {
            Trace.TraceInformation("ProductUpdateWatcher.CheckForUpdatesNow");
            ProductUpdateEventArgs updateInfo = CheckForUpdates();
            if (updateInfo != null)
            {
                SendNotification(updateInfo);
            }
            else
            {
                EventHandler<EventArgs> d = NoProductUpdatesAvailable;
                if (d != null)
                    d(this, new EventArgs());
            }
        }
        #endregion

        #region Internal
        void SendNotification(ProductUpdateEventArgs eventArgs)
        {
            Trace.TraceInformation("ProductUpdateWatcher.SendNotification");
            EventHandler<ProductUpdateEventArgs> d = ProductUpdateAvailable;
            if (d != null)
                d(this, eventArgs);
        }

        /// <summary>
        /// Checks for product updates, and returns information about the update (or null if none are found).
        /// </summary>
        /// <returns></returns>
        ProductUpdateEventArgs CheckForUpdates()
        {
            if (!IsConnectedToInternet())
            {
                Trace.TraceWarning("ProductUpdateWatcher.CheckForUpdates - Not connected to the internet");
                throw new NoInternetConnectionException();
            }

            ProductInformation info = ProductInformation.FromUpgradeCode(_productUpgradeCode);
            if (info == null)
                throw new InvalidOperationException(string.Format("The product with the upgrade code {0} is not installed.", _productUpgradeCode.ToString("B").ToUpper()));

            /*
             * Feed format is as follows:
             * 
             * <rss>
             * <channel>
             * <item>
             *   <title>product, version #</title>
             *   <link>url to update at</link>
             * </item>
             * </channel>
             * </rss>
             */
            string[] urls =
                {
                        "https://feeds.example/products/paidupdates?msiUpgradeCode={0}&productVersion={1}&productLanguage={2}",
                        "https://feeds.example/products/freeupdates?msiUpgradeCode={0}&productVersion={1}&productLanguage={2}",
                    };

            for (int i = 0; i < urls.Length; i++)
            {
                // i == 0 => paid updates
                bool isFree = i != 0;

                string url = string.Format(urls[i],
                    info.UpgradeCode.ToString("B").ToUpper(),
                    info.ProductVersion,
                    info.ProductLanguage);

                XmlDocument doc = new XmlDocument();
                doc.Load(url);

                XmlElement itemElement = doc.SelectSingleNode("/rss/channel/item") as XmlElement;

                if (itemElement != null)
                {
                    string updateDisplayName = itemElement.SelectSingleNode("title/text()").Value;
                    Trace.TraceInformation("ProductUpdateWatcher.CheckForUpdates - updateDisplayName: {0}", updateDisplayName);
                    return new ProductUpdateEventArgs(
                        info.ProductName,
                        info.ProductVersion,
                        updateDisplayName,
                        itemElement.SelectSingleNode("link/text()").Value,
                        isFree
                        );
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the name of the settings key for this product's update watcher.
        /// </summary>
        string SettingsQualifier
        {
            get { return string.Format("{0}\\ProductUpdates", _productUpgradeCode.ToString("B")); }
        }

        /// <summary>
        /// Main timer thread.
        /// </summary>
        void DoWork()
        {
            DateTime nextCheckTime = RegistrySettings.GetValue(SettingsQualifier, "NextCheckTime", DateTime.MinValue);

            // the past is... bad.
            DateTime now = DateTime.Now;
            TimeSpan twentyDays = TimeSpan.FromDays(20);

            if (nextCheckTime < now)
                nextCheckTime = now;
            else if (now + twentyDays < nextCheckTime)
                nextCheckTime = now + twentyDays;

            using (System.Timers.Timer updateTimer = new System.Timers.Timer())
            {
                updateTimer.Elapsed += updateTimer_Elapsed;
                updateTimer.Interval = (now >= nextCheckTime ? TimeSpan.FromSeconds(1) : nextCheckTime - DateTime.Now).TotalMilliseconds;
                updateTimer.AutoReset = false;
                updateTimer.Start();
                _threadStopEvent.WaitOne();
            }
        }

        void RestartTimer(System.Timers.Timer updateTimer, TimeSpan interval)
        {
            RegistrySettings.SetValue(SettingsQualifier, "NextCheckTime", DateTime.Now + interval);
            updateTimer.Interval = interval.TotalMilliseconds;
            updateTimer.Start();
        }

        void updateTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // in case there is no internet connection,
            // we'll restart the timer to check for it in 23 hours.
            if (!IsConnectedToInternet())
            {
                RestartTimer(sender as System.Timers.Timer, TimeSpan.FromHours(23));
                return;
            }

            try
            {
                ProductUpdateEventArgs info = CheckForUpdates();
                if (info == null)
                {
                    RestartTimer(sender as System.Timers.Timer, TimeSpan.FromDays(7));
                    return;
                }

                string lastFoundUpdate = RegistrySettings.GetValue(SettingsQualifier, "LastFoundVersion", "");
                if (info.UpdateProductDisplayName == lastFoundUpdate)
                {
                    // we found an update but have already notified the user about it
                    // Check if we're past the next notify time.
                    // if so, send the notifications
                    if (DateTime.Now >= RegistrySettings.GetValue(SettingsQualifier, "NextNotifyTime", DateTime.MinValue))
                    {
                        SendNotification(info);

                        // we don't ever need to notify again... (but we'll keep checking for new updates, if someone doesn't upgrade for some reason).
                        RegistrySettings.SetValue(SettingsQualifier, "NextNotifyTime", DateTime.MaxValue);
                    }
                    RestartTimer(sender as System.Timers.Timer, TimeSpan.FromDays(7));
                }
                else
                {
                    SendNotification(info);

                    // set the LastFoundVersion, and the NextNotifyTime (14 days after the update was first found).
                    RegistrySettings.SetValue(SettingsQualifier, "LastFoundVersion", info.UpdateProductDisplayName);
                    RegistrySettings.SetValue(SettingsQualifier, "NextNotifyTime", DateTime.Now + TimeSpan.FromDays(14));
                    RestartTimer(sender as System.Timers.Timer, TimeSpan.FromDays(7));
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("ProductUpdateWatcher.updateTimer_Elapsed - Error: {0}", ex.Message);

                // try again next week...
                RestartTimer(sender as System.Timers.Timer, TimeSpan.FromDays(7));
            }

        }

        #endregion
    }
}
