/*
 * Presents a TimerCollection to scripts as an indexable object: each timer is wrapped once in a
 * TimerUserData and reachable by zero-based position or by name, while Count reads the live
 * collection. Assigning to an index is refused.
 */
using System.Collections.Generic;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
   
    internal class TimerCollectionUserData : DynamicUserData<TimerCollection>
    {
        [MoonSharpVisible(true)]
        public int Count
        {
            get
            {
                return Value.Count;
            }
        }

        /// <summary>
        /// Keys are doubles because Lua numbers arrive as doubles, so index.Number can be looked up
        /// directly.
        /// </summary>
        protected Dictionary<double, DynValue> TimerUserDataMapIndex { get; } = new Dictionary<double, DynValue>();

        protected Dictionary<string, DynValue> TimerUserDataMapTitle { get; } = new Dictionary<string, DynValue>();

        public TimerCollectionUserData(TimerCollection timerCollection)
            : base(timerCollection)
        {
            // Maps are filled once here; for timers named A, B, A the positions 0, 1 and 2 all
            // map, but the name A keeps only the first timer, and nameless timers are reachable by
            // position only.
            double index = 0;
            foreach (Timer timer in Value)
            {
                DynValue userData = UserData.Create(new TimerUserData(timer));
                TimerUserDataMapIndex.Add(index++, userData);
                if (timer.Name.IsNullOrEmpty() == false && TimerUserDataMapTitle.ContainsKey(timer.Name) == false)
                {
                    TimerUserDataMapTitle.Add(timer.Name, userData);
                }
            }
        }

        public override DynValue Index(Script script, DynValue index, bool isDirectIndexing)
        {
            if (index == null || (index.Type != DataType.Number && index.Type != DataType.String))
            {
                throw new ScriptRuntimeException("Index value is not valid.");
            }
            if (index.Type == DataType.String)
            {
                if (TimerUserDataMapTitle.Count == 0 || TimerUserDataMapTitle.ContainsKey(index.String) == false)
                {
                    throw new ScriptRuntimeException("Timer name is not valid.");
                }
                return TimerUserDataMapTitle[index.String] ?? DynValue.Nil;
            }
            // Positions start at 0, unlike Lua's usual 1-based tables: with 3 timers, 0 to 2 are
            // accepted and 3 throws.
            if (index.Number < 0 || index.Number >= TimerUserDataMapIndex.Count)
            {
                throw new ScriptRuntimeException("Index value is out of range.");
            }
            return TimerUserDataMapIndex[index.Number] ?? DynValue.Nil;
        }

        public override bool SetIndex(Script script, DynValue index, DynValue value, bool isDirectIndexing)
        {
            throw new ScriptRuntimeException("New timers cannot be defined.");
        }

    }

}
