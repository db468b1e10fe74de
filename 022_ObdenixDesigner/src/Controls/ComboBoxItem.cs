/*
 * Presents a PBComboBox on the design surface and keeps it in step with a ComboBoxInfo model.
 * UpdateVisual pushes every model setting to the inner control, and UpdateVisualOnModelChanged
 * re-applies only the group that matches the changed property name. The drop-down shows a single
 * preview string. UpdateSource resolves the list that Model.Source is bound to, finds the row that
 * matches the selected value, and shows one column of that row. UpdateStyle registers the font,
 * and OnUnloaded undoes that registration. Double-clicking a resize thumb sizes the model to the
 * measured text.
 */
using Obdenix.Controls;
using Obdenix.Controls.Helpers;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Designer wrapper whose visual state comes entirely from its ComboBoxInfo model; BaseControl
    /// is the inner PBComboBox that receives the converted values.
    /// </summary>
    [DebuggerDisplay("ComboBox")]
    internal class ComboBoxItem : FontBasedDesignerControl<PBComboBox, ComboBoxInfo>, IResizeAction
    {
        #region Dependency Properties

        /// <summary>
        /// Identifies the <see cref="Source"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            nameof(Source),
            typeof(object),
            typeof(ComboBoxItem),
            new PropertyMetadata(null));

        /// <summary>
        /// Returns or sets data source.
        /// </summary>
        public object Source
        {
            get => GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        #endregion Dependency Properties


        #region Overrides
        /// <summary>
        /// Opts this control out of the base class's default action when it is dragged.
        /// </summary>
        public override bool UseDefaultActionOnDrag { get { return false; } }
        #endregion Overrides


        #region Constructors
        static ComboBoxItem()
        {
            // Makes WPF look up a default style keyed to ComboBoxItem instead of inheriting the
            // base type's style.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ComboBoxItem),
                new FrameworkPropertyMetadata(typeof(ComboBoxItem)));
        }

        /// <summary>
        /// Parameterless form starts from a fresh ComboBoxInfo, so a newly placed control shows
        /// that model's defaults.
        /// </summary>
        public ComboBoxItem() : this(new ComboBoxInfo()) { }

        public ComboBoxItem(ComboBoxInfo model) : base(model) { }
        #endregion Constructors


        #region Methods
        /// <summary>
        /// Full refresh of all model-driven settings after the base refresh; the per-property path
        /// below reuses the same helpers.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            UpdateSource();
            UpdatePadding();
            UpdateBackground();
            UpdateShadowDepth();
            UpdateCornerRadius();
            UpdateBorder();
            UpdateIsEnabled();
            UpdateStyle();
        }

        /// <summary>
        /// Settings not listed here are only refreshed by the base call; the four data-related
        /// names all re-run UpdateSource because each one can change which preview text is shown.
        /// </summary>
        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);
            switch (propertyName)
            {
                case nameof(ComboBoxInfo.Source):                
                case nameof(ComboBoxInfo.SelectedValue):
                case nameof(ComboBoxInfo.DisplayColumnName):
                case nameof(ComboBoxInfo.GetDisplayValueFromDifferentColumn):
                    UpdateSource();
                    break;
                case nameof(ComboBoxInfo.Font):
                    UpdateStyle();
                    break;
                case nameof(ComboBoxInfo.Background):
                    UpdateBackground();
                    break;          
                case nameof(ComboBoxInfo.ShadowDepth):
                    UpdateShadowDepth();
                    break;
                case nameof(ComboBoxInfo.CornerRadius):
                    UpdateCornerRadius();
                    break;
                case nameof(ComboBoxInfo.BorderBrush):
                case nameof(ComboBoxInfo.BorderThickness):
                    UpdateBorder();
                    break;
                case nameof(ComboBoxInfo.IsEnabled):
                    UpdateIsEnabled();
                    break;
            }
        }

        /// <summary>
        /// Builds the single preview item. Nothing changes when Model.Source is null, when it
        /// yields no binding, when the binding's source is not a ListElementInfo, or when its path
        /// is blank. Example: Source bound to a list with path "Name", rows "A" and "B",
        /// SelectedValue "B" as a plain string: index becomes 1 and "B" is shown. With
        /// SelectedValue "Z" no row matches, the index is reset to 0, and "A" is shown.
        /// </summary>
        protected void UpdateSource()
        {
            string value;
            if (Model.Source != null)
            {
                ContainingDesigner.RaiseDisplayNameChangedEvent(this);
                Binding? binding = BindingHelper.GetBinding(Model.Source);
                if (binding != null)
                {
                    // The binding path is used as the column name, both to match the selected
                    // value and, by default, to pick the displayed text.
                    value = binding.Path.Path;
                    ListElementInfo? listElementInfo = binding.Source as ListElementInfo;
                    // Tag receives the resolved list, or null when the binding source is not a
                    // list.
                    BaseControl.Tag = listElementInfo;
                    if (listElementInfo != null && value.IsNotNullOrWhiteSpace())
                    {
                        int index = 0;
                        // With no selected value the first row is previewed. A SelectedValue that
                        // is not a binding is compared as text against each row's column value.
                        if (Model.SelectedValue.IsNotNullOrEmpty())
                        {
                            Binding? selectedValueBinding = BindingHelper.GetBinding(Model.SelectedValue);
                            if (selectedValueBinding != null)
                            {
                                object source = selectedValueBinding.Source;

                                // For a selected value bound to a scalar element, its ValueOfType
                                // is read by name through reflection and compared with Equals. If
                                // that property is absent, the value is null, no row matches, and
                                // the index later falls back to 0.
                                if (source is ObdenixStringElementInfo || source is ObdenixBooleanElementInfo || source is ObdenixNumberElementInfo)
                                {
                                    var valueProperty = selectedValueBinding.Source.GetType().GetProperty("ValueOfType");
                                    object? value1 = valueProperty?.GetValue(selectedValueBinding.Source, null);
                                    index = listElementInfo.Items.IndexOf(i => i.Properties[value]?.Value?.Equals(value1) ?? false);
                                }
                                else
                                {
                                    // matched records whether the string-typed branch ran, so the
                                    // general reflection branch below is used only for other
                                    // property types.
                                    bool matched = false;
                                    ObjectElementInfo? selectedValueItem = selectedValueBinding.Source as ObjectElementInfo;
                                    if (selectedValueItem != null)
                                    {
                                        // Looks up the property named by the selected-value
                                        // binding path on the bound object; string values are
                                        // compared against each row's value as text.
                                        var stringSelectedValueItem = selectedValueItem.Properties[selectedValueBinding.Path.Path] as ObdenixStringElementInfo;
                                        if (stringSelectedValueItem != null)
                                        {
                                            string? value1 = stringSelectedValueItem.ValueOfType;
                                            index = listElementInfo.Items.IndexOf(i => i.Properties[value]?.Value?.ToString() == value1 );
                                            matched = true;
                                        }
                                    }
                                    if (!matched)
                                    {
                                        // General case for non-string properties of the bound
                                        // object: compares the property's ValueOfType with each
                                        // row's value using Equals, so types must match as well as
                                        // values.
                                        ObjectElementInfo? objectElementInfo = selectedValueBinding.Source as ObjectElementInfo;
                                        if (objectElementInfo != null)
                                        {
                                            DataElementInfo? dataElementInfo = objectElementInfo.Properties[selectedValueBinding.Path.Path];
                                            if (dataElementInfo != null)
                                            {
                                                object? selectedValueProperty = dataElementInfo.GetType().GetProperty("ValueOfType")?.GetValue(dataElementInfo, null);
                                                index = listElementInfo.Items.IndexOf(i => i.Properties[value]?.Value?.Equals(selectedValueProperty) ?? false);
                                            }
                                        }
                                    }
                                }
                            }
                            else { index = listElementInfo.Items.IndexOf(i => i.Properties[value]?.Value?.ToString() == Model.SelectedValue); }
                            // A miss from IndexOf, which is negative, falls back to the first row
                            // so the indexing below stays in range.
                            if (index < 0) { index = 0; }
                        }
                        List<string> items = new();
                        // Guards against an empty list and against a selected row without
                        // properties; either case shows the placeholder instead.
                        if (listElementInfo.Items.Count > 0 && listElementInfo.Items[index].Properties != null && listElementInfo.Items[index].Properties.Count > 0)
                        {                          
                            // The display column replaces the match column only when the flag is
                            // set and a non-blank name is given; the matching above already used
                            // the binding path.
                            if (Model.GetDisplayValueFromDifferentColumn && (Model.DisplayColumnName?.IsNotNullOrWhiteSpace() ?? false))
                            {
                                value = Model.DisplayColumnName;
                            }
                            // A missing column or a null value still yields the placeholder text.
                            items.Add(listElementInfo.Items[index].Properties[value]?.Value?.ToString() ?? "Item #1");
                        }
                        else
                        {
                            items.Add("Item #1");
                        }
                        
                        // A one-element list with index 0 selected makes the closed combo box show
                        // the preview text.
                        BaseControl.ItemsSource = items;
                        BaseControl.SelectedIndex = 0;
                    }
                }
            }
        }
        /// <summary>
        /// The base padding is applied first and then replaced by the model's padding when one is
        /// set; a null padding keeps the base result.
        /// </summary>
        protected override void UpdatePadding()
        {
            base.UpdatePadding();
            if (Model.Padding != null)
            {
                BaseControl.Padding = new Thickness(Model.Padding.Left, Model.Padding.Top, Model.Padding.Right, Model.Padding.Bottom);
            }
        }

        /// <summary>
        /// A blank color clears the background. Otherwise the string is parsed by ColorConverter,
        /// which throws on text it cannot parse.
        /// </summary>
        protected void UpdateBackground()
        {
            if (Model.Background.IsNotNullOrWhiteSpace())
            {
                BaseControl.Background = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(Model.Background));
            }
            else
            {
                BaseControl.Background = null;
            }
        }

        /// <summary>
        /// Negative depths are clamped to 0.
        /// </summary>
        protected void UpdateShadowDepth()
        {
            if (Model.ShadowDepth >= 0)
            {
                BaseControl.ShadowDepth = Model.ShadowDepth;
            }
            else
            {
                BaseControl.ShadowDepth = 0;
            }
        }

        /// <summary>
        /// A null radius leaves the control's current radius in place.
        /// </summary>
        protected void UpdateCornerRadius()
        {
            if (Model.CornerRadius != null)
            {
                BaseControl.CornerRadius = Model.CornerRadius;
            }
        }

        /// <summary>
        /// Thickness is uniform on all four sides, and negative values become 0. A blank brush
        /// falls back to dark gray.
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
                BaseControl.BorderBrush = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(Model.BorderBrush));
            }
            else
            {
                BaseControl.BorderBrush = Brushes.DarkGray;
            }
        }

        protected void UpdateIsEnabled()
        {
            BaseControl.IsEnabled = Model.IsEnabled;            
        }

        protected void UpdateStyle()
        {
            // Registers this control under the Font property so later changes to the named style
            // reach BaseControl through the callback.
            this.RegisterControlWithFontChanges(nameof(ComboBoxInfo.Font), Model.Font, style => SetFontStyle(BaseControl, style));
        }

        /// <summary>
        /// Corner thumbs resize both dimensions, side-centre thumbs resize width only, and top or
        /// bottom centre thumbs resize height only; any other thumb changes nothing. Example: text
        /// measuring 60×16 gives width round(76)+48 = 124 and height round(16)+16 = 32.
        /// </summary>
        public virtual void UpdateAfterThumbDoubleClicked(ResizeThumbs thumb)
        {
            var resizeHorizontal = false;
            var resizeVertical = false;

            if (thumb == ResizeThumbs.TopLeft || thumb == ResizeThumbs.TopRight || thumb == ResizeThumbs.BottomLeft || thumb == ResizeThumbs.BottomRight)
            {
                resizeHorizontal = resizeVertical = true;
            }
            else if (thumb == ResizeThumbs.CenterLeft || thumb == ResizeThumbs.CenterRight)
            {
                resizeHorizontal = true;
            }
            else if (thumb == ResizeThumbs.TopCenter || thumb == ResizeThumbs.BottomCenter)
            {
                resizeVertical = true;
            }

            if (resizeHorizontal || resizeVertical)
            {
                var size = Obdenix.Controls.Helpers.TextSizeHelper.Calculate(
                    BaseControl.Text,
                    BaseControl.FontFamily,
                    BaseControl.FontStyle,
                    BaseControl.FontWeight,
                    BaseControl.FontSize);
                if (resizeHorizontal)
                {
                    Model.Width = Math.Round(size.Width + size.Height) + 12 + 32 + 4;
                }

                if (resizeVertical)
                {
                    Model.Height = Math.Round(size.Height) + 12 + 4;
                }

                // Pushes the new model size onto the control's placement.
                UpdateBounds();
            }
        }

        public override void UpdateFont(StyleInfo style)
        {
            // Reacts only when the changed style is the one this control's font refers to.
            if (style.Name == Model?.Font)
            {
                SetFontStyle(BaseControl, GetFontStyle(Model.Font));
            }
        }

        protected override void OnUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Undoes the registration made in UpdateStyle before the base unload logic runs.
            UnregisterControlWithFontChanges(Model.Font);

            base.OnUnloaded(sender, e);
        }

        public static ControlInfo CreateModel()
        {
            // Returned as the base ControlInfo type so callers can create models without knowing
            // the concrete class.
            return new ComboBoxInfo();
        }
        #endregion Methods
    }
}
