/*
 * Wraps a WPF RadioButton in an Obdenix font-based control and exposes its checked state, font,
 * label text and circle brushes as dependency properties of the wrapper. Changes reach the inner
 * RadioButton through BaseControl only when TemplateApplied is true. Values set before then are
 * only stored, and UpdateVisual pushes the current IsChecked and Font down in one pass. In the
 * other direction, InitializeTemplate hooks the inner control's Checked and Unchecked events.
 * Their handlers write the new state back to a binding source or to IsChecked, then raise this
 * control's own bubbling routed events.
 */
using Obdenix.Common.Logging;
using Obdenix.Controls;
using Obdenix.Runtime.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obdenix.Runtime.Controls;


/// <summary>
/// The inner RadioButton, reached through BaseControl, receives the checked state and the font
/// style and reports clicks back.
/// </summary>
public class ObdenixRadioButton : ObdenixFontBasedControl<RadioButton>
{
    #region Properties

    public bool IsNewControl { get; set; }

    #endregion

    #region Dependency properties

    public bool IsChecked
    {
        get => (bool)GetValue(IsCheckedProperty);
        set => SetValue(IsCheckedProperty, value);
    }

    /// <summary>
    /// Defaults to false. The static callback casts the sender and forwards old and new values to
    /// the overridable instance method.
    /// </summary>
    public static readonly DependencyProperty IsCheckedProperty =
        DependencyProperty.Register(nameof(IsChecked), typeof(bool), typeof(ObdenixRadioButton), new PropertyMetadata(false, OnIsCheckedPropertyChanged));

