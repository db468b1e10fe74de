// Stand-in for ActiproSoftware.SyntaxEditor.Wpf: the code editor control and what the code uses
// around it (views, selection, indicators, highlighting styles, IntelliPrompt completion and
// snippets). A plain control deriving from Control that draws a TextBox on Text (Themes/Generic.xaml),
// kept in step with its document, the text model of the ActiproSoftware.Text.Wpf stand-in; no
// highlighting. No licence logic.
using System.Collections.ObjectModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Windows.Controls.Rendering;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Implementation;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/syntaxeditor", "ActiproSoftware.Windows.Controls.SyntaxEditor")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace ActiproSoftware.Text
{
    public interface IEditorDocument : ICodeDocument
    {
        IndicatorManager IndicatorManager { get; }
    }
}

namespace ActiproSoftware.Text.Implementation
{
    public class EditorDocument : CodeDocument, IEditorDocument
    {
        public IndicatorManager IndicatorManager { get; } = new();
    }
}

namespace ActiproSoftware.Text.Tagging.Implementation
{
    public abstract class IndicatorTagBase : IIndicatorTag
    {
        public object ContentProvider { get; set; }
    }

    public class BreakpointIndicatorTag : IndicatorTagBase
    {
        public bool IsEnabled { get; set; } = true;

        public virtual void DrawGlyph(TextViewDrawContext context, ITextViewLine viewLine, TagSnapshotRange<IIndicatorTag> tagRange, Rect bounds)
        {
        }
    }

    public class CurrentStatementIndicatorTag : IndicatorTagBase
    {
    }

    /// <summary>The instances of one kind of indicator in a document.</summary>
    public class IndicatorCollection<T> where T : IIndicatorTag, new()
    {
        private readonly List<TagVersionRange<T>> _instances = [];

        public IEnumerable<TagVersionRange<T>> GetInstances() => _instances.ToList();

        public TagVersionRange<T> Add(TextSnapshotRange range, T tag)
        {
            var tagRange = new TagVersionRange<T>(range, tag);
            _instances.Add(tagRange);
            return tagRange;
        }

        public int RemoveAll(Predicate<TagVersionRange<T>> match) => _instances.RemoveAll(match);

        public void Clear() => _instances.Clear();

        /// <summary>Removes an instance on the same range, or adds one; returns the added one or null.</summary>
        public TagVersionRange<T> Toggle(TextSnapshotRange range, T tag)
        {
            if (_instances.RemoveAll(t => t.VersionRange.Translate(range.Snapshot).TextRange.Equals(range.TextRange)) > 0)
                return null;
            return Add(range, tag);
        }

        public TagVersionRange<T> FindNext(TextSnapshotOffset snapshotOffset, TagSearchOptions<T> options) =>
            _instances
                .Where(t => options?.Filter == null || options.Filter(t))
                .OrderBy(t => t.VersionRange.Translate(snapshotOffset.Snapshot).StartOffset)
                .FirstOrDefault(t => t.VersionRange.Translate(snapshotOffset.Snapshot).EndOffset >= snapshotOffset.Offset);

        public void SetInstance(TextSnapshotRange range) => SetInstance(range, new T());

        public void SetInstance(TextSnapshotRange range, T tag)
        {
            _instances.Clear();
            Add(range, tag);
        }
    }

    public class IndicatorManager
    {
        public IndicatorCollection<BreakpointIndicatorTag> Breakpoints { get; } = new();
        public IndicatorCollection<CurrentStatementIndicatorTag> CurrentStatement { get; } = new();
    }

    /// <summary>Makes one tagger of the given type per text view.</summary>
    public class TextViewTaggerProvider<TTagger>
    {
        public TextViewTaggerProvider(Type taggerType)
        {
        }
    }

    /// <summary>Tagger that marks the other occurrences of the selected word in a view.</summary>
    public class SelectedWordHighlightTagger(IEditorView view) : TaggerBase<IClassificationTag>("SelectedWordHighlight", null, view.SyntaxEditor.Document, true)
    {
    }
}

