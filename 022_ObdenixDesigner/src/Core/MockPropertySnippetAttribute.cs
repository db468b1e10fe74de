/*
 * Property-only attribute that adds a snippet string and a template-mode flag to a name and
 * description.
 */
using System;

namespace Obdenix.Designer.Core
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    class MockPropertySnippetAttribute : MockDisplayAttribute
    {
        public string Snippet { get; set; }

        public bool TemplateModeOnly { get; set; }

        public MockPropertySnippetAttribute(string name, string snippet) : this(name, name, snippet) { }

        public MockPropertySnippetAttribute(string name, string description, string snippet) : base(name, description) { Snippet = snippet; }

        /// <summary>
        /// Returns false only when the snippet is template-only and template mode is not active.
        /// </summary>
        public bool CanUse(bool templateModeActive)
        {
            if (TemplateModeOnly && !templateModeActive) return false;

            return true;
        }
    }
}
