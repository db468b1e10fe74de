/*
 * Wraps an ObdenixItemsControl for MoonSharp scripts. A numeric index becomes the item's
 * container, returned as ObdenixItemsControlContainerUserData, so named elements in that item can
 * be reached with a further name index. GetIndex and GetItem map an element back to its position
 * or its ObjectElement. The Animate overloads pass straight to the control, and a string
 * definition alone is repeated once. Each lookup runs inside DispatcherHelper.Run, and its result
 * is read after that call returns.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Runtime.Controls;
using System.Windows;

namespace Obdenix.Runtime.Scripting
{
    internal class ObdenixItemsControlUserData : ComplexControlUserData<ObdenixItemsControl>
    {
        //Constructors
        public ObdenixItemsControlUserData(ObdenixItemsControl value) : base(value)
        {
        }

        //Methods
        protected override DynValue TryIndexUnknown(Script script, double index)
        {
            DependencyObject container = null;

            DispatcherHelper.Run(() =>
            {
                // The int cast truncates the script's number, so 2.9 reads item 2. When no
                // container comes back, the base lookup handles the index.
                container = Value?.GetContainerFromIndex((int) index);
            });

            if (container != null)
                return UserData.Create(new ObdenixItemsControlContainerUserData(container));

            return base.TryIndexUnknown(script, index);
        }

        protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
        {
            return base.TryIndexUnknown(script, obj, indexName);
        }

        //Methods
        [MoonSharpVisible(true)]
        public int GetIndex(object element)
        {
            var index = -1;

            DispatcherHelper.Run(() =>
            {
                // A null control gives -1.
                index = Value?.GetIndexFromElement(element) ?? -1;
            });

            return index;
        }

        [MoonSharpVisible(true)]
        public object GetItem(object element)
        {
            ObjectElement objectElement = null;

            DispatcherHelper.Run(() =>
            {
                objectElement = Value?.GetObjectElement(element);
            });

            if (objectElement != null)
                return new ObjectElementUserData(objectElement);

            return null;
        }

        [MoonSharpVisible(true)]
        public void Animate()
        {
            Value?.Animate();
        }

        [MoonSharpVisible(true)]
        public void Animate(int repeat)
        {
            Value?.Animate(repeat);
        }

        [MoonSharpVisible(true)]
        public void Animate(string animationStringDefinition)
        {
            Animate(animationStringDefinition, 1);
        }

        [MoonSharpVisible(true)]
        public void Animate(string animationStringDefinition, int repeat)
        {
            Value?.Animate(animationStringDefinition, repeat);
        }
    }
}
