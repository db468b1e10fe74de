using System.Windows.Controls;
namespace Obdenix.Controls
{
    /// <summary>
    /// Contract for controls that expose a tabbable control.
    /// </summary>
    public interface IIsTabable
    {
        /// <summary>
        /// Gets the control that should receive tab focus for this element.
        /// </summary>
        Control GetTabControl();
    }
}
