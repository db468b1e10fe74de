using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using ObdenixWindow = Obdenix.Designer.Controls.ObdenixWindow;


namespace Obdenix.Designer;

/// <summary>
/// MainWindow.xaml の相互作用ロジック
/// </summary>
public partial class MainWindow : ObdenixWindow
{
    /// <summary>
    /// Strip raw <c>// @obdenix-blocks</c> XML literals out of every script in the package before
    /// the project is zipped for upload to the AI agent. Returns an action that restores the original <c>Blocks</c>
    /// properties so the in-memory package stays valid for the user.
    /// </summary>
    private static Action? StripBuildingBlocksForAI(PackageInfo package)
    {
        List<(ScriptInfo script, string? originalBlocks)> backup = [];
        foreach ((ScreenInfo _, InfoObject _, ScriptInfo script, InfoObject _) in package.GetScripts<ScriptInfo>())
        {
            if (!script.ContainsBlocksDefinition())
            {
                continue;
            }

            backup.Add((script, script.Blocks));
            script.Blocks = null;
        }

        return () =>
        {
            foreach ((ScriptInfo script, string? original) in backup)
            {
                script.Blocks = original;
            }
        };
    }

    /// <summary>
    /// Stable identity for a single Script across an in-memory edit cycle. Use the
    /// editable package's position (screen title + control ID + script name) instead of
    /// the script source, because the AI may rewrite <c>Script.Script</c> itself.
    /// For informational scripts (Screen / DataElement), use the parent name instead of
    /// an ID.
    /// </summary>
    private static string BuildScriptKey(ScreenInfo? screen, InfoObject? parent, ScriptInfo? script, InfoObject? templateParent)
    {
        string scriptName = script?.Name ?? string.Empty;
        if (parent is ControlInfo control)
        {
            string templateParentId = (templateParent as ControlInfo)?.ID ?? string.Empty;
            // Controls are keyed by ID alone, prefixed with the template parent's ID, not by
            // screen. Two controls with the same ID under the same template parent on different
            // screens therefore share a key, and the later one wins in the snapshot.
            return $"C|{templateParentId}|{control.ID}|{scriptName}";
        }

        if (parent is DataElementInfo data)
        {
            return $"D|{data.Name}|{scriptName}";
        }

        if (screen is not null)
        {
            // Screen-level scripts are keyed by title, so two screens with the same title and
            // script name collide. Renaming a screen also breaks the match on restore.
            return $"A|{screen.Title}|{scriptName}";
        }
        string typeName = script?.GetType().Name ?? string.Empty;
        // The last-resort key holds only the runtime type name and script name, e.g.
        // "X|ScriptInfo|OnLoad". Any two such scripts with equal names collapse into one entry.
        return $"X|{typeName}|{scriptName}";
    }

    /// <summary>
    /// Snapshot every script's <c>Script</c> source and <c>Blocks</c> XML from the
    /// in-memory package, keyed by position. We snapshot the source too, so the
    /// RestoreUnchangedBlocks helper can require that the source is identical
    /// before restoring the XML.
    /// </summary>
    private static Dictionary<string, (string? blocks, string source)> SnapshotScriptBlocks(PackageInfo package)
    {
        // The ordinal comparer makes keys case-sensitive. Screen titles differing only in case
        // stay distinct.
        Dictionary<string, (string? blocks, string source)> snapshot = new(StringComparer.Ordinal);
        foreach ((ScreenInfo screen, InfoObject parent, ScriptInfo script, InfoObject templateParent) in package.GetScripts<ScriptInfo>())
        {
            if (!script.ContainsBlocksDefinition())
            {
                continue;
            }

            string key = BuildScriptKey(screen, parent, script, templateParent);
            // A later script with the same key overwrites an earlier one (indexer, not Add), so
            // duplicates never throw.
            snapshot[key] = (script.Blocks, script.Script ?? string.Empty);
        }

        return snapshot;
    }

