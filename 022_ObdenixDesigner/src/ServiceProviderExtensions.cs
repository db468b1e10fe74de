/*
 * Typed GetService wrapper; a null provider gives null instead of throwing.
 */
using System;

namespace Obdenix.Designer
{
	internal static class ServiceProviderExtensions
	{
		public static T GetService<T>(this IServiceProvider provider) where T : class
		{
			return (T)provider?.GetService(typeof(T));
		}
	}
}
