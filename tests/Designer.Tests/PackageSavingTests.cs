using Obdenix.Common.Core.Versioning;
using Obdenix.Designer.Core;
using Obdenix.Designer.ExitPoints;
using Xunit;

namespace Obdenix.Designer.Tests;

/// <summary>
/// A package saved for an older runtime is written in the form that runtime reads.
/// </summary>
public class PackageSavingTests
{
    [Fact]
    public void A_package_saved_for_a_runtime_before_1_0_0_347_gets_its_old_namespace_and_read_write_rights()
    {
        using (ObjectContext.BeginScope())
        {
            ObjectContext.Set("RuntimeVersion", new ProductVersion(1, 0, 0, 340));

            var xml = PackageSavingExitPoints.AfterSerializingPackage("<Obdenix xmlns=\"x\"><Item CanPush=\"True\" /></Obdenix>");

            Assert.Equal("<ObdeNix xmlns=\"x\"><Item CanRead=\"True\" CanWrite=\"True\" /></ObdeNix>", xml);
        }
    }
}
