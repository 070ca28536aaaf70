/*
 * Captures trace output in a uniquely named text file in the temp folder, one tab-separated line
 * per WriteLine. Write calls only accumulate text in a line buffer; WriteLine adds the buffered
 * text, prefixes the time, calling method, process id and thread, and writes the line. Dispose
 * deletes the file unless DetachFile was called first, which closes the writer and hands the path
 * to the caller. After either call, all writes are ignored.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Sollaza.ErrorReporting
{
    using System.IO;

    /// <summary>
    /// A <see cref="TraceListener"/> that writes to a text file that is automatically deleted
    /// when the listener is closed. Prefixes each message with the current date and time
    /// and logging class type and method name.
    /// </summary>
    internal class TempFileTraceListener : TraceListener
    {
        /// <summary>
        /// Null once the file has been detached or deleted, which tells Dispose not to delete it.
        /// </summary>
        private string _filePath;
        private TextWriter _textWriter;

        // StringBuilder to hold uncommited lines for TraceSource.WriteLine.
        private StringBuilder _lineBuilder = new StringBuilder();

        public TempFileTraceListener()
        {
            // The GUID in the name (D format, hyphenated) gives each listener its own file, so
            // instances never share a log.
            string fileName = string.Format("Trace log {0:D}.txt",
                Guid.NewGuid());

            _filePath = Path.Combine(Path.GetTempPath(), fileName);
            _textWriter = File.CreateText(_filePath);
        }

        public override void Write(string message)
        {
            // Once the writer is closed, text is dropped instead of buffered.
            if (_textWriter == null) return;

            _lineBuilder.Append(message);
        }

        /// <summary>
        /// Closes the writer and gives up the path so that Dispose leaves the file in place; the
        /// caller then owns the file.
        /// </summary>
        public string DetachFile()
        {
            CloseStream();

            string filePath = _filePath;
            _filePath = null;
            return filePath;
        }

        private System.Diagnostics.StackFrame GetCallingStackFrame()
        {
            var stackTrace = new StackTrace();
            for (int i = 0; i < stackTrace.FrameCount; i++)
            {
                var stackFrame = stackTrace.GetFrame(i);
                var method = stackFrame.GetMethod();

                // Frames are scanned innermost first, skipping types in System.* namespaces and
                // this listener; for example, Trace.WriteLine called from MyApp.Worker.Run yields
                // the Run frame.
                bool isCallInsideNetFramework = method.ReflectedType.Namespace != null && method.ReflectedType.Namespace.StartsWith("System.");
                bool isCallFromInsideTraceListener = (method.ReflectedType == this.GetType());

                if (!(isCallInsideNetFramework || isCallFromInsideTraceListener))
                {
                    return stackFrame;
                }
            }

            // With no qualifying frame, WriteLine logs the caller as (unknown).
            return null;
        }

        public override void WriteLine(string message)
        {
            if (_textWriter == null) return;

            bool showLogPreamble = true; 
            bool showProcessAndThreadId = true; 
            
            _lineBuilder.Append(message);

            StringBuilder lineToWrite = new StringBuilder();

            // add date/time to each line for easier troubleshooting
            lineToWrite.Append(DateTime.Now.ToString("O"));

            // Columns are tab-separated: time, Namespace.Class.Method, process id, thread, message.
            if (showLogPreamble)
            {
                // format the namespace, class and method name
                string classAndMemberName = "(unknown)";
                var stackFrame = GetCallingStackFrame();

                if (stackFrame != null)
                {
                    MethodBase method = stackFrame.GetMethod();
                    classAndMemberName = string.Format(
                        "{0}.{1}.{2}",
                        method.DeclaringType.Namespace,
                        method.DeclaringType.Name,
                        method.Name
                    );
                }

                // append the class and method name to TSV
                lineToWrite.Append("\t");
                lineToWrite.Append(classAndMemberName);
            }

            if (showProcessAndThreadId)
            {
                lineToWrite.Append("\t");
                lineToWrite.Append(Process.GetCurrentProcess().Id.ToString());
                lineToWrite.Append("\t");
                // Unnamed threads are logged by managed id; named ones are logged as the name
                // followed by the id in parentheses.
                if (String.IsNullOrEmpty(Thread.CurrentThread.Name))
                {
                    lineToWrite.Append(Thread.CurrentThread.ManagedThreadId);
                }
                else
                {
                    lineToWrite.AppendFormat(@"{0} ({1})", Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId);
                }
            }

            // append the message and flush the line
            lineToWrite.Append("\t");
            lineToWrite.Append(_lineBuilder.ToString());
            _textWriter.WriteLine(lineToWrite.ToString());
            // Clearing the buffer keeps text from this line out of the next one.
            _lineBuilder.Clear();
        }

        public override void Flush()
        {
            if (_textWriter != null) _textWriter.Flush();
        }

        private void CloseStream()
        {
            if (_textWriter != null)
            {
                _textWriter.Flush();
                _textWriter.Dispose();
                _textWriter = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The writer is closed before deletion because it holds the file open.
            CloseStream();

            if (_filePath != null)
            {
                File.Delete(_filePath);
                _filePath = null;
            }
        }
    }
}