    /// <summary>
    /// Open the AI's modified zip, walk every script we know by key, and where the script
    /// source is unchanged, restore the original XML literal. Returns the path of the
    /// re-zipped package, or the supplied path when nothing was restored.
    /// </summary>
    private static string RestoreUnchangedBlocksIntoFile(string pbmxPath, Dictionary<string, (string? blocks, string source)> snapshot)
    {
        if (snapshot is null || snapshot.Count == 0 || string.IsNullOrEmpty(pbmxPath) || !File.Exists(pbmxPath))
        {
            return pbmxPath;
        }

        string? tempDir = null;
        try
        {
            if (!PackageHelper.TryExtractZipArchiveToTempFolder(pbmxPath, out tempDir))
            {
                return pbmxPath;
            }

            string jsonFile = Path.Combine(tempDir!, "Obdenix.json");
            if (!File.Exists(jsonFile))
            {
                return pbmxPath;
            }

            PackageInfo? editedPackage = JsonHelper.LoadPackageFromFile(jsonFile);
            if (editedPackage is null)
            {
                return pbmxPath;
            }

            int restored = 0;
            foreach ((ScreenInfo screen, InfoObject parent, ScriptInfo script, InfoObject templateParent) in editedPackage.GetScripts<ScriptInfo>())
            {
                // The key is built from the edited package's own positions. A script the AI moved,
                // renamed, or re-parented gets a different key and keeps whatever Blocks the AI
                // left.
                string key = BuildScriptKey(screen, parent, script, templateParent);
                if (!snapshot.TryGetValue(key, out (string? blocks, string source) pair))
                {
                    continue;
                }

                // Only revert when the script source has not been touched. Anything else is a real
                // edit that should survive untouched.
                string currentSource = script.Script ?? string.Empty;
                // Comparison is ordinal and treats a null source as empty, so a script whose
                // source went from null to "" still counts as unchanged and gets its XML back.
                if (currentSource != pair.source)
                {
                    continue;
                }

                script.Blocks = pair.blocks;
                restored++;
            }

            if (restored == 0)
            {
                return pbmxPath;
            }

            return PackageHelper.CreateZipArchiveFromTempFolder(editedPackage, tempDir!, false, false, false)!;
        }
        catch (Exception ex)
        {
            LogHelper.Warning("RestoreUnchangedBlocksIntoFile failed: " + ex.Message);
            return pbmxPath;
        }
    }

