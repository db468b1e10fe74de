// Stand-in for ActiproSoftware.Text.Tagging (ActiproSoftware.Text.Wpf): tags, taggers and the
// indicator (breakpoint, current statement) manager of a document, written from their callers.
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Utility;

namespace ActiproSoftware.Text.Tagging
{
    public interface ITag
    {
    }

    public interface ITokenTag : ITag
    {
    }

    public interface IClassificationTag : ITag
    {
    }

    public interface ISquiggleTag : IClassificationTag
    {
    }

    public interface IIndicatorTag : ITag
    {
    }

    public interface ITagger<T> where T : ITag
    {
        IEnumerable<TagSnapshotRange<T>> GetTags(NormalizedTextSnapshotRangeCollection snapshotRanges, object parameter);
    }

    public interface ICodeDocumentTaggerProvider
    {
        ITagger<T> GetTagger<T>(ICodeDocument document) where T : ITag;
    }

    public class NormalizedTextSnapshotRangeCollection : List<TextSnapshotRange>
    {
    }

    public class TagSnapshotRange<T> where T : ITag
    {
        public TagSnapshotRange(TextSnapshotRange snapshotRange, T tag)
        {
        }
    }

    public class TagVersionRange<T> where T : ITag
    {
        public TagVersionRange(ITextVersionRange versionRange, T tag)
        {
            VersionRange = versionRange;
            Tag = tag;
        }

        public ITextVersionRange VersionRange { get; }
        public T Tag { get; }
    }

    public class TagSearchOptions<T> where T : ITag
    {
        public Predicate<TagVersionRange<T>> Filter { get; set; }
    }
}

namespace ActiproSoftware.Text.Tagging.Implementation
{
    public class SquiggleTag : ISquiggleTag
    {
        public IClassificationType ClassificationType { get; set; }
    }

    /// <summary>Base of a tagger bound to one document.</summary>
    public abstract class TaggerBase<T> : ITagger<T> where T : ITag
    {
        protected TaggerBase(string key, IEnumerable<Ordering> orderings, ICodeDocument document, bool isForLanguage) => Document = document;

        public ICodeDocument Document { get; }

        public virtual IEnumerable<TagSnapshotRange<T>> GetTags(NormalizedTextSnapshotRangeCollection snapshotRanges, object parameter) => [];
    }

    public class Ordering
    {
    }

    /// <summary>Tagger of a document's tokens for classification.</summary>
    public class TokenTagger : TaggerBase<ITokenTag>
    {
        public TokenTagger(ICodeDocument document) : base("Token", null, document, true) { }
    }

    public abstract class TaggerProviderBase<TTagger>
    {
    }

    /// <summary>Makes one tagger of the given type per document.</summary>
    public class CodeDocumentTaggerProvider<TTagger> : ICodeDocumentTaggerProvider where TTagger : class
    {
        private readonly Type _taggerType;

        public CodeDocumentTaggerProvider(Type taggerType) => _taggerType = taggerType;

        public ITagger<T> GetTagger<T>(ICodeDocument document) where T : ITag =>
            typeof(ITagger<T>).IsAssignableFrom(_taggerType)
                ? document.Properties.GetOrCreateSingleton(_taggerType, new PropertyDictionary.Creator<ITagger<T>>(() => (ITagger<T>)Activator.CreateInstance(_taggerType, document)))
                : null;
    }

}
