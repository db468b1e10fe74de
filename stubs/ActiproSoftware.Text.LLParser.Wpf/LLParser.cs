// Stand-in for ActiproSoftware.Text.Parsing.LLParser (ActiproSoftware.Text.LLParser.Wpf): the
// grammar model (terminals, non-terminals and their EBNF productions) that a grammar class builds,
// and the parser base. The LL(*) parsing engine itself is not rebuilt (a plain stand-in): a parse
// yields parse data for the snapshot with no AST and no errors.
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Parsing.LLParser.Implementation;

namespace ActiproSoftware.Text.Parsing.LLParser
{
    public interface IParserErrorResult
    {
    }

    public static class ParserErrorResults
    {
        public static IParserErrorResult Continue { get; } = new Result();

        private sealed class Result : IParserErrorResult
        {
        }
    }

    public interface IParserState
    {
        ITokenReader TokenReader { get; }
    }

    public interface ILLParseData : IParseData
    {
        ITextSnapshot Snapshot { get; }
        IAstNode Ast { get; }
        IEnumerable<IParseError> Errors { get; }
    }
}

namespace ActiproSoftware.Text.Parsing.LLParser.Implementation
{
    /// <summary>A term of an EBNF production; + makes a sequence, | an alternation.</summary>
    public abstract class EbnfTerm
    {
        public EbnfTerm ZeroOrMore() => new EbnfQuantifier(this, 0, int.MaxValue);
        public EbnfTerm OneOrMore() => new EbnfQuantifier(this, 1, int.MaxValue);
        public EbnfTerm Optional() => new EbnfQuantifier(this, 0, 1);

        public static EbnfTerm operator +(EbnfTerm left, EbnfTerm right) => new EbnfConcatenation(left, right);
        public static EbnfTerm operator |(EbnfTerm left, EbnfTerm right) => new EbnfAlternation(left, right);

        /// <summary>The token ids this term can start with.</summary>
        internal abstract IEnumerable<int> FirstIds(HashSet<NonTerminal> seen);

        internal abstract bool CanBeEmpty(HashSet<NonTerminal> seen);
    }

    public sealed class EbnfQuantifier(EbnfTerm term, int min, int max) : EbnfTerm
    {
        public EbnfTerm Term { get; } = term;
        public int Minimum { get; } = min;
        public int Maximum { get; } = max;
        internal override IEnumerable<int> FirstIds(HashSet<NonTerminal> seen) => Term.FirstIds(seen);
        internal override bool CanBeEmpty(HashSet<NonTerminal> seen) => Minimum == 0 || Term.CanBeEmpty(seen);
    }

    public sealed class EbnfConcatenation(EbnfTerm left, EbnfTerm right) : EbnfTerm
    {
        public EbnfTerm Left { get; } = left;
        public EbnfTerm Right { get; } = right;

        internal override IEnumerable<int> FirstIds(HashSet<NonTerminal> seen) =>
            Left.CanBeEmpty(new HashSet<NonTerminal>(seen)) ? Left.FirstIds(seen).Concat(Right.FirstIds(seen)) : Left.FirstIds(seen);

        internal override bool CanBeEmpty(HashSet<NonTerminal> seen) => Left.CanBeEmpty(seen) && Right.CanBeEmpty(seen);
    }

    public sealed class EbnfAlternation(EbnfTerm left, EbnfTerm right) : EbnfTerm
    {
        public EbnfTerm Left { get; } = left;
        public EbnfTerm Right { get; } = right;
        internal override IEnumerable<int> FirstIds(HashSet<NonTerminal> seen) => Left.FirstIds(seen).Concat(Right.FirstIds(seen));
        internal override bool CanBeEmpty(HashSet<NonTerminal> seen) => Left.CanBeEmpty(seen) || Right.CanBeEmpty(seen);
    }

    public class Terminal : EbnfTerm
    {
        public Terminal(int tokenId, string key) => TokenId = tokenId;

        public int TokenId { get; }
        public string ErrorAlias { get; set; }
        internal override IEnumerable<int> FirstIds(HashSet<NonTerminal> seen) => [TokenId];
        internal override bool CanBeEmpty(HashSet<NonTerminal> seen) => false;
    }

    public class NonTerminal : EbnfTerm
    {
        public NonTerminal(string key)
        {
        }

        public EbnfTerm Production { get; set; }

        /// <summary>True when the next token can start this non-terminal's production.</summary>
        public bool CanMatch(IParserState state)
        {
            var next = state?.TokenReader?.LookAheadToken;
            return next != null && FirstIds([]).Contains(next.Id);
        }

        internal override IEnumerable<int> FirstIds(HashSet<NonTerminal> seen) =>
            Production != null && seen.Add(this) ? Production.FirstIds(seen) : [];

        internal override bool CanBeEmpty(HashSet<NonTerminal> seen) =>
            Production == null || (seen.Add(this) && Production.CanBeEmpty(seen));
    }

    public class Grammar
    {
        public Grammar(string key)
        {
        }

        public NonTerminal Root { get; set; }
    }

    public class LLParseData : ILLParseData
    {
        public LLParseData(ITextSnapshot snapshot, IAstNode ast, IEnumerable<IParseError> errors)
        {
            Snapshot = snapshot;
            Ast = ast;
            Errors = errors ?? [];
        }

        public ITextSnapshot Snapshot { get; }
        public IAstNode Ast { get; }
        public IEnumerable<IParseError> Errors { get; }
    }

    /// <summary>Parser for a grammar. The LL(*) engine is not rebuilt: a parse gives no AST and no errors.</summary>
    public abstract class LLParserBase : IParser
    {
        protected LLParserBase(Grammar grammar)
        {
        }

        public virtual ITokenReader CreateTokenReader(ITextBufferReader reader) => null;

        public virtual IParseData Parse(IParseRequest request) => new LLParseData(request.Snapshot, null, null);
    }
}
