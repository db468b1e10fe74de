/*
 * Dialog for creating or editing a Microsoft To Do list data element. It works on a copy of the
 * element and a copy of its Graph connection. Constructing it with an element puts it in edit
 * mode. OnLoaded builds the copies and the helper, then fills the form. Retrieving task lists
 * fills the combo box, and picking an entry stores its id on the working copy. Loading a preview
 * validates the element and reports any errors. OK checks the name and connection, then either
 * returns the working copy as a new element or copies its settings back into the original.
 */
using Obdenix.Localization;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;
using Obdenix.Designer.Core;
using System.Windows.Navigation;
using System.ComponentModel;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using Obdenix.Common.Helpers;
using Xceed.Wpf.Toolkit.Primitives;

namespace Obdenix.Designer
{
	/// <summary>
	///   Interaction logic for EditMicrosoftToDoDataDialog.xaml
	/// </summary>
	public partial class EditMicrosoftToDoDataDialog
	{
		#region private member variables

		/// <summary>
		/// Set to true once OnLoaded has finished filling the form.
		/// </summary>
		private bool _init;
		/// <summary>
		/// Working copy that the form edits; in edit mode it is a clone of Element, so nothing
		/// reaches the original until OK copies values back.
		/// </summary>
		private MicrosoftToDoListElementInfo _innerElement;
		/// <summary>
		/// Working copy of the connection, cloned from the element's connection in OnLoaded or
		/// created new there.
		/// </summary>
		private MicrosoftGraphConnectionInfo _innerConnection;
		/// <summary>
		/// Bound to the working element and connection; fetches task lists and preview data and
		/// backs the preview grid.
		/// </summary>
		private MicrosoftToDoListElementInfoHelper _elementInfoHelper;

		#endregion

		#region public properties && private auto properties
		/// <summary>
		/// Gets or sets the inner connection.
		/// </summary>
		/// <value>
		/// The inner connection.
		/// </value>
		public ConnectionInfo InnerConnection
		{
			get => _innerConnection;
			// The setter casts, so assigning a ConnectionInfo that is not a
			// MicrosoftGraphConnectionInfo throws InvalidCastException.
			set => _innerConnection = (MicrosoftGraphConnectionInfo)value;
		}

		/// <summary>
		/// True only when constructed with a non-null element; OnLoaded and OnOKButtonClick branch
		/// on it.
		/// </summary>
		internal bool Editing { get; }
		internal MicrosoftToDoListElementInfo Element { get; private set; }

		#endregion

		#region constructors

		internal EditMicrosoftToDoDataDialog()
		{
			InitializeComponent();
			// In Data-type packages the reload indicator and its separator are hidden.
			if (ObdenixProject.Package.Type == PackageInfoTypes.Data
			)
			{
				ReloadIndicator.Visibility
					= ReloadIndicatorSeparator.Visibility
						= Visibility.Collapsed;
			}

		}

		internal EditMicrosoftToDoDataDialog(MicrosoftToDoListElementInfo element)
			: this()
		{
			// A null element leaves the dialog in create mode, with Editing false and
			// _innerElement null until OnLoaded.
			if (element == null)
			{
				return;
			}

			LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "EditMicrosoftToDoDataDialog_EditToDoData");
			Editing = true;
			Element = element;
			// Edits go to this clone, so Cancel leaves Element unchanged.
			_innerElement = (MicrosoftToDoListElementInfo)Element.Clone();
			
		}

		#endregion

		#region window event handler

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				if (_innerElement == null)
				{
					_innerElement = new MicrosoftToDoListElementInfo();
				}

				// Falls back to a new connection when the element has none or it is not a Graph
				// connection; cloning keeps control edits away from the shared connection until
				// OK.
				_innerConnection = _innerElement?.Connection?.Clone() as MicrosoftGraphConnectionInfo
									 ?? new MicrosoftGraphConnectionInfo();

				// The helper is created here on first load, so LoadConnection only rebinds its
				// connection.
				if (_elementInfoHelper == null)
				{
					_elementInfoHelper = new MicrosoftToDoListElementInfoHelper(_innerElement, _innerConnection);
				}