    /// <summary>
    /// Sends the current project (without the <c>// @obdenix-blocks</c> XML literals) and the
    /// chat history to the AI chat endpoint, runs any client actions the model requests, and
    /// shows the reply, offering an edit or initialization confirmation where the intent asks for it.
    /// </summary>
    private async Task RunEditWithAIChatAsync(PackageInfo package)
    {
        string chatPackageFolderPath = ViewModel.TempPackageFolderPath;
        string? pbmxFilePath = null;
        TaskRunnerResult packageTaskResult = await TaskRunner.RunOnCurrentThreadAsync(
            this,
            ResourcesHelper.GetValue("_General_CreatingVisualization_"), async () =>
            {
                // The Blocks XML is stripped only while the zip is written. The finally block puts
                // it back even when zipping throws, so the user's in-memory package keeps its
                // block definitions.
                Action restoreBlocks = StripBuildingBlocksForAI(package);
                try
                {
                    pbmxFilePath = PackageHelper.CreateZipArchiveFromTempFolder(
                        package, chatPackageFolderPath, false, false, true);
                }
                finally
                {
                    restoreBlocks();
                }
            }).ConfigureAwait(true);

        if (!packageTaskResult.Handle(null, true, true, true) || string.IsNullOrEmpty(pbmxFilePath))
        {
            EditWithAIChatControl.AnswerIsLoading = false;
            ReplaceLastAssistantMessage(ResourcesHelper.GetValue("EditWithAI_CouldNotReadProject"));
            return;
        }

        AIApiHelper.ChatApiResponse? chatResponse = null;
        // This is a copy, so rounds of the action loop can grow the request history without
        // touching the shared list until the reply is accepted.
        List<AIApiHelper.ChatHistoryItem> chatHttpHistory = [.. _editWithAiHistory];
        IReadOnlyList<AIApiHelper.AiAttachment> chatAttachments = EditWithAIChatControl.GetAttachments();
        // Drop the chips as soon as we lift them into the request.
        EditWithAIChatControl.ClearAttachments();

        TaskRunnerResult result = await TaskRunner.RunAsync(
            this,
            new TaskRunnerSettings(ResourcesHelper.GetValue("EditWithAI_Thinking"), null, 0),
            async (_, cancellationToken) =>
            {
                // The package is read once and the same bytes are sent on every loop call. Actions
                // run in the UI during the loop are not reflected in the uploaded project.
                byte[] pbmxBytes = File.ReadAllBytes(pbmxFilePath);
                if (pbmxBytes.Length == 0)
                {
                    throw new MessageException("Could not read current project file.");
                }

                using (HttpClient httpClient = new())
                {
                    // One client serves the whole loop. Ten minutes covers each single call, not
                    // the loop as a whole.
                    httpClient.Timeout = TimeSpan.FromMinutes(10);
                    chatResponse = await AIApiHelper.ChatAsync(
                        httpClient, pbmxBytes, chatHttpHistory, _editWithAiSessionId?.ToString(), cancellationToken, chatAttachments);
                    DumpChatResponseForDiagnostics("Chat", _editWithAiSessionId, chatResponse, chatHttpHistory);

                    // ── Client-action loop (Peakbot Visual Edit). The server returns intent
                    //    'client_action' whenever the model wants to drive the UI directly
                    //    (select a control, click a button in the peakbotActionBar, …). We
                    //    execute it against the live UI and pipe the result back as a tool
                    //    message, then re-call /chat. The loop terminates on a regular 'chat'
                    //    reply, 'edit', or 'init'. Capped at 8 turns to keep a runaway model
                    //    from spinning forever.
                    int actionsExecuted = 0;
                    // Each round the model asks for one client action; that action runs, its
                    // result goes back as a tool message, and the server is called again. Failed
                    // actions (status "error") count toward the 8-action cap too, so a model that
                    // keeps failing stops there.
                    while (chatResponse is not null
                           && string.Equals(chatResponse.Intent, "client_action", StringComparison.OrdinalIgnoreCase)
                           && chatResponse.ClientAction is not null
                           && actionsExecuted < 8)
                    {
                        var action = chatResponse.ClientAction;
                        string agentText = chatResponse.Reply ?? string.Empty;

                        // Stamp the agent's call as an assistant message with tool_use so the
                        // model sees its own action in replays.
                        chatHttpHistory.Add(new AIApiHelper.ChatHistoryItem
                        {
                            Role = "assistant",
                            Content = agentText,
                            ToolUseId = action.Id,
                            ToolName = action.Type,
                            ToolInput = action.Params.GetRawText()
                        });

                        // This is decided before the UI hop so the same answer drives both the
                        // action-bar display and the early return inside it.
                        bool isInteractiveAction = ClientActionExecutor.RequiresUserInteraction(action);
                        await Dispatcher.InvokeAsync(() =>
                        {
                            _editWithAiHistory.Add(new AIApiHelper.ChatHistoryItem
                            {
                                Role = "assistant",
                                Content = agentText,
                                ToolUseId = action.Id,
                                ToolName = action.Type,
                                ToolInput = action.Params.GetRawText()
                            });

                            if (isInteractiveAction)
                            {
                                if (BackStage?.IsVisible is true)
                                {
                                    HideBackStage();
                                }

                                // Surface the pending action in the Peakbot action bar
                                // instead of a chat bubble.
                                PeakbotActionBarText = string.IsNullOrWhiteSpace(agentText)
                                    ? ResourcesHelper.GetValue("EditWithAI_Thinking")
                                    : agentText;
                                IsPeakbotActionBarVisible = true;
                                EditWithAIChatControl.Visibility = Visibility.Collapsed;
                                // Interactive actions show only in the action bar. No chat bubble
                                // is added and the loading flag is left as it was.
                                return;
                            }

                            // Echo the agent's narration for non-interactive actions as a
                            // regular chat bubble.
                            if (!string.IsNullOrWhiteSpace(agentText))
                            {
                                EditWithAIChatControl.ChatMessages.Add(new PbChatControl.ChatMessage
                                {
                                    Role = ChatRole.Assistant,
                                    Text = agentText
                                });
                                EditWithAIChatControl.ChatBody.ScrollIntoView();
                            }
                            EditWithAIChatControl.AnswerIsLoading = true;
                        });

                        // Yield one UI frame so the layout can update before the action runs.
                        await Application.Current.Dispatcher.InvokeAsync(delegate { }, DispatcherPriority.Render);

                        // The action comes from ClientAction in the response as it stood when this
                        // round began. chatResponse is replaced only after the tool result is
                        // recorded.
                        ClientActionExecutor.ActionExecutionResult execResult = await ClientActionExecutor
                            .ExecuteAsync(chatResponse.ClientAction, cancellationToken)
                            .ConfigureAwait(true);

                        chatHttpHistory.Add(new AIApiHelper.ChatHistoryItem
                        {
                            Role = "tool",
                            Content = execResult.ContentJson,
                            ToolUseId = action.Id
                        });

                        await Dispatcher.InvokeAsync(() =>
                        {
                            _editWithAiHistory.Add(new AIApiHelper.ChatHistoryItem
                            {
                                Role = "tool",
                                Content = execResult.ContentJson,
                                ToolUseId = action.Id
                            });
                            // If we were in the action-bar state, restore the chat panel
                            // and clear the bar so the next round can show its own
                            // typing-dots or a regular reply.
                            IsPeakbotActionBarVisible = false;
                            PeakbotActionBarText = null;
                            EditWithAIChatControl.Visibility = Visibility.Visible;
                            EditWithAIChatControl.AnswerIsLoading = true;
                        });

                        // Every action counts toward the cap of 8, failed ones included.
                        actionsExecuted++;

                        try
                        {
                            chatResponse = await AIApiHelper.ChatAsync(
                                httpClient, pbmxBytes, chatHttpHistory, _editWithAiSessionId?.ToString(), cancellationToken, null);
                            DumpChatResponseForDiagnostics("Chat-loop", _editWithAiSessionId, chatResponse, chatHttpHistory);
                        }
                        catch
                        {
                            // Clearing the response before rethrowing keeps the caller from acting
                            // on the previous client_action reply after a failed call.
                            chatResponse = null;
                            throw;
                        }
                    }
                }
            }).ConfigureAwait(true);

        // The panel reset runs whatever the outcome, including cancellation, an exception, or
        // hitting the cap.
        await Dispatcher.InvokeAsync(() =>
        {
            EditWithAIChatControl.AnswerIsLoading = false;
            // Defensive: make sure the action bar is gone and the chat panel is back
            // even if the loop bailed out (e.g. error path or capped at 8 actions).
            IsPeakbotActionBarVisible = false;
            PeakbotActionBarText = null;
            EditWithAIChatControl.Visibility = Visibility.Visible;
        });

        // On failure the user's pending message is dropped from the shared history so a retry does
        // not send it twice. Assistant and tool entries added during the loop stay.
        if (!result.Handle(null, true, true, false) || chatResponse is null)
        {
            if (_editWithAiHistory.Count > 0)
            {
                AIApiHelper.ChatHistoryItem lastMessage = _editWithAiHistory[^1];
                if (lastMessage.Role == "user")
                {
                    _editWithAiHistory.RemoveAt(_editWithAiHistory.Count - 1);
                }
            }

            ReplaceLastAssistantMessage(result.Errors?.FirstOrDefault()?.Message ?? ResourcesHelper.GetValue("PbChartControl_ErrorMessage"));
            FocusEditWithAIChatTextBox();
            return;
        }

        // Commit any messages of the conversation we actually sent that the shared
        // history does not hold yet.
        if (chatHttpHistory.Count > _editWithAiHistory.Count)
        {
            for (int i = _editWithAiHistory.Count; i < chatHttpHistory.Count; i++)
            {
                _editWithAiHistory.Add(chatHttpHistory[i]);
            }
        }

        // A blank reply becomes "..." so the history never holds an empty assistant entry, which
        // Render would skip anyway.
        string assistantReply = string.IsNullOrWhiteSpace(chatResponse.Reply)
            ? "..."
            : chatResponse.Reply;

        _editWithAiHistory.Add(new AIApiHelper.ChatHistoryItem { Role = "assistant", Content = assistantReply });

        // Show a confirm dialog when the AI thinks the user wants to apply an edit.
        // Update the existing "typing..." bubble in place so the conversation keeps its shape.
        bool showEditConfirm = string.Equals(chatResponse.Intent, "edit", StringComparison.OrdinalIgnoreCase)
                               && !string.IsNullOrWhiteSpace(chatResponse.EditPrompt);

        // 'init' intent: offer to initialize the project first.
        bool showInitConfirm = string.Equals(chatResponse.Intent, "init", StringComparison.OrdinalIgnoreCase);

        if (showEditConfirm)
        {
            ReplaceLastAssistantMessageWithConfirm(assistantReply, chatResponse.EditPrompt!);
        }
        else if (showInitConfirm)
        {
            ReplaceLastAssistantMessageWithInitConfirm(assistantReply);
        }
        else
        {
            ReplaceLastAssistantMessage(assistantReply, chatResponse.SuggestedReplies);
        }

        FocusEditWithAIChatTextBox();
    }

