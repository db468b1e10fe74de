/*
 * Extends the toolkit split button so that whenever its drop-down popup opens, menu items in the
 * drop-down content that are still highlighted are reset. OnApplyTemplate attaches the handler to
 * the template's popup and detaches it from the previous one, so a reapplied template leaves one
 * subscription.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.Toolkit;

namespace Obdenix.Designer.Controls
{
    internal class ExtendedSplitButton : SplitButton
    {
        protected ContentPresenter ContentPresenter { get; set; }

        protected Popup Popup { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.ContentPresenter = this.GetTemplateChild("PART_ContentPresenter") as ContentPresenter;
            // Unsubscribes from the old popup before replacing it, so a reapplied template does
            // not make the handler run twice.
            if (this.Popup != null)
                this.Popup.Opened -= this.OnPopupOpened;

            this.Popup = this.GetTemplateChild("PART_Popup") as Popup;
            if (this.Popup != null)
                this.Popup.Opened += this.OnPopupOpened;
        }

        protected virtual void OnPopupOpened(object sender, System.EventArgs e)
        {
            this.ResetMenuItemHighlighting();
        }

        private void ResetMenuItemHighlighting()
        {
            // MenuItem has no public setter for IsHighlighted, so it is written through
            // reflection; only MenuItems that are direct children of the StackPanel are reset.
            var isHighlightesProperty = typeof(MenuItem).GetProperty("IsHighlighted");

            (this.DropDownContent as StackPanel).Children.OfType<MenuItem>().ForEach(m =>
            {
                if (m.IsHighlighted)
                    isHighlightesProperty.SetValue(m, false);
            });

        }
    }
}
