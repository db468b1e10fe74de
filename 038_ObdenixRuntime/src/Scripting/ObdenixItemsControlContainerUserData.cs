/*
 * Lets a script reach named elements inside one item container. Indexing by an unknown name walks
 * the container's logical descendants and returns the first FrameworkElement whose Name matches,
 * ignoring case, wrapped as user data. A null name, no match, or any exception during the search
 * gives nil; Pairs is the base enumeration unchanged.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Runtime.Controls;
using System;
using System.Collections;
using System.Windows;

namespace Obdenix.Runtime.Scripting
{
    internal class ObdenixItemsControlContainerUserData : ComplexControlUserData<DependencyObject>
    {
        //Constructors
        public ObdenixItemsControlContainerUserData(DependencyObject container) : base(container)
        {
        }

        //Methods
        protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
        {
            try
            {
                if (indexName != null)
                {
                    foreach (var descendent in Value.GetDescendentsInLogicalTreeBasedOn<FrameworkElement>())
                    {
                        if (descendent.Name?.Equals(indexName, StringComparison.OrdinalIgnoreCase) ?? false)
                            return UserData.Create(descendent);
                    }
                }
            }
            catch
            {
            }

            return DynValue.NewNil();
        }

        public override IEnumerator Pairs()
        {
            return base.Pairs();
        }
    }
}
