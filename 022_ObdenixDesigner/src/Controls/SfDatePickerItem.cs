/*
 * Shows a design-time date picker for the designer. It mirrors a SfDatePickerInfo model onto this
 * item's dependency properties and onto the wrapped PbDatePicker (BaseControl). UpdateVisual
 * pushes every model field at once, while UpdateVisualOnModelChanged refreshes only the part named
 * by a changed model property. Value, MinDate and MaxDate either become bindings obtained from the
 * containing designer or are taken as literal strings. Value is turned into a DateTime by
 * UpdateBaseControlValue, which runs both from the Value change callback and after each rebinding.
 * Font styling is registered under the model's font name and unregistered when the item unloads.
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
    /// UserControl for DatePicker designer.
    /// </summary>
    internal class SfDatePickerItem : FontBasedDesignerControl<Obdenix.Controls.PbDatePicker, DataModels.SfDatePickerInfo>
    {
        /// <summary>
        /// Defaults to 2 until UpdateVisual copies the model's corner radius.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(SfDatePickerItem), new PropertyMetadata(new CornerRadius(2)));

        /// <summary>
        /// Raw string value, set either as a literal or as a binding target. Every change is
        /// re-parsed into BaseControl.Value through OnValuePropertyChanged. Its default is null,
        /// which clears the picker.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(string), typeof(SfDatePickerItem), new PropertyMetadata(OnValuePropertyChanged));

        /// <summary>
        /// Registered without a change callback, so only the literal path in UpdateMinimumBinding
        /// writes BaseControl.MinDate.
        /// </summary>
        public static readonly DependencyProperty MinDateProperty = DependencyProperty.Register(nameof(MinDate), typeof(string), typeof(SfDatePickerItem), new PropertyMetadata());

        public static readonly DependencyProperty MaxDateProperty = DependencyProperty.Register(nameof(MaxDate), typeof(string), typeof(SfDatePickerItem), new PropertyMetadata());

        /// <summary>
        /// Tried first when parsing Value, and the only format used for literal MinDate and MaxDate
        /// strings.
        /// </summary>
        public static readonly DependencyProperty InputFormatProperty = DependencyProperty.Register(nameof(InputFormat), typeof(string), typeof(SfDatePickerItem), new PropertyMetadata("dd.MM.yyyy"));

        /// <summary>
        /// Second exact format tried when parsing Value, after InputFormat fails.
        /// </summary>
        public static readonly DependencyProperty OutputFormatProperty = DependencyProperty.Register(nameof(OutputFormat), typeof(string), typeof(SfDatePickerItem), new PropertyMetadata("dd.MM.yyyy"));


        /// <summary>
        /// Defaults to an empty string and is only copied from the model and held here.
        /// </summary>
        public static readonly DependencyProperty OutputLanguageProperty = DependencyProperty.Register(nameof(OutputLanguage), typeof(string), typeof(SfDatePickerItem), new PropertyMetadata(string.Empty));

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
        /// Routes every Value change, whether from a literal set or a binding update, to the
        /// parsing that feeds the picker.
        /// </summary>
        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (SfDatePickerItem)d;
            control.UpdateBaseControlValue();
        }

        public string MinDate
        {
            get { return (string)GetValue(MinDateProperty); }
            set { SetValue(MinDateProperty, value); }
        }

        public string MaxDate
        {
            get { return (string)GetValue(MaxDateProperty); }
            set { SetValue(MaxDateProperty, value); }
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
        /// SfDatePickerItem.
        /// </summary>
        static SfDatePickerItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SfDatePickerItem), new FrameworkPropertyMetadata(typeof(SfDatePickerItem)));
        }

        /// <summary>
        /// Builds the item around a fresh default model.
        /// </summary>
        public SfDatePickerItem()
            : this(new DataModels.SfDatePickerInfo())
        {
        }

        public SfDatePickerItem(DataModels.SfDatePickerInfo model)
            : base(model)
        {
        }

        /// <summary>
        /// Factory that returns a new default model typed as ControlInfo.
        /// </summary>
        public static DataModels.ControlInfo CreateModel()
        {
            return new DataModels.SfDatePickerInfo();
        }

        /// <summary>
        /// Formats are copied before UpdateValueBinding so that the parse it triggers uses the
        /// model's formats instead of the defaults. The MinDate and MaxDate updates also read
        /// InputFormat, so they come after it.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            InputFormat = Model.InputFormat;
            OutputFormat = Model.OutputFormat;
            OutputLanguage = Model.OutputLanguage;
            CornerRadius = Model.CornerRadius;

            UpdateValueBinding();
            UpdateMinimumBinding();
            UpdateMaximumBinding();
            UpdateBackground();
            UpdateIconColor();
            UpdatePadding();
            UpdateBorder();
            UpdateIsEnabled();
            UpdateStyle();
        }

        /// <summary>
        /// Drops the font registration made in UpdateStyle for the current model font before the
        /// base unload logic runs.
        /// </summary>
        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            UnregisterControlWithFontChanges(Model.Font);
            base.OnUnloaded(sender, e);
        }


        /// <summary>
        /// Refreshes only the part named by propertyName; names that are not listed get just the
        /// base handling. Border brush and thickness share one case because UpdateBorder sets both.
        /// </summary>
        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);

            switch (propertyName)
            {
                case nameof(Model.Value):
                    UpdateValueBinding();
                    break;
                case nameof(Model.MinDate):
                    UpdateMinimumBinding();
                    break;
                case nameof(Model.MaxDate):
                    UpdateMaximumBinding();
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
                // A format change stores the new format and raises the display-name event, but it
                // does not re-parse Value or the date limits.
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
        /// An empty or whitespace string clears the background; otherwise ColorConverter reads it,
        /// so "#FF0000" becomes an opaque red brush. A string ColorConverter cannot read throws.
        /// </summary>
        protected void UpdateBackground()
        {
            if (Model.Background.IsNotNullOrWhiteSpace())
                BaseControl.Background = (new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.Background)));
            else
                BaseControl.Background = null;
        }

        protected void UpdateIconColor()
        {
            if (Model.IconColor.IsNotNullOrWhiteSpace())
                BaseControl.IconColor = (new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.IconColor)));
            else
                BaseControl.IconColor = null;
        }

        /// <summary>
        /// After the base padding logic, the model padding is applied as the picker's margin; a
        /// null Padding leaves the margin as it was.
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
        /// Registers under the Font key with the model's font name; the callback applies the
        /// resolved style to the picker.
        /// </summary>
        protected void UpdateStyle()
        {
            RegisterControlWithFontChanges(nameof(Model.Font),
                                           Model.Font,
                                           (Style style) => SetFontStyle(BaseControl, style));
        }

        /// <summary>
        /// Reapplies the font only when the changed style is the one this item's model uses; a null
        /// Model yields null for the comparison.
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
            // A negative thickness becomes 0, so -1 gives no border. An empty brush string falls
            // back to dark gray.
            BaseControl.BorderThickness = Model.BorderThickness >= 0 ? new Thickness(Model.BorderThickness) : new Thickness(0);
            BaseControl.BorderBrush = Model.BorderBrush.IsNotNullOrWhiteSpace() ? new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.BorderBrush)) : Brushes.DarkGray;
        }

        protected void UpdateIsEnabled()
        {
            BaseControl.IsEnabled = Model.IsEnabled;
        }

        /// <summary>
        /// Raises the display-name event, then sets Value either as a binding built from the model
        /// string or, when GetBinding returns null, as the literal string.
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

            // This explicit call is needed because the Value callback fires only on an actual
            // change. Setting the same string again would otherwise leave the picker unrefreshed.
            UpdateBaseControlValue();
        }

        private void UpdateBaseControlValue()
        {
            // Nothing to update without a wrapped picker.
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
                // The attempts run in order and stop at the first success: exact InputFormat,
                // exact OutputFormat, current culture, then invariant culture. With both formats
                // at dd.MM.yyyy, a dotted two-digit day, two-digit month and four-digit year
                // matches the first attempt. A string in another layout succeeds only if one of
                // the culture parsers accepts it.
                BaseControl.Value = date;
            }
            else
            {
                // No attempt succeeded, so the picker is cleared and a warning with the raw string
                // is logged.
                BaseControl.Value = null;
                LogHelper.Warning($"Current value '{Value}' is not match selected in designer data format.");
            }
        }

        /// <summary>
        /// Same binding flow as UpdateValueBinding, but without the display-name event. The literal
        /// path parses only with InputFormat, so an empty string or one in another format sets the
        /// minimum to null.
        /// </summary>
        protected void UpdateMinimumBinding()
        {
            var value = Model.MinDate;
            if (BindingOperations.IsDataBound(BaseControl, MinDateProperty))
            {
                BindingOperations.ClearBinding(BaseControl, MinDateProperty);
            }

            var bnd = ContainingDesigner.GetBinding(value, false, true, UpdateItemIndexAndParametersForTemplateGeneration);
            if (bnd is not null)
            {
                SetBinding(MinDateProperty, bnd);
            }
            else
            {
                if (!value.IsNullOrEmpty() && DateTime.TryParseExact(value, InputFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                {
                    BaseControl.MinDate = date;
                }
                else
                {
                    BaseControl.MinDate = null;
                }
            }
        }

        /// <summary>
        /// Mirror of UpdateMinimumBinding for the upper bound, also parsed only with InputFormat.
        /// </summary>
        protected void UpdateMaximumBinding()
        {
            var value = Model.MaxDate;
            if (BindingOperations.IsDataBound(BaseControl, MaxDateProperty))
            {
                BindingOperations.ClearBinding(BaseControl, MaxDateProperty);
            }

            var bnd = ContainingDesigner.GetBinding(value, false, true, UpdateItemIndexAndParametersForTemplateGeneration);
            if (bnd is not null)
            {
                SetBinding(MaxDateProperty, bnd);
            }
            else
            {
                if (!value.IsNullOrEmpty() && DateTime.TryParseExact(value, InputFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                {
                    BaseControl.MaxDate = date;
                }
                else
                {
                    BaseControl.MaxDate = null;
                }
            }
        }
    }
}
