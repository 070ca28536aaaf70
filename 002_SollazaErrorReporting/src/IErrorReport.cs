using System;

namespace Sollaza.ErrorReporting
{
    /// <summary>
    /// Interface for an error report.
    /// The user can either send the report to the server or save it to disk, this interface
    /// supports both scenarios.
    /// </summary>
    public interface IErrorReport
    {
        /// <summary>
        /// This method sends the current error report to the server and reports any errors
        /// that were encountered.
        /// </summary>
        /// <returns>true if the report was sent successfully, otherwise false.</returns>
        bool Send();

        /// <summary>
        /// Saves the error report to the file specified.
        /// </summary>
        /// <param name="filePath">The file path for the file that will be created.</param>
        /// <returns>true if the report was saved successfully, otherwise false.</returns>
        bool Save(string filePath);

        bool CanSend { get; }

        Exception Exception { get; }

        /// <summary>
        /// Raised when sending the report proceeds to the next report step.
        /// The report step can be obtained from the SendReportEventArgs.Step property.
        /// </summary>
        event EventHandler<SendReportEventArgs> OnReportStep;
    }
}
