/*
 * A WPF dialog that defines a new JSON list data source or edits an existing one. In edit mode it
 * works on clones of the element and its connection, so the form, data loading and preview only
 * change those copies until OK is pressed. Loading data goes through FormToElement to check the
 * name and resource, then FetchJTokenAsync to get the JSON token, then the helper's preview load,
 * and finally element validation. OK checks the name and resource again, requires columns and lets
 * the user settle shared connections. It then either hands over the new element or copies fields
 * back onto the original.
 */
using Newtonsoft.Json.Linq;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.PreviewDataHelper.Json;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Mime;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Obdenix.Localization;
using Syncfusion.Windows.Shared;
using Binding = System.Windows.Data.Binding;
using RichTextBox = System.Windows.Controls.RichTextBox;
using ValidationResult = Obdenix.Designer.Core.ValidationResult;
using JetBrains.Annotations;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaktionslogik für EditJSonDataDialog.xaml
    /// </summary>
    public partial class EditJSonDataDialog : ObdenixWindow, ISharedConnectionDialog
    {
        /// <summary>
        /// Working copy bound to the form: a clone of Element when editing, otherwise created empty
        /// in OnLoaded.
        /// </summary>
        private JSonListElementInfo _innerElement;
        /// <summary>
        /// Created once in OnLoaded around _innerElement and _innerConnection; it holds the fetched
        /// token and preview data and is disposed in EditJSonDataDialogOnClosed.
        /// </summary>
        private JsonListElementInfoHelper _elementInfoHelper;
        /// <summary>
        /// Connection being edited; in edit mode it starts as a clone, and it is replaced by
        /// ResourceSelector.InnerConnection each time the form is read.
        /// </summary>
        private ConnectionInfo _innerConnection;

        /// <summary>
        /// True only when built with an existing element; it locks the name, skips the
        /// duplicate-name check and makes OK copy values back onto Element.
        /// </summary>
        private bool Editing { get; }

        /// <summary>
        /// In edit mode this is the caller's original object; when creating it stays null until OK
        /// assigns the working copy.
        /// </summary>
        internal JSonListElementInfo Element { get; private set; }

        public ConnectionInfo InnerConnection
        {
            get => _innerConnection;
            set => _innerConnection = value;
        }

        internal EditJSonDataDialog()
        {
            InitializeComponent();

            // Data packages hide the reload indicator and its separator.
            if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
            {
                ReloadIndicator.Visibility = Visibility.Collapsed;
                ReloadIndicatorSeparator.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Throws on null so that create mode is reached only through the parameterless
        /// constructor.
        /// </summary>
        internal EditJSonDataDialog([NotNull] JSonListElementInfo element) : this()
        {
            if (element == null)
            {
                throw new ArgumentNullException("element", ResourcesHelper.GetValue("_General_ElementMustNotBeNull_UseTheZeroArgumentConstructorInstead_"));
            }

            LocalizationManager.SetResourceValue(this.Property(TitleProperty), "EditJSonDataDialog_EditJSONData");
            Editing = true;
            // Null when the resource is not a ConnectionResourceInfo or has no connection; the
            // clone keeps edits away from the shared connection until OK.
            _innerConnection = (ConnectionInfo)(element.Resource as ConnectionResourceInfo)?.Connection?.Clone();
            // Cloning the element means Cancel leaves the original unchanged.
            _innerElement = (JSonListElementInfo)element.Clone();
            Element = element;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // The null checks keep an element or helper that already exists from being
                // replaced if Loaded fires again.
                if (_innerElement == null)
                {
                    _innerElement = new JSonListElementInfo();
                }

                if (_elementInfoHelper == null)
                {
                    _elementInfoHelper = new JsonListElementInfoHelper(_innerElement, _innerConnection);
                }

                JsonListColumnsGrid.InfoHelper = _elementInfoHelper;
                ReloadIndicator.SetElement(_innerElement);

                // Limits the authenticator to JSON-supported methods before any resource is put
                // into the form.
                ResourceSelector.Authenticator.ModifyAuthOptions(Obdenix.Designer.Helpers.AuthHelper.GetSupportedAuthMethods(AuthModifier.Json));
                if (Editing)
                {
                    ResourceSelector.ResourceToForm(_innerElement.Resource);
                    ResourceSelector.InnerConnection = _innerConnection;

                    // Fills the grid from the columns the cloned element already has.
                    _elementInfoHelper.InitDataTable();

                    NameTextBox.Text = _innerElement.Name;
                    NameTextBox.IsEnabled = false;
                }
                else
                {
                    // focus only if not editing
                    NameTextBox.Focus();
                }

                // New elements always get the JSON Accept header; edited ones get it only when the
                // stored header is empty.
                if (String.IsNullOrEmpty(ResourceSelector.AcceptHeader) || !Editing)
                {
                    ResourceSelector.AcceptHeader = "application/json";
                }


                SpecifyJsonControl.JsonDataObject = _innerElement;
                // The JSON control fetches with canResetPath true, while the Load Data button
                // fetches with the default false.
                SpecifyJsonControl.FetchTokenFuncAsync = () => FetchJTokenAsync(true);

                ResourceSelector.LoadConnection();


                // Subscribed after LoadConnection, so any ValueChanged raised while the connection
                // loads does not clear the grid.
                ResourceSelector.ValueChanged += ResourceSelectorValueChanged;
            });
        }

        /// <summary>
        /// Any change to the resource invalidates the columns and preview loaded from the previous
        /// source.
        /// </summary>
        private void ResourceSelectorValueChanged(object sender, EventArgs e)
        {
            JsonListColumnsGrid.Clear();
            _elementInfoHelper.ClearPreviewData();
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // FormToElement throws MessageException on an invalid name or resource, which ends
                // the OK handling before anything is copied.
                FormToElement();
                SpecifyJsonControl.FormToModel();

                // Columns come only from loading data, so an element that was never loaded cannot
                // be accepted.
                if (_innerElement.Columns.Count == 0)
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_ColumnsMustNotBeEmpty_HaveYouLoadedDataFromTheSource_"));
                    return;
                }

                // False means the user cancelled the shared-connection prompt, and the dialog
                // stays open.
                if (!UpdateConnection(_innerElement, _innerConnection))
                {
                    return;
                }

                // Puts the settled connection on both the resource and the element.
                if (_innerElement.Resource is ConnectionResourceInfo resource)
                {
                    resource.Connection = _innerConnection;
                    _innerElement.Connection = _innerConnection;
                }

                if (!Editing)
                {
                    Element = _innerElement;

                    DialogResult = true;
                    return;
                }

                // Edit mode copies each field onto the existing object instead of replacing it, so
                // Element stays the same instance; Columns and Items are cleared and then
                // refilled.
                Element.Name = _innerElement.Name;
                Element.Columns.Clear();
                Element.Columns.AddRange(_innerElement.Columns);
                Element.ReloadInterval = _innerElement.ReloadInterval;
                Element.ReloadState = _innerElement.ReloadState;
                Element.IsEnabled = _innerElement.IsEnabled;
                Element.Items.Clear();
                Element.Items.AddRange(_innerElement.Items);
                Element.Value = _innerElement.Value;

                Element.UseFullPathForColumnNaming = _innerElement.UseFullPathForColumnNaming;
                Element.MaxItems = _innerElement.MaxItems;
                Element.JPath = _innerElement.JPath;
                Element.Resource = _innerElement.Resource;
                Element.Connection = _innerElement.Connection;
                Element.SkipRows = _innerElement.SkipRows;

                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Checks run in this order: empty name, name cleaning, duplicate name (create mode only),
        /// resource validation, then a null resource.
        /// </summary>
        private void FormToElement()
        {
            if (NameTextBox.Text.IsNullOrEmpty())
            {
                throw new MessageException(ResourcesHelper.GetValue("EditJSonDataDialog_YouNeedToDefineAValidElementNameForTheJSONListDataType_"));
            }

            // On success the cleaned name is written back to the text box, so both the duplicate
            // check and the stored name use it.
            if (ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out string convertedName))
            {
                NameTextBox.Text = convertedName;
            }
            else
            {
                // Picks the message by trimmed length: " a " trims to length 1 and gets the
                // two-character message, while a longer invalid name gets the start-with-a-letter
                // message.
                throw new MessageException((NameTextBox.Text.Trim().Length < 2 ? ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_AtLeastTwoDigitsAreRequired_Pleas") : ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_PleaseStartWithALetter_AvoidSpace")));
            }

            var data = ObdenixProject.Package.Data;
            // Skipped in edit mode because the name box is disabled and the element already exists
            // under that name.
            if (!Editing && data.Elements[NameTextBox.Text] != null)
            {
                throw new MessageException(ResourcesHelper.GetValue("_General_TheDefinedObjectNameIsAlreadyDefined_"));
            }

            if (!ResourceSelector.Validate(out string message))
            {
                throw new MessageException(message);
            }

            ResourceInfo resource = ResourceSelector.FormToResource();
            if (resource == null)
            {
                throw new MessageException(ResourcesHelper.GetValue("EditJSonDataDialog_YouNeedToDefineAtLeastOneColumnForTheJSonListDataType_"));
            }

            // Keeps the dialog and the helper on the same connection object the selector produced.
            _innerConnection = _elementInfoHelper.InnerConnection = ResourceSelector.InnerConnection;

            if (!Editing)
            {
                // The name is set only for new elements, since edit mode locks the name.
                _innerElement.Name = convertedName;
            }
            _innerElement.Resource = resource;
        }

        /// <summary>
        /// Being async void, it catches every exception itself; each failure path clears preview
        /// data, so stale rows never stay after an error.
        /// </summary>
        private async void OnLoadDataButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                FormToElement();

                try
                {
                    var token = await FetchJTokenAsync().ConfigureAwait(true);
                    // A null token means validation failed, the resource was null, or the fetch
                    // faulted or was cancelled.
                    if (token == null)
                    {
                        _elementInfoHelper.ClearPreviewData();
                        return;
                    }
                }
                catch (Exception exc)
                {
                    _elementInfoHelper.ClearPreviewData();
                    MessageBoxHelper.ShowError(this, exc);
                    return;
                }

                var result = await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_LoadingJSONData_"), async cancellationToken =>
                {
                    await _elementInfoHelper.GetPreviewDataAsync(cancellationToken).ConfigureAwait(true);
                    return;
                }).ConfigureAwait(true);

                result.Handle(() =>
                {
                    // Validates the element after the preview load; errors are joined one per line
                    // under a heading, and preview data is cleared before throwing.
                    var col = new ValidationResultCollection();
                    _innerElement.Validate(col);

                    if (col.Errors.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                        sb.AppendLine();
                        foreach (ValidationResult error in col.Errors)
                        {
                            sb.AppendLine(error.Message);
                        }
                        _elementInfoHelper.ClearPreviewData();

                        throw new MessageException(sb.ToString());
                    }
                });
            }
            catch (Exception exc)
            {
                _elementInfoHelper.ClearPreviewData();
                // For an AggregateException only its InnerException is shown.
                if (exc is AggregateException)
                {
                    MessageBoxHelper.ShowError(this, exc.InnerException);
                    return;
                }
                MessageBoxHelper.ShowError(this, exc);
            }
        }

        private void EditJSonDataDialogOnClosed(object sender, EventArgs e)
        {
            // Disposal errors are logged, not rethrown, so a failing dispose does not escape the
            // closed handler.
            try
            {
                _elementInfoHelper.Dispose();
            }
            catch (Exception exc)
            {
                LogHelper.Error(exc);
            }
        }

        /// <summary>
        /// Reads the form into the element and connection, then loads the token through the helper
        /// under a progress runner. It returns the helper's JToken only if every step succeeded,
        /// otherwise null.
        /// </summary>
        private async Task<JToken> FetchJTokenAsync(bool canResetPath = false)
        {
            bool resultVal = true;

            await this.TryRunAsync(async () =>
            {
                if (!ResourceSelector.Validate(out string message))
                {
                    // resultVal is cleared before throwing, so the method returns null whatever
                    // TryRunAsync does with the exception.
                    resultVal = false;
                    throw new MessageException(message);
                }

                _innerElement.Resource = ResourceSelector.FormToResource();
                _innerConnection = _elementInfoHelper.InnerConnection = ResourceSelector.InnerConnection;

                if (_innerElement.Resource == null)
                {
                    resultVal = false;
                    return;
                }

                SpecifyJsonControl.FormToModel();

                var result = await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_LoadingJSONData_"), async cancellationToken =>
                {
                    await _elementInfoHelper.GetTokenAsync(cancellationToken, false, canResetPath).ConfigureAwait(false);
                    return;
                }).ConfigureAwait(true);

                result.Handle(null);

                // Handle(null) gives no success action; a faulted or cancelled run still has to
                // turn the result into null.
                if (result.IsFaulted || result.IsCanceled)
                {
                    resultVal = false;
                }
            });

            return resultVal ? _elementInfoHelper.JToken : null;
        }

        /// <summary>
        /// Pushes the working connection into the selector and reloads it there.
        /// </summary>
        public void LoadConnection()
        {
            ResourceSelector.InnerConnection = _innerConnection;
            ResourceSelector.LoadConnection();
        }

        /// <summary>
        ///     Check if connections are used by several datasources, as the inner connection is created on
        ///     form validation.
        ///     If so, let the user update all or create a new connection.
        /// </summary>
        private bool UpdateConnection(ListElementInfo listElement, ConnectionInfo innerConnection)
        {
            // With no connection there is nothing shared to settle.
            if (innerConnection == null)
            {
                return true;
            }

            // references holds the names of data sources that use this connection id.
            var references = ConnectionManagerHelper.GetDatasourceReferences(innerConnection.Id);
            var currentConnection = MainWindow.Current?.ViewModel?.Package?.Connections?[innerConnection.Id];
            var projectConnection = currentConnection;
            // The prompt appears only when the edited connection differs from the one stored in
            // the project under the same id.
            if (projectConnection != null && !projectConnection.Equals(innerConnection))
            {
                // && binds before ||, so the prompt needs another user: references {B} for element
                // A prompts, {A} does not, and {A, B} prompts because the count exceeds one.
                if (references.Contains(listElement.Name) == false
                    && references.Count > 0 || references.Count > 1)
                {
                    var resources = "";
                    foreach (var res in references)
                    {
                        resources = $"{resources}\r\n{res}";
                    }

                    var option = MessageBoxHelper.Select(
                        this,
                        ResourcesHelper.GetValue("_General_DoYouWantToUpdateTheConnectionsForTheFollowingDatasources_") + resources,
                        new Dictionary<string, int> { { ResourcesHelper.GetValue("_General_UpdateAll"), 1 }, { ResourcesHelper.GetValue("_General_CreateNew"), 2 }, { ResourcesHelper.GetValue("_General_Cancel"), 0 } }
                        );

                    // 0 (Cancel), or any value that is not positive, aborts OK; 2 renames the
                    // connection after the element and clears its Id; 1 keeps the Id, so the
                    // change applies to all listed data sources.
                    if (option <= 0)
                    {
                        return false;
                    }
                    else if (option == 2)
                    {
                        innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
                        innerConnection.Id = null;
                    }
                    return true;
                }
            }

            // When no prompt was needed, the working connection is renamed after the element name.
            _innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
            return true;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link's absolute URI and marks the event handled.
            ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
