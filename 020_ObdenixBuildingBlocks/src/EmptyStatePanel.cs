/*
 * Shows the panel for an empty workspace, with a help link, a right-click menu for pasting or
 * creating blocks, and a click test on the trashcan. The surrounding WorkspaceSurface is found
 * through GetParentOfTypeOrBaseType, and the menu actions work on its Workspace, so they do
 * nothing when the panel has no such ancestor. The context menu is built on its first opening and
 * refreshed on every opening. Each item's Tag string selects the action in
 * OnContextMenuItemClicked.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Navigation;

namespace Obdenix.BuildingBlocks;

/// <summary>
/// Shows the empty state of a workspace
/// </summary>
public class EmptyStatePanel : TemplatedControl
{
    #region Fields
    /// <summary>
    /// Cache filled by GetWorkspaceSurface; it stays null until an ancestor surface has been found.
    /// </summary>
    private WorkspaceSurface _workspaceSurface;
    #endregion

    #region Properties
    protected Hyperlink EmptyStateHelpLink { get; set; }
    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="EmptyStatePanel"/> class.
    /// </summary>
    public EmptyStatePanel()
    {
        this.DefaultStyleKey = typeof(EmptyStatePanel);

        // The tunnelling preview event reaches this panel before its child elements, so the
        // trashcan check runs before they see the mouse-down.
        PreviewMouseDown += this.OnPreviewMouseDown;
    }

    /// <summary>
    /// Initializes the template.
    /// </summary>
    protected override void InitializeTemplate()
    {
        base.InitializeTemplate();

        // The template is expected to hold a Hyperlink named EmptyStateHelpLink; its navigation
        // requests are routed to the handler below.
        EmptyStateHelpLink = GetTemplateChild("EmptyStateHelpLink") as Hyperlink;
        EmptyStateHelpLink.RequestNavigate += OnEmptyStateHelpLinkRequestNavigate;
    }

    /// <summary>
    /// Returns the nearest WorkspaceSurface ancestor and caches the first non-null result; while
    /// none is found, the lookup repeats on every call and null is returned.
    /// </summary>
    public WorkspaceSurface GetWorkspaceSurface()
    {
        return _workspaceSurface ?? (_workspaceSurface = this.GetParentOfTypeOrBaseType<WorkspaceSurface>());
    }

    #region Event handlers
    protected virtual void OnEmptyStateHelpLinkRequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        // UseShellExecute lets the operating system open the link's absolute URI with its default
        // handler, and marking the event handled stops any further navigation handling.
        Process.Start(new ProcessStartInfo { FileName = e.Uri.AbsoluteUri, UseShellExecute = true });
        e.Handled = true;
    }
    #endregion

    #region Context menu
    /// <summary>
    /// The menu is opened here directly after its item states are refreshed; handling the event
    /// keeps the default opening from also running.
    /// </summary>
    protected override void OnContextMenuOpening(ContextMenuEventArgs e)
    {
        if (ContextMenu == null)
        {
            CreateContextMenu();
        }
        
        UpdateContextMenu();
        ContextMenu.IsOpen = true;

        e.Handled = true;
    }

    /// <summary>
    /// Each item's Tag is the key that OnContextMenuItemClicked switches on, so a new item needs a
    /// matching case there; the headers come from Blockx.Loc.
    /// </summary>
    protected virtual void CreateContextMenu()
    {
        var contextMenu = new FlatContextMenu();

        var menuItemPaste = new MenuItem();
        menuItemPaste.Header = Blockx.Loc("_General_Paste");
        menuItemPaste.Tag = "PASTE";
        menuItemPaste.Click += OnContextMenuItemClicked;
        contextMenu.Items.Add(menuItemPaste);

        var menuItemAddComment = new MenuItem();
        menuItemAddComment.Header = Blockx.Loc("_General_Add_Comment");
        menuItemAddComment.Tag = "ADDCOMMENT";
        menuItemAddComment.Click += OnContextMenuItemClicked;
        contextMenu.Items.Add(menuItemAddComment);

        var menuItemCreateNumber = new MenuItem();
        menuItemCreateNumber.Header = Blockx.Loc("_General_Create_number_");
        menuItemCreateNumber.Tag = "CREATENUMBER";
        menuItemCreateNumber.Click += OnContextMenuItemClicked;
        contextMenu.Items.Add(menuItemCreateNumber);

        var menuItemCreateString = new MenuItem();
        menuItemCreateString.Header = Blockx.Loc("_General_Create_string_");
        menuItemCreateString.Tag = "CREATESTRING";
        menuItemCreateString.Click += OnContextMenuItemClicked;
        contextMenu.Items.Add(menuItemCreateString);

        var menuItemCreateBoolean = new MenuItem();
        menuItemCreateBoolean.Header = Blockx.Loc("_General_Create_boolean_");
        menuItemCreateBoolean.Tag = "CREATEBOOLEAN";
        menuItemCreateBoolean.Click += OnContextMenuItemClicked;
        contextMenu.Items.Add(menuItemCreateBoolean);

        ContextMenu = contextMenu;
    }

    /// <summary>
    /// Only the PASTE item changes state. It is enabled when the workspace reports clipboard
    /// content it can paste. It is disabled when that check is false or when the surface or
    /// workspace is null, because a null result does not equal true. The other items keep their
    /// default enabled state.
    /// </summary>
    protected virtual void UpdateContextMenu()
    {
        Action<MenuItem, bool> UpdateMenuItemStatus = (menuItem, value) => {
            if (value)
            {
                menuItem.IsEnabled = true;
                menuItem.Foreground = FlatContextMenu.ForegroundActiveBrush;
            } 
            else
            {
                menuItem.IsEnabled = false;
                menuItem.Foreground = FlatContextMenu.ForegroundDeactiveBrush;
            }
        };

        if (ContextMenu != null)
        {
            foreach (var item in ContextMenu.Items.OfType<MenuItem>())
            {
                if (item.Tag as string == "PASTE")
                {
                    UpdateMenuItemStatus(item, GetWorkspaceSurface()?.Workspace?.CanPasteBlocksFromClipboard() == true);
                }
            }
        }
    }

    /// <summary>
    /// Runs the action named by the clicked item's Tag; an unknown tag or a missing workspace does
    /// nothing. Each create case builds a block of the given type and drops it at the current mouse
    /// position relative to the workspace, rounded up, so a pointer at (12.3, 40.0) places the
    /// block at (13, 40).
    /// </summary>
    protected virtual async void OnContextMenuItemClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            var workspace = GetWorkspaceSurface()?.Workspace;
            if (workspace != null)
            {
                if (sender is MenuItem menuItem)
                {
                    switch (menuItem.Tag as string)
                    {
                        case "PASTE":
                            workspace.PasteBlocksFromClipboard();
                            break;
                        case "ADDCOMMENT":
                            {
                                var block = workspace.CreateBlock("add_comment");
                                var dropPoint = Mouse.GetPosition(workspace);
                                workspace.AddBlock(block, Math.Ceiling(dropPoint.X), Math.Ceiling(dropPoint.Y), true, true);
                                break;
                            }
                        case "CREATENUMBER":
                            {
                                var block = workspace.CreateBlock("math_number");
                                var dropPoint = Mouse.GetPosition(workspace);
                                workspace.AddBlock(block, Math.Ceiling(dropPoint.X), Math.Ceiling(dropPoint.Y), true, true);
                                break;
                            }
                        case "CREATESTRING":
                            {
                                var block = workspace.CreateBlock("text");
                                var dropPoint = Mouse.GetPosition(workspace);
                                workspace.AddBlock(block, Math.Ceiling(dropPoint.X), Math.Ceiling(dropPoint.Y), true, true);
                                break;
                            }
                        case "CREATEBOOLEAN":
                            {
                                var block = workspace.CreateBlock("logic_boolean");
                                var dropPoint = Mouse.GetPosition(workspace);
                                workspace.AddBlock(block, Math.Ceiling(dropPoint.X), Math.Ceiling(dropPoint.Y), true, true);
                                break;
                            }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception from the actions is logged here and not rethrown, so it does not
            // escape this async void handler.
            LogHelper.Error(ex);
        }
    }
    #endregion

    #region Mouse
    /// <summary>
    /// Handles the PreviewMouseDown event.
    /// </summary>
    protected virtual void OnPreviewMouseDown(Object sender, MouseButtonEventArgs e)
    {
        // Only left-button presses are tested against the trashcan.
        if (e.LeftButton == MouseButtonState.Pressed) 
        {
            // The ancestor is looked up again here rather than taken from the cache behind
            // GetWorkspaceSurface.
            WorkspaceSurface workspaceSurface = this.GetParentOfTypeOrBaseType<WorkspaceSurface>();
            if (workspaceSurface != null)
            {
                var point = e.GetPosition(this);
                // The trashcan's bounds are converted into this panel's coordinates, so they can
                // be compared with the click point, which is also relative to this panel.
                if (workspaceSurface.Trashcan.GetBoundsRelativeTo(this).Contains(point)) 
                {
                    // Open the trashcan view if user clicks on the trashcan
                    if (!workspaceSurface.IsTrashcanViewActive())
                    {
                        workspaceSurface.ShowTrashcanView();
                    }
                }
            }
        }
    }
    #endregion
}
