using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Sollaza.Tracing;

namespace TracingExample
{
    /// <summary>
    /// Host of the tracing library. Usage: TracingExample prefix location [line ...]
    /// Writes each line through Trace into the rotating log files, then prints the log folder.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            var listener = new CustomTraceListener { FileNamePrefix = args[0], FileLocation = args[1] };
            Trace.Listeners.Add(listener);
            foreach (string line in args.Skip(2))
            {
                Trace.WriteLine(line);
            }
            listener.Close();

            Console.WriteLine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Sollaza", "Tracing", "Logs", args[1]));
        }
    }
}
