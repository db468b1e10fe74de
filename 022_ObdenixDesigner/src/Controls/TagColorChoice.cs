/*
 * A bindable model for one tag choice, holding its name, brush and selection flag. FillColor is
 * derived from the other two: the choice's brush when it is selected, Transparent when it is not.
 * Property change events let bound visuals follow IsSelected and Color.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace Obdenix.Designer.Controls
{
    public class TagColorChoice : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isSelected;

        private SolidColorBrush _color;

        public SolidColorBrush Color
        {
            get { return _color; }
            set
            {
                _color = value;
                OnPropertyChanged(nameof(Color));
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
                // FillColor has no setter and depends on IsSelected, so its change must be
                // announced here for bindings to refresh the fill.
                OnPropertyChanged(nameof(FillColor));
            }
        }

        public string TagName { get; set; }

        /// <summary>
        /// For example, a choice with a red brush and IsSelected true returns that red brush; after
        /// IsSelected becomes false it returns Transparent.
        /// </summary>
        public SolidColorBrush FillColor
        {
            get
            {
                if (!IsSelected)
                    return Brushes.Transparent;
                return Color;
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