    private static void OnIsCheckedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ObdenixRadioButton)d).OnIsCheckedChanged((bool)e.OldValue, (bool)e.NewValue);

    /// <summary>
    /// The TemplateApplied guard keeps BaseControl from being touched before it exists, and
    /// UpdateVisual applies the stored value later. When the inner control itself caused this
    /// change, UpdateIsChecked writes a value the inner control already holds, so that WPF
    /// dependency property raises no second Checked or Unchecked and the round trip stops.
    /// </summary>
    protected virtual void OnIsCheckedChanged(bool oldValue, bool newValue)
    {
        if (TemplateApplied)
        {
            UpdateIsChecked(newValue);
        }
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text), typeof(string), typeof(ObdenixRadioButton), new PropertyMetadata(string.Empty));

    public string Font
    {
        get => (string)GetValue(FontProperty);
        set => SetValue(FontProperty, value);
    }

    /// <summary>
    /// "default" is the initial font name, and UpdateFont passes it as a style name to
    /// UpdateStyleForControl.
    /// </summary>
    public static readonly DependencyProperty FontProperty =
        DependencyProperty.Register(nameof(Font), typeof(string), typeof(ObdenixRadioButton), new PropertyMetadata("default", OnFontPropertyChanged));

    private static void OnFontPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ObdenixRadioButton)d).OnFontChanged((string)e.OldValue, (string)e.NewValue);

    /// <summary>
    /// Uses the same guard as IsChecked, and a font set before the template is ready is applied by
    /// UpdateVisual.
    /// </summary>
    protected virtual void OnFontChanged(string oldValue, string newValue)
    {
        if (TemplateApplied) { UpdateFont(newValue); }
    }

    public string GroupName
    {
        get => (string)GetValue(GroupNameProperty);
        set => SetValue(GroupNameProperty, value);
    }

    public static readonly DependencyProperty GroupNameProperty =
        DependencyProperty.Register(nameof(GroupName), typeof(string), typeof(ObdenixRadioButton), new PropertyMetadata("Group1"));


    public Brush CircleColorChecked
    {
        get => (Brush)GetValue(CircleColorCheckedProperty);
        set => SetValue(CircleColorCheckedProperty, value);
    }

    /// <summary>
    /// The circle defaults are a silver checked fill, white backgrounds in both states and dark
    /// gray borders in both states.
    /// </summary>
    public static readonly DependencyProperty CircleColorCheckedProperty =
        DependencyProperty.Register(nameof(CircleColorChecked), typeof(Brush), typeof(ObdenixRadioButton), new PropertyMetadata(Brushes.Silver));


    public Brush CircleBackgroundColor
    {
        get => (Brush)GetValue(CircleBackgroundColorProperty);
        set => SetValue(CircleBackgroundColorProperty, value);
    }

    public static readonly DependencyProperty CircleBackgroundColorProperty =
        DependencyProperty.Register(nameof(CircleBackgroundColor), typeof(Brush), typeof(ObdenixRadioButton), new PropertyMetadata(Brushes.White));



    public Brush CircleBackgroundColorChecked
    {
        get => (Brush)GetValue(CircleBackgroundColorCheckedProperty);
        set => SetValue(CircleBackgroundColorCheckedProperty, value);
    }

    public static readonly DependencyProperty CircleBackgroundColorCheckedProperty =
        DependencyProperty.Register(nameof(CircleBackgroundColorChecked), typeof(Brush), typeof(ObdenixRadioButton), new PropertyMetadata(Brushes.White));


    public Brush CircleBorderBrush
    {
        get => (Brush)GetValue(CircleBorderBrushProperty);
        set => SetValue(CircleBorderBrushProperty, value);
    }

    public static readonly DependencyProperty CircleBorderBrushProperty =
        DependencyProperty.Register(nameof(CircleBorderBrush), typeof(Brush), typeof(ObdenixRadioButton), new PropertyMetadata(Brushes.DarkGray));


    public Brush CircleBorderBrushChecked
    {
        get => (Brush)GetValue(CircleBorderBrushCheckedProperty);
        set => SetValue(CircleBorderBrushCheckedProperty, value);
    }

    public static readonly DependencyProperty CircleBorderBrushCheckedProperty =
        DependencyProperty.Register(nameof(CircleBorderBrushChecked), typeof(Brush), typeof(ObdenixRadioButton), new PropertyMetadata(Brushes.DarkGray));


    public Thickness LabelPadding
    {
        get => (Thickness)GetValue(LabelPaddingProperty);

        set
        {
            SetValue(LabelPaddingProperty, value);
        }
    }

    /// <summary>
    /// Defaults to 10 units on the left and 0 on the other sides.
    /// </summary>
    public static readonly DependencyProperty LabelPaddingProperty =
        DependencyProperty.Register("LabelPadding", typeof(Thickness), typeof(ObdenixRadioButton), new PropertyMetadata(new Thickness(10, 0, 0, 0)));


    public ControlLabelPlacement LabelPosition
    {
        get => (ControlLabelPlacement)GetValue(LabelPositionProperty);

        set => SetValue(LabelPositionProperty, value);
    }

    public static readonly DependencyProperty LabelPositionProperty =
        DependencyProperty.Register(nameof(LabelPosition), typeof(ControlLabelPlacement), typeof(ObdenixRadioButton), new PropertyMetadata(ControlLabelPlacement.Right));



    /// <summary>
    /// Has no storage of its own. Setting it writes one brush to CircleColorChecked,
    /// CircleBorderBrush and CircleBorderBrushChecked, but reading returns only CircleColorChecked.
    /// So if PrimaryColor is set to Blue and CircleBorderBrush is later set to Red, PrimaryColor
    /// still reads Blue.
    /// </summary>
    public Brush PrimaryColor
    {
        get => CircleColorChecked;

        set
        {
            CircleColorChecked = value;
            CircleBorderBrush = value;
            CircleBorderBrushChecked = value;
        }
    }

    /// <summary>
    /// Setting it writes the same brush to both background properties, and reading returns only the
    /// unchecked CircleBackgroundColor.
    /// </summary>
    public Brush SecondaryColor
    {
        get => CircleBackgroundColor;

        set
        {
            CircleBackgroundColor = value;
            CircleBackgroundColorChecked = value;
        }
    }

    #endregion

    #region Events

    /// <summary>
    /// Bubbles from this wrapper, so ancestors can handle it, and the event source is the wrapper
    /// rather than the inner RadioButton.
    /// </summary>
    public event RoutedEventHandler Checked
    {
        add => AddHandler(CheckedEvent, value);
        remove => RemoveHandler(CheckedEvent, value);
    }

    protected void RaiseChecked() => RaiseEvent(new RoutedEventArgs(CheckedEvent, this));

    public static readonly RoutedEvent CheckedEvent =
        EventManager.RegisterRoutedEvent(nameof(Checked), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ObdenixRadioButton));



    public event RoutedEventHandler Unchecked
    {
        add => AddHandler(UncheckedEvent, value);
        remove => RemoveHandler(UncheckedEvent, value);
    }

    protected void RaiseUnchecked() => RaiseEvent(new RoutedEventArgs(UncheckedEvent, this));

    public static readonly RoutedEvent UncheckedEvent =
        EventManager.RegisterRoutedEvent(nameof(Unchecked), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ObdenixRadioButton));

    #endregion

    #region Constructor

    /// <summary>
    /// Setting DefaultStyleKey to this type makes WPF look up the default style keyed by
    /// ObdenixRadioButton.
    /// </summary>
    public ObdenixRadioButton()
    {
        DefaultStyleKey = typeof(ObdenixRadioButton);

        IsTapEnabled = false;
    }

    #endregion


    #region Template

    /// <summary>
    /// The base call runs first because BaseControl is dereferenced right after it.
    /// </summary>
    protected override void InitializeTemplate()
    {
        base.InitializeTemplate();

        BaseControl.Checked += OnBaseControlChecked;
        BaseControl.Unchecked += OnBaseControlUnchecked;
    }

    /// <summary>
    /// Brings the inner control in line with whatever was stored before the template existed.
    /// </summary>
    protected override void UpdateVisual()
    {
        base.UpdateVisual();

        UpdateIsChecked(IsChecked);
        UpdateFont(Font);
    }

    /// <summary>
    /// When the value differs, writing the inner IsChecked fires the inner Checked or Unchecked
    /// event and so leads back into the handlers below.
    /// </summary>
    protected void UpdateIsChecked(bool value)
    {
        BaseControl.IsChecked = value;
    }

    protected virtual void UpdateFont(string font)
    {
        UpdateStyleForControl(BaseControl, font);
    }

    /// <summary>
    /// State is written back before RaiseChecked, so Checked handlers already read the updated
    /// IsChecked.
    /// </summary>
    private void OnBaseControlChecked(object sender, RoutedEventArgs e)
    {
        UpdateBindingIfDefined();

        RaiseChecked();
    }

    private void OnBaseControlUnchecked(object sender, RoutedEventArgs e)
    {
        UpdateBindingIfDefined();

        RaiseUnchecked();
    }

    /// <summary>
    /// GetValueOrDefault maps a null inner state to false. The value first goes to the binding
    /// source through BindingHelper, and when that returns false it is stored locally in IsChecked.
    /// For example, with no binding and the inner button just checked, IsChecked becomes true,
    /// which runs OnIsCheckedChanged once more with no further effect.
    /// </summary>
    private void UpdateBindingIfDefined()
    {
        var isChecked = BaseControl.IsChecked.GetValueOrDefault();
        if (!BindingHelper.TryUpdateBindingSourceForBoolean(this, IsCheckedProperty, isChecked))
        {
            IsChecked = isChecked;
        }
    }

    #endregion
}
