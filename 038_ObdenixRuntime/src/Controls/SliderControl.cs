using System.CodeDom;
using System.Windows;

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
