/*
 * Shows a Lua script in a read-only syntax editor with Lua highlighting, and rounds the corners of
 * a surrounding border. Setting Script passes the new text to the editor through the change
 * callback, which makes the document writable just long enough to replace its text. Each resize of
 * the border builds a new rounded clip sized to it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using Obdenix.Designer.SyntaxEditor;

namespace Obdenix.Designer.Views.Administration.ManageBoxViews
{
    public partial class LuaScriptPreview : UserControl
    {
        public static readonly DependencyProperty ScriptProperty = DependencyProperty.Register(
            "Script", typeof(string), typeof(LuaScriptPreview), new PropertyMetadata(null, OnScriptChanged));

        public string Script
        {
            get { return (string)GetValue(ScriptProperty); }
            set { SetValue(ScriptProperty, value); }
        }

        public LuaScriptPreview()
        {
            InitializeComponent();
            Editor.Document.Language = new LuaSyntaxLanguageEdited();
            Editor.Document.IsReadOnly = true;
        }

        private static void OnScriptChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var preview = (LuaScriptPreview)d;
            // Writing is re-enabled only for this assignment, and the document is locked again
            // right after.
            preview.Editor.Document.IsReadOnly = false;
            // A null Script shows as an empty document.
            preview.Editor.Text = e.NewValue as string ?? string.Empty;
            preview.Editor.Document.IsReadOnly = true;
        }

        private void OnClipBorderSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var width = e.NewSize.Width;
            var height = e.NewSize.Height;

            // A collapsed or unmeasured border gets no clip at all instead of an empty one.
            if (width <= 0 || height <= 0)
            {
                ClipBorder.Clip = null;
                return;
            }

            // The corner radius is capped at 10 and at half the shorter side, so for a 300 by 12
            // border it is min(10, 6) = 6.
            var radius = System.Math.Min(10.0, System.Math.Min(width, height) / 2.0);
            var clip = new RectangleGeometry(new Rect(0, 0, width, height), radius, radius);
            clip.Freeze();
            ClipBorder.Clip = clip;
        }
    }
}
