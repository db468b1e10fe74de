using System;
using System.CodeDom.Compiler;
using ActiproSoftware.Text;

namespace Obdenix.Designer.SyntaxEditor.Generated {
    
    #region ILuaClassificationTypeProvider
    
    /// <summary>Represents a provider for Lua classification types.</summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public interface ILuaClassificationTypeProvider {
        
        /// <summary>Gets the Comment classification type.</summary>
        IClassificationType Comment {
            get;
        }
        
        /// <summary>Gets the CommentDelimiter classification type.</summary>
        IClassificationType CommentDelimiter {
            get;
        }
        
        /// <summary>Gets the Delimiter classification type.</summary>
        IClassificationType Delimiter {
            get;
        }
        
        /// <summary>Gets the Identifier classification type.</summary>
        IClassificationType Identifier {
            get;
        }
        
        /// <summary>Gets the Keyword classification type.</summary>
        IClassificationType Keyword {
            get;
        }
        
        /// <summary>Gets the Number classification type.</summary>
        IClassificationType Number {
            get;
        }
        
        /// <summary>Gets the Operator classification type.</summary>
        IClassificationType Operator {
            get;
        }
        
        /// <summary>Gets the String classification type.</summary>
        IClassificationType String {
            get;
        }

    }
    #endregion
}
