// Stand-in for Syncfusion.Shared.WPF (Syncfusion's shared WPF controls; paid licence, not served):
// plain controls deriving from the WPF base that fits, with the members the code and XAML use. They
// draw nothing of their own. No licence logic.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Shared")]

namespace Syncfusion.Windows.Shared;

/// <summary>Colour picker holding one colour.</summary>
public class ColorPicker : Control
{
    public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(nameof(Color), typeof(System.Windows.Media.Color), typeof(ColorPicker),
        new FrameworkPropertyMetadata(default(System.Windows.Media.Color), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public System.Windows.Media.Color Color { get => (System.Windows.Media.Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
}

public enum MaxValidation { OnKeyPress, OnLostFocus }
public enum MinValidation { OnKeyPress, OnLostFocus }
public enum PasteMode { Default, Advanced }

public class ValueChangingEventArgs : EventArgs
{
    public object OldValue { get; init; }
    public object NewValue { get; init; }
    public bool Cancel { get; set; }
}

/// <summary>Text box holding a double.</summary>
public class DoubleTextBox : TextBox
{
    public event EventHandler<ValueChangingEventArgs> ValueChanging;
    public double Step { get; set; } = 1;
    public double ScrollInterval { get; set; } = 1;
    public int MinimumNumberDecimalDigits { get; set; } = -1;
    public int MaximumNumberDecimalDigits { get; set; } = -1;
    public bool MinValueOnExceedMinDigit { get; set; }
    public MaxValidation MaxValidation { get; set; }
    public MinValidation MinValidation { get; set; }
    public PasteMode PasteMode { get; set; }
    public bool UseNullOption { get; set; }
    public double? NullValue { get; set; }

    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double?), typeof(DoubleTextBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

    public double? Value { get => (double?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public double MinValue { get; set; } = double.MinValue;
    public double MaxValue { get; set; } = double.MaxValue;
    public int NumberDecimalDigits { get; set; } = 2;

    private static object CoerceValue(DependencyObject d, object value)
    {
        var box = (DoubleTextBox)d;
        var args = new ValueChangingEventArgs { OldValue = box.Value, NewValue = value };
        box.ValueChanging?.Invoke(box, args);
        return args.Cancel ? box.Value : value;
    }

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var box = (DoubleTextBox)d;
        box.Text = e.NewValue is double v ? v.ToString("F" + Math.Max(0, box.NumberDecimalDigits)) : string.Empty;
    }
}

/// <summary>A button in the title bar of a chromeless window (help, minimise, close ...), found by its name.</summary>
public class WindowTitleBarButton : Button
{
}
