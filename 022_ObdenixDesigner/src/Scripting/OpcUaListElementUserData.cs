/*
 * Gives scripts an OPC UA list element whose node functions share one validation helper,
 * CheckNodeId, and each function checks its node id before anything else. Subscribe and
 * Unsubscribe also require the list's message type to be Dynamic or Advanced. CallMethod hands
 * back a BlackHoleUserData, so lookups on its result keep working.
 */
namespace Obdenix.Designer.Scripting
{
    using Obdenix.Common.Exceptions;
    using Obdenix.Designer.DataModels;
    using Obdenix.Designer.Helpers;
    using MoonSharp.Interpreter;
    using MoonSharp.Interpreter.Interop;
    using Opc.Ua;

    internal class OpcUaListElementUserData : ConnectionListElementUserData<OpcUaListElementInfo>
    {
        public OpcUaListElementUserData(OpcUaListElementInfo value)
            : base(value)
        {
        }

        [MoonSharpVisible(true)]
        public int SubscriptionID => 0;

        [MoonSharpVisible(true)]
        public bool IsEnabled
        {
            // Reads the enabled state straight from the wrapped list data; Value must not be null.
            get => this.Value!.IsEnabled;
            set
            {
            }
        }

        [MoonSharpVisible(true)]
        public DynValue CallMethod(string objectId, string methodId, CallbackArguments args)
        {
            this.CheckNodeId(objectId, 0, "CallMethod");
            this.CheckNodeId(objectId, 1, "CallMethod");
            return UserData.Create(new BlackHoleUserData());
        }

        [MoonSharpVisible(true)]
        public DynValue ReadValue(string nodeIdString)
        {
            this.CheckNodeId(nodeIdString, 0, "ReadValue");
            return new DynValue();
        }

        [MoonSharpVisible(true)]
        public void WriteValue(string nodeIdString, object value)
        {
            this.CheckNodeId(nodeIdString, 0, "WriteValue");
        }

        [MoonSharpVisible(true)]
        public void Subscribe(string nodeIdString)
        {
            this.CheckNodeId(nodeIdString, 0, "Subscribe");
            // Runs after the node id check, so a bad id is reported as a bad argument even when
            // the message type would also fail; any type other than Dynamic or Advanced throws.
            if (this.Value!.MessageType is not OpcUaMessageType.Dynamic and not OpcUaMessageType.Advanced)
            {
                throw new MessageException("Subscribing at runtime is only possible if the message type 'dynamic' is used.");
            }
        }

        [MoonSharpVisible(true)]
        public void Unsubscribe(string nodeIdString)
        {
            this.CheckNodeId(nodeIdString, 0, "Unsubscribe");
            if (this.Value!.MessageType is not OpcUaMessageType.Dynamic and not OpcUaMessageType.Advanced)
            {
                throw new MessageException("Unsubscribing at runtime is only possible if the message type 'dynamic' is used.");
            }
        }

        [MoonSharpVisible(true)]
        public void ConditionRefresh()
        {
            
        }

        private void CheckNodeId(string nodeIdString, int argNum, string methodName)
        {
            // Blank ids fail before parsing; argNum and methodName only shape the bad-argument
            // error text.
            if (string.IsNullOrWhiteSpace(nodeIdString) || !OpcUaHelper.TryParseNodeId(nodeIdString, out _))
            {
                throw ScriptRuntimeException.BadArgument(argNum, methodName, "node id not valid");
            }
        }
    }
}
