/*
 * Sends web push notifications to the subscribers of a user group. SendNotification loads the
 * group's subscriptions that have no failed date. It then gets VAPID signing details from the
 * Settings table, generating and storing a new key pair when any of the three settings is missing
 * or empty. It serializes one JSON payload and posts it to each subscriber in turn. A subscription
 * whose push service answers Gone or NotFound gets a failed date, so later sends skip it; other
 * send errors are written to the console and the loop goes on. Each database step opens its own
 * short-lived context built from the stored connection string.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Common;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;
using System.Data;
using System.Net.NetworkInformation;
using System.Security.Claims;
using System.Text.Json;
using WebPush;

namespace Obdenix.HUB.BLL.Services
{
  public class PushNotificationService : IPushNotificationService
  {
    private readonly string _connectionString;

    public PushNotificationService(string connectionString)
    {
      _connectionString = connectionString;
      _webPushClient = new WebPushClient();
    }

    /// <summary>
    /// Builds a new context, with the SQL Server retry policy, on every read of this property; the
    /// caller owns and must dispose it, which is why every use sits in a using block.
    /// </summary>
    private ObdenixHubDataBaseContext DBContext
    {
      get
      {
        var optionsBuilder = new DbContextOptionsBuilder<ObdenixHubDataBaseContext>();
          optionsBuilder.UseSqlServer(_connectionString, SqlServerRetryPolicy.Configure);

          return new ObdenixHubDataBaseContext(optionsBuilder.Options);

      }
    }

    /// <summary>
    /// Created once in the constructor and reused for every send made by this instance.
    /// </summary>
    private readonly WebPushClient _webPushClient;

    private async Task<VapidDetails> GetOrCreateVapidKeys(int userGroupId)
    {
      try
      {
        using (ObdenixHubDataBaseContext dbContext = DBContext)
        {
          ObdenixHUBDatabase database = new ObdenixHUBDatabase(dbContext);

          // Retrieve existing keys from the database
          Setting publicKey = await database.Settings.FirstOrDefaultAsync(x => x.SettingName == "VAPIDPublicKey");
          Setting privateKey = await database.Settings.FirstOrDefaultAsync(x => x.SettingName == "VAPIDPrivateKey");
          Setting mailTo = await database.Settings.FirstOrDefaultAsync(x => x.SettingName == "VAPIDMailto");

          // If any one of the three settings is absent or empty, all three are replaced together,
          // so the stored subject, public key and private key always belong to one generated pair.
          if (publicKey == null || publicKey.SettingValue.IsNullOrEmpty() || privateKey == null || privateKey.SettingValue.IsNullOrEmpty() || mailTo == null || mailTo.SettingValue.IsNullOrEmpty())
          {
            // Generate new VAPID keys
            VapidDetails vapidDetails = VapidHelper.GenerateVapidKeys();

            // Store the keys in the database
            var endpoint = "mailto:admin@hubserver.example";

            // Rows that exist with empty values are updated in place, and only missing rows are
            // added, so this method never adds a second row with the same setting name.
            if (publicKey == null)
            {
              publicKey = new Setting { SettingName = "VAPIDPublicKey", SettingType = "PlainText" };
              await database.Settings.AddAsync(publicKey);
            }
            publicKey.SettingValue = vapidDetails.PublicKey;

            if (privateKey == null)
            {
              privateKey = new Setting { SettingName = "VAPIDPrivateKey", SettingType = "PlainText" };
              await database.Settings.AddAsync(privateKey);
            }
            privateKey.SettingValue = vapidDetails.PrivateKey;

            if (mailTo == null)
            {
              mailTo = new Setting { SettingName = "VAPIDMailto", SettingType = "PlainText" };
              await database.Settings.AddAsync(mailTo);
            }
            mailTo.SettingValue = endpoint;

            // A single save writes all three settings together.
            await dbContext.SaveChangesAsync(); // Persist the keys

            // The VapidDetails constructor takes the subject first, then the public key, then the
            // private key.
            return new VapidDetails(endpoint,vapidDetails.PublicKey, vapidDetails.PrivateKey);
          }
          else
          {
            // Return existing keys
            return new VapidDetails(mailTo.SettingValue, publicKey.SettingValue, privateKey.SettingValue);
          }
        }
      }
      catch (Exception ex)
      {
        // The error is logged and rethrown with its stack trace, so SendNotification fails before
        // any push is attempted.
        Console.WriteLine($"Error in GetOrCreateVapidKeys: {ex}");
        throw;
      }
    }

    public async Task SendNotification(int userGroupId, string title, string message, string tag)
    {
      var subscribers = await GetActivePushNotificationSubscriptionsAsync(userGroupId);

      // A group with no active subscribers returns here, before the keys are read, so no keys are
      // generated for it.
      if (!subscribers.Any())
      {
        return;
      }

      var vapidKeys = await GetVapidDetails(userGroupId);

      // The WebPush library reads the signing details from the "vapidDetails" option key.
      var options = new Dictionary<string, object>
      {
        { "vapidDetails", vapidKeys }
      };

      // The payload is built once, so every subscriber receives identical content and timestamps.
      var payload = GetNotificationPayload(title, message, tag);

      foreach (var subscriber in subscribers)
      {
        // Key and Auth are passed as the subscription's p256dh and auth values, which the library
        // uses to encrypt the payload for this endpoint.
        var subscription = new PushSubscription(subscriber.Endpoint,subscriber.Key, subscriber.Auth);

        try
        {
          // Sends run one after another, so a slow push service delays every subscriber after it.
          await _webPushClient.SendNotificationAsync(subscription, payload, options);
        }
        catch (WebPushException ex) when (ex.StatusCode == System.Net.HttpStatusCode.Gone || ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
          // Mark the subscription as failed
          await SetPushNotificationSubscriptionFailed(subscriber);
        }
        catch (Exception ex)
        {
          // Any other failure, such as a network error or another status code, leaves the
          // subscription active, so it is tried again on the next call.
          Console.WriteLine(ex);
        }
      }
    }

    private async Task SetPushNotificationSubscriptionFailed(PushNotificationSubscription subscription)
    {
      using (ObdenixHubDataBaseContext dbContext = DBContext)
      {
        ObdenixHUBDatabase obdenixHUBDatabase = new ObdenixHUBDatabase(dbContext);

        try

        {
          // Errors while marking are logged and swallowed, so one bad update does not stop the
          // send loop.
          await obdenixHUBDatabase.PushNotificationSubscriptionsRepository.SetFailedDateAsync(subscription.PushNotificationSubscriptionID);
        }
        catch (Exception ex)
        {
          Console.WriteLine(ex);
        }
      }
    }

    private async Task<List<PushNotificationSubscription>> GetActivePushNotificationSubscriptionsAsync(int userGroupId)
    {
      using (ObdenixHubDataBaseContext dbContext = DBContext)
      {
        ObdenixHUBDatabase obdenixHUBDatabase = new ObdenixHUBDatabase(dbContext);

        var subscrrptions = await obdenixHUBDatabase.PushNotificationSubscriptionsRepository.GetPushNotificationSubscriptionsAsync(userGroupId).ConfigureAwait(true);

        // All of the group's subscriptions are loaded and then filtered in memory; a non-null
        // Failed value marks a subscription as dead.
        return subscrrptions.Where(x => x.Failed == null).ToList();
      }
    }

    private string GetNotificationPayload(string title, string body, string tag)
    {
      // System.Text.Json keeps the anonymous property names exactly as written, so the JSON keys
      // are lower case. Both timestamps are Unix milliseconds from separate clock reads, so they
      // can differ slightly. renotify asks the browser to alert again when a notification with the
      // same tag replaces an earlier one.
      var message = new
      {
        notification = new
        {
          title = title,
          body = body,
          icon = "/icon.png",
          badge = "/badge.png",
          tag = tag,
          timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
          renotify = true,
          data = new
          {
            url = "/?source=notification", // url to open on click
            timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
          }
        }
      };

      return JsonSerializer.Serialize(message);
    }

    public async Task<VapidDetails> GetVapidDetails(int userGroupId)
    {

      // Goes through the same get-or-create path, so calling it can generate and persist new keys.
      return await GetOrCreateVapidKeys(userGroupId);
    }
  }
}
