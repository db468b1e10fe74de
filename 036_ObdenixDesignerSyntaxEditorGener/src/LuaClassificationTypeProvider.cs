namespace Obdenix.Designer.SyntaxEditor.Generated
{
    using System;
    using System.Collections.Generic;
    using System.CodeDom.Compiler;
    using System.Windows.Media;
    using ActiproSoftware.Text;
    using ActiproSoftware.Text.Implementation;
    using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting;
    using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation;

    /// <summary>
    /// Represents a class which categorizes tokens under classification type instances.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class LuaClassificationTypeProvider : ILuaClassificationTypeProvider
    {
        private ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.IHighlightingStyleRegistry registryValue;
        private IClassificationType commentValue;
        private IClassificationType commentDelimiterValue;
        private IClassificationType delimiterValue;
        private IClassificationType identifierValue;
        private IClassificationType keywordValue;
        private IClassificationType numberValue;
        private IClassificationType operatorValue;
        private IClassificationType stringValue;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="LuaClassificationTypeProvider"/> class.
        /// </summary>
        public LuaClassificationTypeProvider() : 
                this(null)
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="LuaClassificationTypeProvider"/> class.
        /// </summary>
        /// <param name="targetRegistry">The registry to use when registering the classification types.  When <c>null</c> the application instance is used.</param>
        public LuaClassificationTypeProvider(ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.IHighlightingStyleRegistry targetRegistry)
        {
            if ((targetRegistry != null))
            {
                this.registryValue = targetRegistry;
            }
            else
            {
                this.registryValue = ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.AmbientHighlightingStyleRegistry.Instance;
            }
        }
        
        /// <summary>
        /// Gets the <see cref="ActiproSoftware.Text.IClassificationType"/> with the identifier of <c>'Comment'</c>.
        /// </summary>
        public IClassificationType Comment
        {
            get
            {
                if ((this.commentValue == null))
                {
                    string key = "Comment";
                    this.commentValue = this.registryValue.GetClassificationType(key);
                    if ((this.commentValue == null))
                    {
                        this.commentValue = new ClassificationType(key, "Comment");
                        this.registryValue.Register(this.commentValue, new HighlightingStyle(System.Windows.Media.Color.FromArgb(255, 0, 128, 0)));
                    }
                }
                return this.commentValue;
            }
        }
        
        /// <summary>
        /// Gets the <see cref="ActiproSoftware.Text.IClassificationType"/> with the identifier of <c>'CommentDelimiter'</c>.
        /// </summary>
        public IClassificationType CommentDelimiter
        {
            get
            {
                if ((this.commentDelimiterValue == null))
                {
                    string key = "CommentDelimiter";
                    this.commentDelimiterValue = this.registryValue.GetClassificationType(key);
                    if ((this.commentDelimiterValue == null))
                    {
                        this.commentDelimiterValue = new ClassificationType(key, "CommentDelimiter");
                        this.registryValue.Register(this.commentDelimiterValue, new HighlightingStyle(System.Windows.Media.Color.FromArgb(255, 0, 128, 0)));
                    }
                }
                return this.commentDelimiterValue;
            }
        }
        
        /// <summary>
        /// Gets the <see cref="ActiproSoftware.Text.IClassificationType"/> with the identifier of <c>'Delimiter'</c>.
        /// </summary>
        public IClassificationType Delimiter
        {
            get
            {
                if ((this.delimiterValue == null))
                {
                    string key = "Delimiter";
                    this.delimiterValue = this.registryValue.GetClassificationType(key);
                    if ((this.delimiterValue == null))
                    {
                        this.delimiterValue = new ClassificationType(key, "Delimiter");
                        this.registryValue.Register(this.delimiterValue, new HighlightingStyle());
                    }
                }
                return this.delimiterValue;
            }
        }
        
        /// <summary>
        /// Gets the <see cref="ActiproSoftware.Text.IClassificationType"/> with the identifier of <c>'Identifier'</c>.
        /// </summary>
        public IClassificationType Identifier
        {
            get
            {
                if ((this.identifierValue == null))
                {
                    string key = "Identifier";
                    this.identifierValue = this.registryValue.GetClassificationType(key);
                    if ((this.identifierValue == null))
                    {
                        this.identifierValue = new ClassificationType(key, "Identifier");
                        this.registryValue.Register(this.identifierValue, new HighlightingStyle());
                    }
                }
                return this.identifierValue;
            }
        }
        
        /// <summary>
        /// Gets the <see cref="ActiproSoftware.Text.IClassificationType"/> with the identifier of <c>'Keyword'</c>.
        /// </summary>
        public IClassificationType Keyword
        {
            get
            {
                if ((this.keywordValue == null))
                {
                    string key = "Keyword";
                    this.keywordValue = this.registryValue.GetClassificationType(key);
                    if ((this.keywordValue == null))
                    {
                        this.keywordValue = new ClassificationType(key, "Keyword");
                        this.registryValue.Register(this.keywordValue, new HighlightingStyle(System.Windows.Media.Color.FromArgb(255, 0, 0, 255)));
                    }
                }
                return this.keywordValue;
            }
        }
        
        /// <summary>
        /// Gets the <see cref="ActiproSoftware.Text.IClassificationType"/> with the identifier of <c>'Number'</c>.
        /// </summary>
        public IClassificationType Number
        {
            get
            {
                if ((this.numberValue == null))
                {
                    string key = "Number";
                    this.numberValue = this.registryValue.GetClassificationType(key);
                    if ((this.numberValue == null))
                    {
                        this.numberValue = new ClassificationType(key, "Number");
                        this.registryValue.Register(this.numberValue, new HighlightingStyle());
                    }
                }
                return this.numberValue;
            }
        }
        
        /// <summary>
        /// Gets the <see cref="ActiproSoftware.Text.IClassificationType"/> with the identifier of <c>'Operator'</c>.
        /// </summary>
        public IClassificationType Operator
        {
            get
            {
                if ((this.operatorValue == null))
                {
                    string key = "Operator";
                    this.operatorValue = this.registryValue.GetClassificationType(key);
                    if ((this.operatorValue == null))
                    {
                        this.operatorValue = new ClassificationType(key, "Operator");
                        this.registryValue.Register(this.operatorValue, new HighlightingStyle());
                    }
                }
                return this.operatorValue;
            }
        }
        
        /// <summary>
        /// Gets the <see cref="ActiproSoftware.Text.IClassificationType"/> with the identifier of <c>'String'</c>.
        /// </summary>
        public IClassificationType String
        {
            get
            {
                if ((this.stringValue == null))
                {
                    string key = "String";
                    this.stringValue = this.registryValue.GetClassificationType(key);
                    if ((this.stringValue == null))
                    {
                        this.stringValue = new ClassificationType(key, "String");
                        this.registryValue.Register(this.stringValue, new HighlightingStyle(System.Windows.Media.Color.FromArgb(255, 132, 15, 15)));
                    }
                }
                return this.stringValue;
            }
        }
        
        /// <summary>
        /// Gets the highlighting style registry that the classification types are registered in.
        /// </summary>
        public ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.IHighlightingStyleRegistry Registry
        {
            get
            {
                return this.registryValue;
            }
        }
        
        /// <summary>
        /// Registers all of the classification types.
        /// </summary>
        /// <returns>A <see cref="System.Collections.Generic.IEnumerable&lt;ActiproSoftware.Text.IClassificationType&gt;"/> containing the newly registered classification types.</returns>
        public System.Collections.Generic.IEnumerable<IClassificationType> RegisterAll()
        {
            return new IClassificationType[] {
                    this.Comment,
                    this.CommentDelimiter,
                    this.Delimiter,
                    this.Identifier,
                    this.Keyword,
                    this.Number,
                    this.Operator,
                    this.String};
        }
    }
}
