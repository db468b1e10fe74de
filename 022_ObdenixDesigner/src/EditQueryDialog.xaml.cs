/*
 * Runs a WPF dialog that builds a new dataflow query or edits an existing one as an ordered list
 * of applied steps, with a preview of the result table. All changes go to a working query,
 * InnerQuery, whose AppliedSteps collection is also QueryAppliedSteps. Selecting a step
 * regenerates the query's script up to that step, runs it through a ScriptEvaluator and shows the
 * resulting DataTable or an error text. Adding, editing, moving, enabling, disabling or deleting a
 * step changes that list, and CleanSources then matches the extra sources to what the steps and
 * scripts reference. On OK the query is validated, then either left in InnerQuery as a new query
 * or copied field by field onto the original Query, and dependent dataflows are refreshed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Views;

namespace Obdenix.Designer
{
    public partial class EditQueryDialog : ObdenixWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for HasQueryError. CreateQueryUntilAppliedStep is the only method that
        /// writes it: false after a successful script run, true when the run throws.
        /// </summary>
        private bool _hasQueryError;
        /// <summary>
        /// Working query. In Editing mode it is a clone of Query, so edits stay off the original
        /// until OK copies them back.
        /// </summary>
        private QueryListElementInfo _innerQuery;
        /// <summary>
        /// Step list the dialog observes. It is the same collection object as
        /// InnerQuery.AppliedSteps, so list edits change the working query directly.
        /// </summary>
        private IList _queryAppliedSteps;
        /// <summary>
        /// Chosen once by the constructor. It decides what OnLoaded shows first and whether OK
        /// checks for name clashes and copies back onto Query.
        /// </summary>
        private readonly EditQueryDialogEditMode _editMode;
        /// <summary>
        /// Bound as an object, so it can hold a non-step value. Only step instances trigger a
        /// preview.
        /// </summary>
        private object _queryAppliedSelectedStep;
        /// <summary>
        /// Last step previewed with the step included. AddAppliedStep uses it as the insertion
        /// point when no step is selected.
        /// </summary>
        private QueryListElementAppliedStepInfo _previewAppliedStep;

        #region Public Properties

        /// <summary>
        /// Set false after a successful run and true after a failed one. Each change raises
        /// PropertyChanged.
        /// </summary>
        public bool HasQueryError
        {
            get => _hasQueryError;
            set
            {
                _hasQueryError = value;
                OnPropertyChanged();
            }
        }

        private string _windowTitle = string.Empty;

        public string WindowTitle
        {
            get => _windowTitle;
            set
            {
                _windowTitle = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Replacing the working query also raises a change for Parameters, which is derived from
        /// it. It then rebinds QueryAppliedSteps to the new query's AppliedSteps, so the value must
        /// not be null.
        /// </summary>
        internal QueryListElementInfo InnerQuery
        {
            get => _innerQuery;
            set
            {
                _innerQuery = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Parameters));
                QueryAppliedSteps = InnerQuery.AppliedSteps;
            }
        }

        /// <summary>
        /// Original query handed to the editing constructor. OK writes the working copy's fields
        /// back onto it.
        /// </summary>
        internal QueryListElementInfo Query { get; set; }

        public IList QueryAppliedSteps
        {
            get => _queryAppliedSteps;
            set
            {
                // Detaches from the previous list first, so a replaced list no longer calls
                // ShowHideEmptyState. Only lists that raise collection events are subscribed.
                if (_queryAppliedSteps is INotifyCollectionChanged old)
                {
                    old.CollectionChanged -= OnQueryAppliedStepsCollectionChanged;
                }

                _queryAppliedSteps = value;

                if (_queryAppliedSteps is INotifyCollectionChanged newList)
                {
                    newList.CollectionChanged += OnQueryAppliedStepsCollectionChanged;
                }

                OnPropertyChanged();
            }
        }

        private void OnQueryAppliedStepsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ShowHideEmptyState();
        }

        /// <summary>
        /// Every assignment reruns the preview through OnAppliedStepsListBoxSelectionChanged, even
        /// when the same step is assigned again.
        /// </summary>
        public object QueryAppliedSelectedStep
        {
            get => _queryAppliedSelectedStep;
            set
            {
                _queryAppliedSelectedStep = value;
                OnPropertyChanged();
                OnAppliedStepsListBoxSelectionChanged();
            }
        }

        private DataTable _queryTable = new DataTable();

        /// <summary>
        /// Preview grid data. It is replaced after each successful run and set to null after a
        /// failed one.
        /// </summary>
        public DataTable QueryTable
        {
            get => _queryTable;
            set
            {
                _queryTable = value;
                OnPropertyChanged();
            }
        }

        private bool _isSettingsSelected = true;

        /// <summary>
        /// Switches the content area between the settings panel and the preview panel through
        /// UpdateContentVisibility.
        /// </summary>
        public bool IsSettingsSelected
        {
            get => _isSettingsSelected;
            set
            {
                _isSettingsSelected = value;
                OnPropertyChanged();
                UpdateContentVisibility();
            }
        }

        /// <summary>
        /// Null while InnerQuery is null. Callers such as OnLoaded dereference it without a check.
        /// </summary>
        internal QueryListElementParameterInfoCollection Parameters => InnerQuery?.Parameters;

        #endregion

        #region Constructor

        /// <summary>
        /// Setup shared by all constructors. The title defaults to the add text, and the reload
        /// controls are hidden for data-type packages.
        /// </summary>
        private EditQueryDialog()
        {
            InitializeComponent();

            WindowTitle = ResourcesHelper.GetValue("_General_AddDataflow");
            if (ObdenixProject.Package.Type is PackageInfoTypes.Data)
            {
                ReloadIndicator.Visibility = Visibility.Collapsed;
                ReloadSeparator.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// With isNew true the dialog starts from an empty query in New mode, and OnLoaded then
        /// asks for a source before anything else.
        /// </summary>
        internal EditQueryDialog(bool isNew = true) : this()
        {
            if (isNew)
            {
                InnerQuery = new QueryListElementInfo();
                _editMode = EditQueryDialogEditMode.New;
            }
        }

        /// <summary>
        /// Keeps the original in Query and edits a clone. GetOrThrowIfNull rejects a null query
        /// before Clone is called.
        /// </summary>
        internal EditQueryDialog(QueryListElementInfo query) : this()
        {
            WindowTitle = ResourcesHelper.GetValue("EditQueryDialog_EditDataflow");
            Query = query;
            InnerQuery = query.GetOrThrowIfNull(nameof(query)).Clone() as QueryListElementInfo;
            _editMode = EditQueryDialogEditMode.Editing;

            SidebarHeadline.Text = InnerQuery.Name;

            ShowHideEmptyState();
        }

        /// <summary>
        /// Seeds the query with one add-source step. Selecting that step runs its preview right
        /// away through the QueryAppliedSelectedStep setter.
        /// </summary>
        internal EditQueryDialog(string source) : this()
        {
            InnerQuery = new QueryListElementInfo();

            var addSourceStepInfo = new QueryListElementAppliedStepAddSourceInfo
            {
                Source = source
            };

            QueryAppliedSteps.Add(addSourceStepInfo);
            QueryAppliedSelectedStep = addSourceStepInfo;
            _editMode = EditQueryDialogEditMode.NewWithSource;

            ShowHideEmptyState();
        }

        /// <summary>
        /// Builds the list as the source step followed by the given steps in order. The last given
        /// step is selected so the preview covers the whole chain. For example, source Orders with
        /// steps [A, B] gives [AddSource(Orders), A, B] and previews up to B. An empty or null list
        /// selects the source step instead.
        /// </summary>
        internal EditQueryDialog(string source, List<QueryListElementAppliedStepInfo> steps) : this()
        {
            InnerQuery = new QueryListElementInfo();

            var addSourceStepInfo = new QueryListElementAppliedStepAddSourceInfo {Source = source};
            QueryAppliedSteps.Add(addSourceStepInfo);

            if (steps is {Count: > 0})
            {
                foreach (var step in steps)
                {
                    QueryAppliedSteps.Add(step);
                }

                QueryAppliedSelectedStep = steps.Last();
            }
            else
            {
                QueryAppliedSelectedStep = addSourceStepInfo;
            }

            _editMode = EditQueryDialogEditMode.NewWithSource;

            ShowHideEmptyState();
        }

        /// <summary>
        /// The add-source step alone still counts as empty. One step shows the empty-state hint,
        /// and two or more steps hide it.
        /// </summary>
        private void ShowHideEmptyState()
        {
            EmptyStateList.Visibility = QueryAppliedSteps.Count > 1 ? Visibility.Collapsed : Visibility.Visible;
        }

        #endregion

        /// <summary>
        /// Returns new template instances on every call. OnLoaded filters them by IsQuickAdd for
        /// the quick-add buttons, and AddStepButton_OnClick passes all of them to
        /// AddQueryStepDialog.
        /// </summary>
        private static QueryListElementAppliedStepInfo[] GetStepsGeneralList()
        {
            return
            [
                new QueryListElementAppliedStepAddColumnInfo(),
                new QueryListElementAppliedStepRenameColumnsInfo(),
                new QueryListElementAppliedStepReorderColumnsInfo(),
                new QueryListElementAppliedStepChangeTypeInfo(),
                new QueryListElementAppliedStepSwitchRowsColumnsInfo(),
                new QueryListElementAppliedStepRemoveColumnsInfo(),
                new QueryListElementAppliedStepUpdateColumnInfo(),
                new QueryListElementAppliedStepReplaceTextInfo(),
                new QueryListElementAppliedStepFormatNumberInfo(),
                new QueryListElementAppliedStepFormatDateTimeInfo(),
                new QueryListElementAppliedStepFilterInfo(),
                new QueryListElementAppliedStepCaseChangeInfo(),
                new QueryListElementAppliedStepSortColumnsInfo(),
                new QueryListElementAppliedStepFilterByDateTimeColumnsInfo(),
                new QueryListElementAppliedStepRemoveDuplicatesInfo(),
                new QueryListElementAppliedStepJoinInfo(),
                new QueryListElementAppliedStepUnionInfo(),
                new QueryListElementAppliedStepTakeRowRangeInfo(),
                new QueryListElementAppliedStepAggregateInfo(),
                new QueryListElementAppliedStepAccumulateInfo(),
                new QueryListElementAppliedStepDurationInfo(),
                new QueryListElementAppliedStepParseTableFromJsonInfo(),
                new QueryListElementAppliedStepParseTableFromXmlInfo()
            ];
        }

        /// <summary>
        /// Finishes setup once the window is loaded: the step buttons, reload indicator, parameters
        /// and name box, then the first selection, which depends on the edit mode.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRunWithDispatcher(async () =>
            {
                // Setup Add Step Menu
                QuickAddList.Children.Clear();

                // Each quick-add button carries its template step as DataContext.
                // OnAddAppliedStepItemButtonClick clones that template before use.
                var quickAddButtons = GetStepsGeneralList().Where(s => s.IsQuickAdd);
                foreach (var step in quickAddButtons)
                {
                    var row = new ValriMexButton
                    {
                        Margin = new Thickness(-3.7, 0, 0, 20),
                        Icon = step.Icon,
                        ToolTip = step.DisplayName,
                        DataContext = step
                    };
                    row.Click += OnAddAppliedStepItemButtonClick;

                    QuickAddList.Children.Add(row);
                }

                // The final button opens the full step list instead of adding a fixed step.
                var showMoreButton =
                    new ValriMexButton
                    {
                        Margin = new Thickness(-3.7, 0, 0, 20),
                        Icon = "pb_icon_menu",
                    };
                showMoreButton.Click += AddStepButton_OnClick;
                QuickAddList.Children.Add(showMoreButton);

                // Setup Reload indicator
                ReloadIndicator.SetElement(InnerQuery);

                // Setup parameters
                ParametersListView.ItemsSource = Parameters;
                // Keeps the parameter list and its empty-state hint in step with later additions
                // and removals.
                Parameters.CollectionChanged += (s, args) => UpdateParametersVisibility();
                UpdateParametersVisibility();

                // Setup Definition
                NameTextBox.Text = InnerQuery.Name;

                // The name can be edited only for new queries. Editing locks it, and an unknown
                // mode throws.
                switch (_editMode)
                {
                    case EditQueryDialogEditMode.New:
                    case EditQueryDialogEditMode.NewWithSource:
                        break;
                    case EditQueryDialogEditMode.Editing:
                        NameTextBox.IsEnabled = false;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // A new query needs a base source first. If the add-source dialog is cancelled,
                // closeDialog stays true and the whole window closes.
                if (_editMode is EditQueryDialogEditMode.New)
                {
                    var closeDialog = true;

                    // Awaiting the dispatcher operation holds back the close-or-focus decision
                    // until the modal source dialog has returned.
                    await Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var editStepDialog = new EditQueryAppliedStepAddSourceDialog(
                            new QueryListElementAppliedStepAddSourceInfo(),
                            InnerQuery)
                        {
                            Owner = this
                        };

                        if (editStepDialog.ShowDialog() == true)
                        {
                            QueryAppliedSteps.Add(editStepDialog.Model);

                            PopulateBaseDatasourceComboBox();

                            // After the source is added, the selection is cleared and the settings
                            // panel shown, so the user can name the dataflow.
                            AppliedStepsListBox.SelectedIndex = -1;
                            SettingsMenuListBox.SelectedIndex = 0;
                            IsSettingsSelected = true;

                            closeDialog = false;
                        }
                    }));

                    if (closeDialog)
                    {
                        Close();
                    }
                    else
                    {
                        // Focus is queued at Loaded priority so it lands after the selection
                        // changes above have been processed.
                        Dispatcher.BeginInvoke(new Action(() => NameTextBox.Focus()),
                            DispatcherPriority.Loaded);
                    }
                }
                else
                {
                    PopulateBaseDatasourceComboBox();

                    // An existing query with steps opens on its last step, scrolled into view, so
                    // the full result is what the user sees first.
                    if (_editMode == EditQueryDialogEditMode.Editing && AppliedStepsListBox.Items.Count > 0)
                    {
                        SettingsMenuListBox.SelectedIndex = -1;
                        AppliedStepsListBox.SelectedIndex = AppliedStepsListBox.Items.Count - 1;

                        AppliedStepsListBox.ScrollIntoView(AppliedStepsListBox.Items[^1]);
                    }
                    else
                    {
                        // Otherwise the settings panel is shown. For a seeded source the list is
                        // still scrolled to its end.
                        AppliedStepsListBox.SelectedIndex = -1;
                        SettingsMenuListBox.SelectedIndex = 0;
                        IsSettingsSelected = true;

                        if (_editMode == EditQueryDialogEditMode.NewWithSource)
                        {
                            if (AppliedStepsListBox.Items.Count > 0)
                            {
                                AppliedStepsListBox.ScrollIntoView(AppliedStepsListBox.Items[^1]);
                            }
                        }

                        if (_editMode == EditQueryDialogEditMode.NewWithSource)
                        {
                            // move focus to "Name" box after selection index has been changed above
                            Dispatcher.BeginInvoke(
                                new Action(() =>
                                {
                                    NameTextBox.Focus();
                                }),
                                DispatcherPriority.Loaded);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Reacts only to real step objects. The settings menu selection is cleared first, so only
        /// one of the two lists looks selected, and then the preview runs up to the step.
        /// </summary>
        private void OnAppliedStepsListBoxSelectionChanged()
        {
            this.TryRun(() =>
            {
                if (QueryAppliedSelectedStep is QueryListElementAppliedStepInfo appliedStepInfo)
                {
                    if (SettingsMenuListBox != null)
                    {
                        SettingsMenuListBox.SelectedItem = null;
                    }

                    IsSettingsSelected = false;
                    CreateQueryUntilAppliedStep(appliedStepInfo);
                }
            });
        }

        /// <summary>
        /// Runs the working query's generated script up to untilAppliedStep, which is null for the
        /// whole query. With excludeUntilAppliedStep the steps before it run, but the preview table
        /// and _previewAppliedStep stay as they were. CallAppliedStepDialog uses this to put
        /// InnerQuery in the state just before a step being edited. Failures are shown in ErrorText
        /// and reported as false rather than thrown.
        /// </summary>
        private bool CreateQueryUntilAppliedStep(QueryListElementAppliedStepInfo untilAppliedStep = null, bool excludeUntilAppliedStep = false)
        {
            try
            {
                if (!excludeUntilAppliedStep)
                {
                    _previewAppliedStep = untilAppliedStep;
                }

                InnerQuery.AddParameters();

                // The script generator returns the event to evaluate, the main script and the
                // namespace scripts the main script relies on.
                var (currentEvent, script, scriptNamespaces) = InnerQuery.CreateScriptsUntilAppliedStep(untilAppliedStep, excludeUntilAppliedStep);

                var package = ObdenixProject.Package;
                // The script sees the package data through this clone, registered below as the
                // global named Data.
                var dataSource = package.Data.Clone() as DataInfo;

                // The execution context passes the query name and its parameters' final values to
                // the script.
                var dataflow = new QueryListElementExecutionContext(InnerQuery.Name, InnerQuery.Parameters.GetFinalValues());

                var defaultNamespaces = new List<string>();

                var evaluator = new ScriptEvaluator().Initialize(interpreter =>
                {
                    interpreter.AddToGlobals("Data", new MainUserData(dataSource));
                });

                // Namespace scripts are added to the evaluator before the main script is evaluated
                // against the working query.
                defaultNamespaces.AddRange(scriptNamespaces);
                defaultNamespaces.ForEach(s => evaluator.AddScript(s));
                evaluator.EvalFunction(script, currentEvent, false, null, new QueryListElementUserData(InnerQuery), dataflow);

                if (!excludeUntilAppliedStep)
                {
                    // The query's items are read into a table only when the target step was
                    // included in the run.
                    var queryTable = InnerQuery.ToDataTable();

                    if (QueryTable == null)
                    {
                        QueryTable = new DataTable();
                    }
                    else
                    {
                        QueryTable.Clear();
                    }

                    QueryTable = queryTable;
                }

                HasQueryError = false;

                return true;
            }
            catch (Exception e)
            {
                // The table is cleared through a queued dispatcher call, not immediately.
                Dispatcher.BeginInvoke(new Action(() => QueryTable = null));
                var ex = e;

                // This exact message is swapped for a localized hint that a path must be given.
                // Any other wording falls through unchanged.
                if (e.Message == "Expression must evaluate to a node-set.")
                {
                    ex = new Exception(ResourcesHelper.GetValue("EditQueryDialog_PathNeedsToBeSpecified"));
                }

                HasQueryError = true;
                // An invalid-index exception anywhere in the inner chain shows just its message.
                // Anything else shows the full ToString, stack trace included.
                var indexExc = GetInvalidIndexException(ex);
                ErrorText.Text = indexExc != null ? indexExc.Message : ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Walks the InnerException chain and returns the first invalid-index exception, or null at
        /// the end of the chain. For example, Exception(inner: Exception(inner:
        /// QueryListElementInvalidIndexException)) returns the innermost one.
        /// </summary>
        private static QueryListElementInvalidIndexException GetInvalidIndexException(Exception exception)
        {
            while (true)
            {
                if (exception is QueryListElementInvalidIndexException ex)
                {
                    return ex;
                }

                exception = exception.InnerException;

                if (exception == null)
                {
                    return null;
                }
            }
        }

        private void ContextMenu_OnOpened(object sender, RoutedEventArgs e)
        {
            // Opening a step's context menu selects that step, so the preview matches it. Disabled
            // steps are not selected, and ReferenceEquals avoids rerunning the preview of the step
            // already selected.
            if (sender is not ContextMenu { DataContext: QueryListElementAppliedStepInfo appliedStepInfo })
            {
                return;
            }

            if (!ReferenceEquals(QueryAppliedSelectedStep, appliedStepInfo) && appliedStepInfo.IsEnabled)
            {
                QueryAppliedSelectedStep = appliedStepInfo;
            }
        }

        /// <summary>
        /// Edits a step from its context menu. On success the list text is refreshed and the
        /// sources reconciled, and an edited source step also refills the base source combo box.
        /// </summary>
        private void OnEditAppliedStepButtonClick(object sender, RoutedEventArgs e) => this.TryRun(() =>
        {
            if (sender is not MenuItem {DataContext: var stepContext} || stepContext == null)
            {
                return;
            }

            if (CallAppliedStepDialog(stepContext as QueryListElementAppliedStepInfo))
            {
                AppliedStepsListBox.Items.Refresh();

                CleanSources();

                if (stepContext is QueryListElementAppliedStepAddSourceInfo)
                {
                    PopulateBaseDatasourceComboBox();
                }
            }
        });

        /// <summary>
        /// Swaps the step with the one above it and reselects it, which reruns the preview at the
        /// new position.
        /// </summary>
        private void OnStepMoveUpButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is not MenuItem {DataContext: QueryListElementAppliedStepInfo step})
            {
                return;
            }

            var index = QueryAppliedSteps.IndexOf(step);

            // Index 0 is the source step and index 1 may not rise above it. A step that is not
            // found gives -1 and also stops here. For example, index 3 moves to 2.
            if (index <= 1)
            {
                return;
            }

            var tmpStep = QueryAppliedSteps[index];
            QueryAppliedSteps.RemoveAt(index);
            QueryAppliedSteps.Insert(index - 1, tmpStep);

            QueryAppliedSelectedStep = QueryAppliedSteps[index - 1];
        }

        private void OnStepMoveDownButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is not MenuItem {DataContext: QueryListElementAppliedStepInfo step})
            {
                return;
            }

            var index = QueryAppliedSteps.IndexOf(step);

            // The last step cannot move further down, and the source step at index 0 must stay
            // first.
            if (index < 1 || index + 1 >= QueryAppliedSteps.Count)
            {
                return;
            }

            // With four steps, index 2 moves to 3, while index 3 is already last and stops above.
            var tmpStep = QueryAppliedSteps[index];
            QueryAppliedSteps.RemoveAt(index);
            QueryAppliedSteps.Insert(index + 1, tmpStep);

            QueryAppliedSelectedStep = QueryAppliedSteps[index + 1];
        }

        /// <summary>
        /// The step name changes only when the rename dialog returns OK.
        /// </summary>
        private void OnRenameButtonClick(object sender, RoutedEventArgs e) => this.TryRun(() =>
        {
            if (sender is not MenuItem {DataContext: QueryListElementAppliedStepInfo step})
            {
                return;
            }

            var dialog = new RenameStepNameDialog(step.StepName)
            {
                Owner = this
            };

            if (dialog.ShowDialog() == true)
            {
                step.StepName = dialog.NewStepName;
            }
        });

        /// <summary>
        /// Asks for confirmation before anything changes. Setting IsEnabled on the step is followed
        /// by a full run, then the selection moves to the step itself when enabling or to the last
        /// step when disabling.
        /// </summary>
        private void EnableDisableStep(object step, bool enable)
        {
            var args = ResourcesHelper.GetValue(enable ? "EditQueryDialog_EnablingAStepMayCauseErrorsInFollowingStepsDuringProcessing_" :
                "EditQueryDialog_DisablingAStepMayCauseErrorsInFollowingStepsDuringProcessing_", "\n\n");

            if (!MessageBoxHelper.Confirm(this, args))
            {
                return;
            }

            if (step == null)
            {
                return;
            }

            if (step is QueryListElementAppliedStepInfo appliedStepInfo)
            {
                appliedStepInfo.IsEnabled = enable;
            }

            // No arguments runs every step and refreshes the preview with the whole query.
            CreateQueryUntilAppliedStep();

            QueryAppliedSelectedStep = enable ? step : QueryAppliedSteps[^1];
        }

        private void OnEnableAppliedStepButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() => { EnableDisableStep((sender as MenuItem)?.DataContext, true); });
        }

        private void OnDisableAppliedStepButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() => { EnableDisableStep((sender as MenuItem)?.DataContext, false); });
        }

        /// <summary>
        /// Deletes a step after confirmation. The add-source step is refused, because the query
        /// must keep its source.
        /// </summary>
        private void OnDeleteAppliedStepButtonClick(object sender, RoutedEventArgs e) => this.TryRun(() =>
        {
            if (sender is not MenuItem {DataContext: { } obj})
            {
                return;
            }

            if (obj is QueryListElementAppliedStepAddSourceInfo)
            {
                MessageBoxHelper.ShowWarning(
                    this,
                    ResourcesHelper.GetValue("EditQueryDialog__AddSource_StepCannotBeDeleted_"));
                return;
            }

            // The step is selected before the prompt, so the preview shows what is about to be
            // removed.
            QueryAppliedSelectedStep = obj;
            var index = QueryAppliedSteps.IndexOf(obj);

            if (!MessageBoxHelper.Confirm(
                    this,
                    ResourcesHelper.GetValue("EditQueryDialog_DeletingAStepMayCauseErrorsInFollowingStepsDuringProcessing_", "\n\n"))
                    )
            {
                return;
            }

            QueryAppliedSteps.Remove(obj);
            ReloadIndicator.UpdateSourcesText();

            // The step that moves into the deleted position is selected, or the new last step when
            // the last one was deleted. For example, deleting B from [S, A, B] at index 2 leaves
            // two steps and selects index 1, A.
            if (index < QueryAppliedSteps.Count)
            {
                AppliedStepsListBox.SelectedIndex = index;
            }
            else if (QueryAppliedSteps.Count > 0)
            {
                AppliedStepsListBox.SelectedIndex = QueryAppliedSteps.Count - 1;
            }
            else
            {
                AppliedStepsListBox.SelectedIndex = 0;
            }

            ShowHideEmptyState();
            CleanSources();
        });

        /// <summary>
        ///     Opens a dialog to edit an applied step
        /// </summary>
        /// <param name="appliedStepInfo">The applied step info. This is also the query used to evaluate the dialog</param>
        /// <param name="appliedStepInfoToAdd">
        ///     When this is given to an edit (not add) query then it means the dialog is executed upon
        ///     a step that will be added later
        /// </param>
        private bool CallAppliedStepDialog(
            QueryListElementAppliedStepInfo appliedStepInfo,
            QueryListElementAppliedStepInfo appliedStepInfoToAdd = null)
        {
            // The dialog type comes from the AssociatedDialogAttribute on the step being added, or
            // else on appliedStepInfo. InnerQuery is first run up to appliedStepInfo: without it
            // when editing that step, with it when a new step will follow it. The dialog is then
            // built by reflection from (step, InnerQuery). The method returns true only when the
            // run succeeds and the dialog, if any, returns OK.
            var okay = false;

            if (appliedStepInfo != null)
            {
                var dialogTypeAttribute = (appliedStepInfoToAdd ?? appliedStepInfo)
                    .GetType()
                    .GetCustomAttributes(typeof(AssociatedDialogAttribute), false)
                    .Cast<AssociatedDialogAttribute>()
                    .FirstOrDefault();

                if (dialogTypeAttribute != null)
                {
                    var dialogType = dialogTypeAttribute.DialogType;

                    // A dialog type that does not derive from AppliedStepDialog is skipped, and
                    // false is returned.
                    if (dialogType != null && dialogType.InheritsOrImplements(typeof(AppliedStepDialog)))
                    {
                        if (CreateQueryUntilAppliedStep(appliedStepInfo, appliedStepInfoToAdd == null))
                        {
                            this.TryRun(() =>
                            {
                                // The ObjectContext scope passes the base source name and the
                                // current items to the step dialog for as long as it is open.
                                using var scope = ObjectContext.BeginScope(false);

                                ObjectContext.Set("BaseSourceName", InnerQuery.GetBaseSourceName());
                                ObjectContext.Set("QueryItems", InnerQuery.Items);
                                // The name typed so far goes into the working query before the
                                // dialog opens, so the dialog sees the current name.
                                InnerQuery.Name = NameTextBox.Text;

                                var dialog = (AppliedStepDialog) Activator.CreateInstance(dialogType,
                                    appliedStepInfoToAdd ?? appliedStepInfo,
                                    InnerQuery);
                                dialog.Owner = MainWindow.Current;

                                if (dialog.ShowDialog() == true)
                                {
                                    // After an existing step is edited, the run is repeated with
                                    // that step included to show its new effect. New steps are run
                                    // by AddAppliedStep once inserted.
                                    if (appliedStepInfoToAdd == null)
                                    {
                                        if (CreateQueryUntilAppliedStep(appliedStepInfo))
                                        {
                                            AppliedStepsListBox.Items.Refresh();
                                        }
                                    }

                                    okay = true;
                                }
                            }, ex => { MessageBoxHelper.ShowError(MainWindow.Current, ex); });
                        }
                    }
                }
                else
                {
                    // A step type without an associated dialog has nothing to edit. The step is
                    // only rerun, and true is returned once the run succeeds.
                    if (CreateQueryUntilAppliedStep(appliedStepInfo, appliedStepInfoToAdd == null))
                    {
                        this.TryRun(() =>
                        {
                            using var scope = ObjectContext.BeginScope(false);

                            ObjectContext.Set("BaseSourceName", InnerQuery.GetBaseSourceName());

                            if (appliedStepInfoToAdd == null)
                            {
                                if (CreateQueryUntilAppliedStep(appliedStepInfo))
                                {
                                    AppliedStepsListBox.Items.Refresh();
                                }
                            }

                            okay = true;
                        }, ex => { MessageBoxHelper.ShowError(MainWindow.Current, ex); });
                    }
                }
            }

            return okay;
        }

        /// <summary>
        /// The new step's dialog works on the query as it stands at the insertion point: the
        /// selected step, or the last step when none is selected. With no steps at all, preStep
        /// stays null and nothing is added.
        /// </summary>
        internal void OpenAppliedStepDialog(QueryListElementAppliedStepInfo step)
        {
            var preStep = QueryAppliedSelectedStep as QueryListElementAppliedStepInfo;

            if (preStep == null && QueryAppliedSteps.Count > 0)
            {
                preStep = QueryAppliedSteps[^1] as QueryListElementAppliedStepInfo;
            }

            if (CallAppliedStepDialog(preStep, step))
            {
                AddAppliedStep(step);
            }
        }

        private void OnAddAppliedStepItemButtonClick(object sender, RoutedEventArgs e) => this.TryRun(() =>
        {
            if (sender is not ValriMexButton { DataContext: QueryListElementAppliedStepInfo appliedStepInfo })
            {
                return;
            }

            // The quick-add button keeps its template, so each click adds a fresh clone.
            OpenAppliedStepDialog(appliedStepInfo.Clone() as QueryListElementAppliedStepInfo);
        });

        /// <summary>
        /// Inserts directly after the selected step, or after the last previewed step when nothing
        /// is selected. When neither is in the list, or it is the last step, the new step is
        /// appended. For example, [S, A, B] with A selected gives index 1 and inserts at 2, giving
        /// [S, A, New, B]. Selecting the new step then previews it.
        /// </summary>
        internal void AddAppliedStep(QueryListElementAppliedStepInfo appliedStepInfo)
        {
            var selectedStep = QueryAppliedSelectedStep ?? _previewAppliedStep;

            var selectedStepIndex = QueryAppliedSteps.IndexOf(selectedStep);

            if (selectedStepIndex < 0 ||
                selectedStepIndex == QueryAppliedSteps.Count - 1)
            {
                QueryAppliedSteps.Add(appliedStepInfo);
            }
            else
            {
                QueryAppliedSteps.Insert(selectedStepIndex + 1, appliedStepInfo);
            }

            ReloadIndicator.UpdateSourcesText();

            QueryAppliedSelectedStep = appliedStepInfo;

            ShowHideEmptyState();

            CleanSources();
        }

        private void AddStepButton_OnClick(object sender, RoutedEventArgs e) => this.TryRun(() =>
        {
            // The step picker receives a new set of template instances, so the chosen step can be
            // used without cloning.
            var showMoreStepsDialog = new AddQueryStepDialog(GetStepsGeneralList())
            {
                Owner = this,
            };

            if (showMoreStepsDialog.ShowDialog() == true)
            {
                OpenAppliedStepDialog(showMoreStepsDialog.SelectedStep as QueryListElementAppliedStepInfo);
            }
        });

        /// <summary>
        /// Double-clicking a disabled step does nothing. The source step opens the settings panel
        /// instead of a dialog, and any other step opens its editor.
        /// </summary>
        private void OnAppliedStepsListBoxMouseDoubleClick(object sender, MouseButtonEventArgs e) => this.TryRun(() =>
        {
            if (QueryAppliedSelectedStep is QueryListElementAppliedStepInfo {IsEnabled: false})
            {
                return;
            }

            if (QueryAppliedSelectedStep is QueryListElementAppliedStepAddSourceInfo)
            {
                SettingsMenuListBox.SelectedIndex = 0;
                return;
            }

            CallAppliedStepDialog(QueryAppliedSelectedStep as QueryListElementAppliedStepInfo);

            CleanSources();
        });

        private void OnOKButtonClick(object sender, RoutedEventArgs e) => this.TryRun(() =>
        {
            // validation

            if (!CreateQueryUntilAppliedStep())
            {
                return;
            }

            // Works on the cleaned name. An invalid name sends the user back to the name box.
            var isValid = ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out var cleanedName);

            if (!isValid)
            {
                MessageBoxHelper.Show(this,
                    ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                FocusNameTextBox();
                return;
            }

            var dataSource = ObdenixProject.Package.Data;

            // Only new queries can clash with an existing data element name. In Editing mode the
            // name box is locked.
            if (_editMode != EditQueryDialogEditMode.Editing)
            {
                var existingDataSource = dataSource.Elements[cleanedName];

                if (existingDataSource != null)
                {
                    MessageBoxHelper.Show(this,
                        ResourcesHelper.GetValue("_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_"));
                    FocusNameTextBox();
                    return;
                }
            }

            // Columns reflects the full run just above, so a query that returns no columns is
            // rejected.
            if (InnerQuery.Columns.Count == 0)
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditQueryDialog_AtLeastOneColumnMustBeReturnedByTheDataflow_"));
                return;
            }

            // The cleaned name is set before the circular-reference check, so the check sees the
            // final name.
            InnerQuery.Name = cleanedName;

            if (QueryHelper.ContainsCircularReferences(InnerQuery, false, null))
            {
                MessageBoxHelper.Show(this,
                    ResourcesHelper.GetValue("EditQueryDialog_ThisDataflowIsReferencingAnotherDataflowThatDirectlyOrIndire", "\n\n")
                    );
                return;
            }

            if (_editMode != EditQueryDialogEditMode.Editing)
            {
                InnerQuery.Name = cleanedName;

                // A new query takes its enabled state from its base source, matched by exact
                // invariant name comparison, but only when that source is a reloadable element.
                if ((ObdenixProject.Package.Data.Elements
                        .FirstOrDefault(d =>
                            d.Name.Equals(InnerQuery.GetBaseSourceName(), StringComparison.InvariantCulture)) is
                    ReloadableListElementInfo baseTable))
                {
                    InnerQuery.IsEnabled = baseTable.IsEnabled;
                }
            }
            else
            {
                // The original object is updated in place, so holders of that reference see the
                // edits. Its steps become the working step collection itself.
                Query.Name = InnerQuery.Name;
                Query.Parameters = InnerQuery.Parameters;
                Query.AppliedSteps = (QueryListElementAppliedStepInfoCollection)QueryAppliedSteps;
                Query.Columns = InnerQuery.Columns;
                Query.Events = InnerQuery.Events;
                Query.ExtraSources = InnerQuery.ExtraSources;
                Query.IsEnabled = InnerQuery.IsEnabled;
                Query.Items = InnerQuery.Items;
                Query.Licenses = InnerQuery.Licenses;
                Query.MaxItems = InnerQuery.MaxItems;
                Query.Path = InnerQuery.Path;
                Query.ReloadInterval = InnerQuery.ReloadInterval;
                Query.ReloadState = InnerQuery.ReloadState;
                Query.ReloadWhenSourceRefreshed = InnerQuery.ReloadWhenSourceRefreshed;
                Query.TriggerRefreshScriptOnLoad = InnerQuery.TriggerRefreshScriptOnLoad;
                Query.UseUnicodeColumNames = InnerQuery.UseUnicodeColumNames;
                Query.Value = InnerQuery.Value;
            }

            // Dependent dataflows are refreshed from whichever object now holds the result: the
            // original when editing, the working query otherwise.
            DataflowCascadeRefreshHelper.RefreshDescendantsOf(_editMode == EditQueryDialogEditMode.Editing ? Query : InnerQuery);

            DialogResult = true;
        });

        /// <summary>
        /// Switches to the settings panel, then focuses and selects the name text at Loaded
        /// priority, after the selection changes have taken effect.
        /// </summary>
        private void FocusNameTextBox()
        {
            AppliedStepsListBox.SelectedIndex = -1;
            SettingsMenuListBox.SelectedIndex = 0;
            IsSettingsSelected = true;

            Dispatcher.BeginInvoke(new Action(() =>
                {
                    NameTextBox.Focus();
                    NameTextBox.SelectAll();
                }),
                DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Matches ExtraSources to what the query uses, in two passes. First it adds every tabular
        /// data element that the scripts reference but the query does not already list, compared
        /// without case. Plain ListElementInfo elements are left out, and only that exact type.
        /// Then it removes every extra source that neither the steps nor the scripts reference. For
        /// example, a script that reads a tabular Customers gains an extra source, and an extra
        /// source no longer referenced anywhere is dropped.
        /// </summary>
        private void CleanSources()
        {
            var addedSources = InnerQuery.GetSources();
            var missingAddedScriptSources = new List<string>();

            var referencedScriptSources = InnerQuery.GetReferencedScriptSources();

            if (referencedScriptSources is {Length: > 0})
            {
                var dataSourceElements = ObdenixProject.Package.Data.Elements;

                foreach (var referencedScriptSource in referencedScriptSources)
                {
                    if (!addedSources.Any(s =>
                            s.Equals(referencedScriptSource, StringComparison.OrdinalIgnoreCase)) &&
                        !missingAddedScriptSources.Contains(referencedScriptSource))
                    {
                        // The indexer result is null-checked, because a referenced name may have
                        // no element.
                        var dataElement = dataSourceElements[referencedScriptSource];

                        if (dataElement != null &&
                            dataElement.GetElementCategory() is DataElementInfoCategories.Tabular &&
                            dataElement.GetType() != typeof(ListElementInfo))
                        {
                            // Stores the element's own name, falling back to the referenced text
                            // when that name is null.
                            missingAddedScriptSources.Add(dataElement.Name ?? referencedScriptSource);
                        }
                    }
                }
            }

            if (missingAddedScriptSources.Count > 0)
            {
                foreach (var source in missingAddedScriptSources)
                {
                    InnerQuery.ExtraSources.Add(new QueryListElementExtraSourceInfo {Source = source});
                }
            }

            // The removal pass compares with the default string equality, so it is case-sensitive,
            // unlike the additions above.
            var referencedSources = InnerQuery.GetReferencedSources()
                .Union(InnerQuery.GetReferencedScriptSources())
                .ToArray();

            // Unused sources are collected first and removed after the loop, so ExtraSources is
            // not modified while it is being enumerated.
            var unnecessarySources = new List<QueryListElementExtraSourceInfo>();

            foreach (var extraSource in InnerQuery.ExtraSources)
            {
                if (!referencedSources.Contains(extraSource.Source))
                {
                    unnecessarySources.Add(extraSource);
                }
            }

            if (unnecessarySources.Count > 0)
            {
                foreach (var extraSource in unnecessarySources)
                {
                    InnerQuery.ExtraSources.Remove(extraSource);
                }
            }

            ReloadIndicator.UpdateSourcesText();
        }

        /// <summary>
        /// Does nothing while either panel field is still unassigned, because the
        /// IsSettingsSelected setter can run before they exist.
        /// </summary>
        private void UpdateContentVisibility()
        {
            if (SettingsContentPanel == null || PreviewContentPanel == null)
            {
                return;
            }

            SettingsContentPanel.Visibility = IsSettingsSelected ? Visibility.Visible : Visibility.Collapsed;
            PreviewContentPanel.Visibility = IsSettingsSelected ? Visibility.Collapsed : Visibility.Visible;
        }

        private void UpdateParametersVisibility()
        {
            if (ParametersListView == null || ParametersEmptyState == null)
            {
                return;
            }

            // A null Parameters counts as no parameters, since null > 0 is false.
            var hasParameters = Parameters?.Count > 0;
            ParametersListView.Visibility = hasParameters ? Visibility.Visible : Visibility.Collapsed;
            ParametersEmptyState.Visibility = hasParameters ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Reacts only to a real selection. Clearing it, as the step selection handler does, does
        /// not switch panels back.
        /// </summary>
        private void OnSettingsMenuListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SettingsMenuListBox.SelectedItem != null)
            {
                AppliedStepsListBox.SelectedItem = null;
                IsSettingsSelected = true;
            }
        }

        /// <summary>
        /// Lists all tabular data elements except this query itself, matched by name without case,
        /// in sorted order, and preselects the current base source. Because that name matches the
        /// source step, the selection handler has nothing to change here.
        /// </summary>
        private void PopulateBaseDatasourceComboBox()
        {
            var baseSourceName = InnerQuery.GetBaseSourceName();

            var sources = ObdenixProject.Package.Data.Elements
                .Where(
                    e =>
                        e.GetElementCategory() is DataElementInfoCategories.Tabular &&
                        !e.Name.Equals(InnerQuery.Name, StringComparison.OrdinalIgnoreCase)
                )
                .Select(e => e.Name)
                .OrderBy(e => e)
                .ToList();

            BaseDatasourceComboBox.ItemsSource = sources;
            BaseDatasourceComboBox.SelectedItem = baseSourceName;
        }

        private void OnBaseDatasourceComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo box items are names, so anything that is not a string is ignored.
            if (BaseDatasourceComboBox.SelectedItem is not string selectedBaseSourceName)
            {
                return;
            }

            var addSourceStep = QueryAppliedSteps
                .OfType<QueryListElementAppliedStepAddSourceInfo>()
                .FirstOrDefault();

            if (addSourceStep != null)
            {
                // The comparison is ordinal and case-sensitive. Selecting the current source again
                // does nothing, which also ends the re-entry caused by the revert below.
                if (!string.Equals(addSourceStep.Source, selectedBaseSourceName))
                {
                    // Confirmation is asked only when a previous source exists and the query
                    // already yields columns, since only then can later steps break.
                    if (!string.IsNullOrEmpty(addSourceStep.Source) &&
                        InnerQuery.Columns is {Count: > 0} &&
                        !MessageBoxHelper.Confirm(this,
                            ResourcesHelper.GetValue(
                                "EditQueryAppliedStepAddSourceDialog_TheBaseDataSourceOfThisDataflowWillBeChanged_ThisMayCauseErr",
                                "\n\n")))
                    {
                        // Revert combobox if cancelled
                        BaseDatasourceComboBox.SelectedItem = addSourceStep.Source;
                        return;
                    }

                    addSourceStep.Source = selectedBaseSourceName;

                    // The whole chain is rerun against the new base source, and the list and
                    // reload text are updated to show it.
                    if (QueryAppliedSteps.Count > 0)
                    {
                        CreateQueryUntilAppliedStep(QueryAppliedSteps[^1] as QueryListElementAppliedStepInfo);
                    }

                    AppliedStepsListBox.Items.Refresh();
                    ReloadIndicator.UpdateSourcesText();
                }
            }
        }

        private void OnAddParameterButtonClick(object sender, RoutedEventArgs e) => this.TryRun(() =>
        {
            // Builds a unique name from the base "param" that avoids every current parameter name.
            var name = NameHelper.CreateUniqueName("param", Parameters.Select(c => c.Name).ToArray());

            var newParameter = new QueryListElementParameterInfo
            {
                Name = name,
                Type = QueryListElementParameterInfoTypes.String
            };

            Parameters.Add(newParameter);
            ParametersListView.ItemsSource = Parameters;

            // Focuses the new parameter's name box at Loaded priority, after the list has
            // generated an item container for it, with the caret at the end of the text.
            ParametersListView.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (ParametersListView.ItemContainerGenerator.ContainerFromItem(
                        Parameters.LastOrDefault()) is ListViewItem item)
                {
                    var textBox = item.GetChildOfBaseType<ValidNameTextBox>();

                    if (textBox != null)
                    {
                        textBox.CaretIndex = textBox.Text.Length;
                        textBox.Focus();
                        Keyboard.Focus(textBox);
                    }
                }
            }), DispatcherPriority.Loaded);
        });

        private void OnDeleteParameterButtonClick(object sender, RoutedEventArgs e) => this.TryRun(() =>
        {
            if (sender is not Button { DataContext: QueryListElementParameterInfo parameter })
            {
                return;
            }

            // The parameter is removed only after a Yes/No confirmation.
            if (!MessageBoxHelper.Confirm(
                    this,
                    ResourcesHelper.GetValue("AddQueryParameterDialog_AreYouSureYouWantToDeleteThisParameter"),
                    [MessageBoxButton.YesNo])
                )
            {
                return;
            }

            Parameters.Remove(parameter);
        });

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is given.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// New opens the add-source dialog on load, NewWithSource starts from a seeded source step,
        /// and Editing works on a clone with the name locked, then copies back on OK.
        /// </summary>
        private enum EditQueryDialogEditMode
        {
            New,
            NewWithSource,
            Editing
        }
    }
}
