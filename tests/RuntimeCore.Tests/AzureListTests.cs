using System.Collections.Concurrent;
using System.Xml.Linq;
using Obdenix.Common.Logging;
using Obdenix.Runtime;
using Xunit;

namespace RuntimeCore.Tests;

public class AzureListTests
{
    [Fact]
    public async Task IoT_hub_list_reports_an_event_it_could_not_send_when_no_hub_answers()
    {
        TestRuntime.Start();
        var errors = new ConcurrentQueue<string>();
        EventHandler<LogEntry> onLog = (_, entry) =>
        {
            if (entry.Level == LogLevel.Error)
            {
                errors.Enqueue(entry.CombinedMessage);
            }
        };
        const string expected = "Unable to send event via Azure IoT Hub list with name 'Telemetry'.";
        var element = AzureIoTHubListElement.FromXml(XElement.Parse("""
            <AzureIoTHubList Name="Telemetry">
              <ConnectionString>HostName=plant.azure-devices.net;DeviceId=press;SharedAccessKey=c2VjcmV0</ConnectionString>
            </AzureIoTHubList>
            """));
        Log.OnLogChanged += onLog;
        try
        {
            await element.Setup();
            element.SendEvent("{\"speed\":1500}");

            for (var waited = 0; waited < 20000 && !errors.Contains(expected); waited += 100)
            {
                await Task.Delay(100);
            }

            Assert.Contains(expected, errors);
        }
        finally
        {
            Log.OnLogChanged -= onLog;
            await element.CleanupAsync();
        }
    }
}
