/*
 * An exception that carries a disposable context; InternalDiagnostics.Dispose throws it with its
 * attachment collection, and disposing the exception disposes that context.
 */
using System;

namespace Sollaza.ErrorReporting
{
    public class SubmitDiagnosticsException : Exception, IDisposable
    {
        private IDisposable _context;

        /// <summary>
        /// Only allow InternalDiagnostics to create this exception.
        /// </summary>
        /// <param name="context"></param>
        internal SubmitDiagnosticsException(IDisposable context)
        {
            _context = context;
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (_context != null)
            {
                _context.Dispose();
                // Clearing the field makes a second Dispose call do nothing.
                _context = null;
            }
        }

        #endregion
    }
}
