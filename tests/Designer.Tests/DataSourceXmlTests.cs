using System.Xml;
using Obdenix.Designer.DataModels;
using Xunit;

namespace Obdenix.Designer.Tests;

/// <summary>
/// A data source as the package's save writes it for the runtime (DataElementInfo.ToXml).
/// </summary>
public class DataSourceXmlTests
{
    [Fact]
    public void Static_and_variable_lists_are_saved_with_their_rows()
    {
        foreach (var list in new ListElementInfo[] { new("Orders"), new ObdenixListElementInfo { Name = "Orders" } })
        {
            list.Columns.Add(new ListElementColumnInfo { Name = "Item", ElementName = "Item" });
            list.Add(list.Create());
            var text = new StringWriter();
            using (var writer = new XmlTextWriter(text))
                list.ToXml(writer);

            Assert.Contains("<Items>", text.ToString());
        }
    }
}
