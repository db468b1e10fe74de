/*
 * Turns window-level preview key presses into designer shortcuts, picking the action from which
 * part of the window raised the event and from the exact modifier keys held. OnPreviewKeyDown
 * first sorts e.Source into one of the DesignerFocusableParts, applies the window-wide Ctrl+K and
 * Ctrl+F shortcuts, and then sends the key to the design-surface or package-explorer block.
 * OnPreviewKeyUp completes two hold-to-show gestures started on key down: holding Alt shows the
 * z-order slider and holding G shows the grid lines, and releasing the key hides each again. Both
 * handlers do nothing while the AI chat control is visible, and they run their work through
 * this.TryRun.
 */
using System;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
using Newtonsoft.Json;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Extensions;
using Obdenix.Designer.Themes;
using Obdenix.Designer.ViewModels;
using Action = System.Action;
using MessageBox = System.Windows.MessageBox;
using Panel = System.Windows.Controls.Panel;

namespace Obdenix.Designer
{
    public partial class MainWindow : ObdenixWindow
    {
        /// <summary>
        /// Handles the tunneling key-down event for the whole window, so it sees keys before the
        /// focused control does. Every modifier test in this method compares Keyboard.Modifiers
        /// with ==, so each combination must match exactly; for example Ctrl+Shift+A matches
        /// neither the Ctrl branch nor the Ctrl+Shift branch and does nothing.
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Returns before any work, which leaves the key unhandled so the chat control receives
            // it.
            if (EditWithAIChatControl?.IsVisible == true)
            {
                // Don't handle any shortcuts related to the designer
                return;
            }
            
