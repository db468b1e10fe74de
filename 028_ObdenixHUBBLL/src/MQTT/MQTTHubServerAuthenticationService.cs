using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data;

namespace Obdenix.HUB.MQTT;

/// <summary>
/// Admits MQTT clients and subscriptions by user group key: a client signs in with a key as its
/// password, and a topic starts with the key of the user group it belongs to, as in
/// "key\variable".
/// </summary>
public class MQTTHubServerAuthenticationService
{
    private readonly string _connectionString;

    public MQTTHubServerAuthenticationService(string connectionString)
    {
        _connectionString = connectionString;
    }

    public async Task<bool> ValidateUserGroupKey(string userGroupKey)
    {
        if (string.IsNullOrEmpty(userGroupKey))
        {
            return false;
        }
        await using var dbContext = new ObdenixHubDataBaseContext(new DbContextOptionsBuilder<ObdenixHubDataBaseContext>()
            .UseSqlServer(_connectionString, SqlServerRetryPolicy.Configure).Options);
        var userGroup = await new ObdenixHUBDatabase(dbContext).UserGroupRepository.FirstOrDefaultAsync(g => g.Key == userGroupKey);
        return userGroup != null;
    }

    public Task<bool> ValidateTopic(string topic) =>
        string.IsNullOrEmpty(topic) ? Task.FromResult(false) : ValidateUserGroupKey(topic.Split('\\')[0]);
}