    /// <summary>
    /// Replaces the most recent "typing..." assistant bubble with one that offers a Confirm/Cancel
    /// choice for an Edit intent. Confirm runs the apply path; Cancel simply dismisses the dialog.
    /// </summary>
    private void ReplaceLastAssistantMessageWithConfirm(string text, string editPrompt)
    {
        PbChatControl.ChatMessage bubble = new()
        {
            Role = ChatRole.Assistant,
            Text = text,
            ConfirmEditLabel = ResourcesHelper.GetValue("EditWithAI_ConfirmEdit"),
            CancelEditLabel = ResourcesHelper.GetValue("EditWithAI_CancelEdit")
        };
        bubble.ConfirmEditCommand = new RelayCommand(_ =>
        {
            bubble.ShowEditConfirm = false;
            this.TryRunWithDispatcher(async () =>
            {
                PackageInfo? package = ViewModel.Package;
                if (package is null)
                {
                    ReplaceLastAssistantMessage(ResourcesHelper.GetValue("EditWithAI_NoProject"));
                    return;
                }

                // First Edit in this session: ask once whether an uninitialized project
                // should be initialized before applying the edit.
                if (!_editWithAiInitPrompted)
                {
                    // The flag is set before the check, so the init question is asked at most once
                    // per session even if the user then declines.
                    _editWithAiInitPrompted = true;
                    if (!IsProjectAlreadyInitialized(package))
                    {
                        ShowInitConfirmBubble(editPrompt);
                        return;
                    }
                }

                await RunEditWithAIEditAsync(package, editPrompt).ConfigureAwait(true);
            });
        });
        bubble.CancelEditCommand = new RelayCommand(_ =>
        {
            // Dismiss the choice card so only plain text remains. The model already sent a prose
            // reply to the history; the assistant bubble is intentionally left in place. The user
            // can start the edit step manually later by sending another prompt.
            bubble.ShowEditConfirm = false;
        });
        bubble.ShowEditConfirm = true;

        ObservableCollection<PbChatControl.ChatMessage> messages = EditWithAIChatControl.ChatMessages;
        if (messages.Count > 0 && messages[^1].Role == ChatRole.Assistant)
        {
            // The last assistant bubble, normally the "typing..." placeholder, is replaced in
            // place. If the last message is from the user, the bubble is appended instead.
            messages[^1] = bubble;
        }
        else
        {
            messages.Add(bubble);
        }

        EditWithAIChatControl.ChatBody.ScrollIntoView();
    }

