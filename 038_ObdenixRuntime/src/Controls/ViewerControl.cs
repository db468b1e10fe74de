using Obdenix.Common;
using Obdenix.ViewElementLib.ViewElement;
using Obdenix.ViewElementLib.ViewElement.Cache;

namespace Obdenix.Runtime.Controls
{
    namespace Obdenix.Runtime.Controls
    {
        public partial class ViewerControl
        {
            /// <summary>
            /// Raised by the viewer with a slider's routed value-change arguments.
            /// </summary>
            public event SliderValueChangedEventHandler NotifyViewerOfSliderValueChanged;
        }
    }
}
