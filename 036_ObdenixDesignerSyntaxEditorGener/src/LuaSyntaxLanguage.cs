using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;
using System.CodeDom.Compiler;

namespace Obdenix.Designer.SyntaxEditor.Generated {
    #region LuaSyntaxLanguage
    
    /// <summary>Represents the Lua syntax language.</summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class LuaSyntaxLanguage : SyntaxLanguage {
        
        /// <summary>Initializes a new instance of the <see cref="LuaSyntaxLanguage"/> class.</summary>
        public LuaSyntaxLanguage() : 
                base("Lua") {
            // Create the classification type provider and automatically register all classification types
            LuaClassificationTypeProvider classificationTypeProvider = new LuaClassificationTypeProvider();
            classificationTypeProvider.RegisterAll();
            
            // Register services
            this.RegisterService<ILexer>(new LuaLexer(classificationTypeProvider));
            this.RegisterService<LuaTokenTaggerProvider>(new LuaTokenTaggerProvider(classificationTypeProvider));
            this.RegisterService<IExampleTextProvider>(new LuaExampleTextProvider());
        }
    }
    
    #endregion
}
