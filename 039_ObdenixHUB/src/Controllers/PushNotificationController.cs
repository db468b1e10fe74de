/*
 * Exposes endpoints for browser push notifications: handing out the VAPID public key, and listing,
 * registering and removing subscriptions. Key lookup, listing and registration first resolve the
 * caller's user group from the session user ID. Keys and lists are kept per group, while each
 * stored subscription also records the user who created it. Removal, by ID or by endpoint, loads
 * the stored row first and compares its UserId with the session user before deleting. Request and
 * display shapes are nested classes whose JSON names are fixed by attributes.
 */
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;
using System;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Obdenix.HUB.Controllers
{
    public class PushNotificationController : BaseApiAuthController
    {
        
        /// <summary>
        /// Kept here as well as passed to the base constructor, so actions can read UserID
        /// directly.
        /// </summary>
        private readonly IAuthSessionService _authSessionService;
        private readonly IObdenixHUBDatabase _obdenixDatabase;
        private readonly IPushNotificationService _pushNotificationService;


        public PushNotificationController(IObdenixHUBDatabase obdenixDatabase,
            IAuthSessionService session,
            ISecurityService security,
            IPushNotificationService pushNotificationService)
            :base (session, security)
        {
            _authSessionService = session;
            _obdenixDatabase = obdenixDatabase;
            _pushNotificationService = pushNotificationService;
        }

        [HttpGet]
        public async Task<ResponseResult<string>> GetPushNotificationPublicKey()
        {
            // The VAPID details are looked up by group ID only, so the user's own ID plays no part
            // in choosing the key.
            var user = await _obdenixDatabase.Users.GetUserGroupAsync(_authSessionService.UserID).ConfigureAwait(false);
            var userGroupId = user.UserGroupId;
            var vapidDetails = await _pushNotificationService.GetVapidDetails(userGroupId);

            // Only the public half of the VAPID details leaves the server; the browser needs it to
            // create its push subscription.
            return new ResponseResult<string>(null, null, vapidDetails.PublicKey);
        }

        [HttpGet]
        public async Task<ResponseResult<PushSubscriberDisplay[]>> GetPushSubscriptions()
        {
            try
            {
                var user = await _obdenixDatabase.Users.GetUserGroupAsync(_authSessionService.UserID).ConfigureAwait(false);
                var userGroupId = user.UserGroupId;

                var pushNotificationSubscriptions = await _obdenixDatabase.PushNotificationSubscriptionsRepository.GetPushNotificationSubscriptionsAsync(userGroupId);
                // The Where keeps only rows whose UserGroupId matches, whatever the repository
                // returns for that group ID.
                var userGroupPushNotificationSubscriptions = pushNotificationSubscriptions.Where(x => x.UserGroupId == userGroupId).ToList();
                // Active is true only while Failed holds no value. The user name is read through
                // the User property; if that is null for any row, the exception is caught below
                // and the whole list comes back empty.
                var pushSubscriberDisplays = userGroupPushNotificationSubscriptions.Select(x => new PushSubscriberDisplay
                    {
                        User = x.User.UserName,
                        ID = x.PushNotificationSubscriptionID,
                        Registered = x.CreatedAt.ToString("dd/MM/yyyy"),
                        FallbackEmail = x.FallbackEmail,
                        Active = !x.Failed.HasValue,
                }).ToList();
                return new ResponseResult<PushSubscriberDisplay[]>(null, null, pushSubscriberDisplays.ToArray());
            }
            catch (Exception e)
            {
                // Any failure is written to the console, and the method falls through to an empty
                // array, which the client cannot tell apart from a group with no subscriptions.
                Console.WriteLine(e);
            }

            return new ResponseResult<PushSubscriberDisplay[]>(null, null, Array.Empty<PushSubscriberDisplay>());
        }

        [HttpPost]
        public async Task<ActionResult> SubscribeToPushNotifications([FromBody] PushSubscriber pushSubscriber)
        {
            // The group ID is taken at the time of subscribing and stored with the row alongside
            // the user ID.
            var user = await _obdenixDatabase.Users.GetUserGroupAsync(_authSessionService.UserID).ConfigureAwait(false);
            var userGroupId = user.UserGroupId;

            // The browser's endpoint, key and auth values are stored as sent, CreatedAt is in UTC,
            // and FallbackEmail starts as an empty string.
            var pushNotificationSubscription = new PushNotificationSubscription
            {
                Endpoint = pushSubscriber.Endpoint,
                Auth = pushSubscriber.Auth,
                Key = pushSubscriber.Key,
                UserGroupId = userGroupId,
                UserId = _authSessionService.UserID,
                CreatedAt = DateTime.UtcNow,
                FallbackEmail = string.Empty,
            };
            
            // A failed save returns 500, so the client does not take an unsaved registration
            // for a successful one.
            try
            {
                await _obdenixDatabase.PushNotificationSubscriptionsRepository.SavePushNotificationSubscriptionAsync(pushNotificationSubscription);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return StatusCode(500);
            }

            return Ok();
        }

        [HttpPost]
        public async Task<ActionResult> RemovePushNotificationSubscription([FromBody] RemovePushNotificationSubscriptionRequest pushNotificationSubscription)
        {
            var id = pushNotificationSubscription.Id;
            // The lookup must come first, because the ownership check needs the stored UserId; an
            // unknown ID gives 404 before any ownership test.
            var existingSubscription = await _obdenixDatabase.PushNotificationSubscriptionsRepository.GetPushNotificationSubscriptionAsync(id);

            if (existingSubscription == null)
            {
                return NotFound();
            }

            // only the user that created the subscription should be able to delete it.
            var isAllowed = _authSessionService.UserID == existingSubscription.UserId;

            if (!isAllowed)
            {
                // This returns 401 also when the caller is signed in but owns a different
                // subscription.
                return Unauthorized();
            }

            await _obdenixDatabase.PushNotificationSubscriptionsRepository.RemovePushNotificationSubscriptionAsync(id);

            return Ok();
        }

        [HttpPost]
        public async Task<ActionResult> RemovePushNotificationSubscriptionByEndpoint([FromBody] RemovePushNotificationSubscriptionByEndpointRequest pushNotificationSubscription)
        {
            var endpoint = pushNotificationSubscription.Endpoint;
            // Matching on the endpoint string lets a browser remove its own subscription without
            // knowing the database ID.
            var existingSubscription = await _obdenixDatabase.PushNotificationSubscriptionsRepository.GetPushNotificationSubscriptionByEndpointAsync(endpoint);

            if (existingSubscription == null)
            {
                return NotFound();
            }

            // only the user that created the subscription should be able to delete it.
            var isAllowed = _authSessionService.UserID == existingSubscription.UserId;

            if (!isAllowed)
            {
                return Unauthorized();
            }

            // Deletion still goes by the found row's ID, through the same repository call the
            // ID-based action uses.
            await _obdenixDatabase.PushNotificationSubscriptionsRepository.RemovePushNotificationSubscriptionAsync(existingSubscription.PushNotificationSubscriptionID);

            return Ok();
        }


        /// <summary>
        /// Body for removal by database ID, read from the JSON field "id".
        /// </summary>
        public class RemovePushNotificationSubscriptionRequest
        {
            [JsonPropertyName("id")]
            public int Id { get; set; }
        }

        public class RemovePushNotificationSubscriptionByEndpointRequest
        {
            [JsonPropertyName("endpoint")]
            public string Endpoint { get; set; }
        }


        /// <summary>
        /// Body sent when subscribing; the properties bind from the lowercase JSON keys endpoint,
        /// key and auth.
        /// </summary>
        public class PushSubscriber
        {
            [JsonPropertyName("endpoint")]
            public string Endpoint { get; set; }

            [JsonPropertyName("key")]
            public string Key { get; set; }

            [JsonPropertyName("auth")]
            public string Auth { get; set; }
        }

        /// <summary>
        /// Row returned by GetPushSubscriptions, where Registered holds the creation date already
        /// formatted as day/month/year text.
        /// </summary>
        public class PushSubscriberDisplay
        {
            [JsonPropertyName("id")]
            public int ID { get; set; }

            [JsonPropertyName("user")]
            public string User { get; set; }

            [JsonPropertyName("active")]
            public bool Active { get; set; }

            [JsonPropertyName("registered")]
            public string Registered { get; set; }

            [JsonPropertyName("fallbackEmail")]
            public string FallbackEmail { get; set; }
        }
    }
}
