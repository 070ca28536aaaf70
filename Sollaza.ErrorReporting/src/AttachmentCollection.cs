/*
 * Maps keys to file paths; on Dispose it deletes only files registered via AddAndDeleteWhenDone,
 * ignoring delete failures, while entries added through the dictionary itself stay on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Sollaza.ErrorReporting
{
    public class AttachmentCollection : Dictionary<string, string>, IDisposable
    {
        private readonly HashSet<string> _attachmentsToDelete = new HashSet<string>();

        public void AddAndDeleteWhenDone(string key, string value)
        {
            this[key] = value;
            // Reusing a key replaces the dictionary entry, but the earlier path stays in this set
            // and is still deleted.
            _attachmentsToDelete.Add(value);
        }

        public void Dispose()
        {
            foreach (string filename in _attachmentsToDelete)
            {
                try
                {
                    File.Delete(filename);
                }
                catch
                {
                    // ignore failure to delete file
                }
            }
        }
    }
}