    /// <summary>
    /// Replaces the most recent "typing..." assistant bubble with one that asks the user whether
    /// they want to initialize the project structure. Confirm runs the initialization; Skip
    /// only dismisses the choice.
    /// </summary>
    private void ReplaceLastAssistantMessageWithInitConfirm(string text)
    {
        PbChatControl.ChatMessage bubble = new()
        {
            Role = ChatRole.Assistant,
            Text = text,
            ConfirmEditLabel = ResourcesHelper.GetValue("EditWithAI_InitConfirm"),
            CancelEditLabel = ResourcesHelper.GetValue("EditWithAI_InitSkip")
        };
        bubble.ConfirmEditCommand = new RelayCommand(_ =>
        {
            bubble.ShowEditConfirm = false;
            this.TryRunWithDispatcher(async () =>
            {
                PackageInfo? package = ViewModel.Package;
                if (package is null)
                {
                    ReplaceLastAssistantMessage(ResourcesHelper.GetValue("EditWithAI_NoProject"));
                    return;
                }

                // Accepting init from an "init" reply also counts as the one-time prompt, so a
                // later edit does not ask again.
                _editWithAiInitPrompted = true;
                await RunEditWithAIInitAsync(package).ConfigureAwait(true);
            });
        });
        bubble.CancelEditCommand = new RelayCommand(_ =>
        {
            bubble.ShowEditConfirm = false;
        });
        bubble.ShowEditConfirm = true;

        ObservableCollection<PbChatControl.ChatMessage> messages = EditWithAIChatControl.ChatMessages;
        if (messages.Count > 0 && messages[^1].Role == ChatRole.Assistant)
        {
            messages[^1] = bubble;
        }
        else
        {
            messages.Add(bubble);
        }

        EditWithAIChatControl.ChatBody.ScrollIntoView();
    }

