/*
 * Renders a bitmap preview of a control type for dragging onto the designer. TryCreatePreview
 * creates a default model through the type's static CreateModel and adds its control to the
 * designer surface for a moment so it gets a template and layout. It then draws the control
 * through a visual brush into a padded 96-DPI bitmap and removes the control from the surface
 * again.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Controls;

namespace Obdenix.Designer.Helpers
{
    internal static class ControlDragPreviewHelper
    {
        private const double DefaultWidth = 200.0;
        private const double DefaultHeight = 120.0;
        private const double EdgePadding = 12.0;

        /// <summary>
        /// Returns false, with a null preview and default size, when the name is empty, the
        /// designer has no surface, the type or factory is not found, or rendering throws.
        /// </summary>
        public static bool TryCreatePreview(string typeName, Controls.Designer designer, out ImageSource preview, out Size size)
        {
            preview = null;
            size = default;

            var surface = designer?.GetSurface();
            if (string.IsNullOrEmpty(typeName) || surface == null)
                return false;

            DesignerControl previewControl = null;

            try
            {
                // The name is resolved in DesignerControl's namespace. Without an assembly name,
                // Type.GetType searches only the calling assembly and the core library.
                var type = Type.GetType(typeof(DesignerControl).Namespace + "." + typeName);
                var createMethod = type?.GetMethod(
                    "CreateModel",
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);

                if (!(createMethod?.Invoke(null, null) is ControlInfo model))
                    return false;

                // A zero margin keeps the control at the surface origin, so the brush aligned
                // top-left captures it without an offset.
                model.Margin = new ThicknessInfo(0, 0);
                designer.SetModelDefaultStyles(model);

                previewControl = model.CreateControlFromModel();
                surface.AddAtTop(previewControl);
                previewControl.ApplyTemplate();
                previewControl.UpdateLayout();

                var bounds = VisualTreeHelper.GetDescendantBounds(previewControl);
                // The union with the render size covers the control's own box even when its
                // descendants draw less.
                bounds.Union(new Rect(previewControl.RenderSize));

                // Fallback chain: bounds width 0 and model width 0 give 200, and the padding makes
                // it 212.
                var width = bounds.Width > 0
                    ? bounds.Width
                    : model.Width > 0 ? model.Width : DefaultWidth;
                var height = bounds.Height > 0
                    ? bounds.Height
                    : model.Height > 0 ? model.Height : DefaultHeight;

                width += EdgePadding;
                height += EdgePadding;
                size = new Size(width, height);

                var brush = new VisualBrush(previewControl)
                {
                    Stretch = Stretch.None,
                    AlignmentX = AlignmentX.Left,
                    AlignmentY = AlignmentY.Top
                };

                var visual = new DrawingVisual();
                using (var context = visual.RenderOpen())
                {
                    context.DrawRectangle(brush, null, new Rect(0, 0, width, height));
                }

                // At 96 DPI one unit is one pixel. A width of 212.4 rounds up to 213, and no side
                // is ever below 1.
                var bitmap = new RenderTargetBitmap(
                    Math.Max(1, (int)Math.Ceiling(width)),
                    Math.Max(1, (int)Math.Ceiling(height)),
                    96.0,
                    96.0,
                    PixelFormats.Pbgra32);
                bitmap.Render(visual);
                // Freezing makes the bitmap read-only, which WPF requires before it can be used
                // across threads.
                bitmap.Freeze();

                preview = bitmap;
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                return false;
            }
            finally
            {
                // Runs on every exit once the control exists; the early return before the control
                // is created skips removal. surface is non-null here because a null surface
                // returns before the try.
                if (previewControl != null)
                    surface.Remove(previewControl);
            }
        }
    }
}
