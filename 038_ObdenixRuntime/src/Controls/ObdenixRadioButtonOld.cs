/*
 * Keeps a wrapper-side copy of a WPF RadioButton's state, font and circle colors, reached through
 * BaseControl, in step with the inner control. Setters for IsChecked and Font reach the inner
 * control only once TemplateApplied is true. UpdateVisual pushes the values stored up to then, and
 * InitializeTemplate subscribes to the inner control's check events so that user clicks flow back
 * out. The only state shared with the inner control is its IsChecked value, which moves in both
 * directions through UpdateIsChecked and UpdateBindingIfDefined.
 */
using Obdenix.Common.Logging;
using Obdenix.Controls;
using Obdenix.Runtime.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obdenix.Runtime.Controls;


/// <summary>
/// Same behavior as ObdenixRadioButton except there is no label padding, label position or
/// IsNewControl; check changes also write back to the binding or to IsChecked and are raised as
/// routed events.
/// </summary>
public class ObdenixRadioButtonOld : ObdenixFontBasedControl<RadioButton>
{
    #region Dependency properties

    public bool IsChecked
    {
        get => (bool)GetValue(IsCheckedProperty);
        set => SetValue(IsCheckedProperty, value);
    }

    /// <summary>
    /// Defaults to false, and the static callback forwards old and new values to the overridable
    /// OnIsCheckedChanged.
    /// </summary>
    public static readonly DependencyProperty IsCheckedProperty =
        DependencyProperty.Register(nameof(IsChecked), typeof(bool), typeof(ObdenixRadioButtonOld), new PropertyMetadata(false, OnIsCheckedPropertyChanged));

