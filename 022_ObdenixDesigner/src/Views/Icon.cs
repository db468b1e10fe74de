/*
 * Describes one selectable icon whose markup is a format template. Reading Xaml fills the {0} and
 * {1} placeholders from the static SelectIconDialog.Colors, while GetXamlWithoutColors returns the
 * raw template. Setting Visibility and calling Refresh both raise PropertyChanged, so bound views
 * re-filter or redraw when the dialog changes its filters or colors.
 */
using System.ComponentModel;
using System.Windows;

namespace Obdenix.Designer.Views
{
    public class Icon : INotifyPropertyChanged
    {
        private string _xaml = string.Empty;

        public string Name { get; set; }

        public string Xaml
        {
            // Formatted on every read. For example, Fill="{0}" with Colors[0] set to "#FFFF0000"
            // yields Fill="#FFFF0000". A placeholder above {1} or a stray brace makes
            // string.Format throw FormatException.
            get => string.Format(_xaml, SelectIconDialog.Colors);
            set => _xaml = value;
        }

        public string Tag1DE { get; set; }
        public string Tag2DE { get; set; }
        public string Tag3DE { get; set; }

        public string Tag1EN { get; set; }
        public string Tag2EN { get; set; }
        public string Tag3EN { get; set; }

        public string KeywordsDE { get; set; }

        public string KeywordsEN { get; set; }

        public string CatEN { get; set; }

        Visibility _visibility;
        public Visibility Visibility
        {
            get => _visibility;
            set
            {
                _visibility = value;
                OnPropertyChanged("Visibility");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string GetXamlWithoutColors()
        {
            return _xaml;    
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises a change for Xaml only, so bindings read it again and pick up the current values
        /// in SelectIconDialog.Colors.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged(nameof(Xaml));
        }
    }
}
