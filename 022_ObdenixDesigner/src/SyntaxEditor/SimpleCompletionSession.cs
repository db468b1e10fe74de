/*
 * Fills an Actipro SyntaxEditor completion list for Lua scripts from three sources: snippet trees,
 * the local variables and functions found in the editor text, and indexed copies of
 * `data.<list>[0]` entries. AddItems walks the snippet tree in SnippetsCollection, and
 * AddFunctionsAndVariables scans the script with regular expressions and replaces the items from
 * its previous scan. AddPrecedingIndices then clones items to match the index typed before the
 * caret. A "Group" filter shows only items whose dot count equals LayerCount, which Collapse sets.
 * CustomContentProvider renders the HTML tooltip for each item.
 */
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using Newtonsoft.Json;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

namespace Obdenix.Designer.SyntaxEditor
{
    public class SimpleCompletionSession : CompletionSession
    {
        #region Properties

        internal string ScriptFileName { get; set; }
        /// <summary>
        /// Source tree for AddItems; when null, AddItems adds no snippet items.
        /// </summary>
        internal SnippetsCollection Snippets { get; set; }
        /// <summary>
        /// Number of dots an item's text must contain to pass the "Group" filter; it starts at 0,
        /// so only dot-free items show until Collapse changes it.
        /// </summary>
        internal int LayerCount { get; set; }

        #endregion

        #region Constructor
        public SimpleCompletionSession(string currentScriptFileName = null)
        {
            // These characters are added to the session's allowed characters so that member
            // access, indexers and quoted keys can be part of the typed text.
            AllowedCharacters.Add(item: '.');
            AllowedCharacters.Add(item: '[');
            AllowedCharacters.Add(item: ']');
            AllowedCharacters.Add(item: '\"');
            AllowedCharacters.Add(item: '\'');

            // The filter is active from the start and kept out of the filter UI. With LayerCount
            // 1, "data.Name" (one dot) is shown and "data.list[0].x" (two dots) is hidden.
            Filters.Add(new CompletionFilter(id: "Group", filterDelegate: delegate (ICompletionSession mysession, ICompletionItem item)
            {
                return item.Text.Count(c => c == '.') == LayerCount ? CompletionFilterResult.Show : CompletionFilterResult.Hide;
            })
            { IsActive = true, DisplayMode = CompletionFilterDisplayMode.Hide });
        }
        #endregion Constructor

        #region AddFunctionsAndVariables

        public void AddFunctionsAndVariables(ActiproSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor editor)
        {
            //lösche veraltete CustomCompletionItems
            this.Items.RemoveAll(a => a is LuaIdentifierCompletionItem);

            //füge CustomCompletionItems hinzu
            var functions = this.GetFunctionsFromReader(editor.Text);
            // Variables are added before functions, and both scans read the whole editor text on
            // every call.
            var variables = this.GetVariablesFromReader(editor.Text);
            foreach (var variable in variables)
            {
                // Variables insert just their name; the description marks them as local.
                this.Items.Add(item: new LuaIdentifierCompletionItem(text: variable,
                        imageProvider: new CommonImageSourceProvider(imageKind: CommonImageKind.LanguageElementLocalProperty),
                        descriptionProvider:
                        new CustomContentProvider(name: variable, description: "Local variable")));
            }


            foreach (var function in functions)
            {
                // Example: for "function foo(a,b)" the scan yields ("foo", "a, b"), so the list
                // shows "foo" and inserts "foo(a, b)".
                var fullFunction = $"{function.Item1}({function.Item2})";
                this.Items.Add(item: new LuaIdentifierCompletionItem(text: function.Item1,
                        imageProvider: new CommonImageSourceProvider(imageKind: CommonImageKind.LanguageElementMethod),
                        descriptionProvider:
                        new CustomContentProvider(name: fullFunction, description: "Local function"),
                        autoCompletePreText: fullFunction, autoCompletePostText: null));
            }
        }
        #endregion AddFunctionsAndVariables

