/*
 * Draws one frame and eight resize thumbs around the combined rectangle of a set of designer
 * controls, scaled by the designer's ContentScale. InitializeTemplate fetches the named template
 * parts, and UpdateVisual positions them from ControlHelper.GetControlsRect. UpdateThumbs hides
 * the thumbs in the main designer when any control is fixed, and UpdateComponentColor colors the
 * frame and thumbs. A component definition's color is used only when every control belongs to the
 * same master component instance; otherwise the default key applies. Brushes are frozen and shared
 * through a static cache, and the last applied key is remembered so unchanged colors are not
 * reassigned.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ScreenInfo = Obdenix.Designer.DataModels.ScreenInfo;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// This class handles the chrome for a group of controls in a designer.
    /// </summary>
    internal class ResizeGroupChrome : DesignerGroupChrome
    {
        /// <summary>
        /// This is the fallback color key, used when the controls don't form one master component,
        /// the definition has no color, or a color fails to parse.
        /// </summary>
        private const string DefaultFrameColor = "#9FBDF4";
        /// <summary>
        /// The cache is shared by all instances, keyed by the raw color string, and read and
        /// written under a lock. Entries, including null ones from failed parses, are never
        /// removed.
        /// </summary>
        private static readonly Dictionary<string, Brush> FrozenBrushes = new Dictionary<string, Brush>();
        /// <summary>
        /// Null until the first UpdateComponentColor call. Because the desired key is never null at
        /// the comparison, that first call always applies a brush.
        /// </summary>
        private string _appliedColorKey;
        protected Border Frame { get; set; }
        protected ResizeGroupThumb TopCenter { get; set; }
        protected ResizeGroupThumb CenterLeft { get; set; }
        protected ResizeGroupThumb CenterRight { get; set; }
        protected ResizeGroupThumb BottomCenter { get; set; }
        protected ResizeGroupThumb TopLeft { get; set; }
        protected ResizeGroupThumb TopRight { get; set; }
        protected ResizeGroupThumb BottomLeft { get; set; }
        protected ResizeGroupThumb BottomRight { get; set; }

        static ResizeGroupChrome()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ResizeGroupChrome), new FrameworkPropertyMetadata(typeof(ResizeGroupChrome)));
        }

        public ResizeGroupChrome(DesignerControl[] controls) : base(controls)
        {
        }

        /// <summary>
        /// Must run before UpdateVisual, which dereferences every part fetched here without null
        /// checks.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
            Frame = GetTemplateChild("Frame") as Border;
            TopCenter = GetTemplateChild("TopCenter") as ResizeGroupThumb;
            CenterLeft = GetTemplateChild("CenterLeft") as ResizeGroupThumb;
            CenterRight = GetTemplateChild("CenterRight") as ResizeGroupThumb;
            BottomCenter = GetTemplateChild("BottomCenter") as ResizeGroupThumb;
            TopLeft = GetTemplateChild("TopLeft") as ResizeGroupThumb;
            TopRight = GetTemplateChild("TopRight") as ResizeGroupThumb;
            BottomLeft = GetTemplateChild("BottomLeft") as ResizeGroupThumb;
            BottomRight = GetTemplateChild("BottomRight") as ResizeGroupThumb;
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            // For example, a combined rect at (10,20) sized 100x50 with scale 2 gives a frame at
            // (20,40) sized 200x100, and BottomRight gets the margin (216,136,-3,-3).
            var rect = ControlHelper.GetControlsRect(this.Controls);
            var scale = ContainingDesigner.ContentScale;
            var w = rect.Width * scale;
            var h = rect.Height * scale;
            var x1 = rect.X * scale;
            var y1 = rect.Y * scale;
            var x2 = x1 + w;
            var y2 = y1 + h;
            var xm = x1 + w / 2;
            var ym = y1 + h / 2;
            Frame.Width = w;
            Frame.Height = h;
            Frame.Margin = new Thickness(x1, y1, 0, 0);
            if (UpdateThumbs())
            {
                TopCenter.Margin = new Thickness(xm - 3, y1 - 3, 0, 0);
                CenterLeft.Margin = new Thickness(x1 - 3, ym - 3, 0, 0);
                CenterRight.Margin = new Thickness(x2 - 4, ym - 3, -3, 0);
                BottomCenter.Margin = new Thickness(xm - 3, y2 - 4, 0, -3);
                TopLeft.Margin = new Thickness(x1 - 3, y1 - 3, 0, 0);
                TopRight.Margin = new Thickness(x2 - 4, y1 - 3, -3, 0);
                BottomLeft.Margin = new Thickness(x1 - 3, y2 - 4, 0, -3);
                BottomRight.Margin = new Thickness(x2 - 4, y2 - 4, -3, -3);
                // The color is refreshed only when the thumbs are shown, so a fixed group in the
                // main designer keeps its previous frame color.
                UpdateComponentColor();
            }
        }

        private void UpdateComponentColor()
        {
            string desiredColorKey = null;
            // A null or empty control list, or a designer model that isn't a ScreenInfo, falls
            // through to the default color.
            if (this.Controls != null && this.Controls.Length > 0)
            {
                if (ContainingDesigner.Model is ScreenInfo screenInfo)
                {
                    ComponentInstanceInfo commonInstance = null;
                    bool allInSameComponent = true;
                    // Stops at the first control that has no positive GroupNumber, whose group has
                    // no component instance, or whose InstanceId differs from the first instance
                    // seen.
                    foreach (var ctrl in this.Controls)
                    {
                        if (ctrl.Model is ControlInfo ci && ci.GroupNumber > 0)
                        {
                            var instance = ComponentHelper.GetComponentInstanceForGroup(screenInfo, ci.GroupNumber);
                            if (instance == null)
                            {
                                allInSameComponent = false;
                                break;
                            }
                            if (commonInstance == null)
                            {
                                commonInstance = instance;
                            }
                            else if (commonInstance.InstanceId != instance.InstanceId)
                            {
                                allInSameComponent = false;
                                break;
                            }
                        }
                        else
                        {
                            allInSameComponent = false;
                            break;
                        }
                    }
                    // Only a master instance whose definition has a non-null Color sets the key.
                    if (allInSameComponent && commonInstance != null && ComponentHelper.IsMasterInstance(commonInstance))
                    {
                        var def = ComponentHelper.GetDefinition(commonInstance);
                        if (def?.Color != null)
                        {
                            desiredColorKey = def.Color;
                        }
                    }
                }
            }
            if (desiredColorKey == null)
            {
                desiredColorKey = DefaultFrameColor;
            }
            // Skipping an unchanged key avoids reassigning the same brushes on every visual
            // update.
            if (desiredColorKey == _appliedColorKey)
            {
                return;
            }
            // A key that can't be parsed yields a cached null, so the default brush is used
            // instead. _appliedColorKey still records the requested key, so the same key is not
            // looked up again on later updates.
            var brush = GetFrozenBrush(desiredColorKey) ?? GetFrozenBrush(DefaultFrameColor);
            _appliedColorKey = desiredColorKey;
            Frame.BorderBrush = brush;
            TopCenter.Background = brush;
            CenterLeft.Background = brush;
            CenterRight.Background = brush;
            BottomCenter.Background = brush;
            TopLeft.Background = brush;
            TopRight.Background = brush;
            BottomLeft.Background = brush;
            BottomRight.Background = brush;
        }

        /// <summary>
        /// Returns a frozen SolidColorBrush for a color string, creating and caching it on first
        /// request. Null or empty strings return null and are not cached. A frozen brush can't be
        /// changed, so one instance can be shared by every chrome.
        /// </summary>
        private static Brush GetFrozenBrush(string color)
        {
            if (string.IsNullOrEmpty(color))
            {
                return null;
            }
            lock (FrozenBrushes)
            {
                if (FrozenBrushes.TryGetValue(color, out var cached))
                {
                    return cached;
                }
                Brush brush = null;
                try
                {
                    brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
                    brush.Freeze();
                }
                catch { }
                // A failed parse stores null here, so later requests for the same string return
                // null at once instead of parsing again.
                FrozenBrushes[color] = brush;
                return brush;
            }
        }

        /// <summary>
        /// If any control in the group is fixed, all thumbs are hidden in the main designer. A model
        /// that is not a ControlInfo becomes null and is skipped.
        /// </summary>
        protected virtual bool UpdateThumbs()
        {
            // Outside the main designer the thumbs keep their visibility and true is returned, so
            // UpdateVisual still positions and colors them.
            if (ContainingDesigner.IsMainDesigner)
            {
                bool isFixed = false;
                foreach (ControlInfo control in from c in Controls select c.Model as ControlInfo)
                {
                    if (control != null && control.Fixed) { isFixed = true; break; }
                }
                if (isFixed)
                {
                    TopCenter.Visibility = Visibility.Collapsed;
                    CenterLeft.Visibility = Visibility.Collapsed;
                    CenterRight.Visibility = Visibility.Collapsed;
                    BottomCenter.Visibility = Visibility.Collapsed;
                    TopLeft.Visibility = Visibility.Collapsed;
                    TopRight.Visibility = Visibility.Collapsed;
                    BottomLeft.Visibility = Visibility.Collapsed;
                    BottomRight.Visibility = Visibility.Collapsed;
                    return false;
                }
                else
                {
                    TopCenter.Visibility = Visibility.Visible;
                    CenterLeft.Visibility = Visibility.Visible;
                    CenterRight.Visibility = Visibility.Visible;
                    BottomCenter.Visibility = Visibility.Visible;
                    TopLeft.Visibility = Visibility.Visible;
                    TopRight.Visibility = Visibility.Visible;
                    BottomLeft.Visibility = Visibility.Visible;
                    BottomRight.Visibility = Visibility.Visible;
                }
            }
            return true;
        }
    }
}
