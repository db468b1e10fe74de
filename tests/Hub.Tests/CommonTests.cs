using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Caching.Memory;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Extensions;
using Obdenix.HUB.Common.Helpers;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Common.Services;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace Hub.Tests;

public class CommonTests
{
    [Fact]
    public void License_key_made_with_another_secret_is_refused()
    {
        // A well-formed "address:feature" key, encrypted the same way but with a key of our own.
        using var aes = Aes.Create();
        aes.Key = RandomNumberGenerator.GetBytes(16);
        aes.IV = new byte[16];
        var plain = Encoding.UTF8.GetBytes("001122334455:2");
        var foreignKey = Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));

        Assert.Equal(LicenseHelper.License.BadLicense, LicenseHelper.GetLicense("001122334455", "3.0.0.0", foreignKey));
        Assert.Equal(LicenseHelper.License.BadLicense, LicenseHelper.GetLicense("001122334455", "3.0.0.0", null));
    }

    [Fact]
    public void Package_datasources_decide_the_box_license_needed()
    {
        using var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        using (var writer = new StreamWriter(archive.CreateEntry("Obdenix.xml").Open()))
        {
            writer.Write("<Package xmlns=\"urn:p\"><Data><CsvList Name=\"Orders\" /><ModbusList Name=\"Press\" /><TextVariable Name=\"T\" /></Data></Package>");
        }

        using var package = new ZipArchive(zip, ZipArchiveMode.Read);
        var restricted = DatasourceLicenseHelper.GetRestrictedDatasources(package);

        Assert.Equal(new[] { "Orders", "Press" }, restricted.Select(d => d.Name));
        Assert.Equal(2, DatasourceLicenseHelper.GetDatasourcesNotCoveredBy(restricted, LicenseHelper.License.Basic).Count);
        Assert.Equal("Press", Assert.Single(DatasourceLicenseHelper.GetDatasourcesNotCoveredBy(restricted, LicenseHelper.License.Professional)).Name);
        Assert.Equal(LicenseHelper.License.Enterprise, DatasourceLicenseHelper.GetLicenseNeededFor(restricted));
        Assert.Equal(LicenseHelper.License.Professional, DatasourceLicenseHelper.GetLicenseNeededFor(restricted.Take(1)));
        Assert.True(DatasourceLicenseHelper.RequiresLicenseCheck(LicenseHelper.License.Temporary));
        Assert.False(DatasourceLicenseHelper.RequiresLicenseCheck(LicenseHelper.License.Community));
    }

    [Fact]
    public void Box_id_must_be_a_known_prefix_and_at_least_four_digits()
    {
        Assert.True(LicenseHelper.CheckBoxId("PBR0042"));
        Assert.True(LicenseHelper.CheckBoxId("PB1234"));
        Assert.False(LicenseHelper.CheckBoxId("PB123"));
        Assert.False(LicenseHelper.CheckBoxId("PX1234"));
        Assert.False(LicenseHelper.CheckBoxId(null));
    }

    [Fact]
    public void Box_versions_order_by_release_and_by_build_only_when_asked()
    {
        var older = new BoxVersion("2.9.1.18");
        var release = new BoxVersion("3.6.3.0.8");
        var laterBuild = new BoxVersion("3.6.3.0.9\n");

        Assert.True(older < release);
        Assert.True(release >= older);
        Assert.False(release < laterBuild);
        Assert.True(release <= laterBuild);
        Assert.True(release.RuntimeSmallerThan(laterBuild));
        Assert.True(laterBuild.RuntimeGreaterThan(release));
        Assert.False(release.SmallerThan(null));
        Assert.Equal("3.6.3.0", laterBuild.ToString());
        Assert.Equal("3.6.3.0.9", laterBuild.ToFullString());
    }

    [Fact]
    public async Task Thumbnail_is_scaled_encoded_and_cached()
    {
        using var image = new Image<Rgba32>(40, 20);
        using var source = new MemoryStream();
        await image.SaveAsPngAsync(source);
        var base64 = Convert.ToBase64String(source.ToArray());
        var service = new ThumbnailService(new MemoryCache(new MemoryCacheOptions()));

        var thumbnail = await service.GetOrCreateThumbnail(base64, 0.5, "png");

        using var result = Image.Load(thumbnail);
        Assert.Equal((20, 10), (result.Width, result.Height));
        Assert.Same(thumbnail, await service.GetOrCreateThumbnail(base64, 0.5, "png"));
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => service.GetOrCreateThumbnail(base64, 0));
    }

    [Fact]
    public void Resource_texts_are_shipped_and_formatted()
    {
        Assert.Equal("Cannot connect to the box", ResourcesHelper.GetValue("_General_CannotConnectToTheBox"));
        Assert.Equal("User does not have table with name \"T1\"", ResourcesHelper.GetValue("_General_UserDoesNotHaveTableWithName_0", "T1"));
        Assert.Null(ResourcesHelper.GetValue("NoSuchKey"));
    }

    [Fact]
    public void Whole_json_number_becomes_an_int_parameter()
    {
        Assert.Equal(3, Assert.IsType<int>(System.Text.Json.JsonDocument.Parse("3").RootElement.ConvertToParameterValue()));
        Assert.Equal(3.5, Assert.IsType<double>(System.Text.Json.JsonDocument.Parse("3.5").RootElement.ConvertToParameterValue()));
    }

    [Fact]
    public void Upload_defined_number_without_a_constraint_is_read()
    {
        var obdenixJson = Newtonsoft.Json.JsonConvert.DeserializeObject<Obdenix.HUB.Common.Models.ObdenixJson>(
            "{\"Data\":{\"Elements\":[{\"Name\":\"Count\",\"SetValueOnUpload\":true,\"Value\":3,\"Constraint\":null}]}}");

        var variable = Assert.Single(PackageHelper.GetUploadDefinedVariables(obdenixJson));
        Assert.Equal(("Count", 3d), (variable.Name, (double)variable.DesignerValue));
        Assert.Null(variable.Constraint);
    }
}
