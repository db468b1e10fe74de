/*
 * Sends a usage record for a package as JSON to a remote endpoint, but only when the user's
 * error-feedback setting is on. The public method builds the record from a user hash, the package
 * manifest ID, the dev flag and the package, and it swallows any exception. The private overload
 * checks the setting first, then posts through the shared HTTP client, and it logs failures
 * instead of throwing them.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Obdenix.Common.Helpers;
using Obdenix.Common.Network.Http;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers;

public static class UserFeedbackHelper
{
    private const string _FeedbackAddress = "https://feedback-functions.example/api/LogUserData?code=<function-key>";

    public static async Task SendFeedbackAsync(bool isDev, PackageInfo package)
    {
        try
        {
            await SendFeedbackAsync(new(GPTHelper.CreateUserHash(), package.Manifest.ID, isDev, package));
        }
        catch
        {
        }
    }

    private static async Task SendFeedbackAsync(UserFeedbackData feedback)
    {
        try
        {
            // If the setting cannot be read, the error is logged and the method treats feedback as
            // turned off, so nothing is sent.
            if (!SettingsHelper.ReadErrorFeedbackFlag())
            {
                return;
            }
        }
        catch (Exception e)
        {
            LogHelper.Error(ResourcesHelper.GetValue("ErrorFeedbackHelper_CouldNotReadErrorFeedbackFlag_0_", e.Message));
            return;
        }

        try
        {
            var request = new HttpRequestMessage(HttpMethod.Post, _FeedbackAddress);

            var stringContent = new StringContent(feedback.ToJson());
            stringContent.Headers.ContentType.MediaType = "application/json";

            request.Content = stringContent;
            // The response status is not checked, and only exceptions thrown while sending are
            // logged.
            await HttpClientSingleton.Instance.SendAsync(request).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            LogHelper.Error(ResourcesHelper.GetValue("ErrorFeedbackHelper_FeedbackCouldNotBeSent_0_", e.Message));
        }
    }
}
