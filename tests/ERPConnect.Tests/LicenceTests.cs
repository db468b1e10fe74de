using ERPConnect;
using Xunit;

namespace ERPConnect.Tests
{
    /// <summary>
    /// The licence check refuses keys it did not issue, and opening a connection goes through it first.
    /// </summary>
    public class LicenceTests
    {
        [Fact]
        public void OpenIsRefusedByTheLicenceBeforeAnyNativeCall()
        {
            using var connection = new R3Connection("127.0.0.1", 0, "USER", "secret", "EN", "800");

            var error = Assert.Throws<ERPException>(() => connection.Open());

            Assert.Contains("icense", error.Message);
            Assert.False(connection.IsOpen);
        }

        [Theory]
        [InlineData("short")]
        [InlineData("!!!!!!!!!!")]
        public void KeysThatFailTheChecksumAreInvalid(string key)
        {
            var error = Assert.Throws<ERPException>(() => LIC.SetLic(key));

            Assert.Contains("not valid", error.Message);
        }

        [Fact]
        public void TheKeyTheProgramShipsWithHasExpired()
        {
            var error = Assert.Throws<ERPException>(() => LIC.SetLic("YOUR-LICENSE-KEY"));

            Assert.Contains("expired", error.Message);
        }
    }
}