    private static void OnIsCheckedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ObdenixRadioButtonOld)d).OnIsCheckedChanged((bool)e.OldValue, (bool)e.NewValue);

    /// <summary>
    /// Before the template is applied the value is only stored, because BaseControl cannot be used
    /// yet, and UpdateVisual copies it later. A write-back that matches the inner state raises no
    /// further inner event, so the two-way sync ends after one pass.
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
        DependencyProperty.Register(nameof(Text), typeof(string), typeof(ObdenixRadioButtonOld), new PropertyMetadata(string.Empty));

    public string Font
    {
        get => (string)GetValue(FontProperty);
        set => SetValue(FontProperty, value);
    }

    /// <summary>
    /// The initial font name is "default", which UpdateFont hands to UpdateStyleForControl as the
    /// style to apply.
    /// </summary>
    public static readonly DependencyProperty FontProperty =
        DependencyProperty.Register(nameof(Font), typeof(string), typeof(ObdenixRadioButtonOld), new PropertyMetadata("default", OnFontPropertyChanged));

    private static void OnFontPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ObdenixRadioButtonOld)d).OnFontChanged((string)e.OldValue, (string)e.NewValue);

    /// <summary>
    /// Gated on TemplateApplied like IsChecked, and a pending font is picked up by UpdateVisual.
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
        DependencyProperty.Register(nameof(GroupName), typeof(string), typeof(ObdenixRadioButtonOld), new PropertyMetadata("Group1"));


    public Brush CircleColorChecked
    {
        get => (Brush)GetValue(CircleColorCheckedProperty);
        set => SetValue(CircleColorCheckedProperty, value);
    }

    /// <summary>
    /// Defaults are a silver checked circle, white backgrounds and dark gray borders in both
    /// states.
    /// </summary>
    public static readonly DependencyProperty CircleColorCheckedProperty =
        DependencyProperty.Register(nameof(CircleColorChecked), typeof(Brush), typeof(ObdenixRadioButtonOld), new PropertyMetadata(Brushes.Silver));


    public Brush CircleBackgroundColor
    {
        get => (Brush)GetValue(CircleBackgroundColorProperty);
        set => SetValue(CircleBackgroundColorProperty, value);
    }

    public static readonly DependencyProperty CircleBackgroundColorProperty =
        DependencyProperty.Register(nameof(CircleBackgroundColor), typeof(Brush), typeof(ObdenixRadioButtonOld), new PropertyMetadata(Brushes.White));



    public Brush CircleBackgroundColorChecked
    {
        get => (Brush)GetValue(CircleBackgroundColorCheckedProperty);
        set => SetValue(CircleBackgroundColorCheckedProperty, value);
    }

    public static readonly DependencyProperty CircleBackgroundColorCheckedProperty =
        DependencyProperty.Register(nameof(CircleBackgroundColorChecked), typeof(Brush), typeof(ObdenixRadioButtonOld), new PropertyMetadata(Brushes.White));


    public Brush CircleBorderBrush
    {
        get => (Brush)GetValue(CircleBorderBrushProperty);
        set => SetValue(CircleBorderBrushProperty, value);
    }

    public static readonly DependencyProperty CircleBorderBrushProperty =
        DependencyProperty.Register(nameof(CircleBorderBrush), typeof(Brush), typeof(ObdenixRadioButtonOld), new PropertyMetadata(Brushes.DarkGray));


    public Brush CircleBorderBrushChecked
    {
        get => (Brush)GetValue(CircleBorderBrushCheckedProperty);
        set => SetValue(CircleBorderBrushCheckedProperty, value);
    }

    public static readonly DependencyProperty CircleBorderBrushCheckedProperty =
        DependencyProperty.Register(nameof(CircleBorderBrushChecked), typeof(Brush), typeof(ObdenixRadioButtonOld), new PropertyMetadata(Brushes.DarkGray));




    /// <summary>
    /// A facade over three stored brushes. Writing sets CircleColorChecked, CircleBorderBrush and
    /// CircleBorderBrushChecked together, while reading returns CircleColorChecked alone, so if
    /// CircleBorderBrush later diverges the getter does not show it.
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
    /// Writes both background brushes, and reads back only the unchecked one.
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
    /// Bubbling routed event whose source is this wrapper, raised after each inner check.
    /// </summary>
    public event RoutedEventHandler Checked
    {
        add => AddHandler(CheckedEvent, value);
        remove => RemoveHandler(CheckedEvent, value);
    }

    protected void RaiseChecked() => RaiseEvent(new RoutedEventArgs(CheckedEvent, this));

    public static readonly RoutedEvent CheckedEvent =
        EventManager.RegisterRoutedEvent(nameof(Checked), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ObdenixRadioButtonOld));



    public event RoutedEventHandler Unchecked
    {
        add => AddHandler(UncheckedEvent, value);
        remove => RemoveHandler(UncheckedEvent, value);
    }

    protected void RaiseUnchecked() => RaiseEvent(new RoutedEventArgs(UncheckedEvent, this));

    public static readonly RoutedEvent UncheckedEvent =
        EventManager.RegisterRoutedEvent(nameof(Unchecked), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ObdenixRadioButtonOld));

    #endregion

    #region Constructor

    /// <summary>
    /// DefaultStyleKey makes WPF resolve the default style registered under ObdenixRadioButtonOld.
    /// </summary>
    public ObdenixRadioButtonOld()
    {
        DefaultStyleKey = typeof(ObdenixRadioButtonOld);

        IsTapEnabled = false;
    }

    #endregion


    #region Template

    /// <summary>
    /// The base implementation runs first, because BaseControl must be available for the event
    /// subscriptions that follow.
    /// </summary>
    protected override void InitializeTemplate()
    {
        base.InitializeTemplate();

        BaseControl.Checked += OnBaseControlChecked;
        BaseControl.Unchecked += OnBaseControlUnchecked;
    }

    /// <summary>
    /// Copies the stored IsChecked and Font onto the inner control in a single pass.
    /// </summary>
    protected override void UpdateVisual()
    {
        base.UpdateVisual();

        UpdateIsChecked(IsChecked);
        UpdateFont(Font);
    }

    /// <summary>
    /// When the value really changes, the inner RadioButton raises Checked or Unchecked, which
    /// reaches the handlers below.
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
    /// Syncs state before raising the event, so a handler reading IsChecked sees the new value.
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
    /// A null inner state counts as false. The value goes to the binding source if BindingHelper
    /// can update it, and when the helper returns false it is assigned to IsChecked directly. For
    /// example, with the inner button unchecked and no binding, IsChecked becomes false.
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
