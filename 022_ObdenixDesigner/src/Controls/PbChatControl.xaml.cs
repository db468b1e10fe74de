/*
 * Sets up the control and runs the submit path. The constructor starts collapsed, assigns a new
 * session id, starts a reachability probe without waiting for it, and adds the welcome message on
 * Loaded when the list is still empty. A submit reads SearchString, checks BeforeSubmit, clears
 * the box, raises RequestSent, then appends the user's question and an assistant reply taken from
 * resource text, scrolling after each.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Common.Helpers;
using System.Windows;
using static Obdenix.Designer.Helpers.AIApiHelper;

namespace Obdenix.Designer.Controls
{
    public partial class PbChatControl
    {
        public PbChatControl()
        {
            InitializeComponent();
            Visibility = Visibility.Collapsed;

            SessionId = Guid.NewGuid().ToString();
            // Not awaited: the constructor returns at once and IsAzureAvailable changes when the
            // probe finishes.
            AzureAvailableAsync();

            Loaded += (_, _) =>
            {
                // Loaded can fire again when the control re-enters the tree; the count check keeps
                // the welcome message from being added twice.
                if (ShowWelcomeMessage && ChatMessages.Count == 0)
                {
                    CreateWelcomeMessage();
                }
            };
        }

        private void CreateWelcomeMessage()
        {
            // A non-empty WelcomeMessageText wins; otherwise the text comes from resources.
            var welcomeText = !string.IsNullOrEmpty(WelcomeMessageText)
                ? WelcomeMessageText
                : ResourcesHelper.GetValue("PbChartControl_StartingMessage");
            var welcomeMessage = new ChatMessage
            {
                Role = ChatRole.Assistant,
                Text = welcomeText,
                Sources = null,
            };

            // The examples button appears only when it is enabled and at least one prompt exists;
            // clicking it hides the button and then lists the prompts.
            if (ShowExamplesButton && ExamplePrompts != null && ExamplePrompts.Count > 0)
            {
                welcomeMessage.ExamplesPromptLabel = ResourcesHelper.GetValue("PbChatControl_ShowMeWhatYouCanDo");
                welcomeMessage.ExamplesPromptCommand = new RelayCommand(_ =>
                {
                    welcomeMessage.ShowExamplesPromptButton = false;
                    ShowExamplePrompts();
                });
                welcomeMessage.ShowExamplesPromptButton = true;
            }

            ChatMessages.Add(welcomeMessage);
        }

        public void ClearChat()
        {
            ChatMessages.Clear();
            Attachments.Clear();
            if (ShowWelcomeMessage)
            {
                CreateWelcomeMessage();
            }
            // Raised after the welcome message has been re-added.
            ChatCleared?.Invoke();
        }

        private async void SubmitChatSearchAsync(object obj)
        {
            try
            {
                var searchString = SearchString;
                if (string.IsNullOrWhiteSpace(searchString)) return;
                // The box is cleared only after both checks pass, so a cancelled submit keeps the
                // text.
                if (BeforeSubmit != null && !BeforeSubmit.Invoke()) return;
                SearchString = string.Empty;

                AnswerIsLoading = true;
                await SendChatRequestAsync(searchString).ConfigureAwait(false);
            }
            catch
            {
                throw;
            }
        }

        private async Task<ChatResponse> SendChatRequestAsync(string searchString)
        {
            RequestSent?.Invoke(searchString);

            ChatMessages.Add(new ChatMessage
            {
                Role = ChatRole.User,
                Text = searchString,
            });
            ItemsControlExtensions.ScrollIntoView(ChatBody);

            var responseText = ResourcesHelper.GetValue("PbChatControl_IWillWorkOnIt");
            ChatMessages.Add(new ChatMessage
            {
                Role = ChatRole.Assistant,
                Text = responseText,
            });
            ItemsControlExtensions.ScrollIntoView(ChatBody);
            AnswerIsLoading = true;
            return new ChatResponse { Answer = responseText };
        }

        public async Task AzureAvailableAsync()
        {
            try
            {
                // A 3-second timeout; a failure, a timeout or a non-success status all leave
                // IsAzureAvailable false.
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };
                using var request = new HttpRequestMessage(HttpMethod.Head, AzureUrl);
                using var response = await client.SendAsync(request);
                IsAzureAvailable = response.IsSuccessStatusCode;
            }
            catch
            {
                IsAzureAvailable = false;
            }
        }
    }
}
