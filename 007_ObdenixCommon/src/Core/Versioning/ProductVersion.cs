using System;
using System.Globalization;

namespace Obdenix.Common.Core.Versioning
{
    /// <summary>
    /// A product version of up to five numbers, "major.minor.build.revision.debugBuild"; missing
    /// trailing numbers are 0. Versions order number by number from the left.
    /// </summary>
    public class ProductVersion : IComparable<ProductVersion>, IEquatable<ProductVersion>
    {
        public ProductVersion(int major, int minor, int build = 0, int revision = 0, int debugBuild = 0)
        {
            Major = major;
            Minor = minor;
            Build = build;
            Revision = revision;
            DebugBuild = debugBuild;
        }

        /// <summary>
        /// Throws when the text is not a version, as <see cref="TryParse"/> reports it.
        /// </summary>
        public ProductVersion(string version)
        {
            if (version == null)
            {
                throw new ArgumentNullException(nameof(version));
            }

            if (!TryParseParts(version, out var parts))
            {
                throw new FormatException($"'{version}' is not a product version.");
            }

            Major = parts[0];
            Minor = parts[1];
            Build = parts[2];
            Revision = parts[3];
            DebugBuild = parts[4];
        }

        public int Major { get; }

        public int Minor { get; }

        public int Build { get; }

        public int Revision { get; }

        public int DebugBuild { get; }

        /// <summary>
        /// Accepts two to five dot-separated non-negative numbers; otherwise returns false and null.
        /// </summary>
        public static bool TryParse(string version, out ProductVersion result)
        {
            result = version != null && TryParseParts(version, out var parts)
                ? new ProductVersion(parts[0], parts[1], parts[2], parts[3], parts[4])
                : null;
            return result != null;
        }

        private static bool TryParseParts(string version, out int[] parts)
        {
            parts = new int[5];
            var texts = version.Trim().Split('.');
            if (texts.Length < 2 || texts.Length > 5)
            {
                return false;
            }

            for (var i = 0; i < texts.Length; i++)
            {
                if (!int.TryParse(texts[i], NumberStyles.None, CultureInfo.InvariantCulture, out parts[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public int CompareTo(ProductVersion other)
        {
            if (other is null)
            {
                return 1;
            }

            var result = Major.CompareTo(other.Major);
            if (result == 0) result = Minor.CompareTo(other.Minor);
            if (result == 0) result = Build.CompareTo(other.Build);
            if (result == 0) result = Revision.CompareTo(other.Revision);
            if (result == 0) result = DebugBuild.CompareTo(other.DebugBuild);
            return result;
        }

        public bool Equals(ProductVersion other) => other is not null && CompareTo(other) == 0;

        public override bool Equals(object obj) => Equals(obj as ProductVersion);

        public override int GetHashCode() => HashCode.Combine(Major, Minor, Build, Revision, DebugBuild);

        /// <summary>
        /// Four numbers, and the debug build as a fifth where it is not 0.
        /// </summary>
        public override string ToString()
        {
            var text = $"{Major}.{Minor}.{Build}.{Revision}";
            return DebugBuild != 0 ? $"{text}.{DebugBuild}" : text;
        }

        private static int Compare(ProductVersion left, ProductVersion right)
            => left is null ? (right is null ? 0 : -1) : left.CompareTo(right);

        public static bool operator ==(ProductVersion left, ProductVersion right) => Compare(left, right) == 0;

        public static bool operator !=(ProductVersion left, ProductVersion right) => Compare(left, right) != 0;

        public static bool operator <(ProductVersion left, ProductVersion right) => Compare(left, right) < 0;

        public static bool operator >(ProductVersion left, ProductVersion right) => Compare(left, right) > 0;

        public static bool operator <=(ProductVersion left, ProductVersion right) => Compare(left, right) <= 0;

        public static bool operator >=(ProductVersion left, ProductVersion right) => Compare(left, right) >= 0;
    }
}
