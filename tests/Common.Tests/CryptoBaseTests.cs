using Obdenix.Common;
using Xunit;

namespace Common.Tests
{
    public class CryptoBaseTests
    {
        [Fact]
        public void EncryptedTextDecryptsToTheInput()
        {
            CryptoBase.UserDefinedKey = null;
            var cipher = CryptoBase.EncryptText("Grüße, box 7");

            Assert.NotEqual("Grüße, box 7", cipher);
            Assert.Equal("Grüße, box 7", CryptoBase.DecryptText(cipher));
        }

        [Fact]
        public void UserKeyIsUsedAndAWrongKeyDoesNotDecrypt()
        {
            try
            {
                CryptoBase.UserDefinedKey = "first key";
                var cipher = CryptoBase.EncryptText("secret value");
                Assert.Equal("secret value", CryptoBase.DecryptText(cipher));

                CryptoBase.UserDefinedKey = "second key";
                Assert.NotEqual("secret value", CryptoBase.DecryptText(cipher));

                CryptoBase.UserDefinedKey = null;
                Assert.NotEqual("secret value", CryptoBase.DecryptText(cipher));
            }
            finally
            {
                CryptoBase.UserDefinedKey = null;
            }
        }
    }
}
