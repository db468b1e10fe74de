using Obdenix.Common;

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
