using Obdenix.Runtime.AzureServiceBus;
using Obdenix.Runtime.Core.Sip;
using Xunit;

namespace Obdenix.Runtime.Tests;

/// <summary>
/// Services of the WPF runtime stopped before they ever started, as happens when their start
/// failed.
/// </summary>
public class ServiceShutdownTests
{
    [Fact]
    public async Task Topic_client_that_never_connected_stops_and_disposes()
    {
        // MessageBrokerService stops a device's client also when its connect failed.
        await new MessageBrokerTopicClient(() => "box", () => "https://hub.example").StopAsync();
        new MessageBrokerTopicClient(() => "box", () => "https://hub.example").Dispose();
    }

    [Fact]
    public void Sip_manager_that_never_initialised_disposes()
    {
        // ViewerEngine disposes the previous manager before registering again, also when its
        // InitializeAsync threw.
        new SipManager("user", "secret", "sip.example", "Box", null).Dispose();
    }
}
