using System.Reflection;
using CefSharp;
using Obdenix.Designer.Controls;
using Obdenix.Runtime.Controls;
using Xunit;

namespace Obdenix.Designer.Tests;

/// <summary>
/// The sign-in prompt of a web view in the Designer's preview
/// (WebViewCefItemRequestHandler.GetAuthCredentials) with Basic credentials, for a view showing a
/// page of one host.
/// </summary>
public class WebViewRequestHandlerTests
{
    private sealed class Handler() : WebViewCefItemRequestHandler(new Obdenix.Designer.Controls.WebViewAuthentication(WebViewAuthenticationType.BasicAuth) { Username = "user", Password = "secret" })
    {
        public bool Ask(IWebBrowser view, bool isProxy, string host, IAuthCallback callback) => GetAuthCredentials(view, null!, "https://" + host + "/", isProxy, host, 443, "realm", "basic", callback);
    }

    private sealed class Callback : IAuthCallback
    {
        public string? Answer { get; private set; }
        public void Continue(string username, string password) => Answer = username + ":" + password;
        public void Cancel() => Answer = "cancelled";
        public void Dispose() { }
    }

    public class View : DispatchProxy
    {
        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) => targetMethod?.Name == "get_Address" ? "https://intranet.example.test/page" : null;
    }

    [Fact]
    public void Credentials_go_only_to_the_host_the_view_shows_and_never_to_a_proxy()
    {
        var view = DispatchProxy.Create<IWebBrowser, View>();
        string? Answer(bool isProxy, string host)
        {
            var callback = new Callback();
            new Handler().Ask(view, isProxy, host, callback);
            return callback.Answer;
        }

        Assert.Equal("user:secret", Answer(false, "intranet.example.test"));
        Assert.Equal("cancelled", Answer(false, "other.example.test"));
        Assert.Equal("cancelled", Answer(true, "intranet.example.test"));
    }
}
