/*
 * Loads an extension and its dependencies into a separate AssemblyLoadContext, resolving managed
 * and native files through AssemblyDependencyResolver. The kit assembly defining IExtension is
 * shared from the default context, so the extension implements the same IExtension type the host
 * casts to.
 */
using System.Reflection;
using System.Runtime.Loader;

namespace Obdenix.ExtensionKit.Process.Core;

public class ExtensionLoadContext : AssemblyLoadContext
{
    private AssemblyDependencyResolver _resolver;
    private Assembly _extensionKitAssembly;

    public ExtensionLoadContext(string extensionAssemblyPath)
    {
        _resolver = new AssemblyDependencyResolver(extensionAssemblyPath);
        _extensionKitAssembly = typeof(IExtension).Assembly;
    }

    /// <summary>
    /// Returning null leaves the name to the default context, as for framework assemblies the
    /// resolver does not map.
    /// </summary>
    protected override Assembly? Load(AssemblyName assemblyName)
    {
        var assemblyPath = _resolver.ResolveAssemblyToPath(assemblyName);
        if (assemblyPath != null)
        {
            /* always use the extension kit assembly from the default context */
            if (assemblyName.Name == _extensionKitAssembly.GetName().Name)
                return _extensionKitAssembly;

            return LoadFromAssemblyPath(assemblyPath);
        }

        return null;
    }
    
    protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
    {
        var libraryPath = _resolver.ResolveUnmanagedDllToPath(unmanagedDllName);
        if (libraryPath != null)
        {
            return LoadUnmanagedDllFromPath(libraryPath);
        }

        return IntPtr.Zero;
    }
}
