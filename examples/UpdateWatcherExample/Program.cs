using System;
using System.Threading;
using Sollaza;

namespace UpdateWatcherExample
{
    /// <summary>
    /// Host of the update watcher. Usage: UpdateWatcherExample upgrade-code [seconds]
    /// Watches in the background and prints each update found, until Enter is pressed or the
    /// seconds have passed.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            using (var watcher = new ProductUpdateWatcher(args[0]))
            {
                watcher.ProductUpdateAvailable += (sender, e) => Console.WriteLine(
                    "{0} -> {1}: {2} ({3})",
                    e.CurrentProductDisplayName,
                    e.UpdateProductDisplayName,
                    e.UpdateUrl,
                    e.IsFree ? "free" : "paid");
                watcher.StartAsync();

                if (args.Length > 1)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(int.Parse(args[1])));
                }
                else
                {
                    Console.ReadLine();
                }
            }
        }
    }
}
