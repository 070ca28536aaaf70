using System.Windows.Forms;

namespace Sollaza.ErrorReporting.CustomControls
{
    /// <summary>
    /// Pending is the first member, so it is the default value.
    /// </summary>
    public enum TaskState
    {
        Pending,
        InProgress,
        Complete,
    }
}
