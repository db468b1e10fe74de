// ReSharper disable AccessToModifiedClosure

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Parsing.LLParser;
using ActiproSoftware.Text.Utility;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using Microsoft.Win32;
using Obdenix.BuildingBlocks;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.SyntaxEditor;
using Obdenix.Designer.SyntaxEditor.Debugger;
using Obdenix.Designer.Views;
using Obdenix.Localization;
using static Obdenix.Resources;
using Timer = System.Timers.Timer;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for EditScriptDataUserControl.xaml
    /// </summary>
    public partial class EditScriptDataUserControl : UserControl, IScriptEditorControl
    {
        /// <summary>
        /// Upper bound on how often LoadBlocksIntoWorkspaceFromCurrentScript re-queues itself while
        /// the blocks workspace has no surface yet. Once the limit is reached, further calls return
        /// without loading and without a message.
        /// </summary>
        private const int MaxBlocksLoadAttempts = 5;        // Maximale Anzahl erneuter Versuche
        /// <summary>
        /// Counts the re-queued load attempts. It is reset to zero as soon as a workspace surface
        /// is found, so the next script load gets the full retry budget again.
        /// </summary>
        private int _pendingBlocksLoadAttempts;      // Anzahl der bisherigen Versuche
        #region Fields

        #region FieldsFromConstructor
        /// <summary>
        /// Reference to the header object that Refresh itself placed into HeaderContent: the
        /// refresh checkbox, timer or function header. Refresh clears HeaderContent only while it
        /// still equals this reference, so a header assigned from outside the control survives a
        /// refresh.
        /// </summary>
        private object? _refreshOwnedHeader;
        /// <summary>
        /// Token ids at the caret that stop the completion list from opening, checked by
        /// CanShowCompletionList. The list is filled at the end of the constructor's TryRun block,
        /// so it is only set once construction reaches that point.
        /// </summary>
        private List<int> _forbiddenTokensForIntellisenseActivation;
        /// <summary>
        /// Passed to ScriptInfo.CanUseBlocks and AllowBlocks to decide the editor mode, and handed
        /// to snippets and validation. The Dataflow value makes a blocks script without a stored
        /// definition start from a predefined return block.
        /// </summary>
        private LuaSnippetsAdditionalDataTypes _additionalDataType;
        private object? _additionalData;
        #endregion

        /// <summary>
        /// Characters that split the text before the caret into separate expressions.
        /// ShowCompletionList keeps only the last piece and counts its dots. Example: "x = foo.bar"
        /// with the caret at the end gives "foo.bar", which is layer 1.
        /// </summary>
        private readonly char[] _pathSeperators = { ' ', ',', '(', ')', '=', '\n', '\r', '\t' };

        #region Fields
        /// <summary>
        /// Set in OnLoaded. Until then Refresh does not load blocks into the workspace, and the
        /// block and script mode buttons ignore clicks.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Re-entrancy guard for SetBlockModeSwitch. Refresh sets it around its own call, so that
        /// refreshing the view never performs a real mode switch.
        /// </summary>
        private bool _blockModeUpdateInProgress;
        /// <summary>
        /// True when the control edits a single script with no explorer tree and no tab bar. It
        /// routes ChangeScript to the legacy path, hides the explorer column and skips persisting
        /// tabs and layout settings on close.
        /// </summary>
        private bool _oneScriptMode;
        /// <summary>
        /// Mock type for an event script's parameter, looked up by Refresh in KnownMockTypes. It is
        /// handed to the snippets and to script validation.
        /// </summary>
        private Type? _mockType;

        private ObservableCollection<SnippetNodeItem>? _codeSnippetsCollection;
        private SyntaxEditorSearchViewDialog? _syntaxEditorSearchViewDialog;

        /// <summary>
        /// Clone of the activation script taken when it is shown. Save compares the script text
        /// with it to decide whether to raise a design property change carrying the old and new
        /// value, then takes a new clone.
        /// </summary>
        private ScriptInfo? _oldActivationScript;
        /// <summary>
        /// Snapshot of the owning control's event collection taken in Refresh. Save uses it as the
        /// old value of an undo action when the collection has changed, then replaces it with a
        /// fresh clone.
        /// </summary>
        private EventScriptInfoCollection<ControlEventScriptInfo>? _oldControlEventScripts;
        /// <summary>
        /// When true, the next Refresh clears and rebuilds the completion items of _session. It is
        /// set before every script or mode change and cleared once the items have been rebuilt.
        /// </summary>
        private bool _addItemsToCompletion = true;
        /// <summary>
        /// Set while RestoreTabState loads a tab. It suppresses SaveCurrentTabState and the per-tab
        /// IsModified updates, so half-restored editor content is not written back into a tab.
        /// </summary>
        private bool _tabSwitchInProgress;
        #endregion

        #region Services
        /// <summary>
        /// Completion popup state for the Lua editor. A fresh instance replaces it on a mode
        /// switch, script change or when the last tab closes, so items from the previous script do
        /// not carry over.
        /// </summary>
        private SimpleCompletionSession? _session = new(null);
        private readonly SnippetsCollection _snippets = new();
        private readonly DebuggerContext _debuggerContext = new();
        private readonly ScriptTabManager _tabManager = new();
        private InfoObject? _infoObject;
        /// <summary>
        /// Blocks XML captured when a chat request is sent in append mode. ProcessGpt splices it
        /// into the AI result so the existing blocks stay in the workspace. An empty string means
        /// the AI result replaces the workspace.
        /// </summary>
        private string? _existingBlocks;

        private bool _isDebugProcess;
        private bool _canScriptDebug;

        private TcpClient? _tcpDebuggerClent;
        private StreamWriter? _tcpClentStreamWriter;
        private Func<bool>? _validateAction;

        /// <summary>
        /// Set when the schedule dialog returned JSON that differs from the JSON stored on the
        /// timer script. It makes HasChangesInternal report a change and makes Save write
        /// _scheduleDataJson to the script.
        /// </summary>
        private bool _timerScheduleChanged;
        /// <summary>
        /// Pending schedule JSON for the timer script. It is null until OpenTimerSettings first
        /// seeds it from the script, and Refresh resets it to null whenever a timer script is
        /// shown.
        /// </summary>
        private string _scheduleDataJson;
        /// <summary>
        /// Records that the completion items were built while in script mode. Because of it, a
        /// Refresh in script mode rebuilds the items at least once after a change.
        /// PrepareAndRefreshScript resets it for each newly shown script.
        /// </summary>
        private bool _snippetsloadedForScriptMode;
        /// <summary>
        /// Set when the function settings dialog is confirmed. It counts as an unsaved change until
        /// a Save succeeds.
        /// </summary>
        private bool _scriptSettingsChanged;
        private ShowValidationResultDialog? _showValidationResultDialog;
        #endregion

        /// <summary>
        /// When false, Save skips the undo action for control events and the design property change
        /// for activation scripts.
        /// </summary>
        internal bool UpdateUndoActionList { get; set; } = true;
        #endregion
        /// <summary>
        /// Guards Window_Closing against running twice. It is set when the window already has a
        /// DialogResult. A later Closing event that finds it set is cancelled, and the flag is
        /// cleared so the next attempt runs the full handler.
        /// </summary>
        private bool _isClosingHandled;
        /// <summary>
        /// Set while ProcessGpt runs. A call arriving in that time returns false without touching
        /// the workspace or the chat.
        /// </summary>
        private bool _peakbotBotisProcessing;
        /// <summary>
        /// Whether the description of the current answer has already been posted as a chat message.
        /// It is reset for each request. After it is set, further outputs only replace that
        /// message's text and leave the workspace alone.
        /// </summary>
        private bool _peakbotBotTextAdded;
        /// <summary>
        /// Applies one streamed or final AI answer. It splits the answer into blocks XML and a
        /// trailing description, loads the XML into the workspace, and adds or replaces the
        /// assistant's chat message. It returns false only when another call is still processing.
        /// Exceptions inside are swallowed, and the method still returns true.
        /// </summary>
        private bool ProcessGpt(string output)
        {
            if (_peakbotBotisProcessing)
                return false;
            _peakbotBotisProcessing = true;
            try
            {
                string xmlPart = string.Empty;
                string textPart = string.Empty;
                bool containsTags = false;
                // A closing tag means the answer can be split: group 1 takes the leading
                // <xml>...</xml> and group 2 the rest. Example: "<xml><b/></xml> Done" gives the
                // XML "<xml><b/></xml>" and the text "Done". If the output does not start with
                // <xml>, the match fails and both parts stay empty.
                if (output.Contains("</xml>"))
                {
                    containsTags = true;
                    var match = Regex.Match(output, @"^(<xml>.*?</xml>)([\s\S]*)", RegexOptions.Singleline);
                    if (match.Success)
                    {
                        xmlPart = match.Groups[1].Value;
                        textPart = match.Groups[2].Value.Trim();
                    }
                }
                else
                {
                    // A partial stream without a closing tag goes through the helper's
                    // CloseOpenXmlTags, so the workspace can show a half-received answer. The text
                    // part stays empty in this branch.
                    xmlPart = Obdenix.Common.Helpers.GPTHelper.XmlCleaner.CloseOpenXmlTags(output);

                }
                // The workspace is reloaded only until the description has been posted. After
                // that, only the chat text changes.
                if (!_peakbotBotTextAdded)
                {
                    if (!ChatControl.ReplaceExisting && !_existingBlocks.IsNullOrEmpty())
                    {

                        // Append mode places the new blocks at 100,100. It then removes the <xml
                        // ...> opening tags from the kept blocks and puts them in place of the new
                        // closing tag, so the kept XML's own closing tag ends the merged document.
                        // Example: "<xml>A</xml>" merged with kept "<xml>B</xml>" gives "<xml
                        // ...>AB</xml>".
                        xmlPart = ProcessAIXML(xmlPart, 100, 100);
                        string pattern = @"<xml[^>]*>";
                        string cleanedBlocks = Regex.Replace(_existingBlocks, pattern, string.Empty);
                        xmlPart = xmlPart.Replace("</xml>", cleanedBlocks);
                    }
                    else
                    {
                        xmlPart = ProcessAIXML(xmlPart);
                    }
                    // FromXml replaces the workspace content with the processed XML. Each delta
                    // therefore redraws the whole result so far.
                    BlocksEditor.Workspace.FromXml(xmlPart);
                    // A chat message is added only when the answer was split, because only then is
                    // a description available.
                    if (containsTags)
                    {
                        ChatControl.ChatMessages.Add(new PbChatControl.ChatMessage
                        {
                            Role = ChatRole.Assistant,
                            Text = textPart,
                            ShowThumbs = true
                        });
                        _peakbotBotTextAdded = true;
                        ChatControl.ChatBody.ScrollIntoView();
                    }

                }
                else
                {
                    //only replace text part
                    ChatControl.ChatMessages.Last().Text = textPart;
                    // The last chat message is swapped for a new message that carries the current
                    // text, with the thumbs shown again.
                    ChatControl.ChatMessages.Remove(ChatControl.ChatMessages.Last());
                    ChatControl.ChatMessages.Add(new PbChatControl.ChatMessage
                    {
                        Role = ChatRole.Assistant,
                        Text = textPart,
                        ShowThumbs = true
                    });
                    ChatControl.ChatBody.ScrollIntoView();
                }
            }
            catch
            {

            }
            finally
            {
                // Cleared in finally, so an exception during processing does not block later
                // outputs.
                _peakbotBotisProcessing = false;
            }
            return true;
        }

        /// <summary>
        /// Final callback of the stream. It repeats the dispatcher call until a ProcessGpt run
        /// reports that it was not blocked by a concurrent call, so the final answer is not
        /// skipped. Each attempt also clears the loading indicator and marks the workspace
        /// modified, so HasChanges and Save see the new blocks.
        /// </summary>
        private async void GPTHelper_StreamCompleted(string output)
        {
            bool done = false;
            do
            {
                this.OwnerWindow.TryRunWithDispatcher(() =>
                {
                    done = ProcessGpt(output);
                    ChatControl.AnswerIsLoading = false;
                    BlocksEditor.Workspace.SetModified(true);

                });
            } while (!done);
        }

        /// <summary>
        /// Applies each streamed delta on the UI thread. The result is ignored, so a delta that
        /// arrives while another is still being processed is dropped; the next delta or the final
        /// output redraws everything anyway.
        /// </summary>
        private async void GPTHelper_DeltaReceived(string output)
        {
            this.OwnerWindow.TryRunWithDispatcher(() =>
            {
              ProcessGpt(output);
            });


        }

        /// <summary>
        /// Prepares and sends a chat request. It captures the existing blocks for append mode, then
        /// runs the request in a task runner with the prompt plus the project context. The stream
        /// handlers are attached only for this request and removed in finally, even when the
        /// request throws.
        /// </summary>
        private void ChatControl_RequestSent(string prompt)
        {
            // In append mode with blocks present, the current workspace XML is kept for ProcessGpt
            // to merge back. Otherwise the empty string tells ProcessGpt to replace the workspace.
            if (!ChatControl.ReplaceExisting && BlocksEditor.Workspace.BlockIDs.Count > 0)
            {
                _existingBlocks = BlocksEditor.Workspace.ToXml(true);

            }
            else
            {
                _existingBlocks = string.Empty;
            }
            TaskRunner.RunAsync(this.OwnerWindow,
                ResourcesHelper.GetValue(nameof(EditScriptDataUserControl_MagicTakesAWhile)),
                async () =>
                {
                    Obdenix.Common.Helpers.GPTHelper.DeltaReceived += GPTHelper_DeltaReceived;
                    Obdenix.Common.Helpers.GPTHelper.StreamCompleted += GPTHelper_StreamCompleted;
                    // Reset so the first complete answer of this request posts a new chat message
                    // instead of replacing the previous one.
                    _peakbotBotTextAdded = false;
                    // The English name of the language selected in the settings is sent with the
                    // request.
                    var currentLanguage = new System.Globalization.CultureInfo(SettingsHelper.ReadSelectedLanguage());
                    try
                    {
                        // The request text is the user prompt, a blank line, then the suffix with
                        // the instructions and project data from CreatePromptSuffix.
                        await Common.Helpers.GPTHelper.AskOpenAiAsync(prompt + "\n\n" + CreatePromptSuffix(), currentLanguage.EnglishName, Core.Versioning.CurrentVersion.IsCurrentDebug.GetValueOrDefault());
                    }
                    finally
                    {
                        Obdenix.Common.Helpers.GPTHelper.DeltaReceived -= GPTHelper_DeltaReceived;
                        Obdenix.Common.Helpers.GPTHelper.StreamCompleted -= GPTHelper_StreamCompleted;
                    }
                });
        }
        /// <summary>
        /// Copies the same context suffix that chat requests use to the clipboard, so it can be
        /// pasted elsewhere.
        /// </summary>
        private void OnCreatePromptButtonClick(object sender, RoutedEventArgs e)
        {
            OwnerWindow.TryRun(() =>
            {
                ClipboardHelper.SetText(CreatePromptSuffix());
            });
        }

        /// <summary>
        /// Builds the context appended to a chat prompt. It starts with an instruction to either
        /// edit the current blocks (including their XML) or create new ones, then lists data
        /// elements with their list columns, named screen controls and connections. Controls and
        /// connections print "None" when no entry was written; the data section then has only its
        /// heading.
        /// </summary>
        private string CreatePromptSuffix()
        {
            string currentXml;
            var dataInfo = MainWindow.Current.ViewModel.Package.Data;
            var sb = new StringBuilder();
            // Edit mode needs both existing blocks and ReplaceExisting. Otherwise the create
            // instruction is used and no current blocks are sent.
            if (BlocksEditor.Workspace.BlockIDs.Count > 0 && ChatControl.ReplaceExisting)
            {
                sb.AppendLine(@"Edit the current blocks based on the attached Specification. Use only elements from the attached spec and the following project information. After the XML add a brief description what you've created in clear text. Example: <xml><block type=""pb_log_text""><value name=""VALUE""><block type=""text""><field name=""TEXT"">Hi</field></block></value></block></xml> I've created a simple log with the text 'Hi'");
                sb.AppendLine("### Blocks:");
                currentXml = string.Empty;
                // The workspace is read through the owner's dispatcher because this method also
                // runs inside the task started by ChatControl_RequestSent.
                this.OwnerWindow.TryRunWithDispatcher(() =>
                {
                    currentXml = BlocksEditor.Workspace.ToXml(true);
                });
                var removedXml = Obdenix.Common.Helpers.GPTHelper.XmlCleaner.PrepareBlocksForAI(currentXml);
                sb.AppendLine(removedXml);
            }
            else
            {
                sb.AppendLine(@"Create the blocks based on the attached Specification. Use only elements from the attached spec and the following project information. After the XML add a brief description what you've created in clear text. Example: <xml><block type=""pb_log_text""><value name=""VALUE""><block type=""text""><field name=""TEXT"">Hi</field></block></value></block></xml> I've created a simple log with the text 'Hi'");
            }

            sb.AppendLine("### Data:");
            foreach (var element in dataInfo.Elements)
            {
                // One line per data element. List elements add their columns, sorted by name,
                // before the blank separator line.
                sb.AppendLine($"Name: {element.Name} Typ: {element.ElementTypeName}");
                if (element is ListElementInfo listElement)
                {
                    sb.AppendLine("Columns:");
                    foreach (var column in listElement.Columns.OrderBy(c => c.Name))
                    {
                        sb.AppendLine($"Name: {column.Name} Typ: {column.DataType}");
                    }
                }
                sb.AppendLine();

            }
            sb.AppendLine();
            sb.AppendLine("### Screens:");
            var screens = MainWindow.Current.ViewModel.Package.Screens;
            var controlsAvailable = false;
            foreach (var screen in screens)
            {
                sb.AppendLine($"Screen name: {screen.Title}");
                sb.AppendLine("Controls:");
                // Only named controls are listed. A trailing "Info" is cut from the type name, for
                // example "ButtonInfo" becomes "Button".
                foreach (var control in screen.Controls.Where(c => c.Name.IsNotNullOrEmpty()))
                {
                    var type = control.ControlTypeName;
                    if (type.EndsWith("Info"))
                    {
                        type = type.Substring(0, type.Length - "Info".Length);
                    }
                    sb.AppendLine($"Name: {control.Name} Typ: {type}");
                    controlsAvailable = true;
                }
            }
            // The flag is true once any control of any screen was written. So "None" appears only
            // when no screen had a named control.
            if (!controlsAvailable)
            {
                sb.AppendLine("None");
            }
            else
            {
                sb.AppendLine();
            }

            // The flag is reused to track whether any connection line was written.
            controlsAvailable = false;
            var connections = MainWindow.Current.ViewModel.Package.Connections;
            sb.AppendLine("### Connections:");

            foreach (var connection in connections)
            {
                // Connection types are resolved from their type name. Names that do not resolve
                // are skipped. The type's DisplayName attribute is printed, and an empty value
                // appears when the attribute is missing.
                Type? type = Type.GetType(connection.ElementTypeName);
                if (type == null)
                {
                    //Fehlerbehandlung: Typ nicht gefunden
                    Console.WriteLine("Typ nicht gefunden.");
                    continue;
                }
                var attribute = (System.ComponentModel.DisplayNameAttribute?)Attribute.GetCustomAttribute(type, typeof(System.ComponentModel.DisplayNameAttribute));
                sb.AppendLine($"ID: {connection.Id} Typ: {attribute?.DisplayName}");
                controlsAvailable = true;
            }
            if (!controlsAvailable)
            {
                sb.AppendLine("None");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Loads blocks XML from the clipboard after ProcessAIXML normalization, so the first block
        /// lands at 0,0 and fields and variables get new ids.
        /// </summary>
        private void OnLoadXmlButtonClick(object sender, RoutedEventArgs e)
        {
            OwnerWindow.TryRun(() =>
            {
                string xmlString = ClipboardHelper.GetText();
                BlocksEditor.Workspace.FromXml(ProcessAIXML(xmlString));
            });
        }
        /// <summary>
        /// Normalizes blocks XML from the AI or the clipboard. It wraps the XML in
        /// &lt;xml&gt;...&lt;/xml&gt; if needed and adds the blocks namespace to a bare root. It
        /// strips x, y and id from the first &lt;block&gt; tag and appends the given position.
        /// Every "&lt;field " and "&lt;variable " tag gets a fresh id. Any exception gives an empty
        /// string.
        /// </summary>
        private string ProcessAIXML(string xml, int x = 0, int y = 0)
        {
            try
            {
                // Example: "<block type=\"text\"/>" becomes "<xml><block type=\"text\"/></xml>"
                // before the namespace is added.
                if (!xml.StartsWith("<xml>"))
                {
                    xml = "<xml>" + xml;
                }
                if (!xml.EndsWith("</xml>"))
                {
                    xml = xml + "</xml>";
                }
                // Only a bare "<xml>" is rewritten. A root that already has attributes keeps them
                // and gets no namespace here.
                xml = xml.Replace("<xml>", "<xml xmlns=\"http://schemas.obdenix.com/buildingblocks/xml\">");
                string xStr = $" x=\"{x}\"";
                string yStr = $" y=\"{y}\"";
                // Matches a block start tag up to, but not including, its '>' or "/>" end.
                // Appended attributes therefore stay inside the tag.
                string blockPattern = @"<block\b[^>]*?(?=>)";
                // With this flag only the first match is rewritten, which is the first block in
                // document order and the one that gets the position.
                bool replaced = false;
                
                xml = Regex.Replace(xml, blockPattern, m =>
               {
                   if (replaced)
                       return m.Value;
                   replaced = true;
                   
                   // Removes existing x, y and id attributes case-insensitively, then appends the
                   // new position. Example: "<block type=\"a\" id=\"q\" x=\"5\"" becomes "<block
                   // type=\"a\" x=\"100\" y=\"100\"" for 100,100.
                   return Regex.Replace(Regex.Replace(Regex.Replace(m.Value, @"\s+x\s*=\s*""[^""]*""", "", RegexOptions.IgnoreCase), @"\s+y\s*=\s*""[^""]*""", "", RegexOptions.IgnoreCase), @"\s+id\s*=\s*""[^""]*""", "", RegexOptions.IgnoreCase) + xStr + yStr;

               }, RegexOptions.IgnoreCase);
                // Each match gets a new GUID in "N" format (32 hex digits) as its first attribute,
                // so repeated loads of the same XML give distinct ids. A tag written as "<field>"
                // without a space after the name is not matched.
                xml = Regex.Replace(xml, "<field ", m =>
                {
                    string res = $"<field id=\"{System.Guid.NewGuid():N}\" ";
                    return res;
                });
                xml = Regex.Replace(xml, "<variable ", m =>
                {
                    string res = $"<variable id=\"{System.Guid.NewGuid():N}\" ";
                    return res;
                });
                return xml;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Clicking the chat image shows or hides the chat panel.
        /// </summary>
        private void ChatImage_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.ChatControl.ChatToggle();
        }

        /// <summary>
        /// For a script that can use blocks, loads its stored blocks definition into the workspace.
        /// For a Dataflow script without a definition, it loads a predefined return block instead.
        /// While the workspace has no surface yet, it re-queues itself at most
        /// MaxBlocksLoadAttempts times.
        /// </summary>
        private void LoadBlocksIntoWorkspaceFromCurrentScript()
        {
            if (Script != null && Script.CanUseBlocks(_additionalDataType))
            {
                // ApplyTemplate builds the editor's template so that Workspace exists.
                if (BlocksEditor.Workspace == null)
                {
                    this.BlocksEditor.ApplyTemplate();  // instantiates the template
                }
                if (this.BlocksEditor.Workspace?.GetWorkspaceSurface() == null)
                {
                    // Past the limit the method just returns. The counter keeps its value until a
                    // load finds a surface.
                    if (_pendingBlocksLoadAttempts < MaxBlocksLoadAttempts)
                    {
                        // Each retry is queued at Loaded priority, so it runs after the pending
                        // layout work, and goes through TryRun like the original call.
                        _pendingBlocksLoadAttempts++;
                        // Anstatt BeginInvoke wieder direkt aufzurufen, nutzen wir TryRun in einer verzögerten Ausführung:
                        base.Dispatcher.BeginInvoke(new Action(() => this.OwnerWindow.TryRun(LoadBlocksIntoWorkspaceFromCurrentScript)), DispatcherPriority.Loaded);
                    }
                    return;
                }
                else
                {
                    // A surface exists, so the retry budget is restored and the save-block dialog
                    // factory is set.
                    _pendingBlocksLoadAttempts = 0;
                    // "Save block" in a block's menu asks for a name and saves the block here.
                    BlocksEditor.Workspace.HandleSaveBlockDialogCreateFunc = blockXml => new HandleSaveBlockDialog(this, blockXml);
                }
                if (Script.ContainsBlocksDefinition())
                {
                    try
                    {
                        // The definition is stored as Base64-encoded XML.
                        string base64 = Script.ReadBlocksDefinition();
                        BlocksEditor.Workspace.FromXmlBase64(base64);
                        BlocksEditor.Workspace.Focus();
                        // Block variables are pushed into the snippets after loading so the script
                        // box lists them.
                        _snippets.UpdateBlockVariables(BlocksEditor.Workspace);
                        this.LuaScriptBox.SetTreeViewSettings(true, false);
                    }
                    catch (BlockException ex)
                    {
                        // If the definition cannot be loaded, it is dropped. The current script
                        // text is kept, or a placeholder Lua comment is used when the text is
                        // empty. The script is then a plain script, and the window closes after
                        // the error message.
                        string scriptt = Script.Script;
                        if (Script.Script.IsNullOrEmpty())
                        {
                            scriptt = "-- Script couldn't be loaded\n";
                        }

                        Script.ClearBlocksDefinition(scriptt);
                        MessageBoxHelper.ShowError(this.OwnerWindow,
                            "The script editor is not able to load the block definition. The block mode is switched to script mode and the script editor window is then closed. You have to open the window again afterwards.\n\n" +
                            "Error: " + ex.Message);
                        OwnerWindow.Close();
                    }
                }
                else
                {
                    // Only Dataflow scripts get a starter block. Other blocks scripts start with
                    // an empty workspace.
                    if (_additionalDataType == LuaSnippetsAdditionalDataTypes.Dataflow)
                    {
                        this.LoadDataflowPredefinedScript();
                    }
                }
            }
        }

        /// <summary>
        /// Seeds a Dataflow workspace with a return block whose value matches
        /// ExpectedScriptReturnType: empty text, the number 0 or boolean TRUE. A null or other type
        /// leaves the workspace unchanged.
        /// </summary>
        private void LoadDataflowPredefinedScript()
        {
            string? dataFlowScript = null;
            if (ExpectedScriptReturnType == DataElementInfoTypes.String)
            {
                dataFlowScript =
                    @"
<xml xmlns=""http://schemas.obdenix.com/buildingblocks/xml"">
  <block type=""controls_return"">
    <value name=""RETVAL"">
      <block type=""text_2"">
		<field name=""TEXT""></field>
      </block>
    </value>
  </block>
</xml>";
            }
            else if (ExpectedScriptReturnType == DataElementInfoTypes.Number)
            {
                dataFlowScript =
                    @"
<xml xmlns=""http://schemas.obdenix.com/buildingblocks/xml"">
  <block type=""controls_return"">
    <value name=""RETVAL"">
      <block type=""math_number"">
        <field name=""NUM"">0</field>
      </block>
    </value>
  </block>
</xml>";
            }
            else if (ExpectedScriptReturnType == DataElementInfoTypes.Boolean)
            {
                dataFlowScript =
                    @"
<xml xmlns=""http://schemas.obdenix.com/buildingblocks/xml"">
  <block type=""controls_return"">
    <value name=""RETVAL"">
      <block type=""logic_boolean"">
        <field name=""BOOL"">TRUE</field>
      </block>
    </value>
  </block>
</xml>";
            }
            // Skipped for return types without a template, so the workspace keeps its content.
            if (dataFlowScript != null)
            {
                BlocksEditor.Workspace.FromXml(dataFlowScript);
                BlocksEditor.Workspace.Focus();
            }
        }

        #region Events
        /// <summary>
        /// Occurs after a new script has been added to the package.
        /// </summary>
        internal event EventHandler<SyntaxEditorDialogScriptActionsEventArgs>? AddedNewScript;

        /// <summary>
        /// Occurs after an existing package script has been updated.
        /// </summary>
        internal event EventHandler<SyntaxEditorDialogScriptActionsEventArgs>? UpdatedScript;

        /// <summary>
        /// Occurs after a new script has been added to the package or after an existing package script has been updated.
        /// </summary>
        internal event EventHandler<SyntaxEditorDialogScriptUpdatedOrAddedEventArgs>? UpdatedOrAddedScript;

        /// <summary>
        /// The delegate is copied to a local first, so the null check and the call see the same
        /// value even if a handler is removed in between.
        /// </summary>
        private void OnAddedNewScript(ScriptInfo scriptInfo)
        {
            EventHandler<SyntaxEditorDialogScriptActionsEventArgs>? eventDelegate = AddedNewScript;
            if (eventDelegate != null)
            {
                var args = new SyntaxEditorDialogScriptActionsEventArgs(scriptInfo);
                eventDelegate(this, args);
            }
        }

        private void OnUpdatedScript(ScriptInfo scriptInfo)
        {
            EventHandler<SyntaxEditorDialogScriptActionsEventArgs>? eventDelegate = UpdatedScript;
            if (eventDelegate != null)
            {
                var args = new SyntaxEditorDialogScriptActionsEventArgs(scriptInfo);
                eventDelegate(this, args);
            }
        }

        /// <summary>
        /// Raises the combined event. It also registers every connection id parsed from the script
        /// text with the package's connections, taken from the global connection list. Ids whose
        /// lookup gives null are logged as errors and skipped.
        /// </summary>
        private void OnUpdatedOrAddedScript(ScriptInfo scriptInfo, bool isAdded)
        {
            EventHandler<SyntaxEditorDialogScriptUpdatedOrAddedEventArgs>? eventDelegate = UpdatedOrAddedScript;
            if (eventDelegate != null)
            {
                var args = new SyntaxEditorDialogScriptUpdatedOrAddedEventArgs(scriptInfo, isAdded);
                eventDelegate(this, args);
            }

            foreach (var connectionId in ConnectionManagerHelper.ParseConnectionIdsFromScript(scriptInfo.Script))
            {
                var connection = ConnectionManagerHelper.GetAll()[connectionId];
                if (connection != null)
                {
                    ObdenixProject.Package.Connections.AddOrUpdateConnection(connection);
                }
                else
                {
                    LogHelper.Error(new NullReferenceException("Script Connections: Cannot find connection for id " + connectionId + "."));
                }
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Selects the starter block in LoadDataflowPredefinedScript and is passed on to
        /// validation.
        /// </summary>
        public DataElementInfoTypes? ExpectedScriptReturnType { get; set; }

        /// <summary>
        /// Set by ShowBlocksEditor and HideBlocksEditor. Save, HasChangesInternal and the tab state
        /// use it to decide whether the workspace or the text editor holds the script.
        /// </summary>
        public bool IsBlocksEditorActivated { get; private set; }

        /// <summary>
        /// Exposes the window handed to the constructor. Almost every handler runs its work through
        /// this window's TryRun helpers.
        /// </summary>
        public Window? OwnerWindow => _ownerWindow;
		public Window? _ownerWindow { get; private set; }

		/// <summary>
		/// While debugging, the text editor is read-only, the search dialog is closed and its
		/// button disabled. Tab and explorer handlers check this flag and refuse to change the
		/// script. The value is mirrored into DebuggerContext.Current.
		/// </summary>
		public bool IsDebugProcess
        {
            get { return _isDebugProcess; }
            set
            {
                _isDebugProcess = value;
                if (value)
                {
                    Editor.Document.IsReadOnly = true;
                    _syntaxEditorSearchViewDialog?.Close();
                    BtnOpenSearchDialog.IsEnabled= false;
                    DebuggerContext.Current.IsDebugProcess = true;
                }
                else
                {
                    Editor.Document.IsReadOnly = false;
                    BtnOpenSearchDialog.IsEnabled = true;
                    DebuggerContext.Current.IsDebugProcess = false;
                }
            }
        }

        /// <summary>
        /// Gets info of object, that owns the current <see cref="Script"/>.
        /// </summary>
        /// <remarks>
        /// This property returns <see langword="null"/>, if the info object is not a <see cref="DataElementInfo"/>.
        /// </remarks>
        private DataElementInfo? DataElementInfo
        {
            // The data object of CurrentScriptData wins. The info object passed to the constructor
            // is the fallback.
            get
            {
                if (CurrentScriptData != null && CurrentScriptData.Value.Item2 is DataElementInfo dataElementInfo)
                    return dataElementInfo;
                return _infoObject as DataElementInfo;
            }
        }

        /// <summary>
        /// Gets info of object, that owns the current <see cref="Script"/>.
        /// </summary>
        /// <remarks>
        /// This property returns <see langword="null"/>, if the info object is not a <see cref="ScreenInfo"/>.
        /// </remarks>
        private ScreenInfo? ScreenObjInfo
        {
            // Same lookup order as DataElementInfo: the screen from CurrentScriptData first, then
            // the constructor's info object.
            get
            {
                if (CurrentScriptData != null && CurrentScriptData.Value.Item2 is ScreenInfo screenInfo)
                    return screenInfo;
                return _infoObject as ScreenInfo;
            }
        }

        internal ScriptTabManager TabManager => _tabManager;

        internal ObservableCollection<TreeViewNodeItem> ScriptsExplorerItems
        {
            get => (ObservableCollection<TreeViewNodeItem>)GetValue(ScriptsExplorerItemsProperty);
            set => SetValue(ScriptsExplorerItemsProperty, value);
        }
        internal static readonly DependencyProperty ScriptsExplorerItemsProperty
            = DependencyProperty.Register(nameof(ScriptsExplorerItems), typeof(ObservableCollection<TreeViewNodeItem>), typeof(EditScriptDataUserControl), new PropertyMetadata(null));

        public object? HeaderContent
        {
            get => GetValue(HeaderContentProperty);
            set => SetValue(HeaderContentProperty, value);
        }
        public static readonly DependencyProperty HeaderContentProperty
            = DependencyProperty.Register(nameof(HeaderContent), typeof(object), typeof(EditScriptDataUserControl), new PropertyMetadata(null));

        public object? BeforeScriptHeaderContent
        {
            get => GetValue(BeforeScriptHeaderContentProperty);
            set => SetValue(BeforeScriptHeaderContentProperty, value);
        }
        public static readonly DependencyProperty BeforeScriptHeaderContentProperty
            = DependencyProperty.Register(nameof(BeforeScriptHeaderContent), typeof(object), typeof(EditScriptDataUserControl), new PropertyMetadata(null));

        public object? FooterContent
        {
            get => GetValue(FooterContentProperty);
            set => SetValue(FooterContentProperty, value);
        }
        public static readonly DependencyProperty FooterContentProperty
            = DependencyProperty.Register(nameof(FooterContent), typeof(object), typeof(EditScriptDataUserControl), new PropertyMetadata(null));

        public object? AfterScriptFooterContent
        {
            get => GetValue(AfterScriptFooterContentProperty);
            set => SetValue(AfterScriptFooterContentProperty, value);
        }
        public static readonly DependencyProperty AfterScriptFooterContentProperty
            = DependencyProperty.Register(nameof(AfterScriptFooterContent), typeof(object), typeof(EditScriptDataUserControl), new PropertyMetadata(null));

        /// <summary>
        /// Gets the currently edited script.
        /// </summary>
        internal ScriptInfo? Script { get; private set; }

        public bool IsTimerScript
        {
            get => (bool)GetValue(IsTimerScriptProperty);
            set => SetValue(IsTimerScriptProperty, value);
        }
        public static readonly DependencyProperty IsTimerScriptProperty
            = DependencyProperty.Register(nameof(IsTimerScript), typeof(bool), typeof(EditScriptDataUserControl), new PropertyMetadata(false));

        /// <summary>
        /// Contains infos referring to the edited script.
        /// </summary>

        internal (ScreenInfo screenInfo, object dataInfo, ScriptInfo scriptInfo)? CurrentScriptData { get; set; }
        /// <summary>
        /// Gives the data object of CurrentScriptData cast to InfoObject, or the screen when that
        /// object is null. Gives null when no script data is set.
        /// </summary>
        internal InfoObject? CurrentObject => CurrentScriptData == null ? null : ((InfoObject?)CurrentScriptData.Value.dataInfo) ?? CurrentScriptData.Value.screenInfo;

        /// <summary>
        /// Gets control info of object that owns the event script.
        /// </summary>
        internal ControlInfo? EventControl { get; set; }

        /// <summary>
        /// Determines whether the add script state is activated.
        /// </summary>
        internal bool IsAddState { get; private set; }

        #region Commands

        public ICommand SaveCommand
        {
            get => (ICommand)GetValue(SaveCommandProperty);
            set => SetValue(SaveCommandProperty, value);
        }
        public static readonly DependencyProperty SaveCommandProperty
            = DependencyProperty.Register(nameof(SaveCommand), typeof(ICommand), typeof(EditScriptDataUserControl), new PropertyMetadata(null));

        /// <summary>
        /// The command path passes true, so a save from the command also re-selects the script in
        /// the explorer.
        /// </summary>
        private void OnSaveCommandExecuted(object? parameter)
        {
            Save(true);
        }

        /// <summary>
        /// The save command is enabled only while there are changes. In tab mode this also
        /// refreshes the active tab's modified flag on each query.
        /// </summary>
        private bool CanSaveCommandExecuted(object? parameter)
        {
            return HasChanges();
        }

        /// <summary>
        /// A breakpoint can be toggled only where the helper allows one at the end offset of the
        /// current selection.
        /// </summary>
        private bool CanAddBreakpointCommandExecuted(object? parameter)
        {
            return DebuggerSyntaxEditorHelper.CanToggleBreakpoint(Editor.ActiveView.Selection.EndSnapshotOffset);
        }

        #endregion
        #endregion

        #region Methods
        /// <summary>
        /// Wires the control to its owner window and builds the editor. It subscribes to Closing
        /// and block change events, loads explorer items, sets up commands, the Lua language,
        /// snippets, IntelliSense and chat, then calls Refresh(script). Outside one-script mode it
        /// also creates the initial tab and restores persisted tabs. Everything after the Closing
        /// subscription runs through TryRun.
        /// </summary>
        internal EditScriptDataUserControl(Window ownerWindow, ScriptInfo script, LuaSnippetsAdditionalDataTypes additionalDataType, object? additionalData = null,string? scriptFileName = null, ControlInfo? eventControl = null, bool updateUndoActionList = true, bool oneScriptMode = false, InfoObject? infoObject = null, bool hideSaveButtonsContainer = false)
        {
            // Subscribed before any other setup, so the closing logic is attached even if later
            // setup inside TryRun fails.
            ownerWindow.Closing += Window_Closing;
            this._ownerWindow = ownerWindow;

            ownerWindow.TryRun(() =>
            {
                BuildingBlocks.Blockx.Events.Changed += OnEventsChanged;

                _session.ScriptFileName= scriptFileName;
                // The explorer tree is loaded only when it will be shown.
                if(!oneScriptMode)
                    LoadScriptsTreeViewItems();

                InitializeComponent();

                if (hideSaveButtonsContainer)
                {
                    this.SaveButtonsContainer.Visibility = Visibility.Hidden;
                }

                // set saveCommand
                SaveCommand = new RelayCommand(OnSaveCommandExecuted, CanSaveCommandExecuted);

                CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, OnCutCommandExecuted));
                CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, OnCopyCommandExecuted));
                CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, OnPasteCommandExecuted, OnPasteCommandCanExecute));

                // In one-script mode the explorer column is hidden. Bare \n line breaks become
                // \r\n; the lookbehind leaves existing pairs alone. Example: "a\nb\r\nc" becomes
                // "a\r\nb\r\nc".
                if (oneScriptMode)
                {
                    ScriptBoxColumn.MinWidth = 0;
                    ScriptBoxColumn.Width = new GridLength(0);
                    ScriptsExplorerTreeView.Visibility = Visibility.Collapsed;
                    //replace \n with \r\n
                    var pattern = @"(?<!\r)\n";
                    var regex = new Regex(pattern);
                    script.Script = regex.Replace(script.Script ?? "", "\r\n");
                }

                _additionalDataType = additionalDataType;
                _additionalData = additionalData;
                _oneScriptMode = oneScriptMode;
                _infoObject = infoObject;

                this.EventControl = eventControl;
                this.UpdateUndoActionList = updateUndoActionList;

                // A missing script or a script with no text sets block mode as the saved start
                // preference.
                if(script?.Script.IsNullOrEmpty() ?? true)
                    SettingsHelper.SaveStartWithBlockMode(true);

                Editor.IsLineNumberMarginVisible = true;
                Editor.Document.Language = new LuaSyntaxLanguageEdited();
                // Script debugging, and killing the debug process on close, is enabled only for
                // non-simple scripts edited outside one-script mode.
                if (!(script is SimpleScriptInfo) && !oneScriptMode)
                {
                    this._canScriptDebug = true;
                }


                ICodeSnippetFolder snippetFolder = LoadCodeSnippetFolderFromResources();

                // ReSharper disable SuspiciousArgument
                Editor.Document.Language.RegisterService(new CustomCodeSnippetProvider
                {
                    RootFolder = snippetFolder!
                });

                // The snippet resource stores tabs as the literal text "&#009;". Each occurrence
                // is turned into a real tab character.
                foreach (var snippet in snippetFolder.Items)
                {
                    CodeSnippet cs = (CodeSnippet)snippet;
                    cs.CodeText = cs.CodeText.Replace("&#009;", "\t");
                }

                // Removes the editor's own auto-complete bindings. The loop runs backwards so
                // RemoveAt does not shift entries not yet visited. The class-level binding below
                // then routes the command to ShowCompletionList.
                for (int i = Editor.CommandBindings.Count - 1; i >= 0; i--)
                { 
                    if (Editor.CommandBindings[i].Command == EditorCommands.RequestIntelliPromptAutoComplete)
                    {
                        Editor.CommandBindings.RemoveAt(i);
                    }
                }
                // The binding is registered for the whole class. Its static handler casts the
                // sender back to this control.
                CommandManager.RegisterClassCommandBinding(typeof(EditScriptDataUserControl),
                    new CommandBinding(EditorCommands.RequestIntelliPromptAutoComplete, OnRequestIntelliPromptAutoCompleteExecuted));


                Editor.KeyUp += OnEditorKeyUp;
                Editor.KeyDown += OnEditorKeyDown;

                ChatControl.RequestSent += ChatControl_RequestSent;
                ChatControl.ExamplePrompts = new List<string>()
                {
                    ResourcesHelper.GetValue("PbChatControl_ScriptExample1"),
                    ResourcesHelper.GetValue("PbChatControl_ScriptExample2"),
                    ResourcesHelper.GetValue("PbChatControl_ScriptExample3"),
                };

                new DisplayItemClassificationTypeProvider().RegisterAll();

                BlocksEditor.EditorControl = this;
                LuaScriptBox.EditorControl = this;
                LuaScriptBox.Editor = this.Editor;
                LuaScriptBox.BlocksEditor = this.BlocksEditor;
                // Refresh runs before the tab setup, so Script and the editor mode are already set
                // when the initial tab is created.
                Refresh(script);

                object? currentScriptData = null;
                if(script is FileScriptInfo) // Support files are only stored once in the package. Thus, every screen need to use the same data object.
                {
                    currentScriptData = PackageInfoExtensions.GetScripts(ObdenixProject.Package)
                        .FirstOrDefault(s => s.Item3.Name == script.Name);
                }
                else
                {
                    // Other script types are matched by Equals against the package's script
                    // entries.
                    currentScriptData = PackageInfoExtensions.GetScripts(ObdenixProject.Package)
                        .FirstOrDefault(s => s.Item3.Equals(script));
                }

                // A script not found in the package starts in add state. Its first successful Save
                // then raises AddedNewScript instead of UpdatedScript.
                if (currentScriptData == null)
                {
                    // Script probably not added to the package yet, thus it cannot be found in the data above.
                    // However, we still need to deal with this case somehow.
                    
                    IsAddState = true;
                }

                // A stored value of -1 means nothing was saved, and the XAML default is kept.
                if (Properties.Settings.Default.SyntaxEditorLuaScriptBoxWidth != -1)
                {
                    LuaScriptBoxColumn.Width = new GridLength(Properties.Settings.Default.SyntaxEditorLuaScriptBoxWidth);
                }

                if (Properties.Settings.Default.SyntaxEditorScriptBoxWidth != -1 && !oneScriptMode)
                {
                    ScriptBoxColumn.Width = new GridLength(Properties.Settings.Default.SyntaxEditorScriptBoxWidth);
                }

                if (Properties.Settings.Default.SyntaxEditorZoomLevel != -1)
                {
                    Editor.ZoomLevel = Properties.Settings.Default.SyntaxEditorZoomLevel;
                }

                BlocksEditor.ZoomLevel = SettingsHelper.ReadBlocksWorkspaceZoomLevel();

                // The tab bar exists only outside one-script mode and is bound to the tab
                // manager's open tabs.
                if (!_oneScriptMode)
                {
                    TabBar.ItemsSource = _tabManager.OpenTabs;
                    // Register the initially selected script as a tab
                    if (currentScriptData is Tuple<ScreenInfo, InfoObject, ScriptInfo, InfoObject> typedInitial)
                    {
                        // The package lookup yields a four-item Tuple. Only the first three items
                        // become CurrentScriptData.
                        CurrentScriptData = (typedInitial.Item1, typedInitial.Item2, typedInitial.Item3);
                        // The initial tab starts from the script's stored text, and its mode comes
                        // from CanUseBlocks.
                        var initialTab = _tabManager.OpenOrActivateTab(CurrentScriptData.Value);
                        initialTab.DisplayName = GetTabDisplayName(CurrentScriptData.Value);
                        initialTab.EditorText = script?.Script ?? string.Empty;
                        initialTab.IsBlockMode = script?.CanUseBlocks(_additionalDataType) == true;
                    }
                    else if (script != null)
                    {
                        // Script not yet found in the package (new script) — create tab from the script directly.
                        CurrentScriptData = (null, null, script);
                        // A script missing from the package gets a tab without screen or data
                        // object.
                        var initialTab = _tabManager.OpenOrActivateTab(CurrentScriptData.Value);
                        initialTab.DisplayName = GetTabDisplayName(CurrentScriptData.Value);
                        initialTab.EditorText = script.Script ?? string.Empty;
                        initialTab.IsBlockMode = script.CanUseBlocks(_additionalDataType);
                    }

                    // Restore previously open tabs from the persisted session
                    RestoreOpenTabs();

                    // Ensure the active tab is the initially selected script's tab
                    if (script == null && _tabManager.OpenTabs.Count > 0 && _tabManager.ActiveTab == null)
                    {
                        // Only when no script was passed and restored tabs left none active does
                        // the first tab become active and get loaded.
                        var tab = _tabManager.OpenTabs[0];
                        _tabManager.SetActiveTabDirect(tab);
                        RestoreTabState(tab);
                    }

                    // Shows the tab bar and editor when tabs exist, otherwise the empty-state
                    // panel.
                    UpdateTabBarVisibility();
                }

                // Token ids after which the completion list must not open automatically; see
                // CanShowCompletionList.
                _forbiddenTokensForIntellisenseActivation = new List<int> { 67, 66, 65, 64, 63, 62, 2 };
            });
        }

        /// <summary>
        /// Shows the given script in the editor and sets up header, snippets and editor mode for it.
        /// </summary>
        private void Refresh(ScriptInfo? script, bool updateScriptsExplorerSelection = true, bool refreshEditor = true, bool resetSnippets = false)
        {
            // Order matters. The snippet context comes first, then the header, then the
            // script-type setup that assigns Script. Next comes either the disabled empty state or
            // the editor mode, completion items and mode switch. The blocks load runs last, once
            // the control is loaded.
            OwnerWindow.TryRun(() =>
            {
                // For a non-null script the box and session get a new empty collection first.
                // Further down they are set back to the shared _snippets after it has been
                // reconfigured for this script.
                if (script != null)
                {
                    var newSnippets = new SnippetsCollection();
                    LuaScriptBox.Snippets = newSnippets;
                    _session.Snippets = newSnippets;
                }
                _snippets.CurrentAdditionalDataType = _additionalDataType;
                _snippets.CurrentAdditionalData = _additionalData;

                // A script named "Refreshed", in any case, gets event-argument context matching
                // its list element type: edge, MQTT or OPC UA. Example: an OPC UA list whose
                // MessageType has its default value gets the simple context.
                if (script?.Name?.ToUpperInvariant().Equals("REFRESHED", StringComparison.InvariantCulture) == true)
                {
                    if (DataElementInfo is EdgeListElementInfo edgeList)
                    {
                        if (edgeList.EdgeType != ObdenixEdgeType.Edge1)
                        {
                            _snippets.ScriptEventArgs = new RefreshedEdgeAdcListElementInfoContext();
                        }
                        else
                        {
                            _snippets.ScriptEventArgs = new RefreshedEdge1ListElementInfoContext();
                        }
                    }
                    else if (DataElementInfo is MqttListElementInfo mqttList)
                    {
                        _snippets.ScriptEventArgs = RefreshedMqttListElementInfoContext.For(mqttList.MessageType);
                    }
                    else if (DataElementInfo is OpcUaListElementInfo opcUaList)
                    {
                        if (opcUaList.MessageType == default)
                        {
                            _snippets.ScriptEventArgs = new RefreshedSimpleOpcUaListElementInfoContext();
                        }
                        else
                        {
                            _snippets.ScriptEventArgs = new RefreshedOpcUaListElementInfoContext();
                        }
                    }
                }

                // A header that Refresh placed earlier is removed before a new one may be created
                // for this script.
                if (HeaderContent == _refreshOwnedHeader)
                {
                    HeaderContent = null;
                    _refreshOwnedHeader = null;
                }

                // The refresh checkbox header appears for a data element script named "Refreshed".
                // It also appears when the script or its name is null, because the comparison then
                // falls back to true.
                if (DataElementInfo != null && (script?.Name?.ToUpperInvariant().Equals("REFRESHED", StringComparison.InvariantCulture) ?? true))
                {
                    HeaderContent = new RefreshOnDataChangeHeaderControl(DataElementInfo.TriggerRefreshScriptOnLoad);
                    _refreshOwnedHeader = HeaderContent;
                }

                // For a timer script the pending schedule JSON is cleared, so OpenTimerSettings
                // reseeds it from this script. The new header forwards its schedule and mode
                // requests.
                if (script is TimerScriptInfo timerScript)
                {
                    Script = timerScript;
                    IsTimerScript = true;
                    SettingsButton.Visibility = Visibility.Collapsed;
                    _scheduleDataJson = null;
                    var timerHeader = new TimerScriptHeaderControl(timerScript);
                    timerHeader.OpenScheduleSettingsRequested += (sender, args) => OpenTimerSettings();
                    timerHeader.ModeChangedToOnSchedule += OnTimerHeaderModeChangedToOnSchedule;
                    HeaderContent = timerHeader;
                    _refreshOwnedHeader = timerHeader;
                }
                else if (script is GlobalEventScriptInfo globalEventScript)
                {
                    Script = globalEventScript;
                    IsTimerScript = false;
                    SettingsButton.Visibility = Visibility.Collapsed;
                }
                else if (script is EventScriptInfo eventScript)
                {
                    // The owning control is taken from CurrentObject, or from EventControl if that
                    // is not a control. Its event collection is cloned as the undo baseline for
                    // Save.
                    var eventOwner = (CurrentObject as ControlInfo) ?? EventControl;
                    _oldControlEventScripts = eventOwner?.Events.Clone() as EventScriptInfoCollection<ControlEventScriptInfo>;
                    Script = eventScript;
                    IsTimerScript = false;
                    SettingsButton.Visibility = Visibility.Collapsed;
                    // Event scripts with a known parameter type get a mock type for snippets and
                    // validation.
                    if (eventScript.ParameterType != null && Scripting.KnownTypes.KnownMockTypes.ContainsKey(eventScript.ParameterType))
                    {
                        _mockType = Scripting.KnownTypes.KnownMockTypes[eventScript.ParameterType];
                        _snippets.MockType = _mockType;
                    }
                }
                else if (script is ActivationScriptInfo activationScript)
                {
                    // The clone is the baseline that Save compares against before raising the
                    // activation script change.
                    _oldActivationScript = activationScript.Clone() as ScriptInfo;
                    Script = activationScript;
                    IsTimerScript = false;
                    SettingsButton.Visibility = Visibility.Collapsed;
                }
                else if (script is FileScriptInfo fileScript)
                {
                    Script = fileScript;
                    IsTimerScript = false;
                    SettingsButton.Visibility = Visibility.Collapsed;
                }
                else if (script is SimpleScriptInfo simpleScript)
                {
                    Script = simpleScript;
                    IsTimerScript = false;
                    SettingsButton.Visibility = Visibility.Collapsed;
                }
                else if (script is FunctionScriptInfo functionScript)
                {
                    Script = functionScript;
                    IsTimerScript = false;
                    SettingsButton.Visibility = Visibility.Collapsed;
                    var functionHeader = new FunctionScriptHeaderControl();
                    functionHeader.OpenSettingsRequested += (sender, args) => OnSettingsButtonClick(this, new RoutedEventArgs());
                    HeaderContent = functionHeader;
                    _refreshOwnedHeader = functionHeader;
                    // An empty function script outside blocks mode is seeded with its parameter
                    // comment. When a default return value exists, "return <value>" is added after
                    // a blank line. Example: default "0" gives "<comment>\n\nreturn 0".
                    if (string.IsNullOrWhiteSpace(functionScript.Script) && !script.CanUseBlocks(_additionalDataType))
                    {
                        functionScript.Script = functionScript.GetParameterComment();
                        var defaultReturnValue = functionScript.GetDefaultReturnValue();
                        if (defaultReturnValue != null)
                        {
                            functionScript.Script = functionScript.Script + "\n\nreturn " + defaultReturnValue;
                        }
                    }
                }

                // With no script the editor shows a disabled, empty state, and the mode switch is
                // hidden.
                if (script == null)
                {
                    Script = null;
                    ValidateButton.IsEnabled = false;
                    Editor.IsEnabled = false;
                    IsTimerScript = false;
                    Editor.Text = string.Empty;
                    SettingsButton.Visibility = Visibility.Collapsed;
                    ModeSwitchPanel.Visibility = Visibility.Collapsed;
                    HideBlocksEditor();
                }
                else
                {
                    if (updateScriptsExplorerSelection)
                        UpdateScriptsExplorerSelection();

                    _snippets.EditorControl = this;
                    _snippets.Package = ObdenixProject.Package;
                    _snippets.CurrentScreenIndex = MainWindow.Current.ViewModel.CurrentScreenIndex;
                    _snippets.ScriptType = script.GetType();
                    _snippets.ScriptData = script;
                    LuaScriptBox.Snippets = _snippets;
                    _session.Snippets = _snippets;

                    // In blocks mode the text editor is read-only. It only shows the Lua generated
                    // from the workspace by GenerateCode.
                    if (script.CanUseBlocks(_additionalDataType))
                    {
                        Editor.Document.IsReadOnly = true;
                        ShowBlocksEditor();
                        ModeSwitchPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        Editor.Document.IsReadOnly = false;
                        // With refreshEditor false the editor keeps its current text.
                        if (refreshEditor)
                            Editor.Text = script.Script;
                        HideBlocksEditor();
                        // In script mode the mode switch is offered only if the script allows
                        // blocks.
                        ModeSwitchPanel.Visibility = script.AllowBlocks(_additionalDataType) ? Visibility.Visible : Visibility.Collapsed;
                    }

                    LuaScriptBox.Refresh(resetSnippets);
                    // Completion items are rebuilt when a change requested it, or when they have
                    // not been built in script mode yet.
                    if (_addItemsToCompletion || !_snippetsloadedForScriptMode)
                    {
                        _addItemsToCompletion = false;
                        _session.Items.Clear();
                        _session.AddItems();
                        if (!IsBlocksEditorActivated)
                        {
                            _snippetsloadedForScriptMode = true;
                        }
                    }

                    ValidateButton.IsEnabled = true;
                    Editor.IsEnabled = true;
                    try
                    {
                        // With the flag set, SetBlockModeSwitch returns without switching, so a
                        // refresh never changes the mode. The finally block clears the flag even
                        // if the call throws.
                        _blockModeUpdateInProgress = true;
                        SetBlockModeSwitch(IsBlocksEditorActivated, true);
                    }
                    finally
                    {
                        _blockModeUpdateInProgress = false;
                    }
                }

                // Blocks are loaded only after OnLoaded has run. Before that, OnLoaded performs
                // the first load itself.
                if (_loaded && refreshEditor)
                {
                    LoadBlocksIntoWorkspaceFromCurrentScript();
                }
                // The comment and search toolbar follow the mode that was just set.
                SetToolBarEnabledIfLuaScriptIsActivated();
            });
        }

        /// <summary>
        /// Asks for confirmation unless the editor is empty or noNeedToConfirm is set. It then
        /// discards the editor text, the workspace and Script.Script, and refreshes with a snippet
        /// reset. Header state is captured first and restored into the header Refresh created. The
        /// script is saved right away unless it is new. Returns whether the switch happened.
        /// </summary>
        public bool SwitchToBlocks(bool noNeedToConfirm = false)
        {
            bool switchedMode = false;
            OwnerWindow.TryRun(() =>
            {
                if (Editor.Text.IsNullOrEmpty() || noNeedToConfirm ||
                    MessageBoxHelper.Confirm(this.OwnerWindow,
                        ResourcesHelper.GetValue(nameof(EditScriptDataUserControl_DoYouReallyWantToSwitchToBlockMode_AllYourCodeWillBeDeleted_))))
                {
                    SettingsHelper.SaveStartWithBlockMode(true);
                    // The state must be captured before Refresh, because Refresh may replace the
                    // header object.
                    var row = (HeaderContent as IPreservableHeaderContent)?.CaptureState();
                    Editor.Text = string.Empty;
                    BlocksEditor.Workspace.Clear();
                    Script!.Script = null;
                    LuaScriptBox.CurrentFilter = string.Empty;
                    _codeSnippetsCollection = null;
                    _addItemsToCompletion = true;
                    Refresh(Script, false, resetSnippets: true);
                    if (row != null)
                    {
                        if (HeaderContent is IPreservableHeaderContent newHeaderContent) newHeaderContent.RestoreState(row);
                    }

                    switchedMode = true;
                    if (!this.IsAddState)
                    {
                        Save();
                    }
                }
            });
            return switchedMode;

        }
        /// <summary>
        /// Asks for confirmation unless the editor is empty or noNeedToConfirm is set. It then
        /// drops the blocks definition, keeping the editor's generated Lua as the script text, and
        /// refreshes in script mode. Afterwards Script.Script is set back to the text it had before
        /// the switch. Unlike SwitchToBlocks, nothing is saved here. Returns whether the switch
        /// happened.
        /// </summary>
        public bool SwitchToLua(bool noNeedToConfirm = false)
        {
            bool switchedMode = false;
            OwnerWindow.TryRun(() =>
            {
                if (Editor.Text.IsNullOrEmpty() || noNeedToConfirm ||
                    MessageBoxHelper.Confirm(this.OwnerWindow,
                        ResourcesHelper.GetValue(nameof(EditScriptDataUserControl_DoYouReallyWantToSwitchToScriptMode_YouWillNotBeAbleToSwitch))))
                {
                    SettingsHelper.SaveStartWithBlockMode(false);
                    var row = (HeaderContent as IPreservableHeaderContent)?.CaptureState();
                    string blockScript = Script.Script;
                    Script.ClearBlocksDefinition(Editor.Text);
                    LuaScriptBox.CurrentFilter = string.Empty;
                    _session = new SimpleCompletionSession(null);
                    _codeSnippetsCollection = null;

                    _addItemsToCompletion = true;
                    Refresh(Script, false, resetSnippets: true);
                    if (row != null)
                    {
                        if (HeaderContent is IPreservableHeaderContent newHeaderContent) newHeaderContent.RestoreState(row);
                    }

                    Script.Script = blockScript;
                    switchedMode = true;
                }
            });
            return switchedMode;

        }
        /// <summary>
        /// Gives the blocks row all the space and collapses the generated-script rows. The debug
        /// options and chat icon appear only when the current version is flagged as a debug build.
        /// </summary>
        private void ShowBlocksEditor()
        {
            RowDefinitionCollection rows = this.EditorGrid.RowDefinitions;
            rows[0].Height = new GridLength(4, GridUnitType.Star);
            rows[1].Height = new GridLength(0);
            rows[2].Height = new GridLength(0);
            rows[2].MinHeight = 0;
            IsBlocksEditorActivated = true;
            BlockModeButton.Style = (Style)FindResource("FilledButtonStyle");
            ScriptModeButton.Style = (Style)FindResource("PlainButtonStyle");
            this.ShowScriptButton.Visibility = Visibility.Visible;
            this.ShowScriptButton.Content = ResourcesHelper.GetValue(nameof(EditScriptDataUserControl_ShowScript));
            this.ErrorAndButtonsSection.Visibility = Visibility.Collapsed;
            if (Core.Versioning.CurrentVersion.IsCurrentDebug.GetValueOrDefault())
            {
                this.DebugOptionsButton.Visibility = Visibility.Visible;
                this.ChatImage.Visibility = Visibility.Visible;
            }

        }
        /// <summary>
        /// The reverse of ShowBlocksEditor: only the script row is visible, and the error and
        /// button section returns.
        /// </summary>
        private void HideBlocksEditor()
        {
            RowDefinitionCollection rows = this.EditorGrid.RowDefinitions;
            rows[0].Height = new GridLength(0);
            rows[1].Height = new GridLength(0);
            rows[2].Height = new GridLength(1, GridUnitType.Star);       // Zeile 2 einblenden
            IsBlocksEditorActivated = false;
            ScriptModeButton.Style = (Style)FindResource("FilledButtonStyle");
            BlockModeButton.Style = (Style)FindResource("PlainButtonStyle");
            this.ShowScriptButton.Visibility = Visibility.Collapsed;
            this.ErrorAndButtonsSection.Visibility = Visibility.Visible;
            this.DebugOptionsButton.Visibility = Visibility.Collapsed;
            this.ChatImage.Visibility = Visibility.Collapsed;


        }

        /// <summary>
        /// In blocks mode the comment and search buttons are hidden. In script mode they follow the
        /// editor's enabled state.
        /// </summary>
        private void SetToolBarEnabledIfLuaScriptIsActivated()
        {
            if (IsBlocksEditorActivated)
            {
                CommentSearchButtonsContainer.IsEnabled = false;
                CommentSearchButtonsContainer.Visibility = Visibility.Hidden;
            }
            else
            {
                BtnCommentLines.IsEnabled = BtnUncommentLines.IsEnabled = BtnOpenSearchDialog.IsEnabled = Editor.IsEnabled;
                CommentSearchButtonsContainer.IsEnabled = true;
                CommentSearchButtonsContainer.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Static, so the interpreter warm-up in OnValidateButtonClick runs only once for all
        /// instances.
        /// </summary>
        public static bool ScriptWarmUpCalled { get; protected set; } = false;

        #region Methods that apply a script; HasChanges, Save, Validate
        /// <summary>
        /// In tab mode this refreshes the active tab's flag, unless a tab switch is in progress. It
        /// then reports whether any open tab is modified, so the save command stays enabled for
        /// unsaved background tabs.
        /// </summary>
        private bool HasChanges()
        {
            // In multi-tab mode, detect per-tab modifications
            if (!_oneScriptMode && _tabManager.OpenTabs.Count > 0)
            {
                if (_tabManager.ActiveTab != null && !_tabSwitchInProgress)
                {
                    _tabManager.ActiveTab.IsModified = HasChangesInternal();
                }

                return _tabManager.AnyUnsavedChanges();
            }

            return HasChangesInternal();
        }
        /// <summary>
        /// Returns true at the first difference between the shown script and its stored state. It
        /// checks in this order: a new timer script, the workspace modified flag or the text, the
        /// timer schedule, mode, interval, enabled state and name, the refresh checkbox, then the
        /// settings flag. A null Script is never changed.
        /// </summary>
        private bool HasChangesInternal()
        {
            if (Script == null) return false;

            if (IsAddState)
            {
                if (IsTimerScript)
                {
                    return true;
                }
            }

            if (IsBlocksEditorActivated)
            {
                if ((BlocksEditor.Workspace?.IsModified ?? false) == true)
                {
                    return true;
                }
            }
            else
            {
                // A null stored script compares as an empty string against the editor text.
                if (!(Script.Script ?? string.Empty).Equals(Editor.Text, StringComparison.InvariantCulture))
                {
                    return true;
                }
            }
            if (this.IsTimerScript)
            {
                if (this._timerScheduleChanged)
                {
                    return true;
                }
                if (HeaderContent is TimerScriptHeaderControl c && Script is TimerScriptInfo ti)
                {
                    var selMode = c.SelectedMode;
                    if (selMode is { } mode && mode != ti.Mode)
                    {
                        return true;
                    }

                    // The interval counts only when the mode is not OnSchedule. A null mode is
                    // compared as the enum's default value.
                    if (selMode.GetValueOrDefault() != TimerScriptInfoModes.OnSchedule && c.Interval != ti.Interval)
                    {
                        return true;
                    }
                    if (c.IsTimerEnabled != ti.IsEnabled)
                    {
                        return true;
                    }
                    if ((c.ScriptName ?? string.Empty) != (ti.Name ?? string.Empty))
                    {
                        return true;
                    }
                }
            }

            // Save stores the negation of IsChecked in TriggerRefreshScriptOnLoad. Accordingly,
            // equal values here are treated as a change.
            if (DataElementInfo != null && HeaderContent is RefreshOnDataChangeHeaderControl refreshControl && DataElementInfo.TriggerRefreshScriptOnLoad == refreshControl.IsChecked)
            {
                return true;
            }

            if(this._scriptSettingsChanged)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks the name for all scripts except simple and file scripts. For timers the header's
        /// name is checked, because it may not be applied yet. Timers not on a schedule need an
        /// interval of at least 100; an interval of 50, for example, shows the error. The first
        /// failure shows an error and returns false.
        /// </summary>
        private bool Validate()
        {
            string name = Script.Name;
            if (IsTimerScript)
            {
                if (HeaderContent is TimerScriptHeaderControl c)
                {
                    name = c.ScriptName;
                }
            }
            if (!(Script is SimpleScriptInfo) && !(Script is FileScriptInfo))
            {
                if ((string.IsNullOrEmpty(name) || !StringExtensions.IsValidName(name)))
                {
                    MessageBoxHelper.ShowError(OwnerWindow,
                        ResourcesHelper.GetValue(nameof(_General_TheNameIsInvalid_PleaseStartWithALetter_AvoidSpace)));
                    return false;
                }
            }

            if (Script is TimerScriptInfo)
            {
                if(HeaderContent is TimerScriptHeaderControl c)
                {
                    if (c.SelectedMode is { } m && m != TimerScriptInfoModes.OnSchedule && c.Interval < 100)
                    {
                        MessageBoxHelper.ShowError(OwnerWindow, ResourcesHelper.GetValue(nameof(EditScriptDataUserControl_IntervalIsNotValidAndMustBeAtLeast100ms_)));
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The public Save does not re-select the script in the explorer.
        /// </summary>
        public bool Save()
        {
            return this.Save(false);
        }

        /// <summary>
        /// Validates, writes the editor or workspace content into Script, and applies timer header
        /// and schedule data. It then raises the add or update events, applies the refresh checkbox
        /// and records undo information, and updates add state and the explorers. Returns true only
        /// if all of this ran. The tab flags are reset outside TryRun.
        /// </summary>
        private bool Save(bool updateScriptsExplorerSelection = true)
        {
            bool isSaved = false;
            OwnerWindow.TryRun(() =>
            {
                if (Validate())
                {
                    // Blocks mode stores the Base64 workspace XML together with the generated Lua
                    // from the editor, then clears the workspace modified flag.
                    if (IsBlocksEditorActivated)
                    {
                        Script.SaveBlocksDefinition(BlocksEditor.Workspace.ToXmlBase64(), Editor.Text);
                        BlocksEditor.Workspace.SetModified(false);
                    }
                    else
                    {
                        Script.Script = Editor.Text;
                    }

                    // An empty new script that is not a timer is not added. isSaved stays false,
                    // so the tab stays marked as modified.
                    if (string.IsNullOrWhiteSpace(Script.Script) && IsAddState &&
                        !IsTimerScript) //Nothing to do. Do not add empty script.
                    {
                        return;
                    }

                    if (IsTimerScript &&
                        Script is TimerScriptInfo tsc)
                    {
                        // The header values are applied before the events are raised, so listeners
                        // see the final timer settings.
                        if (HeaderContent is TimerScriptHeaderControl c)
                        {
                            c.ApplyTo(tsc);
                        }
                        if (this._timerScheduleChanged)
                        {
                            tsc.ScheduleDataJson = _scheduleDataJson;
                            this._timerScheduleChanged = false;
                        }
                    }


                    if (IsAddState)
                    {
                        // Broadcast that a new script has been added.
                        OnAddedNewScript(Script);
                    }
                    else
                    {
                        // Broadcast that an existing package script has been updated.
                        OnUpdatedScript(Script);
                    }

                    // Broadcast both events above in the same single event.
                    OnUpdatedOrAddedScript(Script, IsAddState);

                    if (DataElementInfo != null && HeaderContent is RefreshOnDataChangeHeaderControl refreshControl)
                    {
                        DataElementInfo.TriggerRefreshScriptOnLoad =
                            refreshControl.IsChecked?.Not() ?? DataElementInfo.TriggerRefreshScriptOnLoad;
                    }

                    isSaved = true;

                    if (this.UpdateUndoActionList)
                    {
                        //Broadcast changes to undo| before maybe create mirrored objects

                        if (Script is ControlEventScriptInfo && _oldControlEventScripts != null)
                        {
                            // The script's control comes from CurrentObject, with EventControl as
                            // the fallback, the same order as in Refresh.
                            var scriptCtrl = (CurrentObject as ControlInfo) ?? EventControl;
                            // An undo action is created only when the collection differs from the
                            // snapshot. The property change is raised in a scope that creates no
                            // undo action of its own, so only the explicit one is recorded.
                            if(scriptCtrl.Events.GotUpdated(_oldControlEventScripts))
                            {
                                App.UndoManager.AddPropertyUndoAction(scriptCtrl, nameof(ControlInfo.Events),
                                    _oldControlEventScripts, scriptCtrl.Events.Clone());

                                _oldControlEventScripts =
                                    scriptCtrl.Events.Clone() as EventScriptInfoCollection<ControlEventScriptInfo>;

                                using (var s = ObjectContext.BeginScopeWithNoUndoActionCreation())
                                {
                                    scriptCtrl.RaisePropertyChanged(nameof(ControlInfo.Events));
                                }
                            }
                        }
                        else if (Script is ActivationScriptInfo)
                        {
                            // needsUpdate is null when there is no snapshot. Anything but true
                            // raises the change with the old and new script.
                            var needsUpdate = _oldActivationScript?.Script?.Equals(Script.Script);
                            if (needsUpdate != true)
                            {
                                (CurrentObject as ScreenInfo ??
                                 ObdenixProject.Package.Screens[MainWindow.Current.ViewModel.CurrentScreenIndex])
                                .RaiseDesignPropertyChanged(nameof(ScreenInfo.ActivationScript),
                                    _oldActivationScript, Script);
                                _oldActivationScript = Script.Clone() as ScriptInfo;
                            }
                        }
                    }

                    // After a successful add the script counts as existing. An existing non-timer
                    // script saved empty goes back to add state, so its next save raises
                    // AddedNewScript again.
                    if (IsAddState)
                    {
                        IsAddState = false;
                    }
                    // If the script is empty, it is considered to be in add state (re-add script).
                    else if (string.IsNullOrWhiteSpace(Script.Script) && !IsTimerScript)
                    {
                        IsAddState = true;
                    }

                    // The script tree is rebuilt from the package, so new or renamed scripts
                    // appear.
                    LoadScriptsTreeViewItems();
                    if (updateScriptsExplorerSelection)
                        UpdateScriptsExplorerSelection();
                    MainWindow.Current.ViewModel.UpdateScriptsInPackageExplorer(true);
                }
            });
            // The tab's flag and display name are updated after a successful save, because the
            // name may have changed through the settings dialog.
            if (isSaved)
            {
                _scriptSettingsChanged = false;
                if (_tabManager.ActiveTab != null)
                {
                    _tabManager.ActiveTab.IsModified = false;
                    _tabManager.ActiveTab.DisplayName = GetTabDisplayName(_tabManager.ActiveTab.ScriptData);
                }
            }
            return isSaved;
        }

        /// <summary>
        /// The first validation in the process warms up the interpreter inside a task runner.
        /// Function scripts with parameters first ask for parameter values, and cancelling that
        /// dialog stops the validation. The text currently in the editor is validated, not the
        /// stored script.
        /// </summary>
        private void OnValidateButtonClick(object sender, RoutedEventArgs e)
        {
            OwnerWindow.TryRun(async () =>
            {
                if (!ScriptWarmUpCalled)
                {
                    await TaskRunner.RunAsync(this.OwnerWindow,
                        new TaskRunnerSettings(
                            ResourcesHelper.GetValue(nameof(_General_TestingScript)), null, 300,
                            1000), () =>
                        {
                            ScriptWarmUpCalled = true;
                            MoonSharp.Interpreter.Script.WarmUp();
                        });
                }

                string script = Editor.Text;
                var info = ObdenixProject.Package;
                // The screen index comes from the shared object context, not from the view model.
                var screen = ObjectContext.Get<int>(nameof(ObdenixProject.CurrentScreenIndex));
                Dictionary<string, object>? parameterValues = null;

                if (Script is FunctionScriptInfo fn && fn.Parameters.Count > 0)
                {
                    var paramDlg = new EditFunctionScriptValidationParametersDialog(fn)
                    {
                        Owner = this.OwnerWindow
                    };
                    if (paramDlg.ShowDialog() == false)
                    {
                        return;
                    }
                    parameterValues = paramDlg.ParameterValues;
                }

                var result = ScriptValidationHelper.RunValidation(
                    this.OwnerWindow, Script, script, info, screen,
                    _additionalDataType, _additionalData, _mockType,
                    CurrentObject, EventControl, DataElementInfo,
                    ExpectedScriptReturnType, parameterValues);

                // A null result shows no dialog.
                if (result != null)
                {
                    CreateOrUpdateValidationResultDialog(result.Value.validator, result.Value.returnValue, result.Value.returnType);
                }
            });
        }

        /// <summary>
        /// The result dialog is reused while it is still loaded. Once closed, a new one is created
        /// on the next run.
        /// </summary>
        private void CreateOrUpdateValidationResultDialog(ScriptValidator validator, object? returnValue = null, Type? returnType = null)
        {
            if (_showValidationResultDialog == null || !_showValidationResultDialog.IsLoaded)
                _showValidationResultDialog = new ShowValidationResultDialog() { Owner = this.OwnerWindow };
            _showValidationResultDialog.Update(validator.Logs, returnValue, returnType);
            _showValidationResultDialog.Show();
        }

        /// <summary>
        /// Stores a named block from the save-block dialog in the snippets' saved blocks.
        /// </summary>
        public void AddSaveBlock(string name, string blockXml)
        {
            this.OwnerWindow.TryRun(() =>
            {
                _snippets.AddToSavedBlocks(name, blockXml);
            });
        }

        /// <summary>
        /// Implementation of the GetCodeSnippetsCollection method
        /// of the <see cref="IScriptEditorControl"/> interface.
        /// </summary>
        ObservableCollection<SnippetNodeItem>? IScriptEditorControl.GetCodeSnippetsCollection()
        {
            return _codeSnippetsCollection;
        }

        /// <summary>
        /// Implementation of the SetCodeSnippetsCollection method
        /// of the <see cref="IScriptEditorControl"/> interface.
        /// </summary>
        void IScriptEditorControl.SetCodeSnippetsCollection(ObservableCollection<SnippetNodeItem>? codeSnippetsCollection)
        {
            _codeSnippetsCollection = codeSnippetsCollection;
        }

        #endregion

        private void OnValidateBlocksButtonClick(object sender, RoutedEventArgs e)
        {
            this.OwnerWindow.TryRun(() =>
            {
                if (this.IsBlocksEditorActivated)
                {
                    if (BlocksEditor.Workspace.Validate())
                    {
                        MessageBoxHelper.Show(this.OwnerWindow,
                            ResourcesHelper.GetValue(nameof(EditScriptDataUserControl_TheBlocksAreAllValid_)));
                    }
                }
            });
        }

        /// <summary>
        /// Writes the workspace XML to a new temp file and opens it with the shell's default
        /// program for that file.
        /// </summary>
        private void OnOpenBlocksXmlButtonClick(object sender, RoutedEventArgs e)
        {
            this.OwnerWindow.TryRun(() =>
            {
                var xml = BlocksEditor.Workspace.ToXml(false);
                var file = Path.GetTempFileName();
                File.WriteAllText(file, xml);
                Process.Start(new ProcessStartInfo(file){UseShellExecute = true});
            });
        }

        /// <summary>
        /// Regenerates the Lua shown under the blocks. On failure the exception text is appended to
        /// the current editor text below a "----" line and logged, so the text editor shows the
        /// error.
        /// </summary>
        private void GenerateCode()
        {
            try
            {
                string generatedCode = Blockx.Lua.WorkspaceToCode(BlocksEditor.Workspace);
                Editor.Text = generatedCode;
            }
            catch (Exception e)
            {
                var newText = this.Editor.Text + "\n" + "----" + "\n" + e;
                this.Editor.Text = newText;
                LogHelper.Error(e);
            }
        }

        /// <summary>
        /// Loads the items of the script explorer from the package.
        /// </summary>
        private void LoadScriptsTreeViewItems()
        {
            ScriptsExplorerItems = PackageHelper.GetTreeViewNodeForScriptsWithoutRoot(ObdenixProject.Package);
        }

        /// <summary>
        /// Changes the script in the currently open editor dialog or window.
        /// </summary>
        /// <param name="script">The data needed for changing the script.
        /// It is needed to load the script from the package again,
        /// if the new script is the same as the old, because the
        /// script info object could have been changed by the last script edit dialog.
        /// We also need the data info object, that refers to the new script.</param>
        /// <param name="viaDoubleClick">If <c>true</c>, the same method is been executed that wants to change the script content and the script content was changed.</param>
        /// <returns><c>true</c> if it was successful to change the script, otherwise <c>false</c>.</returns>
        /// <remarks>
        /// This method also handles the case, that the user wants to open the same script info object as was currently open.
        /// </remarks>
        private bool ChangeScript((ScreenInfo screenInfo, object dataInfo, ScriptInfo scriptInfo) script, bool viaDoubleClick = false)
        {
            // Outside one-script mode a script change opens or activates a tab. In one-script mode
            // the legacy path asks about unsaved changes.
            if (!_oneScriptMode)
            {
                return ChangeScriptViaTab(script, viaDoubleClick);
            }

            return ChangeScriptLegacy(script, viaDoubleClick);
        }

        /// <summary>
        /// Ignored while debugging or when the requested script is already shown. The current tab's
        /// state is captured without writing to the script. The target tab is found or opened, and
        /// its state restored. Unsaved edits therefore stay in their tab and no prompt appears.
        /// </summary>
        private bool ChangeScriptViaTab((ScreenInfo screenInfo, object dataInfo, ScriptInfo scriptInfo) script, bool viaDoubleClick)
        {
            if (IsDebugProcess) return false;

            if (Script != null && script.scriptInfo.Equals(Script))
            {
                return false;
            }

            _addItemsToCompletion = true;

            // Save the current tab state before switching
            SaveCurrentTabState(false);

            // Find or create tab for the new script
            var newTab = _tabManager.OpenOrActivateTab(script);
            newTab.DisplayName = GetTabDisplayName(script);

            // Restore the new tab state
            RestoreTabState(newTab, viaDoubleClick);
            UpdateTabBarVisibility();
            
            return true;
        }

        /// <summary>
        /// If the current script has changes, asks to save, discard or cancel. Returns false for
        /// the same script, for cancel, or when validation fails before a save. Otherwise it shows
        /// the new script and returns true.
        /// </summary>
        private bool ChangeScriptLegacy((ScreenInfo screenInfo, object dataInfo, ScriptInfo scriptInfo) script, bool viaDoubleClick)
        {
            _addItemsToCompletion = true;

            //The same script as before has been clicked
            if (Script != null && script.scriptInfo.Equals(Script))
            {
                return false;
            }

            if (Script != null && HasChangesInternal() == true)
            {
                var result = MessageBoxHelper.Select(this.OwnerWindow, ResourcesHelper.GetValue(nameof
                    (SyntaxEditorChangeScriptWarningDialog_DoYouWantToSaveTheScript_)),
                    new Dictionary<string, int>()
                    {
                        {ResourcesHelper.GetValue(nameof(_General_Save)), 1},
                        {ResourcesHelper.GetValue(nameof(_General_Don_tSave)), 2},
                        {ResourcesHelper.GetValue(nameof(_General_Cancel)), 0},
                    });


                if (result == 1)
                {
                    if (Validate())
                    {
                        // CurrentScriptData is switched before Save runs, so members derived from
                        // it, such as DataElementInfo and CurrentObject, already refer to the new
                        // script during that save.
                        CurrentScriptData = script;
                        Save(false);
                    }
                    else
                    {
                        return false;
                    }

                }
                else if (result == 2)
                {
                    CurrentScriptData = script;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                CurrentScriptData = script;
            }
            PrepareAndRefreshScript(viaDoubleClick);
            
            return true;
        }

        /// <summary>
        /// Clears add state and the completion state, reloads a file script from the package's temp
        /// resources folder if the file exists, and refreshes. If the tab for this script is marked
        /// as modified, its unsaved blocks or text are then put back.
        /// </summary>
        private void PrepareAndRefreshScript(bool viaDoubleClick)
        {
            if (IsAddState)
            {
                IsAddState = false;
            }
            _session = new SimpleCompletionSession(null);
            _codeSnippetsCollection = null;

            _addItemsToCompletion = true;
            _snippetsloadedForScriptMode = false;
            LuaScriptBox.CurrentFilter = string.Empty;
            //If its a fileScript and file exits write it script.
            if (CurrentScriptData.Value.scriptInfo is FileScriptInfo fileScript)
            {
                // File scripts are read from disk each time they are shown, so the editor starts
                // from the current file content.
                var fullScriptPath = Path.Combine(MainWindow.Current.ViewModel.TempPackageResourcesFolderPath, fileScript.Path);
                if (File.Exists(fullScriptPath))
                {
                    var scriptData = File.ReadAllText(fullScriptPath);
                    fileScript.Script = scriptData;
                }

            }
            // After a double click in the explorer the explorer selection is left as it is.
            Refresh(CurrentScriptData.Value.scriptInfo, !viaDoubleClick);

            // Restore unsaved content for tabs switching between tabs
            // (editor text differs from saved script). This happens on tab switching.
            var newTab = _tabManager.FindTab(CurrentScriptData.Value.scriptInfo);
            if (newTab != null && newTab.IsModified && newTab.EditorText != null)
            {
                if (IsBlocksEditorActivated && newTab.BlocksXmlBase64 != null)
                {
                    // Block XML that cannot be loaded is ignored, and the workspace keeps the
                    // content that Refresh loaded.
                    try { BlocksEditor.Workspace.FromXmlBase64(newTab.BlocksXmlBase64); }
                    catch { }
                }
                else if (!IsBlocksEditorActivated)
                {
                    Editor.Text = newTab.EditorText;
                }
            }
        }
        #endregion

        #region Event handlers; one-shot, localized subscriptions
        private void OnEditorDocumentParseDataChanged(object sender, EventArgs e)
        {
            this.OwnerWindow.TryRun(() =>
            {
                ILLParseData? parseData = this.Editor.Document.ParseData as ILLParseData;
                if (parseData != null)
                {
                    IParseError? error = parseData.Errors?.FirstOrDefault();
                    if (error != null)
                    {
                        this.StatusWarningIcon.Visibility = Visibility.Visible;
                        StatusMessageText.Text =
                            $"Line {(error.PositionRange.StartPosition.Line + 1)}: {error.Description}";
                    }
                    else
                    {
                        StatusWarningIcon.Visibility = Visibility.Collapsed;
                        StatusMessageText.Text = string.Empty;
                    }
                }

                // Update modified indicator for the active tab in multi-tab mode
                if (_tabManager.ActiveTab != null && !_tabSwitchInProgress)
                {
                    _tabManager.ActiveTab.IsModified = HasChangesInternal();
                }
            });
        }

        /// <summary>
        /// Double-clicking an error in the list moves the caret to the error's start and focuses
        /// the editor.
        /// </summary>
        private void OnErrorListViewDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OwnerWindow.TryRun(() =>
            {
                if (((ListBox)sender).SelectedItem is IParseError error)
                {
                    Editor.ActiveView.Selection.StartPosition = error.PositionRange.StartPosition;
                    Editor.Focus();
                }
            });
        }

        /// <summary>
        /// Ctrl+S in the editor saves. Both the Ctrl modifier and the S key are read from the
        /// global keyboard state.
        /// </summary>
        private async void OnEditorKeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) > 0 && Keyboard.IsKeyDown(Key.S))
            {
                e.Handled = true;
                Save();
            }
        }

        /// <summary>
        /// After a '.' the token two characters before the caret is checked, which is the character
        /// before the dot. Example: in "foo." with the caret after the dot, that is the last "o" of
        /// "foo". Only a "DotName" token opens the list.
        /// </summary>
        private void OnEditorKeyUp(object sender, KeyEventArgs e)
        {
            // Listen for the period key to open the completion list.
            if (e.Key == Key.OemPeriod)
            {
                // Get the word before
                ActiproSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor s = sender as ActiproSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor;
                var tokenText = s.Document.CurrentSnapshot
                    .GetReader(s.ActiveView.Selection.CaretOffset - 2).Token.Key;
                if (tokenText != null && tokenText.Equals("DotName"))
                {
                    ShowCompletionList();
                }
            }
        }

        /// <summary>
        /// In blocks mode without modifiers, Delete or Backspace outside a TextBox removes the
        /// selected block and copies it to the clipboard, instead of passing the key on.
        /// </summary>
        protected override async void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (IsBlocksEditorActivated && Keyboard.Modifiers == ModifierKeys.None)
            {
                if (e.Key == Key.Delete || e.Key == Key.Back)
                {
                    if (!(Keyboard.FocusedElement is TextBox))
                    {
                        e.Handled = true;
                        await OwnerWindow.TryRunAsync(async () => await BlocksEditor.Workspace.RemoveSelectedBlockAndCopyToClipboardAsync());
                    }
                }
                base.OnPreviewKeyDown(e);
            }
        }
        #endregion

        #region Code Snippets

        /// <summary>
        /// Loads the snippet definitions from an embedded resource. A missing resource or an empty
        /// result gives an empty folder.
        /// </summary>
        private static ICodeSnippetFolder LoadCodeSnippetFolderFromResources()
        {
            ICodeSnippetFolder snippetFolder = new CodeSnippetFolder(string.Empty);
            CodeSnippetSerializer serializer = new CodeSnippetSerializer();
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string filePath = "Obdenix.Designer.Scripting.SyntaxEditor.Snippets.all.snippet";

            using Stream? stream = executingAssembly.GetManifestResourceStream(filePath);
            if (stream != null)
            {
                IEnumerable<ICodeSnippet?>? snippets = serializer.LoadFromStream(stream);
                if (snippets != null)
                    foreach (ICodeSnippet snippet in snippets)
                    {
                        snippetFolder.Items.Add(snippet);
                    }

            }
            return snippetFolder;
        }

        private static void OnRequestIntelliPromptAutoCompleteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            (sender as EditScriptDataUserControl)!.ShowCompletionList();
        }

        /// <summary>
        /// Opens and fills the completion list. The layer is the number of dots in the expression
        /// before the caret, so "a.b" gives 1. The session is then configured, filled with
        /// functions, variables and indices, sorted and filtered. Any exception is shown in an
        /// error box.
        /// </summary>
        private void ShowCompletionList()
        {
            try
            {
                if (!CanShowCompletionList()) return;
                // Without this, the completion might be shown, but then loose its focus
                // from the slightest mouse change and closes again. This is the reason
                // why we want the SyntaxEditor steal the focus in the first place.
              
                Editor.Focus();

                int layer = 0;

                // Now determine "dot" layer; 0 for global variables, 1 for a.b, 2 for a.b.c, etc.
                if (Editor.ActiveView.Selection.CaretPosition.Character > 0)
                {
                    // The caret line is used only if the text has that many lines. Otherwise the
                    // layer stays 0.
                    if (Editor.Text.Split('\n').Length > Editor.ActiveView.Selection.CaretPosition.Line)
                    {
                        string line = Editor.Text.Split('\n')[Editor.ActiveView.Selection.CaretPosition.Line];
                        line = line.TrimEnd('\r');
                        line = line.Substring(0, Editor.ActiveView.Selection.CaretPosition.Character);
                        line = line.Split(_pathSeperators).Last();

                        if (line.EndsWith(".."))
                        {
                            // Do not show functions, if there are two consecutive dots.
                            return;
                        }

                        layer = line.Count(c => c == '.');
                }
            }

                // An already open session is reused and only refilled.
                if (!_session.IsOpen)
                {
                    this._session.Open(this.Editor.ActiveView);
                }

                this._session.LayerCount = layer;
                this._session.CanFilterUnmatchedItems = true;
                this._session.CanCommitWithoutPopup = true;
                this._session.MatchOptions = CompletionMatchOptions.UseShorthand | CompletionMatchOptions.TargetsDisplayText;
                this._session.AddFunctionsAndVariables(Editor);
                this._session.AddPrecedingIndices(Editor);
                this._session.SortItems();
                this._session.ApplyFilters();
            }
            catch (Exception e)
            {
                MessageBoxHelper.ShowError(OwnerWindow, e);
            }
        }

        /// <summary>
        /// Refuses the list in a read-only editor, inside a string token past its start, and on the
        /// forbidden token ids. It also refuses after a quoted Default token, directly or with a
        /// Name in between, and for token 45 when it follows token 3 or 4.
        /// </summary>
        private bool CanShowCompletionList()
        {
            if (Editor.Document.IsReadOnly) return false;

            ITextSnapshotReader? reader = Editor.ActiveView.GetReader();
            if (reader.Token.Key == "String")
            {
                if(Editor.ActiveView.Selection.CaretOffset > reader.Token.StartOffset)
                {
                    return false;
                }
            }
            else if (_forbiddenTokensForIntellisenseActivation.Contains(reader.Token.Id))
            {
                return false;
            }

            // The reader steps back to the token before the caret token, and for a Name token one
            // further.
            reader.GoToPreviousToken();
            if (reader.Token.Key == "Name")
            {
                reader.GoToPreviousToken();
                if (reader.Token.Key == "Default")
                {
                    if (reader.TokenText.StartsWith("\"") || reader.TokenText.StartsWith("'"))
                    {
                        return false;
                    }
                }
            }

            if (reader.Token.Key == "Default")
            {
                if (reader.TokenText.StartsWith("\"") || reader.TokenText.StartsWith("'"))
                {
                    return false;
                }
            }

            if (reader.Token.Id == 45)
            {
                reader.GoToPreviousToken();
                if (reader.Token.Id == 4 || reader.Token.Id == 3)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Ctrl+F opens the search dialog instead of the editor's own handling.
        /// </summary>
        private void Editor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.F)
        {
            e.Handled = true;
            ShowSearchDialog();
        }
        }

        #endregion

        #region Tab Management
        /// <summary>
        /// Saves the current editor/BlocksEditor state into the <see cref="ScriptTabState"/> for the active tab.
        /// </summary>
        private void SaveCurrentTabState(bool persistToModel = true)
        {
            if (_tabSwitchInProgress) return; // Don't save during restore
            
            // Nothing is captured when there is no active tab or no script.
            var tab = _tabManager.ActiveTab;
            if (tab == null || Script == null) return;

            // The tab keeps the editor text, mode, modified flag and name. With persistToModel
            // false, as used on tab switches and closing, nothing is written into the ScriptInfo.
            tab.EditorText = Editor.Text;
            tab.IsBlockMode = IsBlocksEditorActivated;
            tab.IsModified = HasChangesInternal();
            tab.DisplayName = GetTabDisplayName(tab.ScriptData);
            
            if (IsBlocksEditorActivated)
            {
                try
                {
                    // In blocks mode the workspace is stored as Base64 XML. Errors are ignored, so
                    // a tab switch never fails on it.
                    tab.BlocksXmlBase64 = BlocksEditor.Workspace.ToXmlBase64();
                    if (persistToModel)
                    {
                        // When persisting, the Lua is generated straight from the workspace and
                        // saved together with the definition.
                        string generatedCode = Blockx.Lua.WorkspaceToCode(BlocksEditor.Workspace);
                        Script.SaveBlocksDefinition(tab.BlocksXmlBase64, generatedCode);
                    }
                }
                catch { /* Don't fail on state save */ }
            }
            else if (persistToModel)
            {
                Script.Script = Editor.Text;
            }

            // Save caret position
            try
            {
                // The caret is taken from the end of the selection.
                tab.CaretLine = Editor.ActiveView.Selection.EndPosition.Line;
                tab.CaretCharacter = Editor.ActiveView.Selection.EndPosition.Character;
            }
            catch { /* Position may not be available */ }
        }

        /// <summary>
        /// Restores the editor/BlocksEditor state from a <see cref="ScriptTabState"/>.
        /// Called when switching to a tab.
        /// </summary>
        private void RestoreTabState(ScriptTabState tab, bool viaDoubleClick = false)
        {
            // Loads the tab's script through PrepareAndRefreshScript, then puts back unsaved
            // blocks or text and the caret. _tabSwitchInProgress stays set for the whole restore
            // and is cleared in finally, even when loading throws.
            if (tab == null) return;
            _tabSwitchInProgress = true;
            try
            {
                CurrentScriptData = tab.ScriptData;
                PrepareAndRefreshScript(viaDoubleClick);

                // Restore unsaved content if the tab has been modified
                if (tab.IsModified && tab.EditorText != null)
                {
                    if (IsBlocksEditorActivated && tab.BlocksXmlBase64 != null)
                    {
                        try { BlocksEditor.Workspace.FromXmlBase64(tab.BlocksXmlBase64); }
                        catch { /* Block XML may not be parseable */ }
                    }
                    else if (!IsBlocksEditorActivated)
                    {
                        Editor.Text = tab.EditorText;
                    }
                }

                // Restore caret position
                try
                {
                    // A caret at 0,0 is left where Refresh put it.
                    if (tab.CaretLine > 0 || tab.CaretCharacter > 0)
                    {
                        Editor.ActiveView.Selection.CaretPosition = new TextPosition(tab.CaretLine, tab.CaretCharacter);
                    }
                }
                catch { /* Position may not be available */ }
            }
            finally
            {
                _tabSwitchInProgress = false;
            }
        }

        /// <summary>
        /// Closes a tab with an unsaved-changes prompt if the tab has been modified.
        /// </summary>
        private void CloseTab(ScriptTabState tab)
        {
            // Closes a tab. A modified tab first prompts to save, and Cancel keeps it open. Saving
            // a background tab makes it active first, because Save works on the editor content. A
            // failed save also keeps the tab open. Afterwards the next active tab is loaded, or
            // the editor is cleared when none remain.
            if (tab == null) return;

            // Save state of the currently active tab before potentially switching
            if (tab == _tabManager.ActiveTab)
            {
                // The active tab's latest edits are captured first, so its modified flag is
                // current for the prompt.
                SaveCurrentTabState(false);
            }

            // If the tab has unsaved changes, prompt the user
            if (tab.IsModified)
            {
                var result = MessageBoxHelper.ConfirmOrClose(OwnerWindow,
                    ResourcesHelper.GetValue(nameof(_General_DoYouWantToSaveYourChanges_)));

                if (result == null)
                {
                    // Cancel the close operation
                    return;
                }

                if (result == true)
                {
                    if (tab == _tabManager.ActiveTab)
                    {
                        if (!Save()) return;
                    }
                    else
                    {
                        // Save any unsaved state from the currently active tab
                        var currentTab = _tabManager.ActiveTab;
                        SaveCurrentTabState(false);

                        // Switch to the tab to save it
                        _tabManager.SetActiveTabDirect(tab);
                        RestoreTabState(tab);
                        if (!Save()) return;
                    }
                }
            }

            // Whether the closed tab was active decides whether the tab manager's new active tab
            // must be loaded.
            var wasActive = tab == _tabManager.ActiveTab;
            _tabManager.CloseTab(tab);

            // Switch to the new active tab, or clear the editor
            if (wasActive && _tabManager.ActiveTab != null)
            {
                RestoreTabState(_tabManager.ActiveTab);
            }
            else if (_tabManager.OpenTabs.Count == 0)
            {
                // No tabs left - clear editor
                _session = new SimpleCompletionSession(null);
                _codeSnippetsCollection = null;
                Refresh(null, false, resetSnippets: false);
            }

            UpdateTabBarVisibility();
        }

        /// <summary>
        /// Handles left-click on a tab to make it active.
        /// </summary>
        private void OnTabMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OwnerWindow.TryRun(() =>
            {
                if (IsDebugProcess) return;

                // Clicking the tab that is already active does nothing. Otherwise the current
                // state is captured before the other tab is loaded.
                if (sender is FrameworkElement fe && fe.DataContext is ScriptTabState tab)
                {
                    if (tab == _tabManager.ActiveTab) return;

                    SaveCurrentTabState(false);
                    _tabManager.SetActiveTabDirect(tab);
                    RestoreTabState(tab);
                }
            });
        }

        /// <summary>
        /// Handles middle-click on a tab to close it.
        /// </summary>
        private void OnTabMouseDown(object sender, MouseButtonEventArgs e)
        {
            OwnerWindow.TryRun(() =>
            {
                // Only a middle click closes the tab, and the event is then marked as handled.
                if (e.ChangedButton == MouseButton.Middle)
                {
                    if (sender is FrameworkElement fe && fe.DataContext is ScriptTabState tab)
                    {
                        CloseTab(tab);
                        e.Handled = true;
                    }
                }
            });
        }

        /// <summary>
        /// Handles tab selection from the BrowserTabBar control.
        /// </summary>
        private void OnBrowserTabSelected(object sender, TabActionEventArgs e)
        {
            OwnerWindow.TryRun(() =>
            {
                // Same switching steps as a left click, but the tab comes from the tab bar's
                // event.
                if (IsDebugProcess) return;

                if (e.Item is ScriptTabState tab)
                {
                    if (tab == _tabManager.ActiveTab) return;

                    SaveCurrentTabState(false);
                    _tabManager.SetActiveTabDirect(tab);
                    RestoreTabState(tab);
                }
            });
        }

        /// <summary>
        /// Handles middle-click on a tab (from BrowserTabBar) to close it.
        /// </summary>
        private void OnBrowserTabMiddleClicked(object sender, TabActionEventArgs e)
        {
            OwnerWindow.TryRun(() =>
            {
                if (e.Item is ScriptTabState tab)
                {
                    CloseTab(tab);
                }
            });
        }

        /// <summary>
        /// Handles close button click on a tab (from BrowserTabBar).
        /// </summary>
        private void OnTabCloseButtonClicked(object sender, RoutedEventArgs e)
        {
            OwnerWindow.TryRun(() =>
            {
                if (sender is FrameworkElement fe && fe.DataContext is ScriptTabState tab)
                {
                    CloseTab(tab);
                }
            });
        }

        /// <summary>
        /// Context menu: Close this tab.
        /// </summary>
        private void OnTabContextMenuClose(object sender, RoutedEventArgs e)
        {
            OwnerWindow.TryRun(() =>
            {
                if (sender is MenuItem menuItem)
                {
                    var tab = GetTabFromContextMenu(menuItem);
                    if (tab != null)
                    {
                        CloseTab(tab);
                    }
                }
            });
        }

        /// <summary>
        /// Context menu: Close other tabs.
        /// </summary>
        private void OnTabContextMenuCloseOthers(object sender, RoutedEventArgs e)
        {
            OwnerWindow.TryRun(() =>
            {
                if (sender is MenuItem menuItem)
                {
                    var keepTab = GetTabFromContextMenu(menuItem);
                    if (keepTab != null)
                    {
                        // Close all tabs except the one from context menu
                        foreach (var tab in _tabManager.OpenTabs.Where(t => t != keepTab).ToList())
                        {
                            // When closing others, Cancel on a prompt skips that tab and keeps it
                            // open, and so does a failed save. The remaining tabs are still
                            // processed.
                            if (tab.IsModified)
                            {
                                var result = MessageBoxHelper.ConfirmOrClose(OwnerWindow,
                                    ResourcesHelper.GetValue(nameof(_General_DoYouWantToSaveYourChanges_)));
                                if (result == null) continue;
                                if (result == true)
                                {
                                    if (tab != _tabManager.ActiveTab)
                                    {
                                        SaveCurrentTabState(false);
                                        _tabManager.SetActiveTabDirect(tab);
                                        RestoreTabState(tab);
                                    }
                                    if (!Save()) continue;
                                }
                            }
                            _tabManager.CloseTab(tab);
                        }
                        // Switch to the kept tab
                        if (_tabManager.ActiveTab != keepTab)
                        {
                            // The kept tab is activated and loaded if closing or saving left
                            // another tab active.
                            _tabManager.SetActiveTabDirect(keepTab);
                            RestoreTabState(keepTab);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Context menu: Close all tabs.
        /// </summary>
        private void OnTabContextMenuCloseAll(object sender, RoutedEventArgs e)
        {
            OwnerWindow.TryRun(() =>
            {
                // The list is copied because CloseTab changes OpenTabs while the loop runs.
                foreach (var tab in _tabManager.OpenTabs.ToList())
                {
                    CloseTab(tab);
                }
            });
        }

        /// <summary>
        /// Gets the tab from the context menu's bound root TabBar.
        /// </summary>
        private ScriptTabState? GetTabFromContextMenu(MenuItem menuItem)
        {
            // The menu item's context menu was opened on the tab element, whose DataContext is the
            // tab state.
            if (menuItem.Parent is ContextMenu contextMenu && contextMenu.PlacementTarget is FrameworkElement fe)
            {
                return fe.DataContext as ScriptTabState;
            }
            return null;
        }

        /// <summary>
        /// Updates the tab bar visibility based on whether there are open tabs.
        /// </summary>
        private void UpdateTabBarVisibility()
        {
            // With no tabs the editor section is replaced by the empty-state panel.
            var hasTabs = _tabManager.OpenTabs.Count > 0;
            this.TabBar.Visibility = hasTabs ? Visibility.Visible : Visibility.Collapsed;
            this.MainScriptSection.Visibility = hasTabs ? Visibility.Visible : Visibility.Collapsed;
            this.ScriptEditorEmptyState.Visibility = hasTabs ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Computes the display name for a tab from script data.
        /// </summary>
        private static string GetTabDisplayName((ScreenInfo screenInfo, object dataInfo, ScriptInfo scriptInfo) scriptData)
        {
            // Builds the tab name from the script data. Data event scripts use the data element's
            // name, activation scripts the screen title, and control events "name (context)". File
            // scripts lose a ".js" ending, for example "main.js" becomes "main". Each case falls
            // back to the script name or an empty string.
            var script = scriptData.scriptInfo;
            if (script == null) return string.Empty;

            switch (script)
            {
                case DataEventScriptInfo:
                    var dataName = (scriptData.dataInfo as DataElementInfo)?.Name;
                    return !string.IsNullOrEmpty(dataName) ? dataName : script.Name ?? string.Empty;
                case ActivationScriptInfo:
                    var screenName = scriptData.screenInfo?.Title;
                    return !string.IsNullOrEmpty(screenName) ? screenName : script.Name ?? string.Empty;
                case ControlEventScriptInfo ctrlScript:
                    var controlDisplayName = PackageHelper.GetControlDisplayNameWithContext(scriptData.screenInfo, scriptData.dataInfo as ControlInfo);
                    return !string.IsNullOrEmpty(controlDisplayName)
                        ? ctrlScript.Name + " (" + controlDisplayName + ")"
                        : ctrlScript.Name ?? string.Empty;
                case FileScriptInfo fileScript:
                    return fileScript.Name.EndsWith(".js", StringComparison.OrdinalIgnoreCase)
                        ? fileScript.Name[..^3]
                        : fileScript.Name ?? string.Empty;
                default:
                    return script.Name ?? string.Empty;
            }
        }

        /// <summary>
        /// Gets a stable project key for the current package, used to key open-tab persistence.
        /// </summary>
        private string? GetProjectKey()
        {
            // The package manifest ID keys the tab persistence. A missing ID or an exception gives
            // null, and tabs are then neither saved nor restored.
            try
            {
                var id = ObdenixProject.Package?.Manifest?.ID;
                if (!string.IsNullOrEmpty(id)) return id;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Persists the current open tabs to settings so they survive app restart.
        /// </summary>
        private void SaveOpenTabsToSettings()
        {
            // Stores enough to find each open tab's script again: name, type name, context (data
            // element name or control ID), control ID and screen title.
            try
            {
                var key = GetProjectKey();
                if (string.IsNullOrEmpty(key)) return;

                var identifiers = _tabManager.OpenTabs.Select(tab => new ScriptTabIdentifier
                {
                    ScriptName = tab.ScriptInfo?.Name,
                    ScriptTypeName = tab.ScriptInfo?.GetType().Name,
                    ContextName = (tab.ScriptData.Context as DataElementInfo)?.Name ?? (tab.ScriptData.Context as ControlInfo)?.ID,
                    ContextId = (tab.ScriptData.Context as ControlInfo)?.ID,
                    ScreenName = tab.ScriptData.ScreenInfo?.Title,
                }).ToList();

                SettingsHelper.SaveScriptEditorOpenTabs(key, identifiers);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Restores previously saved open tabs from settings after the editor opens.
        /// </summary>
        private void RestoreOpenTabs()
        {
            // Reads the tabs saved for this project and adds a tab for each saved entry that still
            // matches a package script and is not already open. The restored tabs do not become
            // active. The entry for the tab already shown is skipped. Errors are logged and
            // restoring stops.
            try
            {
                var key = GetProjectKey();
                if (string.IsNullOrEmpty(key)) return;

                var saved = SettingsHelper.ReadScriptEditorOpenTabs(key);
                if (saved == null || saved.Count == 0) return;

                var scripts = PackageInfoExtensions.GetScripts(ObdenixProject.Package);
                if (scripts == null) return;

                // Determine the initial script (already added in the constructor).
                // Avoid duplicates by comparing to what the editor currently shows.
                var currentTab = _tabManager.ActiveTab;
                var currentScriptName = currentTab?.ScriptData.Context is DataElementInfo cd ? cd.Name : (currentTab?.ScriptData.Context as ControlInfo)?.ID;
                var currentScreenName = currentTab?.ScriptData.ScreenInfo?.Title;

                // An entry matching the initial tab by MatchesIdentifier and also by context and
                // screen name is skipped.
                foreach (var identifier in saved)
                {
                    // Skip if it matches the initial script already added.
                    if (currentTab != null && MatchesIdentifier(currentTab, identifier))
                    {
                        var currentContext = currentScriptName;
                        if ((identifier.ContextName ?? string.Empty) == (currentContext ?? string.Empty) &&
                            (identifier.ScreenName ?? string.Empty) == (currentScreenName ?? string.Empty))
                        {
                            continue;
                        }
                    }

                    // Every non-empty field of the entry must match: script name, type name,
                    // screen title, control ID, and the context name as a data element name or
                    // control ID.
                    var matched = scripts.FirstOrDefault(s =>
                    {
                        if (s.Item3?.Name != identifier.ScriptName) return false;
                        if (!string.IsNullOrEmpty(identifier.ScriptTypeName)
                            && s.Item3.GetType().Name != identifier.ScriptTypeName) return false;
                        if (!string.IsNullOrEmpty(identifier.ScreenName)
                            && s.Item1?.Title != identifier.ScreenName) return false;
                        if (!string.IsNullOrEmpty(identifier.ContextId)
                            && (s.Item2 as ControlInfo)?.ID != identifier.ContextId) return false;
                        if (!string.IsNullOrEmpty(identifier.ContextName)
                            && (s.Item2 as DataElementInfo)?.Name != identifier.ContextName
                            && (s.Item2 as ControlInfo)?.ID != identifier.ContextName) return false;
                        return true;
                    });

                    // A tab is added only if no tab for that script exists. Its text and mode come
                    // from the package script.
                    if (matched != null && _tabManager.FindTab(matched.Item3) == null)
                    {
                        var scriptData = (matched.Item1, matched.Item2, matched.Item3);
                        var tab = new ScriptTabState(scriptData)
                        {
                            DisplayName = GetTabDisplayName(scriptData),
                            EditorText = matched.Item3.Script ?? string.Empty,
                            IsBlockMode = matched.Item3.CanUseBlocks(_additionalDataType),
                        };
                        _tabManager.OpenTabs.Add(tab);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Matches a tab to a saved entry by script name. When a control ID is stored it decides
        /// the match. Otherwise a stored context name must equal the data element name. With
        /// neither stored, the name alone matches.
        /// </summary>
        private static bool MatchesIdentifier(ScriptTabState tab, ScriptTabIdentifier identifier)
        {
            if (tab?.ScriptInfo == null || identifier == null) return false;
            if (tab.ScriptInfo.Name != identifier.ScriptName) return false;

            // For control events, match by control ID if available; otherwise by name
            if (!string.IsNullOrEmpty(identifier.ContextId))
                return (tab.ScriptData.Context as ControlInfo)?.ID == identifier.ContextId;

            if (!string.IsNullOrEmpty(identifier.ContextName))
                return (tab.ScriptData.Context as DataElementInfo)?.Name == identifier.ContextName;

            return true;
        }
        #endregion
        /// <summary>
        /// Uses one search dialog per control. A later call only updates the search text from the
        /// current selection and shows the dialog again.
        /// </summary>
        private void ShowSearchDialog()
        {
            this.OwnerWindow.TryRun(() =>
            {
                if (_syntaxEditorSearchViewDialog == null)
                {
                    _syntaxEditorSearchViewDialog =
                        new SyntaxEditorSearchViewDialog(Editor, _oneScriptMode) { Owner = OwnerWindow }
                        ;
                    _syntaxEditorSearchViewDialog.FindText = Editor.ActiveView.SelectedText;
                    _syntaxEditorSearchViewDialog.RequestToChangeScript +=
                        SyntaxEditorSearchViewDialog_RequestToChangeScript;
                    _syntaxEditorSearchViewDialog.Show();
                }
                else
                {
                    _syntaxEditorSearchViewDialog!.FindText = Editor.ActiveView.SelectedText;
                    _syntaxEditorSearchViewDialog.Visibility = Visibility.Visible;
                }
            });
        }
        #region Events raised from header controls
        /// <summary>
        /// Returns a context menu that only contains a Delete Item.
        /// </summary>
        private ContextMenu GetDeleteContextMenuItem(object value)
        {
            // The menu item keeps the tree leaf in Tag, and DeleteScriptMenuItem_Click reads it
            // back from there.
            var menu = new ContextMenu();
            var deleteItem = new MenuItem
            {
                Icon = "pb_icon_bin",
                Tag = value
            };
            LocalizationManager.SetResourceValue(LocalizationManager.Property(deleteItem, MenuItem.HeaderProperty), nameof(_General_Delete));
            deleteItem.Click += DeleteScriptMenuItem_Click;
            menu.Items.Add(deleteItem);
            return menu;
        }

        /// <summary>
        /// Updates the script explorer selection.
        /// </summary>
        private void UpdateScriptsExplorerSelection()
        {
            // Selects the tree leaf of the current script. File scripts match by name and other
            // scripts by Equals. The first match wins. Nothing happens in one-script mode.
            if (_oneScriptMode) return;
            TreeViewLeafItem? newSelectedItem = null;

            foreach (var leafItem in ScriptsExplorerItems.SelectMany(GetAllLeafItems))
            {
                ScriptInfo? script = null;
                // Leaves hold script data in one of two tuple shapes, and both are read.
                if (leafItem.Object is ValueTuple<ScreenInfo, InfoObject, ScriptInfo> scriptInfo)
                {
                    script = scriptInfo.Item3;
                }
                else if (leafItem.Object is ValueTuple<ScreenInfo, object, ScriptInfo> scriptData)
                {
                    script = scriptData.Item3;
                }

                if (Script is FileScriptInfo && script is FileScriptInfo)
                {
                    if (Script.Name != script.Name) continue;
                    newSelectedItem = leafItem;
                    break;
                }

                if (script.Equals(Script))
                {
                    newSelectedItem = leafItem;
                    break;
                }
            }

            if (newSelectedItem != null)
                newSelectedItem.IsSelected = true;
        }

        /// <summary>
        /// Walks the tree depth-first and yields only leaves, so nested folders are searched too.
        /// </summary>
        private IEnumerable<TreeViewLeafItem> GetAllLeafItems(TreeViewNodeItem node)
        {
            foreach (var child in node.Children)
            {
                if (child is TreeViewLeafItem leafItem)
                    yield return leafItem;
                else if (child is TreeViewNodeItem subNode)
                {
                    foreach (var item in GetAllLeafItems(subNode))
                        yield return item;
                }
            }
        }

        /// <summary>
        /// A search hit in another script first switches to that script, then repeats the search in
        /// it.
        /// </summary>
        private void SyntaxEditorSearchViewDialog_RequestToChangeScript(object sender, SyntaxEditorSearchViewDialogRequestToChangeScriptEventArgs e)
        {
            this.OwnerWindow.TryRun(() =>
            {
                ChangeScript(e.Script);
                _syntaxEditorSearchViewDialog!.FindAfterScriptLoad();
            });
        }

        /// <summary>
        /// Editor dialog settings button click event.
        /// </summary>
        private void OnSettingsButtonClick(object sender, RoutedEventArgs args)
        {
            // Timer scripts open the schedule settings. Function scripts open the function
            // settings dialog, and other types show a warning. A confirmed dialog marks the
            // settings as changed and updates the tree leaf and tab names. It then refreshes and
            // updates the package explorer.
            this.OwnerWindow.TryRun(() =>
            {
                if (Script is TimerScriptInfo)
                {
                    OpenTimerSettings();
                }
                else
                {
                    EditFunctionScriptSettingsDialog? dlg = Script is FunctionScriptInfo fs
                        ? new EditFunctionScriptSettingsDialog(fs)
                        {
                            Owner = OwnerWindow
                        }
                        : null;
                    if (dlg == null)
                    {
                        MessageBoxHelper.ShowWarning(OwnerWindow,
                            ResourcesHelper.GetValue(
                                nameof(EditScriptDataUserControl_ThereAreNoSettingsForThisTypeOfScript_)));
                        return;
                    }
                    if (dlg.ShowDialog().GetValueOrDefault())
                    {
                        this._scriptSettingsChanged = true;
                        // Update tree node display name if script name changed
                        if (ScriptsExplorerTreeView.SelectedItem is TreeViewLeafItem leaf)
                        {
                            // The leaf's name and data are both set to the possibly renamed script
                            // name.
                            leaf.Name = leaf.Data = dlg.Script.Name;
                        }
                        // Update tab display name
                        if (_tabManager.ActiveTab != null)
                        {
                            _tabManager.ActiveTab.DisplayName = GetTabDisplayName(_tabManager.ActiveTab.ScriptData);
                        }
                        Refresh(Script);
                        MainWindow.Current.ViewModel.UpdateScriptsInPackageExplorer(true);
                    }
                }
            });
        }

        /// <summary>
        /// Editor dialog show timer settings button click event.
        /// </summary>
        private void OnTimerSettingsButtonClick(object sender, RoutedEventArgs args)
        {
            OpenTimerSettings();
        }

        /// <summary>
        /// Switching a timer to a schedule requires a time data source. Without one a warning
        /// appears, and the header is set back to the previously selected mode. Otherwise the
        /// schedule dialog opens.
        /// </summary>
        private void OnTimerHeaderModeChangedToOnSchedule(object? sender, SelectionChangedEventArgs e)
        {
            this.OwnerWindow.TryRun(() =>
            {
                if (!MainWindow.Current.ViewModel.Package.Data.Elements.Any(a => a is TimeElementInfo))
                {
                    MessageBoxHelper.ShowWarning(this.OwnerWindow,
                        ResourcesHelper.GetValue(
                            nameof(_General_YouNeedToAddAtLeastOneTimeDataSource_)));
                    if (sender is TimerScriptHeaderControl tc)
                    {
                        if (e.RemovedItems?.Count > 0)
                        {
                            tc.RevertSelectionTo(e.RemovedItems[0]!);
                        }
                    }
                }
                else
                {
                    OpenTimerSettings();
                }
            });
        }

        /// <summary>
        /// Opens the timer settings
        /// </summary>
        private void OpenTimerSettings()
        {
            // Requires a time data source. The pending JSON is seeded from the script once. A
            // confirmed dialog result is compared with the script's stored JSON, not with the
            // previous pending value, so changing the schedule and changing it back clears the
            // flag again.
            this.OwnerWindow.TryRun(() =>
            {
                if (!MainWindow.Current.ViewModel.Package.Data.Elements.Any(a => a is TimeElementInfo))
                {
                    MessageBoxHelper.ShowWarning(this.OwnerWindow,
                        ResourcesHelper.GetValue(
                            nameof(_General_YouNeedToAddAtLeastOneTimeDataSource_)));
                }
                else
                {
                    var info = (Script as TimerScriptInfo)!;
                    if (_scheduleDataJson == null)
                        _scheduleDataJson = info.ScheduleDataJson;
                    var dlgTc = new EditTimerScriptScheduleSettingsDialog(_scheduleDataJson) { Owner = this.OwnerWindow };

                    if (dlgTc.ShowDialog() == true)
                    {
                        _scheduleDataJson = dlgTc.ScheduleDataJson;
                        if (!dlgTc.ScheduleDataJson.Equals(info.ScheduleDataJson, StringComparison.InvariantCulture))
                        {
                            this._timerScheduleChanged = true;
                        }
                        else
                        {
                            this._timerScheduleChanged = false;
                        }
                    }
                }
            });
        }
        #endregion

        #region Event handlers; instance event handlers
        private void OnScriptsExplorerTreeViewItemExpanded(object sender, RoutedEventArgs e)
        {
            // Keeps the node's IsExpanded in sync with the tree item.
            this.OwnerWindow.TryRunWithDispatcher(() =>
            {
                var treeViewItem = sender as TreeViewItem;
                if (treeViewItem?.Header is TreeViewNodeItem item)
                    item.IsExpanded = treeViewItem.IsExpanded;
            }); // Logging done in TryRun.
        }

        private void OnScriptsExplorerTreeViewItemLoaded(object sender, RoutedEventArgs e)
        {
            // The root item is always expanded. Its expander is hidden, and the indent column that
            // held the expander gets a minimum width of 0.
            if (sender is TreeViewItem ti && ti.DataContext is TreeViewRootNodeItem root)
            {
                ti.IsExpanded = true;

                if (ti.Template?.FindName("Expander", ti) is ToggleButton toggleButton)
                {
                    toggleButton.Visibility = Visibility.Collapsed;

                    // Remove the indent of the column that holds the hidden expander of the root item.
                    if (toggleButton.Parent is Grid grid && grid.ColumnDefinitions.Count > 0)
                    {
                        grid.ColumnDefinitions[0].MinWidth = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Left arrow on the root is marked handled, so the keyboard cannot collapse it.
        /// </summary>
        private void OnScriptsExplorerTreeViewItemPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left)
            {
                TreeViewItem? treeViewItem = sender as TreeViewItem;
                if (treeViewItem?.DataContext is TreeViewRootNodeItem)
                {
                    e.Handled = true;
                }
            }
        }

        private void OnScriptsExplorerTreeViewItemCollapsed(object sender, RoutedEventArgs e)
        {
            // The root item must never be collapsed.
            this.OwnerWindow.TryRunWithDispatcher(() =>
            {
                // A collapse of the root is undone at once. Other nodes only sync their expanded
                // state.
                var treeViewItem = sender as TreeViewItem;
                if (treeViewItem?.Header is TreeViewRootNodeItem rootItem)
                {
                    treeViewItem.IsExpanded = true;
                    rootItem.IsExpanded = true;
                }
                else if (treeViewItem?.Header is TreeViewNodeItem item)
                {
                    item.IsExpanded = treeViewItem.IsExpanded;
                }
            }); // Logging done in TryRun.
        }

        /// <summary>
        /// A right click selects the item under the mouse before its context menu opens. During
        /// debugging the click is blocked.
        /// </summary>
        private void OnScriptsExplorerTreeViewItemPreviewMouseRightButtonDown(object sender, MouseEventArgs e)
        {
            this.OwnerWindow.TryRunWithDispatcher(() =>
            {
               
                if (IsDebugProcess)
                {
                    e.Handled = true;
                    return;
                }
                var item = (e.OriginalSource as DependencyObject).GetParentOfBaseType<TreeViewItem>();
                if (item == null) return;
                item.Run((treeViewItem) =>
                {
                    treeViewItem.IsSelected = true;
                    e.Handled = true;
                });
            }); // Logging done in TryRun.
        }

        private void OnScriptsExplorerTreeViewItemContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            this.OwnerWindow.TryRunWithDispatcher(() =>
            {
                // No context menu opens while debugging.
                if (IsDebugProcess)
                    e.Handled = true;
            }); //Logging done in TryRun.

        }

        private void OnScriptsExplorerTreeViewItemPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.OwnerWindow.TryRunWithDispatcher(() =>
            {
                if (IsDebugProcess)
                {
                    e.Handled = true;
                    return;
                }

                // Single clicks are marked handled and do not reach the item. A double click
                // passes through to MouseDoubleClick, which opens the script.
                if (e.ClickCount == 1)
                {
                    e.Handled = true;
                }
            }); //Loggin done in TryRun.
        }

        private void OnScriptsExplorerTreeViewItemMouseDoubleClick(object sender, MouseEventArgs e)
        {
            this.OwnerWindow.TryRun(() =>
            {
                if (IsDebugProcess)
                {
                    e.Handled = true;
                    return;
                }
                var item = (sender as TreeViewItem)?.Header as TreeViewLeafItem;
                if (item == null) return;
                // Leaves carry either tuple shape. Both are passed to ChangeScript, and a refused
                // change marks the event handled.
                switch (item.Object)
                {
                    case ValueTuple<ScreenInfo, object, ScriptInfo> script:
                        if (!ChangeScript(script, true))
                        {
                            e.Handled = true;
                        }

                        break;
                    case ValueTuple<ScreenInfo, InfoObject, ScriptInfo> script:
                    {
                        if (!ChangeScript((script.Item1, script.Item2, script.Item3), true))
                        {
                            e.Handled = true;
                        }

                        break;
                    }
                }
            });
        }

        private void OnScriptsExplorerTreeViewInitialized(object? sender, EventArgs e)
        {
            // A missing or wrong converter resource throws during initialization.
            if (!(base.Resources["TreeViewItemToContextMenuConv"] is TreeViewItemToContextMenuConverter converter))
                throw new InvalidCastException("The resource key did not yield the expected value.");
            // Registers the same delete menu for activation, control, refreshed, global event,
            // function and timer script leaves.
            converter.ContextMenus.Add($"Leaf-{TreeViewLeafItemTypes.ActivationScript}", (value, package) =>
            {
                return GetDeleteContextMenuItem(value);
            });

            converter.ContextMenus.Add($"Leaf-{TreeViewLeafItemTypes.ControlScript}", (value, package) =>
            {
                return GetDeleteContextMenuItem(value);
            });

            converter.ContextMenus.Add($"Leaf-{TreeViewLeafItemTypes.RefreshedScript}", (value, package) =>
            {
                return GetDeleteContextMenuItem(value);
            });
            converter.ContextMenus.Add($"Leaf-{TreeViewLeafItemTypes.GlobalEventScript}", (value, package) =>
            {
                return GetDeleteContextMenuItem(value);
            });
            converter.ContextMenus.Add($"Leaf-{TreeViewLeafItemTypes.FunctionScript}", (value, package) =>
            {
                return GetDeleteContextMenuItem(value);
            });
            converter.ContextMenus.Add($"Leaf-{TreeViewLeafItemTypes.TimerScript}", (value, package) =>
            {
                return GetDeleteContextMenuItem(value);
            });
        }


        private void OnOpenSearchDialogButtonClick(object sender, RoutedEventArgs e)
        {
            ShowSearchDialog();
        }

        /// <summary>
        /// Deletes the script of a tree leaf after confirmation. File scripts go through resource
        /// deletion, and function scripts warn about usages in scripts and flows. The script's
        /// explorer entries and tab are then removed. If it was the shown script, the next tab is
        /// loaded or the editor is cleared. A declined prompt or a failed delete stops everything.
        /// </summary>
        private void DeleteScriptMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.OwnerWindow.TryRunWithDispatcher(() =>
            {
                var leafItem = (TreeViewLeafItem)((MenuItem)sender).Tag;

                var previousScriptData = ((ScreenInfo ScreenObj, object DataObj, ScriptInfo ScriptObj))leafItem.Object;

                // Remove the script from the open tabs BEFORE clearing the package,
                // so TabId comparison uses the original data
                bool wasCurrentScript = (Script != null && Script.Equals(previousScriptData.ScriptObj))
                                        || (Script != null && Script is FileScriptInfo && previousScriptData.ScriptObj is FileScriptInfo &&
                                            (Script.Name == previousScriptData.ScriptObj.Name));

                // File scripts are deleted as package resources, and that call asks for
                // confirmation itself.
                if (previousScriptData.ScriptObj is FileScriptInfo fs)
                {
                    if (!MainWindow.Current.DeleteResource(this.OwnerWindow,leafItem))
                    {
                        return;
                    }
                }
                else if (previousScriptData.ScriptObj is FunctionScriptInfo fsi)
                {
                    var slug = fsi.Name;
                    var usageMessage = ScriptHelper.GetFunctionInScriptsUsageMessage(MainWindow.Current?.ViewModel?.Package, slug);
                    var flows = ObdenixProject.Package.GetFlowsUsingFunctionScript(slug);
                    if (flows != null && flows.Count > 0)
                    {
                        usageMessage += ResourcesHelper.GetValue(nameof(MainWindow_TheFunctionIsUsedInTheFlows));
                        usageMessage += "\r\n\r\n";
                    }
                    var message = usageMessage + string.Format(ResourcesHelper.GetValue(nameof(MainWindow_DoYouReallyWantToDeleteTheFunctionWithName_0_)), slug);
                    if (MessageBoxHelper.Confirm((this).OwnerWindow, message))
                    {
                        if(!MainWindow.Current.ViewModel.DeleteScript(leafItem))
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    if (MessageBoxHelper.Confirm(this.OwnerWindow,
                        ResourcesHelper.GetValue(nameof(EditScriptDataUserControl_DoYouReallyWantToDeleteThe_0_Script_),
                            previousScriptData.ScriptObj.Name)))
                    {
                        if (!MainWindow.Current.ViewModel.DeleteScript(leafItem))
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }


                switch (previousScriptData.ScriptObj)
                {
                    case FileScriptInfo fsi:
                        // A file script also loses its resource leaf in the package explorer.
                        MainWindow.Current.ViewModel.DeletePackageExplorerResourceLeafItemByResourceName(fsi.Path);
                        break;
                }


                MainWindow.Current.ViewModel.DeletePackageExplorerScriptLeafItemByScript(
                    previousScriptData.ScriptObj);

                // Deleting a "Refreshed" script refreshes the whole package explorer tree.
                if (previousScriptData.ScriptObj.Name.ToUpperInvariant() == "REFRESHED")
                {
                    MainWindow.Current.PackageExplorerTreeView.Items.Refresh();
                }

                // Remove the tab for the deleted script
                _tabManager.RemoveTabForDeletedScript(previousScriptData.ScriptObj);

                // If the deleted script was the currently shown one, switch to the next tab or clear
                if (wasCurrentScript)
                {
                    // RemoveTabForDeletedScript leaves another tab active if one remains, and that
                    // tab is loaded.
                    if (_tabManager.ActiveTab != null)
                    {
                        RestoreTabState(_tabManager.ActiveTab);
                    }
                    else
                    {
                        _session = new SimpleCompletionSession(null);
                        _codeSnippetsCollection = null;
                        Refresh(null, false, resetSnippets: false);
                    }
                }
            });
        }
        #endregion

        #region Event handlers; window event handlers
        /// <summary>
        /// Click event for the cancel button.
        /// </summary>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            OwnerWindow.TryRun(() =>
            {
                // Setting DialogResult closes the window, so the Closing handler runs and asks
                // about unsaved changes.
                OwnerWindow.DialogResult = true;
            });
        }

        /// <summary>
        /// Captures the active tab and asks once about unsaved changes. A message names other tabs
        /// when only they are dirty. Cancel stops the close, and Yes saves every modified tab in
        /// turn. The handler then stores open tabs and layout, kills the debug process if debugging
        /// was enabled, and closes the validation dialog.
        /// </summary>
        private void Window_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_isClosingHandled)
            {
                // Reset everything because it seems that somtething has blocked or canceled the closing
                e.Cancel = true;
                _isClosingHandled = false;
                return;
            }

            // With a DialogResult set, a second Closing event is cancelled by the check above.
            if (this.OwnerWindow.DialogResult != null)
                _isClosingHandled = true;

            this.OwnerWindow.TryRun(() =>
            {
                // Save current tab state before anything else
                if (!_oneScriptMode && _tabManager.OpenTabs.Count > 0)
                {
                    SaveCurrentTabState(false);
                }

                if (CanSaveCommandExecuted(null))
                {
                    // Chooses the message: it names other tabs only when the active tab is clean
                    // but another tab is dirty.
                    bool activeTabDirty = !_oneScriptMode && _tabManager.ActiveTab != null && _tabManager.ActiveTab.IsModified;
                    bool otherTabsDirty = !_oneScriptMode && _tabManager.OpenTabs.Any(t => t != _tabManager.ActiveTab && t.IsModified);
                    string message = !activeTabDirty && otherTabsDirty
                        ? ResourcesHelper.GetValue(nameof(_General_OtherTabsHaveUnsavedChanges_))
                        : ResourcesHelper.GetValue(nameof(_General_DoYouWantToSaveYourChanges_));
                    var result = MessageBoxHelper.ConfirmOrClose(OwnerWindow,
                        message);

                    if (result == null) //Close cancelled
                    {
                        e.Cancel = true;
                        return;
                    }

                    if (result == true)
                    {
                        if (!_oneScriptMode && _tabManager.OpenTabs.Count > 0)
                        {
                            // Save all dirty tabs
                            var originalTab = _tabManager.ActiveTab;
                            // Each dirty tab is made active and loaded before Save, because Save
                            // writes from the shown editor. A failed save is not reported here.
                            foreach (var tab in _tabManager.OpenTabs.Where(t => t.IsModified).ToList())
                            {
                                if (tab != originalTab)
                                {
                                    _tabManager.SetActiveTabDirect(tab);
                                    RestoreTabState(tab);
                                }
                                Save();
                            }
                            // Switch back to the original tab
                            if (_tabManager.ActiveTab != originalTab && originalTab != null)
                            {
                                // The original tab becomes active again, but its state is not
                                // reloaded into the editor.
                                _tabManager.SetActiveTabDirect(originalTab);
                            }
                        }
                        else
                        {
                            Save();
                        }
                    }
                }

                if (!_oneScriptMode)
                {
                    //Save open tabs state before closing
                    SaveOpenTabsToSettings();
                }

                // The debug process is ended only for scripts where debugging was enabled.
                if (this._canScriptDebug)
                {
                    RuntimeHandler.KillDebugModeProcess();
                }

                if (!_oneScriptMode)
                {
                    // Column widths and zoom levels are saved outside one-script mode, so the next
                    // editor opens with the same layout.
                    Properties.Settings.Default.SyntaxEditorLuaScriptBoxWidth = this.LuaScriptBoxColumn.Width.Value;
                    Properties.Settings.Default.SyntaxEditorScriptBoxWidth = this.ScriptBoxColumn.Width.Value;
                    Properties.Settings.Default.SyntaxEditorZoomLevel = Editor.ZoomLevel;
                    Properties.Settings.Default.WorkspaceZoomLevel = BlocksEditor.ZoomLevel;
                    SettingsHelper.SaveScriptWindowSizeAndPosition(OwnerWindow);
                    Properties.Settings.Default.Save();
                }

                if (_showValidationResultDialog != null)
                    _showValidationResultDialog.Close();
            }); //Logging done in TryRun.
        }

        private void EditScriptDataDialog_OnKeyDown(object sender, KeyEventArgs args)
        {
            // Ctrl+B focuses the script box, Ctrl+W closes the active tab outside one-script mode,
            // and Escape leaves the script box.
            if (Keyboard.Modifiers == ModifierKeys.Control && args.Key == Key.B)
            {
                LuaScriptBox.Focus();
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control && args.Key == Key.W)
            {
                // Ctrl+W to close the active tab
                if (!_oneScriptMode && _tabManager.ActiveTab != null)
                {
                    CloseTab(_tabManager.ActiveTab);
                    args.Handled = true;
                    return;
                }

            }else if (args.Key == Key.Escape)
            {
                LuaScriptBox.Unfocus();
            }
        }
        #endregion
        #region Events raised from control events
        /// <summary>
        /// Switches to blocks or script mode and restyles the mode buttons when the switch
        /// succeeded. The guard makes nested calls, including those from Refresh, return without
        /// doing anything.
        /// </summary>
        private void SetBlockModeSwitch(bool value, bool noNeedToConfirm = false)
        {
            if (!_blockModeUpdateInProgress)
            {
                _blockModeUpdateInProgress = true;
                try
                {
                    if (value)
                    {
                        if (SwitchToBlocks(noNeedToConfirm))
                        {
                            BlockModeButton.Style = (Style)FindResource("FilledButtonStyle");
                            ScriptModeButton.Style = (Style)FindResource("PlainButtonStyle");
                        }
                    }
                    else
                    {
                        if (SwitchToLua(noNeedToConfirm))
                        {
                            ScriptModeButton.Style = (Style)FindResource("FilledButtonStyle");
                            BlockModeButton.Style = (Style)FindResource("PlainButtonStyle");
                            Keyboard.Focus(Editor);
                        }
                    }
                }
                finally
                {
                    _blockModeUpdateInProgress = false;
                }
            }
        }

        private void OnMainLayoutSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateMainLayoutColumnsToFit();
        }

        /// <summary>
        /// Recomputes LuaScriptBoxColumn.MaxWidth so LayoutGrid columns sum exactly to LayoutGrid width.
        /// Call after Refresh() when column min widths may have changed (e.g. mode switch, refresh).
        /// </summary>
        public void UpdateMainLayoutColumnsToFit()
        {
            // No layout has happened yet, so no width can be computed.
            if (this.LayoutGrid.ActualWidth <= 0)
                return;

            var totalWidth = this.LayoutGrid.ActualWidth;
            var scriptBoxWidth = this.ScriptBoxColumn.ActualWidth;
            var scriptEditorGridWidth = this.MainLayout.ColumnDefinitions[2].ActualWidth;
            var editorMinWidth = this.EditorBoxColumn.MinWidth;
            var luaScriptMinWidth = this.LuaScriptBoxColumn.MinWidth;

            // The Lua box may take what the other columns leave while the editor keeps its
            // minimum, but never less than its own minimum. Example: total 1200, script box 200,
            // column 2 300, editor minimum 400 gives a maximum of 300.
            var luaScriptMaxWidth =
                Math.Max(luaScriptMinWidth, totalWidth - scriptBoxWidth - scriptEditorGridWidth - editorMinWidth);
            this.LuaScriptBoxColumn.MaxWidth = Math.Max(luaScriptMinWidth, luaScriptMaxWidth);

            // The 0.5 tolerance absorbs rounding. Only a column clearly wider than the maximum is
            // shrunk to it.
            if (this.LuaScriptBoxColumn.ActualWidth > this.LuaScriptBoxColumn.MaxWidth + 0.5)
            {
                this.LuaScriptBoxColumn.Width = new GridLength(this.LuaScriptBoxColumn.MaxWidth);
            }
        }

        private void ScriptMode_Click(object sender, RoutedEventArgs e)
        {
            OwnerWindow.TryRun(() =>
            {
                // Clicks before OnLoaded are ignored, so the workspace is ready when a switch
                // runs.
                if (!_loaded) return;
                SetBlockModeSwitch(false, false);
            });
        }

        private void BlockMode_Click(object sender, RoutedEventArgs e)
        {
            OwnerWindow.TryRun(() =>
            {
                if (!_loaded) return;
                SetBlockModeSwitch(true, false);
            });
        }


        private void OnShowScriptButtonClick(object sender, RoutedEventArgs e)
        {
            // In blocks mode this toggles the generated-script rows under the workspace. While
            // shown they have a minimum height of 100, and the button text follows.
            this.OwnerWindow.TryRun(() =>
            {
                if (!IsBlocksEditorActivated)
                    return;
                RowDefinitionCollection rows = this.EditorGrid.RowDefinitions;
                if (rows[2].Height.Value == 0)
                {
                    // Zeile anzeigen
                    rows[1].Height = GridLength.Auto;
                    rows[2].Height = new GridLength(1, GridUnitType.Star);       // Zeile 2 einblenden
                    rows[2].MinHeight = 100;
                    ShowScriptButton.Content = ResourcesHelper.GetValue(nameof(EditScriptDataUserControl_HideScript));
                }
                else
                {
                    // Zeile verstecken (Höhe 0)
                    rows[1].Height = new GridLength(0);
                    rows[2].Height = new GridLength(0);
                    rows[2].MinHeight = 0;
                    ShowScriptButton.Content = ResourcesHelper.GetValue(nameof(EditScriptDataUserControl_ShowScript));
                }
            });

        }


        #endregion
        /// <summary>
        /// Marks the control as loaded and runs the first blocks load. The context-menu options are
        /// turned off only in debug builds with debug functions enabled. A new timer script in
        /// schedule mode opens its schedule settings right away.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.OwnerWindow.TryRun(() =>
            {
                _loaded = true;
                if (Core.Versioning.CurrentVersion.IsCurrentDebug.GetValueOrDefault() && SettingsHelper.ReadShowDebugFunctions() && BlocksEditor.Workspace != null)
                {
                    BlocksEditor.Workspace.ShowBlockParentOptionInContextMenu = false;
                    BlocksEditor.Workspace.ShowBlockColourOptionInContextMenu = false;
                    BlocksEditor.Workspace.CopyBlockTypeNameToClipboardInContextMenu = false;
                }

                LoadBlocksIntoWorkspaceFromCurrentScript();
                if (Script is TimerScriptInfo timerScript && timerScript.Mode == TimerScriptInfoModes.OnSchedule && IsAddState)
                {
                    OpenTimerSettings();
                }
            });
        }

        private void OnSyntaxEditorClipBorderSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Clips the text editor border to rounded corners with a radius of 10, capped at half
            // the shorter side. Example: a height of 12 gives a radius of 6. In blocks mode all
            // four corners are rounded; otherwise only the top two.
            double w = e.NewSize.Width;
            double h = e.NewSize.Height;
            if (w <= 0 || h <= 0)
            {
                SyntaxEditorClipBorder.Clip = null;
                return;
            }
            double r = Math.Min(10, Math.Min(w, h) / 2);
            var geo = new StreamGeometry();
            using (var ctx = geo.Open())
            {
                ctx.BeginFigure(new Point(0, r), isFilled: true, isClosed: true);
                ctx.ArcTo(new Point(r, 0), new Size(r, r), 0, false, SweepDirection.Clockwise, true, false);
                ctx.LineTo(new Point(w - r, 0), true, false);
                ctx.ArcTo(new Point(w, r), new Size(r, r), 0, false, SweepDirection.Clockwise, true, false);
                if (IsBlocksEditorActivated)
                {
                    ctx.LineTo(new Point(w, h - r), true, false);
                    ctx.ArcTo(new Point(w - r, h), new Size(r, r), 0, false, SweepDirection.Clockwise, true, false);
                    ctx.LineTo(new Point(r, h), true, false);
                    ctx.ArcTo(new Point(0, h - r), new Size(r, r), 0, false, SweepDirection.Clockwise, true, false);
                }
                else
                {
                    ctx.LineTo(new Point(w, h), true, false);
                    ctx.LineTo(new Point(0, h), true, false);
                }
            }
            // The geometry is frozen after building, since it is not changed again.
            geo.Freeze();
            SyntaxEditorClipBorder.Clip = geo;
        }

        private void OnBlocksEditorClipBorderSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The blocks editor clip always follows the border's new size.
            BlocksEditorClipGeometry.Rect = new Rect(0, 0, e.NewSize.Width, e.NewSize.Height);
        }


        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Detaches from the block events subscribed in the constructor.
            this.OwnerWindow.TryRun(() => { BuildingBlocks.Blockx.Events.Changed -= OnEventsChanged; });
        }

        /// <summary>
        /// Every block workspace event regenerates the Lua in the editor. Variable and removal
        /// events first update the block variables in the snippets. The active tab's modified flag
        /// is refreshed, and commands are asked to re-check whether they can run, so the save
        /// button follows.
        /// </summary>
        private void OnEventsChanged(object? sender, EventArgs e)
        {
            this.OwnerWindow.TryRun(() =>
            {
                
                if (e is VariableCreatedEventArgs or VariableRemovedEventArgs or VariableRenamedEventArgs
                    or WorkspaceClearedEventArgs or BlockRemovedEventArgs or MultipleBlocksRemovedEventArgs)
                {
                    _snippets.UpdateBlockVariables(BlocksEditor.Workspace);
                }

                GenerateCode();
                if (_tabManager.ActiveTab != null && !_tabSwitchInProgress)
                {
                    _tabManager.ActiveTab.IsModified = HasChangesInternal();
                }
                CommandManager.InvalidateRequerySuggested();
            });
        }
        private void OnCopyCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            OwnerWindow.TryRun(() =>
            {
                // Copy acts on the blocks workspace only in blocks mode.
                if (this.IsBlocksEditorActivated)
                {
                    BlocksEditor.Workspace.CopySelectedBlockToClipboard();
                }
            });
        }
        private async void OnCutCommandExecuted(object? sender, ExecutedRoutedEventArgs e)
        {
            // Cut removes the selected block and copies it to the clipboard, only in blocks mode.
            await OwnerWindow.TryRunAsync(async () =>
            {
                if(this.IsBlocksEditorActivated)
                {
                    await BlocksEditor.Workspace.RemoveSelectedBlockAndCopyToClipboardAsync();
                }
            });
        }

        private void OnPasteCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Paste is enabled when the workspace can paste from the clipboard. If that check
            // fails, TryRun's fallback disables paste.
            OwnerWindow.TryRun(() => 
            { 
                e.CanExecute = BlocksEditor.Workspace.CanPasteBlocksFromClipboard();
            }, () =>
            {
                e.CanExecute = false;
            });
        }


        private void OnPasteCommandExecuted(object? sender, ExecutedRoutedEventArgs e)
        {
            OwnerWindow.TryRun(() =>
            {
                // Pasting inserts blocks from the clipboard only in blocks mode.
                if (this.IsBlocksEditorActivated)
                {
                    BlocksEditor.Workspace.PasteBlocksFromClipboard();
                }
            });
        }
    }
}
