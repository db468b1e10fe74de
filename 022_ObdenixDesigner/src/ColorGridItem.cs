/*
 * Holds one editable color row: the current Color, which raises a "Color" change notification
 * whenever it is set, plus the original color string, a usage count, and an optional title and tag
 * that are fixed when the row is constructed.
 */
#nullable disable

using System.Windows.Media;

namespace Obdenix.Designer
{
    internal class ColorGridItem : Core.ViewModelBase
    {
        private Color _color;

        public Color Color
        {
            get => _color;
            set
            {
                _color = value;
                RaisePropertyChanged("Color");
            }
        }

        public string OldColor { get; }

        public int Count { get; }

        public string Title { get; }

        public string Tag { get; }

        public ColorGridItem(Color color, string oldColor, int count, string title = null, string tag = null)
        {
            Color = color;
            OldColor = oldColor;
            Count = count;
            Title = title;
            Tag = tag;
        }
    }
}
