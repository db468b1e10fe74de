/*
 * Caches reflection facts about an action method, its parameters and whether it is awaitable,
 * along with its authorization flag and roles, all computed once in the constructor.
 */
using System.Reflection;

namespace Obdenix.WebServer.Services.MessageBrokerService;

public class ActionMethodInfo
{
    public MethodInfo MethodInfo { get; }
    public bool Authorize { get; }
    public string Roles { get; }
    public bool IsAwaitable { get; }
    public ParameterInfo[] Parameters { get; }
    public bool HasParameters { get; }

    public ActionMethodInfo(MethodInfo methodInfo, bool authorize = false, string roles = null)
    {
        MethodInfo = methodInfo;
        Authorize = authorize;
        Roles = roles;
        // Only a GetAwaiter declared on the return type itself counts, as with Task; a void method
        // yields false.
        IsAwaitable = methodInfo.ReturnType.GetMethod("GetAwaiter") != null;
        Parameters = methodInfo.GetParameters();
        HasParameters = Parameters.Length > 0;
    }
}