            this.TryRun(() => 
            { 
                // Any source that the checks below don't match is treated as the design surface,
                // so keys from other parts of the window also reach the designer shortcuts.
                var parts = DesignerFocusableParts.DesignSurface;
                // Keys from the filter box return early, before the Ctrl shortcuts and the
                // designer block run. Because of this, typing Delete, G or arrow keys there edits
                // the text and does not act on the selection.
                if (ReferenceEquals(e.Source, PackageExplorerFilterTextBox)) 
                {
                    if (e.Key == Key.Escape) PackageExplorerFilterTextBox?.Clear();

                    // Leaving Handled false lets the text box handle the key normally. Escape
                    // clears the filter but is not consumed.
                    e.Handled = false;
                    return;
                }
                
                // While the backstage is open, typing in one of its text boxes must not trigger
                // shortcuts. This test uses OriginalSource because the key may come from a text
                // box nested inside another element.
                if (BackStage.IsVisible && e.OriginalSource is TextBox)
                    return;

                // This chain compares e.Source by reference, so a key matches a part only when
                // that exact element is the routed source.
                if (ReferenceEquals(e.Source, SearchBoxControl))
                {
                    parts = DesignerFocusableParts.SearchBoxControl;
                }
                else if (ReferenceEquals(e.Source, ControlProperties))
                {
                    parts = DesignerFocusableParts.PbControlEditor;
                }
                else if (ReferenceEquals(e.Source, PackageExplorerTreeView))
                {
                    parts = DesignerFocusableParts.PackageExplorer;
                }
                else if (ReferenceEquals(e.Source, FlowEditor))
                {
                    parts = DesignerFocusableParts.FlowEditor;
                }
                else if (e.Key == Key.Escape)
                {
                    HideBackStage();
                }

                // These two shortcuts apply whatever part has focus, except the filter box, which
                // returned earlier. Both require the backstage to be hidden and the window to be
                // active.
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    if (e.Key == Key.K && BackStage.IsVisible == false && IsActive)
                    {
                        // There is no return here, so Ctrl+K continues into the part blocks. On
                        // the design surface nothing else matches Ctrl+K, and focus still goes
                        // back to the designer at the end.
                        ViewModel.OpenQuickSearchCommand?.Execute(null);
                        e.Handled = true;
                    }
                    else if (e.Key == Key.F && BackStage.IsVisible == false && IsActive)
                    {
                        PackageExplorerFilterTextBox.Focus();
                        e.Handled = true;
                        // This branch returns at once so that the Designer.Focus() call at the end
                        // of the design-surface block does not take focus away from the filter
                        // box.
                        return;
                    }
                }

                // The block handles only the DesignSurface part. SearchBoxControl and
                // PackageExplorer get their own blocks below. The FlowEditor and PbControlEditor
                // parts get only the window-wide shortcuts above.
                if (parts == DesignerFocusableParts.DesignSurface)
                {
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        // A plain Escape, Delete or Backspace acts without setting Handled, so the
                        // key keeps routing after the action.
                        if (e.Key == Key.Escape)
                            Designer.DeselectAll();
                        else if (e.Key == Key.Delete || e.Key == Key.Back)
                            Designer.RemoveSelectedItems();
                        else if (e.Key == Key.Left)
                        {
                            // Arrow keys are marked handled only when MoveSelectedItemsTo returns
                            // true. Otherwise the key keeps routing as usual.
                            if (Designer.MoveSelectedItemsTo(Directions.Left))
                                e.Handled = true;
                        }
                        else if (e.Key == Key.Right)
                        {
                            if (Designer.MoveSelectedItemsTo(Directions.Right))
                                e.Handled = true;
                        }
                        else if (e.Key == Key.Up)
                        {
                            if (Designer.MoveSelectedItemsTo(Directions.Up))
                                e.Handled = true;
                        }
                        else if (e.Key == Key.Down)
                        {
                            if (Designer.MoveSelectedItemsTo(Directions.Down))
                                e.Handled = true;
                        }
                        else if (e.Key == Key.PageUp)
                        {
                            // PageUp asks for the next screen index and PageDown for the previous
                            // one. For example, on screen 2 PageUp requests 3. Range checks are
                            // left to SetDesignerScreenWithSelectionInPackageExplorer. Both keys
                            // read the index through Current.ViewModel.
                            SetDesignerScreenWithSelectionInPackageExplorer(Current.ViewModel.CurrentScreenIndex + 1);
                        }
                        else if (e.Key == Key.PageDown)
                        {
                            SetDesignerScreenWithSelectionInPackageExplorer(Current.ViewModel.CurrentScreenIndex - 1);
                        }
                        else if (e.Key == Key.G)
                        {
                            // Shows the grid lines only while G is held. OnPreviewKeyUp collapses
                            // them again when G is released.
                            Designer.GetSurface().CurrentGridLineSurface.Visibility = Visibility.Visible;
                            e.Handled = true;
                        }
                    }
                    else if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        if (e.Key == Key.A)
                        {
                            Designer.SelectAll();
                            e.Handled = true;
                        }
                        else if (e.Key == Key.D0)
                        {
                            // Ctrl+0 zooms to fill, Ctrl+1 animates to 100% zoom (scale 1.0) and
                            // Ctrl+2 zooms to the selected control. All three mark the key
                            // handled.
                            Designer.AnimatedZoomToFill();
                            e.Handled = true;
                        }
                        else if (e.Key == Key.D1)
                        {
                            Designer.AnimatedZoomTo(1.0);
                            e.Handled = true;
                        }
                        else if (e.Key == Key.D2)
                        {
                            Designer.ZoomToSelectedControl();
                            e.Handled = true;
                        }
                        else if (e.Key == Key.G)
                        {
                            ExecuteCommand(ViewModel?.GroupSelectionCommand);
                            e.Handled = true;
                        }
                    }
                    else if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        // Shift with an arrow calls the same MoveSelectedItemsTo directions as a
                        // plain arrow. Only a move that succeeds consumes the key.
                        if (e.Key == Key.Left)
                        {
                            if (Designer.MoveSelectedItemsTo(Directions.Left))
                                e.Handled = true;
                        }
                        else if (e.Key == Key.Right)
                        {
                            if (Designer.MoveSelectedItemsTo(Directions.Right))
                                e.Handled = true;
                        }
                        else if (e.Key == Key.Up)
                        {
                            if (Designer.MoveSelectedItemsTo(Directions.Up))
                                e.Handled = true;
                        }
                        else if (e.Key == Key.Down && Designer.MoveSelectedItemsTo(Directions.Down))
                            e.Handled = true;
                    }
                    else if (Keyboard.Modifiers == ModifierKeys.Alt)
                    {
                        // When Alt is held, WPF reports Key.System and puts the real key in
                        // SystemKey. This branch fires only for the Alt key itself, which opens
                        // the z-order slider that OnPreviewKeyUp hides on release.
                        if (e.Key == Key.System)
                        {
                            if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
                            {
                                ShowZOrderSliderForSelection();
                                e.Handled = true;
                            }
                        }
                    }
                    else if (Keyboard.Modifiers == (ModifierKeys.Alt | ModifierKeys.Shift))
                    {
                        // Alt+Shift key presses also arrive as Key.System, so F/Up (bring to
                        // front) and B/Down (send to back) are read from SystemKey.
                        if (e.Key == Key.System)
                        {
                            if (e.SystemKey == Key.F || e.SystemKey == Key.Up)
                            {
                                ExecuteCommand(ViewModel?.BringControlToFrontCommand);
                                e.Handled = true;
                            }
                            else if (e.SystemKey == Key.B || e.SystemKey == Key.Down)
                            {
                                ExecuteCommand(ViewModel?.SendControlToBackCommand);
                                e.Handled = true;
                            }
                        }
                    }
                    else if (Keyboard.Modifiers == (ModifierKeys.Alt | ModifierKeys.Control))
                    {
                        // This Ctrl+Alt branch reads e.Key directly rather than SystemKey. F/Up
                        // moves the control one step forward and B/Down one step backward.
                        if (e.Key == Key.F || e.Key == Key.Up)
                        {
                            ExecuteCommand(ViewModel?.BringControlForwardCommand);
                            e.Handled = true;
                        }
                        else if (e.Key == Key.B || e.Key == Key.Down)
                        {
                            ExecuteCommand(ViewModel?.SendControlBackwardCommand);
                            e.Handled = true;
                        }
                        else if (e.Key == Key.C)
                        {
                            // Copying conditional formatting needs exactly one selected item, and
                            // that item must be a DesignerControl whose Model is a ControlInfo. In
                            // every other case nothing is copied, but the key is still marked
                            // handled.
                            if (Designer.SelectedItems.Count == 1)
                            {
                                if (Designer.SelectedItem is DesignerControl designerControl)
                                {
                                    if (designerControl.Model is ControlInfo control)
                                    {
                                        CopyConditionalFormatting(control);
                                    }
                                }
                            }
                            e.Handled = true;
                        }
                        else if (e.Key == Key.V)
                        {
                            // Pasting follows the same single-selection rule as copying. The key
                            // is consumed even when nothing is pasted.
                            if (Designer.SelectedItems.Count == 1)
                            {
                                if (Designer.SelectedItem is DesignerControl designerControl)
                                {
                                    if (designerControl.Model is ControlInfo control)
                                    {
                                        PasteConditionalFormatting(control);
                                    }
                                }
                            }

                            e.Handled = true;
                        }
                    }
                    else if (Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
                    {
                        if (e.Key == Key.F)
                        {
                            // A selection of more than one item skips the dialog. Otherwise the
                            // dialog opens only when SelectedItem is a DesignerControl with a
                            // ControlInfo model, and the key is consumed either way.
                            if (Designer.SelectedItems.Count <= 1)
                            {
                                if (Designer.SelectedItem is DesignerControl designerControl)
                                {
                                    if (designerControl.Model is ControlInfo control)
                                    {
                                        Designer.OpenConditionalFormattingDialog(control);
                                    }
                                }   
                            }
                            
                            e.Handled = true;
                        }
                        else if (e.Key == Key.G)
                        {
                            ExecuteCommand(ViewModel?.UngroupSelectionCommand);
                            e.Handled = true;
                        }
                        else if (e.Key == Key.C)
                        {
                            // Ctrl+Shift+C and Ctrl+Shift+V never set Handled, so the key keeps
                            // routing after the style is copied or pasted.
                            if (Designer.SelectedItem is DesignerControl designerControl)
                            {
                                if (designerControl.Model is ControlInfo control)
                                {
                                    CopyStyle(control);
                                }
                            }
                        }
                        else if (e.Key == Key.V)
                        {
                            // Pasting onto the whole selection is tried first. The single-control
                            // paste on SelectedItem runs only when CanPasteStyleToSelection
                            // returns false.
                            if (Designer.CanPasteStyleToSelection())
                            {
                                PasteStyleToSelection(Designer);
                            }
                            else
                            {
                                if (Designer.SelectedItem is DesignerControl designerControl)
                                {
                                    if (designerControl.Model is ControlInfo control)
                                    {
                                        PasteStyle(control);
                                    }
                                }
                            }
                        }
                    }

                    // Every key that reaches this block returns focus to the designer before the
                    // method ends, whether or not a shortcut matched.
                    Designer.Focus();
                    return;
                }

