/*
 * Edits a list of image file resources for a photo-frame property, starting from a source string
 * and producing a new string in Value. The constructor turns the source into a
 * ResourceInfoCollection through the package's resources. The add and delete buttons change that
 * collection, which the window binds to through its own DataContext, and OK writes it back into
 * Value.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using System.Windows;

namespace Obdenix.Designer
{
	internal partial class SelectPhotoFrameImagesDialog : ObservableWindow
	{
		#region Properties

		/// <summary>
		/// The setter goes through SetProperty, so bound controls can follow the collection that
		/// the constructor swaps in.
		/// </summary>
		public ResourceInfoCollection Resources
		{
			get => _resources;
			set => SetProperty(ref _resources, value);
		}

		public string Value { get; set; }

		#endregion Properties

		#region Fields

		private ResourceInfoCollection _resources = new ResourceInfoCollection();

		#endregion Fields

		#region Constructors

		public SelectPhotoFrameImagesDialog(string source)
		{
			this.TryRun(() =>
			{
				this.InitializeComponent();

				// A blank or unconvertible source yields an empty collection and an empty Value.
				if (source.IsNotNullOrWhiteSpace()
					&& ObdenixProject.Package!.Resources.TryConvertResourceIDsToPathsIfNeeded(source, out var value, out var resources))
				{
					this.Resources = resources;
					this.Value = value;
				}
				else
				{
					if (this.Resources == null)
					{
						this.Resources = new ResourceInfoCollection();
					}
					this.Value = string.Empty;
				}

				this.DataContext = this;
			});
		}

		#endregion Constructors

		#region Handlers

		private void OnAddButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				// Only image resources of the FileResourceInfo kind can be picked; a cancelled
				// dialog adds nothing.
				var dialog = new SelectResourceDialog(ResourceInfoTypes.Image, typeof(FileResourceInfo))
				{
					Owner = this,
				};
				if (dialog.ShowDialog() == true)
				{
					this.Resources!.Add(dialog.Resource!);
				}
			});
		}

		private void OnDeleteButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				// Each row's delete button carries its item as DataContext; any other sender does
				// nothing.
				var item = (sender as ValriMexButton)?.DataContext as FileResourceInfo;
				if (item == null)
				{
					return;
				}

				this.Resources!.Remove(item);
			});
		}

		private void OnOKButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				// An empty collection maps to an empty string rather than to its string
				// representation.
				if (this.Resources.Count == 0)
				{
					this.Value = string.Empty;
				}
				else
				{
					this.Value = _resources.ToStringRepresentation();
				}

				this.DialogResult = true;
			});
		}

		private void OnCancelButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				this.DialogResult = false;
			});
		}

		#endregion Handlers
	}
}
