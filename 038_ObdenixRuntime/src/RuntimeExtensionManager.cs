/*
 * Runtime-side ExtensionManager that adds no members of its own.
 */
using Obdenix.ExtensionKit.Hosting;

namespace Obdenix.Runtime
{
    public class RuntimeExtensionManager : ExtensionManager
    {
        #region Ctors
        public RuntimeExtensionManager() 

        {
        }

        #endregion
    }
}
