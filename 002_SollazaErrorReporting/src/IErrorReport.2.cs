using System;

namespace Sollaza.ErrorReporting
{
    /// <summary>
    /// Represents a specific exception report; allows retrieving the exception and performing
    /// actions on the exception report such as saving to file and sending over the network.
    /// </summary>
    public interface IErrorReport
    {
        /// <summary>
        /// Determines whether the ErrorReport is capable of being sent
        /// </summary>
        bool CanSend { get; }

        /// <summary>
        /// Gets the exception that this report represents.
        /// </summary>
        Exception Exception { get; }

        /// <summary>
        /// Sends the exception report to the reporting server and returns whether it was successful.
        /// Any exceptions are not caught by this component, so the caller needs to catch all exceptions.
        /// </summary>
        /// <returns><c>true</c> if the report was sent successfully; <c>false</c> otherwise</returns>
        bool Send();

        /// <summary>
        /// Saves the exception report to the specified file and returns whether it was successful.
        /// Any exceptions are not caught by this component, so the caller needs to catch all exceptions.
        /// </summary>
        /// <param name="filePath">The path to save the exception report to.</param>
        /// <returns><c>true</c> if the report was saved successfully; <c>false</c> otherwise</returns>
        bool Save(string filePath);

        /// <summary>
        /// Occurs when a send report step is completed.
        /// </summary>
        event EventHandler<SendReportEventArgs> OnReportStep;
    }

    /// <summary>
    /// Steps in the reporting process - we use this to tell the user what's happening during
    /// the sending process
    /// </summary>
    public enum ReportStep
    {
        /// <summary>
        /// Report is being written to a file prior to sending over network
        /// </summary>
        PreparingReport = 1,

        /// <summary>
        /// Client is connecting to reporting server
        /// </summary>
        ConnectingToServer,

        /// <summary>
        /// Report is being sent to error reporting server
        /// </summary>
        Transfering,

        /// <summary>
        /// Send complete (successfully or otherwise) 
        /// </summary>
        Finished
    }
}
