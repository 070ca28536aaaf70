namespace Sollaza.ErrorReporting
{
    /// <summary>
    /// The steps of the send report process.
    /// Steps in the reporting process - we use this to tell the user what's happening during
    /// the sending process
    /// </summary>
    public enum ReportStep
    {
        /// <summary>
        /// Numbering starts at 1, so default(ReportStep), which is 0, is not a named step.
        /// Report is being written to a file prior to sending over network
        /// </summary>
        PreparingReport = 1,

        /// <summary>
        /// Client is connecting to reporting server
        /// </summary>
        ConnectingToServer = 2,

        /// <summary>
        /// Report is being sent to error reporting server
        /// </summary>
        Transfering = 3,

        /// <summary>
        /// Send complete (successfully or otherwise) 
        /// </summary>
        Finished = 4,
    }
}
