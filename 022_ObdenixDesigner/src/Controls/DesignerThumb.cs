using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using Obdenix.Designer;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Defines a uniform base functionality for the designer thumbs.
    /// </summary>
    internal abstract class DesignerThumb : Thumb
    {
        #region Private fields

        private Designer _designer;
        private DesignerSurface _surface;
        private DesignerControl _control;

        #endregion

        #region Protected abstract methods

        /// <summary>
        /// Gets the designer.
        /// </summary>
        /// <returns></returns>
        protected abstract Designer GetDesignerCore();

        /// <summary>
        /// Called when [drag started core].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DragStartedEventArgs"/> instance containing the event data.</param>
        protected abstract void OnDragStartedCore(object sender, DragStartedEventArgs e);

        /// <summary>
        /// Called when [drag delta core].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DragDeltaEventArgs"/> instance containing the event data.</param>
        protected abstract void OnDragDeltaCore(object sender, DragDeltaEventArgs e);

        protected abstract void OnDragCompletedCore(object sender, DragCompletedEventArgs e);

        #endregion

        #region Protected properties

        protected SnappingOptions SnappingOptions { get;set; }

        /// <summary>
        /// The flag to ignore calls.
        /// </summary>
        protected bool Ignore { get; set; } = false;

        /// <summary>
        /// Gets a value indicating whether [thumb applied].
        /// </summary>
        protected bool TemplateApplied { get; private set; } = false;

        /// <summary>
        /// Gets the containing designer instance. 
        /// </summary>
        protected Designer ContainingDesigner
        {
            get
            {
                // Resolved on first use and cached; GetDesigner throws when no designer is found,
                // so this getter never returns null but can throw.
                return _designer ?? (_designer = GetDesigner());
            }
        }

        /// <summary>
        /// Gets the containing surface instance. 
        /// </summary>
        protected DesignerSurface ContainingSurface
        {
            get
            {
                // Cached only once a surface is returned; a null result is looked up again on the
                // next read.
                return _surface ?? (_surface = ContainingDesigner?.GetSurface());
            }
        }

        /// <summary>
        /// Gets the containing control instance. 
        /// </summary>
        protected DesignerControl ContainingControl
        {
            get
            {
                // The base GetDesignerControlCore returns null, so without an override this is
                // always null and the z-order steps in the drag handlers are skipped.
                return _control ?? (_control = GetDesignerControl());
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignerThumb"/> class.
        /// </summary>
        public DesignerThumb()
        {
            // Handlers are attached once here; subclasses change drag behaviour through the Core
            // methods or by overriding these virtual handlers.
            DragStarted += OnDragStarted;
            DragDelta += OnDragDelta;
            DragCompleted += OnDragCompleted;
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call
        /// <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For
        /// more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Template setup and the first UpdateVisual run only on the first template
            // application, even if the template is applied again.
            if (!TemplateApplied)
            {
                InitializeTemplate();
                TemplateApplied = true;
                UpdateVisual();
            }
        }

        /// <summary>
        /// Initializes the thumb template.
        /// </summary>
        protected virtual void InitializeTemplate()
        {
        }

        /// <summary>
        /// Updates the thumb visualization according to the rules.
        /// </summary>
        protected virtual void UpdateVisual()
        {
        }

        /// <summary>
        /// Gets the designer.
        /// </summary>
        /// <returns></returns>
        protected Designer GetDesigner()
        {
            return GetDesignerCore().GetOrThrowIfNull<Designer, InvalidOperationException>("No designer instance available.");
        }

        protected DesignerControl GetDesignerControl()
        {
            return GetDesignerControlCore();
        }

        protected virtual DesignerControl GetDesignerControlCore()
        {
            return null;
        }

        #region On drag started

        /// <summary>
        /// Called when [drag started].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DragStartedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnDragStarted(object sender, DragStartedEventArgs e)
        {
            try
            {
                // The base CanDrag returns false, so a subclass must override it or every drag is
                // ignored.
                if (!CanDrag())
                {
                    // Set here so delta and completed events of this drag do nothing;
                    // OnDragCompleted clears it for the next drag.
                    Ignore = true;
                    return;
                }

                // The snapping choice is read once per drag, so a change made during a drag takes
                // effect only on the next one.
                SnappingOptions = MainWindow.Current.ViewModel.SelectedSnappingOption;

                // If we are not in the main designer and the control is defined and not fixed we want it to be overtop in this designer
                if (!ContainingDesigner.IsMainDesigner && ContainingControl != null && !ContainingControl.IsFixed())
                    ContainingDesigner.BringToFront(ContainingControl);

                // Call protected implementation of OnDragStarted
                OnDragStartedCore(sender, e);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so an exception does not escape the drag event
                // handler.
                LogHelper.Error(ex);
            }
        }

        #endregion

        #region OnDragDelta

        /// <summary>
        /// Called when [drag delta].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DragDeltaEventArgs"/> instance containing the event data.</param>
        protected virtual void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                // Set when the drag was refused at start, so no movement is applied for that drag.
                if (Ignore)
                    return;

                // Call protected implementation of OnDragDelta
                OnDragDeltaCore(sender, e);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        #endregion

        #region OnDragCompleted

        /// <summary>
        /// Called when [drag completed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DragCompletedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            try
            {
                if (Ignore)
                {
                    // Cleared here so the next drag is checked by CanDrag again.
                    Ignore = false;
                    return;
                }

                // Call protected implementation of OnDragCompleted
                OnDragCompletedCore(sender, e);

                // If we are not in the main designer and the control is defined and not fixed  we reset all zindexes of the controls
                if (!ContainingDesigner.IsMainDesigner && ContainingControl != null && !ContainingControl.IsFixed())
                    ContainingDesigner.ResetZIndexes(null);
            }
            catch (Exception ex)
            {
                // Logged and swallowed like the other handlers; if OnDragCompletedCore throws, the
                // z-order reset above is skipped.
                LogHelper.Error(ex);
            }
        }

        #endregion
        
        /// <summary>
        /// Default blocks dragging; derived thumbs opt in.
        /// </summary>
        protected virtual bool CanDrag()
        {
            return false;
        }

        /// <summary>
        /// Snaps to grid.
        /// </summary>
        protected virtual void SnapToGrid()
        {
            // Snapping has no base implementation; callers need a subclass that overrides this.
            throw new NotSupportedException();
        }
    }
}
