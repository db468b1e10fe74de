using System.Collections.ObjectModel;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Packages installed on a device.
    /// </summary>
    internal class IoTDevicePackageCollection : ObservableCollection<IoTDevicePackage>
    {
        public const string ObdenixRuntimePackageID = "ObdenixRuntimeApp";

        /// <summary>
        /// Matches by exact, case-sensitive package name.
        /// </summary>
        public bool IsObdenixRuntimeInstalled()
        {
            return this.Any(p => p.Name == ObdenixRuntimePackageID);
        }
    }
}
