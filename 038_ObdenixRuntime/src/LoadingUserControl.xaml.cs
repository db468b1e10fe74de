namespace Obdenix.Runtime
{
    /// <summary>
    /// Interaction logic for LoadingUserControl.xaml
    /// </summary>
    public partial class LoadingUserControl
    {
        /// <summary>
        /// Only loads the XAML layout; the control has no code-side behaviour.
        /// </summary>
        public LoadingUserControl()
        {
            InitializeComponent();
        }
    }
}
