/*
 * Shows and edits the reload settings of one list element: whether it is enabled, its reload
 * state, an interval for the Interval state, the sources text for Source reloading, and its flow
 * usage. SetElement stores the element, resets a Data-package element to Stopped unless it is
 * Stopped, Push or Manual, and calls Update, which rebuilds the offered states and panels from the
 * element. Update raises _updates for its whole run so the handlers, which write user edits back
 * to the element, ignore its own changes. The manage-flows dialog can change the stored state,
 * after which Update runs again in the saved push-only mode.
 */
using Obdenix.Common;
using Obdenix.Common.DataReload;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for ReloadIndicator.xaml
    /// </summary>
    public partial class ReloadIndicator
    {
        /// <summary>
        /// Contains the ListElementInfo
        /// </summary>
        private ListElementInfo _element;

        /// <summary>
        /// Push-only mode from the last Update call, kept so that OpenManageFlowsDialog can rebuild
        /// the controls in the same mode.
        /// </summary>
        private bool _pushOnly;

        /// <summary>
        /// Indicates whether we are updating the UI or reacting to a user change
        /// </summary>
        private bool _updates;

        /// <summary>
        /// contains the last valid reloadint interval value entered by the user or the last reload interval that was loaded
        /// </summary>
        private string _lastReloadIntervalText;

        /// <summary>
        /// Gets or sets whether the header is visible
        /// </summary>
        public Visibility HeaderVisibility
        {
            get => (Visibility)GetValue(HeaderVisibilityProperty);
            set => SetValue(HeaderVisibilityProperty, value);
        }

        /// <summary>
        /// Gets or sets whether this element has subscription rights for ObdenixHub.
        /// </summary>
        public bool HasSubscription
        {
            get => _hasSubscription;
            set => _hasSubscription = value;
        }

        /// <summary>
        /// Gets or sets the text of the sources
        /// </summary>
        public string SourcesText
        {
            get => (string)GetValue(SourcesTextProperty);
            set => SetValue(SourcesTextProperty, value);
        }

        /// <summary>
        /// Gets or sets the short text of the sources
        /// </summary>
        public string SourcesTextShort
        {
            get => (string)GetValue(SourcesTextShortProperty);
            set => SetValue(SourcesTextShortProperty, value);
        }

        /// <summary>
        /// Gets or sets whether to show the sources
        /// </summary>
        public Visibility SourcesVisibility
        {
            get => (Visibility)GetValue(SourcesVisibilityProperty);
            set => SetValue(SourcesVisibilityProperty, value);
        }

        /// <summary>
        /// Backed by the <see cref="HeaderVisibility"/> property
        /// </summary>
        public static readonly DependencyProperty HeaderVisibilityProperty = DependencyProperty.Register(
            "HeaderVisibility", typeof(Visibility), typeof(ReloadIndicator),
            new FrameworkPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Backing store for the <see cref="HasSubscription"/> property
        /// </summary>
        private bool _hasSubscription;

        #region SourcesText

        /// <summary>
        /// Gets or sets the collection that is being displayed, the sources.
        /// </summary>
        public static readonly DependencyProperty SourcesTextProperty = DependencyProperty.Register("SourcesText",
            typeof(string), typeof(ReloadIndicator),
            new FrameworkPropertyMetadata(string.Empty));

        #endregion

        #region SourcesTextShort

        /// <summary>
        /// Gets or sets the short sources text.
        /// </summary>
        public static readonly DependencyProperty SourcesTextShortProperty = DependencyProperty.Register(
            "SourcesTextShort", typeof(string),
            typeof(ReloadIndicator), new FrameworkPropertyMetadata(string.Empty));

        #endregion

        #region SourcesVisibility

        /// <summary>
        /// Gets or sets whether to show the sources.
        /// </summary>
        public static readonly DependencyProperty SourcesVisibilityProperty = DependencyProperty.Register(
            "SourcesVisibility",
            typeof(Visibility), typeof(ReloadIndicator), new FrameworkPropertyMetadata(Visibility.Visible));

        #endregion

        /// <summary>Initializes a new instance of the <see cref="ReloadIndicator" /> class.</summary>
        public ReloadIndicator()
        {
            InitializeComponent();
        }

        /// <summary>Sets the element.</summary>
        /// <param name="element">The element.</param>
        internal void SetElement(ListElementInfo element)
        {
            SetElement(element, false);
        }

        internal void SetElement(ListElementInfo element, bool pushOnly)
        {
            _element = element.GetOrThrowIfNull("element");
            if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
            {
                var list = element as ReloadableListElementInfo;
                // In a Data package only Stopped, Push and Manual are kept; any other state, such
                // as Interval or Source, is reset to Stopped, which matches the single Stopped
                // option Update offers there for elements that are neither push-only nor Manual.
                if (list != null && list.ReloadState != ReloadState.Stopped && list.ReloadState != ReloadState.Push &&
                    list.ReloadState != ReloadState.Manual)
                {
                    list.ReloadState = ReloadState.Stopped;
                }
            }

            Update(pushOnly);
        }

        /// <summary>Updates the controls from the element.</summary>
        public void Update(bool pushOnly)
        {
            try
            {
                // Set before any control is touched so the SelectionChanged, TextChanged and
                // UnChecked handlers return early instead of writing these programmatic changes
                // back to the element; the finally block clears it even if a step throws.
                _updates = true;
                _pushOnly = pushOnly;

                // Every optional panel starts collapsed and the combo box enabled; the branches
                // below reopen only what the element's type and state call for.
                IsEnabledStackPanel.Visibility = Visibility.Collapsed;
                ReloadStateComboBox.IsEnabled = true;
                ReloadIntervalStackPanel.Visibility = Visibility.Collapsed;
                SourcesVisibility = Visibility.Collapsed;
                ManageFlowsPanel.Visibility = Visibility.Collapsed;
                // A non-reloadable element falls to the else branch, which offers Stopped alone
                // and leaves every panel collapsed.
                if (_element is ReloadableListElementInfo resourceWithReloadState)
                {
                    IsEnabledStackPanel.Visibility = Visibility.Visible;
                    IsEnabledCheckBox.IsChecked = resourceWithReloadState.IsEnabled;

                    List<ReloadState> reloadStates = new List<ReloadState>();
                    // Push-only wins over the element's own state: only Push is offered and the
                    // combo box is locked. If the element holds another state, the selection check
                    // after the branches selects Push and writes it back.
                    if (pushOnly)
                    {
                        reloadStates.Add(ReloadState.Push);
                        ReloadStateComboBox.IsEnabled = false;
                    }
                    else if (resourceWithReloadState.ReloadState == ReloadState.Manual)
                    {
                        reloadStates.Add(ReloadState.Manual);
                        ReloadStateComboBox.IsEnabled = false;
                        ManageFlowsPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        var isDataPackage = ObdenixProject.Package.Type == PackageInfoTypes.Data;
                        if (isDataPackage)
                        {
                            reloadStates.Add(ReloadState.Stopped);
                        }
                        else
                        {
                            // Outside Data packages these three states are offered in this order,
                            // so Invalidation is the fallback chosen at index 0 when the element's
                            // state is not in the list.
                            reloadStates.AddRange([ReloadState.Invalidation, ReloadState.Interval, ReloadState.Stopped]);
                        }

                        // Only query lists outside Data packages offer Source reloading, because the
                        // sources text is built from a query's referenced and extra sources.
                        if (!isDataPackage && _element is QueryListElementInfo)
                        {
                            reloadStates.Add(ReloadState.Source);

                            if (resourceWithReloadState.ReloadState == ReloadState.Source)
                            {
                                SourcesVisibility = Visibility.Visible;
                            }

                            // The text is refreshed whenever Source is offered, even if another
                            // state is selected, so it is current if the user switches to Source.
                            UpdateSourcesText();
                        }

                        string globalTimerReloadIntervalText = null;
                        if (resourceWithReloadState.ReloadState == ReloadState.Interval)
                        {
                            // The stored interval is normalized: null or unparsable text becomes
                            // 90, and parsable text is rewritten in invariant form, so " 45"
                            // becomes 45 and is stored back as "45". A comma is turned into a dot
                            // first, so "1,5" becomes "1.5", which int.TryParse rejects, giving
                            // 90.
                            if (!int.TryParse(
                                    resourceWithReloadState.ReloadInterval?.Replace(",", ".") ?? "90",
                                    out var defaultReloadInterval))
                            {
                                defaultReloadInterval = 90;
                            }

                            globalTimerReloadIntervalText = defaultReloadInterval.ToString(CultureInfo.InvariantCulture);
                            // Written back only when the text differs, so an already normalized
                            // value is left untouched.
                            if (resourceWithReloadState.ReloadInterval != globalTimerReloadIntervalText)
                            {
                                resourceWithReloadState.ReloadInterval = globalTimerReloadIntervalText;
                            }

                            ReloadIntervalStackPanel.Visibility = Visibility.Visible;
                        }

                        // For every state other than Interval the box and the last-good text are
                        // set to "90", not to the element's stored interval, so the box shows 90
                        // when the user later switches to Interval.
                        ReloadIntervalTextBox.Text =
                            _lastReloadIntervalText = globalTimerReloadIntervalText ?? "90";
                    }

                    // The array is assigned before the selection, so SelectedItem can only match a
                    // state offered above.
                    ReloadStateComboBox.ItemsSource = reloadStates.ToArray();
                    ReloadStateComboBox.SelectedItem = resourceWithReloadState.ReloadState;
                    // When the element's state is not offered, for example Interval on a push-only
                    // element, the first option is selected and stored on the element; because
                    // _updates is still set, the selection handler does not run, so panel
                    // visibility stays as set above.
                    if (ReloadStateComboBox.SelectedIndex == -1)
                    {
                        ReloadStateComboBox.SelectedIndex = 0;
                        if (ReloadStateComboBox.SelectedIndex >= 0)
                        {
                            resourceWithReloadState.ReloadState = (ReloadState)ReloadStateComboBox.SelectedItem;
                        }
                    }
                }
                else
                {
                    ReloadStateComboBox.ItemsSource = new[] { ReloadState.Stopped };
                    ReloadStateComboBox.SelectedIndex = 0;
                }

                // The flow usage box is refreshed for every element, reloadable or not.
                UpdateInfoBox();
            }
            finally
            {
                _updates = false;
            }
        }

        /// <summary>
        /// Update the text of the sources.
        /// </summary>
        public void UpdateSourcesText()
        {
            if (_element is QueryListElementInfo query)
            {
                // Referenced sources are joined first, then that string is joined with each extra
                // source's Source, so referenced A and B plus extra C give "A, B, C"; the short
                // and full texts receive the same value.
                var surroundWith = string.Join(", ", query.GetReferencedSources(false));
                surroundWith = string.Join(", ",
                    new[] { surroundWith }.Concat(query.ExtraSources.Select(s => s.Source)));
                SourcesTextShort = surroundWith;
                SourcesText = surroundWith;
            }
        }

        /// <summary>
        /// Updates the flow usage info box.
        /// </summary>
        public void UpdateInfoBox()
        {
            FlowUsageInfoBox.Update(_element);
        }

        /// <summary>Handles the UnChecked event of the IsEnabledCheckBox control.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnIsEnabledCheckBoxUnChecked(object sender, RoutedEventArgs args)
        {
            if (_updates)
            {
                return;
            }

            this.TryRun(() =>
            {
                // An indeterminate state is replaced with checked, and nothing is written to the
                // element on that pass.
                if (!IsEnabledCheckBox.IsChecked.HasValue)
                {
                    IsEnabledCheckBox.IsChecked = true;
                    return;
                }

                var isChecked = IsEnabledCheckBox.IsChecked.Value;
                // The element is changed only when the box disagrees with it, and through
                // SetIsEnabledWithoutDataflows rather than the IsEnabled setter.
                if (_element is ReloadableListElementInfo resourceWithReloadState &&
                    resourceWithReloadState.IsEnabled != isChecked)
                {
                    resourceWithReloadState.SetIsEnabledWithoutDataflows(isChecked);
                }
            });
        }

        /// <summary>Handles the SelectionChanged event of the ReloadStateComboBox control.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void OnReloadStateComboBoxSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (_updates)
            {
                return;
            }

            this.TryRun(() =>
            {
                // A null or non-ReloadState selection falls back to the enum's default value; all
                // panels collapse first, then only the one matching the new state is shown.
                var reloadState = (ReloadStateComboBox.SelectedItem as ReloadState?).GetValueOrDefault();
                ReloadIntervalStackPanel.Visibility = Visibility.Collapsed;
                ManageFlowsPanel.Visibility = Visibility.Collapsed;
                SourcesVisibility = Visibility.Collapsed;
                switch (reloadState)
                {
                    case ReloadState.Interval:
                        ReloadIntervalStackPanel.Visibility = Visibility.Visible;
                        break;
                    case ReloadState.Manual:
                        ManageFlowsPanel.Visibility = Visibility.Visible;
                        break;
                    case ReloadState.Source:
                        SourcesVisibility = Visibility.Visible;
                        break;
                }

                if (_element is ReloadableListElementInfo resourceWithReloadState)
                {
                    resourceWithReloadState.ReloadState = reloadState;
                    // Switching to Interval while the box holds "0" puts in "90"; since _updates
                    // is false here, the resulting TextChanged handler parses it and stores "90"
                    // as the element's interval.
                    if (reloadState == ReloadState.Interval && ReloadIntervalTextBox.Text == "0")
                    {
                        ReloadIntervalTextBox.Text = "90";
                    }
                }


                if (_element is QueryListElementInfo queryListElement)
                {
                    // The flag follows the selection: it is set only for Source and cleared when
                    // any other state is chosen.
                    queryListElement.ReloadWhenSourceRefreshed = reloadState == ReloadState.Source;
                }
            });
        }

        /// <summary>Handles the TextChanged event of the ReloadIntervalTextBox control.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="TextChangedEventArgs"/> instance containing the event data.</param>
        private void OnReloadIntervalTextBoxTextChanged(object sender, TextChangedEventArgs args)
        {
            if (_updates)
            {
                return;
            }

            this.TryRun(() =>
            {
                // Blank text is ignored so the user can clear the box while typing; the element
                // keeps its old interval and the LostFocus handler refills the box.
                if (string.IsNullOrWhiteSpace(ReloadIntervalTextBox.Text))
                {
                    return;
                }

                // Valid input becomes the new last-good text. Invalid input, such as "abc",
                // restores the last-good text, which raises this handler again with a parsable
                // value, and then shows the validation message.
                if (int.TryParse(ReloadIntervalTextBox.Text.Replace(",", "."), out var intValue))
                {
                    _lastReloadIntervalText = ReloadIntervalTextBox.Text;
                }
                else
                {
                    ReloadIntervalTextBox.Text = _lastReloadIntervalText;
                    MessageBoxHelper.Show(this.GetParentOfBaseType<Window>(),
                        ResourcesHelper.GetValue("ReloadIndicator_YouNeedToDefineAValidValueAsReloadIntervalForTheListDataType"));
                    return;
                }

                // Zero is not kept while Interval is selected: the text becomes "90" and the
                // nested TextChanged stores 90 instead. Under any other state zero is stored as
                // typed.
                if ((ReloadStateComboBox.SelectedItem as ReloadState?).GetValueOrDefault() == ReloadState.Interval &&
                    intValue == 0)
                {
                    ReloadIntervalTextBox.Text = "90";
                    return;
                }

                if (_element is ReloadableListElementInfo resourceWithReloadState)
                {
                    // Stored in invariant form, so input such as "007" is saved as "7" while the
                    // box keeps "007".
                    resourceWithReloadState.ReloadInterval = intValue.ToString(CultureInfo.InvariantCulture);
                }
            });
        }

        private void OnReloadIntervalTextBoxLostFocus(object sender, RoutedEventArgs args)
        {
            if (_updates)
            {
                return;
            }

            this.TryRun(() =>
            {
                // Only a box left blank is refilled, with the last-good text or "90" if there is
                // none; the resulting TextChanged stores that value on the element.
                if (!string.IsNullOrWhiteSpace(ReloadIntervalTextBox.Text))
                {
                    return;
                }

                ReloadIntervalTextBox.Text = string.IsNullOrWhiteSpace(_lastReloadIntervalText)
                    ? "90"
                    : _lastReloadIntervalText;
            });
        }

        private void OnManageFlowsButtonClick(object sender, RoutedEventArgs args)
        {
            this.TryRun(() => OpenManageFlowsDialog());
        }

        private void OnFlowUsageInfoBoxLinkClicked(object sender, FlowLinkClickedRoutedEventArgs e)
        {
            this.TryRun(() => OpenManageFlowsDialog(e.FlowId));
        }

        private void OpenManageFlowsDialog(Guid? flowID = null)
        {
            this.TryRun(() =>
            {
                var package = ObdenixProject.Package;
                FlowInfo selectedFlow = null;
                // A flow ID from the info-box link preselects that flow in the dialog; the
                // manage-flows button passes none.
                if (flowID.HasValue)
                {
                    selectedFlow = package.Flows[flowID.Value];
                }

                var dialog = new ManageFlowsDialog(package.Flows, selectedFlow) { Owner = this.GetParentOfBaseType<Window>() };
                // Nothing changes unless the dialog returns true; a null result counts as false.
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    package.Flows = dialog.Flows;
                    if (_element is ReloadableListElementInfo visualizationElement)
                    {
                        // The element stored in the package under the same name is read back; if
                        // its reload state differs from this control's element, that state is
                        // copied over and the controls are rebuilt in the same push-only mode.
                        var elementAfterSave = package.Data.Elements[_element.Name] as ReloadableListElementInfo;
                        if (elementAfterSave != null &&
                            visualizationElement.ReloadState != elementAfterSave.ReloadState)
                        {
                            visualizationElement.ReloadState = elementAfterSave.ReloadState;
                            Update(_pushOnly);
                        }
                    }

                    // The flow usage box is refreshed after every accepted dialog, whether or not
                    // the state changed.
                    UpdateInfoBox();
                }
            });
        }
    }
}
