using System;
using System.ComponentModel;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;
using System.CodeDom.Compiler;

namespace Obdenix.Designer.SyntaxEditor.Generated {
    #region LuaTokenTagger
    
    /// <summary>Represents a tokenizing tagger for Lua source.</summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class LuaTokenTagger : TokenTagger {
        
        // Declare the member variables
        private ILuaClassificationTypeProvider classificationTypeProviderValue;
        
        /// <summary>Initializes a new instance of the <see cref="LuaTokenTagger"/> class.</summary>
        /// <param name="document">The associated <see cref="ICodeDocument"/>.</param>
        /// <param name="classificationTypeProvider">The associated classification type provider.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="classificationTypeProvider"/> is <see langword="null"/>.</exception>
        public LuaTokenTagger(ICodeDocument document, ILuaClassificationTypeProvider classificationTypeProvider) : 
                base(document) {
            // Validate the arguments to ensure they meet basic requirements
            if ((classificationTypeProvider == null)) {
                throw new System.ArgumentNullException("classificationTypeProvider");
            }
            
            // Set variable values
            this.classificationTypeProviderValue = classificationTypeProvider;
        }
        
        /// <summary>Gets the classification type provider for the tagger.</summary>
        /// <value>An <see cref="ILuaClassificationTypeProvider"/> instance that is used to find classification types in a classification type catalog.</value>
        public ILuaClassificationTypeProvider ClassificationTypeProvider {
            get {
                return this.classificationTypeProviderValue;
            }
        }
    }
    
    #endregion
}
