/*
 * Creates or edits an XML list data source. The element constructor works on clones of the element
 * and its connection, so the caller's objects change only when OK is pressed. OnLoaded connects
 * one shared helper to the columns grid, the reload indicator and the XML control, and gives that
 * control FetchRawXmlAsync so it can pull XML from the resource chosen in ResourceSelector.
 * Loading data copies the form into the working element and fills the helper's preview. OK needs a
 * valid name and a non-empty preview, then settles how the connection is shared before saving.
 */
namespace Obdenix.Designer
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Text;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Xml.Linq;
	using Common.Exceptions;
	using Common.Helpers;
	using ConnectionManager;
	using Controls;
	using Core;
	using DataModels;
	using Helpers;
	using Helpers.ElementInfoHelpers;
	using Localization;

	/// <summary>
	/// Interaction logic for EditXmlDataDialog.
	/// </summary>
	public partial class EditXmlDataDialog : ObdenixWindow, ISharedConnectionDialog
	{
		/// <summary>
		/// Working copy that the form edits: a clone of Element when editing, otherwise created in
		/// OnLoaded.
		/// </summary>
		private XmlListElementInfo? _innerElement;
		private XmlListElementInfoHelper? _elementInfoHelper;
		/// <summary>
		/// Working connection, first cloned from the edited element's connection resource, then
		/// replaced by ResourceSelector's connection each time the form is read into the element.
		/// </summary>
		private ConnectionInfo? _innerConnection;

		/// <summary>
		/// True only when built with a non-null element; it locks the name box and makes OK copy
		/// values back into Element instead of handing out a new one.
		/// </summary>
		private bool Editing { get; }

		/// <summary>
		/// When editing, the caller's original element, which OK updates in place; when creating,
		/// set to the working element on OK.
		/// </summary>
		internal XmlListElementInfo? Element { get; private set; }

		public ConnectionInfo? InnerConnection
		{
			get => this._innerConnection;
			set => this._innerConnection = value;
		}

		internal EditXmlDataDialog()
		{
			this.InitializeComponent();

			if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
			{
				this.ReloadIndicator.Visibility = Visibility.Collapsed;
				this.ReloadIndicatorSeparator.Visibility = Visibility.Collapsed;
			}
		}

		internal EditXmlDataDialog(XmlListElementInfo element)
			: this()
		{
			// A null element leaves the dialog in create mode, with Editing false and the default
			// title.
			if (element == null)
			{
				return;
			}

			LocalizationManager.SetResourceValue(
				LocalizationManager.Property(this, TitleProperty),
				nameof(Obdenix.Resources.EditXmlDataDialog_EditXMLData)
			);

			this.Editing = true;
			// Cloning keeps the caller's element and connection unchanged if the dialog is
			// cancelled.
			this._innerConnection = (element.Resource as ConnectionResourceInfo)?.Connection?.Clone() as ConnectionInfo;
			this._innerElement = element.Clone() as XmlListElementInfo;
			this.Element = element;
		}

		[SuppressMessage("ReSharper", "AccessToModifiedClosure")]
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				if (this._innerElement == null)
				{
					this._innerElement = new XmlListElementInfo();
				}

				// One helper serves the grid, the fetch and the preview load, and OnClosed
				// disposes it.
				if (this._elementInfoHelper == null)
				{
					this._elementInfoHelper = new XmlListElementInfoHelper(this._innerElement, this._innerConnection);
				}
				this.XmlListColumnsGrid.InfoHelper = this._elementInfoHelper;

				this.ReloadIndicator.SetElement(this._innerElement);

				this.SpecifyXmlControl.XmlDataObject = this._innerElement;
				this.SpecifyXmlControl.FetchRawXmlFuncAsync = this.FetchRawXmlAsync;

				if (this.Editing)
				{
					this.ResourceSelector.ResourceToForm(this._innerElement.Resource);
					this.ResourceSelector.InnerConnection = this.InnerConnection;

					this._elementInfoHelper.InitDataTable();

					this.NameTextBox.Text = this._innerElement.Name;
					this.NameTextBox.IsEnabled = false;
				}
				else
				{
					this.NameTextBox.Focus();
				}

				// New data sources always request XML; an edited one keeps its stored Accept
				// header unless that header is empty.
				if (string.IsNullOrEmpty(this.ResourceSelector.AcceptHeader) || !this.Editing)
				{
					this.ResourceSelector.AcceptHeader = "application/xml";
				}

				this.ResourceSelector.LoadConnection();

				// Hooked up last, after the selector has been filled, so the handler's clearing
				// applies to changes made from here on.
				this.ResourceSelector.ValueChanged += this.ResourceSelector_ValueChanged;
			});
		}

		/// <summary>
		/// A resource change invalidates the columns and preview, so OK refuses until data is
		/// loaded again.
		/// </summary>
		private void ResourceSelector_ValueChanged(object? sender, EventArgs e)
		{
			this.XmlListColumnsGrid.Clear();

			this._elementInfoHelper?.ClearPreviewData();
		}

		/// <summary>
		/// Validates the selector, stores the resource and connection on both the element and the
		/// helper, then loads XML in a cancellable progress run. Returns null on cancel, on fault,
		/// or on any error, and shows errors to the user.
		/// </summary>
		private async Task<XElement?> FetchRawXmlAsync()
		{
			try
			{
				if (!this.ResourceSelector.Validate(out string errorText))
				{
					throw new MessageException(errorText);
				}

				this._innerElement!.Resource = this.ResourceSelector.FormToResource();
				this._innerConnection = this._elementInfoHelper!.InnerConnection = this.ResourceSelector.InnerConnection;

				if (this._innerElement.Resource == null)
				{
					throw new MessageException();
				}

				XElement? xmlData = null;

				TaskRunnerResult taskResult = await TaskRunner.RunAsync(
						this,
						ResourcesHelper.GetValue(nameof(Obdenix.Resources._General_LoadingXMLData_)),
						async cancellationToken => xmlData = await this._elementInfoHelper!.GetXmlDataAsync(cancellationToken).ConfigureAwait(false)
				).ConfigureAwait(true);

				taskResult.Handle();
				// A cancelled or failed run yields null so the XML control gets no data.
				if (taskResult.IsCanceled || taskResult.IsFaulted)
				{
					return null;
				}

				return xmlData;
			}
			catch (Exception ex)
			{
				MessageBoxHelper.ShowError(this, ex.Message);
			}

			return null;
		}

		/// <summary>
		/// The catch keeps exceptions inside this async void handler, and it clears the preview so
		/// stale data cannot pass the OK check.
		/// </summary>
		private async void OnLoadDataButtonClick(object sender, RoutedEventArgs e)
		{
			try
			{
				if (!this.ResourceSelector.Validate(out string errorText))
				{
					this._elementInfoHelper!.ClearPreviewData();
					MessageBoxHelper.ShowError(this, errorText);
					return;
				}

				this.FormToElement();

				TaskRunnerResult taskResult = await TaskRunner.RunAsync(
						this,
						ResourcesHelper.GetValue(nameof(Obdenix.Resources._General_LoadingXMLData_)),
						async cancellationToken => await this._elementInfoHelper!.GetPreviewDataAsync(cancellationToken).ConfigureAwait(true)
				).ConfigureAwait(true);

				// The callback validates the working element; any errors are joined into one
				// MessageException, which the catch below shows after clearing the preview.
				taskResult.Handle(() =>
				{
					ValidationResultCollection results = new ValidationResultCollection();
					this._innerElement!.Validate(results);

					if (results.Errors.Count > 0)
					{
						StringBuilder message = new StringBuilder();
						message.AppendLine(ResourcesHelper.GetValue(nameof(Obdenix.Resources._General_TheFollowingIssuesAreDetected)));
						message.AppendLine();

						foreach (ValidationResult result in results.Errors)
						{
							message.AppendLine(result.Message);
						}

						throw new MessageException(message.ToString());
					}
				});
			}
			catch (Exception ex)
			{
				this._elementInfoHelper!.ClearPreviewData();
				MessageBoxHelper.ShowError(this, ex.Message);
			}
		}

		private void OnOKButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				// On success the text box shows the cleaned name. On failure the message depends
				// on the trimmed length, so "a" (length 1) gets the two-character message.
				if (ConvertHelper.ValidateAndCleanDataSourceName(this.NameTextBox.Text, out string cleanName))
				{
					this.NameTextBox.Text = cleanName;
				}
				else
				{
					MessageBoxHelper.Show(this, this.NameTextBox.Text.Trim().Length < 2
							? ResourcesHelper.GetValue(nameof(Obdenix.Resources._General_TheDataSourceNameIsInvalid_AtLeastTwoDigitsAreRequired_Pleas))
							: ResourcesHelper.GetValue(nameof(Obdenix.Resources.General_YouAreUsingAnInvalidDataSourceName_PleaseUseOnlyLettersAndNu))
					);
					return;
				}

				// Preview data must exist and hold data; a resource change or a failed load resets
				// it.
				if (this._elementInfoHelper!.LastPreviewData == null || !this._elementInfoHelper.LastPreviewData.HasData())
				{
					MessageBoxHelper.Show(this,
						ResourcesHelper.GetValue(nameof(Obdenix.Resources._General_ColumnsMustNotBeEmpty_HaveYouLoadedDataFromTheSource_))
					);

					return;
				}

				this.FormToElement();

				DataInfo data = ObdenixProject.Package.Data;

				// Duplicate names are checked only when creating, because the name box is disabled
				// when editing.
				if (!this.Editing && data.Elements[this.NameTextBox.Text] != null)
				{
					MessageBoxHelper.Show(this, ResourcesHelper.GetValue(nameof(Obdenix.Resources._General_TheDefinedObjectNameIsAlreadyDefined_)));
					return;
				}

				// May rename the connection or clear its Id. Returns false only when the user
				// cancels.
				if (!this.UpdateConnection(this._innerElement!, this._innerConnection))
				{
					return;
				}

				// The resolved connection is stored on both the resource and the element.
				if (this._innerElement!.Resource is ConnectionResourceInfo resource)
				{
					resource.Connection = this._innerConnection;
					this._innerElement.Connection = this._innerConnection;
				}

				if (!this.Editing)
				{
					this._innerElement.Name = cleanName;
					this.Element = this._innerElement;

					this.DialogResult = true;
				}
				else
				{
					// Fields are copied one by one onto the original so existing references to it
					// see the edit; Columns and Items get their contents replaced.
					this.Element!.Name = this._innerElement.Name;
					this.Element.Columns.Clear();
					this.Element.Columns.AddRange(this._innerElement.Columns);
					this.Element.ReloadInterval = this._innerElement.ReloadInterval;
					this.Element.ReloadState = this._innerElement.ReloadState;
					this.Element.IsEnabled = this._innerElement.IsEnabled;
					this.Element.MaxItems = this._innerElement.MaxItems;
					this.Element.Items.Clear();
					this.Element.Items.AddRange(this._innerElement.Items);
					this.Element.Value = this._innerElement.Value;
					this.Element.ElementName = this._innerElement.ElementName;
					this.Element.Resource = this._innerElement.Resource;
					this.Element.Connection = this._innerElement.Connection;

					this.DialogResult = true;
				}
			});
		}

		private void OnCancelButtonClick(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		/// <summary>
		/// The name is always copied. If the selector yields no resource, the connection, the
		/// resource and the XML control's model stay as they were.
		/// </summary>
		private void FormToElement()
		{
			this._innerElement!.Name = this.NameTextBox.Text;

			ResourceInfo? resource = this.ResourceSelector.FormToResource();
			if (resource == null)
			{
				return;
			}

			this._innerConnection = this._elementInfoHelper!.InnerConnection = this.ResourceSelector.InnerConnection;
			this._innerElement.Resource = resource;

			this.SpecifyXmlControl.FormToModel();
		}

		private void OnClosed(object sender, EventArgs e)
		{
			try
			{
				// Dispose errors are logged rather than shown, so closing goes ahead.
				this._elementInfoHelper!.Dispose();
			}
			catch (Exception ex)
			{
				LogHelper.Error(ex);
			}
		}

		/// <summary>
		/// Pushes the working connection into the selector and reloads it there.
		/// </summary>
		public void LoadConnection()
		{
			this.ResourceSelector.InnerConnection = this._innerConnection;
			this.ResourceSelector.LoadConnection();
		}

		/// <summary>
		/// Handles the case where the working connection differs from the project's stored
		/// connection with the same Id and other data sources reference it.
		/// </summary>
		private bool UpdateConnection(ListElementInfo listElement, ConnectionInfo? innerConnection)
		{
			if (innerConnection == null)
			{
				return true;
			}

			List<string> references = ConnectionManagerHelper.GetDatasourceReferences(innerConnection.Id);

			if (MainWindow.Current?.ViewModel?.Package?.Connections?[innerConnection.Id!] is ConnectionInfo conn && !conn.Equals(innerConnection))
			{
				// && binds tighter than ||. With references ["A"] and element "B" the user is
				// prompted; with ["A"] and element "A" no prompt appears; with two or more
				// references the user is always prompted.
				if (!references.Contains(listElement.Name) && references.Count > 0 || references.Count > 1)
				{
					System.Text.StringBuilder conList = new();

					foreach (string item in references)
					{
						conList.Append("\r\n" + item);
					}

					int result = MessageBoxHelper.Select(
						this,
						ResourcesHelper.GetValue(nameof(Obdenix.Resources._General_DoYouWantToUpdateTheConnectionsForTheFollowingDatasources_)) + conList.ToString(),
						new Dictionary<string, int>
						{
							{ ResourcesHelper.GetValue(nameof(Obdenix.Resources._General_UpdateAll)), 1 },
							{ ResourcesHelper.GetValue(nameof(Obdenix.Resources._General_CreateNew)), 2 },
							{ ResourcesHelper.GetValue(nameof(Obdenix.Resources._General_Cancel)), 0 },
						}
					);

					switch (result)
					{
						// Cancel (0) or any non-positive result aborts. Choice 2 renames the
						// connection and clears its Id so it is saved as a new one. Choice 1 keeps
						// the Id so all listed data sources share the updated connection.
						case <= 0:
							return false;

						case 2:
							innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(this._innerElement!.Name);
							innerConnection.Id = null;
							break;
					}

					return true;
				}
			}

			// Reached when no other data source is affected, the connection is unchanged, or it is
			// not in the package; the connection is then named after the data source.
			this._innerConnection!.Name = ConnectionManagerHelper.CreateNameFromString(this._innerElement!.Name);

			return true;
		}

		private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
			// Marking the event handled stops the default navigation after the link opens.
			e.Handled = true;
		}
	}
}