        #region AddPrecedingIndices
        public void AddPrecedingIndices(ActiproSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor editor)
        {
            if (editor == null)
            {
                LogHelper.Error(new ArgumentNullException(nameof(editor)));
                return;
            }

            // At column 0 there is no text before the caret, so there can be no indexed prefix to
            // expand.
            if (editor.ActiveView.Selection.CaretPosition.Character > 0)
            {
                //get the typed char and the preceding chars
                if (editor.Text.Split('\n').Length > editor.ActiveView.Selection.CaretPosition.Line)
                {
                    // The text is split on '\n' and the trailing '\r' is trimmed, so CRLF and LF
                    // line endings give the same line text.
                    var charsAndPrecedingChars = editor.Text.Split('\n')[editor.ActiveView.Selection.CaretPosition.Line];
                    charsAndPrecedingChars = charsAndPrecedingChars.TrimEnd('\r');
                    // The line is cut at the caret so that only text typed before it is matched; a
                    // caret at or past the end keeps the whole line.
                    charsAndPrecedingChars = (editor.ActiveView.Selection.CaretPosition.Character < charsAndPrecedingChars.Length) ? charsAndPrecedingChars.Remove(editor.ActiveView.Selection.CaretPosition.Character) : charsAndPrecedingChars;

                    //take the precedings words with indices from the typed char and iterate over them
                    var regex = new Regex(@"(?<=\.).*\[[A-Za-zÀ-ž\u0370-\u03FF\u0400-\u04FF_\-\d]*\](?=\.)");
                    // The lookbehind and lookahead need a '.' on both sides, and `.*` is greedy.
                    // Example: "data.items[3].na" yields "items[3]", with listName "items".
                    foreach (Match indexFromText in regex.Matches(charsAndPrecedingChars))
                    {
                        //take the params from the current CompletionItems
                        var listNameComplete = indexFromText.Value;

                        //take the list names from the preceding words
                        var listName = listNameComplete.Split('[').First();

                        //if its already zero based, no need to add it
                        if (listNameComplete.Equals($"{listName}[0]", StringComparison.InvariantCulture))
                            continue;

                        //filter completion items with regex
                        foreach (var item in this.Items.Where(i => i.Text.ToUpperInvariant().Contains($"data.{listName}[0]".ToUpperInvariant())).ToList())
                        {
                            //add copies of the filtered items with the zeros replaced by the index from text
                            var newItem = new LuaIdentifierCompletionItem
                            {
                                AutoCompletePostText = item.AutoCompletePostText,
                                AutoCompletePreText = item.AutoCompletePreText.Replace($"{listName}[0]", listNameComplete),
                                DescriptionProvider = item.DescriptionProvider,
                                ImageSourceProvider = item.ImageSourceProvider,
                                Tag = item.Tag,
                                Text = item.Text.Replace($"{listName}[0]", listNameComplete)
                            };
                            // Items are added while iterating a ToList snapshot, so the
                            // enumeration does not see the new items. Each clone keeps the
                            // provider, tag and post text and swaps "items[0]" for "items[3]" in
                            // its Text and pre-text.
                            this.Items.Add(newItem);
                        }
                    }
                }
            }
        }
        #endregion AddPrecedingIndices

        #region AddItems

        public void AddItems()
        {
            if (Snippets != null)
            {
                // The snippet collection is cached on the editor control. It is built and stored
                // only on first use, and later calls reuse it.
                var codeSnippetsCollection = Snippets.EditorControl.GetCodeSnippetsCollection();
                if (codeSnippetsCollection == null)
                {
                    codeSnippetsCollection = Snippets.CreateSnippets();
                    Snippets.EditorControl.SetCodeSnippetsCollection(codeSnippetsCollection);
                }
                foreach (SnippetNodeItem node in codeSnippetsCollection)
                {
                    AddSnippets(node);
                }
            }
        }

        /// <summary>
        /// Starts a fresh duplicate-tracking list for this parent's subtree walk.
        /// </summary>
        private void AddSnippets(SnippetNodeItem parent)
        {
            var texts = new List<string>();
            AddSnippets(parent, texts);
        }

