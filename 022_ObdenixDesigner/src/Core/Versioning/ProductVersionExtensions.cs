namespace Obdenix.Common.Core.Versioning
{
    /// <summary>
    /// Null-safe comparisons of <see cref="ProductVersion"/>s: the plain ones compare the four
    /// version numbers, the runtime ones also the fifth (the debug build); both hand on to the
    /// version's operators. With either version null the answer is false.
    /// </summary>
    public static class ProductVersionExtensions
    {
        public static bool SmallerThan(this ProductVersion versionA, ProductVersion versionB)
            => versionA is not null && versionB is not null && WithoutDebugBuild(versionA) < WithoutDebugBuild(versionB);

        public static bool GreaterThan(this ProductVersion versionA, ProductVersion versionB)
            => versionA is not null && versionB is not null && WithoutDebugBuild(versionA) > WithoutDebugBuild(versionB);

        public static bool RuntimeSmallerThan(this ProductVersion versionA, ProductVersion versionB)
            => versionA is not null && versionB is not null && versionA < versionB;

        public static bool RuntimeGreaterThan(this ProductVersion versionA, ProductVersion versionB)
            => versionA is not null && versionB is not null && versionA > versionB;

        public static bool RuntimeEquals(this ProductVersion versionA, ProductVersion versionB)
            => versionA is not null && versionB is not null && versionA == versionB;

        private static ProductVersion WithoutDebugBuild(ProductVersion version)
            => new ProductVersion(version.Major, version.Minor, version.Build, version.Revision);
    }
}
