/*
 * Creates or edits a PLC data-source list element. The user enters connection settings, loads the
 * programs from the PLC, picks a program and its variables, previews data and confirms. All edits
 * are made on working copies, _innerElement and _innerConnection, which _elementInfoHelper reads
 * for metadata, variable reloads and preview data. Before each helper call, FormToInnerConnection
 * and FormToInnerElement copy the form into these copies; on validation errors they show a message
 * and return false. Only the OK handler writes results back: it hands out a new element through
 * Element, or copies the fields onto the original instance when editing.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obdenix.Designer.ConnectionManager;
using System.Windows.Media;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for EditBeckhoffDataDialog.xaml.
    /// </summary>
    public partial class EditBeckhoffDataDialog : ObdenixWindow, ISharedConnectionDialog
    {
        /// <summary>
        /// Working copy of the connection. In edit mode it is a clone, so the original connection
        /// stays as it was until the OK handler assigns the copy.
        /// </summary>
        private BeckhoffConnectionInfo _innerConnection;
        /// <summary>
        /// Working copy of the element. It is cloned in edit mode, and OnLoaded creates an empty
        /// one when the dialog is opened for a new element.
        /// </summary>
        private BeckhoffListElementInfo _innerElement;
        /// <summary>
        /// Created once in OnLoaded around the two working copies and shared with PreviewGrid, so
        /// metadata, reloads and preview all act on the same objects.
        /// </summary>
        private BeckhoffListElementInfoHelper _elementInfoHelper;
        /// <summary>
        /// Set while the select-all handlers change every row, so that UpdateSelectAllCheckBox does
        /// not recompute the header state once per row.
        /// </summary>
        bool _ignoreSelectCheckBox = false;
        /// <summary>
        /// Set while UpdateSelectAllCheckBox changes the header checkbox, so that the header's
        /// Checked/Unchecked handlers do not push that state back onto all rows.
        /// </summary>
        bool _ignoreSelectAllCheckBox = false;
        /// <summary>
        /// True only when the constructor received a non-null element. It selects the edit path in
        /// OnLoaded and OnOkButtonClick.
        /// </summary>
        bool Editing { get; }

        public ConnectionInfo InnerConnection
        {
            get => _innerConnection;
            set
            {
                // The cast throws InvalidCastException for a connection of another type; a null
                // value passes through.
                _innerConnection = (BeckhoffConnectionInfo)value;
                // The helper keeps its own reference, so without this assignment metadata and
                // preview calls would keep using the old connection object.
                if (_elementInfoHelper != null) _elementInfoHelper.InnerConnection = _innerConnection; //wir müssen den Connection auch im infohelper auf den neuen setzen.
            }
        }

        /// <summary>
        /// Holds the result: the working copy after a confirmed create, or the original instance,
        /// updated in place, after an edit. It stays null when a create is not confirmed.
        /// </summary>
        internal BeckhoffListElementInfo Element { get; private set; }

        internal EditBeckhoffDataDialog()
        {
            InitializeComponent();

            // Normal Data-Packages: Reload-Indicator hidden!
            //if a data packkage will be created
            if (Core.ObdenixProject.Package.Type == PackageInfoTypes.Data)
            {
                ReloadIndicator.Visibility = Visibility.Collapsed;
                ReloadIndicatorSeparator.Visibility = Visibility.Collapsed;
            }
        }

        internal EditBeckhoffDataDialog(BeckhoffListElementInfo element)
            : this()
        {
            // With a null element the dialog runs as a create: Editing stays false and OnLoaded
            // builds empty working copies.
            if (element == null) return;
            Editing = true;
            // The clones are edited so that Cancel or Escape leaves the original element
            // unchanged. Element keeps the original for the write-back in OnOkButtonClick.
            _innerElement = (BeckhoffListElementInfo)element.Clone();
            // The null-conditional operators give a null connection when the element has none, and
            // OnLoaded then creates an empty one.
            _innerConnection = (BeckhoffConnectionInfo)element?.Connection?.Clone();
            Element = element;
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // The null checks keep the clones from the edit constructor, and a connection set
                // through InnerConnection before loading, instead of replacing them.
                if (_innerElement == null)
                    _innerElement = new BeckhoffListElementInfo();

                if (_innerConnection == null)
                    _innerConnection = new BeckhoffConnectionInfo();

                if (_elementInfoHelper == null)
                    _elementInfoHelper = new BeckhoffListElementInfoHelper(_innerElement, _innerConnection);

                // The preview grid reads through the same helper, so data fetched by
                // OnLoadDataButtonClick appears there.
                PreviewGrid.InfoHelper = _elementInfoHelper;

                ReloadIndicator.SetElement(_innerElement);

                //Falls der Benutzer den Editmode verwendet, müssen wir die Daten mit denen des Elementes laden
                if (UseRouterCheckbox.IsChecked.Value == true)
                {
                    // Gives the router fields their initial enabled state from the checkbox,
                    // matching what the Checked/Unchecked handlers do later.
                    LocalAMSNetIDTextBox.IsEnabled = true;
                    RemoteIPv4TextBox.IsEnabled = true;
                }
                else
                {
                    LocalAMSNetIDTextBox.IsEnabled = false;
                    RemoteIPv4TextBox.IsEnabled = false;
                }

                if (Editing)
                {
                    // In edit mode the helper's data table is set up from the cloned element
                    // before the form is filled.
                    _elementInfoHelper.InitDataTable();
                    NameTextBox.Text = _innerElement.Name;
                    // The name is locked in edit mode, which is why OnOkButtonClick checks for
                    // duplicate names only when creating.
                    NameTextBox.IsEnabled = false;

                    if (_innerElement.ProgramCollection != null)
                    {
                        ProgramComboBox.IsEnabled = true;
                        ProgramComboBox.ItemsSource = _innerElement.ProgramCollection;
                        // The entry is looked up in the collection by name so that SelectedItem is
                        // an object from ItemsSource itself. First throws when no name matches.
                        ProgramComboBox.SelectedItem = _innerElement.ProgramCollection.First(x => x.Name == _innerElement.SelectedProgram.Name);
                        SetVariableGrid();
                    }

                    // Fills the connection fields from the cloned connection.
                    LoadConnection();
                }
                else
                {
                    NameTextBox.Focus();
                    // New elements start with 851 in the port box. FormToInnerConnection copies
                    // the port only when the text parses as an int.
                    ADSPortTextBox.Text = "851";
                }
            });
        }

        private void OnWindowKeyDown(object sender, KeyEventArgs args)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // Escape asks for confirmation first. Setting DialogResult closes the dialog;
                // marking the key handled on refusal keeps it open.
                if (args.Key == Key.Escape)
                {
                    if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("_General_DoYouReallyWantToCloseTheDialog_AllChangesWillBeLost_")))
                        DialogResult = false;
                    else
                        args.Handled = true;
                }
            });
        }

        /// <summary>
        /// Hier wird die Verbindung hergestellt
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private async void OnMetadataLoadButtonClickAsync(object sender, RoutedEventArgs args)
        {
            try
            {
                // Clears the grid, the selected program's variables and the preview before
                // fetching, so results from an earlier PLC or program are not mixed in.
                ResetVariables();

                // The form values must be in _innerConnection before the helper connects, because
                // the helper reads that object.
                if (!FormToInnerConnection())
                    return;

                // ConfigureAwait(true) resumes on the UI thread, which the combo box update below
                // needs.
                var task = TaskRunner.RunAsync(this, ResourcesHelper.GetValue("EditBeckhoffDataDialog_SearchForAvailableProgramsOnThePLC"), _elementInfoHelper.GetMetadata, 0);
                (await task.ConfigureAwait(true)).Handle();

                //Das ComboBox muss sich in jedem fall neu updaten!
                if (_innerElement.ProgramCollection != null && _innerElement.ProgramCollection.Count > 0)
                {
                    // The combo box is enabled and refilled only when programs were found. An
                    // empty result leaves it as it was.
                    ProgramComboBox.IsEnabled = true;
                    ProgramComboBox.ItemsSource = _innerElement.ProgramCollection;
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        private async void OnVariableReLoadButtonClickAsync(object sender, RoutedEventArgs args)
        {
            // Delegates to ReloadVariables, which catches and shows its own exceptions.
            ReloadVariables();
        }

        /// <summary>
        /// Hier wird das ausgewählte Program ausgelesen.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private async void OnProgramComboBoxSelectionChanged(object sender, RoutedEventArgs args)
        {
            try
            {
                //Hier wird das ausgewähle Programm ausgelesen.
                if (ProgramComboBox.SelectedItem is BeckhoffProgramInfo program)
                {
                    // Only a program item replaces SelectedProgram; a cleared selection keeps the
                    // previous program.
                    _innerElement.SelectedProgram = program;
                }

                //Hier muss noch drinn Stehen, dass das Programm auch noch Varieblen hat...
                if (_innerElement.SelectedProgram.BeckhoffVariableInfoCollection != null && _innerElement.SelectedProgram.BeckhoffVariableInfoCollection.Count > 0)
                {
                    // The grid is bound to the program's own collection, not to a copy.
                    VariablesGrid.ItemsSource = _innerElement.SelectedProgram.BeckhoffVariableInfoCollection;
                }

                // Filter zurücksetzen
                FilterVariableTextBox.Text = string.Empty;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Filters the variable grid by a case-insensitive substring match on the name; empty text
        /// restores the full list. The form is validated with variables first. On failure the
        /// filter text is cleared, which raises TextChanged again and takes the empty-text branch.
        /// </summary>
        private async void FilterVariableTextBox_TextChanged(object sender, RoutedEventArgs args)
        {
            //Dem SearchText wird die neu eingegebene Variable hinzugefügt.
            if (FilterVariableTextBox.Text == string.Empty)
            {
                // Empty filter: the full collection is shown again, but only when a program with
                // variables is selected.
                if (_innerElement.SelectedProgram != null && _innerElement.SelectedProgram.BeckhoffVariableInfoCollection.Count > 0)
                {
                    VariablesGrid.ItemsSource = _innerElement.SelectedProgram.BeckhoffVariableInfoCollection;
                }
                return;
            }

            if (!FormToInnerElement(true))
            {
                FilterVariableTextBox.Text = string.Empty;
                return;
            }

            // Both sides are lower-cased, so the filter "Temp" matches a variable named
            // "MAIN.temperature".
            var searchText = FilterVariableTextBox.Text.ToLower();

            //Hier holen wir alle Daten
            var rows = _innerElement.SelectedProgram.BeckhoffVariableInfoCollection
                .Where(item => item.Name.ToLower().Contains(searchText))  // Achte auf die Klammern!
                .ToList();

            // The filtered list is a new List but holds the same variable objects, so selections
            // made in the filtered view still change the program's collection.
            VariablesGrid.ItemsSource = rows;
        }

        private async void OnFilterVariableClearClickAsync(object sender, RoutedEventArgs args)
        {
            // Setting the text to empty raises TextChanged, which restores the unfiltered list.
            FilterVariableTextBox.Text = string.Empty;
        }

        private async void OnUseRouterCheckboxChecked(object sender, RoutedEventArgs args)
        {
            // Keeps the router fields in step with the checkbox. OnLoaded sets the same state when
            // the dialog opens.
            LocalAMSNetIDTextBox.IsEnabled = true;
            RemoteIPv4TextBox.IsEnabled = true;
        }

        private async void OnUseRouterCheckboxUnchecked(object sender, RoutedEventArgs args)
        {
            LocalAMSNetIDTextBox.IsEnabled = false;
            RemoteIPv4TextBox.IsEnabled = false;
        }

        private void OnSelectAllCheckBoxChecked(object sender, RoutedEventArgs args)
        {
            // Returns when the change came from UpdateSelectAllCheckBox, so syncing the header
            // does not select every row.
            if (_ignoreSelectAllCheckBox) return;

            // Row checkbox events are muted while rows change, so the header is not recomputed
            // once per row. A null program yields an empty sequence.
            _ignoreSelectCheckBox = true;
            foreach (var row in _innerElement.SelectedProgram?.BeckhoffVariableInfoCollection ?? Enumerable.Empty<BeckhoffVariableInfo>())
            {
                row.IsSelected = true;
            }
            _ignoreSelectCheckBox = false;
        }

        private void OnSelectAllCheckBoxUnchecked(object sender, RoutedEventArgs args)
        {
            // Same guard as in the checked handler, so a header sync does not clear every row.
            if (_ignoreSelectAllCheckBox) return;

            _ignoreSelectCheckBox = true;
            foreach (var row in _innerElement.SelectedProgram?.BeckhoffVariableInfoCollection ?? Enumerable.Empty<BeckhoffVariableInfo>())
            {
                row.IsSelected = false;
            }
            _ignoreSelectCheckBox = false;
        }

        // **CheckBox Event-Handler**
        private void OnCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            // Each row checkbox change recomputes the header state.
            UpdateSelectAllCheckBox();
        }

        private void OnCheckBoxUnchecked(object sender, RoutedEventArgs e)
        {
            UpdateSelectAllCheckBox();
        }

        private async void OnLoadDataButtonClick(object sender, RoutedEventArgs args)
        {
            try
            {
                // The preview is cleared before the form is read and again in the catch block, so
                // a failed load does not leave the previous preview in place. The OK handler
                // requires preview data.
                _elementInfoHelper.ClearPreviewData();

                // The connection is stored before the element because FormToInnerElement attaches
                // _innerConnection to the element. Each step shows its own validation errors.
                if (!FormToInnerConnection()) return;

                if (!FormToInnerElement()) return;

                // The lambda passes the runner's cancellation token on to the helper.
                var task = TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_LoadingData_"), async (cancellationToken) =>
                {
                    await _elementInfoHelper.GetPreviewDataAsync(cancellationToken).ConfigureAwait(true);
                }, 0);
                (await task.ConfigureAwait(true)).Handle();
            }
            catch (Exception ex)
            {
                _elementInfoHelper.ClearPreviewData();
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs args)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // The name is validated and cleaned first. Names shorter than two characters after
                // trimming get a separate message. On success the box shows the cleaned name.
                if (!ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out var cleanName))
                {
                    if (NameTextBox.Text.Trim().Length < 2)
                        MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_AtLeastTwoDigitsAreRequired_Pleas"));
                    else
                        MessageBoxHelper.Show(this, ResourcesHelper.GetValue("General_YouAreUsingAnInvalidDataSourceName_PleaseUseOnlyLettersAndNu"));
                    return;
                }
                else
                    NameTextBox.Text = cleanName;

                // Saving needs preview data that has been loaded from the source; the message ties
                // this to the columns.
                if (_elementInfoHelper.LastPreviewData == null || !_elementInfoHelper.LastPreviewData.HasData())
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_ColumnsMustNotBeEmpty_HaveYouLoadedDataFromTheSource_"));
                    return;
                }

                // The form is read again because fields may have changed since the last load.
                if (!FormToInnerConnection()) return;
                if (!FormToInnerElement()) return;

                // Duplicate names are rejected only when creating. In edit mode the name box is
                // locked, so the name is the element's own.
                DataInfo dataInfo = Core.ObdenixProject.Package.Data;

                //zuerst kein duplicate nehmen.
                if (!Editing && dataInfo.Elements[NameTextBox.Text] != null)
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheObjectNameIsAlreadyInUse_"));
                    return;
                }

                // A new element gets its name before the connection update, which derives the
                // connection name from it.
                if (!Editing) _innerElement.Name = cleanName;

                //Hier können wir den Connection updaten
                if (!UpdateConnection(_innerElement, _innerConnection))
                {
                    // UpdateConnection returns false only when the user picks Cancel in its
                    // selection dialog.
                    return; //wenn hier ein fehler auftritt kommt es ganz normal zu einer Exception.
                }

                //Zuletzt muss der connection dem InnerElement übergeben werden.
                //Dieser Schritt muss nach dem speichern passieren, da innerhalb von Updateconnection der InnerConnection überschrieben werden Kann.
                _innerElement.Connection = _innerConnection;

                // A create hands out the working copy itself as the result.
                if (!Editing) // Create
                {
                    _innerElement.Name = cleanName;
                    Element = _innerElement;

                    DialogResult = true;
                }
                else // Edit
                {
                    // An edit copies the working copy's fields onto the original instance, so
                    // existing references to it stay valid. Columns and Items are cleared and
                    // refilled, not replaced.
                    Element.Name = _innerElement.Name;
                    Element.Columns.Clear();
                    Element.Columns.AddRange(_innerElement.Columns);
                    Element.ReloadInterval = _innerElement.ReloadInterval;
                    Element.ReloadState = _innerElement.ReloadState;
                    Element.IsEnabled = _innerElement.IsEnabled;
                    Element.SelectedProgram = _innerElement.SelectedProgram;
                    Element.ProgramCollection = _innerElement.ProgramCollection;
                    Element.Items.Clear();
                    Element.Items.AddRange(_innerElement.Items);
                    Element.Value = _innerElement.Value;
                    Element.Connection = _innerElement.Connection;

                    DialogResult = true;
                }

            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs args)
        {
            WindowExtensions.TryRun(this, () =>
            {
                DialogResult = false;
            });
        }

        /// <summary>
        /// Reload the variables from the selected plc.
        /// </summary>
        private async void ReloadVariables()
        {
            try
            {
                // The connection is read first; the element is then validated without variables,
                // because the variables are about to be reloaded.
                if (!FormToInnerConnection())
                    return;

                if (!FormToInnerElement(false))
                    return;

                // A clone of the current variables is taken before ResetVariables clears the
                // collection, so the helper still receives the previous list.
                var oldVariables = (BeckhoffVariableInfoCollection)_innerElement.SelectedProgram.BeckhoffVariableInfoCollection.Clone();

                ResetVariables();

                // The progress text is formatted with the selected program's name.
                var task = TaskRunner.RunAsync(this, ResourcesHelper.GetValue("EditBeckhoffDataDialog_ReloadVariablesOfThe_0_Program", _innerElement.SelectedProgram.Name), async (cancellationToken) =>
                {
                    await _elementInfoHelper.ReloadVariables(oldVariables, cancellationToken).ConfigureAwait(true);
                }, 0);
                (await task.ConfigureAwait(true)).Handle();

                // Rebinds the grid and clears the filter once the reload has finished.
                SetVariableGrid();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        /// <summary>
        /// A null or empty collection leaves the grid binding as it is. SelectedProgram must be set
        /// here, because its collection is read without a null check.
        /// </summary>
        private void SetVariableGrid()
        {
            if (_innerElement.SelectedProgram.BeckhoffVariableInfoCollection != null && _innerElement.SelectedProgram.BeckhoffVariableInfoCollection.Count > 0)
            {
                VariablesGrid.ItemsSource = _innerElement.SelectedProgram.BeckhoffVariableInfoCollection;
            }

            // Filter zurücksetzen
            FilterVariableTextBox.Text = string.Empty;
        }

        private void ResetVariables()
        {
            // The grid is unbound before the collection is cleared in place.
            VariablesGrid.ItemsSource = null;

            if (_innerElement.SelectedProgram != null)
                _innerElement.SelectedProgram.BeckhoffVariableInfoCollection.Clear();

            _elementInfoHelper.ClearPreviewData();

            // Filter zurücksetzen
            FilterVariableTextBox.Text = string.Empty;
        }

        private void UpdateSelectAllCheckBox()
        {
            // Skipped while the select-all handlers change rows. Otherwise the header is checked
            // only if every row is selected: 3 of 4 selected unchecks it, and an empty collection
            // counts as all selected.
            if (_ignoreSelectCheckBox) return;

            var allSelected = true;
            foreach (var row in _innerElement.SelectedProgram?.BeckhoffVariableInfoCollection)
            {
                if (!row.IsSelected)
                {
                    allSelected = false;
                    break;
                }
            }

            //Hier wird das Checkbox via VisualTree gesucht.
            var headerCheckBox = FindVisualChild<CheckBox>(VariablesGrid, "SelectAllCheckBox");
            // The header checkbox sits in the grid's template, so it is found by name in the
            // visual tree. If it is not found, nothing is updated.
            if (headerCheckBox != null)
            {
                // The flag stops the header's handlers from rewriting every row.
                _ignoreSelectAllCheckBox = true;
                headerCheckBox.IsChecked = allSelected;
                _ignoreSelectAllCheckBox = false;
            }
        }

        // **Hilfsmethode zur Suche nach VisualChild**
        private T FindVisualChild<T>(DependencyObject parent, string name) where T : DependencyObject
        {
            // Depth-first search that checks each child before its subtree. It returns the first
            // match in tree order, or null when none is found.
            int childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                // Only FrameworkElements carry a Name, so other children of type T are not
                // matched.
                if (child is T t && (child as FrameworkElement)?.Name == name)
                    return t;

                var childItem = FindVisualChild<T>(child, name);
                if (childItem != null)
                    return childItem;
            }
            return null;
        }

        /// <summary>
        /// Hier wird die Connection zum Client wiederhergestellt.
        /// </summary>
        public void LoadConnection()
        {
            WindowExtensions.TryRun(this, () =>
            {
                // A null connection shows an error and leaves the fields as they are.
                if (_innerConnection == null)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_CouldNotLoadConnection_ConnectionNotFound_"));
                    return;
                }

                AMSNetIDTextBox.Text = _innerConnection.AMSNetID;
                // The port is shown as text and parsed back by FormToInnerConnection.
                ADSPortTextBox.Text = _innerConnection.ADSPort.ToString();
                UseRouterCheckbox.IsChecked = _innerConnection.UseRouter;
                LocalAMSNetIDTextBox.Text = _innerConnection.LocalAMSNetID;
                RemoteIPv4TextBox.Text = _innerConnection.RemoteIPv4;

            });
        }

        /// <summary>
        /// Updaten des Connections...
        /// </summary>
        private bool UpdateConnection(ListElementInfo listElement, ConnectionInfo innerConnection)
        {
            // Gets the data sources that reference this connection id, and the project's stored
            // connection with the same id.
            var referencedDatasources = ConnectionManagerHelper.GetDatasourceReferences(innerConnection.Id);
            var connection = MainWindow.Current?.ViewModel?.Package?.Connections?[innerConnection.Id];
            //ist der Connection bereits vorhanden? Und wurde er geändert, dann muss ich einen neuen erstellen!
            if (connection != null && !connection.Equals(innerConnection))
            {
                //wurden keine referenzen gefunden, wurde der Name des DS geändert, dann ist es ein neuer Client und ich brauche
                //hier kein Dialog...
                //Ist der Datasource der einzige, der referenziert, geht es auch ohne Dialog...
                if ((!referencedDatasources.Contains(listElement.Name) && referencedDatasources.Count > 0) || referencedDatasources.Count > 1)
                {
                    // Asks the user only when another data source shares the connection. For
                    // example, references {A, B} while saving A (count 2) or {B} while saving C. A
                    // connection referenced only by this element is changed without asking.
                    var text = "";
                    foreach (var s in referencedDatasources)
                    {
                        text += "\r\n" + s;
                    }

                    // Choice values: 1 updates all, 2 creates new, 0 cancels.
                    var q = MessageBoxHelper.Select(this, ResourcesHelper.GetValue("_General_DoYouWantToUpdateTheConnectionsForTheFollowingDatasources_") + text, new Dictionary<string, int>
                    {
                        {ResourcesHelper.GetValue("_General_UpdateAll"), 1},
                        {ResourcesHelper.GetValue("_General_CreateNew"), 2},
                        {ResourcesHelper.GetValue("_General_Cancel"), 0}
                    });
                    // Zero or less aborts the save. "Update all" keeps the id and name unchanged;
                    // "create new" names the connection after the element and clears the id.
                    if (q <= 0) return false;
                    else if (q == 2)
                    {
                        //der User möchte einen neuen Connection für diese Datenquelle erstellen.
                        innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
                        innerConnection.Id = null; //dann muss die id auf null, damit ich einen neuen erstellen kann.
                    }
                }
                else
                {
                    // No other data source is affected, so the connection is simply renamed after
                    // the element.
                    _innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
                }
            }
            else
            {
                //wenn das Element aber schon existiert, dürfen wir das Element degegen auch nicht ersetzen!
                _innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
            }
            // Only the cancel choice returns false.
            return true;
        }

        /// <summary>
        /// Pushed die Werte aus der GUI ins innere Element.
        /// </summary>
        private bool FormToInnerElement(bool validateVariables = true)
        {
            // The connection is attached before validation. The program and program list come from
            // the combo box, so an empty selection or source gives null values here.
            _innerElement.Connection = _innerConnection;
            _innerElement.SelectedProgram = (BeckhoffProgramInfo)ProgramComboBox.SelectedItem;
            _innerElement.ProgramCollection = (BeckhoffProgramInfoCollection)ProgramComboBox.ItemsSource;

            var validationResult = new ValidationResultCollection();
            // validateVariables chooses whether variables are checked as well; ReloadVariables
            // passes false because the variables are replaced.
            if (validateVariables)
                _innerElement.ValidateProgramAndVariables(validationResult);
            else
                _innerElement.ValidateProgram(validationResult);

            // All error messages are joined into one box, and false stops the caller.
            if (validationResult.Errors.Count > 0)
            {
                var sb = new StringBuilder();
                sb.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                sb.AppendLine();
                foreach (var result in validationResult.Errors)
                {
                    sb.AppendLine(result.Message);
                }

                MessageBoxHelper.ShowError(this, sb.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pushed die Werte aus der GUI ins innere Element.
        /// </summary>
        private bool FormToInnerConnection()
        {
            //Vor dem Validierne muss man die Eingaben ins Inner setzen. 
            //Ansonsten verlässt man das Textfield nicht. (MS Bug?!)
            _innerConnection.AMSNetID = AMSNetIDTextBox.Text;
            // A port that does not parse keeps the previous ADSPort value, so an empty box does
            // not reset it.
            if (int.TryParse(ADSPortTextBox.Text, out var port))
            {
                _innerConnection.ADSPort = port;
            }
            _innerConnection.UseRouter = UseRouterCheckbox.IsChecked.Value;
            _innerConnection.LocalAMSNetID = LocalAMSNetIDTextBox.Text;
            _innerConnection.RemoteIPv4 = RemoteIPv4TextBox.Text;

            //hier wird der connection erneut gecheckt.
            var validationResult = new ValidationResultCollection();
            // Validation runs only after every field has been copied, so it sees the current form
            // values.
            _innerConnection.Validate(validationResult);
            if (validationResult.Errors.Count > 0)
            {
                var sb = new StringBuilder();
                sb.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                sb.AppendLine();
                foreach (var result in validationResult.Errors)
                {
                    sb.AppendLine(result.Message);
                }

                MessageBoxHelper.ShowError(this, sb.ToString());
                return false;
            }

            return true;
        }
    }
}
