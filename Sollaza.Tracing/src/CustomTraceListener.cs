/*
 * A TraceListener that writes trace output to a rotating set of log files under the local
 * application data folder. The file is opened lazily on the first Write or WriteLine, so a prefix
 * and location set before then decide its path. WriteLine prefixes each line with a timestamp,
 * optional process/thread ids and an optional calling method found by walking the stack, while
 * Write passes text through unchanged. Each use of the writer happens inside a lock on the
 * listener instance.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Sollaza.Tracing
{
    public class CustomTraceListener : TraceListener
    {
        private string _fileNamePrefix = "";
        /// <summary>
        /// Maximum number of files per prefix; once reached, the least recently written file is
        /// reused.
        /// </summary>
        private const int DEFAULT_FILE_COUNT = 10;
        private int _fileCount = DEFAULT_FILE_COUNT;
        private string _fileLocation = "";

        private StreamWriter _writer;

        public string FileNamePrefix
        {
            set { _fileNamePrefix = value; }
        }

        public string FileLocation
        {
            set { _fileLocation = value; }
        }

        /// <summary>
        /// Both flags are set to true by the constructor; when false, the field is empty but its
        /// comma separator is still written.
        /// </summary>
        public bool AddPidTid { get; set; }
        public bool AddMethod { get; set; }

        public CustomTraceListener()
        {
            AddPidTid = true;
            AddMethod = true;
        }

        public override void Write(string message)
        {
            lock (this)
            {
                if (_writer == null)
                {
                    OpenLogFile();
                }

                // Write adds no timestamp, ids or newline, so text from Write and WriteLine can
                // share one line.
                _writer.Write(message);
            }
        }

        public override void WriteLine(string message)
        {
            lock (this)
            {
                if (_writer == null)
                {
                    OpenLogFile();
                }

                _writer.WriteLine(FormatMessage(message));
            }
        }

        public override void Flush()
        {
            lock (this)
            {
                if (_writer != null)
                {
                    _writer.Flush();
                }

                base.Flush();
            }
        }

        public override void Close()
        {
            lock (this)
            {
                if (_writer != null)
                {
                    _writer.Flush();
                    _writer.Close();
                    _writer = null;
                }
            }
            
            // base.Close runs after the lock is released.
            base.Close();
        }

        private string FormatMessage(string message)
        {
            // The "s" format is the sortable yyyy-MM-ddTHH:mm:ss pattern in local time, so a line
            // reads "timestamp, pid/tid, Type.Method, message".
            return string.Format("{0}, {1}, {2}, {3}", 
                DateTime.Now.ToString("s"), 
                GetPidTid(),
                GetMethodName(),
                message);
        }

        private void OpenLogFile()
        {
            // Tracing/Logs/{FileLocation}/{FileName}
            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var logFileDirectory = Path.Combine(localAppData, "Sollaza\\Tracing\\Logs", _fileLocation);

            // Make sure it exists
            if (!Directory.Exists(logFileDirectory))
            {
                Directory.CreateDirectory(logFileDirectory);
            }

            // With no prefix set, the file name of the first command-line argument is used and
            // kept for later opens.
            if (_fileNamePrefix == string.Empty)
            {
                // If we don't have a file name, make one out of our command line
                _fileNamePrefix = Path.GetFileName(Environment.GetCommandLineArgs()[0]);
            }

            // See if we have too many files
            var filesInFolder = new DirectoryInfo(logFileDirectory);
            // The pattern matches any file whose name starts with the prefix, so unrelated files
            // sharing that start are counted too.
            var fileCount = filesInFolder.EnumerateFiles(_fileNamePrefix + "*").Count();
            string logFileName;

            // Files we know about
            var existingFiles = filesInFolder.EnumerateFiles(_fileNamePrefix + "*");

            // Oldest file we know about
            var oldestFile = existingFiles.OrderBy(file => file.LastWriteTime).FirstOrDefault();

            // Default for no files exist
            if (oldestFile == null)
            {
                logFileName = _fileNamePrefix + ".0.log";
            }
                
            // Make another one
            else if (fileCount < _fileCount)
            {
                // With files .0, .1 and .2 present, fileCount is 3 and the new file is
                // prefix.3.log; with 10 files the oldest is chosen instead.
                logFileName = _fileNamePrefix + "." + fileCount + ".log";
            }

            // Overwrite an existing file
            else
            {
                // StreamWriter(string) truncates an existing file, so the reused log loses its
                // earlier contents.
                logFileName = oldestFile.Name;
            }

            logFileName = Path.Combine(logFileDirectory, logFileName);

            // Only opened on first write, so settings set before then take effect; Close clears
            // the writer, so a write after Close opens a file again.
            _writer = new StreamWriter(logFileName);
            // AutoFlush writes each call through to the file at once.
            _writer.AutoFlush = true;
        }

        private string GetPidTid()
        {
            if (AddPidTid)
            {
                // For example, process 4120 on managed thread 7 gives "4120/7".
                return String.Format("{0}/{1}",
                    Process.GetCurrentProcess().Id,
                    Thread.CurrentThread.ManagedThreadId);
            }

            else
            {
                return string.Empty;
            }
        }

        private string GetMethodName()
        {
            if (AddMethod)
            {
                // Frames 0 to 2 are GetMethodName, FormatMessage and WriteLine, so frame 5 is
                // expected to be the code that called the tracing API.
                var frame = new StackFrame(5);
                MethodBase method = frame.GetMethod();

                // If the type is Trace, go one more frame up
                if (method.ReflectedType == typeof (Trace))
                {
                    // When frame 5 belongs to the Trace class itself, the caller sits one frame
                    // further up.
                    frame = new StackFrame(6);
                    method = frame.GetMethod();
                }

                return String.Format("{0}.{1}",
                    method.ReflectedType.FullName,
                    method.Name);
            }

            else
            {
                return string.Empty;
            }
        }
    }
}