                if (parts == DesignerFocusableParts.SearchBoxControl)
                {
                    // Keys in the search box are left unhandled so the box can process them
                    // itself.
                    e.Handled = false;
                    return;
                }

                // PackageExplorer key commands
                if (parts == DesignerFocusableParts.PackageExplorer)
                {
                    // In the package explorer only Delete and Backspace act when no modifier is
                    // held. The TreeViewItem is taken from OriginalSource, and its Header type
                    // decides which delete command runs: leaf items (data, variable, timer script,
                    // control, resource) and node items (folders, query, screen, group, component
                    // instance) each map to their own command. These deletes never set Handled.
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        if (e.Key == Key.Delete || e.Key == Key.Back)
                        {
                            if (e.OriginalSource is TreeViewItem treeViewItem)
                            {
                                if (treeViewItem.Header is TreeViewLeafItem item)
                                {
                                    if (item.Type == TreeViewLeafItemTypes.Data ||
                                        item.Type == TreeViewLeafItemTypes.Variable)
                                        ExecuteCommand(ViewModel?.DeleteDataCommand, item);
                                    else if (item.Type == TreeViewLeafItemTypes.TimerScript)
                                        ExecuteCommand(ViewModel?.DeleteScriptCommand, item);
                                    else if (item.Type == TreeViewLeafItemTypes.Control)
                                        ExecuteCommand(ViewModel?.DeleteControlCommand, item);
                                    else if (item.Type == TreeViewLeafItemTypes.Resource)
                                        ExecuteCommand(ViewModel?.DeleteResourceCommand, item);
                                }
                                else if (treeViewItem.Header is TreeViewNodeItem nodeItem)
                                {
                                    if (nodeItem.Type == TreeViewNodeItemTypes.DataFolder)
                                        ExecuteCommand(ViewModel?.DeleteDataFolderCommand, nodeItem);
                                    else if (nodeItem.Type == TreeViewNodeItemTypes.QueryNode)
                                    {
                                        // Unlike the other branches, the query delete calls
                                        // CanExecute and Execute directly on ViewModel rather than
                                        // going through ExecuteCommand.
                                        if (ViewModel.DeleteQueryCommand.CanExecute(nodeItem))
                                            ViewModel.DeleteQueryCommand.Execute(nodeItem);
                                    }
                                    else if (nodeItem.Type == TreeViewNodeItemTypes.ResourceFolder)
                                        ExecuteCommand(ViewModel?.DeleteResourceFolderCommand, nodeItem);
                                    else if (nodeItem.Type == TreeViewNodeItemTypes.Screen)
                                        ExecuteCommand(ViewModel?.DeleteScreenCommand, nodeItem);
                                    else if (nodeItem.Type == TreeViewNodeItemTypes.ControlGroup ||
                                             nodeItem.Type == TreeViewNodeItemTypes.ComponentInstance)
                                        ExecuteCommand(ViewModel?.DeleteControlGroupCommand, nodeItem);
                                }
                            } 
                        }
                    }
                    else if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        if (e.Key == Key.G)
                        {
                            // Ctrl+G groups the selection from the explorer too, using the same
                            // command as the design surface.
                            ExecuteCommand(ViewModel.GroupSelectionCommand);
                            e.Handled = true;
                        }
                        else
                        {
                            // Ctrl+Up and Ctrl+Down reorder a screen only when the explorer's
                            // selected node wraps a ScreenInfo. The third argument to MoveScreen
                            // is true for up and false for down, and the key is not marked
                            // handled.
                            if (PackageExplorerTreeView.SelectedItem is TreeViewNodeItem nodeItem && nodeItem.Object is ScreenInfo info)
                            { 
                                // move screen down
                                if (e.Key == Key.Down)
                                {
                                    if (info != null)
                                    {
                                        ViewModel.MoveScreen(nodeItem, info, false);
                                    }
                                }
                                // move screen up
                                else if (e.Key == Key.Up)
                                {
                                    if (info != null)
                                    {
                                        ViewModel.MoveScreen(nodeItem, info, true);
                                    }
                                }  
                            }
                        }
                    }
                    else if (Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
                    {
                        if (e.Key == Key.G)
                        {
                            ExecuteCommand(ViewModel?.UngroupSelectionCommand);
                            e.Handled = true;
                        }
                    }

                    // After any explorer key, focus is set back on the tree view.
                    PackageExplorerTreeView.Focus();
                }
            });
        }

        /// <summary>
        /// Key-up handler that ends the hold gestures started in OnPreviewKeyDown. Like the
        /// key-down handler, it skips everything while the AI chat control is visible.
        /// </summary>
        private void OnPreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (EditWithAIChatControl?.IsVisible == true)
            {
                // Don't handle any shortcuts related to the designer
                return;
            }
            
            this.TryRun(() =>
            { 
                if (e.Key == Key.System)
                {
                    // Releasing either Alt key hides the z-order slider. This happens even if the
                    // slider was never shown, for example when Alt was pressed outside the design
                    // surface.
                    if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
                    {
                        HideZOrderSlider();
                    }
                }

                if (e.Key == Key.G)
                {
                    // Releasing G collapses the grid lines no matter which modifiers are held or
                    // which part has focus, so they never stay visible after G comes up.
                    Designer.GetSurface().CurrentGridLineSurface.Visibility = Visibility.Collapsed;
                }
            });
        }
    }
}
