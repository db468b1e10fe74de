/*
 * Typed GetService for any IServiceProvider; a null provider gives null.
 */
using System;

namespace Obdenix.ExtensionKit;

public static class ServiceProviderExtensions
{
    public static T GetService<T>(this IServiceProvider provider) where T : class
        => (T)provider?.GetService(typeof(T));
}
