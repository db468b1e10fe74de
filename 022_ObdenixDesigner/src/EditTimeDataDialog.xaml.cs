/*
 * Lets the user create or edit a time data element: a format, a time zone and an optional time
 * delta. The constructor fills the time zone list with a default entry first, loads an existing
 * element into the controls, and binds the delta grid to one six-value array. OK checks the name,
 * name uniqueness and format, then writes the values straight into Element. Each failed check
 * shows a message and keeps the dialog open.
 */
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for EditTimeDataDialog.xaml
    /// </summary>
    public partial class EditTimeDataDialog : ObdenixWindow
    {
        #region Helper class
        /// <summary>
        /// Item shape for the time zone combo box: ID is the stored value and DisplayName is the
        /// shown text.
        /// </summary>
        public class TimeZoneBinding
        {
            public string ID { get; set; }
            public string DisplayName { get; set; }
        }
        #endregion

        #region Fields
        /// <summary>
        /// One row of six integers bound to DeltaTimeGrid. The list wrapper lets the grid show the
        /// array as a single item.
        /// </summary>
        private readonly List<int[]> _deltaTime = new List<int[]> { new int[6] };
        #endregion
        #region Properties

        internal bool Editing { get; private set; }
        internal TimeElementInfo Element { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Create mode passes null to the main constructor.
        /// </summary>
        internal EditTimeDataDialog()
            : this(null)
        {
        }

        internal EditTimeDataDialog(TimeElementInfo element)
        {
            // All of construction runs inside TryRun, including parsing the stored delta.
            this.TryRun(() =>
            {
                InitializeComponent();

                var systemTimeZones = TimeZoneInfo.GetSystemTimeZones().Select(i => new TimeZoneBinding { ID = i.Id, DisplayName = i.DisplayName }).ToList();
                // The "Obdenix" entry at index 0 is the default. It is selected whenever the
                // stored zone is not among the system zones.
                systemTimeZones.Insert(0, new TimeZoneBinding { ID = "Obdenix", DisplayName = ResourcesHelper.GetValue("_General_Default_1") });
                TimezoneComboBox.ItemsSource = systemTimeZones;
                TimezoneComboBox.SelectedIndex = 0;

                if (element == null)
                {
                    Element = new TimeElementInfo();
                    if (Element.Timezone.IsNotNullOrWhiteSpace())
                        Element.Timezone = "Obdenix";
                }
                else
                {
                    LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "EditTimeDataDialog_EditTimeData");
                    Editing = true;
                    // Element is the caller's object; its fields are written only in
                    // OnOKButtonClick.
                    Element = element;

                    // Matches on exact ID. With no match the default entry at index 0 stays
                    // selected.
                    var selectedTimeZone = systemTimeZones.FirstOrDefault(i => i.ID.Equals(Element.Timezone));
                    if (selectedTimeZone == null)
                    {
                        TimezoneComboBox.SelectedIndex = 0;
                    }
                    else
                    {
                        TimezoneComboBox.SelectedItem = selectedTimeZone;
                    }

                    NameTextBox.Text = Element.Name;
                    NameTextBox.IsReadOnly = true;

                    TimeFormatComboBox.Text = Element.TimeFormat;

                    // The stored delta is semicolon-separated integers, so "0;0;1;0;0;0" becomes
                    // [0,0,1,0,0,0]. int.Parse throws on any non-numeric part.
                    _deltaTime[0] = Element.TimeDelta.Split(';').Select(e => int.Parse(e)).ToArray();

                    // The checkbox is checked and the grid enabled only when some delta value is
                    // nonzero.
                    if (_deltaTime[0].Any(e => e != 0))
                    {
                        AddTimeCheckBox.IsChecked = true;
                        DeltaTimeGrid.IsEnabled = AddTimeCheckBox.IsChecked.Value;
                    }

                }
                // Suggested formats. On OK the format used is whatever TimeFormatComboBox.Text
                // holds.
                TimeFormatComboBox.Items.Add("yyyyMMdd");
                TimeFormatComboBox.Items.Add("yyyyMMddHHmm");
                TimeFormatComboBox.Items.Add("yyyyMMddHHmmss");
                TimeFormatComboBox.Items.Add("HHmm");
                TimeFormatComboBox.Items.Add("HHmmss");
                TimeFormatComboBox.Items.Add("HH:mm:ss dd.MM.yyyy");
                TimeFormatComboBox.Items.Add("dd.MM.yyyy");
                TimeFormatComboBox.Items.Add("MM/dd/yyyy");
                TimeFormatComboBox.Items.Add("yyyyMMdd");
                TimeFormatComboBox.Items.Add("dd.MM.yyyy HH:mm:ss");
                TimeFormatComboBox.Items.Add("MM/dd/yyyy hh:mm:ss tt");
                TimeFormatComboBox.Items.Add("HH:mm");
                TimeFormatComboBox.Items.Add("HH:mm:ss");
                TimeFormatComboBox.Items.Add("hh:mm ttt");
                TimeFormatComboBox.Items.Add("hh:mm:ss tt");
                TimeFormatComboBox.Focus();

                DeltaTimeGrid.ItemsSource = _deltaTime;
            });

        }

        #endregion

        #region Eventhandlers

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (!ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out var cleanedName))
                {
                    MessageBoxHelper.Show(this, NameTextBox.Text.Trim().Length < 2
                        ? ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_AtLeastTwoDigitsAreRequired_Pleas")
                        : ResourcesHelper.GetValue("General_YouAreUsingAnInvalidDataSourceName_PleaseUseOnlyLettersAndNu"));
                    return;
                }

                NameTextBox.Text = cleanedName;

                var data = ObdenixProject.Package.Data;

                // The duplicate-name check runs only in create mode; the name box is read-only
                // when editing.
                if (!Editing && data.Elements[NameTextBox.Text] != null)
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheDefinedObjectNameIsAlreadyDefined_"));
                    return;
                }

                if (TimeFormatComboBox.Text.IsNullOrWhiteSpace())
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditTimeDataDialog_SpecifyFormat"));
                    return;
                }

                string tmp;

                try
                {
                    // Checks the format by applying it to the current time. A format that throws
                    // is rejected, and the formatted text becomes the element's Value.
                    tmp = DateTime.Now.ToString(TimeFormatComboBox.Text);
                }
                catch
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditTimeDataDialog_FormatIsNotValid_"));
                    return;
                }

                Element.Value = tmp;
                Element.TimeFormat = TimeFormatComboBox.Text;
                // This is the ID of the selected entry, so the default entry is stored as
                // "Obdenix".
                Element.Timezone = TimezoneComboBox.SelectedValue as string;
                Element.Name = NameTextBox.Text;

                if (AddTimeCheckBox.IsChecked.Value)
                {
                    // Joins the six grid values, so [0,0,1,0,0,0] gives "0;0;1;0;0;0".
                    Element.TimeDelta = string.Join(";", _deltaTime[0].Select(t => t.ToString()));
                }
                else
                {
                    // When unchecked, stores six zeros ("0;0;0;0;0;0") whatever the grid holds.
                    Element.TimeDelta = String.Format("{0};{0};{0};{0};{0};{0}", 0);
                }

                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void AddTimeCheckBox_Click(object sender, RoutedEventArgs e)
        {
            DeltaTimeGrid.IsEnabled = AddTimeCheckBox.IsChecked.Value;
        }

        private void DeltaTimeGrid_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clears the grid selection when focus leaves the grid.
            this.DeltaTimeGrid.SelectedItem = null;
        }

        #endregion
    }
}
