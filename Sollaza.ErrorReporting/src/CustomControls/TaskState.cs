using System.Windows.Forms;

namespace Sollaza.ErrorReporting.CustomControls
{
    /// <summary>
    ///  Represents a state of a task.
    /// Pending is the first member, so it is the default value.
    /// </summary>
    public enum TaskState
    {
        /// <summary>
        /// Indicates that the task is pending
        /// </summary>
        Pending,
        
        /// <summary>
        /// Indicates that the task is in progress
        /// </summary>
        InProgress,
        
        /// <summary>
        /// Indicates that the task is complete
        /// </summary>
        Complete,
    }
}
