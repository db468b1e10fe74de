/*
 * Gives font-based controls helpers that apply a style found under a font name in the containing
 * screen view through StyleHelper.TryUpdateStyle. The two-argument overload passes a null target
 * type, which the three-argument one replaces with the control's runtime type.
 */
using System;
using System.Windows;

namespace Obdenix.Runtime.Controls
{
    public abstract class ObdenixFontBasedControl<TBaseControl> : ObdenixControl<TBaseControl> where TBaseControl : FrameworkElement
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

            StyleHelper.TryUpdateStyle(ContainingScreenView, fontName, targetType ?? control.GetType(), style => control.Style = style);
        }

        /// <summary>
        /// Unlike the control overloads, this one lets the caller supply how the style is applied;
        /// a null target type or a null callback makes it return silently.
        /// </summary>
        protected virtual void UpdateStyleForControl(string fontName, Type targetType, Action<Style> updateMethod)
        {
            if (targetType == null || updateMethod == null)
                return;

            StyleHelper.TryUpdateStyle(ContainingScreenView, fontName, targetType, updateMethod);
        }
        #endregion
    }
}
