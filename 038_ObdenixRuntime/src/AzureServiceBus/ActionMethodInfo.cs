/*
 * Caches reflection facts about one action method at construction: whether its return type has a
 * GetAwaiter method, its parameters and whether there are any, and an authorize flag the caller
 * supplies.
 */
namespace Obdenix.Runtime.AzureServiceBus
{
  using System.Reflection;

    public class ActionMethodInfo
    {
        public MethodInfo MethodInfo { get; }

        public bool Authorize { get; }

        public bool IsAwaitable { get; }

        public ParameterInfo[] Parameters { get; }

        public bool HasParameters { get; }

        public ActionMethodInfo(MethodInfo methodInfo, bool authorize = false)
        {
            MethodInfo = methodInfo;
            Authorize = authorize;
            IsAwaitable = methodInfo.ReturnType.GetMethod("GetAwaiter") != null;
            Parameters = methodInfo.GetParameters();
            HasParameters = Parameters.Length != 0;
        }
    }
}
