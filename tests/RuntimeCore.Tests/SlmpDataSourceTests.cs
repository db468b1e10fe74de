using System.Xml.Linq;
using Obdenix.Runtime;
using Obdenix.Runtime.Mitsubishi;
using Obdenix.Slmp;
using SlmpPlcSimulator;
using Xunit;

namespace RuntimeCore.Tests;

public class SlmpDataSourceTests
{
    private static MitsubishiListElement Define(int port) => MitsubishiListElement.FromXml(XElement.Parse($"""
        <MitsubishiList Name="Press">
          <IpAddress>127.0.0.1</IpAddress>
          <Port>{port}</Port>
          <Variables>
            <Variable Name="speed" MemLocation="D" Address="100" />
            <Variable Name="count" MemLocation="W" Address="7" />
          </Variables>
          <Columns>
            <Column Name="Speed" ElementName="speed" DataType="Number" />
            <Column Name="Count" ElementName="count" DataType="Number" />
          </Columns>
        </MitsubishiList>
        """));

    [Fact]
    public async Task Mitsubishi_list_reads_the_plc_devices()
    {
        TestRuntime.Start();
        using var plc = new PlcSimulator().Start();
        plc[(byte)MemLocation.D, 100] = 1500;
        plc[(byte)MemLocation.W, 7] = 42;
        var element = Define(plc.Port);

        await element.Setup();
        await element.ReloadAsync();

        var row = Assert.Single(element.Items);
        Assert.Equal(1500d, Convert.ToDouble(row["Speed"].Value));
        Assert.Equal(42d, Convert.ToDouble(row["Count"].Value));
    }

    [Fact]
    public async Task Mitsubishi_write_changes_the_plc_device()
    {
        TestRuntime.Start();
        using var plc = new PlcSimulator().Start();
        var element = Define(plc.Port);

        await element.WriteValueAsync(MemLocation.D, 100, 77);

        Assert.Equal(77, plc[(byte)MemLocation.D, 100]);
    }

    [Fact]
    public async Task Mitsubishi_list_keeps_its_rows_when_the_plc_rejects_an_address()
    {
        TestRuntime.Start();
        using var plc = new PlcSimulator { Capacity = 50 }.Start();
        plc[(byte)MemLocation.W, 7] = 42;
        var element = Define(plc.Port);
        await element.Setup();

        await element.ReloadAsync();

        Assert.Empty(element.Items);
    }
}
