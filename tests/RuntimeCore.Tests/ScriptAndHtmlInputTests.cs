using System.Net;
using System.Text;
using Obdenix.Runtime;
using Obdenix.Runtime.Scripting;
using Xunit;

namespace RuntimeCore.Tests;

public class ScriptAndHtmlInputTests
{
    [Fact]
    public async Task Parseex_keeps_escaped_quote_backslash_and_newline_inside_strings()
    {
        var app = TestRuntime.Start();

        await app.ScriptEvaluator.AddScriptAsync("jsonescapes", """
            function jsonescapes()
              local parsed = json.parseex('{"q":"say \\u0022hi\\u0022","p":"a\\u005cb","n":"x\\u000ay","e":"\\u00e9"}')
              return parsed.q .. "|" .. parsed.p .. "|" .. parsed.n .. "|" .. parsed.e
            end
            """);

        var result = await app.ScriptEvaluator.EvalFuncAsync("jsonescapes", true, typeof(string));

        Assert.Equal("say \"hi\"|a\\b|x\ny|\u00e9", result);
    }

    [Fact]
    public async Task Http_post_sends_a_content_type_with_a_charset()
    {
        var app = TestRuntime.Start();

        using var listener = new HttpListener();
        var port = ScriptModuleTests.FreePort();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var serve = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            var contentType = context.Request.ContentType;
            var body = Encoding.UTF8.GetBytes(contentType ?? string.Empty);
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        });

        await app.ScriptEvaluator.AddScriptAsync("postcharset", $$$"""
            function postcharset()
              local r = http.post("http://127.0.0.1:{{{port}}}/items", { { name = "Content-Type", value = "application/json; charset=utf-8" } }, '{"a":1}')
              return tostring(r.Status) .. "|" .. r.Content
            end
            """);

        var result = await app.ScriptEvaluator.EvalFuncAsync("postcharset", true, typeof(string));
        listener.Stop();

        Assert.Equal("200|application/json; charset=utf-8", result);
        await serve;
    }

    [Fact]
    public async Task Todatetime_reads_a_date_with_hours_minutes_and_seconds()
    {
        var app = TestRuntime.Start();

        await app.ScriptEvaluator.AddScriptAsync("fulldatetime", """
            function fulldatetime()
              return todatetime("20240131123045")
            end
            """);

        var result = await app.ScriptEvaluator.EvalFuncAsync("fulldatetime", true, typeof(DateTime));

        Assert.Equal(new DateTime(2024, 1, 31, 12, 30, 45), result);
    }

    [Fact]
    public void Html_table_with_two_equal_header_cells_gives_two_columns()
    {
        var table = WebpageDataHelper.GetDataTableFromHtmlString(
            "<table><tr><th>Value</th><th>Value</th></tr><tr><td>1</td><td>2</td></tr></table>", 0, true, 0);

        Assert.Equal(new[] { "Value", "Value_1" }, table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
        Assert.Equal(new object[] { "1", "2" }, Assert.Single(table.Rows.Cast<System.Data.DataRow>()).ItemArray);
    }

    [Fact]
    public void Html_table_with_a_head_keeps_the_first_body_row_as_data()
    {
        WebpageDataHelper.GetTableFromHtmlString(
            "<table><thead><tr><th>Name</th></tr></thead><tbody><tr><td>first</td></tr><tr><td>second</td></tr></tbody></table>",
            0, true, 0, out var columns, out var data);

        Assert.Equal(new[] { "Name" }, columns);
        Assert.Equal(new[] { "first", "second" }, data.Select(row => Assert.Single(row)));
    }
}
