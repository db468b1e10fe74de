/*
 * Mirrors a ControlInfo model onto a templated WPF element on the designer surface, made of a
 * ShadowFrame, a base control and a layout grid. UpdateVisual pushes every model value into the
 * visual, while UpdateVisualOnModelChanged maps a single changed model property name to the one
 * update method it needs. Padding sub-property changes arrive through a handler attached in
 * OnModelChanged and detached in OnModelChanging, and they are forwarded as "Padding.<name>".
 * Title, Subtitle and ShadowDepth are dependency properties whose change callbacks copy the value
 * to the ShadowFrame once the template is applied. Selection creates or disposes margin and resize
 * adorners on the surface's adorner layer, and keyboard and mouse input is passed on to the
 * containing designer.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    internal abstract class DesignerControl<TBaseControl, TModel> : DesignerControl, ISelectable, IShadowFrameControl
        where TBaseControl : FrameworkElement
        where TModel : ControlInfo
    {
        /// <summary>
        /// Hides the base Model with a typed view; the `as` cast yields null when the base model is
        /// not a TModel, so callers see null rather than an exception.
        /// </summary>
        public new TModel Model
        {
            get => base.Model as TModel;
            private set => base.Model = value;
        }

        protected PaddingInfo Padding { get; set; }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Defaults to false; every change goes through the static callback to the virtual
        /// OnIsSelectedChanged, so derived controls can react to selection.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            "IsSelected",
            typeof(bool),
            typeof(DesignerControl<TBaseControl, TModel>),
            new PropertyMetadata(false, OnIsSelectedPropertyChanged));

        private static void OnIsSelectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DesignerControl<TBaseControl, TModel>)?.OnIsSelectedChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        protected virtual void OnIsSelectedChanged(bool oldValue, bool newValue)
        {
            // Adorners are not touched before the template exists; UpdateVisual also calls
            // UpdateSelection, so a selection set earlier takes effect when that runs.
            if (TemplateApplied)
            {
                UpdateSelection();
            }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title",
            typeof(string),
            typeof(DesignerControl<TBaseControl, TModel>),
            new PropertyMetadata(string.Empty, OnTitlePropertyChanged));

        private static void OnTitlePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DesignerControl<TBaseControl, TModel>)?.OnTitleChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnTitleChanged(string oldValue, string newValue)
        {
            // The ShadowFrame is optional in the template; when it is missing the title is kept
            // only on this element.
            if (TemplateApplied && ShadowFrame != null)
            {
                ShadowFrame.Title = Title;
            }
        }

        public string Subtitle
        {
            get { return (string)GetValue(SubtitleProperty); }
            set { SetValue(SubtitleProperty, value); }
        }

        public static readonly DependencyProperty SubtitleProperty = DependencyProperty.Register(
            "Subtitle",
            typeof(string),
            typeof(DesignerControl<TBaseControl, TModel>),
            new PropertyMetadata(string.Empty, OnSubtitlePropertyChanged));

        private static void OnSubtitlePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DesignerControl<TBaseControl, TModel>)?.OnSubtitleChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnSubtitleChanged(string oldValue, string newValue)
        {
            if (TemplateApplied && ShadowFrame != null)
            {
                ShadowFrame.Subtitle = Subtitle;
            }
        }

        public int ShadowDepth
        {
            get { return (int)GetValue(ShadowDepthProperty); }
            set { SetValue(ShadowDepthProperty, value); }
        }

        /// <summary>
        /// Defaults to 0; changes reach the ShadowFrame through OnShadowDepthChanged, which
        /// UpdateShadow triggers by assigning from the model.
        /// </summary>
        public static readonly DependencyProperty ShadowDepthProperty = DependencyProperty.Register(
            "ShadowDepth",
            typeof(int),
            typeof(DesignerControl<TBaseControl, TModel>), new PropertyMetadata(0, OnShadowDepthPropertyChanged));

        private static void OnShadowDepthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DesignerControl<TBaseControl, TModel>)?.OnShadowDepthChanged((int)e.OldValue, (int)e.NewValue);
        }

        protected virtual void OnShadowDepthChanged(int oldValue, int newValue)
        {
            if (TemplateApplied && ShadowFrame != null)
            {
                ShadowFrame.ShadowDepth = ShadowDepth;
            }
        }

        protected ShadowFrame ShadowFrame { get; set; }
        protected TBaseControl BaseControl { get; set; }
        protected Grid LayoutGrid { get; set; }

        private MarginAdorner _marginAdorner;
        private ResizeAdorner _resizeAdorner;

        protected DesignerControl(TModel model) : base(model)
        {
            // PreviewKeyDown tunnels down to the event source, so the shortcuts in
            // OnPreviewKeyDown run whenever this element or one of its descendants receives a key.
            PreviewKeyDown += OnPreviewKeyDown;
        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            // The `as` casts leave a part null when the template has no element with that name or
            // the element has another type, which is why later code checks ShadowFrame for null.
            ShadowFrame = GetTemplateChild("ShadowFrame") as ShadowFrame;
            BaseControl = GetTemplateChild("BaseControl") as TBaseControl;
            LayoutGrid = GetTemplateChild("LayoutGrid") as Grid;

            // Registers for font callbacks through IShadowFrameControl; OnUnloaded makes the
            // matching unregister call.
            MainWindow.Current.ViewModel.FontManager.RegisterShadowFrameForCallback(this);
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            // The context menu is built here only outside the main designer; OnContextMenuOpening
            // rebuilds it on demand in every case.
            if (!ContainingDesigner.IsMainDesigner) UpdateContextMenu();
            UpdateVisibilityAndFixtation();
            UpdateBounds();
            UpdateSelection();

            // Title, subtitle, shadow, background and padding only affect the ShadowFrame, so they
            // are skipped when the template has none.
            if (ShadowFrame != null)
            {
                UpdateTitle();
                UpdateSubtitle();
                UpdateShadow();
                UpdateBackground();
                UpdatePadding();
            }
        }

        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            // Any model property name not listed in these branches is ignored; for padding, only
            // the forwarded "Padding.HasChanges" name triggers UpdatePadding.
            if (propertyName.IsOneOf("Width", "Height", "Margin"))
            {
                UpdateBounds();
            }
            else if (propertyName.IsOneOf("Visibility", "Fixed"))
            {
                UpdateVisibilityAndFixtation();
            }
            else if (propertyName == "Name")
            {
                UpdateName();
            }
            else if (propertyName == "Title")
            {
                UpdateTitle();
            }
            else if (propertyName == "Subtitle")
            {
                UpdateSubtitle();
            }
            else if (propertyName == "ShadowDepth")
            {
                UpdateShadow();
            }
            else if (propertyName == "Background")
            {
                UpdateBackground();
            }
            else if (propertyName == "Padding.HasChanges")
            {
                UpdatePadding();
            }
        }

        protected virtual void UpdateVisibilityAndFixtation()
        {
            // A visible, unfixed control is enabled and hit-testable; a visible but fixed control
            // is shown yet cannot be clicked; a hidden control collapses its grid and frame but is
            // itself set to Hidden, so it keeps its layout slot.
            var controlEnabled = Model.Visibility;
            LayoutGrid.Visibility = controlEnabled ? Visibility.Visible : Visibility.Collapsed;
            if (ShadowFrame != null)
            {
                ShadowFrame.Visibility = controlEnabled ? Visibility.Visible : Visibility.Collapsed;
            }

            Visibility = controlEnabled ? Visibility.Visible : Visibility.Hidden;
            IsEnabled = IsHitTestVisible = Model.Visibility && !Model.Fixed ? true : false;
        }

        protected virtual void UpdateName()
        {
            // A non-empty invalid name is corrected and written back to the model, and the
            // name-changed event is raised only in the other branch, when the name is empty or
            // already valid.
            if (!Model.Name.IsNullOrEmpty() && !Model.Name.IsValidName())
            {
                Model.Name = ConvertHelper.ConvertToValidName(Model.Name);
            }
            else
            {
                // The event carries this control's index on its surface along with the new name.
                ContainingDesigner.RaiseControlNameChangedEvent(this, ContainingSurface.IndexOf(this), Model.Name);
            }
        }

        protected virtual void UpdatePadding()
        {
            if (ShadowFrame != null && Model.Padding != null)
            {
                // Maps the model's padding to a WPF Thickness in left, top, right, bottom order.
                ShadowFrame.Padding = new Thickness(Model.Padding.Left, Model.Padding.Top, Model.Padding.Right, Model.Padding.Bottom);
            }
        }

        protected virtual void UpdateBackground()
        {
            // A null model background leaves the current brush in place; otherwise the parsed
            // solid or gradient brush is shared with the ShadowFrame.
            if (Model.Background != null)
            {
                Background = ColorHelper.GetSolidColorOrGradientFromAString(Model.Background);
                if (ShadowFrame != null)
                {
                    ShadowFrame.Background = Background;
                }
            }
        }

        protected virtual void UpdateTitle()
        {
            var newTitle = Model.Title;

            // Any existing binding is cleared first so a new literal value or a new binding fully
            // replaces it.
            if (BindingOperations.IsDataBound(this, TitleProperty))
            {
                BindingOperations.ClearBinding(this, TitleProperty);
            }

            if (newTitle != null)
            {
                // When the designer can turn the title text into a binding, the property is bound
                // and the literal text is not stored.
                var binding = ContainingDesigner.GetBinding(newTitle);
                if (binding != null)
                {
                    SetBinding(TitleProperty, binding);
                    return;
                }
            }

            // Assigning Title fires OnTitleChanged, which copies the value onto the ShadowFrame.
            Title = newTitle;
        }

        protected virtual void UpdateSubtitle()
        {
            // Same steps as UpdateTitle: clear the old binding, bind when the designer resolves
            // one, and otherwise assign the literal text.
            var newSubtitle = Model.Subtitle;

            if (BindingOperations.IsDataBound(this, SubtitleProperty))
            {
                BindingOperations.ClearBinding(this, SubtitleProperty);
            }

            if (newSubtitle != null)
            {
                var binding = ContainingDesigner.GetBinding(newSubtitle);
                if (binding != null)
                {
                    SetBinding(SubtitleProperty, binding);
                    return;
                }
            }

            Subtitle = newSubtitle;
        }

        protected virtual void UpdateShadow()
        {
            // Assigning the dependency property fires OnShadowDepthChanged, which forwards the
            // depth to the ShadowFrame.
            ShadowDepth = Model.ShadowDepth;             
        }

        protected virtual void UpdateContextMenu()
        {
            // The menu is rebuilt from the model on every call rather than cached.
            ContextMenu = Model.GetContextMenu(ContainingDesigner);
        }

        /// <summary>
        /// Clamps the model's size and position into the containing surface and writes corrected
        /// values back to the model. Example: container 800×600, Width 300, Margin.Left 600: 600 +
        /// 300 &gt; 800, so newLeft becomes 500, Top keeps its old margin, and Model.Margin becomes
        /// (500, top, 0, 0). With Width 1000, the width is first clamped to 800 and left is set to
        /// 0.
        /// </summary>
        protected virtual void UpdateBounds()
        {
            double? newLeft = null;
            double? newTop = null;
            var newWidth = Model.Width;
            var newHeight = Model.Height;
            var visible = Model.Visibility;
            var newMargin = Model.Margin;
            // These are the surface's explicit sizes; when none is set, Width is NaN and every
            // comparison against it below is false, so no clamping happens.
            var containerWidth = ((FrameworkElement)ContainingSurface).Width;
            var containerHeight = ((FrameworkElement)ContainingSurface).Height;

            // Hit testing here depends on Fixed alone, and since UpdateVisual calls this after
            // UpdateVisibilityAndFixtation, this value is the one left after a full refresh.
            IsHitTestVisible = !Model.Fixed;

            if (LayoutGrid != null)
            {
                // This only hides the grid; making it visible again is left to
                // UpdateVisibilityAndFixtation.
                if (!visible)
                {
                    LayoutGrid.Visibility = Visibility.Hidden;
                }
            }

            // Oversized controls are shrunk to the container and pinned to its left edge.
            if (newWidth > containerWidth)
            {
                newLeft = 0;
                newWidth = Model.Width = containerWidth;
            }

            if (newHeight > containerHeight)
            {
                newTop = 0;
                newHeight = Model.Height = containerHeight;
            }

            if (newMargin.Left + newWidth > containerWidth)
            {
                if (newWidth > containerWidth)
                {
                    newLeft = 0;
                    newWidth = Model.Width = containerWidth;
                }
                else
                {
                    // A control that fits but overhangs is moved so its right edge meets the
                    // container's right edge.
                    newLeft = containerWidth - newWidth;
                }
            }

            if (newMargin.Top + newHeight > containerHeight)
            {
                if (newHeight > containerHeight)
                {
                    newTop = 0;
                    newHeight = Model.Height = containerHeight;
                }
                else
                {
                    newTop = containerHeight - newHeight;
                }
            }

            // When only one axis was moved, the other axis keeps its previous margin, so the
            // rewritten margin changes just the offending coordinate.
            if (newLeft != null || newTop != null)
            {
                if (newLeft == null)
                {
                    newLeft = newMargin.Left;
                }

                if (newTop == null)
                {
                    newTop = newMargin.Top;
                }

                newMargin = Model.Margin = new ThicknessInfo(newLeft.Value, newTop.Value, 0, 0);
            }

            // Position is expressed only through Left and Top, so any Right or Bottom margin is
            // reset to zero in the model as well.
            if (newMargin.Right > 0 || newMargin.Bottom > 0)
            {
                newMargin = Model.Margin = new ThicknessInfo(newMargin.Left, newMargin.Top, 0, 0);
            }

            // Sizes below the element's minimum are not applied, and the element keeps its
            // previous size, although the model still holds the smaller value.
            if (newWidth >= base.MinWidth)
            {
                base.Width = newWidth;
            }

            if (newHeight >= base.MinHeight)
            {
                base.Height = newHeight;
            }

            Margin = newMargin.ToThickness();

            // Top-left alignment makes the margin act as an absolute offset from the surface's
            // top-left corner.
            base.VerticalAlignment = VerticalAlignment.Top;
            base.HorizontalAlignment = HorizontalAlignment.Left;
        }

        /// <summary>
        /// Applies an interactive move or resize to both the element and the model, rounded to the
        /// given digits; for example, 12.346 with digits 2 becomes 12.35. It does no container
        /// clamping, unlike the parameterless overload.
        /// </summary>
        public override void UpdateBounds(Point position, Size size, int digits)
        {
            // Math.Round rejects negative digit counts, so negative input is treated as rounding
            // to whole numbers.
            digits = Math.Max(digits, 0);

            using (ObjectContext.BeginScope())
            {
                // The flag is set only for the lifetime of this scope, while the model properties
                // below are written.
                ObjectContext.Set(ObjectContextID.UndoPropertySpecials, true);
                base.Width = Model.Width = Math.Round(size.Width, digits);
                base.Height = Model.Height = Math.Round(size.Height, digits);
                base.Margin = new Thickness(Math.Round(position.X, digits), Math.Round(position.Y, digits), 0, 0);
                // The model margin is taken from the element margin just set, so both hold the
                // same rounded values with Right and Bottom at zero.
                Model.Margin = base.Margin.ToThicknessInfo();
            }
        }

        protected override void OnModelChanging(ModelChangingEventArgs e)
        {
           // Detaches from the old model's padding before the model is replaced; with
           // OnModelChanged this keeps exactly one padding subscription for the current model.
           if (Model?.Padding != null)
           {
                Model.Padding.PropertyChanged -= OnModelPaddingPropertyChanged;
           }
           base.OnModelChanging(e);
        }

        protected override void OnModelChanged(ModelChangedEventArgs e)
        {
            if (Model?.Padding != null)
            {
                // Attaches to the new model's padding so that its changes reach
                // OnModelPaddingPropertyChanged; a null model or padding is skipped.
                Model.Padding.PropertyChanged += OnModelPaddingPropertyChanged;
            }
            base.OnModelChanged(e);
        }

        /// <summary>
        /// Sets a dependency property from model text. It returns true when the value was bound or
        /// applied, and false when the text contains script code, in which case the old binding is
        /// already cleared and nothing is set. Strings and objects are stored as they are, booleans
        /// and doubles are parsed, and any other property type throws.
        /// </summary>
        protected virtual bool UpdateProperty(DependencyProperty dp, string value)
        {
            dp.ThrowIfNull(nameof(dp));

            if (BindingOperations.IsDataBound(this, dp))
            {
                BindingOperations.ClearBinding(this, dp);
            }

            if (value != null)
            {
                var binding = ContainingDesigner.GetBinding(value);
                if (binding != null)
                {
                    SetBinding(dp, binding);
                    return true;
                }

                // Checked only after no binding was found, so text that resolves to a binding is
                // bound even if it also looks like code.
                if (ScriptHelper.ContainsCode(value))
                {
                    return false;
                }
            }

            if (dp.PropertyType == typeof(string) || dp.PropertyType == typeof(object))
            {
                SetValue(dp, value);
            }
            else if (dp.PropertyType == typeof(bool))
            {
                // Null gives false. "True" or "false" parse in any case; otherwise "1", "On",
                // "Yes" and "Ja" give true, ignoring case for the words, and anything else, such
                // as "0", gives false.
                bool valueBool = false;

                if (value != null)
                {
                    if (!bool.TryParse(value, out valueBool))
                    {
                        if (value == "1" || value.Equals("On", StringComparison.OrdinalIgnoreCase) || value.Equals("Yes", StringComparison.OrdinalIgnoreCase) || value.Equals("Ja", StringComparison.OrdinalIgnoreCase))
                        {
                            valueBool = true;
                        }
                    }
                }

                SetValue(dp, valueBool);
            }
            else if (dp.PropertyType == typeof(double))
            {
                double valueDouble = 0;

                if (value != null)
                {
                    // Parsing uses the current culture, so a text like "3,5" reads differently
                    // depending on the decimal separator; null or unparsable text becomes 0.
                    if (!double.TryParse(value, out valueDouble))
                    {
                        valueDouble = 0;
                    }
                }

                SetValue(dp, valueDouble);
            }
            else
            {
                throw new InvalidOperationException(ResourcesHelper.GetValue("DesignerControl_DependencyPropertyMustBeOfTypeStringOrBooleanToBeUsedWithMet"));
            }

            return true;
        }

        /// <summary>
        /// Safe to call repeatedly: the adorners are created at most once while the control stays
        /// selected, and they are disposed and removed when it is deselected. The layer can be
        /// null, in which case the adorners are still created but not shown.
        /// </summary>
        protected virtual void UpdateSelection()
        {
            var adornerLayer = AdornerLayer.GetAdornerLayer(ContainingSurface);

            if (IsSelected)
            {
                if (_marginAdorner == null)
                {
                    _marginAdorner = new MarginAdorner(this.ContainingDesigner, ContainingSurface, this)
                    {
                        Visibility = ContainingDesigner.IsPrimarySelection(this) ? Visibility.Visible : Visibility.Hidden
                    };
                    adornerLayer?.Add(_marginAdorner);
                }

                if (_resizeAdorner == null)
                {
                    _resizeAdorner = new ResizeAdorner(ContainingDesigner, ContainingSurface, this);
                    adornerLayer?.Add(_resizeAdorner);
                }
            }
            else
            {
                if (_marginAdorner != null)
                {
                    _marginAdorner.Dispose();
                    adornerLayer?.Remove(_marginAdorner);
                    _marginAdorner = null;
                }

                if (_resizeAdorner != null)
                {
                    _resizeAdorner.Dispose();
                    adornerLayer?.Remove(_resizeAdorner);
                    _resizeAdorner = null;
                }
            }
        }

        public override void SetResizeAdornerVisible(bool visible)
        {
            // Does nothing while the control is not selected, because the resize adorner exists
            // only then.
            if (_resizeAdorner != null)
                _resizeAdorner.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// With several controls selected, the margin guides are hidden, and the resize thumbs take
        /// the primary or secondary color depending on whether this control is the primary
        /// selection.
        /// </summary>
        public virtual void UpdateSelectionAdorners(bool multipleSelection)
        {
            if (_marginAdorner != null)
            {
                _marginAdorner.Visibility = multipleSelection ? Visibility.Hidden : Visibility.Visible;
            }

            if (_resizeAdorner != null)
            {
                _resizeAdorner.UpdateThumbsColor(ContainingDesigner.IsPrimarySelection(this) ? SelectionTypes.Primary : SelectionTypes.Secondary);
            }
        }

        /// <summary>
        /// The interface methods forward to protected virtual methods, so derived controls can
        /// override the font handling that callers reach through IShadowFrameControl.
        /// </summary>
        void IShadowFrameControl.UpdateTitleFont(StyleInfo titleStyle)
        {
            UpdateTitleFont(titleStyle);
        }

        void IShadowFrameControl.UpdateSubtitleFont(StyleInfo subtitleStyle)
        {
            UpdateSubtitleFont(subtitleStyle);
        }

        protected virtual void UpdateTitleFont(StyleInfo titleStyle)
        {
            // Fonts are applied only when the template provides a ShadowFrame; otherwise the style
            // is dropped.
            if (ShadowFrame != null)
            {
                ShadowFrame.UpdateTitleFont(titleStyle);
            }
        }

        protected virtual void UpdateSubtitleFont(StyleInfo subtitleStyle)
        {
            if (ShadowFrame != null)
            {
                ShadowFrame.UpdateSubtitleFont(subtitleStyle);
            }
        }

        /// <summary>
        /// Removes the adorners and clears their fields so that selecting the control after a
        /// reload creates fresh ones, then undoes the font registration made in InitializeTemplate.
        /// </summary>
        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (ContainingSurface != null)
            {
                var adornerLayer = AdornerLayer.GetAdornerLayer(ContainingSurface);
                if (adornerLayer != null)
                {
                    if (_marginAdorner != null)
                    {
                        adornerLayer.Remove(_marginAdorner);
                        _marginAdorner = null;
                    }

                    if (_resizeAdorner != null)
                    {
                        adornerLayer.Remove(_resizeAdorner);
                        _resizeAdorner = null;
                    }
                }
            }

            MainWindow.Current.ViewModel.FontManager.UnregisterShadowFrameForCallback(this);
            base.OnUnloaded(sender, e);
        }

        /// <summary>
        /// Without modifiers, Delete and Backspace remove the selection only when keyboard focus is
        /// on a designer control, and the arrow keys move the selection. With Ctrl alone, A, 0, 1,
        /// 2, G and F run designer commands. The event is not marked handled.
        /// </summary>
        protected virtual void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var currentControl = Keyboard.FocusedElement as UIElement;

            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (e.Key == Key.Delete || e.Key == Key.Back)
                {
                    if (currentControl is DesignerControl)
                    {
                        ContainingDesigner.RemoveSelectedItems();
                    }
                }
                else if (e.Key == Key.Left)
                {
                    ContainingDesigner.MoveSelectedItemsTo(Directions.Left);
                }
                else if (e.Key == Key.Right)
                {
                    ContainingDesigner.MoveSelectedItemsTo(Directions.Right);
                }
                else if (e.Key == Key.Up)
                {
                    ContainingDesigner.MoveSelectedItemsTo(Directions.Up);
                }
                else if (e.Key == Key.Down)
                {
                    ContainingDesigner.MoveSelectedItemsTo(Directions.Down);
                }
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.A)
                {
                    ContainingDesigner.SelectAll();
                }

                if (e.Key == Key.D0)
                {
                    ContainingDesigner.AnimatedZoomToFill();
                }

                if (e.Key == Key.D1)
                {
                    ContainingDesigner.AnimatedZoomTo(1);
                }

                if (e.Key == Key.D2)
                {
                    ContainingDesigner.ZoomToSelectedControl();
                }

                if (e.Key == Key.G)
                {
                    ContainingDesigner.GroupOrUngroupSelection();
                }

                // Conditional formatting opens only when at most one item is selected and the
                // model is present.
                if ((e.Key == Key.F) && (ContainingDesigner.SelectedItems.Count <= 1))
                {
                    var model = Model as ControlInfo;
                    if (model != null)
                    {
                        ContainingDesigner.OpenConditionalFormattingDialog(model);
                    }
                }
            }
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            // The default action runs only when the base handler left the event unhandled and the
            // control is selected and has a model.
            if (!e.Handled)
            {
                if (Model != null && IsSelected)
                {
                    DefaultAction();
                }
            }
        }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            // The menu is rebuilt from the current model and opened directly; marking the event
            // handled stops WPF's own opening step.
            UpdateContextMenu();

            ContextMenu.IsOpen = true;
            e.Handled = true;
        }

        protected virtual void OnModelPaddingPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards the change as "Padding.<property>" through TryRun; among these names, only
            // "Padding.HasChanges" leads to UpdatePadding.
            this.TryRun(() => UpdateVisualOnModelChanged($"Padding.{e.PropertyName}"));
        }
    }
}