namespace ActiproSoftware.Windows.Controls.Rendering
{
    public enum LineKind { Solid, Dash, Dot }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor
{
    public enum HitTestResultType { Unknown, ViewMargin, ViewTextArea, ViewTextAreaOverCharacter, ViewTextAreaOverLine }

    public static class EditorCommands
    {
        public static RoutedUICommand RequestIntelliPromptAutoComplete { get; } = new("Auto Complete", nameof(RequestIntelliPromptAutoComplete), typeof(EditorCommands));
        public static RoutedUICommand CommentLines { get; } = new("Comment Lines", nameof(CommentLines), typeof(EditorCommands));
        public static RoutedUICommand UncommentLines { get; } = new("Uncomment Lines", nameof(UncommentLines), typeof(EditorCommands));
    }

    public interface ITextViewLine
    {
        TextRange TextRange { get; }
    }

    public interface IHitTestResult
    {
        HitTestResultType Type { get; }
        object ViewMargin { get; }
        ITextViewLine ViewLine { get; }
        ITextSnapshot Snapshot { get; }
        int Offset { get; }
    }

    /// <summary>The caret and selection of a view, as offsets into the current snapshot.</summary>
    public class EditorViewSelection
    {
        private readonly IEditorView _view;
        private int _anchor;
        private int _caret;

        internal EditorViewSelection(IEditorView view) => _view = view;

        private ITextSnapshot Snapshot => _view.CurrentSnapshot;
        public int StartOffset => Math.Min(_anchor, _caret);
        public int EndOffset => Math.Max(_anchor, _caret);
        public bool IsZeroLength => _anchor == _caret;
        public TextRange TextRange => new(StartOffset, EndOffset);
        public TextSnapshotRange SnapshotRange => new(Snapshot, StartOffset, EndOffset);
        public TextSnapshotOffset EndSnapshotOffset => new(Snapshot, EndOffset);

        public int CaretOffset
        {
            get => _caret;
            set => SelectRange(new TextRange(value));
        }

        public TextPosition CaretPosition
        {
            get => Snapshot.OffsetToPosition(_caret);
            set => CaretOffset = Snapshot.PositionToOffset(value);
        }

        public TextPosition StartPosition
        {
            get => Snapshot.OffsetToPosition(StartOffset);
            set => CaretOffset = Snapshot.PositionToOffset(value);
        }

        public TextPosition EndPosition => Snapshot.OffsetToPosition(EndOffset);

        public void SelectRange(TextRange range)
        {
            _anchor = Math.Clamp(range.StartOffset, 0, Snapshot.Length);
            _caret = Math.Clamp(range.EndOffset, 0, Snapshot.Length);
            (_view.SyntaxEditor as SyntaxEditor)?.RaiseViewSelectionChanged(_view);
        }
    }

    public interface IEditorView
    {
        SyntaxEditor SyntaxEditor { get; }
        ITextSnapshot CurrentSnapshot { get; }
        EditorViewSelection Selection { get; }
        string SelectedText { get; }
        FrameworkElement VisualElement { get; }
        ITextSnapshotReader GetReader();
        void ReplaceSelectedText(TextChangeTypes type, string text);
        void Scroll(int lines);
    }

    /// <summary>Search options of an editor's find/replace.</summary>
    public class EditorSearchOptions : ActiproSoftware.Text.Searching.SearchOptions
    {
    }

    public class EditorViewSelectionEventArgs : EventArgs
    {
    }

