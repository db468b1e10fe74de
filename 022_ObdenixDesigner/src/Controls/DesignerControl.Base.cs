using Obdenix.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Base for elements placed on the designer canvas: wires drag and drop, highlight state
    /// through the Mover thumb, and the settings dialog named by the model's
    /// AssociatedDialogAttribute.
    /// </summary>
    internal abstract class DesignerControl : DataBoundControl
    {
        #region Fields

        private Designer _designer;
        private DesignerSurface _surface;

        #endregion
        #region Properties

        /// <summary>
        ///     Gets or sets the instance that provides information for updating the visuals for multiple windows.
        /// </summary>
        public DesignerTemplateData TemplateData { get; set; }

        /// <summary>
        ///     Gets a value indicating whether to use the default or the custom drop action for controls in addition to
        ///     <see cref="CustomAction" /> and <see cref="DefaultAction" />.
        /// </summary>
        public virtual bool UseDefaultActionOnDrag => true;

        /// <summary>
        ///     Gets a value indicating whether the control supports custom drop actions.
        /// </summary>
        /// <remarks>
        ///     This property is used for special controls such as the <i>Title</i>.
        /// </remarks>
        public virtual bool UseCustomActionOnDrag => true;

        /// <summary>
        /// Resolved lazily and cached on first access, so a null result is looked up again on every
        /// call until a designer is found.
        /// </summary>
        internal Designer ContainingDesigner
            => _designer ?? (_designer = this.GetDesigner());

        /// <summary>
        /// Cached the same way; stays null while no designer is reachable, so callers must allow
        /// for null.
        /// </summary>
        protected DesignerSurface ContainingSurface
            => _surface ?? (_surface = ContainingDesigner?.GetSurface());

        public MoveThumb Mover { get; set; }

        #endregion
        #region Constructors

        /// <summary>
        /// Shape models get a 1x1 minimum so thin lines and small shapes can exist; all other
        /// models keep at least 20x20.
        /// </summary>
        protected DesignerControl(object model)
            : base(model)
        {
            // Checks the model's base types, so only models deriving from ShapeInfo take the
            // smaller minimum.
            if (Model.GetType().GetBaseTypes().Contains(typeof(ShapeInfo)))
            {
                MinWidth = 1;
                MinHeight = 1;
            }
            else
            {
                MinWidth = 20;
                MinHeight = 20;
            }

            // Handlers act only when the event's Source is this control, so drags over child
            // elements are not handled here.
            AllowDrop = true;
            DragEnter += OnDragEnter;
            DragOver += OnDragOver;
            DragLeave += OnDragLeave;
            Drop += OnDrop;

            // No focus rectangle is drawn; selection is shown through the Mover highlight instead.
            FocusVisualStyle = null;

            TextOptions.SetTextFormattingMode(this, TextFormattingMode.Ideal);
        }

        #endregion
        #region Methods

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            // Get all relevant controls.
            Mover = GetTemplateChild(nameof(Mover)) as MoveThumb;
        }

        /// <summary>
        /// A binding may have lowered MinWidth or MinHeight or set them to NaN, so after each
        /// update they are raised back to the floor. For example, MinWidth 5 on a non-shape becomes
        /// 20, while 5 on a shape stays 5.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            var minWidth = 20d;
            var minHeight = 20d;

            if (Model.GetType().GetBaseTypes().Contains(typeof(ShapeInfo)))
            {
                minWidth = 1;
                minHeight = 1;
            }

            // Update MinWidth and MinHeight in case it was changed in the ObjectBinding.
            if (MinWidth < minWidth || double.IsNaN(MinWidth))
            {
                MinWidth = minWidth;
            }

            if (MinHeight < minHeight || double.IsNaN(MinHeight))
            {
                MinHeight = minHeight;
            }
        }

        /// <summary>
        ///     Updates the bounds of the control.
        /// </summary>
        /// <param name="position">The target location to apply.</param>
        /// <param name="size">The target size to apply.</param>
        /// <param name="digits">The number of decimal places to which the width and height are rounded.</param>
        public abstract void UpdateBounds(Point position, Size size, int digits);

        /// <summary>
        ///     Updates the bounds of the control.
        /// </summary>
        /// <param name="position">The target location to apply.</param>
        /// <param name="size">The target size to apply.</param>
        public virtual void UpdateBounds(Point position, Size size)
            => UpdateBounds(position, size, digits: 0);

        /// <summary>
        ///     Sets the visibility of the control's resizing adorner.
        /// </summary>
        /// <param name="visible"><see langword="true" /> if the adorner is visible, <see langword="false" /> otherwise.</param>
        public virtual void SetResizeAdornerVisible(bool visible)
        { }

        /// <summary>
        /// Mover is set only from the template, so highlight calls do nothing before the template
        /// is applied.
        /// </summary>
        public bool IsHighlighted()
            => TemplateApplied && Mover.IsHighlighted();

        public void Highlight()
        {
            if (TemplateApplied)
            {
                Mover.Highlight();
            }
        }

        public void Unhighlight()
        {
            if (TemplateApplied)
            {
                Mover.Unhighlight();
            }
        }

        /// <summary>
        ///     Provides a custom action for the control.
        /// </summary>
        /// <returns><see langword="true" /> to indicate custom handling; otherwise <see langword="false" />.</returns>
        public virtual bool CustomAction()
            => false;

        /// <summary>
        ///     Provides a default action for the control, usually displaying a dialog.
        /// </summary>
        public virtual void DefaultAction()
        {
            // Search for associated dialog.
            var associatedDialogAttribute = Model.GetType()
                .GetCustomAttributes(typeof(AssociatedDialogAttribute), false)
                .Cast<AssociatedDialogAttribute>()
                .FirstOrDefault();

            if (associatedDialogAttribute != null)
            {
                var dialogType = associatedDialogAttribute.DialogType;
                // The dialog type must derive from ModelDialog and have a constructor taking the
                // model, otherwise CreateInstance throws into the catch below.
                if (dialogType != null && dialogType.InheritsOrImplements(typeof(ModelDialog)))
                {
                    // The appended scope makes the package available to the dialog for preview
                    // values and is removed when the dialog returns.
                    using (ObjectContext.BeginScope(keepData: true))
                    {
                        // Set the ObdenixProject.Package for PreviewValues.
                        ObjectContext.Set(ObdenixProject.Package);

                        // Execute on designer thread.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                // We have founded a dialog let see if it can be shown.
                                var dialogInstance = (ModelDialog)Activator.CreateInstance(dialogType, Model);
                                // The dialog constructor may cancel itself, for example when it
                                // cannot work with this model; in that case nothing is shown.
                                if (dialogInstance.IsCanceled)
                                {
                                    return;
                                }

                                // If so, then show it.
                                dialogInstance.Owner = ContainingDesigner?.ContainingWindow ?? MainWindow.Current;
                                // ShowDialog returns null or false when closed without confirming;
                                // the visual is refreshed from the model only on true.
                                if (dialogInstance.ShowDialog() ?? false)
                                {
                                    UpdateVisualFromModel();
                                }
                            }
                            catch (Exception e)
                            {
                                // Failures while creating or showing the dialog are reported to
                                // the user instead of being thrown to the caller.
                                MessageBoxHelper.ShowError(ContainingDesigner?.ContainingWindow ?? MainWindow.Current, e);
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Drag feedback is shown only when the control is in a single open designer window and the
        /// data is an "Item" string or a file drop that IsDropPossible accepts.
        /// </summary>
        protected virtual void OnDragEnter(object sender, DragEventArgs e)
        {
            if (e.Source == this)
            {
                // Do not allow dropping on two or more opened designers.
                if (Application.Current.AreMultipleWindowsOpen(this))
                {
                    e.Effects = DragDropEffects.None;
                }

                // No data present so exit.
                else if (!e.Data.GetDataPresent("Item") &&
                         !e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    e.Effects = DragDropEffects.None;
                }
                else
                {
                    // Try to get drag data out of drag event args.
                    DragData dragData = null;
                    // "Item" takes precedence over a file drop when both formats are present.
                    if (e.Data.GetDataPresent("Item"))
                    {
                        dragData = new DragData(e.Data.GetData("Item") as string);
                    }
                    else if (e.Data.GetDataPresent(DataFormats.FileDrop))
                    {
                        dragData = new DragData(e.Data.GetData(DataFormats.FileDrop) as string[]);
                    }

                    // Is drop possible for this drag data?
                    if (dragData != null && IsDropPossible(dragData))
                    {
                        // Allow drop.
                        ShowDropFeedback(dragData);
                    }
                    else
                    {
                        e.Effects = DragDropEffects.None;
                    }
                }
            }
        }

        /// <summary>
        /// Same checks as OnDragEnter on every move, but it only clears Effects and never shows
        /// feedback again.
        /// </summary>
        protected virtual void OnDragOver(object sender, DragEventArgs e)
        {
            if (e.Source == this)
            {
                // Do not allow dropping on two or more opened designers.
                if (Application.Current.AreMultipleWindowsOpen(this))
                {
                    e.Effects = DragDropEffects.None;
                }

                // No data present so exit.
                else if (!e.Data.GetDataPresent("Item") &&
                         !e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    e.Effects = DragDropEffects.None;
                }
                else
                {
                    // Try to get drag data out of drag event args.
                    DragData dragData = null;
                    if (e.Data.GetDataPresent("Item"))
                    {
                        dragData = new DragData(e.Data.GetData("Item") as string);
                    }
                    else
                    {
                        dragData = new DragData(e.Data.GetData(DataFormats.FileDrop) as string[]);
                    }

                    // Is drop possible for this drag data?
                    if (!IsDropPossible(dragData))
                    {
                        e.Effects = DragDropEffects.None;
                    }
                }
            }
        }

        protected virtual void OnDragLeave(object sender, DragEventArgs e)
        {
            if (e.Source == this)
            {
                // No data present so exit.
                if (e.Data.GetDataPresent("Item") ||
                    e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    // Hide drop feedback.
                    HideDropFeedback();
                }
            }
        }

        /// <summary>
        /// Control drops that DoDrop leaves unhandled add a new control at the pointer. Data, query
        /// or variable drops open a ControlMenu to pick the element type. Everything else just
        /// selects this control.
        /// </summary>
        protected virtual void OnDrop(object sender, DragEventArgs e)
        {
            if (e.Source == this)
            {
                // No data present so exit.
                if (e.Data.GetDataPresent("Item") ||
                    e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    // Try to get drag data out of drag event args.
                    DragData dragData = null;

                    if (e.Data.GetDataPresent("Item"))
                    {
                        dragData = new DragData(e.Data.GetData("Item") as string);
                    }
                    else if (e.Data.GetDataPresent(DataFormats.FileDrop))
                    {
                        dragData = new DragData(e.Data.GetData(DataFormats.FileDrop) as string[]);
                    }

                    // Is drop possible for this drag data?
                    if (dragData != null && IsDropPossible(dragData))
                    {
                        // Hide drop feedback.
                        HideDropFeedback();

                        // Let the derived control do whatever it wants todo.
                        var dropHandled = DoDrop(dragData);
                        if (!dropHandled && dragData.Type == DragDataTypes.Control)
                        {
                            // The position is taken relative to the surface, not this control,
                            // because AddControl places the new control in surface coordinates.
                            var position = e.GetPosition(ContainingSurface);

                            // Add control to the designer.
                            var controlType = dragData.GetControlTypeName();
                            ContainingDesigner.AddControl(controlType, position);
                        }
                        else
                        {
                            var menuShown = false;

                            if (!dropHandled)
                            {
                                // Check for special tags in case we dropped data or a query to the surface.
                                if (dragData.Type == DragDataTypes.Data || dragData.Type == DragDataTypes.Query ||
                                    dragData.Type == DragDataTypes.Variable)
                                {
                                    var position = e.GetPosition(ContainingSurface);
                                    var special = dragData.Value3;
                                    Controls.ControlMenu? menu = null;

                                    // Create the popup instance
                                    var popup = new Popup();
                                    popup.AllowsTransparency = true;
                                    popup.StaysOpen = false;
                                    // Fixed automation ID so UI automation can find the menu
                                    // popup.
                                    popup.SetValue(AutomationProperties.AutomationIdProperty, "ControlMenu_Popup_ControlSelection");

                                    bool ClosePopup()
                                    {
                                        // Close the popup
                                        popup.IsOpen = false;
                                        return true;
                                    }

                                    // Register to the window.PreviewKeyDown event:
                                    // SfRichTextBox has a problem with the Escape key when closing the Control Menu.
                                    var popupHostWindow = Window.GetWindow(this);
                                    KeyEventHandler escapeToClose = null;
                                    escapeToClose = (_, keyArgs) =>
                                    {
                                        if (keyArgs.Key == Key.Escape)
                                        {
                                            keyArgs.Handled = true;
                                            ClosePopup(); 
                                        }
                                    };
                                    
                                    // Unregister from the window.PreviewKeyDown event:
                                    popup.Closed += (_, _) =>
                                    {
                                        if (popupHostWindow != null)
                                        {
                                            popupHostWindow.PreviewKeyDown -= escapeToClose;
                                        }
                                    };

                                    try
                                    {
                                        // Passes _designer directly rather than
                                        // ContainingDesigner, so it is null unless
                                        // ContainingDesigner was read earlier.
                                        menu = new Controls.ControlMenu(popup, _designer, ClosePopup, dragData, position, special);
                                        popup.Child = menu;

                                        // Show it
                                        popup.Placement = PlacementMode.MousePoint;
                                        popup.PlacementTarget = this;
                                        // Opens the menu 30 units above the mouse point.
                                        popup.VerticalOffset = -30;
                                        popup.IsOpen = true;

                                        // Register to the KeyDown event
                                        if (popupHostWindow != null)
                                        {
                                            popupHostWindow.PreviewKeyDown += escapeToClose;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Close the popup
                                        popup.IsOpen = false;
                                        LogHelper.Error(ex);
                                    }

                                    menuShown = true;
                                }
                            }

                            // Select control anyway.
                            if (!menuShown)
                            {
                                ContainingDesigner.SelectOnly(this);
                            }
                        }

                        // Dropped.
                        e.Handled = true;
                    }
                }

            }
        }

        protected virtual bool IsDropPossible(DragData dragData)
            => dragData.Type == DragDataTypes.Control || dragData.Type == DragDataTypes.Data ||
               dragData.Type == DragDataTypes.Query || dragData.Type == DragDataTypes.Variable;

        protected virtual void ShowDropFeedback(DragData dragData)
        { }

        protected virtual void HideDropFeedback()
        { }

        protected virtual bool DoDrop(DragData dragData)
            => false;

        /// <summary>
        /// Template data takes priority over sub-designer context. Its index replaces the binding
        /// index only when both are non-negative, and its parameters are applied only when there is
        /// at least one.
        /// </summary>
        protected DesignerBinding UpdateItemIndexAndParametersForTemplateGeneration(DesignerBinding designerBinding)
        {
            // Does given template data carry an index? -> overrides subdesigner logic
            if (TemplateData != null)
            {
                // use template data index
                var dataindex = TemplateData.ItemIndex;
                if (dataindex > -1 && designerBinding.Index > -1)
                {
                    // update index in binding
                    designerBinding.SetIndex(dataindex);
                }

                // Template data parameters exist
                var paramers = TemplateData.Parameters;
                if (paramers != null && paramers.Count > 0)
                {
                    // update parameters in binding.
                    designerBinding.SetParameters(paramers);
                }
            }
            else if (ObjectContext.GetCombined(Core.ObjectContextID.TemplateDesignerSubDes, false))
            {
                // Check for templatedesignersub-parameters.
                var item = ObjectContext.GetCombined<ObjectElementInfo>(Core.ObjectContextID.TemplateDesignerSubItm,
                    null);
                if (item != null)
                {
                    // using templatedesignersub-parameters.
                    var parameters = item.Properties.ToDictionary();
                    designerBinding.SetParameters(parameters);
                }
            }

            // Return the converted binding.
            return designerBinding;
        }

        /// <summary>
        /// Paths that do not parse as a designer binding are returned unchanged.
        /// </summary>
        protected string UpdateItemIndexAndParametersForTemplateGeneration(string bindingPath)
        {
            // Try to parse the binding path as designer binding.
            if (DesignerBinding.TryParse(bindingPath, out var designerBinding))
            {
                UpdateItemIndexAndParametersForTemplateGeneration(designerBinding);

                // Return the converted Binding.
                return designerBinding.ToDesignerBindingString();
            }

            return bindingPath;
        }

        #endregion
    }
}
