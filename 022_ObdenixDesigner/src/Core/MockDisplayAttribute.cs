using System;
using System.Runtime.CompilerServices;

using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Represents an attribute for custom <see cref="System.ComponentModel.DisplayNameAttribute"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true)]
    internal class MockDisplayAttribute : Attribute
    {
        private readonly LocalizableString _name = new LocalizableString("Name");
        private readonly LocalizableString _description = new LocalizableString("Description");
        private Type _resourceType;

        /// <summary>
        /// Gets or sets the <see cref="Resources"/>.
        /// </summary>
        public Type ResourceType
        {
            get => _resourceType;
            set
            {
                // The resource type is passed to both localizable strings only when it changes, so
                // name and description always share one resource type.
                if (_resourceType != value)
                {
                    _resourceType = value;
                    _name.ResourceType = value;
                    _description.ResourceType = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the value which is used for the name.
        /// </summary>
        public string Name
        {
            get => _name.Value;
            set
            {
                if (_name.Value != value)
                {
                    _name.Value = value;
                }
            }
        }


        /// <summary>
        /// Gets or sets the value which is used for the description.
        /// </summary>
        public string Description
        {
            get => _description.Value;
            set
            {
                if (_description.Value != value)
                {
                    _description.Value = value;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MockDisplayAttribute"/> class with a given name.
        /// </summary>
        /// <param name="name">The name of the attribute.</param>
        public MockDisplayAttribute(string name)
            : this(name, name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MockDisplayAttribute"/> class with a given name and description.
        /// </summary>
        /// <param name="name">The name of the attribute.</param>
        /// <param name="description">The description of the attribute.</param>
        public MockDisplayAttribute(string name, string? description)
        {
            // A single '|' is used so both checks always run; with '||' the description check,
            // which can rewrite description by ref, would be skipped whenever the name check is
            // true.
            if (LocalizableHelper.IsResourceQueryNeeded(ref name, true)
                | LocalizableHelper.IsResourceQueryNeeded(ref description, false))
            {
                // The resource type is set before Name and Description are assigned, so both
                // strings resolve through Resources.
                ResourceType = typeof(Resources);
            }

            Name = name;
            // A null description is stored as an empty string.
            Description = description ?? string.Empty;
        }

        /// <summary>
        /// Returns the name from the <see cref="_name"/>.
        /// </summary>
        /// <returns>Returns the name.</returns>
        public string GetName()
        {
            // This returns the localized value when a resource type is set; the Name property
            // returns the stored raw value.
            return _name.GetLocalizableValue(false);
        }

        /// <summary>
        /// Returns the description from the <see cref="_description"/>.
        /// </summary>
        /// <returns>Returns the decription.</returns>
        public string GetDescription()
        {
            return _description.GetLocalizableValue(false);
        }
    }
}
