using System;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Common;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Represents an attribute for display the icon of <see cref="DataElementInfo"/> in the ListBox.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal class DisplayIconAttribute : Attribute
    {
        /// <summary>
        /// Gets the path of the icon.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayIconAttribute"/> class.
        /// </summary>
        public DisplayIconAttribute()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayIconAttribute"/> class with a given path.
        /// </summary>
        /// <param name="path">The path of the icon.</param>
        public DisplayIconAttribute(string path)
        {
            // The path must not be null, empty or whitespace only. With the parameterless
            // constructor, Path stays null.
            this.Path = path.GetOrThrowIfNullOrWhiteSpace(nameof(path));
        }

        /// <summary>
        /// Returns the associated icon (as a path) for the <see cref="DataElementInfo"/>.
        /// </summary>
        /// <param name="element">The element to be displayed.</param>
        /// <returns>Returns the path of the image if one is existing otherwise returns <c>null</c>.</returns>
        public virtual string GetPathBasedOnElement(DataElementInfo element)
        {
            // The base version always returns null; subclasses can override it to pick a path per
            // element.
            return null;
        }
    }
}
