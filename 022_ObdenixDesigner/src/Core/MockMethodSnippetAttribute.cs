/*
 * Method-only attribute describing a code snippet: text placed before and after the caret, an
 * example, a return type and a template-mode flag. Every shorter constructor chains to the full
 * one. A missing description defaults to the name, and missing texts default to empty strings.
 */
using System;

namespace Obdenix.Designer.Core
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    class MockMethodSnippetAttribute : MockDisplayAttribute
    {
        public const string CustomUsage = "[<CUSTOMUSAGE>]";

        public string SnippetBeforeCaret { get; set; }

        public string SnippetAfterCaret { get; set; }

        public string Example { get; set; }

        public Scripting.ReturnType ReturnType { get; set; }

        public bool TemplateModeOnly { get; set; }

        /// <summary>
        /// Uses the CustomUsage placeholder as the name, so IsNameDefined returns false for this
        /// form.
        /// </summary>
        public MockMethodSnippetAttribute() : this(CustomUsage) { }

        public MockMethodSnippetAttribute(string name) : this(name, name, string.Empty, string.Empty, string.Empty, Scripting.ReturnType.Void) { }

        /// <summary>
        /// Here the snippet goes before the caret, and the name doubles as the description.
        /// </summary>
        public MockMethodSnippetAttribute(string name, string snippet, Scripting.ReturnType returnType) : this(name, name, snippet, string.Empty, string.Empty, returnType) { }

        public MockMethodSnippetAttribute(string name, string description) : this(name, description, string.Empty, string.Empty, string.Empty, Scripting.ReturnType.Void) { }

        public MockMethodSnippetAttribute(string name, string description, string snippet, Scripting.ReturnType returnType) : this(name, description, snippet, string.Empty, string.Empty, returnType) { }

        public MockMethodSnippetAttribute(string name, string description, string snippetBeforeCaret, string snippetAfterCaret = "", string example = "", Scripting.ReturnType returnType = Scripting.ReturnType.Void) : base(name, description)
        {
            SnippetBeforeCaret = snippetBeforeCaret;
            SnippetAfterCaret = snippetAfterCaret;
            Example = example;

            ReturnType = returnType;
        }

        /// <summary>
        /// False for an empty name and for the CustomUsage placeholder itself.
        /// </summary>
        public bool IsNameDefined()
        {
            return Name.IsNotNullOrEmpty() && Name != CustomUsage;
        }

        /// <summary>
        /// Only the before-caret text counts; a snippet with only after-caret text is reported as
        /// undefined.
        /// </summary>
        public bool IsSnippetDefined()
        {
            return SnippetBeforeCaret.IsNotNullOrEmpty();
        }
    }
}
