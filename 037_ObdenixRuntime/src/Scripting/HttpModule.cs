/*
 * Exposes an `http` table to MoonSharp Lua scripts for GET, DELETE, POST, PUT and PATCH requests,
 * plus a helper that builds Basic authorization header values. Each request function reads its Lua
 * arguments, may resolve a `UrlResourceConnection` (passed in by C# callers or looked up by a
 * connection id string), and builds an `HttpClient` for it. It adds headers from a Lua table and
 * blocks on the async call until the response arrives. Status code and body, or an error message,
 * are stored in an `HttpResult`. That result is returned to Lua and is also passed to an optional
 * Lua callback.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.REPL;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;
using Obdenix.Runtime.Helpers;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace Obdenix.Runtime.Scripting
{
  [MoonSharpModule(Namespace = "http")]
  public class HttpModule
  {
    public static void MoonSharpInit(Table globalTable, Table ioTable)
    {
    }

    /// <summary>
    /// Throws a Lua error unless exactly two string arguments are given. ASCII encoding turns any
    /// non-ASCII character into '?'. For example, user "a" and pass "b" give "a:b", base64 "YTpi",
    /// so the result is "Basic YTpi".
    /// </summary>
    [MoonSharpModuleMethod(Name = "createbasicauth")]
    public static DynValue CreateBasicAuth(ScriptExecutionContext executionContext, CallbackArguments args)
    {
      if (args.Count != 2)
      {
        throw new ScriptRuntimeException("Wrong number of arguments to 'createbasicauth'");
      }

      string user = args.AsType(0, "createbasicauth", DataType.String, false).String;
      string pass = args.AsType(1, "createbasicauth", DataType.String, false).String;
      var bytes = System.Text.Encoding.ASCII.GetBytes(user + ":" + pass);
      string base64 = Convert.ToBase64String(bytes);
      return DynValue.NewString("Basic " + base64);
    }

    /// <summary>
    /// Lua call shape: `http.get(url, headers?, callbackOrConnectionId?)`, which returns an
    /// `HttpResult` userdata.
    /// </summary>
    [MoonSharpModuleMethod(Name = "get")]
    public static DynValue Get(ScriptExecutionContext executionContext, CallbackArguments args)
    {
      return GetOrDelete(executionContext, HttpMethod.Get, args);
    }

    [MoonSharpModuleMethod(Name = "delete")]
    public static DynValue Delete(ScriptExecutionContext executionContext, CallbackArguments args)
    {
      return GetOrDelete(executionContext, HttpMethod.Delete, args);
    }

    /// <summary>
    /// Overload for C# callers that already hold a connection. The url argument is then a path
    /// appended to the connection host, and a connection id string in the third argument is
    /// ignored.
    /// </summary>
    public static DynValue GetOrDelete(ScriptExecutionContext executionContext, HttpMethod method, CallbackArguments args, UrlResourceConnection connection) => 
      InternalGetOrDelete(executionContext, method, args, connection);

    public static DynValue GetOrDelete(ScriptExecutionContext executionContext, HttpMethod method, CallbackArguments args) =>
      InternalGetOrDelete(executionContext, method, args, null);

    /// <summary>
    /// Shared body of get and delete. Any method other than GET is named "delete" in messages and
    /// is sent with `DeleteAsync`.
    /// </summary>
    private static DynValue InternalGetOrDelete(ScriptExecutionContext executionContext, HttpMethod method, CallbackArguments args, UrlResourceConnection connection)
    {
      HttpResult httpResult = new HttpResult();
      Closure luaFunc = null;
      // The try block also covers the argument checks below, so a bad argument becomes an error
      // stored in the `HttpResult` rather than a Lua error.
      try
      {
        string methodName = method == HttpMethod.Get ? "get" : "delete";
        if (args.Count == 0)
        {
          throw new ScriptRuntimeException("Wrong number of arguments to '" + methodName + "'");
        }

        string url = args.AsType(0, methodName, DataType.String, false).String;
        Table table = null;

        if (args.Count > 1)
        {
          var tableFromArg = args.RawGet(1, true);
          if (tableFromArg.Type == DataType.Table)
          {
            table = tableFromArg.Table;
          }
          else if (tableFromArg.Type != DataType.Nil)
          {
            throw new ScriptRuntimeException("Bad argument for header in " + methodName + " method.");
          }
        }

        // The third slot takes either a callback function or a connection id string, so a Lua
        // script cannot pass both.
        if (args.Count > 2)
        {
          var arg2 = args.RawGet(2, true);
          if (arg2.Type == DataType.Function)
          {
            luaFunc = arg2.Function;
          }
          else if (arg2.Type == DataType.String) //connection-id
          {
            connection = GetUrlResourceConnectionFromString(connection, arg2.String);
          }
          else if (arg2.Type != DataType.Nil)
          {
            throw new ScriptRuntimeException("Bad argument for callback function in " + methodName + " method.");
          }
        }

        if (connection != null)
        {
          // Plain concatenation with no separator, so Host "base" and url "/items" give
          // "base/items".
          url = connection.Host + url;
        }
        // Without a connection a plain client is used that decompresses gzip and deflate.
        // Otherwise the client comes from the connection's authentication type.
        var client = connection == null ? new HttpClient(new HttpClientHandler() { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate}) : GetClientWithAuthenticationAsync(connection, url).ConfigureAwait(false).GetAwaiter().GetResult();
        // The OAuth query is appended only after the client is built, so
        // `GetClientWithAuthenticationAsync` receives the url without token parameters.
        url = AddCustomOAuthQuery(connection, url);
        if (table != null)
        {
          // Headers are expected as a list of tables such as `{ name = "Accept", value =
          // "text/plain" }`, with the keys matched case-insensitively. Entries that are not
          // tables, or that lack a name or a value, are skipped, and values pass through
          // `CastToString`.
          foreach (var pair in table.Pairs)
          {
            if (pair.Value.Type == DataType.Table)
            {
              string name = null;
              string value = null;
              foreach (var item in pair.Value.Table.Pairs)
              {
                if (item.Key.String.Equals("name", StringComparison.OrdinalIgnoreCase))
                {
                  name = item.Value.CastToString();
                }
                else if (item.Key.String.Equals("value", StringComparison.OrdinalIgnoreCase))
                {
                  value = item.Value.CastToString();
                }
              }

              // Content-Type is dropped here because a GET or DELETE sends no body to carry it.
              if(name != null && value != null && !name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
              {
                client.DefaultRequestHeaders.Add(name, value);
              }
            }
          }
        }

        // `GetAwaiter().GetResult()` blocks the script thread and rethrows the original exception
        // rather than an `AggregateException`.
        HttpResponseMessage response = method == HttpMethod.Get ? client.GetAsync(url).ConfigureAwait(false).GetAwaiter().GetResult() : client.DeleteAsync(url).ConfigureAwait(false).GetAwaiter().GetResult();
        if (response != null)
        {
          // `HttpClient` does not throw on error status codes, so a 404 or 500 also goes through
          // `SetSuccess` with its numeric status and body.
          using (response)
          using (var content = response.Content)
            httpResult.SetSuccess((int)response.StatusCode, content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult());
        }
        client.Dispose();
      }
      catch (Exception ex)
      {
        // Keeps only the innermost exception message, as chosen by
        // `ExceptionExtensions.GetMostInnerMessage`.
        httpResult.SetError(ExceptionExtensions.GetMostInnerMessage(ex));
      }
      // The callback runs after the request has finished, success or error, and receives the same
      // `HttpResult` object that is returned.
      if (luaFunc != null)
      {
        DynValue[] callbackArgs = new DynValue[]
        {
          UserData.Create(httpResult)
        };
        try
        {
          // The callback is resumed once in a new coroutine of the owning script. Exceptions it
          // throws are logged and do not reach the caller.
          executionContext.OwnerScript.CreateCoroutine(luaFunc).Coroutine.Resume(callbackArgs);
        }
        catch (Exception ex)
        {
          Log.Error(ex, "Error in HTTP result callback function.");
        }
      }
      return UserData.Create(httpResult);
    }
    public static DynValue PostOrPutOrPatch(ScriptExecutionContext executionContext, HttpMethod method, CallbackArguments args, UrlResourceConnection connection) => 
      InternalPostOrPutOrPatch(executionContext, method, args, connection);

    public static DynValue PostOrPutOrPatch(ScriptExecutionContext executionContext, HttpMethod method, CallbackArguments args) =>
      InternalPostOrPutOrPatch(executionContext, method, args, null);

    [MoonSharpModuleMethod(Name = "post")]
    public static DynValue Post(ScriptExecutionContext executionContext, CallbackArguments args)
    {
      return PostOrPutOrPatch(executionContext, HttpMethod.Post, args);
    }

    [MoonSharpModuleMethod(Name = "put")]
    public static DynValue Put(ScriptExecutionContext executionContext, CallbackArguments args)
    {
      return PostOrPutOrPatch(executionContext, HttpMethod.Put, args);
    }

    [MoonSharpModuleMethod(Name = "patch")]
    public static DynValue Patch(ScriptExecutionContext executionContext, CallbackArguments args)
    {
      return PostOrPutOrPatch(executionContext, new HttpMethod("PATCH"), args);
    }

    /// <summary>
    /// Same flow as `InternalGetOrDelete`, but with a body argument. Lua shape: `http.post(url,
    /// headers?, content?, callbackOrConnectionId?)`.
    /// </summary>
    static DynValue InternalPostOrPutOrPatch(ScriptExecutionContext executionContext, HttpMethod method, CallbackArguments args, UrlResourceConnection connection)
    {
      HttpResult httpResult = new HttpResult();
      Closure luaFunc = null;
      try
      {
        // Any method other than POST or PUT is named "patch" in messages.
        string methodName = method == HttpMethod.Post ? "post" : method == HttpMethod.Put ? "put" : "patch";
        if (args.Count == 0)
        {
          throw new ScriptRuntimeException("Wrong number of arguments in " + methodName + " method.");
        }

        string url = args.AsType(0, methodName, DataType.String, false).String;
        Table table = null;
        string content = null;

        if (args.Count > 1)
        {
          var tableFromArg = args.RawGet(1, true);
          if (tableFromArg.Type == DataType.Table)
          {
            table = tableFromArg.Table;
          }
          else if (tableFromArg.Type != DataType.Nil)
          {
            throw new ScriptRuntimeException("Bad argument for header in " + methodName + " method.");
          }
        }

        if (args.Count > 2)
        {
          var contentArg = args.RawGet(2, true);
          if (contentArg.Type == DataType.String)
          {
            content = contentArg.String;
          }
          else if (contentArg.Type != DataType.Nil)
          {
            throw new ScriptRuntimeException("Bad argument for content in " + methodName + " method.");
          }
        }

        // The fourth slot is either the callback or a connection id string, matching the third
        // slot of get and delete.
        if (args.Count > 3)
        {
          var arg3 = args.RawGet(3, true);
          if (arg3.Type == DataType.Function)
          {
            luaFunc = arg3.Function;
          }
          else if (arg3.Type == DataType.String)
          {
            connection = GetUrlResourceConnectionFromString(connection, arg3.String);
          }
          else if (arg3.Type != DataType.Nil)
          {
            throw new ScriptRuntimeException("Bad argument for callback function in " + methodName + " method.");
          }
        }

        if (connection != null)
        {
          url = connection.Host + url;
        }
        var client = connection == null ? new HttpClient(new HttpClientHandler() { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate }) : GetClientWithAuthenticationAsync(connection, url).ConfigureAwait(false).GetAwaiter().GetResult();
        url = AddCustomOAuthQuery(connection, url);
        // A nil content still sends an empty body. `StringContent` defaults to text/plain with
        // utf-8 charset unless a Content-Type header entry replaces it.
        StringContent contentToSend = new StringContent(content ?? string.Empty);
        if (table != null)
        {
          foreach (var pair in table.Pairs)
          {
            if (pair.Value.Type == DataType.Table)
            {
              string name = null;
              string value = null;
              foreach (var item in pair.Value.Table.Pairs)
              {
                if (item.Key.String.Equals("name", StringComparison.OrdinalIgnoreCase))
                {
                  name = item.Value.CastToString();
                }
                else if (item.Key.String.Equals("value", StringComparison.OrdinalIgnoreCase))
                {
                  value = item.Value.CastToString();
                }
              }

              if (name != null && value != null)
              {
                // Content-Type belongs to the content headers, not the client's request headers,
                // so it is set on the body; the value is parsed, so parameters such as charset
                // are kept.
                if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                  contentToSend.Headers.ContentType = MediaTypeHeaderValue.Parse(value);
                }
                else
                {
                  client.DefaultRequestHeaders.Add(name, value);
                }
              }
            }
          }
        }

        // PATCH is matched by its Method string, because `Patch` builds a new `HttpMethod`
        // instance on each call. If no branch matches, response stays null and only the default
        // `HttpResult` is returned.
        HttpResponseMessage response = null;
        if (method == HttpMethod.Post)
        {
          response = client.PostAsync(url, contentToSend).ConfigureAwait(false).GetAwaiter().GetResult();
        }
        else if (method == HttpMethod.Put)
        {
          response = client.PutAsync(url, contentToSend).ConfigureAwait(false).GetAwaiter().GetResult();
        }
        else if (method.Method == "PATCH")
        {
          response = client.PatchAsync(url, contentToSend).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        if (response != null)
        {
          using (response)
          using (HttpContent responseContent = response.Content)
            httpResult.SetSuccess((int)response.StatusCode, responseContent.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult());
        }
        client.Dispose();
      }
      catch (Exception ex)
      {
        httpResult.SetError(ExceptionExtensions.GetMostInnerMessage(ex));
      }
      if (luaFunc != null)
      {
        DynValue[] callbackArgs = new DynValue[]
        {
          UserData.Create(httpResult)
        };
        try
        {
          executionContext.OwnerScript.CreateCoroutine(luaFunc).Coroutine.Resume(callbackArgs);
        }
        catch (Exception ex)
        {
          Log.Error(ex, "Error in HTTP result callback function.");
        }
      }
      return UserData.Create(httpResult);
    }

    /// <summary>
    /// path is the full url, already combined with the connection host by the caller.
    /// </summary>
    static async Task<HttpClient> GetClientWithAuthenticationAsync(UrlResourceConnection connection, string path)
    {
      string url = path;

      HttpClient client = null;
      // The type of `connection.Authentication` picks the branch. A `WebAuthAbas` client comes
      // entirely from `AuthHelper`; the other branches apply the connection's certificate policy
      // to their own handler.
      WebAuthAbas abas = connection.Authentication as WebAuthAbas;
      if (abas != null)
      {
        client = await AuthHelper.GetAbasAuthenticatedHttpClientAsync(new Uri(url), abas.UserName, abas.Password);
      }
      else
      {
        WebAuthOAuth oAuth = connection.Authentication as WebAuthOAuth;
        if (oAuth != null)
        {
          // An invalid or missing access token is refreshed first, and `oAuth.Update` receives the
          // new values before the header is built from `TokenType` and `AccessToken`.
          if(!oAuth.AccessTokenNotNullAndValid())
          {
            OAuthHelper oAuthHelper = new OAuthHelper();
            var newAuth = await oAuthHelper.RefreshOAuthToken(oAuth);
            if (newAuth != null)
            {
              oAuth.Update(newAuth);
            }
            else
            {
              // Returns no client when the refresh yields nothing.
              return null;
            }
          }
          HttpClientHandler handler = new HttpClientHandler() { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate };
          connection.ApplyCertificatePolicy(handler);
          client = new HttpClient(handler);
          // For the custom grant type the token travels in the query string, which the callers
          // append to the url they send (AddCustomOAuthQuery).
          if (oAuth.ServerInformation.GrantType != (int)OAuthServerInformation.GrantTypes.OAuth1)
          {
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(oAuth.TokenType, oAuth.AccessToken);
          }
        }
        else
        {
          // Any other authentication type gets an Authorization header only if it is a
          // `HeaderBasedWebAuth`. Otherwise requests go out without credentials.
          HttpClientHandler handler = new HttpClientHandler() { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate };
          connection.ApplyCertificatePolicy(handler);
          client = new HttpClient(handler);
          HeaderBasedWebAuth basedWebAuth = connection.Authentication as HeaderBasedWebAuth;
          if (basedWebAuth != null)
          {
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(basedWebAuth.Scheme, basedWebAuth.Parameter);
          }
        }
      }
      return client;
    }

    /// <summary>
    /// Leaves the url unchanged unless the connection uses OAuth with the OAuth1 grant type.
    /// </summary>
    private static string AddCustomOAuthQuery(UrlResourceConnection connection, string url)
    {
      WebAuthOAuth oAuth = connection?.Authentication as WebAuthOAuth;
      if (oAuth == null || oAuth.ServerInformation.GrantType != (int)OAuthServerInformation.GrantTypes.OAuth1)
      {
        return url;
      }
      // A url that already has a query gets '&', otherwise '?'. For example, "/items?x=1" becomes
      // "/items?x=1&oauth_consumer_key=…&oauth_token=…".
      return url + (url.Contains("?") ? "&" : "?") + "oauth_consumer_key=" + oAuth.ServerInformation.ClientId + "&oauth_token=" + oAuth.AccessToken;
    }

    static UrlResourceConnection GetUrlResourceConnectionFromString(UrlResourceConnection connection, string conID)
    {
      // The lookup runs only when no connection was supplied and the id is non-empty. Otherwise
      // the given connection, possibly null, is returned unchanged.
      if (connection == null && conID.IsNotNullOrEmpty())
      {
        // Access to the connection collection is checked before it is read.
        RuntimeApplication.Current.CheckAccess(RA.ConnectionCollection);

        // A connection whose id matches but which is not a `UrlResourceConnection` becomes null
        // through the `as` cast, and so produces the same "does not exists" error.
        var findConnection = RuntimeApplication.Current.ConnectionCollection.FirstOrDefault(c => c.Id == conID) as UrlResourceConnection;
        if (findConnection != null)
        {
          return findConnection;
        }
        throw new ScriptRuntimeException("Bad argument for callback function, connection with ID " + conID + " does not exists.");
      }
      return connection;
    }
  }
}
