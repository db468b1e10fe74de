/*
 * Exposes an enumerator over an ObjectElementCollection to Lua in two ways. One is an object with
 * Current, MoveNext and Reset members. The other is a callable iterator for a generic for loop.
 * ConvertIterator returns the wrapper with two nils, so each call through __call yields the next
 * non-nil element value, and a nil result ends the loop.
 */
using System;
using System.Collections;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix;

namespace Obdenix.Runtime.Scripting
{
	public class ListElementEnumerableWrapper : IUserDataType
	{
		private readonly IListElementUserData _listElementUserData;

		private readonly IEnumerator _enumerator;

		/// <summary>
		/// Set by the first MoveNext or Reset; until then Reset leaves the fresh enumerator
		/// untouched.
		/// </summary>
		private bool _hasTurnOnce;

		/// <summary>
		/// Last value handed to the Lua loop. It is Nil before the first call and after the end,
		/// which makes the next call start over.
		/// </summary>
		private DynValue _previous = DynValue.Nil;

		public ListElementEnumerableWrapper(IListElementUserData listElementUserData, ObjectElementCollection items)
		{
			_listElementUserData = listElementUserData.GetOrThrowIfNull("listElementUserData");
			_enumerator = items.GetOrThrowIfNull("items").GetEnumerator();
		}

		public DynValue Index(Script script, DynValue index, bool isDirectIndexing)
		{
			if (index.Type == DataType.String)
			{
				switch (index.String)
				{
				case "Current":
				case "current":
					return DynValue.FromObject(script, _enumerator.Current);
				case "MoveNext":
				case "moveNext":
				case "move_next":
					return DynValue.NewCallback(delegate
					{
						_hasTurnOnce = true;
						return DynValue.NewBoolean(_enumerator.MoveNext());
					});
				case "Reset":
				case "reset":
					return DynValue.NewCallback(delegate
					{
						Reset();
						return DynValue.Nil;
					});
				}
			}
			// Null tells the interpreter this key is not handled here.
			return null;
		}

		public bool SetIndex(Script script, DynValue index, DynValue value, bool isDirectIndexing)
		{
			// No member can be assigned from script.
			return false;
		}

		public DynValue MetaIndex(Script script, string metaname)
		{
			if (metaname == "__call")
			{
				return DynValue.NewCallback(LuaIteratorCallback);
			}
			return null;
		}

		public void Reset()
		{
			if (_hasTurnOnce)
			{
				_enumerator.Reset();
			}
			_hasTurnOnce = true;
		}

		private DynValue GetNext(DynValue previous)
		{
			// A Nil previous value marks the start of a loop. For example, after the wrapper
			// returned Nil at the end, the enumerator is rewound before iterating again.
			if (previous.IsNil())
			{
				Reset();
			}
			// Elements that convert to nil are skipped rather than ending the loop early.
			while (_enumerator.MoveNext())
			{
				DynValue dynValue = (_enumerator.Current as DataElement).ToDynValue(_listElementUserData);
				if (!dynValue.IsNil())
				{
					return dynValue;
				}
			}
			return DynValue.Nil;
		}

		private DynValue LuaIteratorCallback(ScriptExecutionContext executionContext, CallbackArguments args)
		{
			_previous = GetNext(_previous);
			return _previous;
		}

		public static DynValue ConvertIterator(IListElementUserData listElementUserData, ObjectElementCollection items)
		{
			ListElementEnumerableWrapper obj = new ListElementEnumerableWrapper(listElementUserData, items);
			// Lua's generic for expects an iterator, a state and a control value. The wrapper
			// keeps its own position, so the last two are nil.
			return DynValue.NewTuple(UserData.Create(obj), DynValue.Nil, DynValue.Nil);
		}
	}
}