    public interface IEditorViewPointerInputEventSink
    {
        void NotifyPointerEntered(IEditorView view, InputPointerEventArgs e);
        void NotifyPointerExited(IEditorView view, InputPointerEventArgs e);
        void NotifyPointerHovered(IEditorView view, InputPointerEventArgs e);
        void NotifyPointerMoved(IEditorView view, InputPointerEventArgs e);
        void NotifyPointerPressed(IEditorView view, InputPointerButtonEventArgs e);
        void NotifyPointerReleased(IEditorView view, InputPointerButtonEventArgs e);
        void NotifyPointerWheel(IEditorView view, InputPointerWheelEventArgs e);
    }

    public class InputPointerEventArgs : EventArgs
    {
    }

    public class InputPointerButtonEventArgs : InputPointerEventArgs
    {
    }

    public class InputPointerWheelEventArgs : InputPointerEventArgs
    {
    }

    /// <summary>The code editor control: a document shown in one view.</summary>
    public class SyntaxEditor : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(SyntaxEditor),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((SyntaxEditor)d).OnTextPropertyChanged((string)e.NewValue)));
        public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register(nameof(Document), typeof(IEditorDocument), typeof(SyntaxEditor),
            new PropertyMetadata(null, (d, e) => ((SyntaxEditor)d).OnDocumentChanged((IEditorDocument)e.OldValue, (IEditorDocument)e.NewValue)));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(SyntaxEditor));
        public static readonly DependencyProperty IsLineNumberMarginVisibleProperty = DependencyProperty.Register(nameof(IsLineNumberMarginVisible), typeof(bool), typeof(SyntaxEditor));
        public static readonly DependencyProperty IsIndicatorMarginVisibleProperty = DependencyProperty.Register(nameof(IsIndicatorMarginVisible), typeof(bool), typeof(SyntaxEditor));
        /// <summary>The editor's zoom, 1 being 100 %; it scales the control's layout.</summary>
        public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.Register(nameof(ZoomLevel), typeof(double), typeof(SyntaxEditor),
            new PropertyMetadata(1.0, (d, e) => ((SyntaxEditor)d).LayoutTransform = new ScaleTransform((double)e.NewValue, (double)e.NewValue)));

        private bool _syncingText;

        static SyntaxEditor() => DefaultStyleKeyProperty.OverrideMetadata(typeof(SyntaxEditor), new FrameworkPropertyMetadata(typeof(SyntaxEditor)));

        public SyntaxEditor()
        {
            ActiveView = new EditorView(this);
            Document = new EditorDocument();
        }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public IEditorDocument Document { get => (IEditorDocument)GetValue(DocumentProperty); set => SetValue(DocumentProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public bool IsLineNumberMarginVisible { get => (bool)GetValue(IsLineNumberMarginVisibleProperty); set => SetValue(IsLineNumberMarginVisibleProperty, value); }
        public bool IsIndicatorMarginVisible { get => (bool)GetValue(IsIndicatorMarginVisibleProperty); set => SetValue(IsIndicatorMarginVisibleProperty, value); }
        public double ZoomLevel { get => (double)GetValue(ZoomLevelProperty); set => SetValue(ZoomLevelProperty, value); }
        public IEditorView ActiveView { get; }

        public event EventHandler<EditorViewSelectionEventArgs> ViewSelectionChanged;
        public event EventHandler DocumentParseDataChanged;

        public IHitTestResult HitTest(Point location) => null;

        internal void RaiseViewSelectionChanged(IEditorView view) => ViewSelectionChanged?.Invoke(this, new EditorViewSelectionEventArgs());

        private void OnTextPropertyChanged(string text)
        {
            if (!_syncingText) Document?.SetText(text);
        }

        private void OnDocumentChanged(IEditorDocument oldDocument, IEditorDocument newDocument)
        {
            if (oldDocument != null)
            {
                oldDocument.TextChanged -= OnDocumentTextChanged;
                oldDocument.ParseDataChanged -= OnDocumentParseDataChanged;
            }
            if (newDocument != null)
            {
                newDocument.TextChanged += OnDocumentTextChanged;
                newDocument.ParseDataChanged += OnDocumentParseDataChanged;
                OnDocumentTextChanged(newDocument, EventArgs.Empty);
            }
        }

        private void OnDocumentTextChanged(object sender, EventArgs e)
        {
            _syncingText = true;
            try { Text = Document.CurrentSnapshot.Text; }
            finally { _syncingText = false; }
        }

        private void OnDocumentParseDataChanged(object sender, EventArgs e) => DocumentParseDataChanged?.Invoke(this, e);

        private sealed class EditorView : IEditorView
        {
            public EditorView(SyntaxEditor editor)
            {
                SyntaxEditor = editor;
                Selection = new EditorViewSelection(this);
            }

            public SyntaxEditor SyntaxEditor { get; }
            public ITextSnapshot CurrentSnapshot => SyntaxEditor.Document.CurrentSnapshot;
            public EditorViewSelection Selection { get; }
            public string SelectedText => Selection.SnapshotRange.Text;
            public FrameworkElement VisualElement => SyntaxEditor;
            public ITextSnapshotReader GetReader() => CurrentSnapshot.GetReader(Selection.CaretOffset);
            public void Scroll(int lines) { }

            public void ReplaceSelectedText(TextChangeTypes type, string text)
            {
                var start = Selection.StartOffset;
                if (SyntaxEditor.Document.ReplaceText(type, Selection.TextRange, text))
                    Selection.SelectRange(new TextRange(start + (text ?? string.Empty).Length));
            }
        }
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor
{
    using ActiproSoftware.Text.Implementation;
    using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting;
    using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation;

    /// <summary>
    /// Registers the classification types of the editor's own display items (plain text, line
    /// numbers, selection) with default styles in the ambient registry.
    /// </summary>
    public class DisplayItemClassificationTypeProvider
    {
        public const string PlainText = "PlainText";
        public const string LineNumber = "LineNumber";
        public const string SelectedText = "SelectedText";

        public void RegisterAll()
        {
            Register(PlainText, "Plain Text", new HighlightingStyle(Colors.Black));
            Register(LineNumber, "Line Number", new HighlightingStyle(Colors.Gray));
            Register(SelectedText, "Selected Text", new HighlightingStyle { Background = Colors.LightBlue });
        }

        private static void Register(string key, string description, IHighlightingStyle style)
        {
            // A type already registered (by an earlier call or the application) keeps its style.
            if (AmbientHighlightingStyleRegistry.Instance.GetClassificationType(key) == null)
            {
                AmbientHighlightingStyleRegistry.Instance.Register(new ClassificationType(key, description), style);
            }
        }
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Implementation
{
    /// <summary>Drawing context of a text view; the stand-in draws nothing.</summary>
    public class TextViewDrawContext
    {
        public void FillEllipse(Rect bounds, Brush brush) { }
        public void DrawEllipse(Rect bounds, Color color, LineKind kind, double thickness) { }
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting
{
    public interface IHighlightingStyle
    {
        Color? Foreground { get; set; }
        Color? Background { get; set; }
    }

    public interface IHighlightingStyleRegistry
    {
        IClassificationType GetClassificationType(string key);
        IHighlightingStyle this[IClassificationType classificationType] { get; }
        void Register(IClassificationType classificationType, IHighlightingStyle style);
    }

    /// <summary>The registry of classification types and their styles that editors use by default.</summary>
    public class AmbientHighlightingStyleRegistry : IHighlightingStyleRegistry
    {
        private readonly Dictionary<string, (IClassificationType Type, IHighlightingStyle Style)> _entries = [];

        public static AmbientHighlightingStyleRegistry Instance { get; } = new();

        public IClassificationType GetClassificationType(string key) => _entries.TryGetValue(key, out var e) ? e.Type : null;

        public IHighlightingStyle this[IClassificationType classificationType] =>
            classificationType != null && _entries.TryGetValue(classificationType.Key, out var e) ? e.Style : null;

        public void Register(IClassificationType classificationType, IHighlightingStyle style) =>
            _entries[classificationType.Key] = (classificationType, style);
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation
{
    public class HighlightingStyle : IHighlightingStyle
    {
        public HighlightingStyle() { }

        public HighlightingStyle(Color foreground) => Foreground = foreground;

        public Color? Foreground { get; set; }
        public Color? Background { get; set; }
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    public enum CompletionFilterResult { Show, Hide }
    public enum CompletionFilterDisplayMode { Hide, Show, Always }
    public enum CodeSnippetType { Expansion, SurroundsWith }

    public interface IImageSourceProvider
    {
    }

    public interface IContentProvider
    {
        object GetContent();
    }

    public interface ICompletionItem
    {
        string Text { get; set; }
        string AutoCompletePreText { get; set; }
        string AutoCompletePostText { get; set; }
        IContentProvider DescriptionProvider { get; set; }
        IImageSourceProvider ImageSourceProvider { get; set; }
        object Tag { get; set; }
    }

    public interface ICompletionSession
    {
        IList<ICompletionItem> Items { get; }
        bool IsOpen { get; }
        void Open(IEditorView view);
        void Close(bool cancelled);
    }

    public delegate CompletionFilterResult CompletionFilterDelegate(ICompletionSession session, ICompletionItem item);

    public interface ICodeSnippet
    {
        string Title { get; set; }
        string Shortcut { get; set; }
        string Description { get; set; }
        string CodeText { get; set; }
    }

    public interface ICodeSnippetFolder
    {
        string Name { get; }
        IList<ICodeSnippet> Items { get; }
        IList<ICodeSnippetFolder> Folders { get; }
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;

    [Flags]
    public enum CompletionMatchOptions { None = 0, IsCaseInsensitive = 1, TargetsDisplayText = 2, UseAcronyms = 4, UseShorthand = 8 }

    public enum CommonImageKind
    {
        BlockHighlight, GlobalStaticClass, LanguageElementLocalProperty, LanguageElementMethod, LanguageElementProperty
    }

    public class CommonImageSourceProvider : IImageSourceProvider
    {
        public CommonImageSourceProvider(CommonImageKind imageKind)
        {
        }
    }

    /// <summary>Content given as HTML-like markup; the stand-in shows its text with the tags removed.</summary>
    public class HtmlContentProvider(string htmlSnippet) : IContentProvider
    {
        public string HtmlSnippet { get; } = htmlSnippet;
        public object GetContent() => Regex.Replace(HtmlSnippet ?? string.Empty, "<br/?>", "\n").Let(s => Regex.Replace(s, "<[^>]+>", string.Empty));
    }

    internal static class Fluent
    {
        public static TResult Let<T, TResult>(this T value, Func<T, TResult> f) => f(value);
    }

    public class CompletionItem : ICompletionItem
    {
        public CompletionItem() { }

        public CompletionItem(string text, IImageSourceProvider imageProvider, IContentProvider descriptionProvider)
            : this(text, imageProvider, descriptionProvider, text, null) { }

        public CompletionItem(string text, IImageSourceProvider imageProvider, IContentProvider descriptionProvider, string autoCompletePreText, string autoCompletePostText)
        {
            Text = text;
            ImageSourceProvider = imageProvider;
            DescriptionProvider = descriptionProvider;
            AutoCompletePreText = autoCompletePreText;
            AutoCompletePostText = autoCompletePostText;
        }

        public string Text { get; set; }
        public string AutoCompletePreText { get; set; }
        public string AutoCompletePostText { get; set; }
        public IContentProvider DescriptionProvider { get; set; }
        public IImageSourceProvider ImageSourceProvider { get; set; }
        public object Tag { get; set; }
    }

    public class CompletionFilter(string id, CompletionFilterDelegate filterDelegate)
    {
        public CompletionFilterDelegate FilterDelegate { get; } = filterDelegate;
        public bool IsActive { get; set; }
        public CompletionFilterDisplayMode DisplayMode { get; set; }
    }

    public abstract class RegexCompletionItemMatcherBase
    {
        public abstract string Key { get; }
        protected abstract Regex GetRegex(string text, bool captureMatches);
    }

    /// <summary>A completion list for a view: items, filters and the characters allowed while typing.</summary>
    public class CompletionSession : ICompletionSession
    {
        public List<ICompletionItem> Items { get; } = [];
        IList<ICompletionItem> ICompletionSession.Items => Items;
        public List<char> AllowedCharacters { get; } = [];
        public List<CompletionFilter> Filters { get; } = [];
        public bool CanCommitWithoutPopup { get; set; }
        public bool CanFilterUnmatchedItems { get; set; }
        public IEditorView View { get; private set; }
        public bool IsOpen { get; private set; }
        public CompletionMatchOptions MatchOptions { get; set; }
        public List<ICompletionItem> FilteredItems { get; } = [];

        /// <summary>Keeps the items that pass every active filter in FilteredItems.</summary>
        public void ApplyFilters()
        {
            FilteredItems.Clear();
            FilteredItems.AddRange(GetVisibleItems());
        }

        public void SortItems() => Items.Sort((a, b) => string.Compare(a.Text, b.Text, StringComparison.OrdinalIgnoreCase));

        public virtual void Open(IEditorView view)
        {
            View = view;
            IsOpen = true;
        }

        public virtual void Close(bool cancelled)
        {
            IsOpen = false;
        }

        /// <summary>The items that pass every active filter.</summary>
        public IEnumerable<ICompletionItem> GetVisibleItems() =>
            Items.Where(i => Filters.Where(f => f.IsActive).All(f => f.FilterDelegate(this, i) == CompletionFilterResult.Show));
    }

    public class CodeSnippet : ICodeSnippet
    {
        public string Title { get; set; }
        public string Shortcut { get; set; }
        public string Description { get; set; }
        public string CodeText { get; set; }
    }

    public class CodeSnippetFolder(string name) : ICodeSnippetFolder
    {
        public string Name { get; } = name;
        public IList<ICodeSnippet> Items { get; } = new List<ICodeSnippet>();
        public IList<ICodeSnippetFolder> Folders { get; } = new List<ICodeSnippetFolder>();
    }

    /// <summary>Reads snippets from the XML snippet format: CodeSnippet elements with Header (Title, Shortcut, Description) and Snippet/Code.</summary>
    public class CodeSnippetSerializer
    {
        public IEnumerable<ICodeSnippet> LoadFromStream(Stream stream)
        {
            var root = XDocument.Load(stream).Root;
            if (root == null) return [];
            return root.DescendantsAndSelf().Where(e => e.Name.LocalName == "CodeSnippet").Select(e =>
            {
                string Child(string name) => e.Descendants().FirstOrDefault(d => d.Name.LocalName == name)?.Value;
                return (ICodeSnippet)new CodeSnippet { Title = Child("Title"), Shortcut = Child("Shortcut"), Description = Child("Description"), CodeText = Child("Code") };
            }).ToList();
        }
    }

    /// <summary>Offers the snippets of its root folder by shortcut.</summary>
    public class CodeSnippetProvider
    {
        public ICodeSnippetFolder RootFolder { get; set; }

        /// <summary>The word before the offset that could be a snippet shortcut; empty when there is none.</summary>
        protected virtual TextSnapshotRange GetPossibleShortcutSnapshotRange(TextSnapshotOffset snapshotOffset)
        {
            var text = snapshotOffset.Snapshot.Text;
            var start = snapshotOffset.Offset;
            while (start > 0 && (char.IsLetterOrDigit(text[start - 1]) || text[start - 1] == '_')) start--;
            return new TextSnapshotRange(snapshotOffset.Snapshot, start, snapshotOffset.Offset);
        }
    }

    public class SquiggleTagQuickInfoProvider
    {
    }
}
