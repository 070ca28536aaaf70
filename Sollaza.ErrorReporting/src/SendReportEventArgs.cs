namespace Sollaza.ErrorReporting
{
    using System;

    /// <summary>
    /// Progress data for one step of sending a report, raised through IErrorReport.OnReportStep.
    /// </summary>
    public class SendReportEventArgs : EventArgs
    {
        /// <summary>
        /// Specifies the current step in the send report process.
        /// </summary>
        public ReportStep Step { get; private set; }

        /// <summary>
        /// The id of the posted report.
        /// </summary>
        public string ReportID { get; private set; }

        /// <summary>
        /// If there was an error sending the error report, this property specifies the error text.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// If sending a report failed, then this property will be set to true otherwise
        /// it specifies that sending the report was successful.
        /// </summary>
        public bool Failed { get; private set; }

        /// <summary>
        /// Values are stored unchanged; nothing here checks that errorMessage is set when failed is
        /// true.
        /// </summary>
        public SendReportEventArgs(ReportStep step, string reportID, string errorMessage, bool failed)
        {
            this.Step = step;
            this.ReportID = reportID;
            this.ErrorMessage = errorMessage;
            this.Failed = failed;
        }
    }
}
