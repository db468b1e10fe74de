/*
 * An abstract thumb base for dragging a group of designer controls that splits the Thumb drag
 * events into started, delta and completed phases for derived classes. At drag start, CanDrag
 * decides whether the drag counts. If it does not, Ignore is set, both later phases skip their
 * core handlers, and completion clears the flag for the next drag. The designer's snapping option
 * is captured at each accepted start. Exceptions in any phase are logged, not rethrown. The group
 * is read from the nearest DesignerGroupChrome ancestor.
 */
using System;
using System.Linq;
using System.Windows.Controls.Primitives;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    internal abstract class DesignerGroupThumb : Thumb
    {
        #region Fields

        private Designer _designer;
        private DesignerSurface _surface;

        #endregion
        #region Properties

        protected SnappingOptions SnappingOptions { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether the next drag operation should be ignored.
        /// </summary>
        protected bool Ignore { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether the control's template is applied.
        /// </summary>
        protected bool TemplateApplied { get; private set; }

        /// <summary>
        /// Resolved through the visual tree and cached only when non-null.
        /// </summary>
        protected Designer ContainingDesigner
            => _designer ?? (_designer = this.GetDesigner());

        protected DesignerSurface ContainingSurface
            => _surface ?? (_surface = ContainingDesigner?.GetSurface());

        /// <summary>
        /// Not cached: the ancestor chrome is looked up on every access, so a chrome that calls
        /// UpdateControls is reflected at once.
        /// </summary>
        protected DesignerControl[] Controls
            => this.GetParentOfBaseType<DesignerGroupChrome>()?.Controls;

        #endregion
        #region Constructors

        public DesignerGroupThumb()
            : base()
        {
            DragStarted += OnDragStarted;
            DragDelta += OnDragDelta;
            DragCompleted += OnDragCompleted;
        }

        #endregion
        #region Methods

        /// <inheritdoc />
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Template setup runs once per instance. TemplateApplied is set before UpdateVisual so
            // that overrides can already rely on it.
            if (!TemplateApplied)
            {
                InitializeTemplate();
                TemplateApplied = true;
                UpdateVisual();
            }
        }

        protected virtual void InitializeTemplate()
        { }

        protected virtual void UpdateVisual()
        { }

        protected virtual void OnDragStarted(object sender, DragStartedEventArgs e)
        {
            try
            {
                // CanDrag returns false unless overridden, so in this base every drag is ignored.
                if (!CanDrag())
                {
                    Ignore = true;
                    return;
                }

                // Stored once per accepted drag so the core handlers use the option that was
                // current at drag start.
                SnappingOptions = ContainingDesigner.CurrentSnappingOption;

                OnDragStartedCore(sender, e);
            }
            catch (Exception exception)
            {
                LogHelper.Error(exception);
            }
        }

        protected abstract void OnDragStartedCore(object sender, DragStartedEventArgs e);

        protected virtual void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                if (!Ignore)
                {
                    OnDragDeltaCore(sender, e);
                }
            }
            catch (Exception exception)
            {
                LogHelper.Error(exception);
            }
        }

        protected abstract void OnDragDeltaCore(object sender, DragDeltaEventArgs e);

        protected virtual void OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            try
            {
                // Ignore lasts only for the rejected drag; clearing it here lets the next drag
                // start normally.
                if (Ignore)
                {
                    Ignore = false;
                }
                else
                {
                    OnDragCompletedCore(sender, e);
                }
            }
            catch (Exception exception)
            {
                LogHelper.Error(exception);
            }
        }

        protected abstract void OnDragCompletedCore(object sender, DragCompletedEventArgs e);

        protected virtual bool CanDrag()
            => false;

        /// <summary>
        /// Derived thumbs that snap must override this. The base throws.
        /// </summary>
        protected virtual void SnapToGrid()
            => throw new NotSupportedException();

        /// <summary>
        ///     Gets all controls of the designer that are not part of this group.
        /// </summary>
        public DesignerControl[] GetUnselectedControls()
        {
            var allControls = ContainingDesigner.GetControls();
            // For example, with designer controls A, B and C and a group of A and C, the result is
            // B. Membership is tested against the group array for each designer control.
            var allControlsToExclude = Controls;
            return allControls
                .Where(control => !allControlsToExclude.Contains(control))
                .ToArray();
        }

        #endregion
    }
}