				ToDoGrid.InfoHelper = _elementInfoHelper;

				ReloadIndicator.SetElement(_innerElement);
				if (Editing)
				{
					// Edit mode initialises the data table before filling the form, and the name
					// box is disabled so the name stays fixed.
					_elementInfoHelper.InitDataTable();
					NameTextBox.IsEnabled = false;

					ElementToForm(Element);
				}
				else
				{
					// Placeholder only; in create mode OK replaces it with _innerElement.
					Element = new MicrosoftToDoListElementInfo();

					NameTextBox.Focus();
				}

				// Runs after the helper exists, so LoadConnection takes its rebinding branch.
				LoadConnection();

				_init = true;
			});
		}

		private async void OnLoadDataButtonClickAsync(object sender, RoutedEventArgs e)
		{
			try
			{
				// Passing true also requires a selected task list before any preview is loaded.
				if (!FormToElement(true))
				{
					return;
				}

				// The Handle callback validates the working element, writes a heading plus one
				// line per error message, and clears the preview when any error exists;
				// ConfigureAwait(true) keeps the continuation on the UI thread for the message
				// box.
				await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_LoadingData_"),
				_elementInfoHelper.GetPreviewDataAsync).ConfigureAwait(true)
				.Handle(() =>
				{
					var verificationResult = new ValidationResultCollection();
					_innerElement.Validate(verificationResult);
					if (verificationResult.Errors.Count > 0)
					{
						var errorMessage = new StringBuilder();
						errorMessage.AppendLine(ResourcesHelper
							.GetValue("_General_TheFollowingIssuesAreDetected"));
						errorMessage.AppendLine();
						foreach (var error in verificationResult.Errors)
						{
							errorMessage.AppendLine(error.Message);
						}

						MessageBoxHelper.ShowError(this, errorMessage.ToString());
						_elementInfoHelper.ClearPreviewData();
					}

				});

			}
			catch (Exception ex)
			{
				// Clearing on failure keeps the grid from showing results of an earlier load.
				_elementInfoHelper.ClearPreviewData();
				MessageBoxHelper.ShowError(this, ex);
			}
		}

		private void OnOKButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{

				// Checks name uniqueness and the connection form only, without requiring a
				// selected list.
				if (!FormToElement())
				{
					return;
				}

				if (!ConvertHelper.IsElementNameValid(NameTextBox.Text))
				{
					MessageBoxHelper.Show(this, ResourcesHelper
							.GetValue("_General_TheDataSourceNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
					return;
				}

				_innerElement.Name = NameTextBox.Text;

				// When the connection id is not yet in the package's connections, the connection
				// is named after the element.
				if (MainWindow.Current?.ViewModel?.Package?.Connections?[InnerConnection.Id]
					== null)
				{
					_innerConnection.Name
						= ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
				}

				if (ToDoTaskListComboBox.SelectedItem is MicrosoftToDoTaskInfo selectedList)
				{
					Element.SelectedListID = selectedList.Id;
				}

				if (ToDoTaskListComboBox.ItemsSource is MicrosoftToDoTaskInfoCollection toDoCollection)
				{
					Element.MicrosoftToDoTaskInfoCollection = toDoCollection;
				}

				_innerElement.Connection = _innerConnection;

				// Create mode: the working copy itself becomes the result.
				if (!Editing)
				{
					Element = _innerElement;
					DialogResult = true;
					return;
				}

				// Edit mode copies columns, reload settings, enabled state, name and items into
				// the original instance; each list is cleared and then refilled.
				Element.Columns.Clear();
				Element.Columns.AddRange(_innerElement.Columns);
				Element.ReloadInterval = _innerElement.ReloadInterval;
				Element.ReloadState = _innerElement.ReloadState;
				Element.IsEnabled = _innerElement.IsEnabled;
				Element.Name = _innerElement.Name;

				Element.Items.Clear();
				Element.Items.AddRange(_innerElement.Items);
				DialogResult = true;
			});
		}

		private void OnCancelButtonClick(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}
		#endregion
		#region private member method

		private bool FormToElement(bool verifyDetails = false)
		{
			var package = ObdenixProject.Package;
			var data = package.Data;

			if (Editing)
			{
				// Compares against every other element, ignoring case; excluding Element itself
				// lets an unchanged name pass.
				if (!data.Elements.Where(e => !e.Equals(Element))
					.ToList()
					.IsUnique(NameTextBox.Text,
						e => e.Name,
						StringComparison.OrdinalIgnoreCase))
				{
					MessageBoxHelper.Show(this, ResourcesHelper
						.GetValue("_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_"));
					return false;
				}
			}
			else if (data.Elements[NameTextBox.Text] != null)
			{
				MessageBoxHelper.Show(this, ResourcesHelper
						.GetValue("_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_"));
				return false;

			}

			// The control reads its fields into a connection; a null result stops the dialog here.
			var connection = MicrosoftGraphConnectionControl.FormToElement(_innerConnection);
			if (connection == null)
			{
				return false;
			}
			InnerConnection = connection;

			// Only when verifyDetails is true, as for the preview load.
			if (verifyDetails &&
				_innerElement.SelectedListID == null)
			{
				MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditMicrosoftToDoDataDialog_Please_Select_A_To_Do_Task_List"));
				return false;
			}
			return true;
		}

		private void ElementToForm(MicrosoftToDoListElementInfo element)
		{
			// The combo box is enabled only when a stored list collection has entries, and it
			// selects the entry whose Id matches SelectedListID, or none.
			NameTextBox.Text = Element.Name;
			if (_innerElement.MicrosoftToDoTaskInfoCollection != null && _innerElement.MicrosoftToDoTaskInfoCollection.Count > 0)
			{
				ToDoTaskListComboBox.IsEnabled = true;
				ToDoTaskListComboBox.ItemsSource = _innerElement.MicrosoftToDoTaskInfoCollection;
				ToDoTaskListComboBox.SelectedItem = ((MicrosoftToDoTaskInfoCollection)ToDoTaskListComboBox.ItemsSource).FirstOrDefault(x => x.Id == _innerElement.SelectedListID);
			}
		}

		/// <summary>
		/// Opens the navigation url of the passed parameter
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			// Opens the link outside the dialog; Handled stops WPF from navigating itself.
			ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
			e.Handled = true;
		}
		/// <summary>
		/// Loads the connection into the connection control
		/// and updates the element info helper
		/// </summary>
		public void LoadConnection()
		{
			// The helper must follow the current connection instance, because FormToElement can
			// replace it through InnerConnection.
			MicrosoftGraphConnectionControl.LoadConnection(_innerConnection);
			if (_elementInfoHelper == null)
			{
				_elementInfoHelper
					= new MicrosoftToDoListElementInfoHelper(_innerElement, _innerConnection);
			}
			else
			{
				_elementInfoHelper.Connection = _innerConnection;
			}
		}
		private async void OnRetrieveToDoTasksClick(object sender, RoutedEventArgs e)
		{
			try
			{

				if (!FormToElement())
				{
					return;
				}
				// The fetch is expected to fill _innerElement.MicrosoftToDoTaskInfoCollection,
				// which the following check reads.
				await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_LoadingData_"),
						_elementInfoHelper.GetToDoTaskList).ConfigureAwait(true)
					.Handle();
				// The combo box is enabled only when at least one list came back; otherwise it
				// keeps its previous state.
				if (_innerElement.MicrosoftToDoTaskInfoCollection != null && _innerElement.MicrosoftToDoTaskInfoCollection.Count > 0)
				{
					ToDoTaskListComboBox.IsEnabled = true;
					ToDoTaskListComboBox.ItemsSource = _innerElement.MicrosoftToDoTaskInfoCollection;
				}
			}
			catch (Exception ex)
			{
				MessageBoxHelper.ShowError(this, ex);
			}
		}

		#endregion

		#region Events
		private async void ToDoTaskListComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if (ToDoTaskListComboBox.SelectedItem is MicrosoftToDoTaskInfo selectedList)
				{

					// Stored on the working copy, where FormToElement(true) checks for it.
					_innerElement.SelectedListID = selectedList.Id;
				}
			}
			catch (Exception ex)
			{
				MessageBoxHelper.ShowError(this, ex);
			}
		}
		#endregion
	}
}
