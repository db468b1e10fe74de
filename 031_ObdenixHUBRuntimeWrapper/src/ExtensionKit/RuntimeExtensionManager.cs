/*
 * Uses the hosting ExtensionManager unchanged under a runtime-wrapper type name, adding no
 * members.
 */
using Obdenix.ExtensionKit.Hosting;

namespace Obdenix.HUB.RuntimeWrapper.ExtensionKit;

internal class RuntimeExtensionManager : ExtensionManager
{
}
