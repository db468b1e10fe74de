/*
 * Uses expression trees to build and compile a delegate of any event-handler type. The delegate
 * passes all its arguments, as an object array, to a new ControlEventHandlerHolder for the given
 * script and control.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Expression = System.Linq.Expressions.Expression;
using System.Reflection;
using System.Windows;
using Obdenix.Runtime.Controls;

namespace Obdenix.Runtime.Scripting
{
	internal static class DelegateHelper
	{
		public static Delegate CreateEventHandlerDelegate(Type delegateType, string scriptId, object control)
		{
			var methodParameters = GetMethodParameters(delegateType);

			var handler = new ControlEventHandlerHolder(scriptId, control);
			var handlerConstant = Expression.Constant(handler);
			// Each parameter is boxed to object and the first is appended again, so for (sender,
			// e) the array is {sender, e, sender}.
			var args = methodParameters.Concat(new[] { methodParameters[0] }).Select(p => (Expression)Expression.Convert(p, typeof(object))).ToArray();
			var argsArray = Expression.NewArrayInit(typeof(object), args);
			var body = Expression.Call(handlerConstant, handler.GetType().GetMethod("ControlEventHandlerAsync"), argsArray);
			var lambda = Expression.Lambda(delegateType, Expression.Block(typeof(void), body), methodParameters);
			return lambda.Compile();
		}

		private static ParameterExpression[] GetMethodParameters(Type delegateType)
		{
			// The parameters of the delegate type's Invoke method become the lambda's parameters;
			// a type without Invoke fails with the given message.
			return delegateType.GetTypeInfo().GetDeclaredMethod("Invoke").GetOrThrowIfNull("The specified type is not a delegate.").GetParameters().ForEach(pi => Expression.Parameter(pi.ParameterType, pi.Name)).ToArray();
		}
	}
}
