/*
 * Shows a design-time time picker, mirroring a SfTimePickerInfo model onto this item's dependency
 * properties and onto the wrapped PbTimePicker. It follows the same flow as the date picker item,
 * but keeps no minimum or maximum and parses its string value as a time. UpdateVisual applies the
 * whole model, and UpdateVisualOnModelChanged refreshes one part per changed property.
 * UpdateValueBinding either binds Value or sets it literally, then re-parses it into the picker's
 * DateTime value.
 */
using Obdenix.Designer.Helpers;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// UserControl for TimePicker designer.
    /// </summary>
    internal class SfTimePickerItem : FontBasedDesignerControl<Obdenix.Controls.PbTimePicker, DataModels.SfTimePickerInfo>
    {
        /// <summary>
        /// Defaults to 2 until UpdateVisual copies the model's corner radius.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(SfTimePickerItem), new PropertyMetadata(new CornerRadius(2)));

        /// <summary>
        /// The default is the current time's short string, computed once when the static fields
        /// initialize and formatted by the culture in effect at that moment. Each change is parsed
        /// into the picker.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(string), typeof(SfTimePickerItem), new PropertyMetadata(DateTime.Now.ToShortTimeString(), OnValuePropertyChanged));

        /// <summary>
        /// Tried first when parsing Value. With HHmm, "0930" parses to 09:30 on the current date,
        /// because a time-only exact format takes today's date.
        /// </summary>
        public static readonly DependencyProperty InputFormatProperty = DependencyProperty.Register(nameof(InputFormat), typeof(string), typeof(SfTimePickerItem), new PropertyMetadata("HHmm"));

        /// <summary>
        /// Second exact format: "09:30" fails HHmm and then matches HH:mm.
        /// </summary>
        public static readonly DependencyProperty OutputFormatProperty = DependencyProperty.Register(nameof(OutputFormat), typeof(string), typeof(SfTimePickerItem), new PropertyMetadata("HH:mm"));

        /// <summary>
        /// Defaults to an empty string and is only copied from the model and held here.
        /// </summary>
        public static readonly DependencyProperty OutputLanguageProperty = DependencyProperty.Register(nameof(OutputLanguage), typeof(string), typeof(SfTimePickerItem), new PropertyMetadata(string.Empty));

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Routes every Value change, literal or bound, to the parsing that feeds the picker.
        /// </summary>
        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (SfTimePickerItem)d;
            control.UpdateBaseControlValue();
        }

        public string InputFormat
        {
            get { return (string)GetValue(InputFormatProperty); }
            set { SetValue(InputFormatProperty, value); }
        }

        public string OutputFormat
        {
            get { return (string)GetValue(OutputFormatProperty); }
            set { SetValue(OutputFormatProperty, value); }
        }

        public string OutputLanguage
        {
            get { return (string)GetValue(OutputLanguageProperty); }
            set { SetValue(OutputLanguageProperty, value); }
        }

        /// <summary>
        /// Points the default style key at this type so WPF looks up a style keyed to
        /// SfTimePickerItem.
        /// </summary>
        static SfTimePickerItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SfTimePickerItem), new FrameworkPropertyMetadata(typeof(SfTimePickerItem)));
        }

        /// <summary>
        /// Builds the item around a fresh default model.
        /// </summary>
        public SfTimePickerItem()
            : this(new DataModels.SfTimePickerInfo())
        {
        }

        public SfTimePickerItem(DataModels.SfTimePickerInfo model)
            : base(model)
        {
        }

        /// <summary>
        /// Factory that returns a new default model typed as ControlInfo.
        /// </summary>
        public static DataModels.ControlInfo CreateModel()
        {
            return new DataModels.SfTimePickerInfo();
        }

        /// <summary>
        /// Formats are set before UpdateValueBinding so that its parse uses the model's formats
        /// instead of the HHmm and HH:mm defaults.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            InputFormat = Model.InputFormat;
            OutputFormat = Model.OutputFormat;
            OutputLanguage = Model.OutputLanguage;
            CornerRadius = Model.CornerRadius;

            UpdateValueBinding();
            UpdateBackground();
            UpdateIconColor();
            UpdatePadding();
            UpdateBorder();
            UpdateIsEnabled();
            UpdateStyle();
        }

        /// <summary>
        /// Drops the font registration made in UpdateStyle before the base unload logic runs.
        /// </summary>
        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            UnregisterControlWithFontChanges(Model.Font);
            base.OnUnloaded(sender, e);
        }

        /// <summary>
        /// Refreshes only the part named by propertyName; brush and thickness share one case
        /// because UpdateBorder sets both.
        /// </summary>
        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);

            switch (propertyName)
            {
                case nameof(Model.Value):
                    UpdateValueBinding();
                    break;
                case nameof(Model.Background):
                    UpdateBackground();
                    break;
                case nameof(Model.IconColor):
                    UpdateIconColor();
                    break;
                case nameof(Model.Padding):
                    UpdatePadding();
                    break;
                case nameof(Model.BorderBrush):
                case nameof(Model.BorderThickness):
                    UpdateBorder();
                    break;
                case nameof(Model.IsEnabled):
                    UpdateIsEnabled();
                    break;
                case nameof(Model.Font):
                    UpdateStyle();
                    break;
                // A format change stores the format and raises the display-name event without
                // re-parsing Value.
                case nameof(Model.InputFormat):
                    InputFormat = Model.InputFormat;
                    ContainingDesigner.RaiseDisplayNameChangedEvent(this);
                    break;
                case nameof(Model.OutputFormat):
                    OutputFormat = Model.OutputFormat;
                    ContainingDesigner.RaiseDisplayNameChangedEvent(this);
                    break;
                case nameof(Model.OutputLanguage):
                    OutputLanguage = Model.OutputLanguage;
                    ContainingDesigner.RaiseDisplayNameChangedEvent(this);
                    break;
                case nameof(Model.CornerRadius):
                    CornerRadius = Model.CornerRadius;
                    ContainingDesigner.RaiseDisplayNameChangedEvent(this);
                    break;
            }
        }

        /// <summary>
        /// An empty string clears the background; otherwise ColorConverter reads names or hex
        /// strings, and a string it cannot read throws.
        /// </summary>
        protected void UpdateBackground()
        {
            if (Model.Background.IsNotNullOrWhiteSpace())
                BaseControl.Background = (new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.Background)));
            else
                BaseControl.Background = null;
        }

        /// <summary>
        /// Same rule as the background: an empty string clears the icon brush.
        /// </summary>
        protected void UpdateIconColor()
        {
            if (Model.IconColor.IsNotNullOrWhiteSpace())
                BaseControl.IconColor = (new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.IconColor)));
            else
                BaseControl.IconColor = null;
        }

        /// <summary>
        /// Applies the model padding as the picker's margin after the base logic; a null Padding
        /// leaves the margin unchanged.
        /// </summary>
        protected override void UpdatePadding()
        {
            base.UpdatePadding();
            if (Model.Padding is not null)
            {
                BaseControl.Margin = new Thickness(Model.Padding.Left, Model.Padding.Top, Model.Padding.Right, Model.Padding.Bottom);
            }
        }

        /// <summary>
        /// Registers under the Font key; the callback applies the resolved style to the picker.
        /// </summary>
        protected void UpdateStyle()
        {
            RegisterControlWithFontChanges(nameof(Model.Font),
                                           Model.Font,
                                           (Style style) => SetFontStyle(BaseControl, style));
        }

        /// <summary>
        /// Reapplies the font only when the changed style's name equals the model's font.
        /// </summary>
        public override void UpdateFont(DataModels.StyleInfo style)
        {
            if (style.Name == Model?.Font)
            {
                SetFontStyle(BaseControl, GetFontStyle(Model.Font));
            }
        }

        protected void UpdateBorder()
        {
            // A negative thickness becomes 0, and an empty brush string falls back to dark gray.
            BaseControl.BorderThickness = Model.BorderThickness >= 0 ? new Thickness(Model.BorderThickness) : new Thickness(0);
            BaseControl.BorderBrush = Model.BorderBrush.IsNotNullOrWhiteSpace() ? new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.BorderBrush)) : Brushes.DarkGray;
        }

        protected void UpdateIsEnabled()
        {
            BaseControl.IsEnabled = Model.IsEnabled;
        }

        /// <summary>
        /// Raises the display-name event, then binds Value or, when GetBinding returns null,
        /// assigns the literal model string.
        /// </summary>
        protected void UpdateValueBinding()
        {
            var value = Model.Value;
            ContainingDesigner.RaiseDisplayNameChangedEvent(this);
            if (BindingOperations.IsDataBound(BaseControl, ValueProperty))
            {
                BindingOperations.ClearBinding(BaseControl, ValueProperty);
            }

            var bnd = ContainingDesigner.GetBinding(value, false, true, UpdateItemIndexAndParametersForTemplateGeneration);
            if (bnd is not null)
            {
                SetBinding(ValueProperty, bnd);
            }
            else
            {
                Value = value;
            }

            // This explicit call is needed because the Value callback skips unchanged values,
            // which would otherwise leave the picker unrefreshed.
            UpdateBaseControlValue();
        }

        private void UpdateBaseControlValue()
        {
            if (BaseControl is null) return;

            // A null, empty or whitespace string clears the picker without logging.
            if (string.IsNullOrWhiteSpace(Value))
            {
                BaseControl.Value = null;
                return;
            }

            // perform additional cross culture parsing because source datetime could be serialized into just string value without culture info
            if (DateTime.TryParseExact(Value, InputFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ||
               DateTime.TryParseExact(Value, OutputFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ||
               DateTime.TryParse(Value, CultureInfo.CurrentCulture, DateTimeStyles.None, out date) ||
               DateTime.TryParse(Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                // The first success wins, in this order: InputFormat, OutputFormat, current
                // culture, invariant culture. "9:30 AM" fails both exact formats and is left to
                // the culture-based attempts.
                BaseControl.Value = date;
            }
            else
            {
                // No attempt succeeded, so the picker is cleared and the raw string is logged as a
                // warning.
                BaseControl.Value = null;
                LogHelper.Warning($"Current value '{Value}' is not match selected in designer time format.");
            }
        }
    }
}
