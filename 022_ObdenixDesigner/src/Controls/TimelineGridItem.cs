/*
 * Mirrors a TimelineGridInfo model onto a TimelineGrid control. A full UpdateVisual copies every
 * setting, turning colour strings into brushes and padding into a Thickness, then registers font
 * tracking and rebinds the data source. A change to a single model property copies only that
 * setting and then calls Update on the grid. The data source is a binding obtained from the
 * containing designer. Dropping a data, query or variable element that is a list sets the model's
 * Source to the element name in braces, inside an undoable scope.
 */
using Obdenix.Designer.DataModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Obdenix.Designer.Controls;

internal class TimelineGridItem : FontBasedDesignerControl<TimelineGrid, TimelineGridInfo>
{
    /// <summary>
    /// Registered on TimelineGridItem, but UpdateSource sets and clears it on the inner
    /// TimelineGrid, so the binding lives on that control.
    /// </summary>
    public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(object), typeof(TimelineGridItem), new PropertyMetadata(null));

    public object Source
    {
        get
        {
            return base.GetValue(SourceProperty);
        }
        set
        {
            base.SetValue(SourceProperty, value);
        }
    }

    static TimelineGridItem()
    {
        // Points the default style key at this type, so the style defined for TimelineGridItem is
        // applied rather than the one for the base class.
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TimelineGridItem), new FrameworkPropertyMetadata(typeof(TimelineGridItem)));
    }

    public TimelineGridItem()
        : this(new TimelineGridInfo())
    {
        
    }

    public TimelineGridItem(TimelineGridInfo model)
        : base(model)
    { }

    protected override void UpdateVisual()
    {
        base.UpdateVisual();
        BaseControl.ColumnNameCaption = Model.ColumnNameCaption;
        BaseControl.ColumnNameColor = Model.ColumnNameColor;
        BaseControl.ColumnNameDuration = Model.ColumnNameDuration;
        BaseControl.ShowLabel = Model.ShowLabel;
        BaseControl.LabelOrientation = Model.LabelOrientation;
        BaseControl.LabelAlignment = Model.LabelAlignment;
        BaseControl.InputType = Model.InputType;
        BaseControl.DataFormat = Model.DataFormat;
        BaseControl.VisualFormat = Model.VisualFormat;
        BaseControl.LimitTimeline = Model.LimitTimeline;
        BaseControl.StartLimit = Model.StartLimit;
        BaseControl.EndLimit = Model.EndLimit;
        BaseControl.ShowCurrentTime = Model.ShowCurrentTime;
        BaseControl.TimeSource = Model.TimeSource;
        BaseControl.BorderRadius = Model.BorderRadius;
        // EmptyColor must be text that ColorConverter can parse, such as "#FF00FF00" or a named
        // colour; any other text throws here.
        BaseControl.EmptyColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.EmptyColor));
        BaseControl.CellPadding = Model.CellPadding.ToThickness();
        BaseControl.ValueToColorMapping = Model.ValueToColorMapping;
        BaseControl.MappingFallbackColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.MappingFallbackColor));
        BaseControl.RefreshTime = Model.RefreshTime;
        // Style and source come last because UpdateSource may overwrite the ColumnNameDuration
        // copied above with a path taken from Source.
        UpdateStyle();
        UpdateSource();
    }

    protected override void UpdateVisualOnModelChanged(string propertyName)
    {
        base.UpdateVisualOnModelChanged(propertyName);
        // Changes to position and to the dirty flag are ignored entirely, so moving the control
        // never triggers a grid Update.
        if (propertyName != "HasChanges" && propertyName != "Margin" && propertyName != "Top" && propertyName != "Left")
        {
            // For either property the mapping is copied before rebinding.
            if(propertyName == "Source" || propertyName == "ValueToColorMapping")
            {
                BaseControl.ValueToColorMapping = Model.ValueToColorMapping;
                UpdateSource();
            }
            else if(propertyName == "MappingFallbackColor")
            {
                BaseControl.MappingFallbackColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.MappingFallbackColor));
            }
            else if (propertyName == "CellPadding")
            {
                BaseControl.CellPadding = Model.CellPadding.ToThickness();
            }
            else if(propertyName == "LabelOrientation")
            {
                BaseControl.LabelOrientation = Model.LabelOrientation;
            }
            else if(propertyName == "ShowLabel")
            {
                BaseControl.ShowLabel = Model.ShowLabel;
            }
            else if(propertyName == "LimitTimeline")
            {
                BaseControl.LimitTimeline = Model.LimitTimeline;
            }
            else if(propertyName == "StartLimit")
            {
                BaseControl.StartLimit = Model.StartLimit;
            }
            else if(propertyName == "EndLimit")
            {
                BaseControl.EndLimit = Model.EndLimit;
            }
            else if(propertyName == "InputType")
            {
                UpdateInputType();
            }
            else if(propertyName == "DataFormat")
            {
                BaseControl.DataFormat = Model.DataFormat;
            }
            else if(propertyName == "ShowCurrentTime")
            {
                BaseControl.ShowCurrentTime = Model.ShowCurrentTime;
            }
            else if(propertyName == "TimeSource")
            {
                BaseControl.TimeSource = Model.TimeSource;
            }
            else if(propertyName == "VisualFormat")
            {
                BaseControl.VisualFormat = Model.VisualFormat;
            }
            else if(propertyName == "BorderRadius")
            {
                BaseControl.BorderRadius = Model.BorderRadius;
            }
            else if(propertyName == "LabelAlignment")
            {
                BaseControl.LabelAlignment = Model.LabelAlignment;
            }
            else if(propertyName == "EmptyColor")
            {
                BaseControl.EmptyColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.EmptyColor));
            }
            else if (propertyName == "Font")
            {
                UpdateStyle();
            }
            else if(propertyName == "ColumnNameCaption" && Model.ColumnNameCaption != null)
            {
                // Reached only when the new caption is non-null; a null ColumnNameCaption, and
                // likewise a null colour or duration below, leaves the grid's earlier value in
                // place.
                BaseControl.ColumnNameCaption = Model.ColumnNameCaption;
            }
            else if(propertyName == "ColumnNameColor" && Model.ColumnNameColor != null)
            {
                BaseControl.ColumnNameColor = Model.ColumnNameColor;
            }
            else if(propertyName == "ColumnNameDuration" && Model.ColumnNameDuration != null)
            {
                BaseControl.ColumnNameDuration = Model.ColumnNameDuration;
            }
            else if(propertyName == "RefreshTime")
            {
                BaseControl.RefreshTime = Model.RefreshTime;
            }
            // Runs for every name outside the four excluded ones, even names no branch matches;
            // for example, a Font change calls UpdateStyle and then Update.
            BaseControl.Update();
        }
    }

    protected void UpdateSource()
    {
        // With no Source, the existing binding and Tag are left untouched.
        if (Model.Source != null)
        {
            ContainingDesigner.RaiseDisplayNameChangedEvent(this);
            // The earlier binding is removed even when GetBinding below returns null, so a source
            // that no longer resolves leaves the grid unbound.
            if (BindingOperations.IsDataBound(BaseControl, SourceProperty))
            {
                BindingOperations.ClearBinding(BaseControl, SourceProperty);
            }

            var binding = ContainingDesigner.GetBinding(Model.Source);
            if (binding != null)
            {
                // Store binding source in control tag to find it in modification handler
                var listModel = binding.Source as ListElementInfo;
                ((FrameworkElement)BaseControl).Tag = listModel;
                ((FrameworkElement)BaseControl).SetBinding(SourceProperty, binding);
                // Besides being bound through SourceProperty, the Binding object itself is handed
                // to the grid's own Source property.
                BaseControl.Source = binding;
                // A path written in Source takes precedence over ColumnNameDuration, as in the
                // exported XAML; without one the model's column name stays.
                var sourcePath = DesignerBinding.Parse(Model.Source)?.Path;
                BaseControl.ColumnNameDuration = string.IsNullOrEmpty(sourcePath) ? Model.ColumnNameDuration : sourcePath;
            }
        }
    }

    protected void UpdateStyle()
    {
        // Paired with UnregisterControlWithFontChanges in OnUnloaded; the callback copies the
        // model font to the grid.
        RegisterControlWithFontChanges("Font", Model.Font, (style) => 
        {
            BaseControl.Font = Model.Font;
        });
    }

    public void UpdateInputType()
    {
        BaseControl.InputType = Model.InputType;
    }

    /// <summary>
    /// The style argument is not used; the font is always read from the model.
    /// </summary>
    public override void UpdateFont(StyleInfo style)
    {
        BaseControl.Font = Model.Font;
    }

    protected override void OnUnloaded(object sender, RoutedEventArgs e)
    {
        UnregisterControlWithFontChanges(Model.Font);
        base.OnUnloaded(sender, e);
    }

    protected override bool IsDropPossible(Core.DragData dragData)
    {
        // Data, query and variable drags are accepted only when the named element is a
        // ListElementInfo; any other drag type falls back to the base check.
        if (dragData.Type == Core.DragDataTypes.Data || dragData.Type == Core.DragDataTypes.Query || dragData.Type == Core.DragDataTypes.Variable)
        {
            var element = Core.ObdenixProject.Package.Data.Elements[dragData.Value1];
            if (element != null && element as ListElementInfo != null)
            {
                return true;
            }
            return false;
        }
        return base.IsDropPossible(dragData);
    }

    protected override bool DoDrop(Core.DragData dragData)
    {
        // Handles the same three drag types as IsDropPossible; the element's type is not checked
        // again here.
        if (dragData.Type == Core.DragDataTypes.Data || dragData.Type == Core.DragDataTypes.Query || dragData.Type == Core.DragDataTypes.Variable)
        {
            var element = Core.ObdenixProject.Package.Data.Elements[dragData.Value1];
            using (Core.ObjectContext.BeginScopeWithUndoCollectControlPropertyAction(MainWindow.Current.ViewModel.CurrentScreenIndex, true))
            {
                // The element name is wrapped in braces, e.g. an element named Orders gives
                // "{Orders}", the form that UpdateSource passes to GetBinding.
                this.Model.Source = "{" + element.Name + "}";
                // The action gathered by the scope is fetched, retitled as "Updated <display name>
                // source" and added to the undo manager before the scope closes.
                var action = Core.ObjectContext.Get<UpdatedMultipleControlPropertyAction>(Core.ObjectContextID.UndoCollectCPActions, null);
                action.SetSpecificTitle("Updated " + this.Model.GetDisplayName(true, false, true) + " source");
                App.UndoManager.Add(action, false);
            }

            return true;
        }

        return base.DoDrop(dragData);
    }

    /// <summary>
    /// Returns a fresh default model, the same kind the parameterless constructor builds.
    /// </summary>
    public static ControlInfo CreateModel()
    {
        return new TimelineGridInfo();
    }
}