        private void AddSnippets(SnippetNodeItem parent, List<string> texts)
        {

            // Each child becomes at most one item. The type checks run in order and the first
            // match wins; a node of a type not listed gets no item but is still recursed into.
            foreach (var child in parent.Children)
            {
                // ScriptBox-scoped nodes get no item, but the recursion below is outside this
                // check, so their children are still visited.
                if (child.Scope != SnippetScope.ScriptBox)
                {
                    CompletionItem item = null;
                    if (child is ExampleSnippetNodeItem exampleSnippet)
                    {
                        item = new CompletionItem(text: exampleSnippet.Snippet,
                            imageProvider: new CommonImageSourceProvider(imageKind: CommonImageKind.GlobalStaticClass),
                            descriptionProvider: new CustomContentProvider(name: child.LocalizedName, description: child.LocalizedDescription));
                    }
                    else if (child is CustomFunctionSnippetNodeItem customFunction)
                    {
                        // A custom function shows its SnippetBeforeCaret text, inserts its
                        // Example, and uses the Example as the tooltip heading.
                        item = new CompletionItem(customFunction.SnippetBeforeCaret,
                            new CommonImageSourceProvider(CommonImageKind.LanguageElementMethod),
                            new CustomContentProvider(customFunction.Example,
                                customFunction.LocalizedDescription), customFunction.Example, null);
                    }
                    else if (child is MethodSnippetNodeItem method)
                    {
                        var after = string.Empty;
                        if (method.SnippetAfterCaret.IsNotNullOrEmpty())
                        {
                            after = method.SnippetAfterCaret.TrimStart(',', ' ', '\'');
                        }

                        // The displayed text joins both halves without the separator characters at
                        // the caret. Example: "foo('" plus "', 1)" gives "foo(1)". The raw halves
                        // are kept as pre- and post-text so that the caret lands between them on
                        // insert.
                        item = new CompletionItem(method.SnippetBeforeCaret.TrimEnd(',', ' ', '\'') + after,
                            new CommonImageSourceProvider(CommonImageKind.LanguageElementMethod),
                            new CustomContentProvider(child.LocalizedName, child.LocalizedDescription, method.Example), method.SnippetBeforeCaret, method.SnippetAfterCaret);
                    }
                    else if (child is PropertySnippetNodeItem property)
                    {
                        item = new CompletionItem(property.Snippet,
                            new CommonImageSourceProvider(CommonImageKind.LanguageElementProperty),
                            new CustomContentProvider(child.LocalizedName, child.LocalizedDescription));
                    }
                    else if (child is StatementSnippetNodeItem statement)
                    {
                        item = new CompletionItem(statement.Snippet,
                            new CommonImageSourceProvider(CommonImageKind.GlobalStaticClass),
                            new CustomContentProvider(child.LocalizedName, child.LocalizedDescription));
                    }
                    else if (child is LuaGroupSnippetNodeItem luaGroup && luaGroup.SnippetBeforeCaret.IsNotNullOrEmpty())
                    {
                        var after = string.Empty;
                        if (luaGroup.SnippetAfterCaret.IsNotNullOrEmpty())
                        {
                            after = luaGroup.SnippetAfterCaret.TrimStart(',', ' ', '\'');
                        }
                        item = new CompletionItem(luaGroup.SnippetBeforeCaret.TrimEnd(',', ' ', '\'') + after,
                            new CommonImageSourceProvider(CommonImageKind.LanguageElementMethod),
                            new CustomContentProvider(luaGroup.LocalizedName, luaGroup.LocalizedDescription, luaGroup.Example), luaGroup.SnippetBeforeCaret, luaGroup.SnippetAfterCaret);
                    }
                    else if (child is GroupSnippetNodeItem group)
                    {
                        item = new CompletionItem(group.Snippet, new CommonImageSourceProvider(CommonImageKind.BlockHighlight),
                            new CustomContentProvider(child.LocalizedName, child.LocalizedDescription));
                    }

                    // Items with empty text are dropped before the duplicate check.
                    if (item != null && item.Text.IsNotNullOrEmpty())
                    {
                        if (CanAddSnippet(texts, item.Text))
                            Items.Add(item: item);
                    }
                }

                AddSnippets(parent: child);
            }
        }

        /// <summary>
        /// Keeps `texts` sorted so that BinarySearch works, and returns false for blank or
        /// already-seen text.
        /// </summary>
        private bool CanAddSnippet(List<string> texts, string text)
        {
            if (text.IsNullOrWhiteSpace())
                return false;

            if (texts.Count > 0)
            {
                // BinarySearch returns the bitwise complement of the insertion point when the text
                // is absent. Example: with ["a","c"], "b" returns ~1 = -2, and ~(-2) = 1 inserts
                // it between them.
                var index = texts.BinarySearch(text);
                if (index >= 0)
                {
                    // Already exists.
                    return false;
                }
                texts.Insert(~index, text);
            }
            else
            {
                texts.Add(text);
            }

            return true;
        }

        #endregion AddItems

        #region Collapse

        /// <summary>
        /// Only stores the depth. The "Group" filter reads LayerCount when it is evaluated, so this
        /// changes which items are visible.
        /// </summary>
        public void Collapse(int layerCount)
        {
            LayerCount = layerCount;
        }

        #endregion Collapse

        #region RegEx

