/*
 * Runs the package-explorer context commands for scripts, timers and screens in the designer's
 * main window. Each handler wraps its work in TryRun, TryRunWithDispatcher or Dispatcher.TryRun,
 * usually opens a modal dialog owned by the window, then changes the package model reached through
 * ViewModel.Package and refreshes PackageExplorerTreeView. Script editing goes through
 * EditScriptDataDialog, whose AddedNewScript and UpdatedScript events are subscribed before
 * ShowDialog: saving a new script adds a tree node, and saving blank text removes it. Renaming a
 * timer or screen updates the tree item, the model object and the name references inside scripts.
 * Name dialogs are validated after ObjectContext has been given the package and the original name.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Utility;
using ActiproSoftware.Windows.Controls;
using Microsoft.Win32;
using Newtonsoft.Json;
using Obdenix;
using Obdenix.Common;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using Obdenix.ExtensionKit.Hosting.Core;
using Syncfusion.Windows.Edit;
using Syncfusion.XlsIO;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using Control = System.Windows.Controls.Control;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using Form = System.Windows.Forms.Form;
using FormsPanel = System.Windows.Forms.Panel;
using Image = System.Windows.Controls.Image;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxResult = System.Windows.MessageBoxResult;
using PngBitmapDecoder = System.Windows.Media.Imaging.PngBitmapDecoder;
using Point = System.Windows.Point;
using SearchOption = System.IO.SearchOption;
using Timer = System.Timers.Timer;

namespace Obdenix.Designer
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : ObdenixWindow
	{
		/// <summary>
		/// Opens the script editor for the activation script of a screen the user picks, creating
		/// the script object on demand.
		/// </summary>
		private void OnAddActivationScriptCommandExecuted(object sender, TreeViewItemEventArgs e)
		{   
			this.TryRunWithDispatcher(() =>  {

				// Only screens with no activation script, or one with empty text, are offered.
				var screenTitles =
					ViewModel
						.Package
						.Screens
						.Where(el =>
							el.ActivationScript == null || el.ActivationScript.Script.IsNullOrEmpty())
						.Select(s => s.Title)
						.ToList();

				// With no candidate screen, a warning is shown and no dialog opens.
				if (screenTitles.Count == 0)
				{
					MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("MainWindow_NoScreensAvailable"));
					return;
				}

				var dialog = new GeneralComboBoxDialog(
					ResourcesHelper.GetValue("MainWindow_PleaseSelectAScreen"), screenTitles)
				{
					Owner = this
				};

				if (dialog.ShowDialog() == true)
				{
					// The screen is looked up by the chosen title, so if two screens share a title
					// the first one wins.
					var screen = ViewModel.Package.Screens.FirstOrDefault(s => s.Title == dialog.SelectedValue);

					var script = screen.ActivationScript;

					// A new ActivationScriptInfo is not yet attached to the screen. It gets its
					// path from the clicked node relative to the activation-script root, and is
					// only assigned to the screen once AddedNewScript fires.
					if (script == null)
					{
						script = new ActivationScriptInfo();
						script.Path = (e.Item as TreeViewNodeItem).GetFullPathFromNode(GetActivationScriptRoot());
					}

					var editDialog = new EditScriptDataDialog(script)
					{
						Owner = this
					};

					// On a first save, the script from the event args becomes the screen's
					// activation script, and a tree node labelled with the chosen screen title is
					// added under the activation-script root.
					editDialog.ScriptEditorControl.AddedNewScript += (scriptEditorControl, eventArgs) =>
					{
						screen.ActivationScript = eventArgs.Script as ActivationScriptInfo;

						ViewModel.AddScript(GetActivationScriptRoot(), (screen, screen.ActivationScript), dialog.SelectedValue);
					};

					editDialog.ScriptEditorControl.UpdatedScript += (scriptEditorControl, eventArgs) =>
					{
						// Saving whitespace-only text removes the leaf whose Name equals the
						// script name. If no such leaf exists, nothing happens.
						if (string.IsNullOrWhiteSpace(eventArgs.Script.Script))
						{
							// script is null or empty
							// => delete script!
							var scriptNode =
								GetActivationScriptRoot()
									.Children
									.FirstOrDefault(c => (c as TreeViewLeafItem)?.Name?.Equals(eventArgs.Script.Name) == true)
								as
								TreeViewLeafItem;

							if (scriptNode != null)
							{
								ViewModel.DeleteScript(scriptNode);
							}
						}
					};

					editDialog.ShowDialog();
				}
			} );
		}

		/// <summary>
		/// Opens the script editor for the Refreshed event of a data element the user picks,
		/// appending that event if the element lacks it.
		/// </summary>
		private void OnAddRefreshedScriptCommandExecuted(object sender, TreeViewItemEventArgs e)
		{
			this.TryRunWithDispatcher(() =>  {

				// An element is offered when it has no events or when its first event's script is
				// empty, whatever that event's name.
				var dataNames =
					ViewModel
						.Package
						.Data
						.Elements
						.Where(el => el.Events.Count == 0 || el.Events[0].Script.IsNullOrEmpty())
						.Select(d => d.Name)
						.ToList();

				if (dataNames.Count == 0)
				{
					MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("MainWindow_NoDataSourceAvailable"));
					return;
				}

				var dialog = new GeneralComboBoxDialog(
					ResourcesHelper.GetValue("_General_PleaseSelectADataSource"), dataNames)
				{
					Owner = this
				};

				if (dialog.ShowDialog() == true)
				{
					var data = ViewModel.Package.Data.Elements.FirstOrDefault(d => d.Name == dialog.SelectedValue);

					// The position of an event named Refreshed in the element's event list, or -1
					// when there is none.
					var index = data.Events.IndexOf(ev => ev.Name == nameof(DataElementInfoEventScriptNames.Refreshed));

					if (index == -1)
					{
						// The new event is bound to the element's name, and its path is taken from
						// the clicked node relative to the Refreshed-script root.
						data.Events.Add(new DataEventScriptInfo(data.Name)
						{
							Name = nameof(DataElementInfoEventScriptNames.Refreshed),
							Path = (e.Item as TreeViewNodeItem).GetFullPathFromNode(GetRefreshedScriptRoot())
						});
						// A newly created Refreshed event is addressed at its appended position from here on.
						index = data.Events.Count - 1;
					}

					var dialog1 = new EditScriptDataDialog(data.Events[index])
					{
						Owner = this
					};

					dialog1.ScriptEditorControl.AddedNewScript += (scriptEditorControl, eventArgs) =>
					{
						// If the event stored at index still has no text, its slot is set to null.
						// The script carried by the event args is what gets passed to AddScript.
						if (data.Events[index].Script.IsNullOrEmpty())
						{
							data.Events[index] = null;
						}

						ViewModel.AddScript(GetRefreshedScriptRoot(), (data, eventArgs.Script as DataEventScriptInfo), dialog.SelectedValue);
						// Raising the Events change lets bindings reread the list, and
						// Items.Refresh redraws the explorer tree.
						data.RaisePropertyChanged(nameof(data.Events));
						PackageExplorerTreeView.Items.Refresh();
					};

					dialog1.ScriptEditorControl.UpdatedScript += (scriptEditorControl, eventArgs) =>
					{
						if (string.IsNullOrWhiteSpace(eventArgs.Script.Script))
						{
							// script is null or empty
							// => delete script!
							var scriptNode =
								GetRefreshedScriptRoot()
									.Children
									.FirstOrDefault(c => (c as TreeViewLeafItem)?.Name?.Equals(eventArgs.Script.Name) == true)
								as
								TreeViewLeafItem;

							if (scriptNode != null)
							{
								ViewModel.DeleteScript(scriptNode);
							}

							data.RaisePropertyChanged(nameof(data.Events));
							PackageExplorerTreeView.Items.Refresh();
						}
					};


					dialog1.ShowDialog();
				}
			} );
		}

		/// <summary>
		/// Only leaf items can be edited. Any other item type raises an InvalidOperationException
		/// inside the TryRunWithDispatcher wrapper.
		/// </summary>
		private void OnEditScriptCommandExecuted(object sender, TreeViewItemEventArgs e)
		{    
			this.TryRunWithDispatcher(() =>  {

				var item = e.Item as TreeViewLeafItem;
				if (item != null)
				{
					EditScript(item);
					return;
				}

				throw new InvalidOperationException(ResourcesHelper.GetValue("MainWindow_InternalError_TheItemOfTheEventArgsHasToBeOfType_0_", nameof(TreeViewLeafItem)));
			} );
		}

		/// <summary>
		/// A null script is ignored. Because no tree item is passed on, the rename sync in
		/// EditScriptInternal is skipped.
		/// </summary>
		internal void EditScript(ScriptInfo script)
		{
			if (script == null)
			{
				return;
			}

			EditScriptInternal(script, null);
		}

		/// <summary>
		/// The dialog is modal, so the name comparison below sees the script as it is after the
		/// dialog closes.
		/// </summary>
		private void EditScriptInternal( ScriptInfo script, TreeViewLeafItem item)
		{
			var dialog = new EditScriptDataDialog(script)
			{
				Owner = this
			};
			dialog.ShowDialog();

			if (item != null && !item.Name.Equals(script.Name))
			{
				item.Name = script.Name;
				// keep also Data property consistent because it's used by ToString which is
				// used by TabSelectedItemsService.UpdateSelectedItemsIfRequired
				item.Data = script.Name;
				ViewModel.RaisePropertyChanged("ScriptsPackageExplorerItems");

				UpdateHubflowEditorIfRequired( );
			}
		}

		/// <summary>
		/// Function-script leaves are resolved by their name in FunctionScripts. All other leaves
		/// carry an (owner, ScriptInfo) tuple in Object.
		/// </summary>
		internal void EditScript(TreeViewLeafItem item)
		{
			if (item == null)
			{
				return;
			}

			if (item.Type == TreeViewLeafItemTypes.FunctionScript)
			{
				var oldName = item.Name;

				if (string.IsNullOrEmpty(oldName))
				{
					MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_InternalError_TheFunctionNameIsEmpt_"));
					return;
				}
				// The lookup uses the leaf's current name. A null result means no function by that
				// name is in the package.
				var function = ViewModel.Package.FunctionScripts[oldName];
				if (function == null)
				{
					MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_InternalError_AFunctionWithTheName_0_CouldNotBeFound_", oldName));
					return;
				}

				var dialog = new EditScriptDataDialog(function)
				{
					Owner = this
				};
				dialog.ShowDialog();

				// The dialog edits the function object in place, so a rename made there shows up
				// as a mismatch with the leaf name and is copied back to the tree.
				if (!item.Name.Equals(function.Name))
				{
					item.Name = function.Name;
					item.Data = function.Name; // keep Data property consistent because it's used by ToString which is (indirectly) used by TabSelectedItemsService.UpdateSelectedItemsIfRequired
					ViewModel.RaisePropertyChanged("ScriptsPackageExplorerItems");
					UpdateHubflowEditorIfRequired();
				}

			}
			else
			{
				// The unboxing cast throws InvalidCastException if Object is not exactly an
				// (object, ScriptInfo) tuple.
				var dataObject = ((object, ScriptInfo))item.Object;
				// Both as-casts return null when the owner is of another type, so either or both
				// of control and infoObject may reach the dialog as null.
				var control = dataObject.Item1 as ControlInfo;
				var infoObject = dataObject.Item1 as InfoObject;
				var dialog = new EditScriptDataDialog(dataObject.Item2, null, control, true, false, infoObject)
				{
					Owner = this
				};
				dialog.ShowDialog();
			}
		}

		/// Edits the _Script_ - Settings 
		private void OnEditScriptSettingsCommandExecuted(object sender, TreeViewItemEventArgs args)
		{
			// Unlike the neighbouring handlers this uses TryRun, not TryRunWithDispatcher. A
			// non-leaf item makes the command do nothing.
			this.TryRun(() =>  {   

				var item = args.Item as TreeViewLeafItem;
				if (item != null)
				{
					// Only function scripts have a settings dialog. Every other leaf type gets an
					// error message instead.
					if (item.Type == TreeViewLeafItemTypes.FunctionScript)
					{
						var oldName = item.Name;

						if (string.IsNullOrEmpty(oldName))
						{
							MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_InternalError_TheFunctionNameIsEmpt_"));
							return;
						}
						var function = ViewModel.Package.FunctionScripts[oldName];
						if (function == null)
						{
							MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_InternalError_AFunctionWithTheName_0_CouldNotBeFound_", oldName));
							return;
						}

						var dialog = new EditFunctionScriptSettingsDialog( function )
						{
							Owner = this
						};
						dialog.ShowDialog();

						// The settings dialog can change the function's name, which is then copied
						// to the leaf, the explorer items and the hubflow editor.
						if (!item.Name.Equals(function.Name))
						{
							item.Name = function.Name;
							item.Data = function.Name; // keep Data property consistent because it's used by ToString which is used by TabSelectedItemsService.UpdateSelectedItemsIfRequired
							ViewModel.RaisePropertyChanged("ScriptsPackageExplorerItems");
							UpdateHubflowEditorIfRequired();
						}
					}
					else
					{
						MessageBoxHelper.ShowError(this,
							ResourcesHelper.GetValue("MainWindow_ThereAreNoSettingsForThisElement_"));
					}
				}
			} );
		}

		/// <summary>
		/// Renames a timer, then updates the tree, the hubflow editor and the references to it in
		/// scripts.
		/// </summary>
		private void OnEditTimerNameCommandExecuted(object sender, TreeViewItemEventArgs e)
		{   
			this.TryRunWithDispatcher(() =>  {   

				// The validation values set below are held in this scope, which is disposed once
				// the dialog and the rename are done.
				using (ObjectContext.BeginScope())
				{
					// Timer
					var item = e.Item as TreeViewLeafItem;
					// The timer is the ScriptInfo half of the tuple stored on the leaf.
					var timer = (((object, ScriptInfo))item.Object).Item2;

					// Objects for validation
					ObjectContext.Set(ViewModel.Package);
					ObjectContext.Set("OriginalElementName", timer.Name);

					var dialog = new GeneralTextInputDialog(ResourcesHelper.GetValue("_General_EditName"), timer.Name,
						ResourcesHelper.GetValue("_General_Name"), ValidateTimerName)
					{
						Owner = this
					};

					if (dialog.ShowDialog() == true)
					{
						// The leaf label is rewritten by replacing each occurrence of the old
						// name, so a leaf labelled "Timer1" becomes "Tick" when the timer is
						// renamed to "Tick".
						var newName = dialog.NewValue;
						var oldName = timer.Name;

						// Change TreeView name
						item.Name = item.Name.Replace(oldName, newName);
						// keep also Data property consistent because it's used by ToString which is indirectly used by TabSelectedItemsService.UpdateSelectedItemsIfRequired
						item.Data = newName;

						// Change Timer name
						timer.Name = newName;

						// The tree refresh and layout come after both the leaf and the timer carry
						// the new name, so the redraw shows it.
						UpdateHubflowEditorIfRequired();
						PackageExplorerTreeView.Items.Refresh();
						PackageExplorerTreeView.UpdateLayout();

						// Change used Timers
						ObdenixProject.Package.UpdateFunctionInScripts(oldName, newName);
					}
				}
			} );
		}

		/// <summary>
		/// Deletes the clicked script leaf after confirmation. Declining leaves everything
		/// unchanged.
		/// </summary>
		private void OnDeleteScriptCommandExecuted(object sender, TreeViewItemEventArgs e)
		{    
			this.TryRunWithDispatcher(() =>  {

				if (!MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("MainWindow_DoYouWantToDeleteTheCurrentScript_")))
				{
					return;
				}

				// A non-leaf item reaches DeleteScript as null because of the as-cast.
				ViewModel.DeleteScript(e.Item as TreeViewLeafItem);

				UpdateHubflowEditorIfRequired();

				PackageExplorerTreeView.Items.Refresh();
			} );
		}

		/// <summary>
		/// Copies a timer under a name the user confirms, then opens the script editor on the copy.
		/// </summary>
		private void OnDuplicateTimerCommandExecuted(object sender, TreeViewItemEventArgs e)
		{
			this.TryRunWithDispatcher(() =>  {        

				// With no timers the proposal starts from "Timer1", otherwise from the event's
				// Data text. Either way CreateUniqueName adjusts it against the existing timer
				// names.
				var existingNames = ViewModel.Package.Timers.Select(t => t.Name).ToArray();
				var newName = NameHelper.CreateUniqueName(existingNames.Length == 0
					? "Timer1"
					: e.Data, existingNames);

				// Objects for validation
				ObjectContext.Set(ViewModel.Package);
				// Unlike the timer rename, no BeginScope surrounds these validation values.
				ObjectContext.Set("OriginalElementName", newName);

				var dialog = new GeneralTextInputDialog(ResourcesHelper.GetValue("MainWindow_DuplicateTimer"), newName, ResourcesHelper.GetValue("_General_Name"), ValidateTimerName)
				{
					Owner = this
				};
				if (dialog.ShowDialog() == true)
				{
					var item = e.Item as TreeViewLeafItem;
					TreeViewLeafItem newItem;
					// The editor opens only when DuplicateTimer reports success and returns the
					// new leaf.
					if (ViewModel.DuplicateTimer(item, out newItem, dialog.NewValue))
					{
						OnEditScriptCommandExecuted(sender, new TreeViewItemEventArgs(newItem));
					}
				}
			} );
		}

		/// <summary>
		/// Adds a screen whose title the user confirms, then shows it in the designer and selects
		/// it in the explorer.
		/// </summary>
		private void OnAddScreenCommandExecuted(object sender, TreeViewItemEventArgs e)
		{   
			this.TryRunWithDispatcher(() =>  {        

				var existingTitles = ViewModel.Package.Screens.Select( s => s.Title ).ToArray();
				var newTitle = "Screen1";

				// "Screen1" is made unique only when screens already exist. An empty package keeps
				// it unchanged.
				if ( existingTitles.Length > 0 ) {
					newTitle = NameHelper.CreateUniqueName( newTitle, existingTitles );
				}

				var dialog = new GeneralTextInputDialog(
					ResourcesHelper.GetValue("_General_AddScreen"),
					newTitle,
					ResourcesHelper.GetValue("_General_ScreenTitle"),
					ValidateScreenName
				)
				{
					Owner = this
				};

				if (dialog.ShowDialog() != true) {
					return;
				}

				GetScreenRoot().Unhighlight(); //  Unhight the actual Screen (Bug)

				ViewModel.AddScreen(GetScreenRoot(), dialog.NewValue);
				// The new screen is taken to be the last one in Screens, so index Count - 1 is
				// shown.
				SetDesignerScreenWithSelectionInPackageExplorer(ViewModel.Package.Screens.Count - 1);
			} );
		}

		private void OnEditScreenSizeCommandExecuted(object sender, TreeViewItemEventArgs e)
		{    
			// Dispatcher.TryRun takes an async lambda here so that the task runner can be awaited.
			this.Dispatcher.TryRun(async () => {

				var screenSize = ViewModel.Package.ScreenSize;

				var dialog = new EditScreenSizeDialog(screenSize.Width.ToString(), screenSize.Height.ToString())
				{
					Owner = this
				};

				if (dialog.ShowDialog() == true)
				{
					var width = Convert.ToDouble(dialog.ViewModel.Width);
					var height = Convert.ToDouble(dialog.ViewModel.Height);

					// Screens are adjusted only when a dimension shrinks. Going from 800x600 to
					// 1024x480 shrinks the height, so the adjustment runs; growing both sizes
					// skips it.
					if (width < screenSize.Width || height < screenSize.Height)
					{
						var screens = ViewModel.Package.Screens;
						await TaskRunner
							.RunAsync(this, ResourcesHelper.GetValue("MainWindow_AdjustingScreensAndControlsToFitNewScreenResolution_"), () =>
							{
								// The task runner shows progress, while the adjustment itself is
								// marshalled back to the UI thread through Dispatcher.Invoke.
								Dispatcher.Invoke(() =>
								{
									foreach (var screen in screens)
									{
										screen.AdjustBoundsToFitScreenSize(width, height);
									}
								});
							})
							.Handle();
					}

					// The package size is written only after any adjustment has finished, and the
					// designer surface is resized afterwards.
					screenSize.Width = width;
					screenSize.Height = height;

					SetDesignerScreenSize();
				}
			} );
		}

		/// <summary>
		/// Pastes a screen from the clipboard as a clone, asking for a new title when the title is
		/// already taken.
		/// </summary>
		private void OnAddScreenElementFromClipboardCommandExecuted(object sender, TreeViewItemEventArgs e)
		{    
			this.Dispatcher.TryRun(async () => {
				if (!ClipboardHelper.IsScreenElementAvailable())
				{
					MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("MainWindow_NoScreenElementAvailableInClipboard_"));
					return;
				}

				if (!ClipboardHelper.TryGetScreenElement(out var screen) || screen == null)
				{
					MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("MainWindow_UnableToReadScreenFromClipboard_"));
					return;
				}

				// A whitespace title counts as none. That skips the conflict check, and null is
				// later passed as the old title.
				var oldScreenTitle = screen.Title?.IsNullOrWhiteSpace() == true ? null : screen.Title;
				var pastedScreen = (ScreenInfo)screen.Clone();

				// On a title clash the user is asked for a title, starting from a unique proposal.
				// Cancelling ends the paste before anything is added.
				if (oldScreenTitle != null && ViewModel.Package.Screens.Any(s => (s.Title ?? string.Empty).Equals(oldScreenTitle)))
				{
					var proposedNewTitle = NameHelper.CreateUniqueName(oldScreenTitle, ViewModel.Package.Screens.Select(s => s.Title).ToArray());
					var dialog = new GeneralTextInputDialog(
						ResourcesHelper.GetValue("MainWindow_PasteScreen"),
						proposedNewTitle,
						ResourcesHelper.GetValue("_General_Title"),
						ValidateScreenName
					)
					{
						Owner = this
					};

					if (dialog.ShowDialog() != true)
					{
						return;
					}
					pastedScreen.Title = dialog.NewValue;
				}
				ViewModel.Package.Screens.Add(pastedScreen);
				// The clone is added to the package first, then its slave instances are reassigned
				// for the duplicate.
				ComponentHelper.ReassignSlaveInstancesForDuplicatedScreen(pastedScreen);

				// If the clicked item is not a node, parentNode is null: the screen is still added
				// to the package, but the new node is attached to no tree parent.
				var parentNode = e.Item as TreeViewNodeItem;
				var newNode = pastedScreen.ToTreeViewNode();
				newNode.Parent = parentNode;
				parentNode?.Children.Add(newNode);

				ViewModel.UpdateDuplicatedScreenInScripts(pastedScreen, oldScreenTitle);
			} );
		}

		/// <summary>
		/// Expands every screen node that is not yet expanded, then redraws the tree.
		/// </summary>
		private void OnExpandScreensCommandExecuted(object sender, TreeViewItemEventArgs e)
		{
			this.TryRun(() =>  {                       


				GetScreenRoot().GetScreenNodes().Where(s => !s.IsExpanded).ForEach(s =>
				{
					s.IsExpanded = true;
				});

				PackageExplorerTreeView.Items.Refresh();
			} );
		}

		/// <summary>
		/// Collapses every expanded screen node, then redraws the tree.
		/// </summary>
		private void OnCollapseScreensCommandExecuted(object sender, TreeViewItemEventArgs e)
		{
			this.TryRun(() =>  {                       


				GetScreenRoot().GetScreenNodes().Where(s => s.IsExpanded).ForEach(s =>
				{
					s.IsExpanded = false;
				});

				PackageExplorerTreeView.Items.Refresh();
			} );
		}

		/// <summary>
		/// Renames a screen and propagates the new title to the tree item, the model, the designer
		/// and script references.
		/// </summary>
		private void OnEditScreenNameCommandExecuted(object sender, TreeViewItemEventArgs e)
		{   
			this.TryRunWithDispatcher(() =>  {

				// Screen
				var item = (TreeViewNodeItem)e.Item;
				// As with the other as-casts, a non-screen Object yields null here.
				var screen = item.Object as ScreenInfo;

				// Objects for validation
				ObjectContext.Set(ViewModel.Package);
				ObjectContext.Set("OriginalElementName", screen.Title);

				var dialog = new GeneralTextInputDialog(
					ResourcesHelper.GetValue("_General_EditTitle"),
					screen.Title,
					ResourcesHelper.GetValue("_General_ScreenTitle"),
					ValidateScreenName
				)
				{
					Owner = this
				};

				if (dialog.ShowDialog() == true)
				{
					var newName = dialog.NewValue;
					var oldName = screen.Title;

					item.Name = newName;
					screen.Title = newName;

					// When the renamed node is selected and the designer shows a screen, that
					// designer model's title is set as well.
					if (item.IsSelected && Designer.Model is ScreenInfo designedScreen)
						designedScreen.Title = newName;

					PackageExplorerTreeView.Items.Refresh();

					// Change used Screens
					ObdenixProject.Package.UpdateScreenInScripts(oldName, newName);
				}
			} );
		}

		/// <summary>
		/// Deletes a screen after one or two confirmations, then moves the designer to the first
		/// logical screen.
		/// </summary>
		private void OnDeleteScreenCommandExecuted(object sender, TreeViewItemEventArgs e)
		{   
			this.TryRunWithDispatcher(() =>  {

				// The package must keep at least one screen, so with one or fewer the command only
				// shows a message.
				if ( ViewModel.Package.Screens.Count <= 1 ) {
					MessageBoxHelper.Show(this, ResourcesHelper.GetValue("MainWindow_AtLeastOneScreenMustBeAvailable_"));
					return;
				}

				if (!MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("MainWindow_DoYouWantToDeleteTheCurrentScreen_")))
				{
					return;
				}

				var item = e.Item as TreeViewNodeItem;

				var screen = item.Object as ScreenInfo;

				// A second confirmation, listing the script usages followed by the delete
				// question, appears only when the screen is referenced in scripts.
				var screensInScripsMessage = GetScreenInScriptsUsageMessage(screen.Title);

				var message = String.Format(ResourcesHelper.GetValue("MainWindow_DoYouReallyWantToDeleteTheScreenWithTitle_0_"), item.Name);

				// show usages
				if ( screensInScripsMessage.IsNotNullOrEmpty() &&
					 !MessageBoxHelper.Confirm( this, $"{screensInScripsMessage}{message}" ) ) {
					return;
				}

				// If the view model refuses the deletion, the designer and selection stay as they
				// were.
				if (!ViewModel.DeleteScreen(item))
				{
					return;
				}


				// After deletion the designer switches to the first logical screen, found through
				// its tree node and screen index.
				item = GetNodeForFirstLogicalScreen();

				if ( item != null ) {
					screen = item.Object as ScreenInfo;

					var index = GetScreenIndex(screen);

					SetDesignerScreen(index);

					// Highlighting is reset only when that node is not already highlighted: all
					// screens are unhighlighted, then the node is selected and highlighted.
					if (!item.IsHighlighted)
					{
						GetScreenRoot().Unhighlight();

						item.IsSelected = true;
						item.IsHighlighted = true;
					}

				}
			} );
		}

		/// <summary>
		/// Copies the clicked screen to the clipboard. A non-node item, or one whose Object is not
		/// a screen, passes null to SetScreenElement.
		/// </summary>
		private void OnDuplicateScreenToClipboardCommandExecuted(object sender, TreeViewItemEventArgs e)
		{    
			this.TryRunWithDispatcher(() =>  {        
				ClipboardHelper.SetScreenElement((e.Item as TreeViewNodeItem)?.Object as ScreenInfo);
			} );
		}
	}
}
