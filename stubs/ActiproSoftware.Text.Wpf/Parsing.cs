// Stand-in for ActiproSoftware.Text.Parsing (ActiproSoftware.Text.Wpf): AST nodes, parse data and
// the parse request dispatch that the code names. No parsing engine of its own (see LLParser stand-in).
using ActiproSoftware.Text.Tagging;

namespace ActiproSoftware.Text.Parsing
{
    public interface IAstNode
    {
        IAstNode Parent { get; set; }
        int? StartOffset { get; set; }
        int? EndOffset { get; set; }
        IAstNode FindDescendantNode(int offset);
    }

    public interface IParseData
    {
    }

    public interface IParseError
    {
        string Description { get; }
        TextPositionRange PositionRange { get; }
    }

    public interface IParseRequest
    {
        ITextSnapshot Snapshot { get; }
    }

    public interface IParser
    {
        IParseData Parse(IParseRequest request);
    }

    public class ParseRequest(ITextSnapshot snapshot) : IParseRequest
    {
        public ITextSnapshot Snapshot { get; } = snapshot;
    }

    public interface IParseRequestDispatcher
    {
    }
}

namespace ActiproSoftware.Text.Parsing.Implementation
{
    public abstract class AstNodeBase : IAstNode
    {
        public abstract int Id { get; }
        public IAstNode Parent { get; set; }
        public IList<IAstNode> Children { get; } = [];
        public int? StartOffset { get; set; }
        public int? EndOffset { get; set; }

        /// <summary>The deepest node whose range holds the offset, or null.</summary>
        public IAstNode FindDescendantNode(int offset)
        {
            foreach (var child in Children)
                if (child.StartOffset <= offset && offset <= child.EndOffset)
                    return child.FindDescendantNode(offset) ?? child;
            return null;
        }
    }

    public abstract class AstNodeIdProviderBase
    {
        public abstract int MinId { get; }
        public abstract int MaxId { get; }
        public abstract bool ContainsId(int id);
        public abstract string GetDescription(int id);
        public abstract string GetKey(int id);
    }

    public class ThreadedParseRequestDispatcher : IParseRequestDispatcher
    {
    }

    public static class AmbientParseRequestDispatcherProvider
    {
        public static IParseRequestDispatcher Dispatcher { get; set; }
    }

    /// <summary>Tagger of the parse errors in a document's parse data.</summary>
    public class ParseErrorTagger : Tagging.Implementation.TaggerBase<ISquiggleTag>
    {
        public ParseErrorTagger(ICodeDocument document) : base("ParseErrors", null, document, true) { }
    }
}
