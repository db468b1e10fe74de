using Obdenix.Designer.SyntaxEditor.Generated;

namespace Obdenix.Designer.SyntaxEditor
{
    /// <summary>
    /// Lua tokens as the package's script searches (used elements, flows, files, functions and
    /// screens) look for them in the token stream of <see cref="LuaSyntaxLanguageEdited"/>.
    /// </summary>
    public static class LuaToken
    {
        /// <summary>
        /// Token kinds, valued as the ids the Lua lexer (<see cref="LuaTokenId"/>) gives them.
        /// The lexer tells names apart by what follows them.
        /// </summary>
        public enum SyntaxToken
        {
            /// <summary>A quoted string, e.g. 'Main'.</summary>
            String = LuaTokenId.String,

            Dot = LuaTokenId.Dot,

            /// <summary>[</summary>
            BracketOpen = LuaTokenId.OpenSqBracket,

            /// <summary>]</summary>
            BracketClose = LuaTokenId.CloseSqBracket,

            /// <summary>(</summary>
            ParenthesisOpen = LuaTokenId.OpenBracket,

            /// <summary>)</summary>
            ParenthesisClose = LuaTokenId.CloseBracket,

            /// <summary>A name a dot follows, e.g. data in data.Temp.value.</summary>
            Word = LuaTokenId.DotName,

            /// <summary>A name that is indexed, e.g. screens in screens['Main'].</summary>
            Object = LuaTokenId.FieldName,

            /// <summary>A name that is called, e.g. showscreen in showscreen('Main').</summary>
            Identifier = LuaTokenId.FuncName,

            /// <summary>A name nothing particular follows, e.g. Temp in x = data.Temp.</summary>
            Property = LuaTokenId.Name,

            /// <summary>A name an assignment operator follows, e.g. Temp in data.Temp = 5.</summary>
            Operator = LuaTokenId.NameWithAssign,

            /// <summary>A name that is indexed and assigned, e.g. List in data.List[1] = 5.</summary>
            Keyword = LuaTokenId.FieldNameWithAssign
        }
    }
}
