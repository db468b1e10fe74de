/*
 * Provides an LL parser for the generated grammar. Its token reader uses the generated Lua lexer
 * and drops certain token ids before the grammar sees them.
 */
namespace Obdenix.Designer.SyntaxEditor;

using ActiproSoftware.Text.Parsing.LLParser.Implementation;
using ActiproSoftware.Text.Parsing.LLParser;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Parsing;
using Obdenix.Designer.SyntaxEditor.Generated;

public class SimpleParser : LLParserBase
{
    public SimpleParser() : this(new SimpleGrammar())
    {
    }

    public SimpleParser(SimpleGrammar grammar) : base(grammar)
    {
    }

    public override ITokenReader CreateTokenReader(ITextBufferReader reader)
    {
        // Each token reader gets a freshly created Lua lexer and classification type provider.
        return new SimpleTokenReader(reader, new Obdenix.Designer.SyntaxEditor.Generated.LuaLexer(new Obdenix.Designer.SyntaxEditor.Generated.LuaClassificationTypeProvider()));
    }
}

public class SimpleTokenReader(ITextBufferReader reader, IMergableLexer rootLexer) : MergableTokenReader(reader, rootLexer)
{
    protected override IToken GetNextToken()
    {
        var token = base.GetNextToken();
        // Skips tokens with id 1 or ids 62–67. At the end of input, the last token read is
        // returned even if it has one of those ids.
        while (!IsAtEnd && token.Id is 1 or (>= 62 and < 68)) // Skip some tokens
            token = base.GetNextToken();

        return token;
    }
}
