/*
 * Receives management commands over a named pipe, runs each one against device, network, user,
 * certificate, log and installer helpers, and returns the outcome as a PipeServerResponse with an
 * HTTP-style status code. Start must run before any handler or public pipe method is used, because
 * it creates the two outgoing pipe clients (runtime management and web server) and starts the
 * listening server with the cancellation source that StopAsync later cancels.
 * HandleClientRequestAsync picks a private handler by message type. Each handler parses its own
 * shape of Content: a plain string, a JSON string, a JObject or a JArray. Several handlers pass
 * the runtime client on or use it themselves, so the runtime learns about changes made here.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Common.Logging;
using Obdenix.ManagementService.CertificateManagement;
using Obdenix.ManagementService.Core;
using Obdenix.ManagementService.Services;
using Windows.Devices.WiFi;
using Obdenix.ManagementService.Update;
using Obdenix.ManagementService.Administration;
using Obdenix.ManagementService.Network;
using Obdenix.HUB.Common.PipeCommunication;

namespace Obdenix.ManagementService
{
	/// <summary>
	/// Management server class
	/// </summary>
	public class ManagementServer
	{
		/// <summary>
		/// Runtime management pipe client
		/// </summary>
		private NamedPipeClient _pipeRuntimeManagementServerClient;

		/// <summary>
		/// Web server pipe client
		/// </summary>
		private NamedPipeClient _pipeWebServerClient;

		/// <summary>
		/// Management server named pipe server
		/// </summary>
		private NamedPipeServer _pipeServer;

		/// <summary>
		/// Created in Start and cancelled in StopAsync. It is null until Start runs, which is why
		/// StopAsync uses a null-conditional call.
		/// </summary>
		private CancellationTokenSource _cancellation;

		/// <summary>
		/// These three shortcuts read the shared controller registry on every access instead of
		/// keeping a copy, so they always reach whatever controllers the registry currently holds.
		/// </summary>
		private static DeviceController Device => ControllerModel.Controllers.Device;

		private static NetworkController Network => ControllerModel.Controllers.Network;

		private static UserController Users => ControllerModel.Controllers.Users;

		/// <summary>
		/// Start the management server
		/// </summary>
		public void Start()
		{
			//Create pipe client to the runtime management
			_pipeRuntimeManagementServerClient = new NamedPipeClient("RuntimeManagementServerPipeName", "Runtime Management", 5000);

			//Create pipe client to the web server
			_pipeWebServerClient = new NamedPipeClient("WebServerPipeName", "Web Server", 5000);

			//Create and start the management server
			_pipeServer = new NamedPipeServer("ManagementServerPipeName", "Management", HandleClientRequestAsync);
			// The token stops the server loop. The task returned by RunAsync is discarded, so
			// Start returns at once while the server keeps listening in the background.
			_cancellation = new CancellationTokenSource();
			_ = _pipeServer.RunAsync(_cancellation.Token);
		}

		/// <summary>
		/// Stop the management server
		/// </summary>
		public async Task StopAsync()
		{
			// Stop the management service
			_cancellation?.Cancel();

			// Cancel only signals the token and does not wait for the server loop to end, so this
			// message can be logged before the loop has actually finished.
			await Log.Info(@"The Management server has stopped.").ConfigureAwait(false);
		}

		/// <summary>
		/// Handle a client request
		/// </summary>
		/// <param name="pipeServerRequest">The client message</param>
		/// <returns>A response message</returns>
		public async Task<PipeServerResponse> HandleClientRequestAsync(PipeServerRequest pipeServerRequest)
		{
			// One response object is built per request. The success path and each catch block fill
			// it in place.
			var response = new PipeServerResponse();

			try
			{
				object result = null;

				// Message types are matched as exact, case-sensitive strings. Commands that return
				// no data leave result null, so the response Content is null for them.
				switch (pipeServerRequest.MessageType)
				{
					// Ping answers at once with success and no content, skipping the shared
					// Content assignment below.
					case "PingData":
						response.IsSuccessful = true;
						return response;
					case "StartRuntimeUpdate":
						await ProcessStartRuntimeUpdateAsync(pipeServerRequest).ConfigureAwait(false);
						break;
					case "RuntimeReset":
						await ProcessRuntimeResetAsync().ConfigureAwait(false);
						break;
					case "UserReset":
						await ProcessUserResetAsync().ConfigureAwait(false);
						break;
					case "PasswordChange":
						await ProcessPasswordChangeAsync(pipeServerRequest).ConfigureAwait(false);
						break;
					case "PromptForPasswordChange":
						result = GetPromptForPasswordChanged(pipeServerRequest);
						break;
					case "GetWifiNetworks":
						result = await ProcessGetWifiNetworksAsync().ConfigureAwait(false);
						break;
					case "ConnectWifi":
						await ProcessConnectWifiAsync(pipeServerRequest).ConfigureAwait(false);
						break;
					case "DisconnectWifi":
						await ProcessDisconnectWifiAsync().ConfigureAwait(false);
						break;
					case "GetConnections":
						result = ProcessGetConnections();
						break;
					case "SetConnections":
						result = ProcessSetConnections(pipeServerRequest);
						break;
					case "DeviceControl":
						await ProcessProcessDeviceControlAsync(pipeServerRequest).ConfigureAwait(false);
						break;
					case "DeviceRename":
						await ProcessDeviceRenameAsync(pipeServerRequest).ConfigureAwait(false);
						break;
					case "CheckTime":
						result = ProcessCheckTime();
						break;
					case "CheckTimeserver":
						result = await ProcessCheckTimeserverAsync().ConfigureAwait(false);
						break;
					case "SetTimeserver":
						await ProcessSetTimeserverAsync(pipeServerRequest).ConfigureAwait(false);
						break;
					case "SetKeyboardLayout":
						ProcessSetKeyboardLayout(pipeServerRequest);
						break;
					case "GetKeyboardLayout":
						result = ProcessGetKeyboardLayout();
						break;
					case "GetLogFiles":
						result = await ProcessGetLogFilesAsync(pipeServerRequest).ConfigureAwait(false);
						break;
					case "DeleteLogs":
						// Log deletion needs no parsing of the request, so it runs directly here.
						await Log.DeleteLogFilesAsync().ConfigureAwait(false);
						break;
					case "DefaultWlan":
						result = await ProcessDefaultWlanConnectAsync(pipeServerRequest).ConfigureAwait(false);
						break;
					case "EnterpriseWlan":
						result = await ProcessEnterpriseWlanConnectAsync(pipeServerRequest).ConfigureAwait(false);
						break;
					case "WpsWlan":
						result = await ProcessWpsWlanConnectAsync(pipeServerRequest).ConfigureAwait(false);
						break;
					case "RestartDevice":
						result = ProcessRestart(pipeServerRequest);
						break;
					case "ShutdownDevice":
						result = ProcessShutdown(pipeServerRequest);
						break;
					case "ReconfigureDisplay":
						result = ProcessReconfigureDisplays(pipeServerRequest);
						break;
					case "GetCertificates":
						result = await ProcessGetLocalCertificatesAsync(pipeServerRequest);
						break;
					case "AddCertificate":
						await ProcessAddLocalCertificatesAsync(pipeServerRequest);
						break;
					case "RemoveCertificates":
						await ProcessRemoveLocalCertificatesAsync(pipeServerRequest);
						break;
					case "RemoveCertificat":
						await ProcessRemoveLocalCertificateAsync(pipeServerRequest);
						break;
					case "GetPbProcessesMemory":
						result = ProcessGetPbProcessMemory();
						break;
					case "ChangeObdenixBoxUser":
						result = ChangeObdenixBoxUser(pipeServerRequest);
						break;
					case "GetEnvironmentVariable":
						// This handler returns its string synchronously, despite the Async suffix,
						// and it is not awaited.
						result = ProcessGetEnvironmentVariableAsync(pipeServerRequest);
						break;
					case "SetEnvironmentVariable":
						ProcessSetEnvironmentVariableAsync(pipeServerRequest);
						break;
					case "CheckVLCPlayerVersion":
						result = ProcessCheckVlcPlayerVersion();
						break;
					case "InstallVLCPlayer":
						ProcessInstallVLCPlayer();
						break;
					default:
						// An unknown type throws a plain Exception. Only the last catch takes it,
						// so it ends as a 500 response with a Critical log entry.
						throw new Exception($"The method '{pipeServerRequest.MessageType}' does not exist.");
				}

				// For commands without output this stores null.
				response.Content = result;

				// Set a default success flag.
				response.IsSuccessful = true;
				// IsSuccessful is set only on this path and in the PingData case. The error paths
				// set HasError and a status code but leave IsSuccessful untouched.
				return response;
			}
			catch (Exception e) when (e is XmlException or ArgumentException or ParameterMissingException)
			{
				// Malformed input ends here as 400 Bad Request, logged only as a warning. This
				// covers XML parse errors (for example the manifest in a runtime update),
				// ArgumentException and its subclasses such as ArgumentNullException, and missing
				// parameters.
				await Log.Warning($"{e.ToString()}").ConfigureAwait(false);
				response.StatusCode = (int)HttpStatusCode.BadRequest;
				response.HasError = true;
				response.ErrorMessage = e.Message;
			}
			catch (UpdateException e)
			{
				// Update failures map to 409 Conflict.
				await Log.Error($"{e.ToString()}").ConfigureAwait(false);
				response.StatusCode = (int)HttpStatusCode.Conflict;
				response.HasError = true;
				response.ErrorMessage = e.Message;
			}
			catch (InvalidOperationException e)
			{
				// InvalidOperationException maps to 500 with an Error log. The domain-join handler
				// throws this type for every failure.
				await Log.Error($"{e.ToString()}").ConfigureAwait(false);
				response.StatusCode = (int)HttpStatusCode.InternalServerError;
				response.HasError = true;
				response.ErrorMessage = e.Message;
			}
			catch (Exception e)
			{
				// Everything else ends here with 500 and a Critical log, including
				// FormatException, InvalidCastException, KeyNotFoundException and
				// NullReferenceException raised by handlers parsing bad content.
				await Log.Critical($"{e.ToString()}").ConfigureAwait(false);
				response.StatusCode = (int)HttpStatusCode.InternalServerError;
				response.HasError = true;
				response.ErrorMessage = e.Message;
			}

			// Only error paths reach this return, carrying HasError, StatusCode and ErrorMessage.
			return response;
		}

		#region Log

		private Task<List<LogEntry>> ProcessGetLogFilesAsync(PipeServerRequest pipeServerRequest)
		{
			// Content is converted with invariant culture and cast to LogPeriod, so "3" or a boxed
			// 3 becomes (LogPeriod)3. A non-numeric string throws FormatException, which the
			// dispatcher turns into a 500.
			return Log.GetLogEntriesAsync(
				(LogPeriod)Convert.ToInt32(pipeServerRequest.Content, NumberFormatInfo.InvariantInfo), null);
		}

		#endregion

		#region TimeServer

		/// <summary>
		/// Device time
		/// </summary>
		/// <returns>Device time</returns>
		private string ProcessCheckTime() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

		/// <summary>
		/// Get time server settings
		/// </summary>
		/// <returns>Time server settings</returns>
		private Task<string> ProcessCheckTimeserverAsync() => Device.ProcessCheckTimeserverAsync();

		/// <summary>
		/// Set time server
		/// </summary>
		/// <param name="pipeServerRequest">Pipe message</param>            
		private async Task ProcessSetTimeserverAsync(PipeServerRequest pipeServerRequest)
		{
			// Absent keys leave these as empty strings, and those are passed on to the device
			// controller unchanged.
			string timeServer = string.Empty;
			string timeZone = String.Empty;

			JObject content;
			// Content arrives either already deserialised as a JObject or as raw JSON text, so
			// both forms are accepted.
			if (pipeServerRequest.Content is JObject jObject)
			{
				content = jObject;
			}
			else
			{
				var contentString = pipeServerRequest.Content as string;
				content = JObject.Parse(contentString);
			}

			// Extra Parameter TimeServer
			if (content.ContainsKey("TimeServer"))
			{
				timeServer = content.Value<string>("TimeServer");
			}

			// Extra Parameter TimeZone
			if (content.ContainsKey("TimeZone"))
			{
				timeZone = content.Value<string>("TimeZone");
			}

			// The settings are applied first. If this call throws, the runtime notification below
			// is never sent.
			await Device.ProcessSetTimeserverAsync(timeServer, timeZone).ConfigureAwait(false);
			
			// Unified data model, send a dummy message to the runtime so that it knows when the time settings have changed.
			var message = new PipeServerRequest { MessageType = "ClearTimezoneCacheInstruction" };
			// The request carries no content; only its type tells the runtime to drop its cached
			// time zone data. It is awaited, so a failing pipe request surfaces as an error of
			// this command.
			await _pipeRuntimeManagementServerClient.Request(message).ConfigureAwait(false);
		}

		#endregion

		#region KeyboardLayout

		private void ProcessSetKeyboardLayout(PipeServerRequest pipeServerRequest)
		{
			// Any content that is not a string becomes null here.
			var keyboardLayout = pipeServerRequest.Content as string;

			// The layout is applied and then a restart with argument 0 is started. The restart
			// task is not awaited, so the handler reports success before the restart completes.
			Device.ProcessSetKeyboardLayout(keyboardLayout);

			//Restart the system
			Device.RestartAsync(0);
		}

		private string ProcessGetKeyboardLayout() => Device.ProcessGetKeyboardLayout();

		#endregion

		#region DeviceName

		/// <summary>
		/// Rename the device
		/// </summary>
		/// <param name="pipeServerRequest">Pipe message</param>
		private async Task ProcessDeviceRenameAsync(PipeServerRequest pipeServerRequest)
		{
			// Content that is not a string is passed on as null.
			var name = pipeServerRequest.Content as string;

			await Device.ProcessDeviceRenameAsync(name).ConfigureAwait(false);
		}

		#endregion

		#region DeviceControl

		/// <summary>
		/// Control the device
		/// </summary>
		/// <param name="pipeServerRequest">Pipe message</param>
		private Task ProcessProcessDeviceControlAsync(PipeServerRequest pipeServerRequest)
		{
			// Content must be a JArray holding at least two strings. A different type throws
			// InvalidCastException, and fewer than two elements throws IndexOutOfRangeException;
			// both end as 500.
			var args = ((JArray)pipeServerRequest.Content).ToObject<string[]>();
			return Device.ProcessDeviceControlAsync(args[0], args[1]);
		}

		#endregion

		#region IPv4Connection

		/// <summary>
		/// Configure one network connection
		/// </summary>
		/// <param name="pipeServerRequest">Pipe message</param>
		/// <returns>Network connection setting as json string</returns>
		private string ProcessSetConnections(PipeServerRequest pipeServerRequest)
		{
			var content = pipeServerRequest.Content as string;

			// Content is expected to be JSON text, which the network controller applies. Its
			// returned JSON string becomes the response Content.
			return Network.ProcessSetConnection(content);
		}

		/// <summary>
		/// Get all connections
		/// </summary>
		/// <returns>List of IPv4 connection as json string</returns>
		private string ProcessGetConnections()
		{
			var connections = IPv4ConnectionHelper.GetConnections();

			// Serialised here so the response Content is a JSON string, not an object graph.
			return JsonConvert.SerializeObject(connections);
		}

		#endregion

		#region WiFi

		/// <summary>
		/// Disconnect Wi-Fi
		/// </summary>
		/// <returns>No data exchange</returns>            
		private Task ProcessDisconnectWifiAsync() => WifiHelper.DisconnectAsync();

		/// <summary>
		/// Connect Wi-Fi
		/// </summary>
		/// <param name="pipeServerRequest">Wi-Fi settings as json string</param>
		/// <returns>No data exchange</returns>            
		private Task ProcessConnectWifiAsync(PipeServerRequest pipeServerRequest)
		{
			// Convert.ToString turns a JObject into its JSON text, so both JSON strings and
			// JObjects deserialise into the flat string dictionary.
			var settings = JsonConvert.DeserializeObject<Dictionary<string, string>>(Convert.ToString(pipeServerRequest.Content));

			return Network.ConnectWifiAsync(settings);
		}

		/// <summary>
		/// Get all Wi-Fi networks
		/// </summary>
		/// <returns>All Wi-Fi networks as json string</returns>
		private Task<string> ProcessGetWifiNetworksAsync() => WifiHelper.GetWifiNetworksAsync();

		#endregion

		#region ChangeUserPassword

		private Task ProcessPasswordChangeAsync(PipeServerRequest pipeServerRequest)
		{
			// Uses the same string-or-JObject normalisation as the Wi-Fi connect handler.
			var content = JsonConvert.DeserializeObject<Dictionary<string, string>>(Convert.ToString(pipeServerRequest.Content));

			// The flag is optional and defaults to false. When present it must be "true" or
			// "false" in any letter case; otherwise bool.Parse throws FormatException.
			var changeDefaultPasswordFlag = content.ContainsKey("changeDefaultPasswordFlag") ? bool.Parse(content["changeDefaultPasswordFlag"]) : false;

			// newPassword, oldPassword and userName are required. A missing key throws
			// KeyNotFoundException, which gives a 500.
			return Users.ProcessPasswordChangeRequestAsync(content["newPassword"], content["oldPassword"], content["userName"],
				changeDefaultPasswordFlag);
		}

		#endregion

		#region RequestPasswordChange

		private bool GetPromptForPasswordChanged(PipeServerRequest pipeServerRequest)
		{
			// The content is read as a boolean string: "true" or "True" lets the configured flag
			// through, while null, "", "false" or "yes" all give false.
			var continueIfWeakPassword = Convert.ToString(pipeServerRequest.Content, CultureInfo.InvariantCulture);

			// When parsing fails, result is left false, so an unparsable value counts as false.
			bool.TryParse(continueIfWeakPassword, out var result);

			if (string.IsNullOrEmpty(continueIfWeakPassword) || !result)
				return false;

			// This flag is returned only when the caller sent true.
			return ManagementServerConfig.PromptForPasswordChange;
		}
		#endregion

		#region Runtime update
		/// <summary>
		/// First part of the runtime update process, downloading the file.
		/// </summary>
		/// <param name="pipeServerRequest">The runtime update request for the management server.</param>
		private Task ProcessStartRuntimeUpdateAsync(PipeServerRequest pipeServerRequest)
		{
			// The log calls are blocked on with Wait, because this method is not async.
			Log.Verbose("ProcessStartRuntimeUpdateAsync begin.").Wait();
			// Extract all needed arguments for the update file download task.
			var arguments = ((JArray)pipeServerRequest.Content).ToObject<object[]>();
			// Content is a JArray of six entries, in order: host, user, password, path, the file
			// bytes as base64, and an XML document as text.
			var host = Convert.ToString(arguments[0]);
			var user = Convert.ToString(arguments[1]);
			var pass = Convert.ToString(arguments[2]);
			var path = Convert.ToString(arguments[3]);
			// Invalid base64 throws FormatException, which gives a 500.
			var byteArray = Convert.FromBase64String(Convert.ToString(arguments[4]));
			// This text is parsed by XElement.Parse below, so malformed XML throws XmlException
			// and is answered with 400.
			var xContent = Convert.ToString(arguments[5]);
			// Start update file download task.
			Log.Verbose("ProcessStartRuntimeUpdateAsync end.").Wait();

			// The task is returned without awaiting; the dispatcher awaits it, so installer errors
			// such as UpdateException still reach its catch blocks. The runtime pipe client is
			// passed so the installer can talk to the runtime.
			return Core.ControllerModel.Controllers.Update.ExecuteRuntimeInstallationAsync(host, user, pass, path, byteArray, XElement.Parse(xContent), _pipeRuntimeManagementServerClient);
		}
		#endregion

		#region Runtime Reset
		/// <summary>
		/// Reset the runtime
		/// </summary>
		private async Task ProcessRuntimeResetAsync()
		{
			// The runtime pipe client is handed over so the device controller can reach the
			// runtime during the reset.
			await Device.ProcessRuntimeResetAsync(_pipeRuntimeManagementServerClient);
		}
		#endregion

		#region User Reset
		/// <summary>
		/// Reset the user
		/// </summary>
		private async Task ProcessUserResetAsync()
		{
			// As with the runtime reset, the controller receives the runtime client.
			await Device.ProcessUserResetAsync(_pipeRuntimeManagementServerClient);
		}
		#endregion

		#region DefaultWlanConnect

		private async Task<string> ProcessDefaultWlanConnectAsync(PipeServerRequest pipeServerRequest)
		{
			// Expects the keys password, ssid and isHidden. The password arrives encrypted and is
			// decrypted before use.
			var wifiParameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(Convert.ToString(pipeServerRequest.Content));

			var wifiAdapter = await WifiHelper.GetWifiAdapterAsync().ConfigureAwait(false);

			var passwordValue = Common.CryptoBase.DecryptText(wifiParameters["password"]);
			var ssid = wifiParameters["ssid"];
			// bool.Parse accepts only "true" or "false" in any case; anything else throws
			// FormatException.
			var isHidden = bool.Parse(wifiParameters["isHidden"]);

			// For a hidden network the lookup matches an available network with an empty SSID, and
			// the real SSID is passed separately. Example: isHidden "true" and ssid "Lab" searches
			// for "" and connects with "Lab". If nothing matches, FirstOrDefault yields null, and
			// that null is passed on.
			var result = await WifiHelper.DefaultConnectAsync(
				wifiAdapter.NetworkReport.AvailableNetworks.FirstOrDefault(n => n.Ssid.Equals(isHidden ? string.Empty : ssid, StringComparison.OrdinalIgnoreCase)),
				passwordValue,
				ssid,
				isHidden)
				.ConfigureAwait(false);

			// The connection result is returned in its string form.
			return result.ToString();
		}

		#endregion

		#region Shutdown and restart

		private string ProcessShutdown(PipeServerRequest pipeServerRequest)
		{
			// The timeout is parsed strictly: "30" gives 30, a value above 65535 throws
			// OverflowException, text throws FormatException (both give 500), and null throws
			// ArgumentNullException (400).
			var timeout = ushort.Parse(pipeServerRequest.Content as string, NumberStyles.Integer, CultureInfo.InvariantCulture);
			ProcessHelper.Shutdown(timeout);
			return "Success";
		}

		private string ProcessReconfigureDisplays(PipeServerRequest pipeServerRequest)
		{
			// The tool path is built relative to the folder of the executing assembly.
			// Process.Start does not wait for it, so success is returned as soon as the tool has
			// started.
			var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			path += "\\ResolutionFix\\ResolutionFix.exe";
			Process.Start(path);
			return "Success";
		}

		private string ProcessRestart(PipeServerRequest pipeServerRequest)
		{
			// Unlike shutdown, parsing failure is tolerated: missing, non-numeric or out-of-range
			// content such as "70000" leaves timeout 0.
			ushort.TryParse(pipeServerRequest.Content as string, NumberStyles.Integer, CultureInfo.InvariantCulture, out ushort timeout);
			ProcessHelper.Restart(timeout);
			return "Success";
		}

		#endregion

		#region ChangeObdenixBoxUser

		private string ChangeObdenixBoxUser(PipeServerRequest pipeServerRequest)
		{
			var userInformations = new byte[] { };
			try
			{
				// Content is base64 of UTF-8 text in the form domain|user|password|devicename.
				// Fewer than four parts throw IndexOutOfRangeException, which the catch below
				// converts.
				userInformations = Convert.FromBase64String((string)pipeServerRequest.Content);
				var parameters = Encoding.UTF8.GetString(userInformations).Split('|');
				var domain = parameters[0];
				var username = parameters[1];
				var password = parameters[2];
				var newDevicename = parameters[3];

				// The domain join must succeed before any registry change. Its standard-error text
				// becomes the exception message.
				if (!AddToDomain(domain, newDevicename, username, password, out string error))
				{
					throw new InvalidOperationException(error);
				}
				// The Winlogon key is opened writable. Passing false to DeleteValue keeps absent
				// values from throwing, and the restart with timeout 0 follows the removal of the
				// automatic-logon values.
				using (var rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon", true))
				{
					rk.DeleteValue("AutoAdminLogon", false);
					rk.DeleteValue("AutoLogonCount", false);
					rk.DeleteValue("AutoLogonSID", false);
					rk.DeleteValue("DefaultPassword", false);
					rk.DeleteValue("DefaultUserName", false);
					ProcessHelper.Restart(0);
				}
			}
			catch (Exception ex)
			{
				// The credential fields are decoded again to build the error text, with the
				// password at index 2 masked as "***". Every path out of this catch throws
				// InvalidOperationException, which the dispatcher maps to 500.
				try
				{
					userInformations = Convert.FromBase64String((string)pipeServerRequest.Content);
					var parameters = Encoding.UTF8.GetString(userInformations).Split('|');
					if (parameters.Length > 2)
					{
						parameters[2] = "***";
					}

					string problemDataString = string.Join("|", parameters);
					throw new InvalidOperationException($"Adding into the domain failed. For data:\n{problemDataString}\nError message:\n{ex.Message}");
				}
				catch
				{
					throw new InvalidOperationException($"Adding into the domain failed and can not read credential data. Error message:\n{ex.Message}");
				}
			}
			return "Success";
		}

		// UserAccountManagement did not work, therefore powershell.
		private static bool AddToDomain(string domain, string deviceName, string username, string password, out string error)
		{
			// Stays null when the join reports no error.
			error = null;
			ProcessStartInfo processStartInfo = new ProcessStartInfo
			{
				FileName = "powershell",
				Verb = "runas",
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				Arguments = "-Command \"Add-Computer -DomainName $env:JOIN_DOMAIN -Credential (New-Object System.Management.Automation.PSCredential(($env:JOIN_DOMAIN + '\\' + $env:JOIN_USER), " +
				"(ConvertTo-SecureString $env:JOIN_PASSWORD -AsPlainText -Force))) -NewName $env:JOIN_DEVICENAME -Force\""
			};
			processStartInfo.Environment["JOIN_DOMAIN"] = domain;
			processStartInfo.Environment["JOIN_USER"] = username;
			processStartInfo.Environment["JOIN_PASSWORD"] = password;
			processStartInfo.Environment["JOIN_DEVICENAME"] = deviceName;

			var process = new Process
			{
				StartInfo = processStartInfo
			};

			// The call blocks until PowerShell exits. Standard error is read only after the
			// process has finished.
			process.Start();
			process.WaitForExit();

			string standardError = process.StandardError.ReadToEnd();
			// Success is decided only by whether anything was written to standard error. Any
			// non-whitespace text counts as failure and is returned as the error.
			if (standardError.IsNotNullOrWhiteSpace())
			{
				error = standardError;
				return false;
			}

			return true;
		}
		#endregion

		#region WpsWlanConnect

		private async Task<string> ProcessWpsWlanConnectAsync(PipeServerRequest pipeServerRequest)
		{
			var wifiAdapter = await WifiHelper.GetWifiAdapterAsync().ConfigureAwait(false);

			// Content is the SSID. It is matched case-insensitively, and the network passed on is
			// null when none matches.
			var ssid = pipeServerRequest.Content as string;

			var result = await WifiHelper.WpsConnectAsync(
				wifiAdapter.NetworkReport.AvailableNetworks.FirstOrDefault(n => n.Ssid.Equals(ssid, StringComparison.OrdinalIgnoreCase)))
				.ConfigureAwait(false);

			return result.ToString();
		}

		#endregion

		#region EnterpriseWlanConnect

		private async Task<string> ProcessEnterpriseWlanConnectAsync(PipeServerRequest pipeServerRequest)
		{
			var wifiAdapter = await WifiHelper.GetWifiAdapterAsync().ConfigureAwait(false);

			// Expects the keys password (encrypted), ssid, user, domain and isHidden. A missing
			// key throws KeyNotFoundException.
			var wifiParameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(Convert.ToString(pipeServerRequest.Content));

			var passwordValue = Common.CryptoBase.DecryptText(wifiParameters["password"]);
			var ssid = wifiParameters["ssid"];
			var userName = wifiParameters["user"];
			var domain = wifiParameters["domain"];
			var isHidden = bool.Parse(wifiParameters["isHidden"]);

			// Unlike the default connect, the lookup always uses the given SSID, even when
			// isHidden is true.
			var result = await WifiHelper.ConnectEnterpriseAsync(
				wifiAdapter.NetworkReport.AvailableNetworks.FirstOrDefault(n => n.Ssid.Equals(ssid, StringComparison.OrdinalIgnoreCase)),
				domain,
				userName,
				passwordValue,
				ssid,
				isHidden)
				.ConfigureAwait(false);

			return result.ToString();
		}

		#endregion

		#region Get certificates

		public async Task<IList<CertificateManagement.Certificate>> ProcessGetLocalCertificatesAsync(PipeServerRequest pipeServerRequest)
		{
			// "ObdenixHub" and "Visualization" are matched in any case; any other text selects all
			// origins. Null content throws NullReferenceException at Equals.
			var origin = pipeServerRequest.Content as string;
			if (origin.Equals("ObdenixHub", StringComparison.InvariantCultureIgnoreCase))
			{
				return await CertificateManagementService.CertificatesGetAllAsync(CertificateOrigin.ObdenixHub);
			}
			if (origin.Equals("Visualization", StringComparison.InvariantCultureIgnoreCase))
			{
				return await CertificateManagementService.CertificatesGetAllAsync(CertificateOrigin.Visualization);
			}

			return await CertificateManagementService.CertificatesGetAllAsync(CertificateOrigin.All);
		}

		#endregion

		#region Add certificates

		public async Task ProcessAddLocalCertificatesAsync(PipeServerRequest pipeServerRequest)
		{
			X509Certificate2Collection certificates = new X509Certificate2Collection();

			try
			{
				// Expects JSON with storeName as the integer StoreName value, origin as text, and
				// certificates as an array of base64 strings. The explicit byte[] conversion of a
				// JToken decodes each base64 string.
				var jObject = JObject.Parse(Convert.ToString(pipeServerRequest.Content));
				StoreName storeName = (StoreName)jObject.Value<int>("storeName");
				var origin = jObject.Value<string>("origin") switch
				{
					"ObdenixHub" => CertificateOrigin.ObdenixHub,
					"Visualization" => CertificateOrigin.Visualization,
					_ => CertificateOrigin.All
				};
				var jsonCertificates = jObject.Value<JArray>("certificates");

				// This constructor opens the local-machine store for writing. The store is
				// released when the using block ends.
				using (X509Store store = new X509Store(storeName, StoreLocation.LocalMachine, OpenFlags.ReadWrite))
				{
					// Sized for every incoming certificate and filled from the front. Skipped
					// certificates therefore leave unused slots at the end.
					var bodyBytes = new byte[jsonCertificates.Count][];
					int index = 0;
					foreach (var certificate in jsonCertificates.Children())
					{
						var bytes = (byte[])certificate;
						var cert = new X509Certificate2(bytes);
						if (origin == CertificateOrigin.Visualization)
						{
							// Only for Visualization, certificates whose thumbprint is already in
							// the store are skipped. Other origins add every certificate given.
							if (store.Certificates?.Find(X509FindType.FindByThumbprint, cert.Thumbprint, false)?.Count > 0)
							{
								await Log.Verbose("Certificate '" + cert.Thumbprint + "' is already present and therefore ignored.");
								continue;
							}
						}
						bodyBytes[index++] = bytes;
						certificates.Add(cert);
					}

					// Only these four stores are written. For any other store name nothing is
					// added, even though the store was opened.
					switch (storeName)
					{
						case StoreName.My:
						case StoreName.Root:
						case StoreName.TrustedPeople:
						case StoreName.Disallowed:
							if (certificates != null && certificates.Count > 0)
							{
								store.AddRange(certificates);
								store.Close();
								// Store and list are updated in that order, so the data model
								// records only certificates already in the store. Each entry has
								// its own try, so one failed list update is logged and the rest
								// continue.
								if (origin == CertificateOrigin.ObdenixHub && bodyBytes.Length > 0)
								{
									// After store update, add to list in native data model.
									for (int i = 0; i < bodyBytes.Length; i++)
									{
										try
										{
											byte[] body = bodyBytes[i];
											await CertificateManagementService.AddCertificateToListAsync(body, ((int)storeName).ToString(), CertificateOrigin.ObdenixHub);
										}
										catch (Exception e2)
										{
											Log.Error(e2);
										}
									}
								}
								else if (origin == CertificateOrigin.Visualization && bodyBytes.Length > 0)
								{
									// After store update, add to list in native data model.
									for (int i = 0; i < bodyBytes.Length; i++)
									{
										try
										{
											byte[] body = bodyBytes[i];
											await CertificateManagementService.AddCertificateToListAsync(body, ((int)storeName).ToString(), CertificateOrigin.Visualization);
										}
										catch (Exception e2)
										{
											Log.Error(e2);
										}
									}
								}
								// Changes are pushed once after all list updates, and only when
								// something was added to the store.
								await CertificateManagementService.CertificatePushChangesAsync();
							}
							break;
					}
				}
			}
			finally
			{
				// Every certificate object created is disposed, whether the method finishes or
				// throws.
				foreach (var cert in certificates)
				{
					cert.Dispose();
				}
			}
		}

		#endregion

		#region Remove certificates
		/// <summary>
		/// Reset the certificate store
		/// </summary>
		public async Task ProcessRemoveLocalCertificatesAsync(PipeServerRequest pipeServerRequest)
		{
			X509Certificate2Collection certificates = new X509Certificate2Collection();

			try
			{
				var jObject = JObject.Parse(Convert.ToString(pipeServerRequest.Content));
				StoreName storeName = (StoreName)jObject.Value<int>("storeName");
				string originString = jObject.Value<string>("origin");
				var origin = originString switch
				{
					"ObdenixHub" => CertificateOrigin.ObdenixHub,
					"Visualization" => CertificateOrigin.Visualization,
					_ => CertificateOrigin.All
				};

				var jsonCertificates = jObject.Value<JArray>("certificates");

				// Each certificate is kept only if the certificate service allows removal for this
				// origin, thumbprint and store. The rest are dropped silently.
				foreach (var certificate in jsonCertificates.Children())
				{
					var bytes = (byte[])certificate;
					X509Certificate2 cert = new X509Certificate2(bytes);
					if (await CertificateManagementService.CanRemoveCertificateAsync(origin, cert.Thumbprint, storeName).ConfigureAwait(false))
					{
						certificates.Add(cert);
					}
				}

				switch (storeName)
				{
					case StoreName.My:
					case StoreName.Root:
					case StoreName.TrustedPeople:
					case StoreName.Disallowed:
						if (certificates != null && certificates.Count > 0)
						{
							// The store is opened only when at least one certificate is allowed
							// and the store name is one of the four above.
							using (X509Store store = new X509Store(storeName, StoreLocation.LocalMachine, OpenFlags.ReadWrite))
							{
								store.RemoveRange(certificates);
								store.Close();
								// With origin All, certificates are removed from the store, but no
								// list entry is removed and no push happens.
								if (origin == CertificateOrigin.ObdenixHub && certificates.Count > 0)
								{
									// After store update, remove from the list in the native data model.
									foreach (var removedCert in certificates)
									{
										try
										{
											await CertificateManagementService.RemoveCertificateFromListAsync(removedCert.Thumbprint, CertificateOrigin.ObdenixHub);
										}
										catch (Exception e2)
										{
											Log.Error(e2);
										}
									}
									await CertificateManagementService.CertificatePushChangesAsync();
								}
								else if (origin == CertificateOrigin.Visualization && certificates.Count > 0)
								{
									// After store update, remove from the list in the native data model.
									foreach (var removedCert in certificates)
									{
										try
										{
											await CertificateManagementService.RemoveCertificateFromListAsync(removedCert.Thumbprint, CertificateOrigin.Visualization);
										}
										catch (Exception e2)
										{
											Log.Error(e2);
										}
									}
									await CertificateManagementService.CertificatePushChangesAsync();
								}
							}
						}
						break;
				}
			}
			finally
			{
				foreach (var cert in certificates)
				{
					cert.Dispose();
				}
			}
		}

		#endregion

		#region Remove certificate

		public async Task ProcessRemoveLocalCertificateAsync(PipeServerRequest pipeServerRequest)
		{
			var jObject = JObject.Parse(Convert.ToString(pipeServerRequest.Content));
			StoreName storeName = (StoreName)jObject.Value<int>("storeName");
			string thumbprint = jObject.Value<string>("thumbprint");

			// Only these four stores count as valid; any other value skips the removal entirely.
			bool isValidStoreName = storeName switch
			{
				StoreName.My or StoreName.Root or StoreName.TrustedPeople or StoreName.Disallowed => true,
				_ => false,
			};

			string originString = jObject.Value<string>("origin");
			var origin = originString switch
			{
				"ObdenixHub" => CertificateOrigin.ObdenixHub,
				"Visualization" => CertificateOrigin.Visualization,
				_ => CertificateOrigin.All
			};

			// The permission check runs even for an invalid store name. Removal needs both
			// conditions to be true.
			bool originAccepted = await CertificateManagementService.CanRemoveCertificateAsync(origin, thumbprint, storeName).ConfigureAwait(false);

			if (isValidStoreName && originAccepted)
			{
				using (X509Store store = new X509Store(storeName, StoreLocation.LocalMachine, OpenFlags.ReadWrite))
				{
					// Only the first match is removed. With no match the store is left unchanged,
					// but the list update and push below still run.
					X509Certificate2Collection foundCertificates = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
					if (foundCertificates.Count > 0)
					{
						X509Certificate2 cert = foundCertificates[0];
						store.Remove(cert);
					}
					store.Close();
					// After store update, remove from the list in the native data model.
					if (origin == CertificateOrigin.ObdenixHub)
					{
						try
						{
							await CertificateManagementService.RemoveCertificateFromListAsync(thumbprint, CertificateOrigin.ObdenixHub);
						}
						catch (Exception e2)
						{
							Log.Error(e2);
						}
						await CertificateManagementService.CertificatePushChangesAsync();
					}
					else if (origin == CertificateOrigin.Visualization)
					{
						try
						{
							await CertificateManagementService.RemoveCertificateFromListAsync(thumbprint, CertificateOrigin.Visualization);
						}
						catch (Exception e2)
						{
							Log.Error(e2);
						}
						await CertificateManagementService.CertificatePushChangesAsync();
					}
				}
			}
		}

		#endregion

		#region ProcessGetPbProcessMemory
		public JObject ProcessGetPbProcessMemory()
		{
			// The JObject from the device controller is passed straight through as response
			// content.
			return Device.GetObdenixProcessesMemory();
		}

		#endregion

		#region Public pipe channel methods

		public async Task<bool> AuthenticateAsync(string userName, string password, string accessToken)
		{
			try
			{
				// The credentials are sent to the web server as JSON with the properties user,
				// password and accessToken.
				var request = new PipeServerRequest()
				{
					MessageType = "Authenticate",
					Content = System.Text.Json.JsonSerializer.Serialize(new { user = userName, password, accessToken })
				};

				var responsePipeMessage = await _pipeWebServerClient.Request(request).ConfigureAwait(false);

				// Any exception, including a failing pipe request, gives false instead of an
				// error.
				return responsePipeMessage.IsSuccessful;
			}
			catch
			{
				return false;
			}
		}

		public async Task<bool> PingRuntimeAsync()
		{
			try
			{
				var request = new PipeServerRequest()
				{
					MessageType = "PingData",
				};

				var responsePipeMessage = await _pipeRuntimeManagementServerClient.Request(request).ConfigureAwait(false);
				// Success is judged by the absence of HasError, not by IsSuccessful.
				if (!responsePipeMessage.HasError)
				{
					return true;
				}
				return false;
			}
			catch
			{
				return false;
			}
		}

		public async Task<Common.Core.Versioning.ProductVersion> GetRuntimeVersionAsync()
		{
			try
			{
				// Read the attribute "version" from the device info
				var pipeServerRequest = new PipeServerRequest
				{
					MessageType = "ApiGetDeviceInfo"
				};

				var responsePipeMessage = await _pipeRuntimeManagementServerClient.Request(pipeServerRequest).ConfigureAwait(false);
				if (responsePipeMessage.IsSuccessful)
				{
					// The response content must be a JSON string with a version property. A
					// missing or empty version, a failed response or any exception gives null.
					var data = JObject.Parse(responsePipeMessage.Content as string);
					var versionString = data?.Value<string>("version");
					if (string.IsNullOrEmpty(versionString))
					{
						return null;
					}
					return new Common.Core.Versioning.ProductVersion(versionString);
				}
			}
			catch
			{

			}
			return null;
		}

		public async Task<List<CertificateManagement.Certificate>> GetVisualizationCertificatesAsync()
		{
			try
			{
				var responsePipeMessage = await _pipeRuntimeManagementServerClient.Request(
					new PipeServerRequest {MessageType = "GetVisualizationCertificates"}).ConfigureAwait(false);
				// An unsuccessful response or null content returns this empty list. Only an
				// exception returns null, so callers can tell the two outcomes apart.
				var certificates = new List<CertificateManagement.Certificate>();
				if (responsePipeMessage.IsSuccessful)
				{
					var content = responsePipeMessage.Content as string;
					if (content != null)
					{
						var store = JsonConvert.DeserializeObject<Dictionary<StoreName, List<X509Certificate2>>>(content);
						foreach (var kvp in store)
						{
							// The store is recorded as its numeric enum value, for example
							// StoreName.Root becomes "6".
							string storeNameString = ((int)kvp.Key).ToString();
							foreach (var cert in kvp.Value)
							{
								certificates.Add(new CertificateManagement.Certificate
								{
									Issuer = cert.Issuer,
									NotAfter = cert.NotAfter,
									NotBefore = cert.NotBefore,
									Subject = cert.Subject,
									Thumbprint = cert.Thumbprint,
									StoreName = storeNameString,
								});
							}
						}
					}
				}
				return certificates;
			}
			catch
			{
			}
			return null;
		}
		#endregion

		#region Environment Set/Get Variables

		#region ProcessGetEnvironmentVariableAsync
		private string ProcessGetEnvironmentVariableAsync(PipeServerRequest pipeServerRequest)
		{
			// The variable name is the content converted to a string.
			return EnvironmentService.GetEnvironmentVariable(Convert.ToString(pipeServerRequest.Content));
		}
		#endregion

		#region ProcessSetEnvironmentVariableAsync
		private void ProcessSetEnvironmentVariableAsync(PipeServerRequest pipeServerRequest)
		{
			var jsonObject = pipeServerRequest.Content as JObject;
			// Content must be a JObject with the keys Item1 (name) and Item2 (value). Any other
			// content makes jsonObject null and throws NullReferenceException, which gives a 500.
			EnvironmentService.SetEnvironmentVariable(jsonObject["Item1"].ToString(), jsonObject["Item2"].ToString());
		}
		#endregion

		#endregion

		#region VLC 

		#region CheckVLCPlayerVersion

		/// <summary>
		/// Returns the installed vlc player version
		/// </summary>
		private string ProcessCheckVlcPlayerVersion()
		{
			// Returns the installer's version string as the response content.
			return Installer.CheckVlcPlayerVersion();
		}
		#endregion

		#region InstallVLCPlayer
		/// <summary>
		/// Install the vlc player
		/// </summary>
		private void ProcessInstallVLCPlayer()
		{
			// Runs synchronously inside the request, so the response is sent only after the
			// installer call returns.
			Installer.InstallVlcPlayer();
		}
		#endregion
		#endregion
	}
}
