/*
 * Exposes a live tile box control to Lua scripts as userdata. Scripts can read its size, position,
 * visibility, current tile and duration, switch tiles, and start animations. Each call that acts
 * on the control is sent through DispatcherHelper.Run. Indexing the userdata with a number returns
 * the tile at that position, wrapped in ObdenixLiveTileBoxContainerUserData. Any other index goes
 * to the base class.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.StandardDescriptors;
using Obdenix.Runtime.Controls;
using System.Windows;

namespace Obdenix.Runtime.Scripting
{
    internal class ObdenixLiveTileBoxUserData : ComplexControlUserData<ObdenixLiveTileBox>
    {
        /// <summary>
        /// The read-only properties fall back to 0, or to Visible for visibility, when the wrapped
        /// control is null, so scripts never get nil for them.
        /// </summary>
        [MoonSharpVisible(true)]
        public double Width { get => Value?.Width ?? 0; }

        [MoonSharpVisible(true)]
        public double Height { get => Value?.Height ?? 0; }

        [MoonSharpVisible(true)]
        public double Top { get => Value?.Top ?? 0; }

        [MoonSharpVisible(true)]
        public double Left { get => Value?.Left ?? 0; }

        [MoonSharpVisible(true)]
        public System.Windows.Visibility Visibility { get => Value?.Visibility ?? System.Windows.Visibility.Visible; }

        [MoonSharpVisible(true)]
        public int CurrentTile { get => Value?.CurrentTile ?? 0; }

        [MoonSharpVisible(true)]
        public int Duration { get => Value?.Duration ?? 0; }


        public ObdenixLiveTileBoxUserData(ObdenixLiveTileBox value) : base(value)
        {
        }

        [MoonSharpVisible(true)]
        public void ShowTile(int index)
        {
            // Runs on the dispatcher through DispatcherHelper. The null-conditional call turns a
            // missing control into a silent no-op.
            DispatcherHelper.Run(() =>
            {
                Value?.ShowTile(index);
            });
        }

        /// <summary>
        /// Selects the tile by its title instead of by its position.
        /// </summary>
        [MoonSharpVisible(true)]
        public void ShowTile(string title)
        {
            DispatcherHelper.Run(() =>
            {
                Value?.ShowTile(title);
            });
        }

        [MoonSharpVisible(true)]
        public void Animate()
        {
            DispatcherHelper.Run(() =>
            {
                // Value is copied to a local before the null check, so the check and the call use
                // the same reference.
                var value = Value;
                if (value == null)
                    return;

                value.Animate();
            });
        }

        [MoonSharpVisible(true)]
        public void Animate(int repeat)
        {
            DispatcherHelper.Run(() =>
            {
                var value = Value;
                if (value == null)
                    return;

                value.Animate(repeat);
            });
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
            DispatcherHelper.Run(() =>
            {
                var value = Value;
                if (value == null)
                    return;

                value.Animate(animationStringDefinition, repeat);
            });
        }

        /// <summary>
        /// A numeric key such as tile[2] is truncated to an int, so 2.7 looks up tile 2. The lookup
        /// runs inside DispatcherHelper.Run and stores its result in container, which is checked
        /// after Run returns. If no tile is found, the key goes to the base indexer.
        /// </summary>
        protected override DynValue TryIndexUnknown(Script script, double index)
        {
            DependencyObject container = null;
            DispatcherHelper.Run(() =>
            {
                var tile = Value.GetTile((int)index);
                if (tile != null)
                    container = tile;
            });

            if (container != null)
                return UserData.Create(new ObdenixLiveTileBoxContainerUserData(container));
            else
                return base.TryIndexUnknown(script, index);
        }

        /// <summary>
        /// String keys get no special handling here and go straight to the base class.
        /// </summary>
        protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
        {
            return base.TryIndexUnknown(script, obj, indexName);
        }
    }
}
