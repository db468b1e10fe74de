/*
 * Edits the reload state and interval of one resource through a combo box and a text box.
 * Assigning InnerResource runs LoadElement, which adds Invalidation and Interval to the combo box
 * for reloadable resources and selects the resource's state. Edits in either control end in
 * SetReloadInterval, which writes the selected state and the interval, 0 under Invalidation, back
 * to the resource; there is no guard, so loading a resource also writes back through these paths.
 * The ReloadInterval setter keeps the text box in step with the property.
 */
using Obdenix.Common;
using Obdenix.Common.DataReload;
using System;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for ResourceReloadIndicator.xaml
    /// </summary>
    public partial class ResourceReloadIndicator
    {
        /// <summary>
        /// Default interval as text, used as the starting value, as the fallback for null text and
        /// in place of "0" when Interval is chosen.
        /// </summary>
        private const string _defaultReloadInterval = "90";

        /// <summary>
        /// Contains the ResourceInfo
        /// </summary>
        private ResourceInfo _resource;

        /// <summary>
        /// Gets or sets whether the header is visible
        /// </summary>
        public Visibility HeaderVisibility
        {
            get => (Visibility)GetValue(HeaderVisibilityProperty);
            set => SetValue(HeaderVisibilityProperty, value);
        }

        /// <summary>
        /// Gets or sets the current reload interval
        /// </summary>
        public int ReloadInterval
        {
            get => (int)GetValue(ReloadIntervalProperty);
            private set
            {
                // The text box is rewritten only when its text differs, so a change that came from
                // typing, such as "45", finds equal text and does not loop back into the
                // TextChanged handler; SetReloadInterval then stores the value on the resource.
                SetValue(ReloadIntervalProperty, value);

                var val = value.ToString();
                if (ReloadIntervalTextBox != null && !ReloadIntervalTextBox.Text.Equals(val, StringComparison.InvariantCulture))
                {
                    ReloadIntervalTextBox.Text = val;
                }

                SetReloadInterval();
            }
        }

        /// <summary>
        /// Handles the TextChanged event of the ReloadIntervalTextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="TextChangedEventArgs"/> instance containing the event data.</param>
        private void OnReloadIntervalTextBoxTextChanged(object sender, TextChangedEventArgs args)
        {
            this.TryRun(() =>
            {
                if (sender.Equals(this.ReloadIntervalTextBox))
                {
                    // Text that does not parse, such as "abc", leaves ReloadInterval unchanged, so
                    // nothing is written to the resource.
                    if (int.TryParse(this.ReloadIntervalTextBox.Text?.Replace(",", ".") ?? _defaultReloadInterval,
                            out var val))
                    {
                        this.ReloadInterval = val;
                    }
                }
            });
        }

        /// <summary>
        /// Contains the inner ResourceInfo
        /// </summary>
        internal ResourceInfo InnerResource
        {
            get => (ResourceInfo)GetValue(InnerElementProperty);
            set
            {
                SetValue(InnerElementProperty, value);
                LoadElement();
            }
        }

        /// <summary>
        /// Gets or sets the ResourceInfo
        /// </summary>
        internal ResourceInfo Resource
        {
            get => this._resource;
            set
            {
                this._resource = value;
                LoadElement();
            }
        }

        public static readonly DependencyProperty HeaderVisibilityProperty = DependencyProperty.Register(
            "HeaderVisibility", typeof(Visibility), typeof(ResourceReloadIndicator));

        public static readonly DependencyProperty ReloadIntervalProperty = DependencyProperty.Register(
            "ReloadInterval", typeof(int), typeof(ResourceReloadIndicator));

        public static readonly DependencyProperty InnerElementProperty = DependencyProperty.Register(
            "InnerResource", typeof(ResourceInfo), typeof(ResourceReloadIndicator));

        public ResourceReloadIndicator()
        {
            InitializeComponent();
            // InnerResource is still null here, so the SetReloadInterval call made by the setter
            // writes nothing.
            this.ReloadInterval = int.Parse(_defaultReloadInterval);
        }

        ///<summary>Handles the Loaded event of the ResourceReloadIndicatorControl control.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            this.TryRun(() => { });
        }

        private void OnReloadStateComboBoxSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            this.TryRun(() =>
            {
                // The new state is taken from the event's added items, not from SelectedItem; a
                // change that only removes a selection yields the enum's default value.
                var reloadState = (args.AddedItems.Count > 0 ? args.AddedItems?[0] as ReloadState? : null)
                    .GetValueOrDefault();
                this.UpdateReloadStateUi(reloadState);
                this.SetReloadInterval();
            });
        }

        private void UpdateReloadStateUi(ReloadState reloadState)
        {
            this.ReloadIntervalStackPanel.Visibility = Visibility.Collapsed;
            if (reloadState != ReloadState.Interval)
            {
                return;
            }

            // A "0" in the box, as loaded for an interval of 0, is replaced with the default,
            // which raises TextChanged and sets ReloadInterval to 90.
            if (this.ReloadIntervalTextBox.Text.Equals("0", StringComparison.InvariantCulture))
            {
                this.ReloadIntervalTextBox.Text = _defaultReloadInterval;
            }

            this.ReloadIntervalStackPanel.Visibility = Visibility.Visible;
        }

        private void LoadElement()
        {
            // Without a resource the selection and every item are cleared.
            if (InnerResource == null)
            {
                this.ReloadStateComboBox.SelectedItem = null;
                this.ReloadStateComboBox.Items.Clear();
                return;
            }

            if (InnerResource is ReloadableResourceInfo resourceWithReloadState)
            {
                // The interval is captured first because selecting a state and assigning
                // ReloadInterval both run SetReloadInterval, which can overwrite the resource's
                // interval, with 0 when Invalidation is selected.
                var reloadInterval = resourceWithReloadState.ReloadInterval;
                this.ReloadStateComboBox.SelectedItem = resourceWithReloadState.ReloadState;

                // The Contains checks keep repeated loads from adding the same state twice.
                if (!this.ReloadStateComboBox.Items.Contains(ReloadState.Invalidation))
                {
                    this.ReloadStateComboBox.Items.Add(ReloadState.Invalidation);
                }

                this.ReloadInterval = reloadInterval;
                if (!this.ReloadStateComboBox.Items.Contains(ReloadState.Interval))
                {
                    this.ReloadStateComboBox.Items.Add(ReloadState.Interval);
                }

                // A state of None is mapped from the interval: 0 selects Invalidation and anything
                // else, for example 60, selects Interval; any other state is selected as stored.
                this.ReloadStateComboBox.SelectedItem = resourceWithReloadState.ReloadState == ReloadState.None
                    ? (reloadInterval == 0 ? ReloadState.Invalidation : ReloadState.Interval)
                    : resourceWithReloadState.ReloadState;
            }
            else
            {
                // A non-reloadable resource loses both timer options.
                this.ReloadStateComboBox.Items.Remove(ReloadState.Interval);
                this.ReloadStateComboBox.Items.Remove(ReloadState.Invalidation);
            }
        }

        private void SetReloadInterval()
        {
            var reloadState = (this.ReloadStateComboBox.SelectedItem as ReloadState? ?? ReloadState.None);
            // Invalidation stores an interval of 0; every other state stores the current
            // ReloadInterval.
            if (!int.TryParse(reloadState == ReloadState.Invalidation ? "0" : this.ReloadInterval.ToString(), out var val))
            {
                MessageBoxHelper.Show(this.GetParentOfBaseType<Window>(),
                    ResourcesHelper.GetValue("_General_ReloadIntervalIsNotValid_"));
                return;
            }

            // Interval and state are written together, so the resource gets the interval that
            // matches the selected state.
            if (InnerResource is ReloadableResourceInfo resourceWithReloadState)
            {
                resourceWithReloadState.ReloadInterval = val;
                resourceWithReloadState.ReloadState = reloadState;
            }
        }
    }
}
