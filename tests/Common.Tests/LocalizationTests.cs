using System.Globalization;
using Obdenix;
using Obdenix.Localization;
using Xunit;

namespace Common.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void LookupGivesTheTextOfTheCurrentCultureAndFallsBack()
        {
            var culture = LocalizationManager.CurrentCulture;
            try
            {
                LocalizationManager.CurrentCulture = CultureInfo.GetCultureInfo("zh-CN");
                Assert.Equal("时区", ResourcesHelper.GetValue("SetBoxTimeInformationDialog_TimeZone"));
                Assert.True(ResourcesHelper.TryGetEnglishTranslation("时区", out var english));
                Assert.Equal("Time zone", english);

                LocalizationManager.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
                Assert.Equal("Specify namespace URI.", ResourcesHelper.GetValue("_General_SpecifyNamespaceURI_"));

                // No satellite for French: the neutral resources answer.
                LocalizationManager.CurrentCulture = CultureInfo.GetCultureInfo("fr-FR");
                Assert.Equal("Specify namespace URI.", ResourcesHelper.GetValue("_General_SpecifyNamespaceURI_"));
                Assert.Null(ResourcesHelper.GetValue("No_Such_Key"));
            }
            finally
            {
                LocalizationManager.CurrentCulture = culture;
            }
        }

        private class Node
        {
            public string Name { get; set; }
        }

        [Fact]
        public void ResourceValueOnAPlainPropertyFollowsTheCulture()
        {
            var culture = LocalizationManager.CurrentCulture;
            try
            {
                LocalizationManager.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
                var node = new Node();
                LocalizationManager.Property(node, typeof(Node).GetProperty(nameof(Node.Name))).SetResourceValue("SetBoxTimeInformationDialog_TimeZone");
                Assert.Equal("Time zone", node.Name);
                var formatted = new Node();
                LocalizationManager.SetResourceFormattedValue(LocalizationManager.Property(formatted, typeof(Node).GetProperty(nameof(Node.Name))), "EditS7DataDialog_DefaultedTo_Int_CouldNotParseTheDataType_0_", new object[] { "DINT" });
                Assert.Equal("Defaulted to 'Int'. Could not parse the datatype 'DINT'.", formatted.Name);

                LocalizationManager.CurrentCulture = CultureInfo.GetCultureInfo("zh-CN");
                LocalizationManager.UpdateValues();
                Assert.Equal("时区", node.Name);
                // The formatted text is looked up again in the new culture.
                Assert.Equal("Defaulted to Int - Couldn't parse the data type DINT.", formatted.Name);
            }
            finally
            {
                LocalizationManager.CurrentCulture = culture;
            }
        }
    }
}
