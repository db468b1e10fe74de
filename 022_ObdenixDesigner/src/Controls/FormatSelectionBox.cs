/*
 * A templated picker that keeps the Format string property and a combo box of predefined format
 * converters in sync, and offers a dialog for editing the format freely. One static list of
 * converters is built once and filtered by FormatType into each instance's UsableConverters, which
 * feeds the combo box. When Format changes, it is parsed and the matching row is selected; a
 * format with no matching row gets a single extra row named "CUSTOMDEF". When the selection or the
 * dialog changes the format, Format is written back and the bubbling Updated event is raised.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    internal class FormatSelectionBox : Obdenix.Controls.TemplateControl, INotifyPropertyChanged
    {
        #region [====== Events ======]

        /// <summary>
        /// Bubbles up the element tree, so a parent can handle it for any picker inside it.
        /// </summary>
        public static readonly RoutedEvent UpdatedEvent = EventManager.RegisterRoutedEvent(
            "Updated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FormatSelectionBox));

        public event RoutedEventHandler Updated
        {
            add { this.AddHandler(UpdatedEvent, value); }
            remove { this.RemoveHandler(UpdatedEvent, value); }
        }

        #endregion

        #region [====== Variables ======]

        /// <summary>
        /// Shared by all instances and filled once in the static constructor, with the "-" none
        /// entry first.
        /// </summary>
        static readonly ObservableCollection<FormatConverter> _converters;

        /// <summary>
        /// The last parsed custom converter that was not empty; the selection handler uses it to
        /// rebuild the format string when the custom row is chosen.
        /// </summary>
        private FormatConverter _customConverter;
        public ObservableCollection<FormatConverter> UsableConverters
        {
            get => _usableConverters;
            set
            {
                _usableConverters = value;
                this.OnPropertyChanged(nameof(UsableConverters));
            }
        } ObservableCollection<FormatConverter> _usableConverters = new ObservableCollection<FormatConverter>();

        protected ComboBox FormatComboBox { get; set; }

        protected Button OpenDialogButton { get; set; }

        #endregion

        #region [====== Constructor ======]

        static FormatSelectionBox()
        {
            // Format defaults to an empty string, and each change goes through OnFormatChanged.
            FormatSelectionBox.FormatProperty = DependencyProperty.Register(
                "Format", typeof(string), typeof(FormatSelectionBox),
                new PropertyMetadata(string.Empty, FormatSelectionBox.OnFormatPropertyChanged));

            // FormatType is read only when the template is initialized, so changing it later does
            // not filter the list again.
            FormatSelectionBox.FormatTypeProperty = DependencyProperty.Register(
                "FormatType", typeof(FormatSelectionTypes), typeof(FormatSelectionBox),
                new PropertyMetadata(FormatSelectionTypes.All));

            FormatSelectionBox.DialogWindowProperty = DependencyProperty.Register(
                "DialogWindow", typeof(Window), typeof(FormatSelectionBox),
                new PropertyMetadata(null));

            // Makes the control look up its default style by its own type, which is where the
            // FormatComboBox and OpenDialogButton template parts come from.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(FormatSelectionBox), new FrameworkPropertyMetadata(typeof(FormatSelectionBox)));

            // Union drops any converter that counts as equal to one already listed, and keeps the
            // first-seen order. The none entry, the number, date/time and time span converters
            // therefore keep that order, with "-" at index 0.
            _converters = new ObservableCollection<FormatConverter>(
                new FormatConverter[]
                {
                    new FormatConverter(FormatConverterTypes.Number)
                    {
                        Name = "-", DisplayName =
                            ResourcesHelper.GetValue("_General_NoneFormat")
                    }
                }.Union(FormatConverter.DefaultConverters.NumberConverters).Union(
                    FormatConverter.DefaultConverters.DateTimeConverters).Union(
                    FormatConverter.DefaultConverters.TimeSpanConverters));
        }

        #endregion

        #region [====== Methods ======]

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            // The as casts give null if a part is missing or has another type, and the lines below
            // then throw.
            this.FormatComboBox = this.GetTemplateChild("FormatComboBox") as ComboBox;
            this.OpenDialogButton = this.GetTemplateChild("OpenDialogButton") as Button;

            this.FormatComboBox.DisplayMemberPath = "DisplayName";
            this.FormatComboBox.SelectedValuePath = "Name";

            // Each instance gets its own filtered copy, so custom rows added later never reach the
            // shared static list.
            foreach (var converter in this.CreateConverterList())
            {
                this.UsableConverters.Add(converter);
            }

            this.FormatComboBox.SetBinding(ItemsControl.ItemsSourceProperty,
                new System.Windows.Data.Binding { Source = this.UsableConverters });

            // Selects the "-" entry before the handler is attached. This stops the initial
            // selection from writing an empty Format over a value that may already be set.
            this.FormatComboBox.SelectedIndex = 0;
            this.FormatComboBox.SelectionChanged += this.OnFormatComboBoxSelectionChanged;

            this.OpenDialogButton.Click += this.OnOpenDialogButtonClick;
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            // UpdateFormatComboBox does nothing until the template is applied, so this reapplies
            // the current Format and lets a value set earlier appear in the combo box.
            this.UpdateFormat(this.Format);
        }

        protected virtual void UpdateFormat(string format)
        {
            FormatConverter converter;

            // A format that is empty or fails to parse is passed on as null, and null selects
            // index 0, the "-" entry.
            if (!format.IsNullOrEmpty() && FormatConverter.TryParse(format, out converter))
            {
                this.UpdateFormatComboBox(converter);
            }
            else
            {
                this.UpdateFormatComboBox(null!);
            }
        }

        protected virtual void UpdateFormatComboBox(FormatConverter converter)
        {
            // Before the template is applied there is no combo box, so the call is ignored.
            if (this.TemplateApplied)
            {
                var selectedIndex = 0;

                if (converter != null)
                {
                    // Only a non-empty custom converter is remembered for the selection handler.
                    if (converter.IsCustom && !converter.IsEmpty)
                    {
                        _customConverter = converter;
                    }

                    // Looks up the converter's Name among the current rows without regard to case;
                    // -1 means no row matches.
                    selectedIndex = new FormatConverterCollection(this.UsableConverters)
                        .IndexOf(converter.Name, ignoreCase: true);

                    if (selectedIndex == -1)
                    {
                        // Only the first rename stores the converter's original name in Tag. A
                        // converter that is already named CUSTOMDEF keeps its earlier Tag.
                        if (!converter.Name.Equals("CUSTOMDEF"))
                        {
                            converter.Tag = converter.Name;
                        }

                        converter.Name = "CUSTOMDEF";
                        converter.DisplayName = "Custom Format";
                        // Keeps at most one custom row: any old one is removed before the new one
                        // is appended.
                        this.RemoveCustomRows();
                        this.UsableConverters.Add(converter);

                        // Setting Format goes back through OnFormatChanged and UpdateFormat, so
                        // the format is applied again in its rewritten form.
                        this.Format = converter.ToString();
                        // The custom row was just appended, so it is the last index.
                        selectedIndex = this.UsableConverters.Count - 1;
                    }
                }

                // Skips setting the index when it is unchanged, which avoids a needless
                // SelectionChanged.
                if (this.FormatComboBox.SelectedIndex != selectedIndex)
                {
                    this.FormatComboBox.SelectedIndex = selectedIndex;
                }
            }
        }
        #endregion

        #region [====== Dependency Properties ======]

        public static readonly DependencyProperty FormatProperty;

        public string Format
        {
            get { return (string)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        private static void OnFormatPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FormatSelectionBox)d).OnFormatChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnFormatChanged(string oldValue, string newValue)
        {
            // Null is turned into an empty string. That set calls back into this method, and ""
            // then selects the "-" entry.
            if (newValue == null)
            {
                this.Format = string.Empty;
            }
            else
            {
                this.UpdateFormat(newValue);
            }
        }

        public static readonly DependencyProperty FormatTypeProperty;

        public FormatSelectionTypes FormatType
        {
            get { return (FormatSelectionTypes)GetValue(FormatTypeProperty); }
            set { SetValue(FormatTypeProperty, value); }
        }

        public static readonly DependencyProperty DialogWindowProperty;
        public Window DialogWindow
        {
            get { return (Window)GetValue(DialogWindowProperty); }
            set { SetValue(DialogWindowProperty, value); }
        }

        #endregion

        #region [====== Event Handles ======]

        protected virtual void OnFormatComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var removeCustom = false;
            // A null selection, for example while rows are being removed, falls through to the
            // else branch.
            if (this.FormatComboBox.SelectedItem is FormatConverter converter)
            {
                // Choosing any built-in row drops the remembered custom converter.
                if (!converter.IsCustom)
                {
                    _customConverter = null!;
                    removeCustom = true;
                }

                var format = string.Empty;

                // The remembered custom converter was renamed to CUSTOMDEF when its row was added,
                // so this name check matches exactly that row.
                if (_customConverter != null && converter.Name.Equals(_customConverter.Name))
                {
                    format = _customConverter.ToString();
                }
                else if (converter.Name != "-")
                {
                    format = converter.ToString();
                }

                // Format is set, and Updated raised, only when the string actually changes, so
                // selecting the same format again is silent.
                if (this.Format != format)
                {
                    this.Format = format;
                    this.RaiseEvent(new RoutedEventArgs(FormatSelectionBox.UpdatedEvent));
                }
            }
            else
            {
                removeCustom = true;
            }

            if (removeCustom)
            {
                // This removes "CUSTOMDEF" from UsableConverters.
                this.RemoveCustomRows();
            }
        }

        private void RemoveCustomRows()
        {
            // ToList takes a snapshot first, because removing items while the Where query is still
            // enumerating the collection would throw.
            foreach (var custom in this.UsableConverters.Where(c => c.Name == "CUSTOMDEF").ToList())
            {
                this.UsableConverters.Remove(custom);
            }
        }

        protected virtual void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).TryRunWithDispatcher(() =>
            {
                var format = this.Format;

                // An empty or whitespace format starts the dialog from the first default
                // converter's string instead.
                if (format.IsNullOrWhiteSpace())
                {
                    format = FormatConverter.DefaultConverters[0].ToString();
                }

                // The owner is the configured DialogWindow, or MainWindow.Current when none is
                // set.
                var dialog = new EditFormatDialog(format, this.FormatType) { Owner = this.DialogWindow ?? MainWindow.Current };

                // A null dialog result counts as false, so closing the dialog without confirming
                // leaves Format as it was.
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    this.Format = dialog.SelectedFormat;
                    // Unlike the selection handler, this raises Updated even when the confirmed
                    // format equals the old one.
                    this.RaiseEvent(new RoutedEventArgs(FormatSelectionBox.UpdatedEvent));
                }
            });
        }

        #endregion

        #region [====== Non-XAML ======]

        /// <summary>
        /// Every filter keeps the "-" entry, and Where keeps source order, so index 0 is the none
        /// entry in every list. For example, FormatType.DateTime gives "-" followed by the
        /// date/time converters.
        /// </summary>
        private IEnumerable<FormatConverter> CreateConverterList()
        {
            IEnumerable<FormatConverter> converters = null;

            if (this.FormatType == FormatSelectionTypes.Number)
            {
                converters = _converters.Where(c => c.Type == FormatConverterTypes.Number || c.Name == "-");
            }
            else if (this.FormatType == FormatSelectionTypes.DateTime)
            {
                converters = _converters.Where(c => c.Type == FormatConverterTypes.DateTime || c.Name == "-");
            }
            else if (this.FormatType == FormatSelectionTypes.TimeSpan)
            {
                converters = _converters.Where(c => c.Type == FormatConverterTypes.TimeSpan || c.Name == "-");
            }
            else if (this.FormatType == FormatSelectionTypes.NumberAndTimeSpan)
            {
                converters = _converters.Where(
                    c => c.Type == FormatConverterTypes.Number || c.Type == FormatConverterTypes.TimeSpan || c.Name == "-");
            }
            else if (this.FormatType == FormatSelectionTypes.DateTimeAndTimeSpan)
            {
                converters = _converters.Where(
                    c => c.Type == FormatConverterTypes.DateTime || c.Type == FormatConverterTypes.TimeSpan || c.Name == "-");
            }
            else
            {
                // FormatSelectionTypes.All, and any value not listed above, gets the full list.
                converters = _converters;
            }

            return converters;
        }

        #endregion

        #region [====== INotifyPropertyChanged ======]

        /// <summary>
        /// Raised only by the UsableConverters setter.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
