/*
 * Exposes an ObjectElementInfoCollection to Lua scripts in two ways: as an object with Current,
 * MoveNext and Reset members, and as a callable iterator for a generic for loop. ConvertIterator
 * returns the (wrapper, nil, nil) triple that a Lua for-in expects. Each loop step goes through
 * __call, which advances the enumerator and skips items whose converted value is nil. Both ways
 * share one enumerator and the _hasTurnOnce flag, so mixing them in one script moves the same
 * position.
 */
using System;
using System.Collections;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting
{
    internal class ListElementEnumerableWrapper : IUserDataType
    {
        private readonly IEnumerator _enumerator;
        /// <summary>
        /// Set after the first MoveNext or Reset; Reset rewinds the enumerator only once this is
        /// true, so the very first Reset does not touch it.
        /// </summary>
        private bool _hasTurnOnce;
        /// <summary>
        /// Last value handed to the for loop. It is nil before the first step and after the end,
        /// and a nil here makes the next step rewind and start over.
        /// </summary>
        private DynValue _previous = DynValue.Nil;

        public ListElementEnumerableWrapper(ObjectElementInfoCollection items)
        {
            _enumerator = items.GetOrThrowIfNull(nameof(items)).GetEnumerator();
        }

        public DynValue Index(Script script, DynValue index, bool isDirectIndexing)
        {
            if (index.Type == DataType.String)
            {
                var stringIndex = index.String;
                switch (stringIndex)
                {
                    case "Current":
                    case "current":
                        return DynValue.FromObject(script, _enumerator.Current);
                    case "MoveNext":
                    case "moveNext":
                    case "move_next":
                        return DynValue.NewCallback((c, a) =>
                        {
                            _hasTurnOnce = true;
                            return DynValue.NewBoolean(_enumerator.MoveNext());
                        });
                    case "Reset":
                    case "reset":
                        return DynValue.NewCallback((c, a) =>
                        {
                            Reset();
                            return DynValue.Nil;
                        });

                }
            }

            // For any other key, or a non-string key, null reports that no member matches.
            return null;
        }

        public bool SetIndex(Script script, DynValue index, DynValue value, bool isDirectIndexing)
        {
            // Every assignment from a script is refused.
            return false;
        }

        public DynValue MetaIndex(Script script, string metaname)
        {
            // __call makes the wrapper callable, which is how the generic for loop steps it.
            if (metaname == "__call")
            {
                return DynValue.NewCallback(LuaIteratorCallback);
            }

            return null;
        }

        public void Reset()
        {
            if (_hasTurnOnce) _enumerator.Reset();
            _hasTurnOnce = true;
        }

        private DynValue GetNext(DynValue previous)
        {
            // A nil previous value marks a new loop, or one after the end, so the enumerator is
            // rewound first.
            if (previous.IsNil()) Reset();

            while (_enumerator.MoveNext())
            {
                // Items that convert to nil are skipped. For three items where the second converts
                // to nil, the loop yields the first and then the third.
                var result = (_enumerator.Current as ObjectElementInfo).ToDynValue();
                if (!result.IsNil())
                {
                    return result;
                }
            }

            return DynValue.Nil;
        }

        private DynValue LuaIteratorCallback(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            _previous = GetNext(_previous);
            return _previous;
        }

        public static DynValue ConvertIterator(ObjectElementInfoCollection items)
        {
            // Lua calls the first value with the other two as state and control; both are nil
            // because the wrapper keeps its own position.
            return DynValue.NewTuple(UserData.Create(new ListElementEnumerableWrapper(items)), DynValue.Nil, DynValue.Nil);
        }
    }
}