    /// <summary>
    /// Shows the project-initialization YES/No prompt, rendered like the regular edit-confirm
    /// chat bubble. Confirm runs <see cref="RunEditWithAIInitAsync"/> first and — only when that
    /// completes successfully — applies the pending edit on the initialized project. Declining
    /// applies the edit to the project as it is.
    /// </summary>
    private void ShowInitConfirmBubble(string editPrompt)
    {
        string text = ResourcesHelper.GetValue("EditWithAI_InitQuestion");

        // Keep the question in the shared conversation history so the server knows what was asked.
        _editWithAiHistory.Add(new AIApiHelper.ChatHistoryItem { Role = "assistant", Content = text });

        PbChatControl.ChatMessage bubble = new()
        {
            Role = ChatRole.Assistant,
            Text = text,
            ConfirmEditLabel = ResourcesHelper.GetValue("EditWithAI_InitConfirm"),
            CancelEditLabel = ResourcesHelper.GetValue("EditWithAI_InitSkip")
        };
        bubble.ConfirmEditCommand = new RelayCommand(_ =>
        {
            bubble.ShowEditConfirm = false;
            this.TryRunWithDispatcher(async () =>
            {
                PackageInfo? package = ViewModel.Package;
                if (package is null)
                {
                    ReplaceLastAssistantMessage(ResourcesHelper.GetValue("EditWithAI_NoProject"));
                    return;
                }

                // Only apply the edit afterwards when initialization succeeded.
                bool initSucceeded = await RunEditWithAIInitAsync(package).ConfigureAwait(true);
                // The package is read again because initialization may replace ViewModel.Package.
                // The edit must run on the new instance, not the captured one.
                PackageInfo? refreshedPackage = ViewModel.Package;
                if (refreshedPackage is null)
                {
                    ReplaceLastAssistantMessage(ResourcesHelper.GetValue("EditWithAI_NoProject"));
                    return;
                }

                // A failed init applies nothing. The user's edit is dropped and not applied to the
                // uninitialized project.
                if (!initSucceeded)
                {
                    return;
                }

                await RunEditWithAIEditAsync(refreshedPackage, editPrompt).ConfigureAwait(true);
            });
        });
        bubble.CancelEditCommand = new RelayCommand(_ =>
        {
            bubble.ShowEditConfirm = false;

            this.TryRunWithDispatcher(async () =>
            {
                // Declined the initialization: apply the edit to the project as it is.
                PackageInfo? package = ViewModel.Package;
                if (package is null)
                {
                    ReplaceLastAssistantMessage(ResourcesHelper.GetValue("EditWithAI_NoProject"));
                    return;
                }

                await RunEditWithAIEditAsync(package, editPrompt).ConfigureAwait(true);
            });
        });
        bubble.ShowEditConfirm = true;

        // Always appended, never replacing, because this follows a confirm bubble the user already
        // acted on.
        EditWithAIChatControl.ChatMessages.Add(bubble);
        EditWithAIChatControl.ChatBody.ScrollIntoView();
    }

