/*
 * Keeps one process-wide IServiceProvider set by Init; Get resolves required services from it, so
 * Init must run before any Get.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Obdenix.HUB.Common.Services
{
    public static class ServiceLocator
    {
        public static IServiceProvider Instance { get; private set; }

        public static void Init(IServiceProvider provider)
        {
            Instance = provider;
        }

        public static T Get<T>()
        {
            return Instance.GetRequiredService<T>();
        }
    }


}
