/*
 * Declares the chat control's state: the message, quick-reply and history item types, the bindable
 * properties used by the XAML, the events hosts subscribe to, and positioning for the
 * speech-bubble beak. Each bindable property stores its field and raises PropertyChanged with its
 * own name, which is how bindings see changes. ShowWelcomeMessage, CloseOnFocusLoss,
 * ExamplePrompts and WelcomeMessageText raise nothing; changes to them take effect only when the
 * code next reads them, such as ShowWelcomeMessage on load and in ClearChat.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Syncfusion.Windows.Controls.Input;
using Path = System.IO.Path;
using Obdenix.Common.Helpers;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System;
using static Obdenix.Designer.Helpers.AIApiHelper;

namespace Obdenix.Designer.Controls
{
    public partial class PbChatControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// One chat bubble. Role, Text, Sources and Impression raise no change notification, so
        /// bindings do not see later changes to them; only the Show* flags and QuickReplies notify.
        /// </summary>
        public class ChatMessage : INotifyPropertyChanged
        {
            public ChatRole Role { get; set; }
            public string Text { get; set; }
            public object Sources { get; set; }
            public string Impression { get; set; }

            private bool _showThumbs;
            public bool ShowThumbs
            {
                get => _showThumbs;
                set { _showThumbs = value; OnPropertyChanged(nameof(ShowThumbs)); }
            }
            private bool _showEditConfirm;
            public bool ShowEditConfirm
            {
                get => _showEditConfirm;
                set { _showEditConfirm = value; OnPropertyChanged(nameof(ShowEditConfirm)); }
            }
            public string ConfirmEditLabel { get; set; }
            public string CancelEditLabel { get; set; }
            public System.Windows.Input.ICommand ConfirmEditCommand { get; set; }
            public System.Windows.Input.ICommand CancelEditCommand { get; set; }
            private bool _showExamplesPromptButton;
            public bool ShowExamplesPromptButton
            {
                get => _showExamplesPromptButton;
                set { _showExamplesPromptButton = value; OnPropertyChanged(nameof(ShowExamplesPromptButton)); }
            }
            public string ExamplesPromptLabel { get; set; }
            public ICommand ExamplesPromptCommand { get; set; }
            public bool IsExamplePrompt { get; set; }

            /// <summary>
            /// Contextual follow-up suggestions shown below this assistant message (optional).
            /// </summary>
            private IReadOnlyList<QuickReply> _quickReplies;
            public IReadOnlyList<QuickReply> QuickReplies
            {
                get => _quickReplies;
                // Also raises ShowQuickReplies, which is computed from this list.
                set
                {
                    _quickReplies = value;
                    OnPropertyChanged(nameof(QuickReplies));
                    OnPropertyChanged(nameof(ShowQuickReplies));
                }
            }
            /// <summary>
            /// False for a null or empty list.
            /// </summary>
            public bool ShowQuickReplies => _quickReplies != null && _quickReplies.Count > 0;

            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// A clickable follow-up suggestion.
        /// </summary>
        public class QuickReply
        {
            public string Label { get; set; }
            public ICommand Command { get; set; }
        }

        public class ChatHistoryMessage
        {
            /// <summary>
            /// Role is a plain string here, unlike ChatMessage's ChatRole.
            /// </summary>
            public string Role { get; set; }
            public object Content { get; set; }
            public string Impression { get; set; }
        }

        private ICommand _submitSearch;
        private bool _isAzureAvailable;
        private bool _answerIsLoading;
        /// <summary>
        /// ReplaceExisting, ShowReplaceExisting and ShowAttachments start true; the other flags
        /// start false.
        /// </summary>
        private bool _replaceExisting = true;
        private bool _hasError;
        private string _searchString;
        /// <summary>
        /// Initialised so ChatMessages is usable before anything assigns it.
        /// </summary>
        private ObservableCollection<ChatMessage> _chatMessages = new();
        private string _testAnswer;
        private bool _isChartDataAllowed;
        private bool _showReplaceExisting = true;
        private bool _showBeak;
        private bool _showClearButton;
        private bool _showAttachments = true;
        private bool _showExamplesButton;
        /// <summary>
        /// AzureAvailableAsync sends a HEAD request to this endpoint.
        /// </summary>
        private const string AzureUrl = "https://globalfunctions.example";
        private const string ElementTypePattern = "Control|DataSource|Dataflow|Variable|Flow|Screen|Resource|Script|Image";
        /// <summary>
        /// Assigned a new GUID in the constructor, so each control instance has its own value.
        /// </summary>
        private string SessionId { get; set; }

        /// <summary>
        /// Files the user attached to the current prompt.
        /// </summary>
        public ObservableCollection<ChatAttachmentItem> Attachments { get; } = new();

        /// <summary>
        /// Shows welcome message in the chat.
        /// </summary>
        public bool ShowWelcomeMessage { get; set; } = true;

        /// <summary>
        /// Closes the chat when it loses keyboard focus elsewhere.
        /// </summary>
        public bool CloseOnFocusLoss { get; set; } = true;

        /// <summary>
        /// Suggestions shown to the user at the start of the conversation.
        /// </summary>
        public IList<string> ExamplePrompts { get; set; } = new List<string>();

        /// <summary>
        /// Raised after the chat was cleared.
        /// </summary>
        public event Action ChatCleared;

        /// <summary>
        /// Raised when the user clicks an element-reference link inside the chat.
        /// </summary>
        public event Action<string, string> ElementReferenceClicked;

        /// <summary>
        /// Raised with the question text before it is added to the chat.
        /// </summary>
        public event Action<string> RequestSent;

        /// <summary>
        /// Returning false cancels the submit. SearchString is cleared only after this check, so
        /// the typed text stays in the box.
        /// </summary>
        public Func<bool> BeforeSubmit { get; set; }

        public bool IsAzureAvailable
        {
            get => _isAzureAvailable;
            set
            {
                _isAzureAvailable = value;
                OnPropertyChanged(nameof(IsAzureAvailable));
            }
        }

        public bool AnswerIsLoading
        {
            get => _answerIsLoading;
            set
            {
                _answerIsLoading = value;
                OnPropertyChanged(nameof(AnswerIsLoading));
            }
        }

        public bool ReplaceExisting
        {
            get => _replaceExisting;
            set
            {
                _replaceExisting = value;
                OnPropertyChanged(nameof(ReplaceExisting));
            }
        }

        public bool HasError
        {
            get => _hasError;
            set
            {
                _hasError = value;
                OnPropertyChanged(nameof(HasError));
            }
        }

        public string SearchString
        {
            get => _searchString;
            set
            {
                _searchString = value;
                OnPropertyChanged(nameof(SearchString));
            }
        }

        public ICommand SubmitSearch
        {
            // Created on first read; every later read returns the same command instance.
            get => _submitSearch ??= new RelayCommand(SubmitChatSearchAsync);
        }

        public event EventHandler BeforeOpenEventCalled;
        public event EventHandler AfterOpenEventCalled;
        public event EventHandler BeforeCloseEventCalled;
        public event EventHandler AfterCloseEventCalled;

        public ObservableCollection<ChatMessage> ChatMessages
        {
            get => _chatMessages;
            // Replaces the whole collection and notifies; ClearChat instead clears the existing
            // collection in place.
            set
            {
                _chatMessages = value;
                OnPropertyChanged(nameof(ChatMessages));
            }
        }

        public string TestAnswer
        {
            get => _testAnswer;
            set
            {
                _testAnswer = value;
                OnPropertyChanged(nameof(TestAnswer));
            }
        }

        public bool IsChartDataAllowed
        {
            get => _isChartDataAllowed;
            set
            {
                _isChartDataAllowed = value;
                OnPropertyChanged(nameof(IsChartDataAllowed));
            }
        }

        public bool ShowReplaceExisting
        {
            get => _showReplaceExisting;
            set
            {
                _showReplaceExisting = value;
                OnPropertyChanged(nameof(ShowReplaceExisting));
            }
        }

        /// <summary>
        /// Visibility control for the speech bubble beak.
        /// </summary>
        public bool ShowBeak
        {
            get => _showBeak;
            set
            {
                _showBeak = value;
                OnPropertyChanged(nameof(ShowBeak));
            }
        }

        /// <summary>
        /// Moves the bubble beak horizontally so that it points at the given horizontal center (in this control's coordinates).
        /// </summary>
        public void SetBeakOffset(double centerX)
        {
            // Beak and Border are elements of this control; nothing moves until both exist and the
            // bubble has been laid out with a non-zero width.
            if (Beak is null)
            {
                return;
            }

            if (Beak.Parent is not FrameworkElement beakParent || Border is not { } bubble || bubble.ActualWidth <= 0)
            {
                return;
            }

            // Converts the target center from this control's coordinates into those of the beak's
            // parent.
            var centerInParent = TranslatePoint(new Point(centerX, 0), beakParent).X;

            // Assumes the bubble is centred in the beak's parent and keeps the beak at least 24
            // units inside each bubble edge. With a 400-wide parent, a 300-wide bubble and a
            // 20-wide beak, bubbleLeft is 50 and the range is 74 to 306. A center of 100 gives 90;
            // a center of 20 gives 10, which is clamped to 74.
            var bubbleLeft = (beakParent.ActualWidth - bubble.ActualWidth) / 2;
            var minOffsetX = bubbleLeft + 24;
            var maxOffsetX = bubbleLeft + bubble.ActualWidth - 24 - Beak.Width;
            var offsetX = Math.Max(minOffsetX, Math.Min(maxOffsetX, centerInParent - Beak.Width / 2));

            // Left alignment is required for the left margin to act as an offset from the parent's
            // left edge.
            Beak.HorizontalAlignment = HorizontalAlignment.Left;
            Beak.Margin = new Thickness(offsetX, 0, 0, -1);
        }

        /// <summary>
        /// Visibility control for the clear-chat button.
        /// </summary>
        public bool ShowClearButton
        {
            get => _showClearButton;
            set
            {
                _showClearButton = value;
                OnPropertyChanged(nameof(ShowClearButton));
            }
        }

        /// <summary>
        /// Visibility control for the chat-attachment button (and the pending-attachment chips).
        /// </summary>
        public bool ShowAttachments
        {
            get => _showAttachments;
            set
            {
                _showAttachments = value;
                OnPropertyChanged(nameof(ShowAttachments));
            }
        }

        /// <summary>
        /// Visibility control for the show-me button that lists example prompts.
        /// </summary>
        public bool ShowExamplesButton
        {
            get => _showExamplesButton;
            set
            {
                _showExamplesButton = value;
                OnPropertyChanged(nameof(ShowExamplesButton));
            }
        }

        /// <summary>
        /// Optional text shown in a welcome message.
        /// </summary>
        public string WelcomeMessageText { get; set; }

        /// <summary>
        /// Raised by every notifying property of the control.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
