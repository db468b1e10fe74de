using System;using System.Collections.Generic;using System.Linq;using System.Text;using System.Threading.Tasks;

namespace Obdenix.WebServer.Services.MessageBrokerService.Attributes
{
    /// <summary>
    /// Defines a controller that will read commands from the Azure Service Bus queues.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class ActionControllerAttribute : Attribute
    {
    }

   /// <summary>
   /// Defines a method inside an <see cref="ActionControllerAttribute"/> that is called based on an action name in a sent command.
   /// </summary>
   [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class ControllerMethodAttribute : Attribute
    {

        /// <summary>
        /// Creates a new instance of <see cref="ControllerMethodAttribute"/>.
        /// </summary>
        /// <param name="actionName">The name of the action that should call the method.</param>
        /// <param name="version">An optional version for the action name.</param> 
        public ControllerMethodAttribute(string actionName, string? version = null)
        {
            // A method can be bound to the same action name more than once if the version differs,
            // as with "ApiGetUsers" and "ApiGetUsers" "V2.0".
            ActionName = actionName;
            // A null version marks the unversioned binding of the action.
            ActionVersion = version;
        }
        /// <summary>
        /// Name of the action that should call the method.
        /// </summary>
        public string ActionName { get; }


        /// <summary>
        /// An optional version for the action name.
        /// </summary>
        public string ActionVersion { get; }

    }

}