    /// <summary>
    /// A project is considered initialized once its first Screen carries a
    /// non-empty PackageExplorer item description.
    /// </summary>
    private static bool IsProjectAlreadyInitialized(PackageInfo? package)
    {
        // A project with no screens, or a null package, counts as not initialized.
        ScreenInfo? firstScreen = package?.Screens?.FirstOrDefault();
        string? description = firstScreen?.PackageExplorerItemInfo?.Description;
        return !string.IsNullOrWhiteSpace(description);
    }

    /// <summary>
    /// Builds the edit prompt from the chat messages that were not yet applied to an edit and
    /// renders the earlier messages as context. Falls back to <paramref name="fallbackPrompt"/>
    /// when there is nothing new. Also returns the history count to store as the new applied index.
    /// </summary>
    private (string prompt, string? previousContext, int appliedIndex) BuildEditRequestFromHistory(string fallbackPrompt)
    {
        static string Render(IEnumerable<AIApiHelper.ChatHistoryItem> items)
        {
            return string.Join("\n", items
                .Where(m => (m.Role == "user" || m.Role == "assistant") && !string.IsNullOrWhiteSpace(m.Content))
                .Select(m => (m.Role == "user" ? "User: " : "Assistant: ") + m.Content.Trim()));
        }

        // The stored index is clamped to 0..Count, so a stale or negative index after history
        // trimming cannot throw in Take/Skip.
        int startIndex = Math.Min(Math.Max(_editWithAiAppliedIndex, 0), _editWithAiHistory.Count);
        List<AIApiHelper.ChatHistoryItem> previousMessages = _editWithAiHistory.Take(startIndex).ToList();
        // Only user and assistant lines with content survive Render. A tail made only of tool
        // entries yields an empty prompt and uses the fallback.
        string prompt = Render(_editWithAiHistory.Skip(startIndex).ToList());
        if (string.IsNullOrWhiteSpace(prompt))
        {
            prompt = fallbackPrompt;
        }

        string? previousContext = previousMessages.Count > 0 ? Render(previousMessages) : null;
        // The returned index is the full count, so everything up to now, including the fallback
        // case, is marked as applied.
        return (prompt, previousContext, _editWithAiHistory.Count);
    }
}
