/*
 * Edits or creates a mail data source: a mail list element together with its incoming-mail and
 * SMTP connection settings. The dialog works only on the clones _innerElement and
 * _innerConnection, so the caller's Element is untouched until OK is accepted. OnLoaded fills the
 * controls from those clones. FormToElement validates the form and writes it back into them, and
 * both the preview button and OK call it first so they act on the current input. On OK, the dialog
 * resolves whether the connection is shared with other data sources, then either returns the new
 * element or copies the fields onto the existing one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Common.Core.Enums;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using Obdenix.Localization;

namespace Obdenix.Designer
{
    public partial class EditMailDataDialog : ISharedConnectionDialog
    {
        /// <summary>
        /// Working copy of the element: a clone of Element in edit mode, or a blank element created
        /// in OnLoaded. Every form write lands here first.
        /// </summary>
        private MailListElementInfo _innerElement;
        /// <summary>
        /// Working copy of the connection, cloned from the element's connection in OnLoaded and
        /// exposed through InnerConnection.
        /// </summary>
        private MailConnectionInfo _innerConnection;
        /// <summary>
        /// Bound to both working copies; it supplies MailColumnsGrid and fetches the preview data.
        /// </summary>
        private MailListElementInfoHelper _elementInfoHelper;

        /// <summary>
        /// Exposes the working connection through the shared-connection interface. The setter
        /// casts, so assigning any other ConnectionInfo type throws InvalidCastException.
        /// </summary>
        public ConnectionInfo InnerConnection
        {
            get
            {
                return _innerConnection;
            }
            set
            {
                _innerConnection = (MailConnectionInfo)value;
            }
        }

        /// <summary>
        /// True only when the constructor received a non-null element. It decides whether OK
        /// overwrites Element in place or hands back the new working element.
        /// </summary>
        internal bool Editing { get; }
        internal MailListElementInfo Element { get; private set; }

        internal EditMailDataDialog()
        {
            InitializeComponent();

            // Reload settings are hidden for Data packages.
            if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
            {
                ReloadIndicator.Visibility = Visibility.Collapsed;
                ReloadIndicatorSeparator.Visibility = Visibility.Collapsed;
            }
        }

        internal EditMailDataDialog(MailListElementInfo element) : this()
        {
            // A null element leaves the dialog in create mode: Editing stays false and the title
            // is unchanged.
            if (element == null)
            {
                return;
            }

            LocalizationManager.SetResourceValue(this.Property(Window.TitleProperty), "EditMailDataDialog_EditEmailData");

            Editing = true;
            Element = element;

            // Cloned so that edits and Cancel leave the caller's element alone until OK copies the
            // fields back.
            _innerElement = (MailListElementInfo)Element.Clone();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // In create mode no clone exists yet, so a blank element is made here.
                _innerElement ??= new();
                // The connection is always a clone, or a new one if the element has none, so
                // connection edits stay local until OK assigns them.
                _innerConnection = (_innerElement?.Connection?.Clone()) as MailConnectionInfo ?? new();
                _elementInfoHelper ??= new(_innerElement, _innerConnection);
                MailColumnsGrid.InfoHelper = _elementInfoHelper;

                ReloadIndicator.SetElement(_innerElement);

                if (Editing)
                {
                    _elementInfoHelper.InitDataTable();

                    NameTextBox.Text = _innerElement.Name;
                    NameTextBox.IsEnabled = false;
                    FolderTextBox.Text = _innerElement.Folder ?? string.Empty;

                    // MaxItems is stored as a string. A value that does not parse falls back to 50
                    // rows, so "abc" gives 50 and "200" gives 200.
                    if (int.TryParse(_innerElement.MaxItems, out int maxRows))
                    {
                        MaxRowsTextBox.MaxRows = maxRows;
                    }
                    else
                    {
                        MaxRowsTextBox.MaxRows = 50;
                    }

                    // Both radio buttons are set from the one boolean so exactly one is checked.
                    HtmlContentRadioButton.IsChecked = _innerElement.HtmlContent;
                    TextContentRadioButton.IsChecked = !_innerElement.HtmlContent;
                }
                else
                {
                    Element = new MailListElementInfo();
                }

                // Fills the connection controls and also rebinds the helper's connection.
                LoadConnection();
                DownloadEntireMessageCheckBox.IsChecked = _innerElement.DownloadEntireMessage;
                NameTextBox.Focus();
            });
        }

        /// <summary>
        /// This is an async void handler, so everything sits inside try. Any exception, including
        /// one from FormToElement, becomes an error box instead of escaping the handler.
        /// </summary>
        private async void OnLoadDataButtonClickAsync(object sender, RoutedEventArgs e)
        {
            try
            {
                // The form is copied into the working copies first, so the preview uses the
                // current server and credentials.
                if (!FormToElement())
                {
                    return;
                }

                var result = await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("EditMailDataDialog_QueryingMailService_"),
                    async (cancellationToken) =>
                    {
                        await _elementInfoHelper.GetPreviewDataAsync(cancellationToken).ConfigureAwait(true);
                    }, 0).ConfigureAwait(true);

                result.Handle(() =>
                {
                    // The working element is validated after the preview. Errors are joined into
                    // one message (heading, blank line, then one line per error) and thrown as a
                    // MessageException, which the catch below shows.
                    var result = new ValidationResultCollection();
                    _innerElement.Validate(result);
                    if (result.Errors.Count > 0)
                    {
                        var resultdescription = new StringBuilder();
                        resultdescription.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                        resultdescription.AppendLine();
                        foreach (var line in result.Errors)
                        {
                            resultdescription.AppendLine(line.Message);
                        }
                        throw new MessageException(resultdescription.ToString());
                    }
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
                if (!FormToElement())
                {
                    return;
                }

                // Saving is refused while the working element has no columns.
                if (_innerElement.Columns.Count == 0)
                {
                    throw new MessageException(ResourcesHelper.GetValue("EditMailDataDialog_NoColumnsWereFound"));
                }

                // Prompts only when the package already holds a connection with this Id that
                // differs from the edited one, and other data sources use it. For example,
                // references {A,B} while editing A give Count>1 and a prompt; {A} while editing A
                // gives no prompt; {B} while editing A gives a prompt.
                if (ConnectionManagerHelper.GetDatasourceReferences(InnerConnection.Id) is var datasourceReferences
                    && MainWindow.Current?.ViewModel?.Package?.Connections?[InnerConnection.Id] is ConnectionInfo connection
                    && !connection.Equals(InnerConnection)
                    && ((!datasourceReferences.Contains(Element.Name) && datasourceReferences.Count > 0) || datasourceReferences.Count > 1))
                {
                    var text = "";
                    foreach (var item in datasourceReferences)
                    {
                        text += "\r\n" + item;
                    }

                    // The choice values are 1 to update all sharing data sources, 2 to create a
                    // new connection, and 0 to cancel.
                    var confirmationResult = MessageBoxHelper.Select(this, ResourcesHelper.GetValue("_General_DoYouWantToUpdateTheConnectionsForTheFollowingDatasources_") + text, new Dictionary<string, int>{
                        { ResourcesHelper.GetValue("_General_UpdateAll"), 1},
                        { ResourcesHelper.GetValue("_General_CreateNew"), 2},
                        { ResourcesHelper.GetValue("_General_Cancel"), 0 }
                    });

                    // A cancel, or any result of zero or less, aborts the save and leaves the
                    // dialog open.
                    if (confirmationResult <= 0)
                    {
                        return;
                    }
                    else if (confirmationResult == 2)
                    {
                        // Create new renames the connection from the element name and clears the
                        // Id, so it no longer carries the shared connection's Id. Update all (1)
                        // keeps both the name and the Id.
                        InnerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
                        InnerConnection.Id = null;
                    }
                }
                else
                {
                    // With no sharing conflict, the connection name is simply derived from the
                    // element name.
                    _innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
                }

                // In create mode the working element itself becomes the result, with the working
                // connection attached.
                if (!Editing)
                {
                    _innerElement.Connection = _innerConnection;
                    Element = _innerElement;
                    this.DialogResult = true;
                }
                else
                {
                    // In edit mode the fields are copied onto the caller's existing Element
                    // instance, so anything holding that reference sees the changes.
                    Element.Name = _innerElement.Name;
                    Element.ReloadInterval = _innerElement.ReloadInterval;
                    Element.ReloadState = _innerElement.ReloadState;
                    Element.IsEnabled = _innerElement.IsEnabled;
                    Element.Connection = _innerConnection;
                    Element.Folder = _innerElement.Folder;
                    Element.MaxItems = _innerElement.MaxItems;
                    Element.DownloadEntireMessage = _innerElement.DownloadEntireMessage;
                    Element.HtmlContent = _innerElement.HtmlContent;

                    // Clear followed by AddRange replaces the contents of the existing lists
                    // instead of swapping in the working copy's list objects.
                    Element.Columns.Clear();
                    Element.Columns.AddRange(_innerElement.Columns);
                    Element.Items.Clear();
                    Element.Items.AddRange(_innerElement.Items);

                    this.DialogResult = true;
                }
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OnDownloadEntireMessageChecked(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // The content-type choice is enabled only while the entire message is downloaded.
                ContentTypeGrid.IsEnabled = DownloadEntireMessageCheckBox.IsChecked.Value;
            });
        }

        /// <summary>
        /// Checks the form in order and writes it into the working copies only after every check
        /// passes. Fixable input shows a message and returns false, while a duplicate name throws a
        /// MessageException to the caller's TryRun or catch.
        /// </summary>
        private bool FormToElement()
        {
            if (!ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out var validName))
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                return false;
            }
            // The cleaned name is written back so the form shows exactly what gets stored.
            NameTextBox.Text = validName;

            var data = ObdenixProject.Package.Data;
            // Duplicates are checked only in create mode, because the name box is disabled while
            // editing.
            if (!Editing && data.Elements[NameTextBox.Text] != null)
            {
                throw new MessageException(ResourcesHelper.GetValue("_General_TheDefinedObjectNameIsAlreadyDefined_"));
            }

            if (ServerTextBox.Text.IsNullOrWhiteSpace())
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditMailDataDialog_InvalidImapServer"));
                return false;
            }

            // An empty port is treated as 0 and accepted; only non-numeric or negative text is
            // rejected. For example, "" gives 0, "-1" is rejected, and "993" gives 993.
            if (!int.TryParse(string.IsNullOrEmpty(PortTextBox.Text) ? "0" : PortTextBox.Text, out int port) || port < 0)
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditMailDataDialog_InvalidImapPort"));
                return false;
            }

            if (ServerSMTPTextBox.Text.IsNullOrWhiteSpace())
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditMailDataDialog_InvalidSmtpServer"));
                return false;
            }

            if (!int.TryParse(string.IsNullOrEmpty(PortSMTPTextBox.Text) ? "0" : PortSMTPTextBox.Text, out int portSmtp) || portSmtp < 0)
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditMailDataDialog_InvalidSmtpPort"));
                return false;
            }

            _innerElement.Name = NameTextBox.Text;
            _innerConnection.Server = ServerTextBox.Text.Trim();
            _innerConnection.Port = port;
            _innerConnection.ServerSMTP = ServerSMTPTextBox.Text.Trim();
            _innerConnection.PortSMTP = portSmtp;
            _innerConnection.UserName = UsernameBox.Text;
            _innerConnection.Password = PasswordBox.Password;

            // If no item is selected or its Tag does not parse as the enum, the previous option is
            // kept.
            if (SecureSocketOptionComboBox.SelectedItem is ComboBoxItem item && Enum.TryParse<MailSecureSocketOption>(item.Tag?.ToString(), out var secureSocketOption))
            {
                _innerConnection.SecureSocketOption = secureSocketOption;
            }

            _innerElement.MaxItems = MaxRowsTextBox.MaxRows.ToString();
            _innerElement.DownloadEntireMessage = DownloadEntireMessageCheckBox.IsChecked ?? false;
            _innerElement.HtmlContent = HtmlContentRadioButton.IsChecked.Value;
            _innerElement.Folder = FolderTextBox.Text;

            return true;
        }

        /// <summary>
        /// Mirrors FormToElement in reverse: a port of zero or less shows as an empty box, matching
        /// the empty-to-0 rule, and other ports are written in invariant culture.
        /// </summary>
        public void LoadConnection()
        {
            ServerTextBox.Text = _innerConnection.Server ?? string.Empty;
            if (_innerConnection.Port <= 0)
            {
                PortTextBox.Text = string.Empty;
            }
            else
            {
                PortTextBox.Text = _innerConnection.Port.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            ServerSMTPTextBox.Text = _innerConnection.ServerSMTP ?? string.Empty;
            if (_innerConnection.PortSMTP <= 0)
            {
                PortSMTPTextBox.Text = string.Empty;
            }
            else
            {
                PortSMTPTextBox.Text = _innerConnection.PortSMTP.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            UsernameBox.Text = _innerConnection.UserName;
            PasswordBox.Password = _innerConnection.Password;

            // Selects the item whose Tag text equals the enum name exactly. If none matches, the
            // current selection is left as it was.
            var comparisonValue = _innerConnection.SecureSocketOption.ToString();
            foreach (var item in SecureSocketOptionComboBox.Items)
            {
                if (item is ComboBoxItem comboItem && string.Equals(comboItem.Tag?.ToString(), comparisonValue, StringComparison.Ordinal))
                {
                    SecureSocketOptionComboBox.SelectedItem = comboItem;
                    break;
                }
            }

            // OnLoaded normally builds the helper first, so usually this only rebinds its
            // Connection to the current working copy.
            if (_elementInfoHelper == null)
            {
                _elementInfoHelper = new MailListElementInfoHelper(_innerElement, _innerConnection);
            }
            else
            {
                _elementInfoHelper.Connection = _innerConnection;
            }
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Opens the link's URI through ProcessHelper, and Handled stops any further navigation
            // handling.
            ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
