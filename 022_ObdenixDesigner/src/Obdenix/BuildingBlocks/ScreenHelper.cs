/*
 * Supplies string lists drawn from the current package's screens, plus the names of the predefined
 * WPF colors. Each screen method returns an empty array when there is no package. Screens are
 * looked up by exact title, and the controls and groups of the first matching screen are listed by
 * name.
 */
namespace Obdenix.BuildingBlocks
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Media;
    using Designer;
    using Designer.Core;
    using Designer.DataModels;

    internal static class ScreenHelper
    {
        public static PackageInfo GetPackage()
        {
            return ObdenixProject.Package;
        }

        public static string[] GetColorNames()
        {
            // Reflection lists the property names of Colors, such as Red or AliceBlue, and builds
            // a new array on every call.
            return typeof(Colors).GetRuntimeProperties().Select(p => p.Name).ToArray();
        }

        public static string[] GetScreenTitles()
        {
            var package = GetPackage();

            if (package != null)
            {
                return package.Screens.Where(s => s.Title.IsNotNullOrEmpty()).Select(s => s.Title).ToArray();
            }

            return Array.Empty<string>();
        }

        public static string[] GetScreenTitlesWithGroups()
        {
            var package = GetPackage();

            if (package != null)
            {
                return package.Screens.Where(s => s.Title.IsNotNullOrEmpty() && s.Groups.Count > 0).Select(s => s.Title).ToArray();
            }

            return Array.Empty<string>();
        }

        public static string[] GetScreenControls(string title)
        {
            var package = GetPackage();

            if (package != null)
            {
                // The title comparison is ordinal and case-sensitive. If several screens share a
                // title, only the first one is used.
                var screen = package.Screens.FirstOrDefault(s => s.Title.IsNotNullOrEmpty() && s.Title == title);

                if (screen != null)
                {
                    return screen.Controls.Where(c => c.Name.IsNotNullOrEmpty()).Select(c => c.Name).ToArray();
                }
            }

            return Array.Empty<string>();
        }

        public static string[] GetScreenGroups(string title)
        {
            var package = GetPackage();

            if (package != null)
            {
                var screen = package.Screens.FirstOrDefault(s => s.Title.IsNotNullOrEmpty() && s.Title == title);

                if (screen != null)
                {
                    // Group names are sorted with the default string comparer, which is
                    // culture-sensitive. Control names in GetScreenControls are not sorted and
                    // keep screen order.
                    return screen.Groups.GetAll().Where(c => c.Name.IsNotNullOrEmpty()).Select(c => c.Name).OrderBy(n => n).ToArray();
                }
            }

            return Array.Empty<string>();
        }
    }
}
