/*
 * A dialog that copies one control's ConditionalFormatting to other controls of exactly the same
 * runtime type. The constructor sets the scope. It uses the open template or live-tile editor's
 * controls when the selected designer item is such a container and that editor is active;
 * otherwise it uses every control on every screen of the package. Each candidate gets a display
 * label and starts out ticked. OnLoaded binds the list, and OK writes the formatting to the ticked
 * controls. Each handler runs its work through TryRun.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Localization;
using static Obdenix.Designer.WindowExtensions;

namespace Obdenix.Designer.Editors.ConditionalFormatting
{
	/// <summary>
	/// Interaction logic for CopyConditionalFormattingDialog.xaml
	/// </summary>
	internal partial class CopyConditionalFormattingDialog
	{
		/// <summary>
		/// Rows shown in ControlsBox; filled by the constructor and bound in OnLoaded.
		/// </summary>
		public ObservableCollection<ControlBinding> ControlBindings { get; set; }

		private ControlInfo _controlInfo;

		public CopyConditionalFormattingDialog(ControlInfo controlInfo)
		{
			this.TryRun(() =>
			{
				InitializeComponent();

				_controlInfo = controlInfo;
				// Labels come from the source control's type. Because candidates must match that
				// type exactly, the same label base fits every row.
				var localizationAttribute = _controlInfo.GetType().GetCustomAttributes(typeof(LocalizedDisplayNameAttribute), false).Cast<LocalizedDisplayNameAttribute>().FirstOrDefault();
				
				#pragma warning disable CS0618 // Type or member is obsolete
				var displayNameAttribute = _controlInfo.GetType().GetCustomAttributes(typeof(System.ComponentModel.DisplayNameAttribute), false).Cast<System.ComponentModel.DisplayNameAttribute>().FirstOrDefault();
				#pragma warning restore CS0618 // Type or member is obsolete

				// Label precedence: the localized resource text first, then the DisplayName
				// attribute, then the runtime type name.
				var controlTypeName = localizationAttribute != null ? ResourcesHelper.GetValue(localizationAttribute.ResourceKey) : null;

				ControlBindings = new ObservableCollection<ControlBinding>();

				List<ControlInfo> allSameTypedControlsInScope = null;

				var selectedContainer = (MainWindow.Current.Designer.SelectedItem as DesignerControl).Model;

				if (selectedContainer is TileView2Info ||
				    selectedContainer is ListView2Info ||
				    selectedContainer is TileInfo)
				{
					if (EditTemplateDialog.Current != null && EditTemplateDialog.Current.IsActive)
					{
						allSameTypedControlsInScope = EditTemplateDialog.Current.ViewModel.Template.Controls.ToList();
					}
				}
				else if (selectedContainer is LiveTileBoxInfo)
				{
					if (EditLiveTileDialog.Current != null && EditLiveTileDialog.Current.IsActive)
					{
						allSameTypedControlsInScope = EditLiveTileDialog.Current.ViewModel.Tile.Controls.ToList();
					}
				}
				
				// Falls back to all screens when the container is of another kind or its editor is
				// not open and active.
				if (allSameTypedControlsInScope == null)
				{
					allSameTypedControlsInScope = ObdenixProject.Package.Screens.SelectMany((s) => s.Controls).ToList();
				}

				// Keeps exact type matches only, so subclasses are left out, and removes the
				// source control itself.
				allSameTypedControlsInScope = allSameTypedControlsInScope.Where((c) => c.GetType() == controlInfo.GetType() && !(c == controlInfo)).ToList();
				
				foreach (var control in allSameTypedControlsInScope)
				{
					string controlTypeNameWithInstanceName;
					if (controlTypeName != null)
					{
						controlTypeNameWithInstanceName = controlTypeName;
					}
					else if (displayNameAttribute != null)
					{
						controlTypeNameWithInstanceName = displayNameAttribute.DisplayName;
					}
					else
					{
						controlTypeNameWithInstanceName = control.GetType().Name;
					}

					// A named control gets its name appended, e.g. label "Gauge" and name "Speed"
					// give "Gauge (Speed)".
					if (control.Name.IsNotNullOrEmpty())
					{
						controlTypeNameWithInstanceName = controlTypeNameWithInstanceName + " (" + control.Name + ")";
					}
					
					ControlBindings.Add(new ControlBinding
						                    {
							                    IsSelected = true,
							                    Name = controlTypeNameWithInstanceName,
							                    ControlInfo = control
						                    });
				}
			});
		}

		public class ControlBinding
		{
			public bool IsSelected { get; set; }

			public string Name { get; set; }

			public ControlInfo ControlInfo { get; set; }
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				ControlsBox.ItemsSource = ControlBindings;
			});
		}

		private void OnOKButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				var selectedControls = ControlBindings.Where((b) => b.IsSelected).ToArray();
				// Shows an error and keeps the dialog open when no row is ticked.
				if (selectedControls.Length == 0)
				{
					MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("CopyConditionalFormattingDialog_YouNeedToSelectAtLeastOneOtherControl_"));
					ControlsBox.Focus();
					return;
				}

				foreach (var controlBinding in selectedControls)
				{
					// Overwrites each ticked control's existing formatting with the source
					// control's value.
					controlBinding.ControlInfo.ConditionalFormatting = _controlInfo.ConditionalFormatting;
				}
            
				DialogResult = true;
			});
		}

		private void OnCancelButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				DialogResult = false;
			});
		}
	}
}
