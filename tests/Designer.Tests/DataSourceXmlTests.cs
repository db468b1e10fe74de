using System.Data;
using System.Xml;
using System.Xml.Linq;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Xunit;

namespace Obdenix.Designer.Tests;

/// <summary>
/// A data source as the package's save writes it for the runtime (DataElementInfo.ToXml), the
/// rows the Designer reads into it and their column names, and the renaming of a data source in a script.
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

    [Fact]
    public void An_OAuth_refresh_token_is_saved_encrypted_and_the_runtime_reads_it()
    {
        var auth = new WebAuthOAuthInfo { AuthenticationType = "OAuth", AccessToken = "access", RefreshToken = "long lived refresh" };
        var text = new StringWriter();
        using (var writer = new XmlTextWriter(text))
        {
            writer.WriteStartElement("Authentication");
            auth.WriteXmlElements(writer);
            writer.WriteEndElement();
        }
        var runtimeAuth = new global::Obdenix.Runtime.WebAuthOAuth();
        runtimeAuth.FromXml(XElement.Parse(text.ToString()));

        Assert.DoesNotContain("long lived refresh", text.ToString());
        Assert.Equal("long lived refresh", runtimeAuth.RefreshToken);
    }

    [Fact]
    public void Json_rows_whose_keys_hold_numbered_parts_keep_their_values()
    {
        var columns = new ListElementColumnInfoCollection { new ListElementColumnInfo { Name = "items_0_name", ElementName = "items_0_name" } };

        var rows = Helpers.JsonDataHelper.ParseTableFromJson(columns, "[{\"items_0_name\":\"Bolt\"}]", "$", 0, 0, false);

        Assert.Equal("Bolt", Assert.Single(rows).Properties["items_0_name"].Value);
    }

    [Fact]
    public void Renaming_a_data_source_passes_a_bare_data_and_a_longer_name()
    {
        Assert.True(Helpers.ScriptHelper.TryReplaceReferencedSource("local d = data\nreturn data.orders.id + data.orders2.id", null, "orders", "customers", out var script));

        Assert.Equal("local d = data\nreturn data.customers.id + data.orders2.id", script);
    }

    [Fact]
    public void A_column_name_made_valid_does_not_clash_with_a_later_column()
    {
        var table = new DataTable();
        table.Columns.Add("a b");
        table.Columns.Add("a_b");

        table.Columns.ReplaceColumnNames();

        Assert.Equal(["a_b_", "a_b"], table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
    }
}
