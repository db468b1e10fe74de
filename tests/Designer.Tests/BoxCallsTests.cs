using Newtonsoft.Json.Linq;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.HUB.Common.PipeCommunication;
using Xunit;

namespace Obdenix.Designer.Tests;

/// <summary>
/// The Designer's box calls (DeviceHelper) against the box web server (040), signed in as the
/// box's administrator.
/// </summary>
public class BoxCallsTests(BoxProcess box) : IClassFixture<BoxProcess>
{
    private static ObdenixDevice Device() => new() { Name = "box", IPAddress = "127.0.0.1", Username = BoxProcess.UserName, Password = BoxProcess.Password };

    private JObject Received(string messageType) => (JObject)box.Requests.Last(r => r.MessageType == messageType).Content;

    [Fact]
    public async Task Users_and_roles_are_read_from_the_box()
    {
        var device = Device();

        var users = await DeviceHelper.GetUsersAsync(device, default);
        var roles = await DeviceHelper.GetRolesAsync(device, default);

        Assert.Equal(["ObdenixAdmin", "viewer"], users.Select(u => u.Username));
        Assert.True(roles.Single(r => r.Name == "Administrator").CanManageUsers);
        Assert.False(roles.Single(r => r.Name == "User").CanManageUsers);
    }

    [Fact]
    public async Task A_role_update_with_a_wrong_password_is_refused_as_unauthorized()
    {
        var device = Device();
        device.Password = "Wrong#Passw0rd12";

        await Assert.ThrowsAsync<IoTDeviceUnauthorizedException>(() => DeviceHelper.UpdateRolesAsync(device, [], default));
    }

    [Fact]
    public async Task A_variable_value_is_read_through_the_box_from_its_runtime()
    {
        box.Answer = request => new PipeServerResponse
        {
            IsSuccessful = true,
            Content = """{"ScalarData":[{"Name":"Speed","Value":"42"}],"ListData":[]}"""
        };

        var value = await DeviceHelper.GetVariableValueAsync(Device(), "3f2a", "Speed", default);

        Assert.Equal("42", value);
        Assert.Equal("Speed", (string)Received("ApiGetRuntimeData")["name"]);
        Assert.Equal("3f2a", (string)Received("ApiGetRuntimeData")["visualizationId"]);
    }

    [Fact]
    public async Task A_password_change_over_the_direct_connection_lets_the_user_sign_in_with_the_new_password()
    {
        const string newPassword = "New#Passw0rd12";
        var changed = Device();
        changed.Password = newPassword;

        await DeviceHelper.SetDevicePasswordAsync(Device(), newPassword, default);
        try
        {
            Assert.Contains("viewer", (await DeviceHelper.GetUsersAsync(changed, default)).Select(u => u.Username));
        }
        finally
        {
            await DeviceHelper.SetDevicePasswordAsync(changed, BoxProcess.Password, default);
        }
    }

    [Fact]
    public async Task The_default_password_change_hands_the_old_password_to_the_management_service()
    {
        // Refused, as a box's management service that is not there answers; a success would make
        // the web server restart the machine.
        box.Answer = _ => new PipeServerResponse { HasError = true, ErrorMessage = "refused" };
        var device = Device();
        device.IsWindowsAdminUser = "true";

        // The refusal is reported with a text of the localized resources, which load WPF here.
        await Assert.ThrowsAnyAsync<Exception>(() => DeviceHelper.SetDevicePasswordAsync(device, "New#Passw0rd12", default, true));

        var credentials = Received("PasswordChange");
        Assert.Equal(BoxProcess.Password, (string)credentials["oldPassword"]);
        Assert.Equal(BoxProcess.UserName, (string)credentials["userName"]);
        Assert.Equal("New#Passw0rd12", (string)credentials["newPassword"]);
    }
}
