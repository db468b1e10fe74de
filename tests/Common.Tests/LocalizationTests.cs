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
    }
}
