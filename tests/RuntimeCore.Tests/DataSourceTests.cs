using System.IO.Compression;
using System.Xml.Linq;
using Obdenix.Runtime;
using Xunit;

namespace RuntimeCore.Tests;

public class DataSourceTests
{
    private static XElement Definition(string root, string path, string extra = "") => XElement.Parse($"""
        <{root} Name="{root}Source" FileSource="File" Source="{path}">
          <MaxItems>100</MaxItems>
          <Columns>
            <Column Name="Name" ElementName="name" DataType="String" />
            <Column Name="Amount" ElementName="amount" DataType="Number" />
          </Columns>
          {extra}
        </{root}>
        """);

    private static async Task<List<(string Name, double Amount)>> LoadAsync(ReloadableListElement element)
    {
        TestRuntime.Start();
        await element.Setup();
        await element.ReloadAsync();
        return element.Items.Select(i => ((string)i["Name"].Value, Convert.ToDouble(i["Amount"].Value))).ToList();
    }

    [Fact]
    public async Task Csv_list_reads_rows_of_the_file()
    {
        TestRuntime.Start();
        var path = TestRuntime.TempFile("orders.csv", "name;amount\nbolt;12\nnut;3.5\n");
        var element = CsvListElement.FromXml(Definition("CsvList", path, "<Delimiter>;</Delimiter><FirstRowContainsColumns>True</FirstRowContainsColumns>"))!;

        Assert.Equal([("bolt", 12d), ("nut", 3.5d)], await LoadAsync(element));
    }

    [Fact]
    public async Task Json_list_reads_the_array_at_its_path()
    {
        TestRuntime.Start();
        var path = TestRuntime.TempFile("orders.json", """{"orders":[{"name":"bolt","amount":12},{"name":"nut","amount":3.5}]}""");
        var element = JsonListElement.FromXml(Definition("JsonList", path, "<JPath>orders</JPath>"))!;

        Assert.Equal([("bolt", 12d), ("nut", 3.5d)], await LoadAsync(element));
    }

    [Fact]
    public async Task Json_list_takes_its_path_from_a_script()
    {
        TestRuntime.Start();
        var path = TestRuntime.TempFile("orders.json", """{"orders":[{"name":"bolt","amount":12}],"other":[]}""");
        var element = JsonListElement.FromXml(Definition("JsonList", path, "<JPath>#{ return 'orders' }#</JPath>"))!;

        Assert.Equal([("bolt", 12d)], await LoadAsync(element));
    }

    [Fact]
    public async Task LuaScript_list_reads_the_rows_its_script_returns()
    {
        TestRuntime.Start();
        var element = LuaScriptListElement.FromXml(XElement.Parse("""
            <LuaScriptList Name="LuaSource" Script="return '[{&quot;name&quot;:&quot;bolt&quot;,&quot;amount&quot;:12}]'">
              <Columns>
                <Column Name="name" ElementName="name" DataType="String" />
                <Column Name="amount" ElementName="amount" DataType="Number" />
              </Columns>
            </LuaScriptList>
            """))!;
        await element.Setup();
        await element.ReloadAsync();

        Assert.Equal("bolt", element.Items.Single()["name"].Value);
    }

    [Fact]
    public async Task Xml_list_reads_the_elements_its_path_selects()
    {
        TestRuntime.Start();
        var path = TestRuntime.TempFile("orders.xml", """<orders><order><name>bolt</name><amount>12</amount></order><order><name>nut</name><amount>3.5</amount></order></orders>""");
        var element = XmlListElement.FromXml(Definition("XmlList", path, "<ElementName>/orders/order</ElementName>"))!;

        Assert.Equal([("bolt", 12d), ("nut", 3.5d)], await LoadAsync(element));
    }

    [Fact]
    public async Task Excel_list_reads_the_named_worksheet()
    {
        TestRuntime.Start();
        var path = TestRuntime.TempFile("orders.xlsx", string.Empty);
        WriteWorkbook(path, ("Other", [["x"]]), ("Orders", [["name", "amount"], ["bolt", "12"], ["nut", "3.5"]]));
        var element = ExcelListElement.FromXml(Definition("ExcelList", path, "<WorkSheetName>Orders</WorkSheetName><ColumnNamesInFirstRow>True</ColumnNamesInFirstRow>"))!;

        Assert.Equal([("bolt", 12d), ("nut", 3.5d)], await LoadAsync(element));
    }

    [Fact]
    public void A_column_name_made_valid_does_not_clash_with_a_later_column()
    {
        var table = new System.Data.DataTable();
        table.Columns.Add("a b");
        table.Columns.Add("a_b");

        DataSourceHelper.ReplaceColumnNames(table.Columns);

        Assert.Equal(["a_b_", "a_b"], table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
    }

    [Fact]
    public async Task A_reload_given_no_time_to_wait_leaves_the_running_load_its_lock()
    {
        TestRuntime.Start();
        var resource = new GatedResource();
        var first = resource.ReloadAsync(5000);
        await resource.Entered.Task;

        Assert.False(await resource.ReloadAsync(0));
        var third = resource.ReloadAsync(300);
        await Task.Delay(600);
        resource.Gate.SetResult();

        Assert.True(await first);
        Assert.False(await third);
        Assert.Equal(1, resource.MostAtOnce);
    }

    /// <summary>A resource whose fetch waits until the test opens the gate.</summary>
    private sealed class GatedResource : Resource
    {
        private int _running;
        public int MostAtOnce;
        public readonly TaskCompletionSource Entered = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public readonly TaskCompletionSource Gate = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public override string GetNormalizedSource() => Source;

        protected override async Task<byte[]> GetContentAsync()
        {
            MostAtOnce = Math.Max(MostAtOnce, Interlocked.Increment(ref _running));
            Entered.TrySetResult();
            await Gate.Task;
            Interlocked.Decrement(ref _running);
            return [1];
        }
    }

    /// <summary>A minimal .xlsx package: text cells as inline strings, numbers as numbers.</summary>
    private static void WriteWorkbook(string path, params (string Name, string[][] Rows)[] sheets)
    {
        const string main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        const string rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        File.Delete(path);
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        void Write(string entry, string xml)
        {
            using var writer = new StreamWriter(zip.CreateEntry(entry).Open());
            writer.Write(xml);
        }

        Write("xl/workbook.xml", $"<workbook xmlns=\"{main}\" xmlns:r=\"{rel}\"><sheets>" +
            string.Concat(sheets.Select((s, i) => $"<sheet name=\"{s.Name}\" sheetId=\"{i + 1}\" r:id=\"rId{i + 1}\"/>")) + "</sheets></workbook>");
        Write("xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
            string.Concat(sheets.Select((s, i) => $"<Relationship Id=\"rId{i + 1}\" Target=\"worksheets/sheet{i + 1}.xml\"/>")) + "</Relationships>");
        for (int i = 0; i < sheets.Length; i++)
        {
            var rows = sheets[i].Rows.Select((row, r) => $"<row r=\"{r + 1}\">" + string.Concat(row.Select((v, c) =>
                double.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _)
                    ? $"<c r=\"{(char)('A' + c)}{r + 1}\"><v>{v}</v></c>"
                    : $"<c r=\"{(char)('A' + c)}{r + 1}\" t=\"inlineStr\"><is><t>{v}</t></is></c>")) + "</row>");
            Write($"xl/worksheets/sheet{i + 1}.xml", $"<worksheet xmlns=\"{main}\"><sheetData>{string.Concat(rows)}</sheetData></worksheet>");
        }
    }
}
