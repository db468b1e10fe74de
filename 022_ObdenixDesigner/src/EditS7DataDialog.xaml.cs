/*
 * Creates or edits an S7 list data element in a dialog. Edits go into working objects
 * (_innerElement, _innerConnection): in edit mode these are Clone() results of the element and its
 * connection, in create mode they are new instances. OnLoaded builds an S7ListElementInfoHelper
 * over them, binds the variables grid to _innerElement.Primitives and fills the connection fields.
 * Adding, pasting and deleting variables change that collection and then reset the helper's
 * preview columns. OK copies the form into the working objects, validates them and resolves a
 * connection shared with other data sources, then writes the result into Element. OnClosing
 * disposes the helper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Media;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Obdenix.Common.Helpers;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.Data;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using Obdenix.S7;
using Syncfusion.UI.Xaml.Grid;
using Clipboard = System.Windows.Clipboard;
using UserControl = System.Windows.Controls.UserControl;

namespace Obdenix.Designer
{
    public partial class EditS7DataDialog : ObdenixWindow, ISharedConnectionDialog
    {
        /// <summary>
        /// Working S7 connection that the form reads from and writes to, and that OK finally
        /// assigns to Element.Connection.
        /// </summary>
        private S7ConnectionInfo _innerConnection;

        /// <inheritdoc />
        public ConnectionInfo InnerConnection
        {
            get => _innerConnection;
            set
            {
                // A direct cast: a null value is stored as null, while a ConnectionInfo of another
                // type throws InvalidCastException.
                _innerConnection = (S7ConnectionInfo)value;
                // The helper is null until OnLoaded creates it. In create mode OnLoaded keeps a
                // connection set here, but in edit mode it replaces it with a clone of the
                // element's own connection.
                if (_elementInfoHelper != null)
                {
                    _elementInfoHelper.InnerConnection = _innerConnection;
                }
            }
        }

        /// <summary>
        /// Gets the real element.
        /// </summary>
        internal S7ListElementInfo Element { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this dialog is used for editing or not.
        /// </summary>
        private bool Editing { get; }

        /// <summary>
        /// Working copy of the element; the grid and the helper operate on it, and its values reach
        /// Element only when OK succeeds.
        /// </summary>
        private S7ListElementInfo _innerElement;
        /// <summary>
        /// Created in OnLoaded with the working element and connection, and disposed and cleared in
        /// OnClosing.
        /// </summary>
        private S7ListElementInfoHelper _elementInfoHelper;

        /// <summary>
        /// Initializes a new instance of the <see cref="EditS7DataDialog"/> class.
        /// </summary>
        internal EditS7DataDialog()
        {
            this.InitializeComponent();

            // Packages of type Data hide the reload indicator and its separator.
            if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
            {
                ReloadIndicator.Visibility = Visibility.Collapsed;
                ReloadIndicatorSeparator.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EditS7DataDialog"/> class when used to edit a data element.
        /// </summary>
        /// <param name="element"> The data element that should be edited. </param>
        internal EditS7DataDialog(S7ListElementInfo element)
            : this()
        {
            // A null element puts the dialog in create mode, in which OK checks the entered name
            // before accepting it.
            if (element != null)
            {
                this.Editing = true;
                this.Element = element;
            }
            else
            {
                this.Editing = false;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                if (this.Editing)
                {
                    // The working element is cloned from Element, and the working connection is
                    // then cloned from that clone's connection.
                    this._innerElement = this.Element?.Clone() as S7ListElementInfo;
                    this._innerConnection = (this._innerElement?.Connection as S7ConnectionInfo)?.Clone() as S7ConnectionInfo;

                    this.NameTextBox.Text = this.Element.Name;
                    // The name is locked in edit mode, and OK skips name checks when editing.
                    this.NameTextBox.IsEnabled = false;
                }

                // In create mode all three are still null here, so defaults are created; the
                // helper built below needs non-null element and connection.
                this.Element ??= new S7ListElementInfo();
                this._innerElement ??= new S7ListElementInfo();
                this._innerConnection ??= new S7ConnectionInfo();

                this.NameTextBox.Focus();

                // The helper must exist before the preview grid receives it and before it loads
                // data from the working element.
                this._elementInfoHelper = new S7ListElementInfoHelper(this._innerElement, this._innerConnection);

                this.PreviewGrid.InfoHelper = this._elementInfoHelper;
                this._elementInfoHelper.LoadDataFromInnerElement();

                // Binding the collection itself means additions and removals made elsewhere in
                // this class appear in the grid; ValidateVariable also reads this ItemsSource for
                // its duplicate check.
                this.VariablesGrid.ItemsSource = this._innerElement.Primitives;

                this.ReloadIndicator.SetElement(this._innerElement);

                // Copies IP, rack and slot from the working connection into the text boxes.
                this.LoadConnection();
                this.VariablesGrid.UpdateLayout();
                this.VariablesGrid.View.Refresh();
            });
        }

        /// <summary>
        /// Handles the <see cref="Window.Closing"/> event of this class.
        /// </summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="args"> The <see cref="CancelEventArgs"/> instance containing the event data. </param>
        private void OnClosing(object sender, CancelEventArgs args)
        {
            // The guard covers a close before OnLoaded ran or a second Closing event; the field is
            // cleared so later handlers using ?. skip it.
            if (this._elementInfoHelper != null)
            {
                this._elementInfoHelper.Dispose();
                this._elementInfoHelper = null;
            }
        }

        /// <summary>
        /// Handles the <see cref="Window.KeyDown"/> event of this class.
        /// </summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="args"> The <see cref="KeyEventArgs"/> instance containing the event data. </param>
        private void OnWindowKeyDown(object sender, KeyEventArgs args)
        {
            this.TryRun(() =>
            {
                // Declining the confirmation marks the key handled. Accepting sets DialogResult
                // false, which closes the dialog without saving.
                if (args.Key == Key.Escape)
                {
                    // Close on Escape press.
                    if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("_General_DoYouReallyWantToCloseTheDialog_AllChangesWillBeLost_")))
                    {
                        this.DialogResult = false;
                    }
                    else
                    {
                        args.Handled = true;
                    }
                }
                else if (args.Key == Key.V && args.KeyboardDevice.Modifiers == ModifierKeys.Control)
                {
                    this.TryPasteVariablesFromClipboard();
                }
            });
        }

        /// <summary>
        /// Handles the <see cref="TextBox.Loaded"/> event of the edit textbox in the <see cref="VariablesGrid"/>.
        /// </summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="args"> The <see cref="RoutedEventArgs"/> instance containing the event data. </param>
        private void OnVariablesEditTextBoxLoaded(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                // The caret moves to the end of the text only when the editor actually received
                // focus.
                if (sender is TextBox textBox && textBox.Focus())
                {
                    textBox.SelectionStart = textBox.Text.Length;
                }
            });
        }

        /// <summary>
        /// Handles the <see cref="ComboBox.Loaded"/> event of the VariableType
        /// combobox in the <see cref="VariablesGrid"/>.
        /// </summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="args"> The <see cref="RoutedEventArgs"/> instance containing the event data. </param>
        private void OnVariableTypeComboBoxLoaded(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                if (sender is ComboBox comboBox)
                {
                    // Each name is parsed back to its VarType value, so the list holds enum values
                    // rather than strings, in declaration order.
                    var names = Enum.GetNames(typeof(VarType));
                    foreach (var name in names)
                    {
                        comboBox.Items.Add(Enum.Parse(typeof(VarType), name));
                    }
                }
            });
        }

        /// <summary>
        /// Handles the <see cref="Selector.SelectionChanged"/> event of the VariableType
        /// combobox in the <see cref="VariablesGrid"/>.
        /// </summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="args"> The <see cref="RoutedEventArgs"/> instance containing the event data. </param>
        private void OnVariableTypeComboBoxSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            this.TryRun(() =>
            {
                // Only changes made while the drop-down is open clear the grid selection;
                // programmatic changes while it is closed are ignored.
                if (sender is ComboBox comboBox && comboBox.IsDropDownOpen)
                {
                    this.VariablesGrid.ClearSelections(false);
                }
            });
        }

        /// <summary>
        /// Handles the <see cref="ComboBox.Loaded"/> event of the datatype
        /// combobox in the <see cref="VariablesGrid"/>.
        /// </summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="args"> The <see cref="RoutedEventArgs"/> instance containing the event data. </param>
        private void OnDatatypeComboBoxLoaded(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                if (sender is ComboBox comboBox)
                {
                    // Fills the editor with every DataType value, parsed back from its name.
                    var names = Enum.GetNames(typeof(DataType));
                    foreach (var name in names)
                    {
                        comboBox.Items.Add(Enum.Parse(typeof(DataType), name));
                    }
                }
            });
        }

        /// <summary>
        /// Handles the <see cref="Selector.SelectionChanged"/> event of the datatype
        /// combobox in the <see cref="VariablesGrid"/>.
        /// </summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="args"> The <see cref="RoutedEventArgs"/> instance containing the event data. </param>
        private void OnDatatypeComboBoxSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
             this.TryRun(() =>
             {
                 // As for the VariableType editor, selection is cleared only while the user has
                 // the drop-down open.
                 if (sender is ComboBox comboBox && comboBox.IsDropDownOpen)
                 {
                     this.VariablesGrid.ClearSelections(false);
                 }
             });
        }

        private void OnVariablesGridCurrentCellEndEdit(object sender, CurrentCellEndEditEventArgs e)
        {
            this.TryRun(() =>
            {
                // Variables define the preview columns, so every finished cell edit resets them to
                // empty columns.
                this._elementInfoHelper?.LoadEmptyPreviewColumns();
            });
        }

        private void OnVariablesGridRowValidating(object sender, RowValidatingEventArgs args)
        {
            this.TryRun(() =>
            {
                try
                {
                    // Only rows holding a primitive variable in an SfDataGrid are validated; every
                    // other row is rejected.
                    if (args.RowData is S7ListElementPrimitiveVariableInfo primVar && sender is SfDataGrid)
                    {
                        args.IsValid = this.ValidateVariable(primVar);
                    }
                    else
                    {
                        args.IsValid = false;
                    }
                }
                catch
                {
                    args.IsValid = false;
                    throw;
                }
            });
        }

        private void OnAddVariableButtonClick(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                // Picks the first unused name Variable_1, Variable_2 and so on: with Variable_1
                // and Variable_2 present, the result is Variable_3. The comparison is
                // case-sensitive, and the name stays empty if no number is free.
                var nameStart = "Variable_";
                var name = string.Empty;

                for (var i = 1; i < int.MaxValue; i++)
                {
                    name = nameStart + i.ToString();
                    if (!this._innerElement.Primitives.Any(p => p.Name.Equals(name)))
                    {
                        break;
                    }

                    name = string.Empty;
                }

                // The target DB number comes from the text box and falls back to 0 when it is not
                // an integer.
                if (!int.TryParse(this.DataBlockTextBox.Text, out var dataBlock))
                {
                    dataBlock = 0;
                }

                // The list is walked in order. Each variable in the same DB whose offset is at or
                // above the running offset moves it to the next offset after that variable. With
                // offsets listed as 4 then 0, the offset advances past 4 and the 0 entry is
                // skipped.
                var offset = "0";
                foreach (var primVar in this._innerElement.Primitives)
                {
                    if (primVar.DbNum == dataBlock && S7Helper.ParseOffset(offset) <= S7Helper.ParseOffset(primVar.Offset))
                    {
                        offset = S7Helper.CalculateNextOffset(primVar.Offset, primVar.Vartype);
                    }
                }

                // New variables default to type Int.
                var var = new S7ListElementPrimitiveVariableInfo(name, offset, VarType.Int, dataBlock);
                this._innerElement.Primitives.Add(var);

                // Preview columns are reset because the variable set changed.
                this._elementInfoHelper.LoadEmptyPreviewColumns();
            });
        }

        private void OnPasteVariableButtonClick(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                this.TryPasteVariablesFromClipboard();
            });
        }

        private void OnVariablesGridGridPasteContent(object sender, GridCopyPasteEventArgs args)
        {
            this.TryRun(() =>
            {
                this.TryPasteVariablesFromClipboard();
            });
        }

        private void OnDeleteVariablesButtonClick(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                // The button's CommandParameter carries the row's variable; other parameters are
                // ignored.
                if (sender is Button button && button.CommandParameter is S7ListElementPrimitiveVariableInfo variable)
                {
                    if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("_General_AreYouSureYouWantToDeleteThisSubscription_"), MessageBoxButton.YesNo))
                    {
                        this.RemoveVariable(variable);
                    }
                }
            });
        }

        private void OnVariablesGridRecordDeleting(object sender, RecordDeletingEventArgs args)
        {
            this.TryRun(() =>
            {
                // Refusing cancels the grid's own deletion and resets the preview columns.
                if (!MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("_General_AreYouSureYouWantToDeleteThisSubscription_"), MessageBoxButton.YesNo))
                {
                    args.Cancel = true;
                    this._elementInfoHelper.LoadEmptyPreviewColumns();
                }
            });
        }

        private async void OnLoadDataButtonClick(object sender, RoutedEventArgs args)
        {
            await this.TryRunAsync(async () =>
            {
                // The && means the connection form is read only if the element validates; a
                // failure in either shows its message and loads nothing.
                if (this.FormToInnerElement() && this.FormToInnerConnection())
                {
                    // Preview loading is cancelled after 30 seconds; ConfigureAwait(true) resumes
                    // on the UI thread.
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                    await this._elementInfoHelper.GetPreviewDataAsync(cts.Token).ConfigureAwait(true);

                    // An empty result simply ends the handler; no further step follows in either
                    // case.
                    if (this._elementInfoHelper.LastPreviewData?.DataTable == null)
                    {
                        return;
                    }
                }
            }).ConfigureAwait(true);
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                var package = ObdenixProject.Package;

                if (!this.Editing)
                {
                    // Only create mode validates the name; the cleaned name replaces the text and
                    // the element's name.
                    if (!ConvertHelper.ValidateAndCleanDataSourceName(this.NameTextBox.Text, out var cleanedName))
                    {
                        MessageBoxHelper.Show(
                            this,
                            ResourcesHelper.GetValue(
                                "_General_TheDataSourceNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                        return;
                    }

                    this.NameTextBox.Text = cleanedName;
                    this._innerElement.Name = cleanedName;

                    if (this.Editing)
                    {
                        // Check for duplicate names
                        if (package.Data.Elements.Where(e => !e.Equals(this.Element)).ToList().IsUnique(this.NameTextBox.Text, i => i.Name, StringComparison.OrdinalIgnoreCase) == false)
                        {
                            MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_"));
                            return;
                        }
                    }
                    else if (package.Data.Elements[this.NameTextBox.Text] != null)
                    {
                        MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_"));
                        return;
                    }
                }

                // The helper first writes its data into the working element, and then the form
                // fields are copied and validated.
                this._elementInfoHelper.SaveDataToInnerElement();
                if (!this.FormToInnerElement() || !this.FormToInnerConnection())
                {
                    return;
                }

                // In create mode this passes the blank Element made in OnLoaded. A false result
                // means the user cancelled the connection prompt, and the dialog stays open.
                if (!this.UpdateConnection(this.Element, this._innerConnection))
                {
                    return;
                }

                // In create mode the working element becomes Element. In edit mode its fields are
                // copied onto the existing instance, so callers holding that reference see the
                // changes. The Primitives collection is assigned by reference.
                if (!this.Editing)
                {
                    this.Element = this._innerElement;
                }
                else
                {
                    // Copy values to the element from the inner element
                    this.Element.Name = this._innerElement.Name;
                    this.Element.MaxItems = this._innerElement.MaxItems;
                    this.Element.Primitives = this._innerElement.Primitives;
                    this.Element.ReloadInterval = this._innerElement.ReloadInterval;
                    this.Element.ReloadState = this._innerElement.ReloadState;
                    this.Element.IsEnabled = this._innerElement.IsEnabled;
                }

                // Connection, columns and items are assigned in both modes before the binding
                // update.
                this.Element.Connection = this._innerConnection;
                this.Element.Columns = this._innerElement.Columns;
                this.Element.Items = this._innerElement.Items;

                // Called only after every property above is assigned.
                this.Element.UpdateWithNewItemsListForControlBinding();

                // Setting DialogResult true closes the dialog and reports success.
                this.DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                this.DialogResult = false;
            });
        }

        /// <summary>
        /// Initialize the gui with the current inner connection.
        /// </summary>
        public void LoadConnection()
        {
            this.TryRun(() =>
            {
                // Reports an error and leaves the text boxes unchanged when no connection exists.
                if (this._innerConnection == null)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_CouldNotLoadConnection_ConnectionNotFound_"));
                    return;
                }

                this.IpTextBox.Text = this._innerConnection.Ip;
                // Invariant culture keeps the numbers free of locale-specific formatting.
                this.RackTextBox.Text = this._innerConnection.Rack.ToString(CultureInfo.InvariantCulture);
                this.SlotTextBox.Text = this._innerConnection.Slot.ToString(CultureInfo.InvariantCulture);
            });
        }

        /// <summary>
        /// Updates the old data source reference to the new one.
        /// </summary>
        /// <param name="innerConnection"> new connection</param>
        /// <returns> whether the update was successfull</returns>
        private bool UpdateConnection(ListElementInfo listElement, ConnectionInfo innerConnection)
        {
            // Names of the data sources that reference this connection id.
            var datasourcesWithSameConnection = ConnectionManagerHelper.GetDatasourceReferences(innerConnection.Id);

            // The project's stored version of the connection; it is null if any link in the chain
            // is null or no connection has this id.
            var originalConnection = MainWindow.Current?.ViewModel?.Package?.Connections?[innerConnection.Id];

            // Sharing is examined only when the edited connection differs from the stored one.
            if (originalConnection != null && !originalConnection.Equals(innerConnection))
            {
                // Prompts when other data sources use this connection. A list [A] while editing A
                // gives no prompt, while [A, B], or [B] while editing A, do.
                if ((!datasourcesWithSameConnection.Contains(listElement.Name) && datasourcesWithSameConnection.Count > 0) || datasourcesWithSameConnection.Count > 1)
                {
                    var filesText = "";
                    foreach (var element in datasourcesWithSameConnection)
                    {
                        filesText += "\r\n" + element;
                    }

                    // The dictionary maps each button to a result code: 1 updates all, 2 creates a
                    // new connection, 0 cancels.
                    var result = MessageBoxHelper.Select(this, ResourcesHelper.GetValue("_General_DoYouWantToUpdateTheConnectionsForTheFollowingDatasources_") + filesText, new Dictionary<string, int>
                    {
                        {
                            ResourcesHelper.GetValue("_General_UpdateAll"), 1
                        },
                        {
                            ResourcesHelper.GetValue("_General_CreateNew"), 2
                        },
                        {
                            ResourcesHelper.GetValue("_General_Cancel"), 0
                        }
                    });

                    // A cancel, or any non-positive result, returns false so OK stops.
                    if (result <= 0)
                    {
                        return false;
                    }

                    // Creating a new connection renames it after the element and clears its Id, so
                    // it no longer carries the shared id.
                    if (result == 2)
                    {
                        innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(this._innerElement.Name);
                        innerConnection.Id = null;
                    }

                    // Update all returns without renaming the shared connection.
                    return true;
                }
            }

            // In every other case the working connection is named after the element.
            this._innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(this._innerElement.Name);

            return true;
        }

        /// <summary>
        /// Takes all the Infos from the GUI to the innerElement.
        /// </summary>
        /// <returns> whether the transfer was successfull</returns>
        private bool FormToInnerElement()
        {
            // The name is copied before validation so the element validates with the entered name.
            this._innerElement.Name = this.NameTextBox.Text;

            var validationResults = new ValidationResultCollection();
            // Validation runs with the existing-column check switched off, and the flag is reset
            // right after.
            ObjectContext.Set(ObjectContextID.DoNotCheckForExistingDataSourceColumns, true);
            this._innerElement.Validate(validationResults);
            ObjectContext.Set(ObjectContextID.DoNotCheckForExistingDataSourceColumns, false);
            // Errors are listed and block the transfer, while warnings are shown and still return
            // true.
            if (validationResults.Errors.Count > 0)
            {
                var message = new StringBuilder();
                message.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                message.AppendLine();
                foreach (var item in validationResults.Errors)
                {
                    message.AppendLine(item.Message);
                }

                MessageBoxHelper.ShowError(this, message.ToString());
                return false;
            }

            if (validationResults.Warnings.Count > 0)
            {
                var message = new StringBuilder();
                message.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                message.AppendLine();
                foreach (var item in validationResults.Warnings)
                {
                    message.AppendLine(item.Message);
                }

                MessageBoxHelper.ShowWarning(this, message.ToString());
            }

            return true;
        }

        /// <summary>
        /// Takes all the Infos from the GUI to the inner Connection.
        /// </summary>
        /// <returns> whether the transfer was successfull</returns>
        private bool FormToInnerConnection()
        {
            // The IP is not checked here; only the connection's Validate call below judges it.
            this._innerConnection.Ip = this.IpTextBox.Text;
            // A rack or slot that cannot be parsed or is negative shows an error and the method
            // returns false without storing that value.
            if (!short.TryParse(this.RackTextBox.Text, out var rack) || rack < 0)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditS7DataDialog_RackMustBeANumberBetween0And32767_"));
                return false;
            }

            // Rack is stored before slot is parsed, so a bad slot leaves the new rack in the
            // working connection.
            this._innerConnection.Rack = rack;
            if (!short.TryParse(this.SlotTextBox.Text, out var slot) || slot < 0)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditS7DataDialog_SlotMustBeANumberBetween0And32767_"));
                return false;
            }

            this._innerConnection.Slot = slot;

            // Validation runs only after IP, rack and slot are stored.
            var validationResults = new ValidationResultCollection();
            this._innerConnection.Validate(validationResults);
            if (validationResults.Errors.Count > 0)
            {
                var valitaionMessage = new StringBuilder();
                valitaionMessage.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                valitaionMessage.AppendLine();
                foreach (var item in validationResults.Errors)
                {
                    valitaionMessage.AppendLine(item.Message);
                }

                MessageBoxHelper.ShowError(this, valitaionMessage.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// A null variable throws. A variable not in the collection returns false, but the preview
        /// columns are reset in both cases.
        /// </summary>
        private bool RemoveVariable(S7ListElementPrimitiveVariableInfo variable)
        {
            var result = false;
            if (variable == null)
            {
                throw new ArgumentNullException(nameof(variable));
            }

            if (this._innerElement.Primitives.Contains(variable))
            {
            result = this._innerElement.Primitives.Remove(variable);
            }

            this._elementInfoHelper.LoadEmptyPreviewColumns();
            return result;
        }

        /// <summary>
        /// Validates the row in the variables grid.
        /// </summary>
        /// <param name="primVar"> Primitive variable that is being validated. </param>
        /// <param name="notifyErrors"> Whether to notify if there were errors.. </param>
        /// <returns> <c>true</c> if the variable is valid, <c>false</c> otherwise. </returns>
        private bool ValidateVariable(S7ListElementPrimitiveVariableInfo primVar, bool notifyErrors = true)
        {
            // Check if name is empty
            var nameEmpty = string.IsNullOrEmpty(primVar.Name);

            // Check if name is a valid column name
            var nameNotValid = !DataSourceHelper.IsValidColumnName(primVar.Name);

            // Check for duplicate names
            var gridItems = this.VariablesGrid.ItemsSource as S7ListElementPrimitiveVariableInfoCollection;
            // The row itself is excluded by Equals; names compare case-sensitively. A grid without
            // this collection type yields no duplicate.
            var duplicateName = gridItems?.Where(p => !p.Equals(primVar)).Any(p => p.Name.Equals(primVar.Name)) == true;

            var valid = !nameEmpty && !duplicateName && !nameNotValid;

            // Notify errors
            if (notifyErrors)
            {
                // Only one message is shown, checked in this order: empty name, invalid name,
                // duplicate name.
                if (nameEmpty)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditS7DataDialog_TheVariableNameMustNotBeEmpty_"));
                }
                else if (nameNotValid)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditS7DataDialog_TheNameMustContainOnlyLetters_NumbersAndUnderscores_"));
                }
                else if (duplicateName)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditS7DataDialog_ThereIsAlreadyAVariableWithTheDesiredName_"));
                }
                else if (!valid || nameNotValid)
                {
                    SystemSounds.Exclamation.Play();
                }
            }

            // A false result rejects the grid row.
            return valid && !nameNotValid;
        }

        /// <summary>
        /// Pastes variables in clipboard into the list.
        /// </summary>
        private void TryPasteVariablesFromClipboard()
        {
            // With false and no message, a generic error is shown. Any non-empty message is shown
            // as an error, including a successful paste that had issues. A clean success shows
            // nothing. Preview columns are reset in all cases.
            if (!this.TryPasteVariablesFromClipboard(out var message) && string.IsNullOrEmpty(message))
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditS7DataDialog_CouldNotPasteVariablesFromClipboard_ErrorUnknown_PleaseMakeS"));
            }
            else if (!string.IsNullOrEmpty(message))
            {
                MessageBoxHelper.ShowError(this, message);
            }

            this._elementInfoHelper.LoadEmptyPreviewColumns();
        }

        /// <summary>
        /// Pastes variables in clipboard into the list.
        /// </summary>
        /// <param name="message"> The output message. </param>
        /// <returns> <c>true</c> if successful, <c>false</c> otherwise. </returns>
        private bool TryPasteVariablesFromClipboard(out string message)
        {
            // Set for any line that was skipped or adjusted, not only for duplicates, so that the
            // collected message is kept.
            var hadDuplicates = false;

            if (Clipboard.ContainsText())
            {
                // Pasted variables go to the DB number in the text box, or DB 0 when it is not an
                // integer.
                if (!int.TryParse(this.DataBlockTextBox.Text, out var dataBlock))
                {
                    dataBlock = 0;
                }

                // The message starts as a heading, and each issue is appended to it.
                message = ResourcesHelper.GetValue("EditS7DataDialog_EncounteredIssues_");
                var pastedVariables = new List<S7ListElementPrimitiveVariableInfo>();

                try
                {
                    // Get data from clipboard (Excel columns seperated by tabs, lines by newline)
                    var clipboardContent = Clipboard.GetText().Replace("\r", string.Empty).Split('\n');

                    foreach (var line in clipboardContent)
                    {
                        // Trim tabs at the beginning.
                        var columns = line.TrimStart('\t').Split('\t');

                        // Replace name by variable name + index if already in use.
                        var name = columns[0];

                        if (string.IsNullOrEmpty(name))
                        {
                            // these are fine, might be "the last line"
                            continue; // Next line
                        }

                        // An 11-column row named Static is a declaration header line and is
                        // skipped.
                        if (columns.Length == 11 && name.Equals("Static", StringComparison.InvariantCulture))
                        {
                            // This is the first line from optimized db (declaration block)
                            continue;
                        }

                        // A taken name gets a numeric suffix, checked against existing and already
                        // pasted variables. If Speed exists, the result is Speed_1, or Speed_2 if
                        // Speed_1 is taken too.
                        if (this._innerElement.Primitives.Any(p => p.Name.Equals(name, StringComparison.InvariantCulture)) || pastedVariables.Any(a => a.Name.Equals(name, StringComparison.InvariantCulture)))
                        {
                            for (var i = 1; i < int.MaxValue; i++)
                            {
                                name = $"{columns[0]}_{i}";
                                if (!this._innerElement.Primitives.Any(p => p.Name.Equals(name, StringComparison.InvariantCulture)) && !pastedVariables.Any(a => a.Name.Equals(name, StringComparison.InvariantCulture)))
                                {
                                    break;
                                }

                                name = string.Empty;
                            }
                        }

                        // Skip variable if name could not be found
                        if (string.IsNullOrEmpty(name))
                        {
                            // An empty name means no free suffix was found, and the line is
                            // skipped.
                            hadDuplicates = true;
                            message += $"\r\n\r\n'{columns[0]}': {ResourcesHelper.GetValue("EditS7DataDialog_NameAlreadyInUse_")}";
                            continue; // Next line
                        }

                        // Lines with fewer than three columns lack type or offset and are skipped
                        // with a note.
                        if (columns.Length < 3)
                        {
                            hadDuplicates = true;
                            message += $"\r\n\r\n'{name}': {ResourcesHelper.GetValue("EditS7DataDialog_SkippedRow_DataNotInExpectedFormat_")}";
                            continue; // Next line
                        }

                        // An unknown type name is noted and falls back to Int.
                        if (!S7Helper.TryGetVarTypeFromTiaName(columns[1], out var varType))
                        {
                            hadDuplicates = true;
                            message += $"\r\n\r\n'{name}': {ResourcesHelper.GetValue("EditS7DataDialog_DefaultedTo_Int_CouldNotParseTheDataType_0_", columns[1])}";
                            varType = VarType.Int;
                        }

                        // Replace '...' in offset by the one from the last pasted variable.
                        var offset = columns[2];
                        // For "..." the offset is derived. The first pasted variable uses the same
                        // rule as the add button over existing variables in this DB, and each
                        // later one follows the previously pasted variable.
                        if (offset.Equals("..."))
                        {
                            var lastPastedVar = pastedVariables.LastOrDefault();
                            if (lastPastedVar == null)
                            {
                                offset = "0";
                                foreach (var existingVar in this._innerElement.Primitives)
                                {
                                    if (existingVar.DbNum == dataBlock && S7Helper.ParseOffset(offset) <= S7Helper.ParseOffset(existingVar.Offset))
                                    {
                                        offset = S7Helper.CalculateNextOffset(existingVar.Offset, existingVar.Vartype);
                                    }
                                }
                            }
                            else
                            {
                                offset = S7Helper.CalculateNextOffset(lastPastedVar.Offset, lastPastedVar.Vartype);
                            }
                        }
                        else
                        {
                            // A malformed explicit offset aborts the whole paste with only this
                            // message; nothing is added.
                            if (!S7Helper.ValidateTiaOffset(offset))
                            {
                                message = ResourcesHelper.GetValue("EditS7DataDialog_OffsetMalformed_ItIsOnlyPossibleToPasteDataFromUnoptimizedDa");
                                return false;
                            }
                        }

                        // Create primitive variable.
                        var primVar = new S7ListElementPrimitiveVariableInfo(name, offset, varType, dataBlock);
                        pastedVariables.Add(primVar);
                    }

                    // No usable lines (for example only blanks or headers) is reported as a
                    // failure.
                    if (!pastedVariables.Any())
                    {
                        message = ResourcesHelper.GetValue("_General_CouldNotInsert_ClipboardDidNotContainUsefulData_");
                        return false;
                    }

                    // Variables are added together only after every line is processed, so an abort
                    // or exception earlier adds none of them.
                    this._innerElement.Primitives.AddRange(pastedVariables);

                    // Without issues the message is cleared, so the caller shows nothing.
                    if (!hadDuplicates)
                    {
                        message = string.Empty;
                    }

                    return true;
                }
                catch (Exception e)
                {
                    // Any exception is reported as a failed paste, with the exception's message
                    // appended.
                    message = ResourcesHelper.GetValue("_General_CouldNotPasteData_") + "\r\n" + e.Message;
                    return false;
                }
            }

            // Reached when the clipboard holds no text.
            message = ResourcesHelper.GetValue("_General_ClipboardEmpty_");
            return false;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs args)
        {
            this.TryRun(() =>
            {
                // Opens the link's absolute URI and marks the navigation handled.
                ProcessHelper.OpenPath(args.Uri.AbsoluteUri);
                args.Handled = true;
            });
        }

        /// <summary>
        /// Forwards an unhandled mouse wheel event to the parent of the sender (a Panel, or else a
        /// Control) as a new MouseWheel event, so the outer area scrolls instead of the inner
        /// control. The original is marked handled, and exceptions are swallowed.
        /// </summary>
        private void HandoverMouseWheel(object sender, MouseWheelEventArgs args)
        {
            try
            {
                if (args.Handled == false)
                {
                    args.Handled = true;
                    var eventArg = new MouseWheelEventArgs(args.MouseDevice, args.Timestamp, args.Delta)
                    {
                        RoutedEvent = MouseWheelEvent, Source = sender
                    };

                    ((sender as Panel)?.Parent as UIElement ?? (sender as Control)?.Parent as UIElement)?.RaiseEvent(eventArg);
                }
            }
            catch
            {
                // intentionally left blank
            }
        }
    }
}
