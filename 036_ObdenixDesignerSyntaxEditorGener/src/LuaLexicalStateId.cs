using System;
using System.Linq;
using System.Reflection;
using System.CodeDom.Compiler;
using System.ComponentModel;

namespace Obdenix.Designer.SyntaxEditor.Generated {
    using ActiproSoftware.Text.Lexing.Implementation;
    
    #region LuaLexicalStateId
    
    /// <summary>Identifies the states of the Lua lexical analyzer.</summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class LuaLexicalStateId : LexicalStateIdProviderBase {
        
        /// <summary>Lexical state for default lexical analysis.</summary>
        public const Int32 Default = 1;
        /// <summary>Lexical state for single-line comment lexical analysis.</summary>
        [Description("Single-line comment")]
        public const Int32 SingleLineComment = 2;
        /// <summary>Lexical state for multi-line comment lexical analysis.</summary>
        [Description("Multi-line comment")]
        public const Int32 MultiLineComment = 3;
        /// <summary>Lexical state for multi-line string lexical analysis.</summary>
        [Description("Multi-line string")]
        public const Int32 MultiLineString = 4;

        /// <summary>Gets the minimum lexical state identifier.</summary>
        public override Int32 MinId {
            get {
                return 1;
            }
        }
        
        /// <summary>Gets the maximum lexical state identifier.</summary>
        public override Int32 MaxId {
            get {
                return 4;
            }
        }

        /// <summary>Initializes a new instance of the <see cref="LuaLexicalStateId"/> class.</summary>
        public LuaLexicalStateId() {}
        
        /// <summary>Determines if the specified lexical state identifier is valid.</summary>
        /// <param name="id">The identifier to validate.</param>
        /// <returns><c>true</c> if the lexical state identifier is valid; otherwise, <c>false</c>.</returns>
        public override Boolean ContainsId(Int32 id) {
            return (((id >= this.MinId) && 
            (id <= this.MaxId)));
        }
        
        /// <summary>Gets the <see cref="System.Reflection.FieldInfo"/> collection for the <see cref="LuaLexicalStateId"/>.</summary>
        /// <returns>The <see cref="System.Reflection.FieldInfo"/> collection for the <see cref="LuaLexicalStateId"/>.</returns>
        private static FieldInfo[] GetFields() {
            return typeof(LuaLexicalStateId).GetFields((BindingFlags.Public | BindingFlags.Static));
        }

        /// <summary>Returns the lexical state identifier description.</summary>
        /// <param name="id">The identifier to return the description for.</param>
        /// <returns>The lexical state identifier description.</returns>
        public override String GetDescription(Int32 id) {
            foreach (FieldInfo field in GetFields()) {
                if (id.Equals(field.GetValue(null))) {
                    Object annotationAttribute = field.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault();
                    if (annotationAttribute != null) {
                        return ((DescriptionAttribute)(annotationAttribute)).Description;
                    }
                    return field.Name;
                }
            }
            return null;
        }
        
        /// <summary>Returns the lexical state identifier name.</summary>
        /// <param name="id">The identifier to return the name for.</param>
        /// <returns>The lexical state identifier name.</returns>
        public override String GetKey(Int32 id) {
            foreach (FieldInfo field in GetFields()) {
                if (id.Equals(field.GetValue(null))) {
                    return field.Name;
                }
            }
            return null;
        }
    }
    
    #endregion
}
