/*
 * Answers requests that arrive through a message broker listener connected to a cloud hub, by
 * routing each one to a controller method found through reflection. On its first successful run,
 * StartServerAsync builds a small service provider and scans the executing assembly for marked
 * controllers and methods. It then creates the listener with three delegates: one for the box
 * cloud ID, one for the hub queue URL and one for the message handler. HandleReceivedMessage looks
 * up the method named by the ActionName property and, when required, authenticates the sender from
 * the Authentication property and checks roles. It fills arguments by parameter type and
 * serializes the result to JSON under a size cap, with an optional follow-up action. All state is
 * held in static fields shared by every call.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.Common.AzureServiceBus.Models;
using Obdenix.WebServer.Authentication;
using Obdenix.WebServer.Helpers;
using Obdenix.WebServer.Services.MessageBrokerService.Attributes;
using Obdenix.WebServer.Services.UserManagement;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Swashbuckle.AspNetCore.Annotations;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Newtonsoft.Json.Schema;

namespace Obdenix.WebServer.Services.MessageBrokerService
{
    public static class MessageBrokerService
    {
        /// <summary>
        /// Built once by ConfigureServices and passed to each controller's constructor, so
        /// controllers share these singleton services.
        /// </summary>
        private static IServiceProvider _serviceProvider;

        #region Server 
        /// <summary>
        /// Listener to start listen requests from the hub
        /// </summary>
        private static MessageBrokerListener _hubCommunicationServer;

        /// <summary>
        /// Indicate if the service has been started already 
        /// </summary>
        private static bool _isInitialized;

        /// <summary>
        /// Start listening requests from hub service 
        /// </summary>
        public static async Task StartServerAsync()
        {
            // Any failure during setup is logged here and not rethrown. _isInitialized is set only
            // after setup completes, so a later call tries the setup again.
            try
            {
                if (EnvironmentService.GetCloudConnectionState())
                {
                    // Setup runs once per process. Later calls skip straight to restarting the
                    // listener created here.
                    if (!_isInitialized)
                    {
                        // If hub url is empty set the default url as a production server
                        if (EnvironmentService.GetCloudHubUrlInfo() == null)
                            EnvironmentService.SetCloudHubUrlInfo("https://hub.obdenix.example;true");

                        // Must run before ExtractControllersMethods, because controller instances
                        // are constructed with this provider.
                        _serviceProvider = ConfigureServices();

                        ExtractControllersMethods();

                        // The listener receives delegates rather than values, so the cloud ID and
                        // hub URL are read from EnvironmentService whenever the listener asks for
                        // them.
                        _hubCommunicationServer = new MessageBrokerListener(GetObdenixBoxCloudID, GetCloudHubUrl, HandleReceivedMessage);

                        _isInitialized = true;
                    }
                    // Stopping before starting means every call, including repeated ones, stops
                    // the single listener created on first setup and then starts it again.
                    await _hubCommunicationServer.StopAsync();
                    _hubCommunicationServer.StartAsync();
                    return;
                }
                else
                {
                    // With the cloud connection disabled, nothing is set up and no listener is
                    // created, so StopServerAsync has nothing to stop.
                    Log.Info("The message broker service has not been started, as the cloud connection is disabled.");
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Message broker service could not started");
            }
        }

        /// <summary>
        /// Fills _actionMethods with one entry per controller instance, mapping lowercase action
        /// keys to method metadata that HandleReceivedMessage uses for lookup and invocation.
        /// </summary>
        private static void ExtractControllersMethods()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var actionControllerType = typeof(ActionControllerAttribute);

            foreach (var type in assembly.GetTypes())
            {
                // The inherit flag is true, so a class also counts as a controller when it gets
                // ActionControllerAttribute from a base class.
                var isActionControllerType = type.GetCustomAttributes(actionControllerType, true).Length > 0;

                if (isActionControllerType)
                {
                    // The controller type needs a public constructor that takes the service
                    // provider. Without one, CreateInstance throws, and StartServerAsync logs the
                    // failure.
                    var controller = Activator.CreateInstance(type, _serviceProvider);
                    var isAuthorize = type.GetCustomAttributes(typeof(AuthorizeAttribute), false).FirstOrDefault() != null;

                    // GetMethods with no binding flags returns public methods only, so a
                    // non-public method marked with ControllerMethodAttribute is never registered.
                    var methodsProp = type.GetMethods()
                                .Where(prop => Attribute.IsDefined(prop, typeof(ControllerMethodAttribute)))
                                .ToList();
                    var methods = new Dictionary<string, ActionMethodInfo>();

                    foreach (var method in methodsProp)
                    {
                        var methodParamInfo = method.GetCustomAttributes(typeof(ControllerMethodAttribute), false)[0] as ControllerMethodAttribute;
                        var roles = method.GetCustomAttributes(typeof(AuthorizeAttribute), false).FirstOrDefault() as AuthorizeAttribute;
                        var apiVersion = method.GetCustomAttributes(typeof(ApiVersionAttribute), false).FirstOrDefault() as ApiVersionAttribute;

                        // The key is the action name followed directly by the version, with no
                        // separator. For example, name "GetData" and version "V2" give
                        // "getdatav2", which is the exact ActionName a caller must send, in any
                        // letter case.
                        var methodKey = methodParamInfo.ActionName + methodParamInfo.ActionVersion;

                        // Dictionary.Add throws if two methods in one controller produce the same
                        // key. The method's AuthorizeAttribute roles are kept as a single string
                        // for AuthorizeAsync.
                        methods.Add(methodKey.ToLowerInvariant(), new ActionMethodInfo(method, true, roles?.Roles));
                    }
                    // The controller instance itself is the key, so the same instance receives
                    // every later call to its methods.
                    _actionMethods.Add(controller, methods);
                }
            }
        }

        /// <summary>
        /// Try to stop server
        /// </summary>
        public static async Task StopServerAsync()
        {
            // Safe to call before StartServerAsync has created the listener, in which case it does
            // nothing.
            if (_hubCommunicationServer != null)
                await _hubCommunicationServer.StopAsync();
        }

        // Get the PB box cloud ID
        public static Task<string> GetObdenixBoxCloudID()
        {
            // Wrapped in a completed task because the listener expects asynchronous delegates,
            // although the value is read synchronously.
            return Task.FromResult(EnvironmentService.GetObdenixBoxCloudId(false));
        }

#pragma warning restore CS4014

        // Get the cloud hub url
        public static Task<string> GetCloudHubUrl()
        {
            // The stored hub info holds fields separated by ';', and only the first field is used.
            // For example, "X;true" gives "X", and the path below is appended to it.
            var cloudHubInfo = EnvironmentService.GetCloudHubUrlInfo().Split(';')[0];
            var hubUrl = cloudHubInfo + "/api/BoxCloudCommunication/GetQueueConnection";
            return Task.FromResult(hubUrl);
        }

        //HandleReceivedMessage to get some action
        /// <summary>
        /// Central dispatcher that validates user's credentials, ensures the user has the right to process the action, and invokes the requested action
        /// </summary>
        public static async Task<(string responseMessage, Func<Task> followUpAction)> HandleReceivedMessage(string messageBody, IReadOnlyDictionary<string, object> properties, CancellationToken cancellationToken)
        {
            // The same response object is filled in by each early-exit branch. It is replaced by
            // the controller's result when a method runs.
            var messageBrokerResponse = new MessageBrokerResponse();
            Func<Task> followUpAction = null;
            try
            {
                var actionMethodFound = false;
                // Without ActionName there is nothing to route, so the request is answered with
                // 400 and no method runs.
                if (!properties.TryGetValue("ActionName", out var actionName))
                {
                    messageBrokerResponse.HasError = true;
                    messageBrokerResponse.StatusCode = 400;
                    messageBrokerResponse.ErrorMessage = "There is no action name in the request";
                    return MessageResponse(messageBrokerResponse);
                }

                LogVerbose($"MessageBrokerService: The action with name '{actionName}' has started to process.");

                // A non-string ActionName throws InvalidCastException here, and the outer catch
                // turns that into a 500 response.
                var actionNameToLower = ((string)actionName).ToLowerInvariant();

                // Controllers are searched in the dictionary's order, and the loop stops at the
                // first controller that has the key. Later controllers with the same key are never
                // reached.
                foreach (var (controller, methods) in _actionMethods)
                {
                    if(methods.TryGetValue(actionNameToLower, out var actionMethod))
                    {
                        actionMethodFound = true;
                        // When the method needs no authorization, this stays default, so any User
                        // or Role parameter receives null.
                        var authInfo = default((User User, Role Role, string ErrorMessage));
                        if (actionMethod.Authorize)
                        {
                            authInfo = await AuthenticateUserAsync(properties);

                            // A 401 is returned only when both user and role are missing. A result
                            // that carries an error message together with a user or role still
                            // goes on to authorization.
                            if (authInfo.User == null && authInfo.Role == null)
                            {
                                messageBrokerResponse.HasError = true;
                                messageBrokerResponse.StatusCode = 401;
                                messageBrokerResponse.ErrorMessage = authInfo.ErrorMessage;
                                return MessageResponse(messageBrokerResponse);
                            }
                            if (!await AuthorizeAsync(authInfo.User, authInfo.Role, actionMethod.Roles))
                            {
                                messageBrokerResponse.HasError = true;
                                messageBrokerResponse.StatusCode = 403;
                                messageBrokerResponse.ErrorMessage = "403 Forbidden: You don't have permission to access the requested resource.";
                                return MessageResponse(messageBrokerResponse);
                            }
                        }
                        var methodParamsInfo = new List<object>();

                        // Arguments are matched by declared type, not by name. User, Role and
                        // CancellationToken are injected, and every other parameter receives the
                        // message body parsed as Dictionary<string, object>.
                        foreach (var paramType in actionMethod.Parameters.Select(parameter => parameter.ParameterType))
                        {
                            if (paramType == typeof(User))
                                methodParamsInfo.Add(authInfo.User);
                            else if (paramType == typeof(Role))
                                methodParamsInfo.Add(authInfo.Role);
                            else if (paramType == typeof(CancellationToken))
                                methodParamsInfo.Add(cancellationToken);
                            else
                            {
                                try
                                {
                                    // The body is parsed again for each such parameter, so each
                                    // one gets its own dictionary.
                                    var requestMessage = JsonConvert.DeserializeObject<Dictionary<string, object>>(messageBody);
                                    methodParamsInfo.Add(requestMessage);
                                }
                                catch
                                {
                                    messageBrokerResponse.HasError = true;
                                    messageBrokerResponse.StatusCode = 400;
                                    messageBrokerResponse.ErrorMessage = "Invalid request message, please provide Dictionary<string, object> object type for the message body.";
                                    return MessageResponse(messageBrokerResponse);
                                }
                            }
                        }
                        // MethodInfo.Invoke accepts null arguments for a method without
                        // parameters.
                        var methodParamsInfoArr = actionMethod.HasParameters ? methodParamsInfo.ToArray() : null;

                        // Two return shapes are accepted. A tuple with a follow-up action, awaited
                        // or not, sets both values; anything else is cast to MessageBrokerResponse
                        // or Task<MessageBrokerResponse>, and a different return type fails the
                        // cast and ends in the 500 branch.
                        if (actionMethod.MethodInfo.ReturnType == typeof((MessageBrokerResponse, Func<Task>))
                            || actionMethod.MethodInfo.ReturnType == typeof(Task<(MessageBrokerResponse, Func<Task>)>))
                        {
                            // IsAwaitable decides whether the invoke result is treated as a task.
                            // It must agree with the return type, or the cast below throws.
                            if (actionMethod.IsAwaitable)
                            {
                                (messageBrokerResponse, followUpAction) = await (Task<(MessageBrokerResponse, Func<Task>)>)actionMethod.MethodInfo.Invoke(controller, methodParamsInfoArr);
                            }
                            else
                            {
                                (messageBrokerResponse, followUpAction) = ((MessageBrokerResponse, Func<Task>))actionMethod.MethodInfo.Invoke(controller, methodParamsInfoArr);
                            }
                        }
                        else
                        {
                            if (actionMethod.IsAwaitable)
                            {
                                messageBrokerResponse = await (Task<MessageBrokerResponse>)actionMethod.MethodInfo.Invoke(controller, methodParamsInfoArr);
                            }
                            else
                            {
                                messageBrokerResponse = (MessageBrokerResponse)actionMethod.MethodInfo.Invoke(controller, methodParamsInfoArr);
                            }
                        }

                        // Stops after the first matching method, so the 404 check below sees the
                        // flag set.
                        break;
                    }

                }
                // Reached with the flag still false only when no controller registered the
                // lowercased key.
                if (!actionMethodFound)
                {
                    var errorMessage = "Action method with name: " + actionName + " has not been found.";

                    Log.Warning(errorMessage);

                    messageBrokerResponse.HasError = true;
                    messageBrokerResponse.StatusCode = 404;
                    messageBrokerResponse.ErrorMessage = errorMessage;
                }
            }
            catch (Exception e)
            {

                // Exceptions thrown synchronously by MethodInfo.Invoke arrive wrapped in
                // TargetInvocationException, so e.Message is then the wrapper's text. Exceptions
                // from an awaited task arrive unwrapped.
                Log.Error(e, "HandleReceivedMessage method failed");

                messageBrokerResponse.HasError = true;
                messageBrokerResponse.StatusCode = 500;
                messageBrokerResponse.ErrorMessage = e.Message;
            }

            // Only this final return passes the follow-up action on. Every early error return
            // sends the response alone.
            return MessageResponse(messageBrokerResponse, followUpAction);
        }

        #region Authentication

        /// <summary>
        /// Tries three credential forms in order, all read from the Authentication property: a hub
        /// AccessToken, a DeviceUserAccessToken, and basic credentials. It returns a user, a role
        /// or both, or an error message when neither can be found.
        /// </summary>
        private static async Task<(User User, Role Role, string ErrorMessage)> AuthenticateUserAsync(IReadOnlyDictionary<string, object> properties)
        {
            try
            {
                // validate cloud authentication by jwt
                if (properties.TryGetValue("Authentication", out var objAccessToken))
                {
                    JObject authObj = null;
                    try
                    {
                        // Parse failures are swallowed, so a value that is not JSON falls through
                        // to the later checks with authObj null.
                        authObj = JsonConvert.DeserializeObject<JObject>(objAccessToken.ToString());
                    }
                    catch { }

                    // validate jwt token
                    if (authObj?["AccessToken"] != null)
                    {
                        var accessToken = authObj["AccessToken"]?.ToString();
                        var permissions = authObj["Permissions"];

                        // The signature check comes before any claims are read. Its first item is
                        // later passed to GetBoxPermissionAsync when the token is not marked as
                        // trusted.
                        var tokenValidateInfo = await TokenAuthenticationService.ValidateTokenSignatureAndGetHubUrlAsync(accessToken);
                        if (!tokenValidateInfo.Result)
                        {
                            return (null, null, "Token is not valid");
                        }

                        var tokenHandler = new JwtSecurityTokenHandler();
                        // ReadToken only decodes the token, which is why it runs after the
                        // signature check.
                        var jwtToken = tokenHandler.ReadToken(accessToken) as JwtSecurityToken;

                        // The permissions given with the message only narrow a full-access token; for any other
                        // token the data is taken from the hub, as the sender can write the message's permissions.
                        var trustedHub = jwtToken?.Claims.FirstOrDefault(claim => claim.Type == "HubFullAccessTrusted")?.Value;
                        // Each permission flag that is missing or null becomes false, so a
                        // permissions object that names only ReadData grants reading alone.
                        if (trustedHub?.Equals("True", StringComparison.CurrentCultureIgnoreCase) == true && permissions is JObject permissionsObj && permissionsObj.HasValues)
                        {
                            return (null, new Role()
                            {
                                CanManageUsers = (bool?)permissionsObj["ManageUsers"] ?? false,
                                CanManageLogs = (bool?)permissionsObj["ManageLogs"] ?? false,
                                CanManageVisualizations = (bool?)permissionsObj["ManageApplications"] ?? false,
                                CanReadData = (bool?)permissionsObj["ReadData"] ?? false,
                                CanWriteData = (bool?)permissionsObj["WriteData"] ?? false,
                                CanSetProperties = (bool?)permissionsObj["SetProperties"] ?? false,
                                CanSetResources = (bool?)permissionsObj["SetResources"] ?? false,
                                CanTakeScreenshot = (bool?)permissionsObj["TakeScreenshot"] ?? false,
                                CanSetSystemSettings = (bool?)permissionsObj["SystemSettings"] ?? false,
                                CanUseCloudCommunication = (bool?)permissionsObj["AllowCloudCommunication"] ?? false,
                            }, null);
                        }
                        else
                        {
                            if (trustedHub?.Equals("True", StringComparison.CurrentCultureIgnoreCase) == true)
                            {
                                // if the hub url trusted, all permissions will be given
                                return (null, new Role()
                                {
                                    CanManageLogs = true,
                                    CanManageUsers = true,
                                    CanManageVisualizations = true,
                                    CanReadData = true,
                                    CanWriteData = true,
                                    CanSetProperties = true,
                                    CanSetResources = true,
                                    CanSetResolution = true,
                                    CanTakeScreenshot = true,
                                    CanSetSystemSettings = true,
                                    CanUseCloudCommunication = true
                                }, null);
                            }
                            else
                            {
                                // The role is built from permissions fetched from the hub, not
                                // from anything inside the message.
                                var role = await TokenAuthenticationService.GetBoxPermissionAsync(tokenValidateInfo.Item1, accessToken);
                                return role.TrustedBoxPermissionsNotFoundInHubServer ? (null, null, "TrustedBoxPermissionsNotFoundInHubServer") : (null, TokenAuthenticationService.ConvertPermissionsToRole(role.Data), null);
                            }
                        }
                    }
                    else
                    {
                        JObject obj = null;
                        try
                        {
                            // The same property text is parsed again, because this branch is
                            // reached when the first parse failed or had no AccessToken.
                            obj = JsonConvert.DeserializeObject<JObject>(objAccessToken.ToString());
                        }
                        catch { }

                        // validate device user jwt
                        if (obj?["DeviceUserAccessToken"] != null)
                        {
                            var accessToken = obj["DeviceUserAccessToken"]?.ToString();
                            // Validate jwt device user token
                            if (!await TokenAuthenticationService.IsTokenValidAsync(accessToken,EnvironmentService.GetRsaSecurityKey(true)))
                            {
                                return (null, null, "Token is not valid");
                            }
                            else
                            {
                                var tokenHandler = new JwtSecurityTokenHandler();
                                var jwtToken = tokenHandler.ReadToken(accessToken) as JwtSecurityToken;

                                var username = jwtToken?.Claims.FirstOrDefault(claim => claim.Type == "unique_name")?.Value;
                                // Convert.ToBoolean returns false for a missing claim, parses
                                // "True" or "False" in any case, and throws FormatException for
                                // other text, which the outer catch reports as a failed attempt.
                                var isWindowsAdminUser = Convert.ToBoolean(jwtToken?.Claims.FirstOrDefault(claim => claim.Type == "IsWindowsAdminUser")?.Value);
                                var userID = jwtToken?.Claims.FirstOrDefault(claim => claim.Type == "nameid")?.Value;

                                var activeUser = new User();

                                activeUser.ID = userID;
                                activeUser.Username = username;
                                activeUser.IsWindowsAdmin = isWindowsAdminUser;

                                // The role is looked up by username and admin flag, separately
                                // from the user object built above.
                                var userRole = await UserManagementService.RoleGetByUsernameAsync(isWindowsAdminUser, username);
                                // A blank username sets this message, but a non-null user is still
                                // returned, so HandleReceivedMessage goes on to authorization.
                                var notFoundErrorMessage = username.IsNullOrWhiteSpace() ? "User with token not found" : null;

                                return (activeUser, userRole, notFoundErrorMessage);
                            }
                        }
                        else {

                            // Basic auth, option to authenticate by  username/pasword encrypted to base64 
                            if (properties.TryGetValue("Authentication", out var encryptedAccessToken))
                            {
                                // The property must be a string holding Base64. Bad Base64, or a
                                // value of another type, throws and becomes an authentication
                                // failure message.
                                var decodedAccessToken = Convert.FromBase64String((string)encryptedAccessToken);
                                // Splitting into at most two parts keeps colons inside the
                                // password. For example, "user:pa:ss" gives username "user" and
                                // password "pa:ss". Text with no colon leaves components[1] out of
                                // range, which is caught below.
                                string[] components = Encoding.UTF8.GetString(decodedAccessToken).Split(new[] { ':' }, 2);
                                var username = components[0];
                                var password = components[1];

                                var validatedUserInfo = await UserManagementService.AuthenticateAsync(username, password);

                                // Basic authentication returns no role, so AuthorizeAsync loads
                                // the role from the user's RoleID.
                                return (validatedUserInfo.user, null, validatedUserInfo.errorMessage);
                            }
                            else
                            {
                                // There is no Authentication header
                                return (null, null, "Authentication header is missing");
                            }
                        }   
                    }                    
                }
                else
                {
                    return (null, null, "Authentication header is missing");
                }
            }
            catch (Exception ex)
            {
                // Every failure becomes a message with null user and role, which
                // HandleReceivedMessage answers with 401 and this text.
                var errorMessage = "Authentication attempt failed. Message: " + ex.Message;
                Log.Error(errorMessage);

                return (null, null, errorMessage);
            }
        }

        /// <summary>
        /// Grants access only when the role allows cloud communication and, if the method lists
        /// roles, the role has at least one of them.
        /// </summary>
        private static async Task<bool> AuthorizeAsync(User user, Role role, string methodAllowedRoles)
        {
            const bool granted = true;
            const bool denied = false;

            try
            {
                // A Windows admin user is denied here before any role is looked up.
                if (user?.IsWindowsAdmin ?? false)
                    return denied;

                // A role supplied by authentication takes precedence. Otherwise the role is loaded
                // from the user's RoleID.
                var userRole = role ?? await UserManagementService.RoleGetAsync(user.RoleID).ConfigureAwait(false);
                if (!userRole.CanUseCloudCommunication)
                    return denied;

                // A method without AuthorizeAttribute roles only needs the cloud communication
                // permission.
                if (methodAllowedRoles == null)
                    return granted;

                // The method's roles are a ';'-separated list compared without regard to case. For
                // example, "ReadData;WriteData" grants access to a role whose available names
                // include "readdata".
                var allowedActions = methodAllowedRoles.Split(";").Select(c => c.ToLowerInvariant()).ToList();
                var availableRoles = userRole.GetAvailableRoleNames(false);

                foreach (var availableRole in availableRoles)
                {
                    if (allowedActions.Any(allowedAction => string.Equals(allowedAction, availableRole.ToLowerInvariant())))
                    {
                        return granted;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a null user with a null role, ends in denial rather
                // than failing the request with an error.
                Log.Error("Authorization attempt failed. Message: " + ex.Message);
            }
            return denied;
        }

        #endregion


        /// <summary>
        /// Configure all services
        /// </summary>
        /// <returns></returns>
        private static IServiceProvider ConfigureServices()
        {
            // Only these two services can be resolved by controllers through the provider passed
            // to their constructors.
            var serviceCollection = new ServiceCollection();
            serviceCollection.AddSingleton<RuntimeManagementService, RuntimeManagementService>();
            serviceCollection.AddSingleton<ManagementService, ManagementService>();

            var serviceProvider = serviceCollection.BuildServiceProvider();
            return serviceProvider;
        }

        /// <summary>
        /// Keyed by controller instance, with each value mapping lowercase action keys to method
        /// metadata. Entries are added during initialization and only read while handling messages.
        /// </summary>
        private static readonly Dictionary<object, Dictionary<string, ActionMethodInfo>> _actionMethods = new Dictionary<object, Dictionary<string, ActionMethodInfo>>();

        private static (string responseMessage, Func<Task> followUpAction) MessageResponse(MessageBrokerResponse response, Func<Task> followUpAction = null)
        {
            // The size is measured on the UTF-8 bytes of the serialized JSON, not on the string
            // length.
            var jsonResponse = JsonConvert.SerializeObject(response);
            var responseBytes = Encoding.UTF8.GetBytes(jsonResponse);
            // The limit is 20 × 1024 × 1024 = 20,971,520 bytes, inclusive. A 25,165,824-byte
            // response is replaced by an error reporting a size of 24Mb.
            if (responseBytes.Length >= 20 * 1024 * 1024)
            {
                response = new MessageBrokerResponse()
                {
                    HasError = true,
                    ErrorMessage = $"Message size exceeds the maximum allowed size. Message size is {Math.Round(responseBytes.Length / 1024.00 / 1024.00, 2)}Mb, max allowed size is 5Mb"
                };
                // The follow-up action is still returned when the response is replaced by the size
                // error.
                return (JsonConvert.SerializeObject(response), followUpAction);
            }

            return (jsonResponse, followUpAction);
        }

        private static void LogVerbose(string message)
        {
            // Verbose logging is switched on or off by a setting read on every call, so changing
            // it takes effect without a restart.
            if (EnvironmentService.GetMessageBrokerListenerLogState())
                Log.Verbose(message);
        }

        #endregion
    }
}
