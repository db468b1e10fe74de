/*
 * Drives the two AI chat popups of the main window. The create chat sends the conversation to the
 * chat API, runs each client action the backend asks for, and shows the final reply, either as a
 * plain answer or with Edit/Cancel buttons that start package generation. Generation snapshots the
 * open package's elements, resources and connections, runs a generate job under a progress runner,
 * and opens the resulting file as a new package with the user's Hub settings applied. Example
 * projects are opened the same way through a temporary file. The edit chat keeps its history,
 * session id and project id in window fields, resets that state when the project changes or the
 * chat is cleared, and turns element references in replies into designer navigation.
 */
using CefSharp;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Opc.Ua;
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.UI.Converters;
using Obdenix.Designer.UI.Dialogs;
using Obdenix.Designer.ViewModels;
using Obdenix.Designer.Views;
using Syncfusion.Windows.Edit;
using Syncfusion.Windows.PdfViewer;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Resources;
using System.Windows.Shell;
using System.Windows.Threading;
using Binding = System.Windows.Data.Binding;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using ContentControl = System.Windows.Controls.ContentControl;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using DialogResult = System.Windows.Forms.DialogResult;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Label = System.Windows.Controls.Label;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxResult = System.Windows.MessageBoxResult;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using MouseEventHandler = System.Windows.Input.MouseEventHandler;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using Path = System.IO.Path;
using ScrollViewer = System.Windows.Controls.ScrollViewer;
using System.Net.Http;
using System.Net.Http.Json;
using Obdenix.Designer.Controls;
using System.Windows.Shapes;
using MoonSharp.Interpreter.Loaders;
using static Obdenix.Designer.Controls.PbChatControl;
using static Obdenix.Designer.Helpers.AIApiHelper;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ObdenixWindow
    {
        /// <summary>
        /// Calls the chat API with the conversation, applies client_actions when intent is client_action, and updates the chat UI.
        /// </summary>
        private async Task RunCreateWithAIChatAsync()
        {
            // Stays null on every failure path, and the code after the try block uses that null to
            // choose the error branch instead of showing a reply.
            Obdenix.Designer.Helpers.AIApiHelper.CreateChatApiResponse chatResponse = null;
            // Holds the text shown in place of a reply when a call fails; if it stays null, the
            // generic resource message is used.
            string errorMessage = null;
            // Copy so we can append follow-up tool results without mutating UI history list before applying reply.
            var history = new List<Obdenix.Designer.Helpers.AIApiHelper.ChatHistoryItem>(_createWithAiHistory);

            try
            {
                // The ten-minute timeout applies to each request made with this client, including
                // every follow-up call in the action loop below.
                using (var httpClient = new HttpClient { Timeout = TimeSpan.FromMinutes(10) })
                {
                    // The hash is computed once and reused for the first request and every
                    // follow-up request in the loop.
                    var userHash = GPTHelper.CreateUserHash();
                    // Attachments from the chat control are sent only with this first request;
                    // follow-up calls in the loop omit them. ConfigureAwait(true) keeps the
                    // continuation on the UI thread, which the dispatcher calls and direct control
                    // access below depend on.
                    chatResponse = await Obdenix.Designer.Helpers.AIApiHelper.CreateChatAsync(httpClient, history, userHash, _createWithAiSessionId?.ToString(), CancellationToken.None, CreateWithAIChatControl.GetAttachments()).ConfigureAwait(true);
                    DumpChatResponseForDiagnostics("CreateChat", _createWithAiSessionId, chatResponse, history);

                    int actionsExecuted = 0;
                    // Loops while the backend asks for a client action, capped at 8 actions.
                    // Failing actions count too, so a run of them cannot loop forever.
                    while (chatResponse != null &&
                        string.Equals(chatResponse.Intent, "client_action", StringComparison.OrdinalIgnoreCase) &&
                        chatResponse.ClientAction != null &&
                        actionsExecuted < 8)
                    {
                        // A null reply becomes an empty string so that the history entry and the
                        // blank-text checks below never see null.
                        string actionReply = chatResponse.Reply ?? string.Empty;
                        // The assistant turn is recorded with its tool id, type and raw JSON
                        // parameters, so the matching tool result added after execution can be
                        // paired with it through the same ToolUseId.
                        history.Add(new Obdenix.Designer.Helpers.AIApiHelper.ChatHistoryItem
                        {
                            Role = "assistant",
                            Content = actionReply,
                            ToolUseId = chatResponse.ClientAction.Id,
                            ToolName = chatResponse.ClientAction.Type,
                            ToolInput = chatResponse.ClientAction.Params.GetRawText()
                        });
                        // Evaluated before switching to the dispatcher so the lambda only reads a
                        // captured flag.
                        bool isInteractiveAction = ClientActionExecutor.RequiresUserInteraction(chatResponse.ClientAction);
                        await Dispatcher.InvokeAsync(() =>
                        {
                            // Mirrors the same entry into the persistent list so both lists grow
                            // in step; the sync step after the loop relies on this and copies only
                            // entries beyond the persistent count.
                            _createWithAiHistory.Add(new Obdenix.Designer.Helpers.AIApiHelper.ChatHistoryItem
                            {
                                Role = "assistant",
                                Content = actionReply,
                                ToolUseId = chatResponse.ClientAction.Id,
                                ToolName = chatResponse.ClientAction.Type,
                                ToolInput = chatResponse.ClientAction.Params.GetRawText()
                            });
                            // Interactive actions swap the chat for the action bar so the user can
                            // work in the window while the action waits for input.
                            if (isInteractiveAction)
                            {
                                if (BackStage?.IsVisible == true)
                                {
                                    HideBackStage();
                                }
                                // When the backend gave no text, a localized thinking message
                                // fills the bar so it is never blank.
                                PeakbotActionBarText = string.IsNullOrWhiteSpace(actionReply)
                                    ? ResourcesHelper.GetValue("EditWithAI_Thinking")
                                    : actionReply;
                                IsPeakbotActionBarVisible = true;
                                CreateWithAIChatControl.Visibility = Visibility.Collapsed;
                                // This return leaves only the dispatcher lambda, not the method:
                                // the action still runs below, and the loading indicator is not
                                // switched on for interactive actions.
                                return;
                            }

                            // For non-interactive actions, any text the backend sent alongside the
                            // action is shown as its own assistant bubble before the action runs.
                            if (!string.IsNullOrWhiteSpace(actionReply))
                            {
                                CreateWithAIChatControl.ChatMessages.Add(new PbChatControl.ChatMessage
                                {
                                    Role = ChatRole.Assistant,
                                    Text = actionReply
                                });
                                CreateWithAIChatControl.ChatBody.ScrollIntoView();
                            }
                            CreateWithAIChatControl.AnswerIsLoading = true;
                        });
                        // Yielding at Render priority lets the bar or bubble set above be drawn
                        // before the action starts, which may take a while.
                        await Dispatcher.Yield(DispatcherPriority.Render);

                        // The result is recorded whatever it contains; its ContentJson becomes the
                        // tool message sent back to the backend.
                        var execResult = await ClientActionExecutor.ExecuteAsync(chatResponse.ClientAction, CancellationToken.None).ConfigureAwait(true);
                        // The tool entry reuses the action id, so the backend can match this
                        // result to the assistant turn recorded above.
                        history.Add(new Obdenix.Designer.Helpers.AIApiHelper.ChatHistoryItem
                        {
                            Role = "tool",
                            Content = execResult.ContentJson,
                            ToolUseId = chatResponse.ClientAction.Id
                        });
                        // Restores the normal chat view after the action and keeps the loading
                        // indicator on while the follow-up request is pending.
                        await Dispatcher.InvokeAsync(() =>
                        {
                            _createWithAiHistory.Add(new Obdenix.Designer.Helpers.AIApiHelper.ChatHistoryItem
                            {
                                Role = "tool",
                                Content = execResult.ContentJson,
                                ToolUseId = chatResponse.ClientAction.Id
                            });
                            IsPeakbotActionBarVisible = false;
                            PeakbotActionBarText = null;
                            CreateWithAIChatControl.Visibility = Visibility.Visible;
                            CreateWithAIChatControl.AnswerIsLoading = true;
                        });

                        // Error results still go into the history and are sent back, and they
                        // count toward the 8-action cap like any other.
                        actionsExecuted++;

                        // Ask backend to continue from latest tool result (e.g. query data just arrived).
                        try
                        {
                            // Sends the extended working history, now ending with the tool result,
                            // so the backend can continue; the loop condition then checks whether
                            // it asks for another action.
                            chatResponse = await Obdenix.Designer.Helpers.AIApiHelper.CreateChatAsync(httpClient, history, userHash, _createWithAiSessionId?.ToString(), CancellationToken.None).ConfigureAwait(true);
                            DumpChatResponseForDiagnostics("CreateChat-loop", _createWithAiSessionId, chatResponse, history);
                        }
                        catch (Exception ex)
                        {
                            // Keep partially applied package changes and surface the error clearly.
                            chatResponse = null;
                            // A failed follow-up ends the loop with a null response, which leads
                            // to the error branch after the try block while keeping the entries
                            // already added to the persistent history.
                            errorMessage = string.IsNullOrEmpty(ex.Message) ? ResourcesHelper.GetValue("PbChartControl_ErrorMessage") : ex.Message;
                            break;
                        }
                    }
                }
            }
            catch (MessageException mex)
            {
                // A MessageException supplies its own message, which is shown as it stands.
                chatResponse = null;
                errorMessage = mex.Message;
            }
            catch (Exception ex)
            {
                chatResponse = null;
                // Any other exception uses its message, or the generic localized error text when
                // the message is empty.
                errorMessage = string.IsNullOrEmpty(ex.Message) ? ResourcesHelper.GetValue("PbChartControl_ErrorMessage") : ex.Message;
            }

            // Runs on both success and failure, so the loading indicator and action bar never stay
            // on after the method ends.
            await Dispatcher.InvokeAsync(() =>
            {
                CreateWithAIChatControl.AnswerIsLoading = false;
                IsPeakbotActionBarVisible = false;
                PeakbotActionBarText = null;
                CreateWithAIChatControl.Visibility = Visibility.Visible;
            });

            // Error branch: the chat shows the error in place of the last assistant bubble, and
            // focus returns to the input box.
            if (chatResponse == null)
            {
                // Remove the last user message on error.
                if (_createWithAiHistory.Count > 0 && _createWithAiHistory[_createWithAiHistory.Count - 1].Role == "user")
                {
                    // The user entry is removed only while it is still the last entry; if action
                    // turns were appended after it, the persistent history is left as is.
                    _createWithAiHistory.RemoveAt(_createWithAiHistory.Count - 1);
                }
                // The first ReplaceLast overload is used here, so the error text gets no
                // quick-reply buttons.
                ReplaceLastAssistantMessageInCreateChat(errorMessage ?? ResourcesHelper.GetValue("PbChartControl_ErrorMessage"));
                FocusCreateWithAIChatTextBox();
                return;
            }

            // Sync working history back into persistent history before applying the final assistant reply.
            if (history.Count > _createWithAiHistory.Count)
            {
                // Copies only the tail the persistent list lacks. For example, with 4 persistent
                // entries and 6 working entries, indices 4 and 5 are appended; when the loop
                // already mirrored every entry, both counts match and nothing is copied.
                for (int i = _createWithAiHistory.Count; i < history.Count; i++)
                    _createWithAiHistory.Add(history[i]);
            }

            // A blank reply is stored and shown as "..." so the chat never shows an empty bubble.
            var replyText = string.IsNullOrWhiteSpace(chatResponse.Reply) ? "..." : chatResponse.Reply;
            _createWithAiHistory.Add(new Obdenix.Designer.Helpers.AIApiHelper.ChatHistoryItem { Role = "assistant", Content = replyText });

            // When intent is create, show the reply with Edit/Cancel; otherwise show reply with optional quick-reply buttons.
            if (string.Equals(chatResponse.Intent, "create", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(chatResponse.CreatePrompt))
            {
                // The confirm buttons appear only when the intent is create and a non-blank create
                // prompt came back; a create intent without a prompt falls through to the plain
                // reply.
                ReplaceLastAssistantMessageInCreateChatWithConfirm(replyText, chatResponse.CreatePrompt);
            }
            else
            {
                // Suggested replies from the backend become quick-reply buttons on the new bubble
                // when there are any.
                ReplaceLastAssistantMessageInCreateChat(replyText, chatResponse.SuggestedReplies);
            }
            FocusCreateWithAIChatTextBox();
        }

        /// <summary>
        /// Replaces the trailing assistant bubble, such as a loading placeholder, with the final
        /// text, or appends a new bubble when the last message came from the user. With an empty
        /// message list nothing is shown.
        /// </summary>
        private void ReplaceLastAssistantMessageInCreateChat(string text, IReadOnlyList<string> suggestedReplies = null)
        {
            var messages = CreateWithAIChatControl.ChatMessages;
            if (messages.Count == 0) return;
            var newMessage = new PbChatControl.ChatMessage
            {
                Role = ChatRole.Assistant,
                Text = text
            };
            // Quick replies are attached before the message is placed in the list, so the bubble
            // appears together with its buttons.
            AttachQuickReplies(newMessage, suggestedReplies, CreateWithAIChatControl);
            if (messages[messages.Count - 1].Role != ChatRole.Assistant)
            {
                messages.Add(newMessage);
            }
            else
            {
                messages[messages.Count - 1] = newMessage;
            }
            CreateWithAIChatControl.ChatBody.ScrollIntoView();
        }

        /// <summary>
        /// Shows the reply with Edit/Cancel: Edit triggers create with _createWithAiTheme/Width/Height, Cancel only hides the buttons.
        /// </summary>
        private void ReplaceLastAssistantMessageInCreateChatWithConfirm(string text, string createPrompt)
        {
            // Builds a bubble with localized Edit/Cancel labels; both commands hide the buttons
            // first, so each confirm can be used only once.
            var confirmMessage = new PbChatControl.ChatMessage
            {
                Role = ChatRole.Assistant,
                Text = text,
                ConfirmEditLabel = ResourcesHelper.GetValue("CreateWithAI_ConfirmCreate"),
                CancelEditLabel = ResourcesHelper.GetValue("CreateWithAI_CancelCreate"),
            };
            // Edit collapses the chat and starts generation with the stored create prompt and the
            // theme and size values held in the window fields at click time.
            confirmMessage.ConfirmEditCommand = new RelayCommand(_ =>
            {
                confirmMessage.ShowEditConfirm = false;
                // TryRunWithDispatcher runs the async generation from a synchronous command
                // handler.
                this.TryRunWithDispatcher(async () =>
                {
                    CreateWithAIChatControl.Visibility = Visibility.Collapsed;
                    await RunCreateWithAIGenerateAsync(createPrompt, _createWithAiTheme, _createWithAiWidth, _createWithAiHeight).ConfigureAwait(true);
                });
            });
            confirmMessage.CancelEditCommand = new RelayCommand(_ =>
            {
                confirmMessage.ShowEditConfirm = false;
            });
            confirmMessage.ShowEditConfirm = true;
            var messages = CreateWithAIChatControl.ChatMessages;
            // Unlike the plain replace method, this one does not return early on an empty list: it
            // appends the bubble when there is no trailing assistant message.
            if (messages.Count > 0 && messages[messages.Count - 1].Role == ChatRole.Assistant)
            {
                messages[messages.Count - 1] = confirmMessage;
            }
            else
            {
                messages.Add(confirmMessage);
            }
            CreateWithAIChatControl.ChatBody.ScrollIntoView();
        }

        /// <summary>
        /// Focus is set at Input priority, so it happens after pending layout and rendering, once
        /// the reply and buttons are in place.
        /// </summary>
        private void FocusCreateWithAIChatTextBox()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The popup child is focused first so that keyboard focus can move into its text
                // box.
                CreateWithAIChatPopup.Child?.Focus();
                System.Windows.Input.Keyboard.Focus(CreateWithAIChatControl.ChatTextBox);
            }), DispatcherPriority.Input);
        }

        /// <summary>
        /// Copies all files of the current package's System folder into the downloaded package file,
        /// replacing entries with the same name.
        /// </summary>
        private static void CopySystemFilesFromCurrentPackageInto(string downloadedPbmxPath, Action<string> log)
        {
            // Every failure is reported through the optional log callback and swallowed, so the
            // caller continues whether or not the copy succeeded.
            try
            {
                // Without an extracted package folder there is nothing to copy, and the archive is
                // left untouched.
                string tempRoot = Current?.ViewModel?.TempPackageFolderPath;
                if (string.IsNullOrEmpty(tempRoot)) return;
                string systemDir = Path.Combine(tempRoot, "System");
                if (!Directory.Exists(systemDir)) return;
                // Subfolders are included, so nested System files are copied as well.
                var files = Directory.GetFiles(systemDir, "*", SearchOption.AllDirectories);
                if (files.Length == 0) return;
                using (var zip = ZipFile.Open(downloadedPbmxPath, ZipArchiveMode.Update))
                {
                    int copied = 0;
                    foreach (string localFull in files)
                    {
                        // Entry names are taken relative to the package root and use forward
                        // slashes. For example, root\System\cfg\a.json becomes the entry
                        // System/cfg/a.json.
                        string rel = Path.GetRelativePath(tempRoot, localFull).Replace('\\', '/');
                        // Replace an existing entry (if any) with the same name.
                        zip.GetEntry(rel)?.Delete();
                        // The entry is deleted and created again instead of being overwritten in
                        // place, so a longer old entry cannot leave stale bytes behind.
                        var entry = zip.CreateEntry(rel, CompressionLevel.Optimal);
                        using var src = File.OpenRead(localFull);
                        using var dst = entry.Open();
                        src.CopyTo(dst);
                        copied++;
                    }
                    if (copied > 0 && log != null)
                        log($"Lokale System-Dateien ({copied}) ins generierte PBMX injiziert.");
                }
            }
            catch (Exception ex)
            {
                log?.Invoke("Konnte System-Dateien nicht ins generierte PBMX kopieren: " + ex.Message);
            }
        }

        /// <summary>
        /// Copies the given archive-relative files from the extracted current package into the
        /// downloaded package, replacing entries with the same name. A null or empty list returns
        /// before the archive is opened.
        /// </summary>
        private static void CopyResourceFilesFromCurrentPackageInto(string downloadedPbmxPath, IReadOnlyList<string> archiveRelativePaths, Action<string> log)
        {
            if (archiveRelativePaths == null || archiveRelativePaths.Count == 0) return;
            try
            {
                string tempRoot = Current?.ViewModel?.TempPackageFolderPath;
                if (string.IsNullOrEmpty(tempRoot)) return;
                using (var zip = ZipFile.Open(downloadedPbmxPath, ZipArchiveMode.Update))
                {
                    int copied = 0;
                    // Distinct keeps a path that is listed twice from being written twice.
                    foreach (string rel in archiveRelativePaths.Distinct())
                    {
                        // Archive paths use forward slashes and are converted to the local
                        // separator only to find the file on disk; the entry name keeps the
                        // original form.
                        string localFull = Path.Combine(tempRoot, rel.Replace('/', Path.DirectorySeparatorChar));
                        // Files that do not exist locally are skipped without a log message, and
                        // only copied files are counted.
                        if (!File.Exists(localFull)) continue;
                        zip.GetEntry(rel)?.Delete();
                        var entry = zip.CreateEntry(rel, CompressionLevel.Optimal);
                        using var src = File.OpenRead(localFull);
                        using var dst = entry.Open();
                        src.CopyTo(dst);
                        copied++;
                    }
                    if (copied > 0 && log != null)
                        log($"Lokale Resource-Dateien ({copied}) ins generierte PBMX injiziert.");
                }
            }
            catch (Exception ex)
            {
                log?.Invoke("Konnte Resource-Dateien nicht ins generierte PBMX kopieren: " + ex.Message);
            }
        }

        /// <summary>
        /// Generates a new package from the confirmed prompt. It snapshots the open project, hands
        /// the snapshot and the attachments to the generate job under a progress runner, and opens
        /// the resulting file as a new package.
        /// </summary>
        private async Task RunCreateWithAIGenerateAsync(string prompt, string theme, int width, int height)
        {
            string generatedFilePath = null;
            string tempFilePath = null;
            string finalCompileErrors = null;
            // Captured so the job running inside TaskRunner can reach the UI thread.
            var dispatcher = Dispatcher;

            // Snapshot the current project state before generating.
            var preExistingElements = new List<string>();
            // Map of connection id -> serialized connection.
            var preExistingConnections = new Dictionary<string, string>();
            // Serialized resources and their archive paths inside the package.
            var preExistingResources = new List<string>();
            var preExistingResourceFiles = new List<string>();
            // The snapshot is best effort: an item that fails to serialize is skipped, and an
            // unexpected failure of the whole step leaves the lists partly filled instead of
            // stopping generation.
            try
            {
                var pkg = ViewModel?.Package;
                if (pkg?.Data?.Elements != null)
                {
                    // Only ListElementInfo elements are serialized into the element snapshot.
                    foreach (var el in pkg.Data.Elements.OfType<ListElementInfo>())
                    {
                        try { preExistingElements.Add(JsonHelper.SerializeObject(el)); }
                        catch { }
                    }
                    // Collect each referenced resource only once.
                    var existingResIds = new HashSet<string>(StringComparer.Ordinal);
                    foreach (var re in pkg.Data.Elements.OfType<ResourceBasedReloadableListElementInfo>())
                    {
                        var res = re.Resource;
                        if (res == null) continue;
                        // Resources without an ID, and IDs already seen, are skipped, so a
                        // resource shared by several elements is sent once.
                        if (string.IsNullOrEmpty(res.ID) || !existingResIds.Add(res.ID)) continue;
                        try
                        {
                            preExistingResources.Add(JsonHelper.SerializeObject(res));
                        }
                        catch { continue; }
                        if (!string.IsNullOrEmpty(res.Path))
                        {
                            // Stored as an archive path under Resources with forward slashes and
                            // no leading slash. For example, "\img\logo.png" becomes
                            // "Resources/img/logo.png".
                            preExistingResourceFiles.Add("Resources/" + res.Path.Replace('\\', '/').TrimStart('/'));
                        }
                    }
                }
                if (pkg?.Connections != null)
                {
                    foreach (var conn in pkg.Connections)
                    {
                        if (string.IsNullOrEmpty(conn?.Id)) continue;
                        // Keyed by connection id, so a later connection with the same id
                        // overwrites an earlier one.
                        try { preExistingConnections[conn.Id] = JsonHelper.SerializeObject(conn); }
                        catch { }
                    }
                }
            }
            catch { }

            // The attachments are copied into DTOs before the control is cleared, because
            // ClearAttachments empties what GetAttachments returns.
            List<GenerateAttachmentDto> attachments = CreateWithAIChatControl.GetAttachments()
                .Select(a => new GenerateAttachmentDto
                {
                    FileName = a.FileName,
                    Base64Data = a.Base64Data,
                    ContentType = a.ContentType
                })
                .ToList();
            CreateWithAIChatControl.ClearAttachments();

            TaskRunnerResult result = await TaskRunner.RunAsync(
                this,
                new TaskRunnerSettings(ResourcesHelper.GetValue("CreateWithAIDialog_Generating"), null, 0),
                async (progress, cancellationToken) =>
                {
                    // Backend "generate" flow: the job gets the prompt, theme, size, attachments
                    // and what the current project already holds; the generated PBMX comes back
                    // merged with the current package's System and resource files and compiled.
                    FixLoopResult fixResult = await RunAiGenerateJobAsync(prompt, theme, width, height,
                        preExistingElements, preExistingConnections, preExistingResources, attachments,
                        dispatcher, preExistingResourceFiles, progress, cancellationToken).ConfigureAwait(true);
                    // The job writes its results into captured locals, which are read after the
                    // runner returns.
                    finalCompileErrors = fixResult.FinalErrorsJson;
                    tempFilePath = fixResult.Path;
                    generatedFilePath = tempFilePath;
                }).ConfigureAwait(true);

            // Reset here so the package opens only when the success callback passed to Handle sets
            // the path again, not merely because the job assigned it.
            generatedFilePath = null;
            result.Handle(() =>
            {
                // An empty path from the job leaves generatedFilePath null, and no package is
                // opened.
                if (!string.IsNullOrEmpty(tempFilePath))
                {
                    generatedFilePath = tempFilePath;
                }
            },
            true, true, true, false, "", "", null);

            if (generatedFilePath != null)
            {
                // Hub temp files are saved before the current package is replaced by the generated
                // one.
                SaveTempFilesToHub();
                // The Hub settings, the backstage and the compile-error bubble are handled only
                // when the new package was actually created.
                if (await ViewModel.CreateNewPackageAsync(generatedFilePath).ConfigureAwait(true))
                {
                    ApplyUserHubInfoToPackage();
                    HideBackStage();
                    // Show compile errors from the generate response (if any) as a normal chat bubble.
                    if (!string.IsNullOrWhiteSpace(finalCompileErrors))
                    {
                        // The raw error JSON is formatted into readable text and replaces the last
                        // assistant bubble of the create chat.
                        string text = FormatCompileErrorsForChat(finalCompileErrors);
                        ReplaceLastAssistantMessageInCreateChat(text);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the example gallery and opens the chosen example as a project.
        /// </summary>
        private void OnCreateWithAIShowExampleClick(object sender, RoutedEventArgs e)
        {
            this.TryRunWithDispatcher(async () =>
            {
                // Examples are loaded lazily on the first click and cached in the field; a null
                // load is retried on the next click.
                if (_aiExamples == null)
                {
                    _aiExamples = LoadAIExamplesWithImages();
                }
                // With no examples available the click does nothing.
                if (_aiExamples == null || _aiExamples.Count == 0)
                {
                    return;
                }

                var dlg = new AIExampleDialog(_aiExamples.Select(x => new AIExampleDialog.ExampleItem
                {
                    Number = x.Number,
                    Prompt = x.Prompt,
                    Image = x.Image
                }).ToList())
                {
                    Owner = this
                };

                // Only a confirmed dialog opens an example, using the number of the example the
                // dialog currently shows.
                if (dlg.ShowDialog() == true)
                {
                    await OpenAIExampleProjectAsync(dlg.CurrentExample.Number);
                }
            });
        }

        /// <summary>
        /// Opens a bundled example by number: the user confirms discarding changes, the bytes are
        /// written to a temp file, and that file is opened as a new package and previewed.
        /// </summary>
        private async Task OpenAIExampleProjectAsync(int exampleNumber)
        {
            // If the user declines to discard the changes, the current package stays open.
            if (!await ConfirmIfCurrentPackageHasChangedAsync())
            {
                return;
            }

            // No bytes for the number means nothing is opened and no temp file is written.
            var pbmxBytes = TryLoadAIExamplePbmx(exampleNumber);
            if (pbmxBytes == null)
            {
                return;
            }

            // The number is padded to two digits and a timestamp is added, so example 3 gives
            // AI_Example_03_<yyyyMMdd_HHmmss>.pbmx and repeated opens do not share a file name.
            string temp = Path.Combine(
                Path.GetTempPath(),
                $"AI_Example_{exampleNumber:D2}_{DateTime.Now:yyyyMMdd_HHmmss}.pbmx");
            File.WriteAllBytes(temp, pbmxBytes);

            SaveTempFilesToHub();

            if (await ViewModel.CreateNewPackageAsync(temp).ConfigureAwait(true))
            {
                ApplyUserHubInfoToPackage();
                HideBackStage();
                // The preview starts only after the package opened and the Hub settings were
                // applied.
                await StartPreviewAsync(true);
            }

        }


        /// <summary>
        /// Copies the Hub connection from the user's Settings into the current package so preview/export
        /// uses the user's Hub instead of the one from the opened package.
        /// </summary>
        private void ApplyUserHubInfoToPackage()
        {
            // Nothing is copied when the settings have no Hub URL, so the package keeps its own
            // Hub settings in that case.
            var hubInfo = ViewModel.ObdenixHubInfo;
            if (hubInfo == null || string.IsNullOrEmpty(hubInfo.HubUrl)) return;
            var pkg = ViewModel.Package;
            if (pkg == null) return;
            // A clone is stored, so later edits to the package's Hub info do not change the user's
            // settings object.
            pkg.ObdenixHubInfo = (ObdenixHubInfo)hubInfo.Clone();
        }

        private void OnCreateWithAIPromptTextChanged(object sender, TextChangedEventArgs e)
        {
            // The watermark shows only while the prompt box is empty.
            CreateWithAIWatermark.Visibility = string.IsNullOrEmpty(CreateWithAIPromptTextBox.Text)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        private void OnEditWithAIClick(object sender, MouseButtonEventArgs e)
        {
            this.TryRun(() =>
            {
                // Checked before toggling, so the chat never opens with another project's
                // conversation.
                ClearEditWithAIChatIfProjectChanged();
                EditWithAIChatControl.ChatToggle();
            });
        }

        /// <summary>
        /// Clears the Edit-with-AI chat if the open project has changed since the last open, so the conversation stays per-project.
        /// </summary>
        private void ClearEditWithAIChatIfProjectChanged()
        {
            // A package without a manifest yields a null id, which counts as a different project
            // from any stored non-null id.
            var currentProjectId = ViewModel.Package?.Manifest?.ID;
            // On the first open the stored id is null, so nothing is cleared and the current id is
            // only recorded.
            if (_editWithAiProjectId != null && _editWithAiProjectId != currentProjectId)
            {
                EditWithAIChatControl.ClearChat();
                _editWithAiInitPrompted = false;
                _editWithAiSessionId = null;
            }
            // The id is recorded on every call, so the next comparison is made against the project
            // seen now.
            _editWithAiProjectId = currentProjectId;
        }

        private void OnEditWithAIChatCleared()
        {
            // Resets the history and the applied index to zero, and records the current project,
            // so the next request starts a new session with a new id.
            _editWithAiHistory.Clear();
            _editWithAiAppliedIndex = 0;
            _editWithAiProjectId = ViewModel.Package?.Manifest?.ID;
            _editWithAiInitPrompted = false;
            _editWithAiSessionId = null;
        }

        private void OnEditWithAIPopupOpened(object sender, EventArgs e)
        {
            this.TryRun(() =>
            {
                // Reposition so the popup is above the main window in Z-order (reopen may reuse a popup below).
                MakeChatPopupFollowOwnerZOrder(EditWithAIChatControl);
                // The example prompts are set again on every open from localized resources.
                EditWithAIChatControl.ExamplePrompts = new List<string>
                {
                    ResourcesHelper.GetValue("PbChatControl_EditWithAIExample1"),
                    ResourcesHelper.GetValue("PbChatControl_EditWithAIExample2"),
                    ResourcesHelper.GetValue("PbChatControl_EditWithAIExample3")
                };
                // Move focus into the chat text box once the popup is shown.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    EditWithAIPopup.Child?.Focus();
                    System.Windows.Input.Keyboard.Focus(EditWithAIChatControl.ChatTextBox);
                    // Aligned in the same deferred call, after layout, because ActualWidth is zero
                    // until the control has been measured.
                    AlignEditChatBeakToPeakbotIcon();
                }), DispatcherPriority.Input);
            });
        }

        /// <summary>
        /// Runs when the window moves; the open chat popups and the beak position are refreshed.
        /// </summary>
        private void OnWindowMovedRepositionChatPopups(object sender, EventArgs e)
        {
            RepositionChatPopup(EditWithAIPopup);
            RepositionChatPopup(CreateWithAIChatPopup);
            AlignEditChatBeakToPeakbotIcon();
        }

        private static void RepositionChatPopup(Popup popup)
        {
            // Closed popups are skipped, because they are placed again when they open.
            if (popup == null || !popup.IsOpen) return;
            double h = popup.HorizontalOffset;
            // Moving the offset by one and back makes WPF place the popup again relative to its
            // target without changing the final position.
            popup.HorizontalOffset = h + 1;
            popup.HorizontalOffset = h;
        }

        /// <summary>
        /// Move chat card so its beak aims at Peakbot icon center (screen X).
        /// </summary>
        private void AlignEditChatBeakToPeakbotIcon()
        {
            // Coordinate conversion can throw when a visual is not connected to a presentation
            // source; the exception is swallowed and the beak keeps its last position.
            try
            {
                if (!EditWithAIPopup.IsOpen) return;
                if (EditWithAIChatControl.ActualWidth <= 0) return;
                // Takes the top-center of the icon in screen coordinates. For a 32-pixel-wide icon
                // that is the local point (16, 0).
                var imgCenter = EditWithAIImage.PointToScreen(new Point(EditWithAIImage.ActualWidth / 2, 0));
                // Converts that screen point into the chat control's space. For example, an icon
                // center at screen x 640 over a control whose left edge is at 500 gives 140 as the
                // beak offset, before any DPI scaling.
                var pLocal = EditWithAIChatControl.PointFromScreen(imgCenter);
                EditWithAIChatControl.SetBeakOffset(pLocal.X);
            }
            catch { }
        }

        private void OnEditWithAIElementReferenceClicked(string elementType, string elementId)
        {
            this.TryRun(() =>
            {
                var package = ViewModel.Package;
                if (package == null) return;
                // Element references in the Peakbot answer open the matching element in the designer.
                switch (elementType)
                {
                    case "Control":
                        NavigateToControl(package, elementId);
                        break;
                    case "DataSource":
                        var dataItem = GetDataItem(elementId);
                        if (dataItem != null) EditData(dataItem);
                        break;
                    case "Variable":
                        var varItem = GetVariableItem(elementId);
                        if (varItem != null) EditData(varItem);
                        break;
                    case "Dataflow":
                        if (GetQueryItem(elementId) is TreeViewNodeItem queryItem)
                        {
                            EditQuery(queryItem);
                        }
                        break;
                    case "Script":
                        if (GetScriptItem(elementId) is TreeViewLeafItem scriptItem)
                            EditScript(scriptItem);
                        break;
                    case "Flow":
                        // Open the Manage Flows dialog with the referenced flow.
                        var flow = package.Flows.FirstOrDefault(f => f.Name == elementId);
                        if (flow != null)
                        {
                            var manageFlows = new ManageFlowsDialog(package.Flows, flow) { Owner = this };
                            // The package's flows are replaced with the edited list only when the
                            // dialog is confirmed.
                            if (manageFlows.ShowDialog() == true)
                            {
                                package.Flows = manageFlows.Flows;
                            }
                        }
                        break;
                    case "Screen":
                        // Screens are matched by Title, so the first screen with that title opens.
                        var screen = package.Screens.FirstOrDefault(s => s.Title == elementId);
                        if (screen != null) SetDesignerScreen(screen);
                        break;
                    case "Resource":
                        if (GetResourceItem(elementId) is TreeViewLeafItem resource) ExecuteCommand(ViewModel?.ViewResourceCommand, resource);
                        break;
                }
            });
        }

        /// <summary>
        /// Searches the screens in order, switches the designer to the first screen holding a
        /// control with the given id, and selects that control; if no screen holds it, nothing
        /// changes.
        /// </summary>
        private void NavigateToControl(PackageInfo package, string controlId)
        {
            foreach (var screen in package.Screens)
            {
                var control = screen.Controls.FirstOrDefault(c => c.ID == controlId);
                if (control != null)
                {
                    // The screen is switched only when the control lies on a screen other than the
                    // current one; otherwise only the selection changes.
                    if (package.Screens[ViewModel.CurrentScreenIndex] != screen)
                    {
                        // Clears the highlight and collapses the old screen node before switching,
                        // so only the new screen's node is expanded and highlighted.
                        GetScreenRoot().Unhighlight();
                        Designer.GetCurrentScreenNode().IsExpanded = false;
                        SetDesignerScreen(screen);

                        var screenNode = Designer.GetCurrentScreenNode();
                        screenNode.IsExpanded = true;
                        if (!screenNode.IsHighlighted)
                        {
                            screenNode.IsHighlighted = true;
                        }
                    }
                    // SelectOnly replaces the current selection with this one control.
                    Designer.SelectOnly(control);
                    return;
                }
            }
        }

        private void OnEditWithAIRequestSent(string prompt)
        {
            this.TryRunWithDispatcher(async () =>
            {
                var package = ViewModel.Package;
                // Without an open project the loading indicator stops and a localized notice
                // replaces the last assistant bubble.
                if (package == null)
                {
                    EditWithAIChatControl.AnswerIsLoading = false;
                    ReplaceLastAssistantMessage(ResourcesHelper.GetValue("EditWithAI_NoProject"));
                    return;
                }

                // Remove the confirm UI (Update / delete project) from any previous message before sending a new request.
                foreach (var msg in EditWithAIChatControl.ChatMessages)
                {
                    // Afterwards, confirm buttons can appear at most on the reply to this new
                    // request.
                    if (msg.ShowEditConfirm)
                    {
                        msg.ShowEditConfirm = false;
                    }
                }

                // The session id is created on the first request and reused until a clear or a
                // project change resets it to null.
                var sessionId = _editWithAiSessionId ?? (_editWithAiSessionId = Guid.NewGuid());
                // The user's prompt is added to the edit history before the chat call is made.
                _editWithAiHistory.Add(new Obdenix.Designer.Helpers.AIApiHelper.ChatHistoryItem
                {
                    Role = "user",
                    Content = prompt
                });

                await RunEditWithAIChatAsync(package).ConfigureAwait(true);
            });
        }
    }
}
