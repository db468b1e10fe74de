using System;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// Manages bridge related data for the titles that have been refreshed.
    /// Is used do decide e.g. if one of the true user titles has been refreshed.
    /// </summary>
    public class RefreshedOpcUaListElementContext
    {
        public string NodeId { get; }

        /// <summary>
        /// Titles hold the titles of the node that were refreshed.
        /// </summary>
        public string[] Titles { get; }

        public object Message { get; }

        public RefreshedOpcUaListElementContext(string nodeId, string[] titles, object message)
        {
            NodeId = nodeId;
            Titles = titles;
            Message = message;
        }
    }

    /// <summary>
    /// Represents the titles of an OPC UA List Element Node that Obdenix
    /// has been configured to refresh. is passed via an event arg.
    /// </summary>
    public class RefreshedOpcUaListElementUserData : ComplexElementUserData<RefreshedOpcUaListElementContext>
    {
        [MoonSharpVisible(true)]
        public string NodeId => Value.NodeId;

        [MoonSharpVisible(true)]
        public string[] Titles => Value.Titles;

        [MoonSharpVisible(true)]
        public object Message => Value.Message;

        public RefreshedOpcUaListElementUserData(OpcUaPropertyChangedEventArgs opcUaEventArgs) 
            : this(new RefreshedOpcUaListElementContext(opcUaEventArgs.NodeId, opcUaEventArgs.Titles, opcUaEventArgs.Message))
        {
        }

        public RefreshedOpcUaListElementUserData(RefreshedOpcUaListElementContext context) : base(context)
        {
            if (!CachedMembersUsed)
            {
                UpdateMemberCache();
            }
        }

        protected override string GetCacheKey()
        {
            // One cached member table is shared by all instances of this type.
            return GetType().Name ?? "";
        }

        [MoonSharpVisible(true)]
        public bool IsTitleRefreshed(string topic)
        {
            // Exact, case-sensitive match against the refreshed titles.
            return Titles.AsSpan().Contains(topic);
        }
    }
}
