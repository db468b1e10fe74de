using System;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Text.Utility;
using System.CodeDom.Compiler;

namespace Obdenix.Designer.SyntaxEditor.Generated {
    #region LuaTokenTaggerProvider
    
    /// <summary>Represents a provider that creates <see cref="LuaTokenTagger"/> instances.</summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class LuaTokenTaggerProvider : TaggerProviderBase<LuaTokenTagger>, ICodeDocumentTaggerProvider {
        
        // Declare the member variables
        private ILuaClassificationTypeProvider classificationTypeProviderValue;
        
        /// <summary>Initializes a new instance of the <see cref="LuaTokenTaggerProvider"/> class.</summary>
        /// <param name="classificationTypeProvider">The associated classification type provider.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="classificationTypeProvider"/> is <see langword="null"/>.</exception>
        public LuaTokenTaggerProvider(ILuaClassificationTypeProvider classificationTypeProvider) {
            // Validate the arguments to ensure they meet basic requirements
            if ((classificationTypeProvider == null)) {
                throw new System.ArgumentNullException("classificationTypeProvider");
            }
            
            // Set variable values
            this.classificationTypeProviderValue = classificationTypeProvider;
        }
        
        /// <summary>Returns a provider instance that is appropriate for the given document.</summary>
        /// <typeparam name="T">The type of <see cref="ITag"/> to return.</typeparam>
        /// <param name="document">The <see cref="ICodeDocument"/> to use as the basis for the <see cref="ITagger{T}"/>.</param>
        /// <returns>A provider instance that is appropriate for the given document.</returns>
        public ITagger<T> GetTagger<T>(ICodeDocument document) where T : ITag {
            if (typeof(ITagger<T>).IsAssignableFrom(typeof(LuaTokenTagger))) {
                // Create a tagger factory
                TaggerFactory taggerFactory = new TaggerFactory(this, document);
                
                // Return the document singleton tagger for the type T
                return ((ITagger<T>)(document.Properties.GetOrCreateSingleton(typeof(ITagger<ITokenTag>), new PropertyDictionary.Creator<LuaTokenTagger>(taggerFactory.CreateTagger))));
            }
            return null;
        }
        
        /// <summary>Provides a factory for creating a new <see cref="LuaTokenTagger"/>.</summary>
        public class TaggerFactory {
            
            // Declare the member variables
            private ICodeDocument documentValue;
            private LuaTokenTaggerProvider providerValue;
            
            /// <summary>Initializes a new instance of the <see cref="TaggerFactory"/> class.</summary>
            /// <param name="provider">The associated <see cref="LuaTokenTaggerProvider"/>.</param>
            /// <param name="document">The <see cref="ICodeDocument"/> to use as the basis for the <see cref="LuaTokenTagger"/>.</param>
            internal TaggerFactory(LuaTokenTaggerProvider provider, ICodeDocument document) {
                this.providerValue = provider;
                this.documentValue = document;
            }
            
            /// <summary>Creates a new instance of a <see cref="LuaTokenTagger"/>.</summary>
            public LuaTokenTagger CreateTagger() {
                return new LuaTokenTagger(this.documentValue, 
                        this.providerValue.classificationTypeProviderValue);
            }
        }
    }
    
    #endregion
}
