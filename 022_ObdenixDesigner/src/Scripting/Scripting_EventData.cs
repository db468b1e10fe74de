/*
 * Holds the context types passed to global script events, plus the Lua wrappers for timers and
 * JSON objects. TimerCollectionUserData builds its lookup tables once, in the constructor. Each
 * timer is wrapped a single time, so lookup by position and lookup by name return the same
 * userdata value. The collection rejects every assignment. TimerUserData exposes IsEnabled along
 * with Start and Stop. JsonObjectUserData answers every read with an empty string and reports
 * every write as handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Debugging;
using MoonSharp.Interpreter.Interop;
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting
{
    #region GlobalEventKeyPressedContext
    internal class GlobalEventKeyPressedContext
    {
        public VKeys Key { get; } = VKeys.J;

        public VKeyModifiers Modifier { get; }

        /// <summary>
        /// Handled is the only property here with a setter, so an event handler can change it.
        /// </summary>
        public bool Handled { get; set; }
    }
    #endregion

    #region GlobalEventKeyInputContext
    internal class GlobalEventKeyInputContext
    {
        public string Text { get; } = string.Empty;
    }
    #endregion

    #region GlobalEventScreenClickedContext
    internal class GlobalEventScreenClickedContext
    {
        public int X { get; }
        public int Y { get; }
    }
    #endregion

    #region GlobalEventDataSourceUpdateFailedContext
    internal class GlobalEventDataSourceUpdateFailedContext
    {
        public string DataSourceName { get; } = string.Empty;

        public string ErrorMessage { get; } = string.Empty;
    }
    #endregion
    
    #region GlobalEventSipCallIncomingContext
    internal class GlobalEventSipCallIncomingContext
    {
        public string RemoteEndpoint { get; } = string.Empty;
    }
    #endregion
    
    #region GlobalEventSipCallStartedContext
    internal class GlobalEventSipCallStartedContext
    {
        public string RemoteEndpoint { get; } = string.Empty;
    }
    #endregion
    
    #region GlobalEventSipCallEndedContext
    internal class GlobalEventSipCallEndedContext
    {
        public string RemoteEndpoint { get; } = string.Empty;
    }
    #endregion
    
    #region GlobalEventSipCallDtmfSignalReceivedContext
    internal class GlobalEventSipCallDtmfSignalReceivedContext
    {
        public int Signal { get; }
    }
    #endregion
    
    #region TimerCollectionUserData
    internal class TimerCollectionUserData : DynamicUserData<TimerScriptInfoCollection>
    {
        /// <summary>
        /// Keys are doubles so that a Lua number from DynValue.Number can be used directly. They
        /// are 0-based positions in enumeration order.
        /// </summary>
        protected Dictionary<double, DynValue> TimerUserDataMapIndex { get; } = new Dictionary<double, DynValue>();

        /// <summary>
        /// Only named timers appear here. Unnamed ones can be reached only by position.
        /// </summary>
        protected Dictionary<string, DynValue> TimerUserDataMapTitle { get; } = new Dictionary<string, DynValue>();
    
        [MoonSharpVisible(true)]
        public int Count => Value.Count;

        public TimerCollectionUserData(TimerScriptInfoCollection timerCollection)
            : base(timerCollection)
        {
            // The counter is a double so that it matches the key type of the position map.
            double i = 0;
            foreach (TimerScriptInfo item in Value)
            {
                DynValue dynVal = UserData.Create(new TimerUserData(item));
                TimerUserDataMapIndex.Add(i++, dynVal);

                // When names repeat, the first timer keeps the name. With two timers named "T",
                // "T" resolves to the earlier one, and the later one is reachable only by
                // position.
                if (!item.Name.IsNullOrEmpty() && !TimerUserDataMapTitle.ContainsKey(item.Name))
                {
                    TimerUserDataMapTitle.Add(item.Name, dynVal);
                }
            }
        }

        public override DynValue Index(Script script, DynValue index, bool isDirectIndexing)
        {
            // Only number and string keys are accepted. Null, booleans, tables and every other
            // type raise a script error.
            if (index == null || (index.Type != DataType.Number && index.Type != DataType.String))
            {
                throw new ScriptRuntimeException("Index value is not valid.");
            }
            if (index.Type == DataType.String)
            {
                // An unknown name raises a script error rather than returning nil.
                if (TimerUserDataMapTitle.Count == 0 || !TimerUserDataMapTitle.ContainsKey(index.String))
                {
                    throw new ScriptRuntimeException("Timer name is not valid.");
                }
                return TimerUserDataMapTitle[index.String] ?? DynValue.Nil;
            }
            
            // With three timers, positions 0 through 2 pass this check and 3 throws.
            if (index.Number < 0 || index.Number >= TimerUserDataMapIndex.Count)
            {
                throw new ScriptRuntimeException("Index value is out of range.");
            }
            return TimerUserDataMapIndex[index.Number] ?? DynValue.Nil;
        }

        public override bool SetIndex(Script script, DynValue index, DynValue value, bool isDirectIndexing)
        {
            // Every assignment throws, including one to an existing timer's name or position.
            throw new ScriptRuntimeException("New timers cannot be defined.");
        }
    }
    #endregion
    
    #region TimerUserData
    internal class TimerUserData : DynamicUserData<TimerScriptInfo>
    {
        [MoonSharpVisible(true)]
        public bool IsEnabled => Value.IsEnabled;

        public TimerUserData(TimerScriptInfo timer)
            : base(timer)
        {
        }

        [MoonSharpVisible(true)]
        public void Start()
        {
        }

        [MoonSharpVisible(true)]
        public void Stop()
        {
        }
    }
    #endregion
    
    #region JsonObjectUserData
    internal class JsonObjectUserData : IUserDataType
    {        
        public virtual DynValue Index(Script script, DynValue index, bool isDirectIndexing)
        {
            // Every key, whatever its type, reads as an empty string.
            return DynValue.NewString(string.Empty);
        }
        
        /// <summary>
        /// Returning true tells MoonSharp the write was handled, so no error is raised.
        /// </summary>
        public virtual bool SetIndex(Script script, DynValue index, DynValue value, bool isDirectIndexing)
        {
            // Cannot set new value.
            return true;
        }

        public virtual DynValue MetaIndex(Script script, string metaname)
        {
            // No metamethods are provided for JSON objects.
            return null;
        }
    }
    #endregion
}
