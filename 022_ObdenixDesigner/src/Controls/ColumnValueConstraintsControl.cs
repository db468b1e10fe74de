using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Newtonsoft.Json.Linq;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Control for displaying and editing constraints for a list element column.
/// </summary>
public partial class ColumnValueConstraintsControl : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Holds the column model whose PropertyChanged this control listens to, so that handler can be
    /// removed when Column changes.
    /// </summary>
    private INotifyPropertyChanged? _subscribedColumnModel;
    /// <summary>
    /// Identifies the DataTableBehind dependency property.
    /// </summary>
    public static readonly DependencyProperty DataTableBehindProperty =
        DependencyProperty.Register(nameof(DataTableBehind), typeof(object), typeof(ColumnValueConstraintsControl), new PropertyMetadata(null));

    /// <summary>
    /// Gets or sets the DataTableBehind object.
    /// </summary>
    public object? DataTableBehind
    {
        get => GetValue(DataTableBehindProperty);
        set => SetValue(DataTableBehindProperty, value);
    }

    /// <summary>
    /// Identifies the Column dependency property.
    /// </summary>
    public static readonly DependencyProperty ColumnProperty =
        DependencyProperty.Register(nameof(Column), typeof(object), typeof(ColumnValueConstraintsControl), new PropertyMetadata(null, OnColumnChanged));

    /// <summary>
    /// Gets or sets the Column object.
    /// </summary>
    public object? Column
    {
        get => GetValue(ColumnProperty);
        set => SetValue(ColumnProperty, value);
    }

    /// <summary>
    /// Identifies Event which is fired when Column changes.
    /// </summary>
    public static readonly RoutedEvent ColumnChangedEvent = EventManager.RegisterRoutedEvent("ColumnChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(ColumnValueConstraintsControl));

    /// <summary>
    /// Occurs when the <see cref="Column"/> property value changes.
    /// </summary>
    public event RoutedPropertyChangedEventHandler<object> ColumnChanged
    {
        add { AddHandler(ColumnChangedEvent, value); }
        remove { RemoveHandler(ColumnChangedEvent, value); }
    }

    /// <summary>
    /// Identifies the ColumnConstraintChanged event.
    /// </summary>
    public static readonly RoutedEvent ColumnConstraintChangedEvent =
        EventManager.RegisterRoutedEvent(nameof(ColumnConstraintChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(ColumnValueConstraintsControl));

    /// <summary>
    /// Occurs when a constraints element property changes.
    /// </summary>
    public event RoutedPropertyChangedEventHandler<object> ColumnConstraintChanged
    {
        add => AddHandler(ColumnConstraintChangedEvent, value);
        remove => RemoveHandler(ColumnConstraintChangedEvent, value);
    }

    /// <summary>
    /// Raised whenever a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Raises the <see cref="PropertyChanged"/> event for the given property.
    /// </summary>
    /// <param name="propertyName">Name of the changed property.</param>
    public void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Order matters. The routed event is raised first, then the old model is detached before the
    /// new one is attached, so edits to a column that is no longer shown never reach this control.
    /// The display is refreshed last.
    /// </summary>
    private static void OnColumnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (ColumnValueConstraintsControl)d;

        // Raise the ColumnChanged routed event
        var args = new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ColumnChangedEvent);
        control.RaiseEvent(args);

        // Unsubscribe old
        if (control._subscribedColumnModel != null)
        {
            control._subscribedColumnModel.PropertyChanged -= control.OnColumnModelPropertyChanged;
            control._subscribedColumnModel = null;
        }

        // Subscribe new
        if (e.NewValue is INotifyPropertyChanged npc)
        {
            control._subscribedColumnModel = npc;
            npc.PropertyChanged += control.OnColumnModelPropertyChanged;

            if (e.NewValue is ListElementColumnInfo info)
            {
                control.SetConstraintValue(info.Constraint);
                control.UpdateVisibilityOfColumnConstraints(info.DataType);
            }
        }
        else if (e.NewValue is ListElementColumnInfo info)
        {
            // A column that does not raise PropertyChanged is still shown once here, but later
            // edits to it will not refresh the display.
            control.SetConstraintValue(info.Constraint);
            control.UpdateVisibilityOfColumnConstraints(info.DataType);
        }
    }

    /// <summary>
    /// Handles changes in the model (ListElementColumnInfo) and propagates them to the property and the UI.
    /// </summary>
    private void OnColumnModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "Constraint" || e.PropertyName == "Constraint")
        {
            var columnVal = Column as ListElementColumnInfo;
            if (columnVal != null)
            {
                SetConstraintValue(columnVal.Constraint);
                // The old value is passed as null because the previous constraint is not kept.
                var args = new RoutedPropertyChangedEventArgs<object>(null!, columnVal.Constraint, ColumnConstraintChangedEvent);
                RaiseEvent(args);
            }
        }
    }

    #region Columns with Constraints

    /// <summary>
    /// Identifies the ConstraintType dependency property.
    /// </summary>
    public static readonly DependencyProperty ConstraintTypeProperty =
        DependencyProperty.Register(nameof(ConstraintType), typeof(string), typeof(ColumnValueConstraintsControl),
            new PropertyMetadata(string.Empty));

    /// <summary>
    /// Gets or sets the type of constraint.
    /// </summary>
    public string ConstraintType
    {
        get => (string)GetValue(ConstraintTypeProperty);
        set => SetValue(ConstraintTypeProperty, value);
    }

    /// <summary>
    /// Identifies the ConstraintValue dependency property.
    /// </summary>
    public static readonly DependencyProperty ConstraintValueProperty =
        DependencyProperty.Register(nameof(ConstraintValue), typeof(string), typeof(ColumnValueConstraintsControl),
            new PropertyMetadata(string.Empty));

    /// <summary>
    /// Gets or sets the value of the constraint.
    /// </summary>
    public string ConstraintValue
    {
        get => (string)GetValue(ConstraintValueProperty);
        set => SetValue(ConstraintValueProperty, value);
    }

    #endregion

    /// <summary>
    /// Constructor. Initializes all UI components.
    /// </summary>
    public ColumnValueConstraintsControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Updates the visibility of constraint elements based on the given data type.
    /// </summary>
    /// <param name="type">The data type to determine visibility (String or Number enables visibility).</param>
    private void UpdateVisibilityOfColumnConstraints(DataElementInfoTypes? type)
    {
        // This does nothing unless Column is a ListElementColumnInfo, so other column objects
        // leave the visibility as it is.
        if (Column is not ListElementColumnInfo columnVal) return;

        // A null type falls back to the column's own DataType. Any type not listed here leaves the
        // current visibility unchanged.
        switch (type ?? columnVal.DataType)
        {
            case DataElementInfoTypes.String:
            case DataElementInfoTypes.Number:
                Visibility = Visibility.Visible;
                break;
            case DataElementInfoTypes.DateTime:
            case DataElementInfoTypes.Boolean:
                Visibility = Visibility.Collapsed;
                break;
        }
    }

    /// <summary>
    /// Opens the constraints dialog and sets the constraint for the selected column.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event arguments.</param>
    private void OpenConstraintDialog(object sender, RoutedEventArgs e)
    {
        // This assumes Column is set when the button is clicked, and is a ListElementColumnInfo
        // once the dialog is accepted.
        var addConstraintWindow = new AddConstraintDialog(Column!, DataTableBehind);
        if (addConstraintWindow.ShowDialog() == true)
        {
            var newConstraint = addConstraintWindow.InfoObject.Constraint;

            // The text is refreshed right away. If the model notifies on the assignment below,
            // OnColumnModelPropertyChanged refreshes it again and raises ColumnConstraintChanged.
            SetConstraintValue(newConstraint);

            var columnVal = Column as ListElementColumnInfo;
            columnVal!.Constraint = newConstraint;
        }
    }

    /// <summary>
    /// Sets the constraint for the data model element.
    /// </summary>
    /// <param name="newConstraint">New constraint.</param>
    private void SetConstraintValue(object? newConstraint)
    {
        // An empty ConstraintValue switches the XAML to the empty-state TextBlock and hides the
        // filled panel.
        if (newConstraint is null)
        {
            ConstraintValue = string.Empty;
            return;
        }

        // Only the parts that are set are added, in the order Min, Max, TickSize, using localized
        // labels. For example, Min 1, Max 10 and TickSize 0.5 give "Min: 1; Max: 10; <tick label>:
        // 0.5". If all three are null, the result is empty, which shows the empty state.
        if (newConstraint is NumberElementConstraint numberConstraint)
        {
            ConstraintValue = string.Empty;

            if (numberConstraint.Min != null)
            {
                ConstraintValue = ConstraintValue + ResourcesHelper.GetValue("_General_Min") + ": " +
                                   numberConstraint.Min + "; ";
            }

            if (numberConstraint.Max != null)
            {
                ConstraintValue = ConstraintValue + ResourcesHelper.GetValue("_General_Max") + ": " +
                                   numberConstraint.Max + "; ";
            }

            if (numberConstraint.TickSize != null)
            {
                ConstraintValue = ConstraintValue + ResourcesHelper.GetValue("EditFunctionScriptNumberConstraint_TickSize") + ": " +
                                   numberConstraint.TickSize;
            }
        }
        else if (newConstraint is StringElementConstraint stringConstraint)
        {
            ConstraintValue = string.Empty;

            // Values can be a string[] or, after JSON deserialization, a JArray. Any other value
            // is shown as pattern text.
            var array = stringConstraint.Values switch
            {
                string[] valuesArray => valuesArray,
                JArray jArray => jArray.ToObject<string[]>(),
                _ => null
            };
            
            if (array != null)
            {
                // For example, ["a", "b"] is shown as "<values label>: a, b".
                var constraintValues = string.Join(", ", array);
                // string[] constraint
                ConstraintValue = $"{ResourcesHelper.GetValue("StringConstraintType_Values")}: {constraintValues}";
            }
            else
            {
                // string constraint
                ConstraintValue = $"{ResourcesHelper.GetValue("StringConstraintType_Regex")}: {stringConstraint.Values}";
            }
        }
    }
}
