/*
 * Offers the two control overloads of the font-to-style helper to resource-loading controls. A
 * named font is resolved through StyleHelper.TryUpdateStyle in the containing screen view and
 * handed to a callback that sets it as the element's Style.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// Resource-loading counterpart of ObdenixFontBasedControl with the same font-to-style lookup.
    /// </summary>
    public abstract class ObdenixFontBasedResourceControl<TBaseControl> : ObdenixResourceControl<TBaseControl> where TBaseControl : FrameworkElement
    {
        #region Element setter

        protected virtual void UpdateStyleForControl(FrameworkElement control, string fontName)
        {
            UpdateStyleForControl(control, fontName, null);
        }

        protected virtual void UpdateStyleForControl(FrameworkElement control, string fontName, Type targetType)
        {
            if (control == null)
                return;

            // A null target type falls back to the control's runtime type, e.g. a TextBlock passes
            // typeof(TextBlock); a null control is skipped.
            StyleHelper.TryUpdateStyle(ContainingScreenView, fontName, targetType ?? control.GetType(), style => control.Style = style);
        }
        #endregion
    }
}
