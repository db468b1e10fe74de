/*
 * Boolean editor for a chart's time-axis flag that refuses to turn it on while the chart holds
 * series of a type not in the allowed list. The checkbox is filled from Value on load. The
 * checkbox handler checks every SfChartSeriesInfo in ChartSeries, then either writes the new state
 * to Value or reverts the checkbox and warns.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for TimeAxisPropertyEditor.xaml
    /// </summary>
    public partial class TimeAxisPropertyEditor : TrueFalsePropertyEditor
    {
        /// <summary>
        /// Matched by exact runtime type, so subclasses of SfChartLineSeriesInfo are not accepted.
        /// </summary>
        private static List<Type> _allowedSeriesTypes = new List<Type>() { typeof(SfChartLineSeriesInfo) };

        /// <summary>
        /// Set while the handler runs, so resetting IsChecked below cannot re-enter the validation.
        /// </summary>
        private bool _updating;

        public TimeAxisPropertyEditor()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(this.OnLoaded);
        }

        /// <summary>
        /// A null or empty collection skips the series check, and the flag can then be turned on
        /// freely.
        /// </summary>
        internal ObservableCollection<InfoObject> ChartSeries { get; set; }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.InputCheckBox.IsChecked = new bool?(this.Value);
        }

        private void OnInputCheckBoxUnChecked(object sender, RoutedEventArgs e)
        {
            if (this._updating)
                return;
            this._updating = true;
            try
            {
                // Only turning the flag on is validated; unchecking is always written to Value.
                bool isChecked = this.InputCheckBox.IsChecked.GetValueOrDefault();
                bool allSeriesAllowed = true;
                if (isChecked && this.ChartSeries != null && this.ChartSeries.Count > 0)
                {
                    // OfType ignores items that are not SfChartSeriesInfo, so they never block the
                    // time axis.
                    using (IEnumerator<SfChartSeriesInfo> enumerator = this.ChartSeries.OfType<SfChartSeriesInfo>().GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            if (!TimeAxisPropertyEditor._allowedSeriesTypes.Contains(enumerator.Current.GetType()))
                            {
                                allSeriesAllowed = false;
                                break;
                            }
                        }
                    }
                }
                if (allSeriesAllowed)
                {
                    this.Value = isChecked;
                }
                else
                {
                    // The checkbox is reverted and Value keeps its previous state.
                    this.InputCheckBox.IsChecked = new bool?(false);
                    MessageBoxHelper.ShowWarning(Window.GetWindow(this), ResourcesHelper.GetValue("TimeAxisPropertyEditor_NotPossibleToSetTimeAxis"));
                }
            }
            finally
            {
                // Cleared in finally so a failure while showing the warning does not leave the
                // editor blocked.
                this._updating = false;
            }
        }
    }
}
