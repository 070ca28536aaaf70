using System;

namespace Sollaza.ErrorReporting
{
    /// <summary>
    /// Interface for an error report.
    /// The user can either send the report to the server or save it to disk, this interface
    /// supports both scenarios.
    /// Represents a specific exception report; allows retrieving the exception and performing
    /// actions on the exception report such as saving to file and sending over the network.
    /// </summary>
    public interface IErrorReport
    {
        /// <summary>
        /// This method sends the current error report to the server and reports any errors
        /// that were encountered.
        /// Sends the exception report to the reporting server and returns whether it was successful.
        /// Any exceptions are not caught by this component, so the caller needs to catch all exceptions.
        /// </summary>
        /// <returns>true if the report was sent successfully, otherwise false.</returns>
        bool Send();

        /// <summary>
        /// Saves the error report to the file specified.
        /// Saves the exception report to the specified file and returns whether it was successful.
        /// Any exceptions are not caught by this component, so the caller needs to catch all exceptions.
        /// </summary>
        /// <param name="filePath">The file path for the file that will be created.</param>
        /// <returns>true if the report was saved successfully, otherwise false.</returns>
        bool Save(string filePath);

        /// <summary>
        /// Determines whether the ErrorReport is capable of being sent
        /// </summary>
        bool CanSend { get; }

        /// <summary>
        /// Gets the exception that this report represents.
        /// </summary>
        Exception Exception { get; }

        /// <summary>
        /// Raised when sending the report proceeds to the next report step.
        /// The report step can be obtained from the SendReportEventArgs.Step property.
        /// Occurs when a send report step is completed.
        /// </summary>
        event EventHandler<SendReportEventArgs> OnReportStep;
    }
}
