using System.Runtime;
using System.Windows.Controls;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Handler signature used by slider and viewer notification events.
    /// </summary>
    public delegate void SliderValueChangedEventHandler(object sender, SliderValueChangedRoutedEventArgs e);
}
