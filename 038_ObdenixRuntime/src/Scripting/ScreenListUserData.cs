/*
 * Exposes the screen list to scripts as a read-only indexable object. Each screen's layout root is
 * wrapped once in script user data at construction. Scripts then find a screen either by
 * zero-based position or by title, and any write through indexing is rejected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Runtime.Controls;

namespace Obdenix.Runtime.Scripting
{
    internal class ScreenListUserData : DynamicUserData<List<ScreenView>>
    {
        /// <summary>
        /// Keys are zero-based positions stored as double, so the Lua number from an index can be
        /// looked up directly.
        /// </summary>
        protected Dictionary<double, DynValue> ScreenUserDataMapIndex { get; } = new Dictionary<double, DynValue>();

        protected Dictionary<string, DynValue> ScreenUserDataMapTitle { get; } = new Dictionary<string, DynValue>();

        /// <summary>
        /// <see cref="ScreenListUserData"/> initializer.
        /// </summary>
        /// <param name="screenViews">The inner list as value of this <see langword="DynamicUserData"/>.</param>
        public ScreenListUserData(List<ScreenView> screenViews)
            : base(screenViews)
        {
            // Positions follow list order, not screenView.Context.Index; that context index is
            // passed only to the screen wrapper.
            double index = 0;
            // A null list leaves both maps empty, so any later index throws.
            foreach (var screenView in screenViews ?? new List<ScreenView>())
            {
                var screenIndex = screenView.Context.Index;
                var screenTitle = screenView.Context.Title;

                var udo = UserData.Create(new ScreenUserData(screenView.GetViewRoot(), screenIndex));

                ScreenUserDataMapIndex.Add(index++, udo);

                // Empty titles are skipped. When titles repeat, the first screen keeps the title
                // and later ones are reachable only by position.
                if (screenTitle.IsNotNullOrEmpty() && !ScreenUserDataMapTitle.ContainsKey(screenTitle))
                    ScreenUserDataMapTitle.Add(screenTitle, udo);
            }
        }

        /// <inheritdoc />
        public override DynValue Index(Script script, DynValue index, bool isDirectIndexing)
        {
            if (isDirectIndexing)
                throw new ScriptRuntimeException("Direct indexing of screens is not possible.");

            if (index == null || (index.Type != DataType.Number && index.Type != DataType.String))
                throw new ScriptRuntimeException("Index value is not valid.");

            if (index.Type == DataType.String)
            {
                if (ScreenUserDataMapTitle.Count == 0 || !ScreenUserDataMapTitle.ContainsKey(index.String))
                    throw new ScriptRuntimeException("Screen title is not valid.");

                return ScreenUserDataMapTitle[index.String] ?? DynValue.Nil;
            }

            // Valid positions run from 0 to Count - 1; with three screens, -1 and 3 both throw.
            if (index.Number < 0 || index.Number >= ScreenUserDataMapIndex.Count)
                throw new ScriptRuntimeException("Index value is out of range.");

            return ScreenUserDataMapIndex[index.Number] ?? DynValue.Nil;
        }

        /// <inheritdoc />
        public override bool SetIndex(Script script, DynValue index, DynValue value, bool isDirectIndexing)
        {
            // Every assignment through indexing throws, so scripts cannot change the screen set.
            throw new ScriptRuntimeException("New screens cannot be defined.");
        }
    }
}
