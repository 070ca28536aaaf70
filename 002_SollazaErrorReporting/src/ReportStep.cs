namespace Sollaza.ErrorReporting
{
    /// <summary>
    /// The steps of the send report process.
    /// </summary>
    public enum ReportStep
    {
        /// <summary>
        /// Numbering starts at 1, so default(ReportStep), which is 0, is not a named step.
        /// </summary>
        PreparingReport = 1,
        ConnectingToServer = 2,
        Transfering = 3,
        Finished = 4,
    }
}
