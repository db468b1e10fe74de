using Obdenix.Controls.Designer;
using Obdenix.Controls.Designer.Core;
using Obdenix.ViewElementLib.ViewElement.Cache;
using System.CodeDom;
using System.Windows;

namespace Obdenix.Runtime.Controls
{
    namespace Obdenix.Runtime.Controls
    {
        public partial class SliderControl : IValueTransmitter, IValueReceiver
        {
            /// <summary>
            /// Raised when the slider's value changes.
            /// </summary>
            public event SliderValueChangedEventHandler NotifySliderOfValueChanged;
        }
    }
}
