/*
 * Drives find and replace for a syntax editor, running searches against the editor's current
 * snapshot and, when the scope is AllDocuments, against the package's other scripts. The dialog
 * owns the behaviour, and the view model exposes commands that just raise events for the dialog to
 * handle. State carried between commands includes the recorded selection range, the matches
 * visited in a row, and a copy of the last search settings. When every match in the open script
 * has been visited, or none exists, the dialog raises RequestToChangeScript for the next script
 * with a match, and FindAfterScriptLoad continues the search once that script is loaded.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Parsing.LLParser.Implementation;
using ActiproSoftware.Text.Searching;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Implementation;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace Obdenix.Designer
{
    /// <summary>
    /// A custom dialog that provides find and replace functionality for the SyntaxEditor.
    /// </summary>
    public partial class SyntaxEditorSearchViewDialog : Controls.ObdenixWindow
    {
        #region Private Members

        /// <summary>
        /// Editor whose active view and document every search and replace acts on; the dialog also
        /// listens to its selection changes.
        /// </summary>
        private readonly ActiproSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor _syntaxEditor;
        /// <summary>
        /// True while another window has focus, so selection changes seen then come from the user
        /// working in the editor rather than from this dialog selecting matches.
        /// </summary>
        private bool _deactivatedState;
        /// <summary>
        /// Range used as the search area when the scope is Selection; null means no selection was
        /// recorded, and the whole snapshot is searched instead.
        /// </summary>
        private TextSnapshotRange? _selectionSnapshotRange;
        /// <summary>
        /// Copy of the search options used by the previous Find Next, so the next call can tell
        /// whether the user changed the criteria.
        /// </summary>
        private EditorSearchOptions _lastSearchOptions;

        /// <summary>
        /// The hiding Scope and the replace-mode flag are kept in their own fields and compared
        /// next to the options copy.
        /// </summary>
        private CustomEditorSearchScope _lastEitorSearchScope;
        private bool _lastIsReplaceVisible;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the view-model.
        /// </summary>
        internal SyntaxEditorSearchViewModel ViewModel
        {
            // Cast of DataContext; valid only after the constructor assigns the view model.
            get { return (SyntaxEditorSearchViewModel)this.DataContext; }
        }

        /// <summary>
        /// Expects the owner window to be an EditScriptDataDialog; its ScriptEditorControl.Script
        /// identifies the script open in the editor.
        /// </summary>
        internal EditScriptDataDialog EditScriptDataDialog
        {
            get { return (EditScriptDataDialog)Owner; }
        }

        /// <summary>
        /// Gets the current instance of the dialog.
        /// </summary>
        public static SyntaxEditorSearchViewDialog Current { get; private set; }

        /// <summary>
        /// Write-only; puts text into the view model's options, so it must not be used before
        /// DataContext is set.
        /// </summary>
        public string FindText
        {
            set
            {
                ViewModel.SearchOptions.FindText = value;
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <c>SyntaxEditorSearchViewDialog</c> class.
        /// </summary>
        /// <param name="syntaxEditor">The syntax editor associated with the dialog.</param>
        public SyntaxEditorSearchViewDialog(ActiproSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor syntaxEditor, bool oneScriptMode = false)
        {
            this.InitializeComponent();
            _syntaxEditor = syntaxEditor;

            // Must come before the view model is built, because the view model's constructor reads
            // Current to wire the can-execute check of the search commands.
            Current = this;
            this.Activated += SyntaxEditorSearchViewDialog_Activated;
            this.Deactivated += SyntaxEditorSearchViewDialog_Deactivated;
            _syntaxEditor.ViewSelectionChanged += SyntaxEditor_ViewSelectionChanged;

            // Create a new view-model and set it as the DataContext
            var viewModel = new SyntaxEditorSearchViewModel(syntaxEditor, oneScriptMode);
            viewModel.SetModeExecuted += OnSetModeCommandExecuted;
            viewModel.ToggleOptionsPanelExpansionExecuted += OnToggleOptionsPanelExpansionCommandExecuted;
            viewModel.FindNextExecuted += OnFindNextCommandExecuted;
            viewModel.ReplaceNextExecuted += OnReplaceNextCommandExecuted;
            viewModel.ReplaceAllExecuted += OnReplaceAllCommandExecuted;
            this.DataContext = viewModel;

            // A non-empty selection at open time becomes the initial area for the Selection scope.
            if (!syntaxEditor.ActiveView.Selection.IsZeroLength)
            {
                _selectionSnapshotRange = new TextSnapshotRange(syntaxEditor.ActiveView.Selection.SnapshotRange);
            }
        }
        #endregion

        #region Dialog life cycle

        /// <summary>
        /// Marks that later editor selection changes are the user's own and should replace the
        /// recorded selection.
        /// </summary>
        private void SyntaxEditorSearchViewDialog_Deactivated(object sender, EventArgs e)
        {
            _deactivatedState = true;
        }

        /// <summary>
        /// Drops the recorded selection when the editor now has none, and restarts the
        /// visited-match tracking so each return to the dialog begins a fresh cycle.
        /// </summary>
        private void SyntaxEditorSearchViewDialog_Activated(object sender, EventArgs e)
        {
            _deactivatedState = false;
            if (_syntaxEditor.ActiveView.Selection.IsZeroLength)
            {
                _selectionSnapshotRange = null;
            }
            _searchResultsContinuousList.Clear();

        }

        /// <summary>
        /// Owner?.Activate hands focus back to the owning window after hiding.
        /// </summary>
        private void SyntaxEditorSearchViewDialog_Closing(object sender, CancelEventArgs e)
        {
            // Hide the dialog rather than giving the user the option to
            // destroy it with the close button (i.e. don't let the user
            // cause an InvalidOperationException later)
            e.Cancel = true;
            this.Visibility = Visibility.Collapsed;
            this.Owner?.Activate();

        }

        #endregion

        /// <summary>
        /// Records a new range only while the dialog is inactive; matches this dialog selects
        /// happen while it is active and so never overwrite the area used by the Selection scope.
        /// </summary>
        private void SyntaxEditor_ViewSelectionChanged(object sender, EditorViewSelectionEventArgs e)
        {
            if (_deactivatedState)
            {
                _selectionSnapshotRange = new TextSnapshotRange(_syntaxEditor.ActiveView.Selection.SnapshotRange);
            }
        }
        #region Button Command Handlers

        /// <summary>
        /// The command parameter must be a boolean; any other value throws InvalidCastException in
        /// the cast.
        /// </summary>
        private void OnSetModeCommandExecuted(object sender, object parameter)
        {
            bool isReplaceVisible = (bool)parameter;
            ViewModel.IsReplaceVisible = isReplaceVisible;
        }

        private void OnToggleOptionsPanelExpansionCommandExecuted(object sender, object parameter)
        {


        }
        /// <summary>
        /// Matches selected in a row by Find Next; when a match already in it shows up again, the
        /// current script is taken to be exhausted.
        /// </summary>
        private readonly List<TextSnapshotRange> _searchResultsContinuousList = new List<TextSnapshotRange>();



        /// <summary>
        /// Finds the next match in the search area and selects it, moving on to another script once
        /// the current one has been cycled through or has no match.
        /// </summary>
        private void OnFindNextCommandExecuted(object sender, object parameter)
        {
            // Get the text range to search
            TextRange searchTextRange = GetSearchTextRange();

            // Get the offset at which to start searching and excute the find next commpand
            int originalstartOffset = GetSearchstartOffset(searchTextRange);
            ISearchResultSet originalResult = _syntaxEditor.ActiveView.CurrentSnapshot.FindNext(this.ViewModel.SearchOptions, originalstartOffset, true, searchTextRange);

            // Compare whether the search criteria exists modified
            var startOver = false;
            // When the criteria changed since the last call, the history is cleared and the match
            // found now is not recorded (startOver skips the add below).
            if (!CompareSearchOptions())
            {
                startOver = true;
                _searchResultsContinuousList.Clear();
            }

            // Saved after the comparison, so the next call compares against the settings used by
            // this one.
            _lastSearchOptions = (EditorSearchOptions)this.ViewModel.SearchOptions.Clone();
            _lastEitorSearchScope = ViewModel.SearchOptions.Scope;
            _lastIsReplaceVisible = ViewModel.IsReplaceVisible;

            // If a match is found, select it, 
            if (originalResult.Results.Count > 0)
            {
                var findReslut = originalResult.Results[0];

                // Example: matches at offsets 5 and 40. The first two calls record 5 and 40; the
                // third wraps back to 5, the add fails, the history is cleared and other scripts
                // are tried. If none has a match, control falls through and 5 is selected again
                // without being recorded.
                if (!startOver && !AddSearchResultIntoContinuousList(findReslut.FindSnapshotRange))
                {
                    // Try to find other scripts
                    _searchResultsContinuousList.Clear();
                    if (FindInOtherScripts())
                    {
                        return;
                    }


                }

                // The match is translated to the current snapshot before selecting, so its offsets
                // fit the text now shown.
                _syntaxEditor.ActiveView.Selection.SelectRange(
                    findReslut.FindSnapshotRange.TranslateTo(
                        _syntaxEditor.ActiveView.CurrentSnapshot).TextRange);
            }
            // Else if no match was found...
            else
            {
                // Try to find other scripts
                if (FindInOtherScripts())
                {
                    return;
                }
                // show a message box indicating that no match was found.
                MessageBoxHelper.Show(Current, ResourcesHelper.GetValue("SyntaxEditorSearchViewDialog_TheFollowingSpecifiedTextWasNotFound_") + Environment.NewLine + Environment.NewLine + this.ViewModel.SearchOptions.FindText);
            }
        }

        /// <summary>
        /// Returns false when an entry with the same start, end and text already exists, otherwise
        /// adds the range and returns true.
        /// </summary>
        private bool AddSearchResultIntoContinuousList(TextSnapshotRange findSnapshotRange)
        {
            foreach (var item in _searchResultsContinuousList)
            {
                if (item.StartOffset == findSnapshotRange.StartOffset && item.EndOffset == findSnapshotRange.EndOffset && item.Text == findSnapshotRange.Text)
                {
                    return false;
                }
            }
            _searchResultsContinuousList.Add(findSnapshotRange);
            return true;
        }

        /// <summary>
        /// Replaces the selected text when it is exactly the next match, then selects the following
        /// match or moves on to another script.
        /// </summary>
        private void OnReplaceNextCommandExecuted(object sender, object parameter)
        {
            // Get the text range to search
            TextRange searchTextRange = GetSearchTextRange();

            // Get the offset at which to start searching and excute the find next commpand
            int startOffset = GetSearchstartOffset(searchTextRange);
            ISearchResultSet result;

            // If there is match targeting text, perform replace func
            if (!_syntaxEditor.ActiveView.Selection.IsZeroLength)
            {
                // Searching from the selection's own edge (its end when searching up, its start
                // otherwise) makes the first result the selected text itself when the selection is
                // a match.
                int currentStartOffset = this.ViewModel.SearchOptions.SearchUp ? _syntaxEditor.ActiveView.Selection.EndOffset : _syntaxEditor.ActiveView.Selection.StartOffset;
                ISearchResultSet currentResult = _syntaxEditor.ActiveView.CurrentSnapshot.FindNext(this.ViewModel.SearchOptions, currentStartOffset, true, searchTextRange);

                // If a match is found
                if (currentResult.Results.Count > 0)
                {
                    // Perform replacement
                    ISearchResult currentSearch = currentResult.Results[0];
                    // The replacement happens only when the selection's text equals the match, so
                    // a caret or a selection that is not a match is never overwritten.
                    if (_syntaxEditor.ActiveView.SelectedText == currentSearch.FindSnapshotRange.Text)
                    {
                        _syntaxEditor.Document.ReplaceText(TextChangeTypes.Replace, currentSearch.TextRange, this.ViewModel.SearchOptions.ReplaceText);
                    }


                }
            }

            // Area and start offset are worked out again because the replacement may have changed
            // the text length and the caret.
            searchTextRange = GetSearchTextRange();
            startOffset = GetSearchstartOffset(searchTextRange);
            result = _syntaxEditor.ActiveView.CurrentSnapshot.FindNext(this.ViewModel.SearchOptions, startOffset, true, searchTextRange);

            // If a match is found, select it, 
            if (result.Results.Count > 0)
            {
                _syntaxEditor.ActiveView.Selection.SelectRange(
                    result.Results[0].FindSnapshotRange.TranslateTo(
                        _syntaxEditor.ActiveView.CurrentSnapshot).TextRange);
            }
            // Else if no match was found...
            else
            {
                // Try to find other scripts
                FindInOtherScripts();
            }
        }

        /// <summary>
        /// Replaces every match in the search area of the open script and, for AllDocuments scope,
        /// in each other script, then reports the total count.
        /// </summary>
        private void OnReplaceAllCommandExecuted(object sender, object parameter)
        {
            TextRange searchTextRange = GetSearchTextRange();
            int replaceCount = 0;
            replaceCount += _syntaxEditor.Document.ReplaceAll(this.ViewModel.SearchOptions, new TextRange[] { searchTextRange }).Results.Count;

            // Other scripts are processed even when the open script had no match; their counts are
            // added to the same total.
            if (this.ViewModel.SearchOptions.Scope == CustomEditorSearchScope.AllDocuments)
            {
                var package = ObdenixProject.Package;
                var lua = new SyntaxEditor.LuaSyntaxLanguageEdited();
                foreach (var item in package.GetScripts<ScriptInfo>())
                {
                    // Only entries whose Item4 is null are processed, which matches the filter in
                    // FindInOtherScripts. The script open in the editor was already handled above.
                    if (item.Item4 == null && (this.EditScriptDataDialog.ScriptEditorControl.Script == null || (!(item.Item3 is FileScriptInfo && this.EditScriptDataDialog.ScriptEditorControl.Script is FileScriptInfo && item.Item3.Name == this.EditScriptDataDialog.ScriptEditorControl.Script.Name)) && !this.EditScriptDataDialog.ScriptEditorControl.Script.Equals(item.Item3)))
                    {
                        // File-based scripts are read from and written back to the temp package
                        // resources folder under their Name; other scripts are read from and
                        // written back to their Script property.
                        string script;
                        string tempPath = null;
                        var isFileScript = false;
                        if (item.Item3 is FileScriptInfo)
                        {
                            tempPath = Path.Combine(MainWindow.Current.ViewModel.TempPackageResourcesFolderPath, item.Item3.Name);
                            script = File.ReadAllText(tempPath);
                            isFileScript = true;
                        }
                        else
                        {
                            script = item.Item3.Script;
                        }
                        // Parsing with the Lua language yields a snapshot whose document can be
                        // edited without opening the script in the editor.
                        LLParseData fileParseData = (LLParseData)lua.Parse(script);
                        // No range is passed, so each such script is replaced across its whole
                        // text, whatever the Selection scope says.
                        replaceCount += fileParseData.Snapshot.Document.ReplaceAll(this.ViewModel.SearchOptions).Results.Count;
                        var newScript = fileParseData.Snapshot.Document.CurrentSnapshot.Text;
                        if (!isFileScript)
                        {
                            item.Item3.Script = newScript;
                        }
                        else
                        {
                            File.WriteAllText(tempPath, newScript);
                        }
                    }
                }
            }
            // If the replace count is great than 0
            if (replaceCount > 0)
            {

                // Show the number of occurrences that were replaced
                MessageBoxHelper.Show(Current, replaceCount.ToString() + " " + ResourcesHelper.GetValue("SyntaxEditorSearchViewDialog_Occurrence_s_Replaced_"));
            }
            // Else if no targeting text replace
            else
            {
                // show a message box indicating that no match to replace was found.
                MessageBoxHelper.Show(Current, ResourcesHelper.GetValue("SyntaxEditorSearchViewDialog_TheFollowingSpecifiedTextWasNotFound_") + Environment.NewLine + Environment.NewLine + this.ViewModel.SearchOptions.FindText);
            }
        }

        #endregion

        /// <summary>
        /// Can-execute check for the Find Next, Replace and Replace All commands: they are disabled
        /// while the find text is null or empty.
        /// </summary>
        internal bool SearchOperationCommandCanExecuted(object obj)
        {
            if (string.IsNullOrEmpty(this.ViewModel.SearchOptions.FindText))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Searches the editor's current snapshot from offset 0 with no range limit and records the
        /// match, so that cycle detection includes it from the first match in a newly shown script.
        /// </summary>
        public void FindAfterScriptLoad()
        {
            ISearchResultSet result = _syntaxEditor.ActiveView.CurrentSnapshot.FindNext(this.ViewModel.SearchOptions, 0, true);
            if (result.Results.Count > 0)
            {
                var findReslut = result.Results[0];
                AddSearchResultIntoContinuousList(findReslut.FindSnapshotRange);
                _syntaxEditor.ActiveView.Selection.SelectRange(
                    findReslut.FindSnapshotRange.TranslateTo(
                        _syntaxEditor.ActiveView.CurrentSnapshot).TextRange);
            }
        }
        /// <summary>
        /// Chooses where FindNext starts from the caret and selection, relative to the search area.
        /// </summary>
        private int GetSearchstartOffset(TextRange searchTextRange)
        {
            // Get the offset at which to start searching
            int startOffset = 0;
            // Example: area 10 to 50 and caret at 60 gives 10, restarting at the area's start;
            // caret at 20 with a selection from 15 to 20 while searching up gives 15, so the
            // selected match is skipped.
            if (_syntaxEditor.ActiveView.Selection.CaretOffset >= searchTextRange.EndOffset)
            {
                startOffset = searchTextRange.StartOffset;
            }
            else if (this.ViewModel.SearchOptions.SearchUp && !_syntaxEditor.ActiveView.Selection.IsZeroLength)
            {
                startOffset = _syntaxEditor.ActiveView.Selection.StartOffset;
            }
            else
            {
                startOffset = _syntaxEditor.ActiveView.Selection.CaretOffset;
            }

            return startOffset;
        }

        /// <summary>
        /// Selection scope without a recorded range falls back to the whole current snapshot.
        /// </summary>
        private TextRange GetSearchTextRange()
        {
            if (this.ViewModel.SearchOptions.Scope == CustomEditorSearchScope.Selection && _selectionSnapshotRange.HasValue)
            {
                return _selectionSnapshotRange.Value.TextRange;
            }
            else
            {
                return _syntaxEditor.ActiveView.CurrentSnapshot.TextRange;
            }
        }

        /// <summary>
        /// Looks through the package's other scripts, beginning after the open one, and asks for
        /// the first script with a match to be opened; returns true only when such a script was
        /// found and a RequestToChangeScript handler is attached.
        /// </summary>
        private bool FindInOtherScripts()
        {
            if (this.ViewModel.SearchOptions.Scope != CustomEditorSearchScope.AllDocuments)
            {
                return false;
            }
            bool findInOtherScripts = false;
            var lua = new SyntaxEditor.LuaSyntaxLanguageEdited();
            var allScripts = ObdenixProject.Package.GetScripts<ScriptInfo>();
            // With one script or fewer there is nothing else to search.
            if (allScripts.Count <= 1)
            {
                return false;
            }


            // When the open script is not found in the list, the index stays 0 and the order is
            // unchanged.
            if (this.EditScriptDataDialog.ScriptEditorControl.Script != null)
            {
                int targetScriptIndex = 0;
                foreach (var item in allScripts)
                {
                    if (item.Item3 is FileScriptInfo && this.EditScriptDataDialog.ScriptEditorControl.Script is FileScriptInfo && item.Item3.Name == this.EditScriptDataDialog.ScriptEditorControl.Script.Name)
                    {
                        targetScriptIndex = allScripts.IndexOf(item);
                        break;
                    }
                    if (this.EditScriptDataDialog.ScriptEditorControl.Script.Equals(item.Item3))
                    {
                        targetScriptIndex = allScripts.IndexOf(item);
                        break;
                    }
                }
                // Place the scripts before the target script at the end of the collection and begin to search it
                var afterScripts = allScripts.GetRange(0, targetScriptIndex);
                // Example: scripts A, B, C, D with C open gives index 2; A and B are moved to the
                // end, making C, D, A, B.
                allScripts.RemoveRange(0, targetScriptIndex);
                allScripts.InsertRange(allScripts.Count, afterScripts);
            }
            foreach (var item in allScripts)
            {
                if (item.Item4 == null)
                {
                    // Skips the open script, matched by Name for file scripts or by Equals
                    // otherwise; when no script is open, every entry passes.
                    if (this.EditScriptDataDialog.ScriptEditorControl.Script == null || (!(item.Item3 is FileScriptInfo && this.EditScriptDataDialog.ScriptEditorControl.Script is FileScriptInfo && item.Item3.Name == this.EditScriptDataDialog.ScriptEditorControl.Script.Name)) && !this.EditScriptDataDialog.ScriptEditorControl.Script.Equals(item.Item3))
                    {
                        string script = string.Empty;
                        if (item.Item3 is FileScriptInfo)
                        {
                            script = File.ReadAllText(Path.Combine(MainWindow.Current.ViewModel.TempPackageResourcesFolderPath, item.Item3.Name));
                        }
                        else
                        {
                            script = item.Item3.Script;
                        }
                        LLParseData fileParseData = (LLParseData)lua.Parse(script);
                        // Each script is searched from its start, using the same options as the
                        // editor search.
                        ISearchResultSet fileResult = fileParseData.Snapshot.FindNext(this.ViewModel.SearchOptions, 0, true);
                        if (fileResult.Results.Count > 0)
                        {
                            // With no handler attached, a match does not stop the loop and the
                            // method keeps looking, still returning false.
                            if (this.RequestToChangeScript != null)
                            {
                                var eventArgs = new SyntaxEditorSearchViewDialogRequestToChangeScriptEventArgs((item.Item1, item.Item2, item.Item3), this.ViewModel.IsReplaceVisible);
                                this.RequestToChangeScript(this, eventArgs);
                                findInOtherScripts = true;
                                break;
                            }
                        }
                    }
                }
            }
            return findInOtherScripts;
        }

        /// <summary>
        /// Returns true when no earlier search was recorded, or when options, scope and replace
        /// mode all equal the recorded ones; any difference returns false.
        /// </summary>
        private bool CompareSearchOptions()
        {
            if (_lastSearchOptions != null)
            {
                var isSearchOptionsEqual = _lastSearchOptions.Equals(this.ViewModel.SearchOptions);
                var isScopeEqual = _lastEitorSearchScope == this.ViewModel.SearchOptions.Scope;
                var isReplaceVisibleEqual = _lastIsReplaceVisible == this.ViewModel.IsReplaceVisible;
                if (isSearchOptionsEqual && isScopeEqual && isReplaceVisibleEqual)
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
            return false;
        }

        internal event EventHandler<SyntaxEditorSearchViewDialogRequestToChangeScriptEventArgs> RequestToChangeScript;
    }
    /// <summary>
    /// Holds search settings and the replace/options-panel flags for binding, and turns each
    /// command into an event that the dialog handles.
    /// </summary>
    internal class SyntaxEditorSearchViewModel : ViewModelBase
    {

        private CustomSearchOptions _searchOptions;
        private bool _isReplaceVisible;
        private bool _isOptionsPanelExpanded;
        private readonly ActiproSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor _syntaxEditor;


        public CustomSearchOptions SearchOptions
        {
            get { return _searchOptions; }
            set
            {
                _searchOptions = value;
                RaisePropertyChanged("SearchOptions");
            }
        }



        public bool IsReplaceVisible
        {
            get { return _isReplaceVisible; }
            set
            {
                _isReplaceVisible = value;
                RaisePropertyChanged("IsReplaceVisible");
            }
        }

        public bool IsOptionsPanelExpanded
        {
            get { return _isOptionsPanelExpanded; }
            set
            {
                _isOptionsPanelExpanded = value;
                RaisePropertyChanged("IsOptionsPanelExpanded");
            }
        }


        /// <summary>
        /// A new collection of the five built-in pattern providers is built on every read.
        /// </summary>
        public ReadOnlyCollection<ActiproSoftware.Text.Searching.ISearchPatternProvider> SearchPatternProvidersList
        {
            get
            {
                return
                    new ReadOnlyCollection<ISearchPatternProvider>(
                        new List<ISearchPatternProvider>{
                            SearchPatternProviders.Normal,
                            SearchPatternProviders.RegularExpression,
                            SearchPatternProviders.Wildcard,
                            SearchPatternProviders.Acronym,
                            SearchPatternProviders.Shorthand
                       });
            }
        }

        public bool OneScriptMode { get; set; }

        public event EventHandler<object> SetModeExecuted;
        public event EventHandler<object> ToggleOptionsPanelExpansionExecuted;
        public event EventHandler<object> FindNextExecuted;
        public event EventHandler<object> ReplaceNextExecuted;
        public event EventHandler<object> ReplaceAllExecuted;

        public ICommand SetModeCommand { get; }
        public ICommand ToggleOptionsPanelExpansionCommand { get; }
        public ICommand FindNextCommand { get; }
        public ICommand ReplaceNextCommand { get; }
        public ICommand ReplaceAllCommand { get; }

        /// <summary>
        /// Must run after SyntaxEditorSearchViewDialog.Current is set, since the three search
        /// commands take their can-execute check from it.
        /// </summary>
        public SyntaxEditorSearchViewModel(ActiproSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor syntaxEditor, bool oneScriptMode)
        {
            SearchOptions = new CustomSearchOptions();
            _syntaxEditor = syntaxEditor;
            OneScriptMode = oneScriptMode;
            SetModeCommand = new RelayCommand(p => RaiseEventHandler(SetModeExecuted, p));
            ToggleOptionsPanelExpansionCommand = new RelayCommand(p => RaiseEventHandler(ToggleOptionsPanelExpansionExecuted, p));
            FindNextCommand = new RelayCommand(p => RaiseEventHandler(FindNextExecuted, p), SyntaxEditorSearchViewDialog.Current.SearchOperationCommandCanExecuted);
            ReplaceNextCommand = new RelayCommand(p => RaiseEventHandler(ReplaceNextExecuted, p), SyntaxEditorSearchViewDialog.Current.SearchOperationCommandCanExecuted);
            ReplaceAllCommand = new RelayCommand(p => RaiseEventHandler(ReplaceAllExecuted, p), SyntaxEditorSearchViewDialog.Current.SearchOperationCommandCanExecuted);
        }
    }

    /// <summary>
    /// Search options whose Scope property uses CustomEditorSearchScope, which makes the
    /// AllDocuments choice possible.
    /// </summary>
    public class CustomSearchOptions : EditorSearchOptions
    {
        private CustomEditorSearchScope _scope;
        /// <summary>
        /// Declared with new, so it hides the base Scope: code that reads it through an
        /// EditorSearchOptions reference gets the base value, not this field.
        /// </summary>
        public new CustomEditorSearchScope Scope
        {
            get { return _scope; }
            set
            {
                _scope = value;
                this.NotifyPropertyChanged("Scope");
            }
        }
    }
}
