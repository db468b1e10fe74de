/*
 * Builds one log line of the form "Running Method [Type=Name,part,part]" from a method name, the
 * object being acted on and extra values. CreateMessage sends data elements down a path that shows
 * their name. For any other object, a registered screen-view function gets the first chance to
 * format it, and otherwise the object's runtime type name is used. Every path ends in the
 * string-based CreateMessageForObjectInstance, and the level wrappers differ only in name, since
 * the level never appears in the text.
 */
using System;
using System.Text;

namespace Obdenix.Runtime
{
    public static class LogMessagesHelper
    {
        public static string VerboseObject(string methodName, object instance, params object[] parts)
            => CreateMessage(methodName, instance, parts);

        public static string InfoObject(string methodName, object instance, params object[] parts)
            => CreateMessage(methodName, instance, parts);

        public static string WarningObject(string methodName, object instance, params object[] parts)
            => CreateMessage(methodName, instance, parts);

        public static string ErrorObject(string methodName, object instance, params object[] parts)
            => CreateMessage(methodName, instance, parts);

        public static string ErrorScript(string message)
            => "Script error in " + message;

        public static string ErrorScript(Exception exception)
            => ErrorScript(exception.GetErrorMessage());

        public static string CriticalObject(string methodName, object instance, params object[] parts)
            => CreateMessage(methodName, instance, parts);

        public static string CreateMessage(string methodName, object instance, params object[] parts)
        {
            if (instance is DataElement dataElement)
            {
                return CreateMessageForDataElement(methodName, dataElement, parts);
            }

            // Special things can run in the screenview logging context
            RuntimeApplication.Current.CheckAccess(false, RA.ScreenViewLogHandler); 
            if(RuntimeApplication.Current.CreateMessageForScreenViewFunc != null)
            { 
                // Screen view elements return their own message. (on screen INFOs)
                string msg = RuntimeApplication.Current.CreateMessageForScreenViewFunc(methodName, instance, parts);
                // A null or empty result falls through to the type-name message, so the
                // screen-view function need only handle the objects it recognises.
                if (msg.IsNotNullOrEmpty()) return msg;
            }

            // Normal logging for normal user scripts and normal user data pool scripts
            return CreateMessageForObjectInstance(methodName, instance, null, parts);
        }

        /// <summary>
        /// Every "Element" substring is removed from the type name, so a type named TextElement
        /// shows as Text. A null element leaves type and name null, so only the parts appear.
        /// </summary>
        public static string CreateMessageForDataElement(string methodName, DataElement dataElement, params object[] parts)
        {
            return CreateMessageForObjectInstance(
                methodName, 
                dataElement?.GetType().Name?.Replace("Element", string.Empty), 
                dataElement?.Name, parts);
        }

        /// <summary>
        /// A null instance drops the name as well, because the name is only written after a type
        /// name.
        /// </summary>
        public static string CreateMessageForObjectInstance(string methodName, object instance, string name, params object[] parts)
        {
            string typeName = null;
            if (instance != null)
            {
                typeName = instance.GetType().Name;
            }

            return CreateMessageForObjectInstance(methodName, typeName, name, parts);
        }

        /// <summary>
        /// Example: ("Start", "Button", "OK", 5, null, "") appends "Running Start [", "Button=OK,",
        /// "5,", skipping the null and empty parts. It then trims to "Running Start [Button=OK,5"
        /// and closes with "]"; with no method name the brackets are omitted.
        /// </summary>
        public static string CreateMessageForObjectInstance(string methodName, string typeName, string name, params object[] parts)
        {
            StringBuilder sb = new StringBuilder();
            if (methodName.IsNotNullOrWhiteSpace())
            {
                sb.Append($"Running {methodName} [");
            }

            if (typeName.IsNotNullOrWhiteSpace())
            {
                sb.Append(typeName);
                if(name.IsNotNullOrWhiteSpace())
                {
                    sb.Append($"={name}");
                }
                sb.Append(",");
            }

            foreach(object part in parts)
            {
                string str = part?.ToString();
                if (str.IsNotNullOrEmpty())
                {
                    sb.Append(str).Append(",");
                }
            }

            string message = sb.ToString().TrimEnd(',');
            if (methodName.IsNotNullOrWhiteSpace())
            {
                message += "]";
            }
            // A completely empty message becomes "-" so the log line is never blank.
            return message.Length > 0 ?message : "-";
        }
    }
}
