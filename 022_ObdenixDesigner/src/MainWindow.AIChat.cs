using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.Versioning;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer;

/// <summary>
/// The chat bubbles, popups and diagnostics the Edit-with-AI and Create-with-AI chats share.
/// </summary>
public partial class MainWindow
{
    /// <summary>
    /// Replaces the last assistant bubble of the Edit-with-AI chat (normally the "typing..."
    /// placeholder) with <paramref name="text"/>, or adds it after a user message, as the
    /// Create-with-AI chat does.
    /// </summary>
    private void ReplaceLastAssistantMessage(string text, IReadOnlyList<string> suggestedReplies = null)
    {
        var messages = EditWithAIChatControl.ChatMessages;
        var newMessage = new PbChatControl.ChatMessage
        {
            Role = ChatRole.Assistant,
            Text = text
        };
        AttachQuickReplies(newMessage, suggestedReplies, EditWithAIChatControl);
        if (messages.Count > 0 && messages[messages.Count - 1].Role == ChatRole.Assistant)
        {
            messages[messages.Count - 1] = newMessage;
        }
        else
        {
            messages.Add(newMessage);
        }

        EditWithAIChatControl.ChatBody.ScrollIntoView();
    }

    private void FocusEditWithAIChatTextBox()
    {
        // Focus is set at Input priority, after pending layout, so the text box exists and can
        // take focus.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            EditWithAIPopup.Child?.Focus();
            System.Windows.Input.Keyboard.Focus(EditWithAIChatControl.ChatTextBox);
        }), DispatcherPriority.Input);
    }

    /// <summary>
    /// Offers the suggested replies under the message; clicking one sends it to the chat as the
    /// user's next message.
    /// </summary>
    private static void AttachQuickReplies(PbChatControl.ChatMessage message, IReadOnlyList<string> suggestedReplies, PbChatControl chatControl)
    {
        message.QuickReplies = suggestedReplies?
            .Where(reply => !string.IsNullOrWhiteSpace(reply))
            .Select(reply => new PbChatControl.QuickReply
            {
                Label = reply,
                Command = new RelayCommand(_ => chatControl.SubmitQuickReply(reply))
            })
            .ToList();
    }

    /// <summary>
    /// A popup's window is topmost and has no owner. The chat popup's window is given this window
    /// as owner and taken out of the topmost band, so it stays above the Designer but goes behind
    /// other applications with it.
    /// </summary>
    private void MakeChatPopupFollowOwnerZOrder(PbChatControl chatControl)
    {
        if (PresentationSource.FromVisual(chatControl) is not HwndSource popupSource)
        {
            return;
        }

        IntPtr ownerHandle = new WindowInteropHelper(this).Handle;
        SetWindowLongPtr(popupSource.Handle, GWLP_HWNDPARENT, ownerHandle);
        SetWindowPos(popupSource.Handle, HWND_NOTOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE);
    }

    /// <summary>
    /// A modal dialog disables the thread's other windows, the chat popups' windows among them.
    /// They are enabled again, so an open chat can still be typed into while a dialog is shown.
    /// </summary>
    private void OnThreadModalStartedKeepChatPopupsUsable(object sender, EventArgs e)
    {
        foreach (PbChatControl chatControl in new[] { EditWithAIChatControl, CreateWithAIChatControl })
        {
            if (chatControl != null && PresentationSource.FromVisual(chatControl) is HwndSource popupSource)
            {
                EnableWindow(popupSource.Handle, true);
            }
        }
    }

    /// <summary>
    /// In debug builds, writes the chat service's response and the history it answered to the
    /// log, so the conversation can be followed; release builds write nothing.
    /// </summary>
    private static void DumpChatResponseForDiagnostics(string tag, Guid? sessionId, object chatResponse, IEnumerable<AIApiHelper.ChatHistoryItem> history)
    {
        if (!CurrentVersion.IsCurrentDebug.GetValueOrDefault())
        {
            return;
        }

        LogHelper.Info("AI {0} (session {1}): response {2}; history {3}",
            tag,
            sessionId?.ToString() ?? "-",
            JsonConvert.SerializeObject(chatResponse),
            JsonConvert.SerializeObject(history));
    }

    /// <summary>
    /// The compile report (the JSON the package compiler writes) as chat text: its summary and
    /// one line per message. Text that is no report is shown as it is.
    /// </summary>
    private static string FormatCompileErrorsForChat(string compileErrorsJson)
    {
        JObject report;
        try
        {
            report = JObject.Parse(compileErrorsJson);
        }
        catch (JsonException)
        {
            return compileErrorsJson;
        }

        var text = new StringBuilder();
        string summary = report.Value<string>("Summary");
        if (!string.IsNullOrWhiteSpace(summary))
        {
            text.AppendLine(summary);
        }

        if (report["Messages"] is JArray messages)
        {
            foreach (JToken message in messages)
            {
                string sourceType = message.Value<string>("SourceType");
                text.Append("- ")
                    .Append(message.Value<string>("Type"))
                    .Append(" [").Append(message.Value<string>("Code")).Append("] ")
                    .Append(message.Value<string>("Message"));
                if (!string.IsNullOrEmpty(sourceType))
                {
                    text.Append(" (").Append(sourceType).Append(')');
                }

                text.AppendLine();
            }
        }

        return text.ToString().TrimEnd();
    }

    /// <summary>
    /// True when the compile report holds a message of the LAYOUT category (the category the
    /// compile promotes from warning to error).
    /// </summary>
    private static bool HasLayoutErrors(string compileErrorsJson)
    {
        if (string.IsNullOrWhiteSpace(compileErrorsJson))
        {
            return false;
        }

        try
        {
            return JObject.Parse(compileErrorsJson)["Messages"] is JArray messages
                   && messages.Any(m => PromoteLayoutCategories.Contains(m.Value<string>("Category")));
        }
        catch (JsonException)
        {
            return false;
        }
    }
}
