/*
 * Handles the chat control's user interaction: focus handling for the input box, closing when
 * focus leaves the control, file attachments, example-prompt bubbles, thumb votes, and open/close
 * toggling that raises before/after events around a visibility change. The tree helpers walk
 * upward from a newly focused element through visual, content and logical parents, so the focus
 * handler can tell focus moving inside the control from focus leaving it. Example prompts and
 * quick replies both set SearchString and then run SubmitSearch, so they follow the same path as a
 * typed question.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Path = System.IO.Path;
using Obdenix.Common;
using Obdenix.Common.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Color = System.Windows.Media.Color;

namespace Obdenix.Designer.Controls
{
    public partial class PbChatControl
    {
        /// <summary>
        /// Opens the link's absolute URI through ProcessHelper and marks the event handled so it
        /// does not bubble further.
        /// </summary>
        private void HyperlinkRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        /// <summary>
        /// If the host window is inactive, it is activated first and the focus calls are queued at
        /// Input priority, so they run after the activation has been processed.
        /// </summary>
        private void ChatTextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var window = Window.GetWindow(this);
            if (window is not null && !window.IsActive)
            {
                window.Activate();
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ChatTextBox.Focus();
                    Keyboard.Focus(ChatTextBox);
                }), System.Windows.Threading.DispatcherPriority.Input);
            }
            else if (!ChatTextBox.IsKeyboardFocused)
            {
                // Focus sets logical focus and Keyboard.Focus sets keyboard focus; both are called
                // so the caret lands in the box.
                ChatTextBox.Focus();
                Keyboard.Focus(ChatTextBox);
            }
        }

        private void UserControl_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // While Enter is held, the focus change is ignored, so submitting with Enter neither
            // closes the chat nor moves focus.
            if (Keyboard.IsKeyDown(Key.Enter))
            {
                return;
            }

            // Focus that stays inside this control is checked further; focus that goes anywhere
            // else is treated as leaving the chat.
            if (e.NewFocus is DependencyObject { } newFocus && IsDescendantElement(newFocus))
            {
                // The text box, buttons and rich text boxes (where message text can be selected or
                // links clicked) keep the focus they received; any other inner element sends focus
                // back to the input box.
                if (IsWithin(newFocus, ChatTextBox)
                    || FindAncestor<ButtonBase>(newFocus) != null
                    || FindAncestor<RichTextBox>(newFocus) != null)
                {
                    return;
                }

                ChatTextBox.Focus();
            }
            else
            {
                // Leaving closes the chat only when CloseOnFocusLoss is set and no answer is
                // loading.
                if (CloseOnFocusLoss && !AnswerIsLoading)
                {
                    Close();
                }
            }

        }

        /// <summary>
        /// Picks the tree that fits the node: the visual parent for Visual or Visual3D, Parent for
        /// content elements such as Run or Paragraph, and the logical parent otherwise.
        /// VisualTreeHelper.GetParent throws for non-visual nodes, so the type is checked before
        /// the call.
        /// </summary>
        private static DependencyObject GetParentSafe(DependencyObject node)
        {
            return node switch
            {
                Visual or System.Windows.Media.Media3D.Visual3D => VisualTreeHelper.GetParent(node),
                FrameworkContentElement fce => fce.Parent,
                _ => LogicalTreeHelper.GetParent(node),
            };
        }

        /// <summary>
        /// True when container is node itself or one of its ancestors; a null container always
        /// gives false.
        /// </summary>
        private static bool IsWithin(DependencyObject node, DependencyObject container)
        {
            if (container == null) return false;
            var current = node;
            while (current != null)
            {
                if (ReferenceEquals(current, container)) return true;
                current = GetParentSafe(current);
            }
            return false;
        }

        /// <summary>
        /// Returns the nearest T, starting with node itself, or null once the walk passes the root.
        /// </summary>
        private static T FindAncestor<T>(DependencyObject node) where T : DependencyObject
        {
            var current = node;
            while (current != null)
            {
                if (current is T result) return result;
                current = GetParentSafe(current);
            }
            return null;
        }

        /// <summary>
        /// Content elements are not Visuals, so the walk climbs content and logical parents until
        /// the first Visual, then asks whether this control is its ancestor. Returns false when no
        /// Visual is reached.
        /// </summary>
        private bool IsDescendantElement(DependencyObject obj)
        {
            while (obj != null)
            {
                if (obj is Visual visual) return IsAncestorOf(visual);
                obj = obj is FrameworkContentElement fce ? fce.Parent : LogicalTreeHelper.GetParent(obj);
            }

            return false;
        }

        /// <summary>
        /// Stores consent in IsChartDataAllowed and persists it; Open reads the saved value back
        /// each time the chat opens. Any exception is written to the console and rethrown.
        /// </summary>
        private void IsChartDataAllowedSectionClick(object sender, RoutedEventArgs e)
        {
            try
            {
                IsChartDataAllowed = true;
                SettingsHelper.SaveAllowAI(true);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        private void OnClearChatClick(object sender, RoutedEventArgs e)
        {
            ClearChat();
        }

        /// <summary>
        /// Each chosen file is read fully into memory and added under its bare file name. A file
        /// that cannot be read is skipped and the others are still added. Cancelling the dialog
        /// adds nothing.
        /// </summary>
        private void OnAttachFileClick(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Multiselect = true,
                Filter = "All supported (Images, PDF, Data)|*.png;*.jpg;*.jpeg;*.gif;*.webp;*.pdf;*.csv;*.json;*.xml;*.md;*.txt;*.log;*.yaml;*.yml;*.html;*.htm|All files (*.*)|*.*",
            };

            if (dialog.ShowDialog(Window.GetWindow(this)) != true) return;

            foreach (var fileName in dialog.FileNames)
            {
                try
                {
                    var bytes = File.ReadAllBytes(fileName);
                    Attachments.Add(new ChatAttachmentItem(Path.GetFileName(fileName), bytes));
                }
                catch (Exception)
                {
                    // Unreadable file; just skip it.
                }
            }
        }

        private void OnRemoveAttachmentClick(object sender, RoutedEventArgs e)
        {
            // The remove button carries its item in Tag; a sender without such a Tag is ignored.
            if (sender is FrameworkElement { Tag: ChatAttachmentItem item })
            {
                Attachments.Remove(item);
            }
        }

        internal IReadOnlyList<AIApiHelper.AiAttachment> GetAttachments()
        {
            // ToList builds a new list, so later additions to or removals from Attachments do not
            // change the returned list.
            return Attachments.Select(a => new AIApiHelper.AiAttachment(a.FileName, a.MediaType, a.Data)).ToList();
        }

        public void ClearAttachments()
        {
            Attachments.Clear();
        }

        private void ShowExamplePrompts()
        {
            // A null list adds nothing; an empty list adds nothing but still scrolls.
            if (ExamplePrompts == null)
            {
                return;
            }

            foreach (var examplePrompt in ExamplePrompts)
            {
                // IsExamplePrompt is what OnExampleBubbleClick checks before it accepts a click.
                ChatMessages.Add(new ChatMessage
                {
                    Role = ChatRole.Assistant,
                    Text = examplePrompt,
                    IsExamplePrompt = true,
                });
            }

            ItemsControlExtensions.ScrollIntoView(ChatBody);
        }

        private void OnExampleBubbleClick(object sender, MouseButtonEventArgs e)
        {
            // Clicks on ordinary messages are ignored and left unhandled; an example bubble
            // submits its text as if it had been typed.
            if (sender is not FrameworkElement { DataContext: ChatMessage examplePrompt } || !examplePrompt.IsExamplePrompt)
            {
                return;
            }

            SearchString = examplePrompt.Text;
            SubmitSearch?.Execute(null);
            e.Handled = true;
        }

        /// <summary>
        /// AfterCloseEventCalled handlers run with the control already collapsed and TestAnswer
        /// already emptied.
        /// </summary>
        private void Close()
        {
            BeforeCloseEventCalled?.Invoke(this, EventArgs.Empty);

            Visibility = Visibility.Collapsed;

            TestAnswer = string.Empty;

            AfterCloseEventCalled?.Invoke(this, EventArgs.Empty);
        }

        public void CloseChat(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// IsChartDataAllowed is reloaded after AfterOpenEventCalled, so it follows the saved
        /// setting every time the chat opens.
        /// </summary>
        private void Open()
        {
            BeforeOpenEventCalled?.Invoke(this, EventArgs.Empty);
            Visibility = Visibility.Visible;

            // Scroll to end when chat control is opened
            ItemsControlExtensions.ScrollIntoView(ChatBody);

            AfterOpenEventCalled?.Invoke(this, EventArgs.Empty);
            IsChartDataAllowed = SettingsHelper.ReadAllowAI();
        }

        public void ChatToggle()
        {
            // IsVisible is also false when an ancestor is hidden, so Open can run even though
            // Visibility is already Visible.
            if (!IsVisible)
            {
                Open();
                Keyboard.Focus(ChatTextBox);
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Submits a quick reply given as follow-up to the current conversation.
        /// </summary>
        public void SubmitQuickReply(string text)
        {
            // Blank or whitespace-only text is dropped; anything else takes the same
            // SearchString/SubmitSearch path as typed input.
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            SearchString = text;
            SubmitSearch?.Execute(null);
        }

        /// <summary>
        /// Puts the input cursor into the chat text box.
        /// </summary>
        public void FocusInput()
        {
            Keyboard.Focus(ChatTextBox);
        }

        private void Thumb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBlock thumb)
            {
                // A Tag equal to "Up" sends a vote of 1; any other Tag sends 0.
                if (thumb.Tag.Equals("Up"))
                {
                    GPTHelper.VoteAnwerAsync(1);
                }
                else
                {
                    GPTHelper.VoteAnwerAsync(0);
                }

                if (thumb.DataContext is ChatMessage chatMessage)
                {
                    // Hiding the thumbs on that message removes the vote buttons from that bubble.
                    chatMessage.ShowThumbs = false;
                }
            }
        }

        /// <summary>
        /// Bundles an answer with its sources and impression; SendChatRequestAsync returns one with
        /// only Answer set.
        /// </summary>
        private sealed class ChatResponse
        {
            public string Answer { get; set; }
            public object Sources { get; set; }
            public string Impression { get; set; }
        }
    }
}
