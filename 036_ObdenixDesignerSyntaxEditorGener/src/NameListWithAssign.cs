using System;
using System.CodeDom.Compiler;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Lexing.Implementation;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Parsing.Implementation;

namespace Obdenix.Designer.SyntaxEditor.Generated {
    /// <summary>Represents an instance of the NameListWithAssign AST node.</summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class NameListWithAssign : AstNodeBase {

        /// <summary>Gets the ID for the <see cref="IAstNode"/>.</summary>
        public override Int32 Id {
            get {
                return 21;  // NameListWithAssign
            }
        }
    }
}
