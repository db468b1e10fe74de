using Obdenix.HUB.Common.PipeCommunication;
using Obdenix.ManagementService;
using Obdenix.ManagementService.Core;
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

    [Fact]
    public async Task PasswordPrompt_IsAnsweredForTheFlagTheWebServerSends()
    {
        var server = new ManagementServer();
        ManagementServerConfig.PromptForPasswordChange = true;
        try
        {
            // The web server sends whether its user is a Windows administrator, as a bool.
            var prompt = await server.HandleClientRequestAsync(new PipeServerRequest { MessageType = "PromptForPasswordChange", Content = true });
            var noPrompt = await server.HandleClientRequestAsync(new PipeServerRequest { MessageType = "PromptForPasswordChange", Content = false });

            Assert.Equal(true, prompt.Content);
            Assert.Equal(false, noPrompt.Content);
        }
        finally
        {
            ManagementServerConfig.PromptForPasswordChange = false;
        }
    }

    [Fact]
    public async Task PasswordChange_ThatFails_IsNotReportedAsDone()
    {
        // The web server restarts the box when the change answers as done.
        var users = new Obdenix.ManagementService.Administration.UserController(null);

        await Assert.ThrowsAsync<InvalidOperationException>(() => users.ProcessPasswordChangeRequestAsync("New-Pass-1", "wrong", "NoSuchUser", false));
    }

    [Fact]
    public async Task RuntimeVersion_IsReadFromTheDeviceInfoTheRuntimeSends()
    {
        // The runtime's management pipe, answering its device info as the web runtime does.
        var runtime = new NamedPipeServer("RuntimeManagementServerPipeName", "Runtime Management", request => Task.FromResult(new PipeServerResponse
        {
            IsSuccessful = request.MessageType == "ApiGetDeviceInfo",
            Content = "{ \"version\": \"2.6.1.0\", \"runtimeChannel\": \"main\", \"mode\": \"WEB\" }"
        }));
        using var cancellation = new CancellationTokenSource();
        _ = runtime.RunAsync(cancellation.Token);
        var server = new ManagementServer();
        server.Start();
        try
        {
            var version = await server.GetRuntimeVersionAsync();

            Assert.Equal("2.6.1.0", version?.ToString());
        }
        finally
        {
            cancellation.Cancel();
            await server.StopAsync();
        }
    }
}
