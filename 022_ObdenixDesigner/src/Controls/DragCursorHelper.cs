using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// The cursor of a control drag on the design surface: a picture of the dragged controls that
    /// follows the mouse while the controls themselves are hidden, and the clip that keeps the
    /// mouse where the controls stay inside the canvas.
    /// </summary>
    internal static class DragCursorHelper
    {
        private static readonly Brush OutlineBrush = new SolidColorBrush(Color.FromArgb(0xC0, 0x1E, 0x90, 0xFF));
        private const double CornerHintLength = 6;

        /// <summary>
        /// Draws the controls as they stand on the canvas (scaled by the zoom and the screen's DPI)
        /// into a cursor whose hot spot lies where the mouse grabbed them.
        /// </summary>
        /// <param name="controls">The dragged controls.</param>
        /// <param name="contentScale">The designer's zoom.</param>
        /// <param name="dpiScale">The screen's DPI scale.</param>
        /// <param name="mousePositionInCanvas">Where the drag started, in canvas coordinates.</param>
        /// <param name="hotSpot">The hot spot in cursor pixels.</param>
        /// <param name="showCornerResizeHints">Marks the corners of the dragged area.</param>
        /// <param name="showControlSnapBoundsOutlines">Outlines each control's bounds (snapping to the grid).</param>
        public static Cursor CreateDragCursor(DesignerControl[] controls, double contentScale, double dpiScale, Point mousePositionInCanvas,
            out Point hotSpot, bool showCornerResizeHints, bool showControlSnapBoundsOutlines)
        {
            hotSpot = new Point();
            var bounds = GetBounds(controls);
            if (bounds.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0)
            {
                return null;
            }

            var scale = contentScale * dpiScale;
            var width = Math.Max(1, (int)Math.Ceiling(bounds.Width * scale));
            var height = Math.Max(1, (int)Math.Ceiling(bounds.Height * scale));

            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                dc.PushTransform(new ScaleTransform(scale, scale));
                dc.PushTransform(new TranslateTransform(-bounds.X, -bounds.Y));
                var pen = new Pen(OutlineBrush, 1 / scale) { DashStyle = DashStyles.Dash };
                foreach (var control in controls)
                {
                    var rect = GetBounds(control);
                    if (rect.IsEmpty)
                    {
                        continue;
                    }

                    dc.PushOpacity(0.7);
                    dc.DrawRectangle(new VisualBrush(control) { Stretch = Stretch.Fill }, null, rect);
                    dc.Pop();
                    if (showControlSnapBoundsOutlines)
                    {
                        dc.DrawRectangle(null, pen, rect);
                    }
                }

                if (showCornerResizeHints)
                {
                    var hintPen = new Pen(OutlineBrush, 2 / scale);
                    var l = CornerHintLength / scale;
                    foreach (var corner in new[] { bounds.TopLeft, bounds.TopRight, bounds.BottomLeft, bounds.BottomRight })
                    {
                        var dx = corner.X <= bounds.X ? l : -l;
                        var dy = corner.Y <= bounds.Y ? l : -l;
                        dc.DrawLine(hintPen, corner, new Point(corner.X + dx, corner.Y));
                        dc.DrawLine(hintPen, corner, new Point(corner.X, corner.Y + dy));
                    }
                }
            }

            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);

            var x = Math.Clamp((mousePositionInCanvas.X - bounds.X) * scale, 0, width - 1);
            var y = Math.Clamp((mousePositionInCanvas.Y - bounds.Y) * scale, 0, height - 1);
            hotSpot = new Point(x, y);

            return new Cursor(CreateCursorFile(bitmap, (ushort)x, (ushort)y), false);
        }

        /// <summary>
        /// Clips the mouse to the screen area in which the controls, grabbed at
        /// <paramref name="mousePositionInCanvas"/>, stay inside the canvas.
        /// </summary>
        public static void ConfineCursorToCanvas(DesignerControl[] controls, DesignerSurface surface, Point mousePositionInCanvas)
        {
            var bounds = GetBounds(controls);
            if (surface == null || bounds.IsEmpty)
            {
                return;
            }

            var left = mousePositionInCanvas.X - bounds.Left;
            var top = mousePositionInCanvas.Y - bounds.Top;
            var right = surface.ActualWidth - (bounds.Right - mousePositionInCanvas.X);
            var bottom = surface.ActualHeight - (bounds.Bottom - mousePositionInCanvas.Y);
            if (right < left || bottom < top)
            {
                return;
            }

            var topLeft = surface.PointToScreen(new Point(left, top));
            var bottomRight = surface.PointToScreen(new Point(right, bottom));
            var rect = new RECT
            {
                Left = (int)Math.Floor(Math.Min(topLeft.X, bottomRight.X)),
                Top = (int)Math.Floor(Math.Min(topLeft.Y, bottomRight.Y)),
                Right = (int)Math.Ceiling(Math.Max(topLeft.X, bottomRight.X)) + 1,
                Bottom = (int)Math.Ceiling(Math.Max(topLeft.Y, bottomRight.Y)) + 1,
            };
            ClipCursor(ref rect);
        }

        /// <summary>Lets the mouse move freely again.</summary>
        public static void ReleaseCursorClip()
        {
            ClipCursor(IntPtr.Zero);
        }

        private static Rect GetBounds(DesignerControl[] controls)
        {
            var bounds = Rect.Empty;
            foreach (var control in controls?.Where(c => c != null) ?? Enumerable.Empty<DesignerControl>())
            {
                bounds.Union(GetBounds(control));
            }

            return bounds;
        }

        private static Rect GetBounds(DesignerControl control)
        {
            return new Rect(control.Margin.Left, control.Margin.Top, control.ActualWidth, control.ActualHeight);
        }

        /// <summary>
        /// A .cur file with one PNG image (which Windows reads since Vista) and the hot spot.
        /// </summary>
        private static Stream CreateCursorFile(BitmapSource bitmap, ushort hotSpotX, ushort hotSpotY)
        {
            var png = new MemoryStream();
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            encoder.Save(png);

            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write((ushort)0);    // reserved
            writer.Write((ushort)2);    // type: cursor
            writer.Write((ushort)1);    // image count
            writer.Write((byte)(bitmap.PixelWidth >= 256 ? 0 : bitmap.PixelWidth));
            writer.Write((byte)(bitmap.PixelHeight >= 256 ? 0 : bitmap.PixelHeight));
            writer.Write((byte)0);      // colour count
            writer.Write((byte)0);      // reserved
            writer.Write(hotSpotX);
            writer.Write(hotSpotY);
            writer.Write((uint)png.Length);
            writer.Write((uint)22);     // image offset: 6 header + 16 entry bytes
            png.WriteTo(stream);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ClipCursor(ref RECT rect);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ClipCursor(IntPtr rect);
    }
}
