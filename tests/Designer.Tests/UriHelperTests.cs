using Obdenix.Designer.Helpers;
using Xunit;

namespace Obdenix.Designer.Tests;

/// <summary>
/// A data source's text split into its path and its last part.
/// </summary>
public class UriHelperTests
{
    [Fact]
    public void A_path_splits_into_its_folder_and_its_name_without_the_separator()
    {
        Assert.Equal(("reports", "daily.csv"), UriHelper.SplitIntoPathAndName("reports/daily.csv"));
    }
}
