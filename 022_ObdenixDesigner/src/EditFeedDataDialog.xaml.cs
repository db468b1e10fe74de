/*
 * A WPF dialog that creates or edits a feed list data source together with the URL connection it
 * reads from. All edits go into a working copy of the element and of the connection, so the
 * caller's element changes only when OK succeeds. OnLoaded builds the helper that fetches preview
 * data and fills the form. Loading data copies the form into the working copies, fetches a preview
 * and validates the element. OK checks the name, settles how a shared connection is treated, then
 * either hands back the working element or copies its values onto the original. LoadConnection
 * lets shared-connection code swap in another connection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using Obdenix.Localization;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;

namespace Obdenix.Designer
{
    public partial class EditFeedDataDialog : ObdenixWindow, ISharedConnectionDialog
    {
        /// <summary>
        /// Working copy of the element. In edit mode it is a clone of Element; otherwise OnLoaded
        /// or LoadConnection creates it.
        /// </summary>
        private FeedListElementInfo _innerElement;
        /// <summary>
        /// Working connection. It can be set through InnerConnection before the dialog loads, and
        /// OnLoaded then keeps it instead of cloning one.
        /// </summary>
        private UrlResourceConnectionInfo _innerConnection;

        #region ISharedConnectionDialog

        public ConnectionInfo InnerConnection { 
            get => this._innerConnection;
            // The explicit cast throws InvalidCastException for any ConnectionInfo that is not a
            // UrlResourceConnectionInfo; null passes through.
            set => this._innerConnection = (UrlResourceConnectionInfo)value;
        }

        #endregion


        /// <summary>
        /// Created once over the working element and connection and shared with the columns grid,
        /// which receives it as its InfoHelper.
        /// </summary>
        private FeedElementInfoHelper _elementInfoHelper;

        /// <summary>
        /// True only when the constructor received a non-null element.
        /// </summary>
        internal bool Editing { get; }

        /// <summary>
        /// In edit mode this is the caller's element, updated in place on OK; in create mode it
        /// stays null until OK assigns the working element.
        /// </summary>
        internal FeedListElementInfo Element { get; private set; }

        internal EditFeedDataDialog()
        {
            this.InitializeComponent();

            if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
            {
                this.ReloadIndicator.Visibility = Visibility.Collapsed;
                this.ReloadIndicatorSeparator.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// A null element leaves the dialog in create mode, because the early return skips the
        /// title, Editing and the clone.
        /// </summary>
        internal EditFeedDataDialog(FeedListElementInfo element) : this()
        {
            if (element is null)
            {
                return;
            }

            LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "EditFeedDataDialog_EditFeedData");

            this.Editing = true;
            this.Element = element;
            // Cloning keeps the caller's element untouched while the user loads previews or
            // cancels; OK copies the values back.
            this._innerElement = (FeedListElementInfo)this.Element.Clone();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Common.Helpers.ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
            // Marking the event handled stops the hyperlink from also navigating on its own after
            // the path is opened.
            e.Handled = true;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (this._innerElement == null)
                {
                    this._innerElement = new FeedListElementInfo();
                }

                // The ??= keeps a connection already supplied from outside. Otherwise the
                // element's connection is cloned, and a new one is used when there is none or the
                // clone is not a UrlResourceConnectionInfo, since 'as' then yields null.
                this._innerConnection ??= (this._innerElement?.Connection?.Clone() as UrlResourceConnectionInfo) ?? new UrlResourceConnectionInfo();

                // LoadConnection may already have built the helper before the window loaded.
                if (this._elementInfoHelper == null)
                {
                    this._elementInfoHelper = new FeedElementInfoHelper(this._innerElement, this._innerConnection);
                }

                this.FeedListColumnsGrid.InfoHelper = this._elementInfoHelper;
                this._elementInfoHelper.PropertyChanged += this._elementInfoHelper_PropertyChanged;
                this.ReloadIndicator.SetElement(this._innerElement);

                if (this.Editing)
                {
                    // Edit mode fills the form from the working copies. The name box is disabled,
                    // and the duplicate-name check on OK runs only in create mode.
                    this.Authenticator.WebAuthToForm(this._innerConnection.Authentication);
                    this._elementInfoHelper.InitDataTable();
                    this.NameTextBox.Text = this._innerElement.Name;
                    this.NameTextBox.IsEnabled = false;
                    this.FeedListUriTextBox.Text = this._innerElement.Uri;
                    // MaxItems is stored as text: "25" shows 25, while null or "abc" fails
                    // TryParse and shows 0.
                    this.MaxRowsTextBox.MaxRows = int.TryParse(this._innerElement.MaxItems, out int maxRows) ? maxRows : 0;
                }
                else
                {
                    // A new element with no columns gets eight default string columns, each with
                    // the same name and element name.
                    if (this._innerElement.Columns.Count == 0)
                    {
                        this._innerElement.Columns.Add(new ListElementColumnInfo { Name = "ID", ElementName = "ID", DataType = DataElementInfoTypes.String });
                        this._innerElement.Columns.Add(new ListElementColumnInfo { Name = "Title", ElementName = "Title", DataType = DataElementInfoTypes.String });
                        this._innerElement.Columns.Add(new ListElementColumnInfo { Name = "Summary", ElementName = "Summary", DataType = DataElementInfoTypes.String });
                        this._innerElement.Columns.Add(new ListElementColumnInfo { Name = "Link", ElementName = "Link", DataType = DataElementInfoTypes.String });
                        this._innerElement.Columns.Add(new ListElementColumnInfo { Name = "Category", ElementName = "Category", DataType = DataElementInfoTypes.String });
                        this._innerElement.Columns.Add(new ListElementColumnInfo { Name = "Author", ElementName = "Author", DataType = DataElementInfoTypes.String });
                        this._innerElement.Columns.Add(new ListElementColumnInfo { Name = "PublishDate", ElementName = "PublishDate", DataType = DataElementInfoTypes.String });
                        this._innerElement.Columns.Add(new ListElementColumnInfo { Name = "LastUpdatedTime", ElementName = "LastUpdatedTime", DataType = DataElementInfoTypes.String });
                    }

                    this.NameTextBox.Focus();
                }
            });
        }

        private void _elementInfoHelper_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // InvokeAsync queues the button update on the window's dispatcher.
            this.Dispatcher.InvokeAsync(() =>
            {
                // OK is enabled only while the last preview is non-null and reports data, and it
                // is re-evaluated on every property change of the helper.
                this.OkButton.IsEnabled = this._elementInfoHelper.LastPreviewData != null && this._elementInfoHelper.LastPreviewData.HasData();
            });
        }

        /// <summary>
        /// Copies the form into the working element and connection, which are the objects the
        /// helper was built over.
        /// </summary>
        private void UpdateInnerElementValues()
        {
            string host;

            // Text containing script code is kept whole as the host; otherwise only the path part
            // returned by SplitIntoPathAndName becomes the host.
            if (ScriptHelper.ContainsCode(this.FeedListUriTextBox.Text))
            {
                host = this.FeedListUriTextBox.Text;
            }
            else
            {
                (string path, string _) = UriHelper.SplitIntoPathAndName(this.FeedListUriTextBox.Text);
                host = path;
            }

            this._innerElement.Name = this.NameTextBox.Text;
            this._innerElement.Uri = this.FeedListUriTextBox.Text;
            this._innerElement.MaxItems = this.MaxRowsTextBox.MaxRows.ToString();
            this._innerConnection.Authentication = this.Authenticator.FormToWebAuth();
            this._innerConnection.Host = host;
        }

        /// <summary>
        /// This is an async void handler, so the outer catch turns any failure into an error box
        /// instead of letting it escape to the dispatcher.
        /// </summary>
        private async void OnLoadDataButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!UriHelper.ValidateUri(this, this.FeedListUriTextBox.Text))
                {
                    return;
                }

                // The working copies must hold the current URI, host and authentication before the
                // preview is fetched.
                this.UpdateInnerElementValues();

                if (!ConvertHelper.ValidateAndCleanDataSourceName(this.NameTextBox.Text, out string _))
                {
                    // The message depends on length: a trimmed name shorter than two characters
                    // gets the length message, and any other invalid name gets the
                    // allowed-characters message.
                    MessageBoxHelper.Show(this, NameTextBox.Text.Trim().Length < 2 ? ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_AtLeastTwoDigitsAreRequired_Pleas") : ResourcesHelper.GetValue("General_YouAreUsingAnInvalidDataSourceName_PleaseUseOnlyLettersAndNu"));
                    return;
                }

                if (!UriHelper.ValidateUri(this, this.FeedListUriTextBox.Text))
                {
                    return;
                }

                // The preview fetch runs through TaskRunner with a loading message and a
                // cancellation token.
                var result = await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("EditFeedDataDialog_LoadingFeedData_"),
                    async (cancellationToken) => await this._elementInfoHelper.GetPreviewDataAsync(cancellationToken).ConfigureAwait(true));

                result.Handle(() =>
                {
                    var validationResults = new ValidationResultCollection();
                    // On success the element is validated. Any errors clear the preview and are
                    // thrown as one MessageException that lists each message on its own line.
                    this._innerElement.Validate(validationResults);

                    if (validationResults.Errors.Count > 0)
                    {
                        StringBuilder msg = new StringBuilder();
                        msg.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                        msg.AppendLine();

                        foreach (var validationError in validationResults.Errors)
                        {
                            msg.AppendLine(validationError.Message);
                        }
                        
                        _elementInfoHelper.ClearPreviewData();
                        throw new MessageException(msg.ToString());
                    }
                }, handleErrorsFunc: () =>
                {
                    if (result.IsFaulted && result.Errors.Count > 0)
                    {
                        // A feed that reports a permanent move carries its new address under the
                        // "NewURI" data key. If the user accepts it, both the text box and the
                        // element take the new address and false is returned; every other case
                        // returns true.
                        if (result.Errors[0] is MessageException msgEx && msgEx.Code == (uint)ErrorCodes.FeedUriPermanentlyChanged)
                        {
                            string newUrl = null;

                            // A failed lookup is swallowed, so newUrl stays null and no prompt
                            // appears.
                            try
                            {
                                newUrl = msgEx.Data["NewURI"] is Uri u ? u.ToString() : null;
                            }
                            catch
                            {
                            }

                            if (newUrl.IsNotNullOrEmpty() && MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("EditFeedDataDialog_TheURIPermanentlyChangedTo_0_TakeOver", "'" + newUrl + "'")))
                            {
                                this.FeedListUriTextBox.Text = this._innerElement.Uri = newUrl;
                                return false;
                            }
                        }
                    }

                    return true;
                });
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex.Message);
            }
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                var data = MainWindow.Current.ViewModel.Package.Data;

                // The duplicate check applies only when creating; the Elements indexer yielding
                // null means the name is free.
                if (!Editing && data.Elements[this.NameTextBox.Text] is not null)
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheObjectNameIsAlreadyInUse_"));
                    return;
                }
                if (!ConvertHelper.ValidateAndCleanDataSourceName(this.NameTextBox.Text, out string trimmedName))
                {
                    MessageBoxHelper.Show(this, NameTextBox.Text.Trim().Length < 2 ? ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_AtLeastTwoDigitsAreRequired_Pleas") : ResourcesHelper.GetValue("General_YouAreUsingAnInvalidDataSourceName_PleaseUseOnlyLettersAndNu"));
                    return;
                }
                if (!UriHelper.ValidateUri(this, this.FeedListUriTextBox.Text))
                {
                    return;
                }

                // Writing the form first makes the comparison with the stored connection below use
                // the current host and authentication.
                this.UpdateInnerElementValues();

                // These are the names of the data sources that use this connection's Id.
                List<string> references = ConnectionManagerHelper.GetDatasourceReferences(this.InnerConnection.Id);

                ConnectionInfo oldConnection = MainWindow.Current?.ViewModel?.Package?.Connections?[this.InnerConnection.Id];
                // The prompt appears when the stored connection exists, differs from the edited
                // one, and another data source uses it. References ["A","B"] while editing A
                // prompts, because the count is above 1. ["A"] while editing A does not. ["B"]
                // while creating prompts, because Element is null, so Contains(null) is false and
                // the count is 1.
                if (oldConnection is not null && !oldConnection.Equals(this.InnerConnection)
                    && ((!references.Contains(this.Element?.Name) && references.Count > 0) || references.Count > 1))
                {
                    // There are other (external) references to this connection, ASK user what to do:
                    var objects = "";
                    foreach (string reference in references)
                    {
                        objects += "\r\n" + reference;
                    }
                    int retVal = MessageBoxHelper.Select(this,
                                                 ResourcesHelper.GetValue("_General_DoYouWantToUpdateTheConnectionsForTheFollowingDatasources_") + objects,
                                                 new Dictionary<string, int>() { { ResourcesHelper.GetValue("_General_UpdateAll"), 1 }, { ResourcesHelper.GetValue("_General_CreateNew"), 2 }, { ResourcesHelper.GetValue("_General_Cancel"), 0 } });
                    // Cancel maps to 0 and aborts. "Update all" (1) keeps the Id, so the shared
                    // connection is edited. "Create new" (2) renames the connection after the
                    // element and clears its Id.
                    if (retVal <= 0)
                        return;
                    if (retVal == 2)
                    {
                        this.InnerConnection.Name = ConnectionManagerHelper.CreateNameFromString(this._innerElement.Name);
                        this.InnerConnection.Id = null;
                    }
                }
                else {
                    // With no other users, the connection is simply renamed after the element.
                    this._innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(this._innerElement.Name);
                }

                this.UpdateInnerElementValues();

                // Create mode hands the working element, now owning the working connection, back
                // as Element.
                if (!this.Editing)
                {
                    this._innerElement.Connection = this._innerConnection;
                    this.Element = this._innerElement;
                    this.DialogResult = true;

                    return;
                }

                // Edit mode copies values onto the caller's element rather than replacing it, so
                // existing references to that object see the changes. The name is the cleaned form
                // from ValidateAndCleanDataSourceName, and columns and items are replaced
                // wholesale.
                NameTextBox.Text = trimmedName;
                this.Element.Name = trimmedName;
                this.Element.Uri = this._innerElement.Uri;
                this.Element.Connection = this._innerConnection;
                this.Element.Columns.Clear();
                this.Element.Columns.AddRange(this._innerElement.Columns);
                this.Element.MaxItems = this.MaxRowsTextBox.MaxRows.ToString();
                this.Element.Items.Clear();
                this.Element.Items.AddRange(this._innerElement.Items);
                this.Element.ReloadInterval = this._innerElement.ReloadInterval;
                this.Element.ReloadState = this._innerElement.ReloadState;
                this.Element.IsEnabled = this._innerElement.IsEnabled;
                this.DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Nothing has reached the caller's element yet, so closing here discards all edits. In
            // create mode Element stays null.
            this.DialogResult = false;
        }

        #region ISharedConnectionDialog

        /// <summary>
        /// Shows the connection's host as the feed URI, then either builds the helper, creating a
        /// working element if needed, or points the existing helper at this connection, and finally
        /// loads its authentication into the form. _innerConnection must already be set, or the
        /// first line throws.
        /// </summary>
        public void LoadConnection()
        {
            this.FeedListUriTextBox.Text = this._innerConnection.Host;
            if (this._elementInfoHelper == null)
            {
                this._innerElement ??= new FeedListElementInfo();
                this._elementInfoHelper = new FeedElementInfoHelper(this._innerElement, this._innerConnection);
            }
            else
            {
                this._elementInfoHelper.Connection = this._innerConnection;
            }
            this.Authenticator.WebAuthToForm(this._innerConnection.Authentication);
        }

        #endregion
    }
}
