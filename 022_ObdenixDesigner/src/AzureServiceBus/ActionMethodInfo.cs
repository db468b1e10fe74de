using System.Reflection;
using System.Threading.Tasks;

namespace Obdenix.Designer.AzureServiceBus
{
	/// <summary>
	/// Use this class to represent a method that was exported to the Cloud.
	/// </summary>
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
		    // A method counts as awaitable if its return type has a public GetAwaiter instance
		    // method, which covers Task, Task<T> and ValueTask. Extension-method awaiters are not
		    // detected.
		    IsAwaitable = methodInfo.ReturnType.GetMethod(nameof(Task.GetAwaiter)) != null;
			Parameters = methodInfo.GetParameters();
			HasParameters = Parameters.Length > 0;
		}
	}
}
