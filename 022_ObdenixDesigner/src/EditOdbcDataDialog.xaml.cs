/*
 * Runs a WPF dialog that creates or edits a generic ODBC list data source from a name, a
 * connection string and a statement, with a preview of loaded data. All edits go to a private copy
 * of the element and of its connection. The original element changes only when OK succeeds; in
 * create mode the copy itself becomes the result. OnLoaded creates the info helper that the
 * preview grid, the load button and OnClosed then use. FormToElement is the shared step that
 * checks the form and writes it into the copy, and both loading data and OK call it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;

using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.ViewModels;
using Obdenix.Localization;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for EditOdbcDataDialog.xaml
    /// </summary>
    public partial class EditOdbcDataDialog : ObdenixWindow, ISharedConnectionDialog
    {
        /// <summary>
        /// Working copy that the form writes into: a clone of the element when editing, or created
        /// in OnLoaded when creating.
        /// </summary>
        private GenericOdbcListElementInfo _innerElement;
        private OdbcListElementInfoHelper _elementInfoHelper;
        /// <summary>
        /// Working connection, kept apart from the element's own connection until OK assigns it.
        /// </summary>
        private GenericOdbcConnectionInfo _innerConnection;

        /// <summary>
        /// Exposes the working connection as the base ConnectionInfo type; the setter casts, so
        /// assigning a connection of another type throws InvalidCastException.
        /// </summary>
        public ConnectionInfo InnerConnection 
        {
            get => _innerConnection;
            set => _innerConnection = (GenericOdbcConnectionInfo)value;
        }

        /// <summary>
        /// Gets a flag indicating, if the dialog is used for editing or creation.
        /// </summary>
        internal bool Editing { get; }

        /// <summary>
        /// Gets the element which is currently edited by the dialog.
        /// </summary>
        internal GenericOdbcListElementInfo Element { get; private set; }

        #region Constructors

        /// <summary>
        /// Creates a new (empty) instance of EditOdbcDataDialog.
        /// </summary>
        internal EditOdbcDataDialog() : base()
        {
            this.InitializeComponent();

            // For packages of the Data type, the reload indicator and its separator are hidden.
            if (Core.ObdenixProject.Package.Type == PackageInfoTypes.Data)
            {
                ReloadIndicator.Visibility = System.Windows.Visibility.Collapsed;
                ReloadIndicatorSeparator.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Creates a new instance of EditOdbcDataDialog, representing the specified element.
        /// </summary>
        /// <param name="element">The element to edit.</param>
        internal EditOdbcDataDialog(GenericOdbcListElementInfo element) : base()
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element), ResourcesHelper.GetValue("_General_ElementMustNotBeNull_UseTheZeroArgumentConstructorInstead_"));
            }

            LocalizationManager.SetResourceValue(LocalizationManager.Property(this, Window.TitleProperty), "EditOdbcDataDialog_EditODBCData");
            
            this.Editing = true;
            this.Element = element;
            // Cloning keeps edits off the passed element; OnOKButtonClick copies the values back
            // one by one.
            _innerElement = (GenericOdbcListElementInfo)this.Element.Clone();

            InitializeComponent();
        }

        #endregion

        #region Event Handlers

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Null only in create mode, where the zero-argument constructor made no copy.
                if (_innerElement == null)
                {
                    _innerElement = new GenericOdbcListElementInfo();
                }

                // The helper wraps the working copy and is shared by the preview grid, the load
                // button and OnClosed, which disposes it.
                _elementInfoHelper = new OdbcListElementInfoHelper(_innerElement);
                PreviewGrid.InfoHelper = _elementInfoHelper;

                ReloadIndicator.SetElement(_innerElement);

                if (this.Editing)
                {
                    // A failed preview load only shows an error, so the dialog stays usable and
                    // the source can be reloaded.
                    try
                    {
                        _elementInfoHelper.InitDataTable();
                    }
                    catch (ArgumentException ex)
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_CouldNotLoadPreviewData_PleaseReloadYourDatasource_"), ex);
                    }

                    // If the cloned connection is not a GenericOdbcConnectionInfo, an empty
                    // connection is used instead.
                    _innerConnection = _innerElement?.Connection.Clone() as GenericOdbcConnectionInfo ?? new ();

                    NameTextBox.Text = this.Element.Name;
                    // The name is fixed while editing, which is why FormToElement checks for
                    // duplicate names only when creating.
                    NameTextBox.IsEnabled = false;
                    OdbcListStatementTextBox.SetText(this.Element.Statement);
                    LoadConnection();
                }
                else
                {
                    NameTextBox.Focus();

                    this.InnerConnection = new GenericOdbcConnectionInfo();
                }
            });
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Validates the working copy as it stands before this click writes the form into
                // it; all errors are listed in one message and the dialog stays open.
                var validationResults = new ValidationResultCollection();
                _innerElement.Validate(validationResults);

                if (validationResults.Errors.Count > 0)
                {
                    var sb = new System.Text.StringBuilder();
                    sb.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                    sb.AppendLine();
                    foreach (var error in validationResults.Errors)
                    {
                        sb.AppendLine(error.Message);
                    }
                    MessageBoxHelper.ShowError(this, sb.ToString());
                    return;
                }

                this.FormToElement();

                // The user is asked only when the connection already exists in the package,
                // differs from the working copy, and is shared: either other sources use it while
                // this element does not, or more than one source uses it. Example: references {A,
                // B} while editing A gives Count 2 > 1, so the prompt appears.
                var refElements = ConnectionManagerHelper.GetDatasourceReferences(_innerConnection.Id);
                var originalConnection = MainWindowViewModel.Current.Package?.Connections?[_innerConnection.Id];
                if (originalConnection != null && !originalConnection.Equals(_innerConnection)
                    && ((!refElements.Contains(this.Element.Name) && refElements.Count > 0) || refElements.Count > 1))
                {
                    var refElementsDisplayText = "";
                    foreach(var refName in refElements)
                    {
                        refElementsDisplayText += "\r\n"+ refName;
                    }
                    
                    var result =
                        MessageBoxHelper.Select(this,
                            ResourcesHelper.GetValue("_General_DoYouWantToUpdateTheConnectionsForTheFollowingDatasources_") + refElementsDisplayText,
                            new Dictionary<string, int> {
                                { ResourcesHelper.GetValue("_General_UpdateAll"), 1},
                                { ResourcesHelper.GetValue("_General_CreateNew"), 2 },
                                { ResourcesHelper.GetValue("_General_Cancel"), 0 }
                            });

                    // Cancel
                    if (result <= 0)
                    {
                        return;
                    }

                    // Create new connection
                    if (result == 2)
                    {
                        // For a new connection, the copy is named after the element and its Id is
                        // cleared, so it no longer carries the shared connection's Id.
                        _innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
                        _innerConnection.Id = null;
                    }
                }
                else
                {
                    // With no sharing conflict, the connection is simply renamed after the
                    // element.
                    _innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
                }

                // Thrown inside the try, so the catch shows the message and the dialog stays open.
                if (_innerElement.Columns.Count == 0)
                {
                    throw new MessageException(ResourcesHelper.GetValue("_General_ColumnsMustNotBeEmpty_HaveYouLoadedDataFromTheSource_"));
                }

                if (!this.Editing)
                {
                    // In create mode, the working copy with its connection becomes the result.
                    _innerElement.Connection = _innerConnection;

                    this.Element = _innerElement;
                    this.DialogResult = true;
                    return;
                }
                else
                {
                    // In edit mode, the original element object is kept and its columns, items and
                    // settings are overwritten from the copy, so anything holding that object sees
                    // the changes.
                    this.Element.Columns.Clear();
                    this.Element.Columns.AddRange(_innerElement.Columns);

                    this.Element.Items.Clear();
                    this.Element.Items.AddRange(_innerElement.Items);

                    this.Element.Name = _innerElement.Name;
                    this.Element.Statement = _innerElement.Statement;
                    this.Element.ReloadInterval = _innerElement.ReloadInterval;
                    this.Element.ReloadState = _innerElement.ReloadState;
                    this.Element.IsEnabled = _innerElement.IsEnabled;

                    this.Element.Connection = _innerConnection;
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
                // Keep the dialog open so the input can be corrected
                return;
            }
            // Reached only after a successful edit; create mode has already set the result and
            // returned.
            this.DialogResult = true;
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private async void LoadDataButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Writes the form into the copy and the connection first, so the preview uses the
                // current connection string and statement; a form error here stops before any
                // query runs.
                this.FormToElement();
                (await TaskRunner.RunAsync(this, "Loading data...",
                    async (cancellationToken) =>
                    {
                        // The preview query receives the runner's cancellation token and uses the
                        // working connection.
                        await _elementInfoHelper.GetPreviewDataAsync(this.InnerConnection, cancellationToken).ConfigureAwait(true);
                    }).ConfigureAwait(true))
                    .Handle(
                    () =>
                    {
                        // The callback given to Handle treats a missing result set as an error,
                        // even when the query threw nothing.
                        if (_elementInfoHelper.LastPreviewData == null)
                        {
                            throw new MessageException(ResourcesHelper.GetValue("_General_UnknownError_ResultsetEmpty_"));
                        }
                    });
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        private void FormToElement()
        {
            // A valid name is written back in cleaned form. Otherwise the message depends on the
            // trimmed length: "a" gets the too-short text, while longer names get the
            // start-with-a-letter text.
            if (ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out var cleanedName))
            {
                NameTextBox.Text = cleanedName;
            }
            else
            {
                throw new MessageException(NameTextBox.Text.Trim().Length < 2
                    ? ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_AtLeastTwoDigitsAreRequired_Pleas")
                    : ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
            }

            var dataInfo = Core.ObdenixProject.Package.Data;

            // Duplicate names are checked only when creating, since editing keeps the existing
            // name.
            if (!this.Editing && dataInfo.Elements[NameTextBox.Text] != null)
            {
                throw new MessageException(ResourcesHelper.GetValue("_General_TheDefinedObjectNameIsAlreadyDefined_"));
            }

            // The connection string is entered in a password box, so it is masked on screen.
            if (OdbcListDatasourceConnectionStringTextBox.Password.IsNullOrEmpty())
            {
                throw new MessageException(ResourcesHelper.GetValue("_General_InvalidConnectionString_"));
            }

            if (OdbcListStatementTextBox.GetText().IsNullOrEmpty())
            {
                throw new MessageException(ResourcesHelper.GetValue("_General_TheStatementIsInvalid"));
            }

            if (!this.Editing)
            {
                _innerElement.Name = cleanedName;
            }

            _innerElement.Name = NameTextBox.Text;
            _innerElement.Statement = OdbcListStatementTextBox.GetText();
            // Only the connection string comes from the form; other connection settings stay as
            // they were cloned or created.
            _innerConnection.ConnectionString = OdbcListDatasourceConnectionStringTextBox?.Password ?? string.Empty;
        }

        private void OnClosed(object sender, EventArgs e)
        {
            try
            {
                // Dispose failures are only logged, so closing the window does not raise an error.
                _elementInfoHelper.Dispose();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link target through ProcessHelper and marks the event handled so the frame
            // does not navigate itself.
            ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        #endregion

        /// <summary>
        /// Copies the working connection's string into the password box; OnLoaded calls it in edit
        /// mode after the connection is cloned.
        /// </summary>
        public void LoadConnection()
        {
            OdbcListDatasourceConnectionStringTextBox.Password = _innerConnection.ConnectionString;
        }
    }
}
