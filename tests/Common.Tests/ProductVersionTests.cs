using Obdenix.Common.Core.Versioning;
using Xunit;

namespace Common.Tests
{
    public class ProductVersionTests
    {
        [Fact]
        public void ParsesAndOrdersNumberByNumber()
        {
            Assert.True(ProductVersion.TryParse("2.15.0.519.3", out var five));
            Assert.Equal(new ProductVersion(2, 15, 0, 519, 3), five);
            Assert.Equal(new ProductVersion(2, 13), new ProductVersion("2.13.0.0"));

            Assert.True(new ProductVersion("2.9.0.0") < new ProductVersion("2.10.0.0"));
            Assert.True(new ProductVersion(2, 16, 0, 0, 78) > new ProductVersion(2, 16));
            Assert.True(five <= new ProductVersion(2, 15, 0, 519, 3));
            Assert.Equal("2.15.0.519.3", five.ToString());
            Assert.Equal(five, new ProductVersion(five.ToString()));
        }

        [Fact]
        public void InvalidTextIsRejectedAndNullOrdersFirst()
        {
            Assert.False(ProductVersion.TryParse("2", out var one));
            Assert.Null(one);
            Assert.False(ProductVersion.TryParse("2.x.1", out _));
            Assert.False(ProductVersion.TryParse("1.2.3.4.5.6", out _));
            Assert.False(ProductVersion.TryParse(null, out _));
            Assert.Throws<System.ArgumentNullException>(() => new ProductVersion((string)null));

            ProductVersion none = null;
            Assert.True(none == null);
            Assert.True(none < new ProductVersion(0, 0));
            Assert.False(new ProductVersion(0, 0) < none);
        }
    }
}
