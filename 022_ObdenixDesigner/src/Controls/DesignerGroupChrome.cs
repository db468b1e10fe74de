/*
 * An abstract templated control that sits over a non-empty group of designer controls and redraws
 * itself whenever any of them changes layout. The constructor rejects a null or empty array and
 * any null element. When AttachEvents is true, InitializeTemplate subscribes to each control's
 * LayoutUpdated. UpdateControls swaps the group by unsubscribing from the old controls before
 * subscribing to the new ones, and Unloaded unsubscribes. The designer and the surface are looked
 * up lazily and cached once found.
 */
using System;
using System.Windows;
using Obdenix.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    internal abstract class DesignerGroupChrome : TemplateControl
    {
        #region Fields

        /// <summary>
        /// Caches the lookups below. Each stays null until a lookup returns a value.
        /// </summary>
        private Designer _designer;
        private DesignerSurface _surface;

        #endregion
        #region Properties

        /// <summary>
        /// Fixed at construction, so attaching and detaching always follow the same setting for
        /// this instance's lifetime.
        /// </summary>
        public bool AttachEvents { get; }

        /// <summary>
        ///     Gets or sets the controls this chrome is applied on.
        /// </summary>
        public DesignerControl[] Controls { get; protected set; }

        /// <summary>
        ///     Gets the designer instance containing the controls managed by this chrome.
        /// </summary>
        /// <remarks>
        ///     The owning designer is searched in the visual tree starting at the DesignerAdorner control.
        /// </remarks>
        public Designer ContainingDesigner
            => _designer ?? (_designer = this.GetParentOfTypeOrBaseType<DesignerAdorner>()
                ?.ContainingDesigner
                .GetOrThrowIfNull<Designer, InvalidOperationException>("No designer instance available."));

        /// <summary>
        /// A null result is not cached, so the lookup is tried again on the next access.
        /// </summary>
        public DesignerSurface ContainingSurface
            => _surface ?? (_surface = ContainingDesigner?.GetSurface());

        #endregion
        #region Constructors

        public DesignerGroupChrome(DesignerControl[] controls)
            : this(controls, true)
        { }

        public DesignerGroupChrome(DesignerControl[] controls, bool attachEvents)
            : base()
        {
            AttachEvents = attachEvents;
            Controls = controls.GetOrThrowIfNull(nameof(controls));

            // This check runs only here. UpdateControls accepts an empty array.
            if (Controls.Length == 0)
            {
                throw new ArgumentException("No controls defined.");
            }

            foreach (var control in Controls)
            {
                control.ThrowIfNull("At least one control is invalid.");
            }

            // Detaches the LayoutUpdated handlers so the controls do not keep calling into a
            // chrome that has left the tree.
            Unloaded += OnUnloaded;
        }

        #endregion
        #region Methods

        protected override void InitializeTemplate()
        {
            if (AttachEvents)
            {
                AttachEventsToControls();
            }
        }


        protected virtual void AttachEventsToControls()
        {
            if (Controls != null)
            {
                foreach (var control in Controls)
                {
                    control.LayoutUpdated += OnControlLayoutUpdated;
                }
            }
        }

        protected virtual void DetachEventsToControls()
        {
            if (Controls != null)
            {
                foreach (var control in Controls)
                {
                    control.LayoutUpdated -= OnControlLayoutUpdated;
                }
            }
        }

        public virtual void UpdateControls(DesignerControl[] controls)
        {
            if (controls != null)
            {
                // Handlers are removed from the current controls before the array is replaced.
                // Otherwise the old controls would keep raising OnControlLayoutUpdated with no way
                // left to reach them. A null argument is ignored and the current group stays.
                if (AttachEvents)
                {
                    DetachEventsToControls();
                }

                Controls = controls;

                if (AttachEvents)
                {
                    AttachEventsToControls();
                }
            }
        }

        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (AttachEvents)
            {
                DetachEventsToControls();
            }
        }

        protected virtual void OnControlLayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated can fire before the template is applied, so UpdateVisual runs only
            // once it is.
            if (TemplateApplied)
            {
                UpdateVisual();
            }
        }

        #endregion
    }
}
