/*
 * Reads the current package's properties from ObdenixProject.Package, fetching it again on every
 * call. When the package or its property collection is missing, it returns an empty collection or
 * array instead of null.
 */
namespace Obdenix.BuildingBlocks
{
    using System;
    using System.Linq;
    using Designer.Core;
    using Designer.DataModels;

    internal static class RuntimeDataHelper
    {
        public static PackageInfo GetPackage()
        {
            return ObdenixProject.Package;
        }

        public static PropertyInfoCollection GetProperties()
        {
            var package = GetPackage();

            if (package == null || package.Properties == null)
            {
                return new PropertyInfoCollection();
            }

            return package.Properties;
        }

        public static string[] GetPropertyNames()
        {
            var package = GetPackage();

            if (package == null || package.Properties == null)
            {
                return Array.Empty<string>();
            }

            // Names keep the collection's order, and duplicates are not removed.
            return package.Properties.Select(p => p.Name).ToArray();
        }
    }
}
