/*
 * Exposes Azure Event Hub list elements to MoonSharp scripts. The descriptor ties a member name to
 * the user-data type. The user data wraps the element's DataModels info object and offers scripts
 * two SendEvent overloads: one takes only a message, and one adds a Lua table of properties.
 */
using Obdenix.Designer.DataModels;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Point = System.Windows.Point;

namespace Obdenix.Designer.Scripting
{
    class AzureEventHubListElementDescriptor : ListElementBaseDescriptor<DataModels.AzureEventHubListElementInfo,AzureEventHubListElementUserData>
    {
        public AzureEventHubListElementDescriptor(string name) : this(name, false)
        {
        }

        public AzureEventHubListElementDescriptor(string name, bool isReadOnly) : base(name, isReadOnly)
        {
        }
    }

    class AzureEventHubListElementUserData : ListElementBaseUserData<DataModels.AzureEventHubListElementInfo>
    {
        public AzureEventHubListElementUserData(DataModels.AzureEventHubListElementInfo value) : base(value) { }

        [MoonSharpVisible(true)]
        public void SendEvent(string message)
        {
            return;
        }

        [MoonSharpVisible(true)]
        public void SendEvent(string message, Table properties)
        {
            return;
        }

    }
}
