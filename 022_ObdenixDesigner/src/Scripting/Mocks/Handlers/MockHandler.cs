namespace Obdenix.Designer.Scripting.Mocks.Handlers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Obdenix.Designer.DataModels;

    /// <summary>
    /// This abstract class provides basic functions for a mock handler.
    /// </summary>
    internal abstract class MockHandler
    {
        /// <summary>
        /// Gets a value indicating whether this instance can create an instance.
        /// </summary>
        public virtual bool CanCreateInstance { get; }

        /// <summary>
        /// Gets a value indicating whether this instance can create snippets.
        /// </summary>
        public virtual bool CanCreateSnippets { get; }

        /// <summary>
        /// Tries to create an instance of the mock.
        /// </summary>
        /// <param name="package">The package to get the information from.</param>
        /// <param name="model">The model to provide the necessary information for the instance.</param>
        /// <param name="instance">The resulting instance object.</param>
        /// <returns>True if creating the instance was possible; otherwise, false.</returns>
        public virtual bool TryCreateInstance(PackageInfo package, InfoObject model, out object instance)
        {
            // Callers must check CanCreateInstance first; the base class only throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Tries to create the Designer snippets for an object of this mock.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <param name="model">The model to provide the necessary information for the instance.</param>
        /// <param name="prefix">The prefix for the node paths.</param>
        /// <param name="pathMapping">The path mapping for node replacements.</param>
        /// <param name="items">The resulting items.</param>
        /// <returns>True if the creation was possible; otherwise, false.</returns>
        public virtual bool TryCreateSnippets(
            PackageInfo package,
            InfoObject model,
            string prefix,
            IDictionary<string, string> pathMapping,
            out SnippetNodeItem[] items)
        {
            // Callers must check CanCreateSnippets first; the base class only throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Creates the Designer snippets for the specified type.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="mockType">Type of the mock.</param>
        /// <param name="prefix">The prefix.</param>
        /// <param name="pathMapping">The path mapping.</param>
        /// <param name="isOuterCall">if set to <c>true</c> [is outer call].</param>
        /// <returns>The created item.</returns>
        public static SnippetNodeItem CreateSnippetsForMockType(
            string name,
            Type mockType,
            string prefix,
            IDictionary<string, string> pathMapping,
            bool isOuterCall)
        {
            var nodePath = string.Empty;

            // An outer call names the node after the prefix itself, minus the trailing dot; an
            // inner call appends the name to the prefix.
            if (isOuterCall)
            {
                nodePath = string.IsNullOrEmpty(prefix) ? string.Empty : prefix;
                // Example: prefix "args." gives node path "args", so children become "args.X".
                nodePath = nodePath.TrimEnd('.');
            }
            else
            {
                nodePath = string.IsNullOrEmpty(prefix) ? name : prefix + name;
            }

            var snippetItem = new PropertySnippetNodeItem(name, name, nodePath, SnippetScope.Both);

            var newPrefix = nodePath + ".";
            // Special-name properties are skipped so only ordinary public instance properties
            // become snippet nodes.
            var mockProperties = mockType.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => !p.IsSpecialName);
            foreach (var pi in mockProperties)
            {
                // Properties whose type is itself a known mock type are expanded recursively; all
                // others become leaf nodes.
                if (KnownTypes.KnownMockTypes.Any(t => t.Value == pi.PropertyType))
                {
                    var pName = pi.Name;
                    var pMapping = newPrefix;
                    // An indexer gets the display name "[0]" and is attached without a dot; the
                    // mapping rewrites "a[0]." back to "a.[0]." for the path lookup.
                    if (pi.GetMethod.GetParameters().Length > 0)
                    {
                        // Drops the trailing dot, e.g. "args.Columns." becomes "args.Columns".
                        // Adding the same mapping twice throws from Dictionary.Add.
                        pMapping = newPrefix.Remove(newPrefix.Length - 1) ?? "";
                        pName = "[0]";
                        pathMapping.Add(pMapping + pName + ".", pMapping + "." + pName + ".");
                    }

                    // PropertyType is set only when at least one property is a known mock type.
                    snippetItem.PropertyType = mockType;
                    snippetItem.Children.Add(CreateSnippetsForMockType(pName, pi.PropertyType, pMapping, pathMapping, false));
                }
                else
                {
                    snippetItem.Children.Add(new PropertySnippetNodeItem(
                        pi.Name,
                        pi.Name,
                        newPrefix + pi.Name,
                        pi.PropertyType,
                        SnippetScope.Both));
                }
            }

            return snippetItem;
        }
    }
}
