using System;

namespace Obdenix.ExtensionKit;

/// <summary>
/// The process that hosts an extension; it hands out the logging and data services and the
/// startup info through GetService.
/// </summary>
public interface IExtensionHost : IServiceProvider
{
}
