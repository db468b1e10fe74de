/*
 * A WPF dialog that edits one value-formatting converter of type number, date/time or time span
 * and hands it back as a format string through SelectedFormat. The constructors fill every choice
 * list and store a starting converter, and one of them can limit the menu to certain types.
 * OnLoaded then transforms that converter if needed, and InitializeTab copies its parameters into
 * the panel for its type. Text and separator changes call UpdatePreview, which builds a converter
 * from the visible panel with an AdjustAndCreate method and renders a fixed sample. The shared
 * _updating flag suppresses previews and menu reloads while code, not the user, is writing to the
 * controls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
    internal partial class EditFormatDialog : ObdenixWindow
    {
        /// <summary>
        /// Fills every choice list and its default selection before any converter is known; the
        /// other constructors chain here and then set _converter. The group separator list starts
        /// on "," and the decimal lists start on ".", so the two defaults already differ, as the
        /// separator handlers require.
        /// </summary>
        internal EditFormatDialog()
        {
            // The named boxes used below exist only after InitializeComponent has loaded the XAML.
            InitializeComponent();

            // The empty entry means no grouping. It can never clash with a decimal separator,
            // because the decimal lists offer only "." and ",".
            this.NumberGroupSeparatorBox.ItemsSource = new string[] { "", ".", "," };
            this.NumberGroupSeparatorBox.SelectedIndex = 2;
            this.NumberDecimalSeparatorBox.ItemsSource = new string[] { ".", "," };
            this.NumberDecimalSeparatorBox.SelectedIndex = 0;
            this.NumberInputDecimalSeparatorBox.ItemsSource = new string[] { ".", "," };
            this.NumberInputDecimalSeparatorBox.SelectedIndex = 0;
            this.NumberPrefixNegativeTextBox.Text = "-";
            this.NumberPrefixPositiveTextBox.Text = "";
            this.NumberShowDecimalDigitsForIntegerBox.IsChecked = true;
            // Each error-handling box shows the localized text (Key) and yields the stored error
            // text (Value). InitializeTab later selects by that value and falls back to index 0
            // when the converter's error text matches none of the three values.
            this.NumberErrorHandlingBox.DisplayMemberPath = "Key";
            this.NumberErrorHandlingBox.SelectedValuePath = "Value";
            this.NumberErrorHandlingBox.ItemsSource = new Dictionary<string, string>()
            {
                {ResourcesHelper.GetValue("_General_OutputsEmpty"),         "#*EMPTY+#" },
                {ResourcesHelper.GetValue("_General_OutputsTheOriginalValue_"),    string.Empty},
                {ResourcesHelper.GetValue("_General_OutputsTheText_N_A_"),    "N/A"}
            };
            this.NumberErrorHandlingBox.SelectedIndex = 0;

            this.DateTimeOutputLanguageTagBox.DisplayMemberPath = "Key";
            this.DateTimeOutputLanguageTagBox.SelectedValuePath = "Value";
            // The "-" entry maps to an empty tag, so a converter without a language tag selects
            // it. Dictionary.Add throws ArgumentException if the helper returns a key that is
            // already present, including "-".
            var tmpLanguageItems = new Dictionary<string, string>();
            tmpLanguageItems.Add("-", "");
            foreach (KeyValuePair<string, string> item in OutputLanguageHelper.GetLanguageItems())
            {
                tmpLanguageItems.Add(item.Key, item.Value);
            }
            this.DateTimeOutputLanguageTagBox.ItemsSource = tmpLanguageItems;
            this.DateTimeOutputLanguageTagBox.SelectedIndex = 0;
            this.DateTimeErrorHandlingBox.DisplayMemberPath = "Key";
            this.DateTimeErrorHandlingBox.SelectedValuePath = "Value";
            this.DateTimeErrorHandlingBox.ItemsSource = new Dictionary<string, string>()
            {
                {ResourcesHelper.GetValue("_General_OutputsEmpty"),         "#*EMPTY+#" },
                {ResourcesHelper.GetValue("_General_OutputsTheOriginalValue_"),    string.Empty},
                {ResourcesHelper.GetValue("_General_OutputsTheText_N_A_"),    "N/A"}
            };
            this.DateTimeErrorHandlingBox.SelectedIndex = 0;

            // The values are the unit codes passed to CreateCustomConverterForTimeSpan; "xd" is
            // also the fallback used there when nothing is selected.
            this.TimeSpanInputBox.DisplayMemberPath = "Key";
            this.TimeSpanInputBox.SelectedValuePath = "Value";
            this.TimeSpanInputBox.ItemsSource = new Dictionary<string, string>()
            {
                {ResourcesHelper.GetValue("EditFormatDialog_TimeSpanInputDays"), "xd"},
                {ResourcesHelper.GetValue("EditFormatDialog_TimeSpanInputHours"), "xh"},
                {ResourcesHelper.GetValue("EditFormatDialog_TimeSpanInputMinutes"), "xm"},
                {ResourcesHelper.GetValue("EditFormatDialog_TimeSpanInputSeconds"), "xs" }
            };
            this.TimeSpanInputBox.SelectedIndex = 0;

            this.TimeSpanErrorHandlingBox.DisplayMemberPath = "Key";
            this.TimeSpanErrorHandlingBox.SelectedValuePath = "Value";
            this.TimeSpanErrorHandlingBox.ItemsSource = new Dictionary<string, string>()
            {
                {ResourcesHelper.GetValue("_General_OutputsEmpty"),         "#*EMPTY+#" },
                {ResourcesHelper.GetValue("_General_OutputsTheOriginalValue_"),    string.Empty},
                {ResourcesHelper.GetValue("_General_OutputsTheText_N_A_"),    "N/A"}
            };
            this.TimeSpanErrorHandlingBox.SelectedIndex = 0;

            // needs to be after setting the error handling. Otherwise the value is reset again.
            this.MenuListBox.ItemsSource = new[]
            {
                new EditFormatDialogMenuItem(ResourcesHelper.GetValue("EditFormatDialog_Number"), FormatConverterTypes.Number),
                new EditFormatDialogMenuItem(ResourcesHelper.GetValue("EditFormatDialog_Date_Time"), FormatConverterTypes.DateTime),
                new EditFormatDialogMenuItem(ResourcesHelper.GetValue("EditFormatDialog_Timespan"), FormatConverterTypes.TimeSpan),
            };
            // When OnListBoxSelectionChanged handles this selection, it stores the first
            // predefined converter of that type in _converter and, with _updating false, runs
            // InitializeTab to copy it into the controls, overwriting the defaults set above.
            this.MenuListBox.SelectedIndex = 0;
        }

        /// <summary>
        /// True while code writes to the controls. While it is set, UpdatePreview returns at once
        /// and OnListBoxSelectionChanged skips InitializeTab, so programmatic edits neither render
        /// half-filled previews nor reload the tab recursively. Each writer sets it inside try and
        /// clears it in finally.
        /// </summary>
        private bool _updating;
        /// <summary>
        /// The converter whose parameters InitializeTab shows. It is replaced by the constructors,
        /// by the menu handler's defaults and by OnLoaded's transform, and it is not read when
        /// saving.
        /// </summary>
        private FormatConverter _converter;

        /// <summary>
        /// The parameterless constructor runs first, and its menu selection may already have stored
        /// a default converter. This assignment replaces it, and the controls are filled from it
        /// only in OnLoaded.
        /// </summary>
        internal EditFormatDialog(FormatConverter converter)
          : this()
        {
            this._converter = converter;
        }

        /// <summary>
        /// A string that FormatConverter.TryParse rejects raises MessageException from the
        /// constructor itself, so callers must be ready to catch it before showing the dialog.
        /// </summary>
        internal EditFormatDialog(string format)
            : this()
        {
            FormatConverter tmp;
            if (!FormatConverter.TryParse(format, out tmp))
            {
                throw new MessageException("Unable to parse format.");
            }
            this._converter = tmp;
        }

        /// <summary>
        /// Replaces the three-item menu with only the types allowed by formatType; a value not
        /// named in the switch keeps all three. Each new ItemsSource is followed by SelectedIndex =
        /// 0, which selects the first allowed type. The format is parsed last, so its converter
        /// overrides the default picked by that selection. If the parsed type is not in the reduced
        /// menu, SelectMenuItem later finds no match and the first allowed type stays selected.
        /// </summary>
        internal EditFormatDialog(string format, FormatSelectionTypes formatType)
            : this()
        {
            switch (formatType)
            {
                case FormatSelectionTypes.Number:
                    this.MenuListBox.ItemsSource = new[]
                    {
                        new EditFormatDialogMenuItem(ResourcesHelper.GetValue("EditFormatDialog_Number"), FormatConverterTypes.Number),
                    };
                    this.MenuListBox.SelectedIndex = 0;
                    break;
                case FormatSelectionTypes.DateTime:
                    this.MenuListBox.ItemsSource = new[]
                    {
                        new EditFormatDialogMenuItem(ResourcesHelper.GetValue("EditFormatDialog_Date_Time"), FormatConverterTypes.DateTime),
                    };
                    this.MenuListBox.SelectedIndex = 0;
                    break;
                case FormatSelectionTypes.TimeSpan:
                    this.MenuListBox.ItemsSource = new[]
                    {
                        new EditFormatDialogMenuItem(ResourcesHelper.GetValue("EditFormatDialog_Timespan"), FormatConverterTypes.TimeSpan),
                    };
                    this.MenuListBox.SelectedIndex = 0;
                    break;
                case FormatSelectionTypes.NumberAndTimeSpan:
                    this.MenuListBox.ItemsSource = new[]
                    {
                        new EditFormatDialogMenuItem(ResourcesHelper.GetValue("EditFormatDialog_Number"), FormatConverterTypes.Number),
                        new EditFormatDialogMenuItem(ResourcesHelper.GetValue("EditFormatDialog_Timespan"), FormatConverterTypes.TimeSpan),
                    };
                    this.MenuListBox.SelectedIndex = 0;
                    break;
                case FormatSelectionTypes.DateTimeAndTimeSpan:
                    this.MenuListBox.ItemsSource = new[]
                    {
                        new EditFormatDialogMenuItem(ResourcesHelper.GetValue("EditFormatDialog_Date_Time"), FormatConverterTypes.DateTime),
                        new EditFormatDialogMenuItem(ResourcesHelper.GetValue("EditFormatDialog_Timespan"), FormatConverterTypes.TimeSpan),
                    };
                    this.MenuListBox.SelectedIndex = 0;
                    break;
            }

            FormatConverter tmp;
            if (!FormatConverter.TryParse(format, out tmp))
            {
                throw new MessageException("Unable to parse format.");
            }
            this._converter = tmp;
        }
        /// <summary>
        /// Holds the saved converter's string. Only OnSaveButtonClick sets it, so it stays null
        /// when the dialog is closed without saving.
        /// </summary>
        public string SelectedFormat { get; private set; }

        /// <summary>
        /// The transform runs before InitializeTab, so the controls show the transformed converter.
        /// The message only informs the user; the returned converter is used either way.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            bool transformed;
            this._converter = FormatConverter.TransformToNewConverterIfNeeded(this._converter, out transformed);
            if (transformed)
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditFormatDialog_UnableToConvertCustomFormatToNew"));
            }

            this.InitializeTab();
        }

        /// <summary>
        /// Copies _converter's parameters into the panel for its type and selects the matching menu
        /// item, all under _updating, then renders one preview after the flag is cleared.
        /// Error-handling values, the input decimal separator and time span units that are missing
        /// from their lists fall back to the first entry.
        /// </summary>
        private void InitializeTab()
        {
            try
            {
                this._updating = true;
                switch (this._converter.Type)
                {
                    case FormatConverterTypes.Number:
                        // Expects at least one input format and reads only the first.
                        var tmpInputFormatParams = FormatDefInputNumberInfo.CreateFrom(this._converter.InputFormats[0].Parameters);
                        // Only "." and "," exist in the input list, so any other separator selects
                        // index 0, which is ".".
                        if (tmpInputFormatParams.DecimalSeparator == "." || tmpInputFormatParams.DecimalSeparator == ",")
                        {
                            this.NumberInputDecimalSeparatorBox.SelectedItem = tmpInputFormatParams.DecimalSeparator;
                        }
                        else
                        {
                            this.NumberInputDecimalSeparatorBox.SelectedIndex = 0;
                        }

                        var tmpParams = FormatDefOutputNumberInfo.CreateFrom(this._converter.OutputFormat.Parameters);
                        this.NumberDecimalDigitsBox.Text = tmpParams.DecimalDigits.ToString();
                        this.NumberGroupSeparatorBox.SelectedItem = tmpParams.GroupSeparator;
                        this.NumberDecimalSeparatorBox.SelectedItem = tmpParams.DecimalSeparator;
                        this.NumberPrefixBox.Text = tmpParams.Prefix;
                        this.NumberSuffixBox.Text = tmpParams.Suffix;
                        this.NumberShowDecimalDigitsForIntegerBox.IsChecked = this._converter.ShowDecimalDigitsForInteger;
                        this.NumberErrorHandlingBox.SelectedValue = this._converter.ErrorText;
                        this.NumberPrefixNegativeTextBox.Text = tmpParams.PrefixNegative;
                        this.NumberPrefixPositiveTextBox.Text = tmpParams.PrefixPositive;
                        // SelectedValue finds no entry when the error text is none of the three
                        // values, which leaves index -1; the first entry is then chosen.
                        if (this.NumberErrorHandlingBox.SelectedIndex < 0)
                        {
                            this.NumberErrorHandlingBox.SelectedIndex = 0;
                        }

                        // The invariant culture is used here only to test for a fraction or an
                        // exponent. A whole multiplier gets one decimal place, so 100 is shown as
                        // "100.0" in the current culture's notation. A multiplier such as 0.01 is
                        // shown as it is, also in the current culture's notation.
                        var multiplierString = tmpParams.Multiplier.ToString(CultureInfo.InvariantCulture);
                        // For example, 0.00001 renders invariantly as "1E-05" and takes the first
                        // branch. Both branches write in the current culture, which is also what
                        // double.TryParse uses when AdjustAndCreateConverterFromNumberFormatData
                        // reads the box back.
                        if (multiplierString.Contains(".") || multiplierString.Contains("E"))
                        {
                            this.NumberMultiplierBox.Text = tmpParams.Multiplier.ToString();
                        }
                        else
                        {
                            this.NumberMultiplierBox.Text = tmpParams.Multiplier.ToString("F1");
                        }
                        // Because _updating is set, a selection change here does not rerun
                        // InitializeTab, although OnListBoxSelectionChanged still sets _converter
                        // to the type's default. The controls keep the values just loaded.
                        this.SelectMenuItem(FormatConverterTypes.Number);
                        break;
                    case FormatConverterTypes.DateTime:
                        string inputDateTime = string.Empty;
                        bool isDefaultInputFormat = false;
                        // A single input format named pb-DEF is read directly. Its Format
                        // parameter, if any, becomes the input pattern, and isDefaultInputFormat
                        // skips the general search below.
                        if (this._converter.InputFormats.Count == 1)
                        {
                            var inputFormatDef = this._converter.InputFormats[0];
                            if (inputFormatDef != null
                                    && inputFormatDef.Name == "pb-DEF")
                            {
                                isDefaultInputFormat = true;
                                if (inputFormatDef.Parameters != null && inputFormatDef.Parameters.Length != 0)
                                {
                                    var _inputParams = FormatDefInputDateTimeInfo.CreateFrom(inputFormatDef.Parameters);
                                    if (_inputParams.Format.IsNotNullOrEmpty())
                                    {
                                        inputDateTime = _inputParams.Format;
                                    }
                                }
                            }
                        }

                        // Otherwise the first input format carrying a non-empty Format wins.
                        // Converters that IsDefaultDateTimeInputFormat reports as default keep an
                        // empty pattern, which turns on automatic detection below.
                        if (!isDefaultInputFormat && !FormatConverter.IsDefaultDateTimeInputFormat(this._converter) && this._converter.InputFormats.Count > 0)
                        {
                            foreach (var inputFormat in this._converter.InputFormats)
                            {
                                var _inputParams = FormatDefInputDateTimeInfo.CreateFrom(inputFormat.Parameters);
                                if (_inputParams.Format.IsNotNullOrEmpty())
                                {
                                    inputDateTime = _inputParams.Format;
                                    break;
                                }
                            }
                        }

                        // IsChecked is set before Text because
                        // OnDateTimeDetectInputAutomaticallyBoxUnChecked, when it runs on this
                        // change, writes its own sample or empty text. Assigning the loaded
                        // pattern afterwards keeps that pattern.
                        if (inputDateTime.IsNullOrWhiteSpace())
                        {
                            this.DateTimeDetectInputAutomaticallyBox.IsChecked = true;
                        }
                        else
                        {
                            this.DateTimeDetectInputAutomaticallyBox.IsChecked = false;
                            this.DateTimeInputFormatBox.Text = inputDateTime;
                        }

                        var tmpOutputParams = FormatDefOutputDateTimeInfo.CreateFrom(this._converter.OutputFormat.Parameters);
                        this.DateTimeOutputFormatBox.Text = tmpOutputParams.Format;
                        // A blank tag becomes the empty string, so it selects the "-" entry added
                        // in the constructor.
                        this.DateTimeOutputLanguageTagBox.SelectedValue = tmpOutputParams.LanguageTag.IsNullOrWhiteSpace() ? string.Empty : tmpOutputParams.LanguageTag;
                        this.DateTimeErrorHandlingBox.SelectedValue = this._converter.ErrorText;
                        if (this.DateTimeErrorHandlingBox.SelectedIndex < 0)
                        {
                            this.DateTimeErrorHandlingBox.SelectedIndex = 0;
                        }
                        this.SelectMenuItem(FormatConverterTypes.DateTime);
                        break;
                    case FormatConverterTypes.TimeSpan:
                        // Like the number case, this expects at least one input format and reads
                        // only the first.
                        var tmpTimeSpanInputParams = FormatDefInputTimeSpanInfo.CreateFrom(this._converter.InputFormats[0].Parameters);
                        if (tmpTimeSpanInputParams.Format.IsNotNullOrWhiteSpace())
                        {
                            this.TimeSpanInputBox.SelectedValue = tmpTimeSpanInputParams.Format;
                        }

                        // Covers both a blank format, which skips the assignment above, and a unit
                        // code that is not in the list.
                        if (this.TimeSpanInputBox.SelectedIndex < 0)
                        {
                            this.TimeSpanInputBox.SelectedIndex = 0;
                        }

                        var tmpTimeSpanOutputParams = FormatDefOutputTimeSpanInfo.CreateFrom(this._converter.OutputFormat.Parameters);
                        this.TimeSpanOutputFormatBox.Text = tmpTimeSpanOutputParams.Format;
                        this.TimeSpanErrorHandlingBox.SelectedValue = this._converter.ErrorText;
                        if (this.TimeSpanErrorHandlingBox.SelectedIndex < 0)
                        {
                            this.TimeSpanErrorHandlingBox.SelectedIndex = 0;
                        }

                        this.SelectMenuItem(FormatConverterTypes.TimeSpan);
                        break;
                }
            }
            finally
            {
                // Cleared in finally, so an exception from a CreateFrom call does not leave
                // previews disabled for the rest of the dialog's life.
                this._updating = false;
            }

            // Called after the flag is cleared, because inside the try it would return at once.
            this.UpdatePreview();
        }

        /// <summary>
        /// Selects the first menu entry whose Type equals type. When none matches, as can happen in
        /// a menu limited by formatType, the selection is left unchanged.
        /// </summary>
        private void SelectMenuItem(FormatConverterTypes type)
        {
            foreach (var item in this.MenuListBox.Items)
            {
                var menuItem = item as EditFormatDialogMenuItem;
                if (menuItem != null)
                {
                    if (menuItem.Type == type)
                    {
                        this.MenuListBox.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// In WPF, handling a PreviewGotKeyboardFocus event cancels the focus change, so a focus
        /// move made while Enter is held does not land on the menu list.
        /// </summary>
        private void OnListBoxPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.KeyboardDevice.IsKeyDown(Key.Enter))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// A menu switch always loads the first predefined converter of the new type and shows only
        /// that type's panel. When not updating, InitializeTab then overwrites that panel's
        /// controls, so edits made before switching away are lost. With no predefined converter of
        /// a type, First throws InvalidOperationException.
        /// </summary>
        private void OnListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var menuItem = this.MenuListBox.SelectedItem as EditFormatDialogMenuItem;
            if (menuItem != null)
            {
                if (menuItem.Type == FormatConverterTypes.Number)
                {
                    this._converter = FormatConverter.DefaultConverters.NumberConverters.First();
                    this.NumberPanel.Visibility = Visibility.Visible;
                    this.DateTimePanel.Visibility = Visibility.Collapsed;
                    this.TimespanPanel.Visibility = Visibility.Collapsed;
                }
                else if (menuItem.Type == FormatConverterTypes.DateTime)
                {
                    this._converter = FormatConverter.DefaultConverters.DateTimeConverters.First();
                    this.NumberPanel.Visibility = Visibility.Collapsed;
                    this.DateTimePanel.Visibility = Visibility.Visible;
                    this.TimespanPanel.Visibility = Visibility.Collapsed;
                }
                else if (menuItem.Type == FormatConverterTypes.TimeSpan)
                {
                    this._converter = FormatConverter.DefaultConverters.TimeSpanConverters.First();
                    this.NumberPanel.Visibility = Visibility.Collapsed;
                    this.DateTimePanel.Visibility = Visibility.Collapsed;
                    this.TimespanPanel.Visibility = Visibility.Visible;
                }
            }
            // During InitializeTab the flag is set, so the reselection done by SelectMenuItem only
            // swaps _converter and does not reload the controls recursively.
            if (!this._updating)
            {
                this.InitializeTab();
            }
        }

        /// <summary>
        /// Each text edit re-renders the preview; edits made by code under _updating return early
        /// inside UpdatePreview.
        /// </summary>
        private void OnNumberTextChanged(object sender, TextChangedEventArgs e)
        {
            this.UpdatePreview();
        }
        private void OnDateTimeTextChanged(object sender, TextChangedEventArgs e)
        {
            this.UpdatePreview();

        }
        private void OnTimeSpanTextChanged(object sender, TextChangedEventArgs e)
        {
            this.UpdatePreview();
        }

        /// <summary>
        /// Keeps the two number separators distinct. When the new group separator equals the
        /// decimal separator, the decimal box flips to the other symbol instead of updating the
        /// preview. For example, with decimal "." and group set to ".", decimal becomes ","; when
        /// OnNumberDecimalSeparatorSelectionChanged then runs, it sees "," and "." and updates the
        /// preview. Nothing happens while the decimal box has no selection.
        /// </summary>
        private void OnNumberGroupSeparatorSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var decimalSeparator = this.NumberDecimalSeparatorBox.SelectedItem as string;
            if (decimalSeparator != null)
            {
                var groupSeparator = this.NumberGroupSeparatorBox.SelectedItem as string;
                if (groupSeparator == decimalSeparator && groupSeparator != string.Empty)
                {
                    this.NumberDecimalSeparatorBox.SelectedItem = (groupSeparator == ",") ? "." : ",";
                }
                else
                {
                    this.UpdatePreview();
                }
            }
        }

        /// <summary>
        /// Mirrors the group separator handler: a decimal separator equal to the non-empty group
        /// separator moves the group box to the other symbol, and that box's handler then updates
        /// the preview.
        /// </summary>
        private void OnNumberDecimalSeparatorSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var groupSeparator = this.NumberGroupSeparatorBox.SelectedItem as string;
            if (groupSeparator != null)
            {
                var decimalSeparator = this.NumberDecimalSeparatorBox.SelectedItem as string;
                if (decimalSeparator == groupSeparator && groupSeparator != string.Empty)
                {
                    this.NumberGroupSeparatorBox.SelectedItem = (decimalSeparator == ",") ? "." : ",";
                }
                else
                {
                    this.UpdatePreview();
                }
            }
        }

        /// <summary>
        /// A null IsChecked counts as checked, so the text box is disabled. Unchecking enables the
        /// box with a sample pattern and gives it focus. Checking clears the pattern, in line with
        /// AdjustAndCreateConverterFromDateTimeFormatData, which ignores the box while automatic
        /// detection is on.
        /// </summary>
        private void OnDateTimeDetectInputAutomaticallyBoxUnChecked(object sender, RoutedEventArgs e)
        {
            this.DateTimeInputFormatBox.IsEnabled = !(this.DateTimeDetectInputAutomaticallyBox.IsChecked ?? true);
            if (this.DateTimeInputFormatBox.IsEnabled)
            {
                this.DateTimeInputFormatBox.Text = "dd.MM.yyyy HH:mm:ss";
                this.DateTimeInputFormatBox.Focus();
            }
            else
            {
                this.DateTimeInputFormatBox.Text = string.Empty;
            }
        }

        private void OnDateTimeOutputLanguageTagBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.UpdatePreview();
        }

        private void OnNumberErrorHandlingBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void OnDateTimeErrorHandlingBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void OnTimeSpanErrorHandlingBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Builds the converter from the visible panel through TryRun with the same methods
        /// UpdatePreview uses, so the saved format is built the same way as the preview. Without a
        /// menu selection nothing happens and the dialog stays open.
        /// </summary>
        private void OnSaveButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                FormatConverter tmpConverter = null;
                var menuItem = this.MenuListBox.SelectedItem as EditFormatDialogMenuItem;
                if (menuItem != null)
                {
                    if (menuItem.Type == FormatConverterTypes.Number)
                    {
                        tmpConverter = this.AdjustAndCreateConverterFromNumberFormatData();
                    }
                    else if (menuItem.Type == FormatConverterTypes.DateTime)
                    {
                        tmpConverter = this.AdjustAndCreateConverterFromDateTimeFormatData();
                    }
                    else if (menuItem.Type == FormatConverterTypes.TimeSpan)
                    {
                        tmpConverter = this.AdjustAndCreateConverterFromTimeSpanFormatData();
                    }

                    // A null converter shows an error and returns before DialogResult is set, so
                    // the dialog stays open and SelectedFormat keeps its previous value.
                    if (tmpConverter == null)
                    {
                        MessageBoxHelper.ShowError(this, "Unable to create the converter.");
                        return;
                    }

                    // replace converter if converter already exists
                    FormatConverter findConverter;
                    // When a predefined converter has the same definition, that instance is used
                    // instead, so SelectedFormat receives the string that the predefined converter
                    // produces.
                    if (FormatConverter.DefaultConverters.ContainsDefinition(tmpConverter, out findConverter))
                    {
                        tmpConverter = findConverter;
                    }

                    this.SelectedFormat = tmpConverter.ToString();

                    // Setting DialogResult closes a window opened with ShowDialog, which then
                    // returns true.
                    this.DialogResult = true;
                }
            });
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            // ShowDialog returns false, and SelectedFormat is left untouched.
            this.DialogResult = false;
        }

        /// <summary>
        /// Returns at once while _updating is set. Otherwise it rebuilds a converter from the
        /// visible panel and renders a fixed sample. The AdjustAndCreate methods set the flag
        /// themselves, so their corrections to text boxes do not call back into this method.
        /// </summary>
        private void UpdatePreview()
        {
            if (this._updating)
            {
                return;
            }

            var menuItem = this.MenuListBox.SelectedItem as EditFormatDialogMenuItem;
            if (menuItem != null)
            {
                if (menuItem.Type == FormatConverterTypes.Number)
                {
                    var tmpConverter = this.AdjustAndCreateConverterFromNumberFormatData();
                    if (tmpConverter == null)
                    {
                        MessageBoxHelper.ShowError(this, "Unable to create the converter.");
                        return;
                    }
                    this.UpdatePreviewNumber(tmpConverter);
                }
                else if (menuItem.Type == FormatConverterTypes.DateTime)
                {
                    var tmpConverter = this.AdjustAndCreateConverterFromDateTimeFormatData();
                    if (tmpConverter == null)
                    {
                        MessageBoxHelper.ShowError(this, "Unable to create the converter.");
                        return;
                    }
                    this.UpdatePreviewDateTime(tmpConverter);
                }
                else if (menuItem.Type == FormatConverterTypes.TimeSpan)
                {
                    var tmpConverter = this.AdjustAndCreateConverterFromTimeSpanFormatData();
                    if (tmpConverter == null)
                    {
                        MessageBoxHelper.ShowError(this, "Unable to create the converter.");
                        return;
                    }
                    this.UpdatePreviewTimeSpan(tmpConverter);
                }
            }
        }

        /// <summary>
        /// The sample 1234567.89 has seven integer digits and a fraction, so both separators and
        /// the decimal digits appear. Any exception from Convert shows "Invalid format" instead of
        /// escaping from a change handler.
        /// </summary>
        private void UpdatePreviewNumber(FormatConverter converter)
        {
            try
            {
                this.PreviewText.Text = converter.Convert(1234567.89);
            }
            catch
            {
                this.PreviewText.Text = "Invalid format";
            }
        }

        /// <summary>
        /// Uses the current time, so the preview differs between calls even when the settings are
        /// unchanged.
        /// </summary>
        private void UpdatePreviewDateTime(FormatConverter converter)
        {
            try
            {
                this.PreviewText.Text = converter.Convert(DateTime.Now);
            }
            catch
            {
                this.PreviewText.Text = "Invalid format";
            }
        }

        /// <summary>
        /// 276696 seconds is 3 days, 4 hours, 51 minutes and 36 seconds, so every unit from days to
        /// seconds is non-zero in the preview.
        /// </summary>
        private void UpdatePreviewTimeSpan(FormatConverter converter)
        {
            try
            {
                this.PreviewText.Text = converter.Convert(TimeSpan.FromSeconds(276696));
            }
            catch
            {
                this.PreviewText.Text = "Invalid format";
            }
        }

        /// <summary>
        /// Reads the number panel, corrects invalid entries in place and passes the values to
        /// CreateCustomConverterForNumber. _updating stays set while text boxes are rewritten, so
        /// the resulting TextChanged events do not re-enter UpdatePreview.
        /// </summary>
        private FormatConverter AdjustAndCreateConverterFromNumberFormatData()
        {
            try
            {
                this._updating = true;

                // 2 is the fallback for text that is not a non-negative integer, and the box is
                // then rewritten to "2". For example, "-1" or "abc" becomes 2, "" becomes 0 and
                // "4" stays 4.
                int decimalDigits = 2;
                if (this.NumberDecimalDigitsBox.Text.IsNullOrWhiteSpace())
                {
                    decimalDigits = 0; // empty decimal digits defaults to 0
                }
                else
                {
                    int tmp;
                    if (!int.TryParse(this.NumberDecimalDigitsBox.Text, out tmp) || tmp < 0)
                    {
                        this.NumberDecimalDigitsBox.Text = decimalDigits.ToString();
                    }
                    else
                    {
                        decimalDigits = tmp;
                    }
                }

                // SelectedValue of a plain string list is the selected string. With nothing
                // selected, the decimal separator falls back to "," and the group separator to
                // ".". A remaining clash is resolved by giving the group separator the other
                // symbol.
                var decimalSeparator = this.NumberDecimalSeparatorBox.SelectedValue as string ?? ",";
                var groupSeparator = this.NumberGroupSeparatorBox.SelectedValue as string ?? ".";
                if (decimalSeparator == groupSeparator)
                {
                    groupSeparator = decimalSeparator == "," ? "." : ",";
                }

                // Empty text means a multiplier of 1, and unparsable text is replaced with "1" in
                // the box. double.TryParse uses the current culture, matching how InitializeTab
                // writes the value.
                double multiplier = 1;
                if (!this.NumberMultiplierBox.Text.IsNullOrWhiteSpace())
                {
                    double tmp;
                    if (!double.TryParse(this.NumberMultiplierBox.Text, out tmp))
                    {
                        this.NumberMultiplierBox.Text = multiplier.ToString();
                    }
                    else
                    {
                        multiplier = tmp;
                    }
                }

                var prefix = this.NumberPrefixBox.Text;
                var suffix = this.NumberSuffixBox.Text;
                var prefixNegativ = this.NumberPrefixNegativeTextBox.Text;
                var prefixPositiv = this.NumberPrefixPositiveTextBox.Text;
                // Stays null when nothing is selected and is passed on as is.
                var inputDecimalSeparator = (this.NumberInputDecimalSeparatorBox.SelectedValue as string);
                var showDecimalDigits = this.NumberShowDecimalDigitsForIntegerBox.IsChecked.GetValueOrDefault();
                // "N/A" is the fallback error text when no error-handling entry is selected; the
                // date/time and time span builders apply the same rule.
                var errorHandlingValue = this.NumberErrorHandlingBox.SelectedValue as string ?? "N/A";

                return FormatConverter.CreateCustomConverterForNumber(inputDecimalSeparator, multiplier, decimalSeparator, groupSeparator, decimalDigits,
                    prefix, suffix, prefixNegativ, prefixPositiv, showDecimalDigits, errorHandlingValue);
            }
            finally
            {
                this._updating = false;
            }
        }

        /// <summary>
        /// Reads the date/time panel. Blank output text becomes the empty string, and the input
        /// pattern is sent only when automatic detection is off and the pattern is not blank;
        /// otherwise an empty input format is sent.
        /// </summary>
        private FormatConverter AdjustAndCreateConverterFromDateTimeFormatData()
        {
            try
            {
                this._updating = true;

                var outputFormat = string.Empty;
                if (this.DateTimeOutputFormatBox.Text.IsNotNullOrWhiteSpace())
                {
                    outputFormat = this.DateTimeOutputFormatBox.Text;
                }

                var outputLanguageTag = this.DateTimeOutputLanguageTagBox.SelectedValue as string ?? string.Empty;

                var inputFormat = string.Empty;
                // GetValueOrDefault(true) treats an undetermined check box as checked, matching
                // the handler that disables the input box in that state.
                if (this.DateTimeDetectInputAutomaticallyBox.IsChecked.GetValueOrDefault(true) == false
                    && this.DateTimeInputFormatBox.Text.IsNotNullOrWhiteSpace())
                {
                    inputFormat = this.DateTimeInputFormatBox.Text;
                }

                var errorHandlingValue = this.DateTimeErrorHandlingBox.SelectedValue as string ?? "N/A";

                return FormatConverter.CreateCustomConverterForDateTime(inputFormat, outputFormat, outputLanguageTag,
                    errorHandlingValue);
            }
            finally
            {
                this._updating = false;
            }
        }

        /// <summary>
        /// Blank output text becomes the empty string. With no unit selected, "xd" is used, which
        /// is the first unit in the constructor's list.
        /// </summary>
        private FormatConverter AdjustAndCreateConverterFromTimeSpanFormatData()
        {
            try
            {
                this._updating = true;

                string outputFormat = string.Empty;
                if (this.TimeSpanOutputFormatBox.Text.IsNotNullOrWhiteSpace())
                {
                    outputFormat = this.TimeSpanOutputFormatBox.Text;
                }

                var inputFormat = this.TimeSpanInputBox.SelectedValue as string ?? "xd";
                var errorHandlingValue = this.TimeSpanErrorHandlingBox.SelectedValue as string ?? "N/A";

                return FormatConverter.CreateCustomConverterForTimeSpan(inputFormat, outputFormat, errorHandlingValue);
            }
            finally
            {
                this._updating = false;
            }
        }
    }
}
