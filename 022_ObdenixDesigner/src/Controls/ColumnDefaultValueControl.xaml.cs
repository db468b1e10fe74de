/*
 * Edits a column's default value with an input that follows the column's constraint. A number box
 * takes its min, max and step from a numeric constraint. A combo box offers the allowed strings of
 * a value-list constraint, and a free text box is used otherwise. Changing ColumnDataType or
 * Constraint reruns UpdateConstraintDependencies, which reads only Constraint and Value. Key
 * presses in the text box and the number box are raised again through ValuePreviewKeyDown.
 */
using Obdenix.Designer.DataModels;
using Obdenix.ExtensionKit;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obdenix.Designer.Controls;

public partial class ColumnDefaultValueControl : UserControl
{
    /// <summary>
    /// Binds two-way by default, so a binding writes edits back without naming the mode.
    /// </summary>
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(
            nameof(Value),
            typeof(object),
            typeof(ColumnDefaultValueControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public object Value
    {
        get => GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    /// <summary>
    /// Defaults to String. A change reruns the same update as a constraint change.
    /// </summary>
    public static readonly DependencyProperty ColumnDataTypeProperty =
        DependencyProperty.Register(
            nameof(ColumnDataType),
            typeof(DataElementInfoTypes),
            typeof(ColumnDefaultValueControl),
            new FrameworkPropertyMetadata(
                DataElementInfoTypes.String,
                OnColumnDataTypePropertyChanged));

    private static void OnColumnDataTypePropertyChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e) =>
        ((ColumnDefaultValueControl)d).UpdateConstraintDependencies();

    public DataElementInfoTypes ColumnDataType
    {
        get => (DataElementInfoTypes)GetValue(ColumnDataTypeProperty);
        set => SetValue(ColumnDataTypeProperty, value);
    }

    public static readonly DependencyProperty ConstraintProperty =
        DependencyProperty.Register(
            nameof(Constraint),
            typeof(DataElementConstraint),
            typeof(ColumnDefaultValueControl),
            new FrameworkPropertyMetadata(
                null,
                OnConstraintPropertyChanged));

    private static void OnConstraintPropertyChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e) =>
        ((ColumnDefaultValueControl)d).UpdateConstraintDependencies();

    public DataElementConstraint Constraint
    {
        get => (DataElementConstraint)GetValue(ConstraintProperty);
        set => SetValue(ConstraintProperty, value);
    }

    /// <summary>
    /// Raised with the inner text box or number box as sender, not with this control.
    /// </summary>
    public event KeyEventHandler ValuePreviewKeyDown;

    public ColumnDefaultValueControl()
    {
        InitializeComponent();

        // Captures the number box's bounds and step right after InitializeComponent, so that a
        // later constraint without some of these values can go back to them.
        var initialMin = NumberDefaultValue.MinValue;
        var initialMax = NumberDefaultValue.MaxValue;
        var initialStep = NumberDefaultValue.ScrollInterval;
        _resetNumberBounds = () =>
        {
            NumberDefaultValue.MinValue = initialMin;
            NumberDefaultValue.MaxValue = initialMax;
            NumberDefaultValue.ScrollInterval = initialStep;
        };

        StringConstraintsTextBox.PreviewKeyDown += (s, e) => ValuePreviewKeyDown?.Invoke(s, e);
        NumberDefaultValue.PreviewKeyDown += (s, e) => ValuePreviewKeyDown?.Invoke(s, e);
    }

    private readonly System.Action _resetNumberBounds;

    private void UpdateConstraintDependencies()
    {
        switch (Constraint)
        {
            case NumberElementConstraint numberConstraint:
                // Bounds and step return to the number box's initial values first, and are then
                // applied only when present in the new constraint.
                _resetNumberBounds();
                if (numberConstraint.Min.HasValue) NumberDefaultValue.MinValue = (double)numberConstraint.Min.Value;
                if (numberConstraint.Max.HasValue) NumberDefaultValue.MaxValue = (double)numberConstraint.Max.Value;
                if (numberConstraint.TickSize.HasValue) NumberDefaultValue.ScrollInterval = (double)numberConstraint.TickSize.Value;
                break;

            case StringElementConstraint stringConstraint:
                if (stringConstraint.Values is string[] stringList)
                {
                    StringConstraintsComboBox.ItemsSource = stringList;

                    var valAsString = Value?.ToString();
                    // A null Value selects the first item. A value not in the list gives IndexOf
                    // -1, which clears the selection. Matching is exact and case-sensitive, so
                    // with ["a", "b"] the value "b" selects index 1 and "B" selects nothing.
                    StringConstraintsComboBox.SelectedIndex = valAsString == null ? 0 : stringList.ToList().IndexOf(valAsString);
                    StringConstraintsComboBox.Visibility = Visibility.Visible;
                    StringConstraintsTextBox.Visibility = Visibility.Hidden;
                }
                else
                {
                    // A regex constraint keeps the free text box, and the pattern itself is not
                    // applied to the input here.
                    StringConstraintsComboBox.Visibility = Visibility.Hidden;
                    StringConstraintsTextBox.Visibility = Visibility.Visible;
                }

                break;
            // Covers no constraint or any other constraint type. The number box's visibility is
            // not changed by any branch.
            default:
                StringConstraintsComboBox.Visibility = Visibility.Hidden;
                StringConstraintsTextBox.Visibility = Visibility.Visible;
                break;
        }
    }
}
