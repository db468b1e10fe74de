/*
 * Wraps a single tile for Lua scripts. Scripts can read and write its visibility, source index and
 * background brush, reach named template parts by indexing, and trigger animations. Unlike the
 * live tile box wrapper, these members touch the control directly on the calling thread without
 * DispatcherHelper.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.StandardDescriptors;
using Obdenix.Runtime.Controls;
using System.Windows;
using System.Windows.Media;

namespace Obdenix.Runtime.Scripting
{
    internal class ObdenixTileUserData : ComplexElementUserData<ObdenixTile>
    {
        [MoonSharpVisible(true)]
        public bool IsVisible
        {
            // Only Visible counts as true, so a Hidden tile reads as false. Setting false always
            // collapses the tile rather than hiding it.
            get => Value.Visibility == Visibility.Visible;
            set => Value.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        [MoonSharpVisible(true)]
        public int SourceIndex
        {
            get
            {
                return Value.SourceIndex;
            }
            set
            {
                Value.SourceIndex = value;
            }
        }

        [MoonSharpVisible(true)]
        public DynValue Background
        {
            // A missing brush comes back as Lua nil instead of a wrapped null.
            get
            {
                if (Value.Background == null)
                    return DynValue.Nil;
                else
                    return UserData.Create(Value.Background);
            }
            set
            {
                // Only a userdata holding a SolidColorBrush is accepted. Nil, plain numbers or
                // strings, and other brush types all throw ArgumentException.
                if (value == null ||
                    value.Type != DataType.UserData ||
                    value.UserData == null ||
                    !(value.UserData.Object is SolidColorBrush))
                    throw new System.ArgumentException("Tile background must be of type SolidColorBrush.");

                Value.Background = value.UserData.Object as SolidColorBrush;
            }
        }


        public ObdenixTileUserData(ObdenixTile value) : base(value)
        {
        }

        /// <summary>
        /// Lets scripts write tile.someName to get a template control with that name. Blank names
        /// and names with no match go to the base lookup.
        /// </summary>
        protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
        {
            if (indexName.IsNotNullOrWhiteSpace() && Value.TryGetTemplateControl(indexName, out var fe))
                return UserData.Create(fe);
            else
                return base.TryIndexUnknown(script, obj, indexName);
        }

        [MoonSharpVisible(true)]
        public void Animate()
        {
            // Returns quietly when no tile is wrapped, instead of throwing.
            var value = Value;
            if (value == null)
                return;

            value.Animate();
        }

        [MoonSharpVisible(true)]
        public void Animate(int repeat)
        {
            var value = Value;
            if (value == null)
                return;

            value.Animate(repeat);
        }

        [MoonSharpVisible(true)]
        public void Animate(string animationStringDefinition)
        {
            // A definition string with no repeat count plays once.
            Animate(animationStringDefinition, 1);
        }

        [MoonSharpVisible(true)]
        public void Animate(string animationStringDefinition, int repeat)
        {
            var value = Value;
            if (value == null)
                return;

            value.Animate(animationStringDefinition, repeat);
        }
    }
}
