using System.Windows;
using System.Windows.Data;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls;

[System.Diagnostics.DebuggerDisplay("Value = {Value}")]
internal class ObdenixSignalBlockItem : DesignerControl<ObdenixSignalBlock, Obdenix.Designer.DataModels.SignalBlockInfo>, IResizeAction
{
    /// <summary>
    /// Value is the binding target that carries the live data; each change is pushed to the inner
    /// block only once the template exists, because BaseControl is not usable before then.
    /// </summary>
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(object), typeof(ObdenixSignalBlockItem), new(null, OnTextPropertyChanged));

    public object? Value
    {
        get => GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixSignalBlockItem) d).OnValueChanged(e.OldValue, e.NewValue);
    }

    /// <summary>
    /// Changes arriving before the template is applied are dropped here; UpdateVisual later calls
    /// UpdateValueOrBinding, which sets Value again.
    /// </summary>
    protected virtual void OnValueChanged(object oldValue, object newValue)
    {
        if (TemplateApplied)
        {
            UpdateValue(newValue);
        }
    }

    /// <summary>
    /// Points the default style key at this type so WPF looks up this item's own template instead
    /// of the base class template.
    /// </summary>
    static ObdenixSignalBlockItem()
    {
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ObdenixSignalBlockItem), new FrameworkPropertyMetadata(typeof(ObdenixSignalBlockItem)));
    }

    public ObdenixSignalBlockItem() : this(new Obdenix.Designer.DataModels.SignalBlockInfo())
    {
    }

    public ObdenixSignalBlockItem(Obdenix.Designer.DataModels.SignalBlockInfo model)
        : base(model)
    {
    }

    /// <summary>
    /// Copies every model property onto the inner block, then resolves the value last so the block
    /// shows its signals before any value is applied.
    /// </summary>
    protected override void UpdateVisual()
    {
        base.UpdateVisual();

        BaseControl.BlockBackground = Model.BlockBackground.ToSolidColorBrush();
        BaseControl.BlockBorderBrush = Model.BlockBorderBrush.ToSolidColorBrush();
        BaseControl.BlockBorderThickness = Model.BlockBorderThickness;
        BaseControl.BlockBorderCornerRadius = Model.BlockBorderCornerRadius;
        BaseControl.MinimumElementSpacing = Model.MinimumElementSpacing;

        BaseControl.SignalBackground = Model.SignalBackground.ToSolidColorBrush();
        BaseControl.SignalBorderBrush = Model.SignalBorderBrush.ToSolidColorBrush();
        BaseControl.SignalBorderThickness = Model.SignalBorderThickness;
        BaseControl.SignalBorderPadding = Model.SignalBorderPadding;

        BaseControl.Signals = Model.Signals;

        UpdateValueOrBinding();
    }

    /// <summary>
    /// Only the one changed property is copied, so a single model edit does not rebuild the whole
    /// block.
    /// </summary>
    protected override void UpdateVisualOnModelChanged(string propertyName)
    {
        base.UpdateVisualOnModelChanged(propertyName);

        if (propertyName == nameof(Model.Value))
            UpdateValueOrBinding();
        else if (propertyName == nameof(Model.Signals))
            BaseControl.Signals = Model.Signals;

        else if (propertyName == nameof(Model.BlockBackground))
            BaseControl.BlockBackground = Model.BlockBackground.ToSolidColorBrush();
        else if (propertyName == nameof(Model.BlockBorderBrush))
            BaseControl.BlockBorderBrush = Model.BlockBorderBrush.ToSolidColorBrush();
        else if (propertyName == nameof(Model.BlockBorderThickness))
            BaseControl.BlockBorderThickness = Model.BlockBorderThickness;
        else if (propertyName == nameof(Model.BlockBorderCornerRadius))
            BaseControl.BlockBorderCornerRadius = Model.BlockBorderCornerRadius;
        else if (propertyName == nameof(Model.MinimumElementSpacing))
            BaseControl.MinimumElementSpacing = Model.MinimumElementSpacing;

        else if (propertyName == nameof(Model.SignalBackground))
            BaseControl.SignalBackground = Model.SignalBackground.ToSolidColorBrush();
        else if (propertyName == nameof(Model.SignalBorderBrush))
            BaseControl.SignalBorderBrush = Model.SignalBorderBrush.ToSolidColorBrush();
        else if (propertyName == nameof(Model.SignalBorderThickness))
            BaseControl.SignalBorderThickness = Model.SignalBorderThickness;
        else if (propertyName == nameof(Model.SignalBorderPadding))
            BaseControl.SignalBorderPadding = Model.SignalBorderPadding;
    }

    /// <summary>
    /// Any old binding is cleared first; otherwise a literal value set below would only sit beside
    /// the stale binding instead of replacing it. If the designer returns a binding for the model
    /// value, Value follows it; if there is no binding or the model value is null, the raw value is
    /// assigned directly.
    /// </summary>
    protected virtual void UpdateValueOrBinding()
    {
        var val = Model.Value;

        if (BindingOperations.IsDataBound(this, ValueProperty))
        {
            BindingOperations.ClearBinding(this, ValueProperty);
        }

        if (val != null)
        {
            ContainingDesigner!.RaiseDisplayNameChangedEvent(this);
            Binding? binding = ContainingDesigner!.GetBinding(val, false, false, UpdateItemIndexAndParametersForTemplateGeneration);

            if (binding != null)
            {
                SetBinding(ValueProperty, binding);
                return;
            }
        }

        Value = val;
    }

    protected virtual void UpdateValue(object? value)
    {
        BaseControl.Value = value;
    }

    /// <summary>
    /// Sizes the block to its content when a resize handle is double-clicked. With no child grid or
    /// no children, nothing changes. The wider-than-tall layout is treated as one row of signals,
    /// the taller one as one column.
    /// </summary>
    public virtual void UpdateAfterThumbDoubleClicked(ResizeThumbs thumb)
    {
        var grid = this.BaseControl.GetChild<System.Windows.Controls.Grid>();
        var count = grid?.Children.Count ?? 0;

        var firstElement = count > 0 ? grid?.Children[0] as FrameworkElement : null;

        if (count != 0)
        {
            // The first if-clause constraints the horizontal direction after double clicking on the Thumb.
            // It sets the Width of the signal block just as "thin" so that it has just enough width to show all "peaks" horizontally.
            // E.g. if the block has 4 signal peaks, it has 4 columns, then multiple the "width" of one peak by 4 and adding the spaces between them.
            // (This is not really constrainting, it applies the results)

            // Basically the same process happens to the vertical direction.
            // (But here the code constraints the height immediately after double click)

            // On double click the user has requested the smallest possible size, as a UX improvement,
            // make sure that after double click the control will request a minimum size but that the assigned width/height are not zero.
            if (this.ActualWidth >= this.ActualHeight)
            {
                // Only one column for all peaks is allowed.
                if (thumb is ResizeThumbs.CenterLeft or ResizeThumbs.CenterRight)
                {
                    // Along the long edge the size fits count elements plus borders and count + 1
                    // gaps, but never drops below the short edge + 1, so the block stays wider
                    // than tall. Example: height 40, 4 elements of 20, border 1, spacing 5 gives
                    // max(41, 80 + 2 + 25 = 107) = 107.
                    var width = System.Math.Round(this.ActualHeight) + 1;   // Just to be sure that we are not zero, but at least control's Height + 1.

                    var height = System.Math.Round(count * firstElement!.ActualHeight     // Only the first peak is used for the calculation. This should be enough.
                                    + 2 * BaseControl.BlockBorderThickness                // Block border
                                    + (count + 1) * BaseControl.MinimumElementSpacing);   // Space for all peaks + 1
                    Model.Width = System.Math.Max(width, height);
                }
                else
                {
                    // Across the short edge the size fits one element plus borders and two gaps,
                    // capped at width - 1 so the orientation does not flip. Example: element 20,
                    // border 1, spacing 5 gives 20 + 2 + 10 + 1 = 33.
                    var height = System.Math.Round(this.ActualWidth) - 1;

                    var width = System.Math.Round(firstElement!.ActualWidth       // Only the first peak is used for the calculation. This should be enough.
                                    + 2 * BaseControl.BlockBorderThickness        // Block border
                                    + 2 * BaseControl.MinimumElementSpacing)      // The innner padding of block border.
                                    + 1;
                    Model.Height = System.Math.Min(height, width);
                }
            }
            else
            {
                // Only one row for all peaks is allowed.
                if (thumb is ResizeThumbs.TopCenter or ResizeThumbs.BottomCenter)
                {
                    // Same as the horizontal case with the axes swapped; the result is at least
                    // width + 1, so the block stays taller than wide.
                    var height = System.Math.Round(this.ActualWidth) + 1;   // Just to be sure that we are not zero, but at least control's Width + 1.

                    var width = System.Math.Round(count * firstElement!.ActualWidth  // Only the first peak is used for the calculation. This should be enough.
                                        + 2 * BaseControl.BlockBorderThickness       // Block border
                                        + (count + 1) * BaseControl.MinimumElementSpacing);   // Space for all peaks + 1
                    Model.Height = System.Math.Max(height, width);
                }
                else
                {
                    // Capped at height - 1 so a tall block does not turn into a wide one.
                    var width = System.Math.Round(this.ActualHeight) - 1;

                    var height = System.Math.Round(firstElement!.ActualHeight     // Only the first peak is used for the calculation. This should be enough.
                                        + 2 * BaseControl.BlockBorderThickness    // Block border
                                        + 2 * BaseControl.MinimumElementSpacing)  // The innner padding of block border.
                                        + 1;
                    Model.Width = System.Math.Min(width, height);
                }

            }
        }
    }

    protected override void OnMouseDoubleClick(System.Windows.Input.MouseButtonEventArgs e)
    {
        // Failures inside the dialog are routed through TryRun and do not escape the double-click
        // handler. Signals are replaced only when the dialog returns true.
        this.TryRun(() =>
        {
            var dlg = new EditObdenixSignalsDialog(Model)
            {
                Owner = MainWindow.Current
            };

            if (dlg.ShowDialog() == true)
            {
                Model.Signals = dlg.Signals;
            }
        });
    }

    /// <summary>
    /// Factory for a fresh, default model of this item.
    /// </summary>
    public static ControlInfo CreateModel()
    {
        return new Obdenix.Designer.DataModels.SignalBlockInfo();
    }
}
