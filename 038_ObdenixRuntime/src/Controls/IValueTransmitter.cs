namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// Handles a slider's routed value change.
    /// </summary>
    public delegate void SliderValueChangedEventHandler(object sender, ValueChangedRoutedEventArgs e);

    /// <summary>
    /// A control that reports its value changes to the viewer.
    /// </summary>
    public interface IValueTransmitter
    {
        event SliderValueChangedEventHandler NotifySliderOfValueChanged;
    }

    /// <summary>
    /// A control whose value the viewer can set from another control's change.
    /// </summary>
    public interface IValueReceiver
    {
    }
}
