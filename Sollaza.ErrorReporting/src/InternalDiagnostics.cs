using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace Sollaza.ErrorReporting
{
    /// <summary>
    /// This class allows an application to collect diagnostic information related to an internal error.
    /// The application can pass /diagnostics to enable internal diagnostics with a warning level of
    /// SourceLevels.Warning or /diagnostics:x to enable internal diagnostics with a warning level of x where x can
    /// be numeric or text (as long as it can be parsed to the SourceLevels enumeration). 
    /// </summary>
    public class InternalDiagnostics : IDisposable
    {
        public static Dictionary<string, string> Properties { get; private set; }
        public static AttachmentCollection Attachments { get; private set; }

        TempFileTraceListener _traceListener;

        static InternalDiagnostics()
        {
            // Shared by every instance and never reset, so attachments and properties accumulate
            // for the life of the process.
            InternalDiagnostics.Properties = new Dictionary<string, string>();
            InternalDiagnostics.Attachments = new AttachmentCollection();
        }

        /// <summary>
        /// Explicit internal diagnostics initialization (without requiring /diagnostics on the command line)
        /// </summary>
        /// <param name="level"></param>
        public InternalDiagnostics(SourceLevels level) : this()
        {
            // The parameterless constructor runs first and handles the command line, so an
            // explicit level applies only when no /diagnostics switch turned tracing on. Enabled
            // is set only by the switch, so this path never raises SubmitDiagnosticsException on
            // dispose.
            if (_traceListener == null)
            {
                Enable(level);
            }
        }

        /// <summary>
        /// Initialize this instance based on the command-line.
        /// If /diagnostics[:xxx] is on the command-line, then initialize and write all diagnostics to
        /// a temporary trace log; otherwise do nothing.
        /// </summary>
        public InternalDiagnostics()
        {
            var args = System.Environment.GetCommandLineArgs();

            // perform query string parsing on command-line
            Enabled = args.Any(
                x => x.StartsWith(
                    "/diagnostics",
                    StringComparison.InvariantCultureIgnoreCase
                ));

            if (Enabled)
            {
                // parse warning level
                // default to SourceLevels.Warning if none was specified
                var sourceLevel = SourceLevels.Warning; 

                // try parsing warning level from command line
                string value = string.Empty;
                // The first argument containing "/diagnostics:" supplies the level, for example
                // "/diagnostics:Verbose" or "/diagnostics:31". Empty or unknown text makes
                // Enum.Parse throw, and the catch below keeps Warning.
                if ((value = args.FirstOrDefault(x => x.Contains("/diagnostics:"))) != null)
                {
                    string strLevel = value.Substring("/diagnostics:".Length);
                    try
                    {
                        bool ignoreCase = true;
                        sourceLevel = (SourceLevels)System.Enum.Parse(typeof(SourceLevels), strLevel, ignoreCase);
                    }
                    catch
                    {
                        // ignore errors -- keep the default level
                    }
                }

                Enable(sourceLevel);
            }
        }

        /// <summary>
        /// Specifies whether internal diagnostics collection is enabled or not.
        /// </summary>
        public bool Enabled { get; private set; }

        void Enable(SourceLevels level)
        {
            _traceListener = new TempFileTraceListener();

            // let the real diagnostics system decide whether to capture or ignore messages (based on the filter level)
            var traceFilter = new EventTypeFilter(level);
            // The filter is checked only for TraceEvent-style calls such as Trace.TraceError;
            // plain Trace.Write and Trace.WriteLine reach the listener unfiltered.
            _traceListener.Filter = traceFilter;
            // The listener is registered globally, so it receives trace output from the whole
            // process.
            Trace.Listeners.Add(_traceListener);
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (_traceListener != null)
            {
                // Order matters: flush first, then detach so the listener's Dispose does not
                // delete a file that Attachments now owns and deletes itself.
                _traceListener.Flush();
                Attachments.AddAndDeleteWhenDone("Trace log", _traceListener.DetachFile());
                Trace.Listeners.Remove(_traceListener);
                _traceListener.Dispose();
                _traceListener = null;
            }

            if (Enabled)
            {
                // Only request submitting the diagnostics when no exception
                // is currently being raised by the application.
                // A runtime that can't tell (Mono throws PlatformNotSupportedException) takes the
                // normal exit.
                var noExceptionWasRaised = true;
                try { noExceptionWasRaised = Marshal.GetExceptionCode() == 0; } catch (NotSupportedException) { }

                // A nonzero exception code means an exception is already propagating, for example
                // when Dispose runs during unwinding. Throwing here would replace that exception,
                // so the submit request is made only on a normal exit.
                if (noExceptionWasRaised)
                {
                    // A using block around this instance therefore ends by throwing when
                    // diagnostics were on. The exception carries the shared attachment collection,
                    // including the trace log.
                    throw new SubmitDiagnosticsException(Attachments);
                }
            }
        }

        #endregion
    }
}
