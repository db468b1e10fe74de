using Obdenix.HUB.Common.PipeCommunication;
using Obdenix.ManagementService;
using Xunit;

namespace WebServer.Tests;

/// <summary>
/// The management service's pipe dispatcher, as its pipe server calls it for each request.
/// </summary>
public class ManagementDispatcherTests
{
    [Fact]
    public async Task KnownCommands_AreAnswered_AndAnUnknownOneIsAnError()
    {
        var server = new ManagementServer();

        var ping = await server.HandleClientRequestAsync(new PipeServerRequest { MessageType = "PingData" });
        Assert.True(ping.IsSuccessful);

        var time = await server.HandleClientRequestAsync(new PipeServerRequest { MessageType = "CheckTime" });
        Assert.True(time.IsSuccessful);
        Assert.True(DateTime.TryParseExact((string)time.Content, "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out var deviceTime));
        Assert.InRange(deviceTime, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

        var unknown = await server.HandleClientRequestAsync(new PipeServerRequest { MessageType = "NoSuchCommand" });
        Assert.False(unknown.IsSuccessful);
        Assert.True(unknown.HasError);
        Assert.Equal(500, unknown.StatusCode);
        Assert.Equal("The method 'NoSuchCommand' does not exist.", unknown.ErrorMessage);
    }
}
