/*
 * Presents a PBUniversalTextBox as a designer item driven by a TextBoxInfo model. UpdateVisual
 * applies the model settings to the inner control in one pass, and UpdateVisualOnModelChanged
 * reruns only the update method that matches a changed property name. The text may be a literal or
 * a binding from the containing designer, and validity is recomputed from the model's regex when
 * the text or the validation settings change. A title moves the shadow from the inner box to the
 * outer frame, and double-clicking a resize thumb fits the item's size to its measured text.
 */
using PBTextBoxInputType = Obdenix.Controls.PBTextBoxInputType;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obdenix.Controls;
using Obdenix.Controls.Helpers;
using Obdenix.Designer.DataModels;
using Visibility = System.Windows.Visibility;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls;

[System.Diagnostics.DebuggerDisplay("Text = {Text}")]
internal class TextBoxItem : FontBasedDesignerControl<PBUniversalTextBox, TextBoxInfo>, IResizeAction
{
    #region DependencyProperties

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    /// <summary>
    /// Holds the displayed text, either a literal copied from the model or the target of a designer
    /// binding; UpdateIsValid tests the regex against this value.
    /// </summary>
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text),
        typeof(string),
        typeof(TextBoxItem),
        new PropertyMetadata(string.Empty)
    );

    public PBTextBoxInputType InputType
    {
        get => (PBTextBoxInputType)GetValue(InputTypeProperty);
        set => SetValue(InputTypeProperty, value);
    }

    public static readonly DependencyProperty InputTypeProperty = DependencyProperty.Register(
        nameof(InputType),
        typeof(PBTextBoxInputType),
        typeof(TextBoxItem),
        new PropertyMetadata(PBTextBoxInputType.Text)
    );

    public bool DataValidation
    {
        get => (bool)GetValue(DataValidationProperty);
        set => SetValue(DataValidationProperty, value);
    }

    public static readonly DependencyProperty DataValidationProperty = DependencyProperty.Register(
        nameof(DataValidation),
        typeof(bool),
        typeof(TextBoxItem),
        new PropertyMetadata(false, OnDataValidationPropertyChanged));

    private static void OnDataValidationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((TextBoxItem)d).OnDataValidationChanged((bool)e.OldValue, (bool)e.NewValue);
    }

    /// <summary>
    /// Recomputes validity only after the template is applied; UpdateIsValid reads the model's
    /// DataValidation, not this property.
    /// </summary>
    protected virtual void OnDataValidationChanged(bool oldValue, bool newValue)
    {
        if (TemplateApplied)
        {
            UpdateIsValid();
        }
    }

    public bool IsValid
    {
        get => (bool)GetValue(IsValidProperty);
        set => SetValue(IsValidProperty, value);
    }

    public static readonly DependencyProperty IsValidProperty = DependencyProperty.Register(nameof(IsValid),
        typeof(bool), typeof(TextBoxItem), new PropertyMetadata(true));

    public string RegexPattern
    {
        get => (string)GetValue(RegexPatternProperty);
        set => SetValue(RegexPatternProperty, value);
    }

    public Brush InvalidColor
    {
        get => (Brush)GetValue(InvalidColorProperty);
        set => SetValue(InvalidColorProperty, value);
    }

    public static readonly DependencyProperty RegexPatternProperty = DependencyProperty.Register(
        nameof(RegexPattern),
        typeof(string),
        typeof(TextBoxItem),
        new PropertyMetadata(string.Empty)
    );

    public static readonly DependencyProperty InvalidColorProperty = DependencyProperty.Register(
        nameof(InvalidColor),
        typeof(Brush),
        typeof(TextBoxItem),
        new PropertyMetadata(Brushes.Black)
    );

    #endregion

    #region DesignerControl methods

    public override bool UseDefaultActionOnDrag => false;

    static TextBoxItem()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBoxItem), new FrameworkPropertyMetadata(typeof(TextBoxItem)));
    }

    public TextBoxItem()
        : this(new TextBoxInfo())
    {
    }

    public TextBoxItem(TextBoxInfo model)
        : base(model)
    {
    }

    #region Visual
    /// <summary>
    /// UpdateTextOrBinding runs before UpdateIsValid, so validation sees the current text.
    /// </summary>
    protected override void UpdateVisual()
    {
        base.UpdateVisual();

        UpdateTextOrBinding();
        UpdateStyle();
        UpdatePadding();
        UpdateBackground();
        UpdateCornerRadius();
        UpdateBorder();
        UpdateMultiline();
        UpdateTextAlignments();
        UpdateIsEnabled();
        UpdateInputType();
        UpdateIsValid();
        UpdateInvalidColor();
        UpdateScrollable();
    }

    protected override void UpdateVisualOnModelChanged(string propertyName)
    {
        base.UpdateVisualOnModelChanged(propertyName);

        if (propertyName == nameof(TextBoxInfo.Text))
        {
            // A text change also revalidates, because the regex is tested against the new text.
            UpdateTextOrBinding();
            UpdateIsValid();
        }
        else if (propertyName == nameof(TextBoxInfo.InputType))
        {
            UpdateInputType();
        }
        else if (propertyName == nameof(TextBoxInfo.InvalidColor))
        {
            UpdateInvalidColor();
        }
        else if (propertyName == nameof(TextBoxInfo.DataValidation) || propertyName == nameof(TextBoxInfo.RegexPattern))
        {
            UpdateIsValid();
        }
        else if (propertyName == nameof(TextBoxInfo.Font))
        {
            UpdateStyle();
        }
        else if (propertyName == nameof(TextBoxInfo.InnerBackground))
        {
            UpdateBackground();
        }
        else if (propertyName == nameof(TextBoxInfo.CornerRadius))
        {
            UpdateCornerRadius();
        }
        else if (propertyName == nameof(TextBoxInfo.BorderBrush) || propertyName == nameof(TextBoxInfo.BorderThickness))
        {
            UpdateBorder();
        }
        else if (propertyName == nameof(TextBoxInfo.Multiline))
        {
            UpdateMultiline();
        }
        else if (propertyName == nameof(TextBoxInfo.Align) || propertyName == nameof(TextBoxInfo.VAlign))
        {
            UpdateTextAlignments();
        }
        else if (propertyName == nameof(TextBoxInfo.IsEnabled))
        {
            UpdateIsEnabled();
        }
        else if (propertyName == nameof(TextBoxInfo.Scrollable))
        {
            UpdateScrollable();
        }
    }

    /// <summary>
    /// Clears any existing binding first. When the model text is null nothing else happens, and
    /// Text keeps its previous local value.
    /// </summary>
    protected void UpdateTextOrBinding()
    {
        var modelValue = Model.Text;
        if (System.Windows.Data.BindingOperations.IsDataBound(this, TextProperty))
        {
            System.Windows.Data.BindingOperations.ClearBinding(this, TextProperty);
        }
        if (modelValue != null)
        {
            // The designer is told the display name changed before the binding is resolved.
            ContainingDesigner.RaiseDisplayNameChangedEvent(this);
            var newBinding = ContainingDesigner.GetBinding(modelValue, false, true, b => UpdateItemIndexAndParametersForTemplateGeneration(b));
            if (newBinding != null)
            {
                SetBinding(TextProperty, newBinding);

                // Decimal separators are normalised when the bound source is a number element,
                // when an object source's property at the binding path is one, or when the input
                // type is Numeric.
                var isBindingTargetNumber = newBinding.Source is ObdenixNumberElementInfo
                                            || newBinding.Source is NumberElementInfo;
                var isBindingTargetPropertyNumber = newBinding.Source is ObjectElementInfo obj
                                                    && (obj.Properties[newBinding.Path.Path] is ObdenixNumberElementInfo
                                                        || obj.Properties[newBinding.Path.Path] is NumberElementInfo);
                var isInputTypeNumber = Model.InputType == PBTextBoxInputType.Numeric;

                if (isBindingTargetNumber || isBindingTargetPropertyNumber || isInputTypeNumber)
                {
                    Text = KeyboardHelper.NormalizeDecimalSeparator(Text);
                }
            }
            else
            {
                // No binding could be made, so the model text is shown as a literal.
                Text = modelValue;
            }
        }
    }

    /// <summary>
    /// Validation runs only when DataValidation is on and the pattern is not blank; for example,
    /// the pattern ^\d+$ marks "123" valid and "12a" invalid. In every other case the box is marked
    /// valid.
    /// </summary>
    protected void UpdateIsValid()
    {
        if (Model.DataValidation && !string.IsNullOrWhiteSpace(Model.RegexPattern))
        {
            BaseControl.IsValid = Regex.IsMatch(Text, Model.RegexPattern);
        }
        else
        {
            BaseControl.IsValid = true;
        }
    }

    protected void UpdateStyle()
    {
        RegisterControlWithFontChanges(nameof(TextBoxInfo.Font), Model.Font, (style) =>
        {
            BaseControl.Style = style;
        });
    }

    /// <summary>
    /// A null model padding leaves the control's current padding unchanged.
    /// </summary>
    protected override void UpdatePadding()
    {
        if (Model.Padding != null)
        {
            BaseControl.Padding = new Thickness(Model.Padding.Left, Model.Padding.Top, Model.Padding.Right, Model.Padding.Bottom);
        }
    }

    /// <summary>
    /// Title and subtitle changes rerun the shadow and background updates, because shadow placement
    /// depends on whether a title is present.
    /// </summary>
    protected override void UpdateTitle()
    {
        base.UpdateTitle();

        UpdateShadow();
        UpdateBackground();
    }

    protected override void UpdateSubtitle()
    {
        base.UpdateSubtitle();

        UpdateShadow();
        UpdateBackground();
    }

    /// <summary>
    /// Exactly one of the outer frame and the inner box gets the model depth: the frame when a
    /// title exists, otherwise the inner control. Without a ShadowFrame, neither is changed.
    /// </summary>
    protected override void UpdateShadow()
    {
        if (ShadowFrame != null)
        {
            if (Title.IsNotNullOrEmpty())
            {
                ShadowDepth = Model.ShadowDepth;
                BaseControl.ShadowDepth = 0;
            }
            else
            {
                ShadowDepth = 0;
                BaseControl.ShadowDepth = Model.ShadowDepth;
            }
        }
    }

    /// <summary>
    /// Sets only the inner control's background; null, empty or whitespace text clears it to null.
    /// </summary>
    protected override void UpdateBackground()
    {
        SolidColorBrush innerBackground = null;
        if (Model.InnerBackground.IsNotNullOrWhiteSpace())
        {
            innerBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.InnerBackground));
        }

        BaseControl.Background = innerBackground;
    }

    protected void UpdateCornerRadius()
    {
        // A null corner radius leaves the previous radius in place.
        if (Model.CornerRadius is { } cornerRadius)
        {
            BaseControl.CornerRadius = Model.CornerRadius;
        }
    }

    /// <summary>
    /// A negative thickness becomes 0, so -2 gives 0 while 3 gives a uniform 3 on all sides; a
    /// blank brush falls back to DarkGray.
    /// </summary>
    protected void UpdateBorder()
    {
        if (Model.BorderThickness >= 0)
        {
            BaseControl.BorderThickness = new Thickness(Model.BorderThickness);
        }
        else
        {
            BaseControl.BorderThickness = new Thickness(0);
        }

        if (Model.BorderBrush.IsNotNullOrWhiteSpace())
        {
            BaseControl.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.BorderBrush));
        }
        else
        {
            BaseControl.BorderBrush = Brushes.DarkGray;
        }
    }

    protected void UpdateMultiline()
    {
        BaseControl.Multiline = Model.Multiline;
    }

    protected void UpdateTextAlignments()
    {
        BaseControl.HorizontalContentAlignment = Model.Align.ToHorizontalAlignment();
        BaseControl.VerticalContentAlignment = Model.VAlign.ToVerticalAlignment();
    }

    protected void UpdateIsEnabled()
    {
        BaseControl.IsEnabled = Model.IsEnabled;
    }

    protected void UpdateScrollable()
    {
        // Both scroll bars share one setting: Auto when scrollable, otherwise Hidden.
        var visibility = Model.Scrollable ? ScrollBarVisibility.Auto : ScrollBarVisibility.Hidden;
        BaseControl.VerticalScrollBarVisibility = visibility;
        BaseControl.HorizontalScrollBarVisibility = visibility;
    }

    protected void UpdateInputType()
    {
        BaseControl.InputType = Model.InputType;
    }

    protected void UpdateInvalidColor()
    {
        // Parses the InvalidColor string with ColorConverter into a new brush on each call.
        BaseControl.InvalidColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.InvalidColor));
    }

    /// <summary>
    /// Fits the item to its text. The centre thumb and the TopRight, BottomLeft and BottomRight
    /// corners fit both dimensions, the left and right thumbs fit only width, and the top and
    /// bottom thumbs fit only height; any other thumb leaves the size as it is.
    /// </summary>
    public virtual void UpdateAfterThumbDoubleClicked(ResizeThumbs thumb)
    {
        bool width = false;
        bool height = false;
        if (thumb == ResizeThumbs.CenterCenter ||
            thumb == ResizeThumbs.TopRight ||
            thumb == ResizeThumbs.BottomLeft ||
            thumb == ResizeThumbs.BottomRight)
        {
            width = height = true;
        }
        else if (thumb == ResizeThumbs.CenterLeft || thumb == ResizeThumbs.CenterRight)
        {
            width = true;
        }
        else if (thumb == ResizeThumbs.TopCenter || thumb == ResizeThumbs.BottomCenter)
        {
            height = true;
        }

        if (width || height)
        {
            // Measures the text with the inner control's font and pads the result: 87.4×18.6 is
            // rounded and padded with 10 and 5 to become 97×24.
            var size = TextSizeHelper.Calculate(Text, BaseControl.FontFamily, BaseControl.FontStyle, BaseControl.FontWeight, BaseControl.FontSize);
            if (width)
            {
                Model.Width = Math.Round(size.Width) + 10;
            }
            if (height)
            {
                Model.Height = Math.Round(size.Height) + 5;
            }
            // Runs only after the model size has changed, so the on-screen bounds follow it.
            UpdateBounds();
        }
    }

    /// <summary>
    /// Re-applies the main font only when the changed style's name matches it.
    /// </summary>
    public override void UpdateFont(StyleInfo style)
    {
        if (style.Name == Model?.Font)
        {
            SetFontStyle(BaseControl, GetFontStyle(Model.Font));
        }
    }

    /// <summary>
    /// Unregisters the font registration before the base unload logic runs.
    /// </summary>
    protected override void OnUnloaded(object sender, RoutedEventArgs e)
    {
        UnregisterControlWithFontChanges(Model.Font);
        base.OnUnloaded(sender, e);
    }

    #endregion

    /// <summary>
    /// Returns a new default TextBoxInfo typed as ControlInfo.
    /// </summary>
    public static ControlInfo CreateModel()
    {
        return new TextBoxInfo();
    }

    #endregion
}
