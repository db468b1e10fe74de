using System;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Core;

/// <summary>
/// The project the Designer works on: the main window's open package, or, while a
/// <see cref="BeginPackageOverride"/> scope is open on this thread, the package given there (the command-line
/// compiler works on packages no window shows).
/// </summary>
internal static class ObdenixProject
{
    [ThreadStatic]
    private static PackageInfo _overridePackage;

    public static PackageInfo Package => _overridePackage ?? MainWindow.Current?.ViewModel?.Package;

    public static string TempPackageFolderPath => MainWindow.Current?.ViewModel?.TempPackageFolderPath;

    public static int CurrentScreenIndex => MainWindow.Current?.ViewModel?.CurrentScreenIndex ?? 0;

    /// <summary>
    /// Makes <paramref name="package"/> the project until the returned scope is disposed; scopes nest.
    /// </summary>
    public static IDisposable BeginPackageOverride(PackageInfo package)
    {
        var previous = _overridePackage;
        _overridePackage = package;
        return new Scope(() => _overridePackage = previous);
    }

    private sealed class Scope : IDisposable
    {
        private Action _onDispose;

        public Scope(Action onDispose)
        {
            _onDispose = onDispose;
        }

        public void Dispose()
        {
            _onDispose?.Invoke();
            _onDispose = null;
        }
    }
}
