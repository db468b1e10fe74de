/*
 * Typed GetService wrapper: a null provider gives null, and a service of the wrong type makes the
 * cast throw InvalidCastException.
 */
using System;

namespace Obdenix.Runtime
{
    static class ServiceProviderExtensions
    {

        public static T GetService<T>(this IServiceProvider provider) where T : class
        {
            return (T)(provider?.GetService(typeof(T)));
        }
    }
}
