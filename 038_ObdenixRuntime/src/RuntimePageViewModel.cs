/*
 * Holds the texts and panel visibilities that the runtime page's WPF bindings read. Each setter
 * stores the value and raises PropertyChanged with its own name, so bound elements refresh. Every
 * panel starts Collapsed, and setting one panel visible does not hide another, so callers must
 * switch panels themselves.
 */
using System.ComponentModel;
using System.Windows;

namespace Obdenix.Runtime
{
    internal class RuntimePageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Start as null, unlike _unlicensedText, so a binding shows nothing until a value is set.
        /// </summary>
        private string _infoText;
        private string _errorText;

        /// <summary>
        /// Every panel and notice starts Collapsed, so the page shows none of them until a caller
        /// sets one to Visible.
        /// </summary>
        private Visibility _infoPanelVisibility = Visibility.Collapsed;
        private Visibility _errorPanelVisibility = Visibility.Collapsed;
        private Visibility _waitingPanelVisibility = Visibility.Collapsed;
        private Visibility _previewPanelVisibility = Visibility.Collapsed;
        private Visibility _debugPanelVisibility = Visibility.Collapsed;
        private Visibility _logPanelVisibility = Visibility.Collapsed;
        private Visibility _welcomePanelVisibility = Visibility.Collapsed;
        private Visibility _messagePanelVisibility = Visibility.Collapsed;
        private Visibility _loadingPanelVisibility = Visibility.Collapsed;
        private Visibility _screensPanelVisibility = Visibility.Collapsed;
        private Visibility _unlicensedBorderVisibility = Visibility.Collapsed;
        private Visibility _errorUpdateNoticeVisibility = Visibility.Collapsed;
        /// <summary>
        /// Starts empty rather than null, so string operations on it before the first set do not
        /// throw.
        /// </summary>
        private string _unlicensedText = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual so a derived view model can hook every notification; with no subscribers the
        /// null-conditional call does nothing.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string InfoText
        {
            get => _infoText;
            // No setter compares old and new values, so assigning the same value again still
            // raises PropertyChanged.
            set
            {
                _infoText = value;
                // Using nameof keeps the raised name equal to the property name that bindings use,
                // also after a rename.
                OnPropertyChanged(nameof(InfoText));
            }
        }

        public string ErrorText
        {
            get => _errorText;
            // Bindings refresh on every assignment, including one that repeats the current text.
            set
            {
                _errorText = value;
                OnPropertyChanged(nameof(ErrorText));
            }
        }

        public Visibility InfoPanelVisibility
        {
            get => _infoPanelVisibility;
            // Visibility values are raised unchanged; Hidden keeps layout space while Collapsed
            // removes it, as in WPF.
            set
            {
                _infoPanelVisibility = value;
                OnPropertyChanged(nameof(InfoPanelVisibility));
            }
        }

        public Visibility ErrorPanelVisibility
        {
            get => _errorPanelVisibility;
            set
            {
                _errorPanelVisibility = value;
                OnPropertyChanged(nameof(ErrorPanelVisibility));
            }
        }

        public Visibility WaitingPanelVisibility
        {
            get => _waitingPanelVisibility;
            // The same store-then-notify order applies here, so handlers read the new value from
            // the property.
            set
            {
                _waitingPanelVisibility = value;
                OnPropertyChanged(nameof(WaitingPanelVisibility));
            }
        }

        public Visibility LoadingPanelVisibility
        {
            get => _loadingPanelVisibility;
            set
            {
                _loadingPanelVisibility = value;
                OnPropertyChanged(nameof(LoadingPanelVisibility));
            }
        }

        public Visibility LogPanelVisibility
        {
            get => _logPanelVisibility;
            set
            {
                _logPanelVisibility = value;
                OnPropertyChanged(nameof(LogPanelVisibility));
            }
        }

        public Visibility WelcomePanelVisibility
        {
            get => _welcomePanelVisibility;
            set
            {
                _welcomePanelVisibility = value;
                OnPropertyChanged(nameof(WelcomePanelVisibility));
            }
        }

        public Visibility ScreensPanelVisibility
        {
            get => _screensPanelVisibility;
            // Setting this panel visible leaves every other panel as it was.
            set
            {
                _screensPanelVisibility = value;
                OnPropertyChanged(nameof(ScreensPanelVisibility));
            }
        }

        public Visibility MessagePanelVisibility
        {
            get => _messagePanelVisibility;
            set
            {
                _messagePanelVisibility = value;
                OnPropertyChanged(nameof(MessagePanelVisibility));
            }
        }

        /// <summary>
        /// PropertyChanged is raised on the thread that assigns the value; WPF bindings marshal
        /// scalar property changes to the UI thread.
        /// </summary>
        public Visibility PreviewPanelVisibility
        {
            get => _previewPanelVisibility;
            set
            {
                _previewPanelVisibility = value;
                OnPropertyChanged(nameof(PreviewPanelVisibility));
            }
        }

        public Visibility DebugPanelVisibility
        {
            get => _debugPanelVisibility;
            set
            {
                _debugPanelVisibility = value;
                OnPropertyChanged(nameof(DebugPanelVisibility));
            }
        }

        public Visibility UnlicensedBorderVisibility
        {
            get => _unlicensedBorderVisibility;
            // Like every other visibility, this starts Collapsed and changes only when a caller
            // assigns it.
            set
            {
                _unlicensedBorderVisibility = value;
                OnPropertyChanged(nameof(UnlicensedBorderVisibility));
            }
        }

        public string UnlicensedText
        {
            get => _unlicensedText;
            // A null assignment is stored as given and still raises the notification.
            set
            {
                _unlicensedText = value;
                OnPropertyChanged(nameof(UnlicensedText));
            }
        }

        public Visibility ErrorUpdateNoticeVisibility
        {
            get => _errorUpdateNoticeVisibility;
            // This notice also starts Collapsed and is raised on every assignment, like the panels
            // above.
            set
            {
                _errorUpdateNoticeVisibility = value;
                OnPropertyChanged(nameof(ErrorUpdateNoticeVisibility));
            }
        }
    }
}
