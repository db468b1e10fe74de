/*
 * Combines a positive-integer text box and an "unlimited" check box into one max-rows editor. The
 * Text and IsUnlimited properties are bound two-way to the template parts, so typing and ticking
 * write straight into them. MaxRows reads and writes the pair as one number, where 0 means
 * unlimited. IsUnlimited and IsEnabled changes run UpdateVisual to lock or free the parts, and
 * each edit in the inner box is re-raised as this control's own bubbling TextChanged event.
 */
using Obdenix.Designer.Helpers;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Obdenix.Designer.Controls;

internal class MaxRowsTextBox : Obdenix.Controls.TemplateControl
{
    /// <summary>
    /// Bubbling routed event raised from OnInputTextBoxTextChanged whenever the inner box's text
    /// changes, so ancestors can react to edits.
    /// </summary>
    public static readonly RoutedEvent TextChangedEvent = EventManager.RegisterRoutedEvent(
        nameof(TextChanged),
        RoutingStrategy.Bubble,
        typeof(TextChangedEventHandler), typeof(MaxRowsTextBox)
    );

    public event TextChangedEventHandler TextChanged
    {
        add => AddHandler(TextChangedEvent, value);
        remove => RemoveHandler(TextChangedEvent, value);
    }

    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text),
        typeof(string),
        typeof(MaxRowsTextBox),
        new PropertyMetadata(string.Empty, OnTextPropertyChanged)
    );

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var instance = (MaxRowsTextBox)d;
        instance.OnTextChanged((string)e.OldValue, (string)e.NewValue);
    }

    protected virtual void OnTextChanged(string oldValue, string newValue) { }

    /// <summary>
    /// Defaults to true, so a new control reads as unlimited (MaxRows 0) until the box is unticked
    /// or MaxRows gets a non-zero value.
    /// </summary>
    public static readonly DependencyProperty IsUnlimitedProperty = DependencyProperty.Register(
        nameof(IsUnlimited),
        typeof(bool),
        typeof(MaxRowsTextBox),
        new PropertyMetadata(true, OnIsUnlimitedPropertyChanged));

    public bool IsUnlimited
    {
        get => (bool)GetValue(IsUnlimitedProperty);
        set => SetValue(IsUnlimitedProperty, value);
    }

    private static void OnIsUnlimitedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var instance = (MaxRowsTextBox)d;
        instance.OnIsUnlimitedChanged((bool)e.OldValue, (bool)e.NewValue);
    }

    protected virtual void OnIsUnlimitedChanged(bool oldValue, bool newValue)
    {
        UpdateVisual();
    }

    /// <summary>
    /// Reads 0 when unlimited; otherwise parses Text, and on failure shows an error over the
    /// containing window and returns -1, which callers must treat as invalid. Example: with
    /// IsUnlimited false, Text "50" gives 50 and Text "" gives -1 after the message.
    /// </summary>
    public int MaxRows
    {
        get
        {
            if (IsUnlimited)
            {
                return 0;
            }

            if (!int.TryParse(Text, out var intValue))
            {
                var parent = this.GetParentOfBaseType<Window>();
                MessageBoxHelper.ShowError(parent, "You need to define a valid value for max rows.");
                return -1;
            }

            return intValue;
        }
        set
        {
            // Setting 0 only ticks unlimited and leaves Text as it was. Any other value, negative
            // included, unticks it and writes the number as text; for example, 25 gives
            // IsUnlimited false and Text "25".
            if (value == 0)
            {
                this.IsUnlimited = true;
            }
            else
            {
                this.IsUnlimited = false;
                Text = value.ToString();
            }
        }
    }

    public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register(
        nameof(IsEnabled),
        typeof(bool),
        typeof(MaxRowsTextBox),
        new PropertyMetadata(true, OnIsEnabledPropertyChanged)
    );

    public bool IsEnabled
    {
        get => (bool)GetValue(IsEnabledProperty);
        set => SetValue(IsEnabledProperty, value);
    }

    private static void OnIsEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var instance = (MaxRowsTextBox)d;
        instance.OnIsEnabledChanged((bool)e.OldValue, (bool)e.NewValue);
    }

    protected virtual void OnIsEnabledChanged(bool oldValue, bool newValue)
    {
        UpdateVisual();
    }

    static MaxRowsTextBox()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(MaxRowsTextBox),
            new FrameworkPropertyMetadata(typeof(MaxRowsTextBox)));
    }

    protected ValidPositiveIntegerTextBox InputBox { get; set; } = default;

    protected CheckBox UnlimitedCheckBox { get; set; } = default;

    protected override void InitializeTemplate()
    {
        base.InitializeTemplate();

        // The template must contain parts named InputBox and UnlimitedCheckBox of these types; if
        // either is missing, the as-cast yields null and the lines below throw.
        this.InputBox = GetTemplateChild("InputBox") as ValidPositiveIntegerTextBox;
        this.UnlimitedCheckBox = GetTemplateChild("UnlimitedCheckBox") as CheckBox;

        this.UnlimitedCheckBox.IsEnabled = true;
        this.UnlimitedCheckBox.IsChecked = true;
        this.InputBox.IsEnabled = false;

        // The PropertyChanged trigger copies every keystroke into Text, and Text changes made in
        // code show in the box.
        this.InputBox.SetBinding(TextBox.TextProperty,
            new Binding("Text") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Source = this });
        this.InputBox.TextChanged += OnInputTextBoxTextChanged;

        // This binding replaces the IsChecked value set above with the current IsUnlimited.
        // Ticking writes back to IsUnlimited, which runs UpdateVisual.
        this.UnlimitedCheckBox.SetBinding(CheckBox.IsCheckedProperty,
            new Binding("IsUnlimited") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Source = this });
    }

    protected override void UpdateVisual()
    {
        base.UpdateVisual();

        // Property changes can arrive before the template parts are found; they are skipped here.
        if (this.InputBox == null || this.UnlimitedCheckBox == null)
        {
            return;
        }

        // For example, IsEnabled true with IsUnlimited true leaves only the check box usable,
        // while IsEnabled false locks both parts.
        if (IsEnabled)
        {
            this.UnlimitedCheckBox.IsEnabled = true;
            this.InputBox.IsEnabled = !IsUnlimited;
        }
        else
        {
            this.UnlimitedCheckBox.IsEnabled = false;
            this.InputBox.IsEnabled = false;
        }
    }

    private void OnInputTextBoxTextChanged(object sender, TextChangedEventArgs args)
    {
        // The event carries no undo action and an empty change list, so handlers learn that the
        // text changed but not which characters.
        RaiseEvent(new TextChangedEventArgs(TextChangedEvent, System.Windows.Controls.UndoAction.None, new List<TextChange>()));
    }
}
