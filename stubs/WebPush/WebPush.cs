// Stand-in for the WebPush (web-push-csharp) library, which no registry serves: only the members
// this code base calls. Sending (payload encryption, VAPID signing) hands on to Lib.Net.Http.WebPush;
// VAPID keys are made with System.Security.Cryptography (P-256, URL-safe base64 as the standard has it).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Lib.Net.Http.WebPush;
using Lib.Net.Http.WebPush.Authentication;
using LibSubscription = Lib.Net.Http.WebPush.PushSubscription;

namespace WebPush
{
    public class PushSubscription
    {
        public PushSubscription(string endpoint, string p256dh, string auth)
        {
            Endpoint = endpoint;
            P256DH = p256dh;
            Auth = auth;
        }

        public string Endpoint { get; set; }

        public string P256DH { get; set; }

        public string Auth { get; set; }
    }

    public class VapidDetails
    {
        public VapidDetails(string subject, string publicKey, string privateKey)
        {
            Subject = subject;
            PublicKey = publicKey;
            PrivateKey = privateKey;
        }

        public string Subject { get; set; }

        public string PublicKey { get; set; }

        public string PrivateKey { get; set; }
    }

    public static class VapidHelper
    {
        /// <summary>A new P-256 key pair: the public key as an uncompressed point, the private key as its scalar.</summary>
        public static VapidDetails GenerateVapidKeys()
        {
            using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var parameters = key.ExportParameters(true);
            var publicKey = new byte[65];
            publicKey[0] = 0x04;
            parameters.Q.X.CopyTo(publicKey, 1);
            parameters.Q.Y.CopyTo(publicKey, 33);
            return new VapidDetails(null, Base64UrlEncode(publicKey), Base64UrlEncode(parameters.D));
        }

        private static string Base64UrlEncode(byte[] bytes)
            => Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    public class WebPushException : Exception
    {
        public WebPushException(string message, HttpStatusCode statusCode, Exception innerException)
            : base(message, innerException)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; set; }
    }

    public class WebPushClient : IDisposable
    {
        private readonly HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// Sends the payload to the subscription's push service; options may carry "vapidDetails"
        /// (<see cref="VapidDetails"/>). A push service that refuses the message raises
        /// <see cref="WebPushException"/>.
        /// </summary>
        public async Task SendNotificationAsync(PushSubscription subscription, string payload = null, Dictionary<string, object> options = null)
        {
            var client = new PushServiceClient(_httpClient);
            if (options != null && options.TryGetValue("vapidDetails", out var value) && value is VapidDetails vapid)
            {
                client.DefaultAuthentication = new VapidAuthentication(vapid.PublicKey, vapid.PrivateKey) { Subject = vapid.Subject };
            }

            var target = new LibSubscription { Endpoint = subscription.Endpoint };
            target.SetKey(PushEncryptionKeyName.P256DH, subscription.P256DH);
            target.SetKey(PushEncryptionKeyName.Auth, subscription.Auth);

            try
            {
                await client.RequestPushMessageDeliveryAsync(target, new PushMessage(payload ?? string.Empty));
            }
            catch (PushServiceClientException ex)
            {
                throw new WebPushException("Received unexpected response code: " + (int)ex.StatusCode, ex.StatusCode, ex);
            }
        }

        public void Dispose() => _httpClient.Dispose();
    }
}
