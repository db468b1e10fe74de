/*
 * Observable description of an installed package with name, family name, full name and relative
 * id, shown in the debugger by Name.
 */
using System.Diagnostics;

namespace Obdenix.Designer.Core
{
    [DebuggerDisplay("{Name}")]
    class IoTDevicePackage : NotifyableObject
    {
        private string _name;

        private string _packageFamilyName;

        private string _packageFullName;

        private string _packageRelativeId;

        public string Name
        {
            // Each getter turns a null backing field into an empty string, so readers never see
            // null even before a setter has run.
            get => _name ?? string.Empty;
            set => SetProperty(value, ref _name);
        }

        public string PackageFamilyName
        {
            get => _packageFamilyName ?? string.Empty;
            set => SetProperty(value, ref _packageFamilyName);
        }

        public string PackageFullName
        {
            get => _packageFullName ?? string.Empty;
            set => SetProperty(value, ref _packageFullName);
        }

        public string PackageRelativeId
        {
            get => _packageRelativeId ?? string.Empty;
            set => SetProperty(value, ref _packageRelativeId);
        }
    }
}
