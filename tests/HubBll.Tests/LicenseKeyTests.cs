using System.Net;
using System.Security.Cryptography;
using System.Text;
using Obdenix.HUB.BLL.Services;
using Xunit;

namespace HubBll.Tests;

public class LicenseKeyTests
{
    /// <summary>A key in the HUB's format for this machine, encrypted under a passphrase the HUB does not hold.</summary>
    private static string ForeignKey()
    {
        var host = Dns.GetHostName();
        var key = Rfc2898DeriveBytes.Pbkdf2("another passphrase", new byte[8], 5000, HashAlgorithmName.SHA1, 16);
        using var aes = Aes.Create();
        aes.Key = key;
        var plain = Encoding.UTF8.GetBytes($"{host};{host};01012099;3;10;5;5");
        return Convert.ToBase64String(aes.EncryptCbc(plain, new byte[16]));
    }

    [Fact]
    public async Task License_key_the_hub_did_not_make_is_refused()
    {
        var service = new LicenseKeyService();

        Assert.False(await service.ValidateLicenseKey(ForeignKey()));
        var info = await service.DecryptLicenseKey(ForeignKey());
        Assert.False(info.IsValid);
        Assert.Equal(0, info.ObdenixLinks);
        Assert.False(await service.ValidateLicenseKey("not a key"));
    }
}