        private List<string> GetVariablesFromReader(string script)
        {

            // The first alternative matches "local" followed by a comma-separated name list,
            // without any "=" or value. The second matches only the numeric-for form "for name =",
            // capturing the name in group 2. Group 1 is not read below.
            var regex = new Regex(@"\blocal\s+([a-zA-Z_]\w*)(?:\s*,\s*[a-zA-Z_]\w*)*|\bfor\s+([a-zA-Z_]\w*)\s*=");
            var matches = regex.Matches(script);

            var result = new List<string>();
            foreach (Match match in matches)
            {
                // Example: "local a, b = 1" matches "local a, b", which becomes "a, b" and then
                // "a" and "b". "for i = 1" takes group 2, "i".
                var m = match.Groups[2].Success ? match.Groups[2].Value : match.Groups[0].Value;
                var entries = (m.StartsWith(value: "local ") ? m.Replace(oldValue: "local ", newValue: "") : m)
                    .Split(separator: new[] { ',', '=' }, options: StringSplitOptions.RemoveEmptyEntries);

                foreach (var entry in entries)
                {
                    result.Add(entry.Trim());
                }
            }

            return result;
        }

        private List<Tuple<string, string>> GetFunctionsFromReader(string script)
        {
            var matchList = new List<Tuple<string, string>>();

            // The non-greedy `(.*?)` stops at the first ')'. Names containing '.' or ':' do not
            // match because `\w` excludes them. A "local function" still matches, since the
            // pattern is not anchored.
            var regex = new Regex(@"function\s+([a-zA-Z_]\w*)\((.*?)\)");
            var matches = regex.Matches(script);

            foreach (Match match in matches)
            {
                string functionName = match.Groups[1].Value;
                string paramString = match.Groups[2].Value;
                // Parameters are normalised by splitting on commas and spaces, so "a ,b" becomes
                // "a, b" and empty parentheses give an empty string.
                string paras = string.Join(", ", paramString.Split(new[] { ',', ' ' },
                        StringSplitOptions.RemoveEmptyEntries)
                    .Select(p => p.Trim()));

                matchList.Add(item: new Tuple<string, string>(functionName, paras));
            }

            return matchList;
        }

        #endregion RegEx

        #region CustomContentProvider

        /// <summary>
        /// Produces the HTML tooltip shown for a completion item. Which constructor was used
        /// decides the layout GetContent picks.
        /// </summary>
        public class CustomContentProvider : IContentProvider
        {
            /// <summary>
            /// When set, this takes priority over every text field in GetContent.
            /// </summary>
            public Color? Color;
            private readonly string _description;
            private readonly string _name;
            private readonly string _example;

            public CustomContentProvider(Color color)
            {
                Color = color;
            }

            public CustomContentProvider(string name)
            {
                _name = name;
            }

            public CustomContentProvider(string name, string description)
            {
                _description = description;
                _name = name;
            }

            public CustomContentProvider(string name, string description, string example)
            {
                _description = description;
                _name = name;
                _example = example;
            }

            public object GetContent()
            {
                if (this.Color.HasValue)
                {
                    // Formats as #AARRGGBB. Example: A=255, R=0, G=128, B=0 gives "#FF008000".
                    string color = $"#{this.Color.Value.A:X2}{this.Color.Value.R:X2}{this.Color.Value.G:X2}{this.Color.Value.B:X2}";
                    // Using the same foreground and background colour turns the underscores into a
                    // solid colour swatch.
                    return new HtmlContentProvider(string.Format(format: "<span style=\"background-color: {0}; color: {0}\">______</span>", arg0: color)).GetContent();
                }

                // With no description, only the green name line is shown, even if an example was
                // given.
                if (string.IsNullOrEmpty(value: _description))
                {
                    return new HtmlContentProvider(string.Format(format: "<span style=\"color: #008000;\">{0}</span>", arg0: _name)).GetContent();
                }

                if (string.IsNullOrEmpty(value: _example))
                {
                    return new HtmlContentProvider(string.Format(format: "<span style=\"color: #008000;\">{0}</span><br/><b>{1}</b><br/>", arg0: _name, arg1: _description)).GetContent();
                }

                // The example is shown in grey italics under an "Example:" label, after the name
                // and the bold description.
                return new HtmlContentProvider(string.Format(format: "<span style=\"color: #008000;\">{0}</span><br/><b>{1}</b><br/><i style=\"color: #808080;\">\nExample:\n{2}</i>", arg0: _name, arg1: _description, arg2: _example)).GetContent();
            }
        }
        #endregion CustomContentProvider
    }
}
