/*
 * Hosts one extension in its own process. It loads the extension assembly into a separate load
 * context, creates the extension object, caches its definition, icon and custom list data, and
 * answers host requests over a named pipe until stopped. RunAsync builds the pipe client and
 * services, calls Load, waits for the host's information message to set the ready event, signals
 * the '.Ready' handle or file, then awaits the completion source. Stop completes that source and
 * is reached from an unload command, a closed or failed pipe, or an error while handling a
 * message.
 */
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.Loader;
using System.Runtime.Versioning;
using Obdenix.ExtensionKit.Hosting.Core;

namespace Obdenix.ExtensionKit.Process.Core;

[SupportedOSPlatform("windows")]
public class ExtensionHost : IExtensionHost, IServiceProvider, IAppHost
{
    private readonly ILoggingService _log;
    /// <summary>
    /// Base name shared with the host: it names the pipe client and, with '.Ready' appended, the
    /// named event or ready file that signals startup.
    /// </summary>
    private readonly string _pipeName;
    /// <summary>
    /// Path of the extension assembly. Its file name without extension is the assembly name that
    /// Load requests, and the path seeds dependency resolution.
    /// </summary>
    private readonly string _assemblyPath;
    /// <summary>
    /// Full name of the extension type looked up in that assembly.
    /// </summary>
    private readonly string _typeName;
    private readonly bool _verboseLogging;

    /// <summary>
    /// Set once by Stop. It keeps Stop from running twice and lets RunAsync skip the ready-timeout
    /// exception when shutdown came first.
    /// </summary>
    private bool _stopped;

    private Assembly? _assembly;

    /// <summary>
    /// Manual-reset event that RunAsync waits on; it is set by the HostInformationMessage handler
    /// or by Stop.
    /// </summary>
    private EventWaitHandle? _readyEvent;
    private ExtensionPipeClient? _pipe;
    /// <summary>
    /// Awaited by RunAsync, so completing it through Stop ends the run. The same source is handed
    /// to both services.
    /// </summary>
    private TaskCompletionSource? _completionSource;

    private DataService? _dataService;
    private LoggingService? _loggingService;

    /// <summary>
    /// Startup info from the LoadExtension request, returned by GetService; null before that
    /// request arrives.
    /// </summary>
    private ExtensionStartupInfo? _startupInfo;

    /* extension instance (custom code) */
    private IExtension? _extension;

    /* cache extension customization data */
    private ExtensionDefinition? _definition;
    private string? _iconString;
    private ICustomListService? _customListService;
    private CustomListDefinitionCollection? _customListDefinitions;
    /// <summary>
    /// Maps each custom list ID to its icon string. It is built once in Load and sent with the
    /// LoadExtension response.
    /// </summary>
    private Dictionary<string, string?>? _customListIconStringMap;

    /// <summary>
    /// Only stores settings; nothing is opened until RunAsync.
    /// </summary>
    public ExtensionHost(ILoggingService log, string pipeName, string assemblyPath, string typeName, bool verboseLogging)
    {
        _log = log;
        _pipeName = pipeName;
        _assemblyPath = assemblyPath;
        _typeName = typeName;
        _verboseLogging = verboseLogging;
    }

    /// <summary>
    /// Process ID reported by the host's information message; 0 until that message arrives.
    /// </summary>
    public int HostProcessID { get; private set; }

    /// <summary>
    /// Runs the host until Stop is called. When loadOnly is true, only the completion source is
    /// created and cleared: no pipe is opened, Load is not called, and the method returns at once.
    /// </summary>
    public async Task RunAsync(bool loadOnly)
    {
        /* create completion source */
        _completionSource = new TaskCompletionSource();

        if (!loadOnly)
        {
            /* create ready event */
            _readyEvent = new EventWaitHandle(false, EventResetMode.ManualReset);

            /* open pipe */
            _pipe = new ExtensionPipeClient(_log, _pipeName, _verboseLogging);
            _pipe.Closed += OnPipeClosed;
            _pipe.ReaderFailed += OnPipeReaderFailed;
            _pipe.MessageReceived += OnPipeMessageReceived;

            /* create services */
            _dataService = new DataService(_log, _completionSource, _pipe);
            // Both services share the completion source and pipe client. They exist before Load,
            // so an extension constructor that receives this host can already fetch them through
            // GetService.
            _loggingService = new LoggingService(_log, _completionSource, _pipe);

            // The returned task is not awaited, so the extension is loaded while the connection is
            // being made. Readiness is judged later by the ready event.
            _pipe.ConnectAsync(5000);

            /* load extension */
            Load();

            /* set static custom list definitions */
            ExtensionPipeClient.CustomListDefinitions = _customListDefinitions;

            /* send host ready message */
            _log.Info($"Start pipe communication with '{_pipeName}'.");
            // Waits up to 3 seconds for the host's information message. If Stop ran first, it has
            // set the event and _stopped, so no exception is thrown and the await below returns at
            // once.
            if (!_readyEvent.WaitOne(3000) && !_stopped)
                throw new InvalidOperationException($"Pipe '{_pipeName}' communication could not be established.");

            /* signal host is ready */
            // Named events exist only on Windows; elsewhere the host watches for a ready file.
            if (!OperatingSystem.IsWindows())
                ReadyFile.Set(_pipeName + ".Ready");
            else if (EventWaitHandle.TryOpenExisting(_pipeName + ".Ready", out var host))
                host.Set();

            /* wait until stopped or error */
            await _completionSource!.Task;

            /* close pipe client */
            _pipe.Close();
            // Clearing the pipe and services after shutdown makes ReportErrorAsync send nothing
            // and GetService return null for them.
            _pipe = null;

            /* cleanup objects */
            _dataService = null;
            _loggingService = null;
        }

        /* cleanup */
        _completionSource = null;
    }

    /// <summary>
    /// Completes the run at most once, and only while RunAsync's completion source exists and is
    /// incomplete; calls before RunAsync or after completion do nothing. The ready event is set
    /// first so a RunAsync still inside its 3-second wait returns at once instead of timing out.
    /// </summary>
    public void Stop()
    {
        if (_completionSource is { Task: { IsCompleted: false } } && !_stopped)
        {
            _stopped = true;

            /* signal ready event */
            try
            {
                _readyEvent?.Set();
            }
            catch
            {
                /* ignore */
            }

            /* set result */
            try
            {
                // Failures are swallowed because Stop is called from pipe event handlers and catch
                // blocks.
                _completionSource?.SetResult();
            }
            catch
            {
                /* ignore */
            }
        }
    }

    /// <summary>
    /// Loads the extension assembly and rejects one whose target framework version is below 8. It
    /// then creates the extension object and fills the cached definition, icon string, custom list
    /// definitions and icon map. Any failure throws, and because RunAsync calls this before waiting
    /// for the host, that exception ends the run.
    /// </summary>
    private void Load()
    {
        _log?.Info("Load extension assembly and create instance.");

        /* load extension assembly */
        _assembly = new ExtensionLoadContext(_assemblyPath).LoadFromAssemblyName(new AssemblyName(Path.GetFileNameWithoutExtension(_assemblyPath)));

        /* check if assembly targets expected .NET Core version */
        try
        {
            if (_assembly.GetCustomAttribute(typeof(TargetFrameworkAttribute)) is TargetFrameworkAttribute tfa)
            {
                var frameworkName = new FrameworkName(tfa.FrameworkName);
                // Example: a TargetFramework of '.NETCoreApp,Version=v6.0' parses to version 6.0;
                // Major 6 is below 8, so the load is refused. An assembly without the attribute
                // passes unchecked.
                if (frameworkName != null && frameworkName.Version != null && frameworkName.Version.Major < 8)
                {
                    throw new InvalidOperationException(
                        $"Extension assembly does not target the expected .NET Framework, it targets '{frameworkName.Identifier} {frameworkName.Version}'.");
                }
            }
        }
        catch (FileNotFoundException ex)
        {
            /* find string "PresentationFramework" in the exception message */
            if (ex.Message.Contains("PresentationFramework"))
            {
                // A FileNotFoundException naming PresentationFramework while reading the
                // attributes is reported as a framework mismatch. Other missing files propagate
                // unchanged.
                throw new InvalidOperationException(
                    $"Extension assembly does not target the expected .NET Framework.");
            }
            throw;
        }

        /* find custom extension type */
        Type? type;
        try
        {
            // throwOnError true makes a missing type throw here instead of returning null. The
            // wrapping exception adds the type and assembly names.
            type = _assembly.GetType(_typeName, true);
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException(
                $"Could not find type '{_typeName}' in assembly with name '{_assembly.FullName}'. [ERROR: {ex.Message}]", ex);
        }

        /* try constructor with IExtensionHost argument (legacy) */
        var constructor = type!.GetConstructor(new[] { typeof(IExtensionHost) });
        // The constructor taking IExtensionHost is preferred and receives this host; the
        // parameterless one is the fallback.
        if (constructor != null)
        {
            // The 'as' cast yields null for a type that does not implement IExtension, and the
            // null check below turns that into an exception.
            _extension = constructor.Invoke(new object[] { this }) as IExtension;
        }
        else
        {
            /* create object without constructor but with parameterless constructor */
            var parameterLessConstructor = type.GetConstructor(Array.Empty<Type>());
            if (parameterLessConstructor != null)
            {
                _extension = parameterLessConstructor.Invoke(Array.Empty<object>()) as IExtension;
            }
        }

        /* check extension object */
        if (_extension == null)
            throw new InvalidOperationException(
                $"Could not find type '{_typeName}' in assembly with name '{_assembly.FullName}' or object does not implement interface '{nameof(IExtension)}'.");

        _log?.Info($"Created instance of type '{_extension.GetType().Name}'.");

        /* GetExtensionDefinition */
        _definition = _extension.GetDefinition().GetOrThrowIfFailed().Value!;

        /* GetIconString */
        _iconString = _extension.GetIconString();

        /* get custom list service */
        _customListService = ((IServiceProvider)_extension).GetService<ICustomListService>();
        // The explicit cast above throws InvalidCastException if the extension is not an
        // IServiceProvider. A missing list service is rejected here.
        if (_customListService == null)
            throw new InvalidOperationException($"Extension does not provide a custom list service.");

        /* get custom list definitions */
        _customListDefinitions = _customListService.GetCustomListDefinitions().GetOrThrowIfFailed().Value!;

        /* build custom list icon string map */
        _customListIconStringMap = new Dictionary<string, string?>();
        foreach (var customListDefinition in _customListDefinitions)
        {
            // Every defined list is fetched once at load time, so a list that cannot be created
            // fails the load rather than a later request.
            var customList = _customListService.GetCustomList(customListDefinition.ID).GetOrThrowIfFailed().Value!;
            // For duplicate IDs, the first definition's icon string is kept.
            if (!_customListIconStringMap.ContainsKey(customListDefinition.ID))
                _customListIconStringMap.Add(customListDefinition.ID, customList.GetIconString());
        }
    }

    /// <summary>
    /// Sends the error only while the pipe is connected and swallows any failure, so callers can
    /// report errors without raising a second exception.
    /// </summary>
    public async Task ReportErrorAsync(Exception error)
    {
        try
        {
            if (_pipe is { IsConnected: true })
                await _pipe.SendErrorAsync(error, 30000);
        }
        catch
        {
            /* ignore */
        }
    }

    /// <summary>
    /// Returns the services created in RunAsync and the startup info from the LoadExtension
    /// request. Each is null before it is set or after shutdown, and any other type yields null.
    /// </summary>
    public object? GetService(Type serviceType)
    {
        if (serviceType == typeof(ILoggingService))
            return _loggingService;
        
        if (serviceType == typeof(IDataService))
            return _dataService;
        
        if (serviceType == typeof(ExtensionStartupInfo))
            return _startupInfo;

        return null;
    }

    /// <summary>
    /// Writes the combined text to the process log and, when the logging service exists, forwards
    /// it through that service too.
    /// </summary>
    public void ReportFatalError(string message, string exceptionText)
    {
        _log?.Error(message + " " + exceptionText);

        _loggingService?.Error(message + " " + exceptionText);
    }

    /// <summary>
    /// A closed pipe ends the run through Stop. Exceptions are swallowed so none escapes from the
    /// event handler.
    /// </summary>
    private void OnPipeClosed(object? sender, EventArgs e)
    {
        try
        {
            /* stop extension when pipe is closed */
            _log?.Info("Pipe closed. Extension will be shut down.");
            Stop();
        }
        catch
        {
            /* ignore */
        }
    }

    /// <summary>
    /// A null Error means the reader was cancelled rather than failed; both cases stop the
    /// extension.
    /// </summary>
    private void OnPipeReaderFailed(object? sender, PipeErrorEventArgs e)
    {
        try
        {
            /* stop extension when pipe reader is failed, e.g. read error */
            if (e.Error == null)
                _log?.Info("Pipe reader cancelled. Extension will be shut down.");
            else
                _log?.Error($"Pipe reader failed ({e.Error.GetBaseException().Message}). Extension will be shut down.");
            Stop();
        }
        catch
        {
            /* ignore */
        }
    }

    /// <summary>
    /// Dispatches every message from the pipe. The host information message releases RunAsync's
    /// wait, commands unload the extension or update element names, and requests get a response
    /// sent back with their ID. Any exception escaping the dispatch is logged, sent to the host as
    /// an error, and stops the extension, so an unknown request type or an unsendable response ends
    /// the run.
    /// </summary>
    private async void OnPipeMessageReceived(object? sender, PipeMessageEventArgs e)
    {
        try
        {
            /* handle HostInformationMessage */
            if (e.Message is HostInformationMessage hostInformationMessage)
            {
                /* store host process Id */
                HostProcessID = hostInformationMessage.ProcessID;

                /* signal ready event */
                _readyEvent!.Set();

                return;
            }

            /* handle CommandMessage */
            if (e.Message is CommandMessage commandMessage)
            {
                // Command IDs without a case are ignored.
                switch (commandMessage.ID)
                {
                    case CommandMessage.CommandID.UnloadExtension:
                        Stop();
                        return;

                    case CommandMessage.CommandID.SetElementNames:
                        // Example: Data 'A||B|' becomes ['A', 'B'] because empty entries are
                        // dropped; null Data gives an empty array.
                        if (_dataService != null)
                            _dataService.ElementNames = (commandMessage.Data ?? string.Empty).Split('|', StringSplitOptions.RemoveEmptyEntries);
                        return;
                }

                return;
            }

            /* handle requests */
            if (e.Message is RequestMessage requestMessage)
            {
                ResponseMessage? responseMessage = null;

                /* handle extension requests */
                switch (e.Message)
                {
                    // Calls no extension code. It stores the startup info and element names and
                    // returns the data cached by Load.
                    case LoadExtensionRequestMessage loadExtensionRequest:
                        {
                            responseMessage = HandleRequestResponse(loadExtensionRequest, new LoadExtensionResponseMessage(), () =>
                            {
                                /* keep startup info */
                                _startupInfo = loadExtensionRequest.Data.StartupInfo;

                                /* store element names in data service */
                                if (_dataService != null)
                                    _dataService.ElementNames = loadExtensionRequest.Data.ElementNames ?? Array.Empty<string>();

                                return Result.FromValue(new ExtensionData
                                {
                                    Definition = _definition!,
                                    IconString = _iconString,
                                    CustomListDefinitions = _customListDefinitions,
                                    CustomListIconStringMap = _customListIconStringMap
                                });
                            });
                        }
                        break;

                    case SetupExtensionRequestMessage setupExtensionRequest:
                        {
                            responseMessage = HandleRequestResponse(setupExtensionRequest, new SetupExtensionResponseMessage(), () =>
                            {
                                return _extension!.Setup();
                            });
                        }
                        break;

                    case CleanupExtensionRequestMessage cleanupExtensionRequest:
                        {
                            responseMessage = HandleRequestResponse(cleanupExtensionRequest, new CleanupExtensionResponseMessage(), () =>
                            {
                                return _extension!.Cleanup();
                            });
                        }
                        break;

                    // Custom list requests use the overload that validates ListID, Data and
                    // Data.ListName and looks up the list before calling it.
                    case CustomListSetupRequestMessage customListSetupRequest:
                        {
                            responseMessage = HandleRequestResponse(customListSetupRequest, new CustomListSetupResponseMessage(), (data, customList) =>
                            {
                                return customList.Setup(data);
                            });
                        }
                        break;

                    case CustomListCleanupRequestMessage customListCleanupRequest:
                        {
                            responseMessage = HandleRequestResponse(customListCleanupRequest, new CustomListCleanupResponseMessage(), (data, customList) =>
                            {
                                return customList.Cleanup(data);
                            });
                        }
                        break;

                    case CustomListCheckDataRequestMessage customListCheckDataRequest:
                        {
                            responseMessage = HandleRequestResponse(customListCheckDataRequest, new CustomListCheckDataResponseMessage(), (data, customList) =>
                            {
                                return customList.CheckData(data);
                            });
                        }
                        break;

                    case CustomListColumnsRequestMessage customListColumnsRequest:
                        {
                            responseMessage = HandleRequestResponse(customListColumnsRequest, new CustomListColumnsResponseMessage(), (data, customList) =>
                            {
                                return customList.GetColumns(data);
                            });
                        }
                        break;

                    case CustomListItemsRequestMessage customListItemsRequest:
                        {
                            responseMessage = HandleRequestResponse(customListItemsRequest, new CustomListItemsResponseMessage(), (data, customList) =>
                            {
                                return customList.GetItems(data);
                            });
                        }
                        break;

                    case CustomListDynamicFunctionsRequestMessage dynamicFunctionsRequest:
                        {
                            responseMessage = HandleRequestResponse(dynamicFunctionsRequest, new CustomListDynamicFunctionsResponseMessage(), (data, customList) =>
                            {
                                return customList.GetDynamicFunctions(data);
                            });
                        }
                        break;

                    case CustomListExecuteFunctionRequestMessage executeFunctionRequest:
                        {
                            responseMessage = HandleRequestResponse(executeFunctionRequest, new CustomListExecuteFunctionResponseMessage(), (data, customList) =>
                            {
                                // Besides the list data, the request's Context is passed to the
                                // function.
                                return customList.ExecuteFunction(data, executeFunctionRequest.Context);
                            });
                        }
                        break;
                }

                // A RequestMessage of a type without a case leaves responseMessage null. The
                // exception thrown then reaches the catch below and stops the extension.
                if (responseMessage != null)
                    await _pipe!.SendResponseAsync(responseMessage, 30000);
                else
                    HandleUnhandledMessageType($"No response message created for request message '{e.Message.GetType().Name}'.");

                return;
            }

            /* handle other messages */
            HandleUnhandledMessageType($"Unhandled message type '{e.Message.GetType().Name}' received.");
        }
        catch (Exception ex)
        {
            /* report error */
            _log?.Error(ex.Message);

            // Sending can fail when the pipe is already gone. That error is only logged, so Stop
            // still runs.
            try
            {
                await _pipe!.SendErrorAsync(ex, 30000);
            }
            catch (Exception sendError)
            {
                _log?.Error(sendError.Message);
            }

            /* stop extension */
            Stop();
        }
    }

    /// <summary>
    /// Always throws. A non-blank text is wrapped into the message; null or blank text gives a
    /// generic one.
    /// </summary>
    private void HandleUnhandledMessageType(string? errorMessage)
    {
        if (errorMessage.IsNotNullOrWhiteSpace())
        {
            errorMessage = $"Unhandled message type '{errorMessage}' received.";
            _log?.Error(errorMessage);
            throw new InvalidOperationException(errorMessage);
        }

        throw new InvalidOperationException("Unhandled message.");
    }

    /// <summary>
    /// Copies the request ID to the response so the host can pair them. Any exception from
    /// executeFunc becomes an error result instead of escaping.
    /// </summary>
    private TResponse HandleRequestResponse<TRequest, TValue, TResponse>(TRequest request, TResponse response, Func<Result<TValue>> executeFunc)
        where TRequest : RequestMessage
        where TResponse : ResultResponseMessage<TValue>
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(response);

        response.RequestID = request.ID;

        try
        {
            response.Result = executeFunc();
        }
        catch (Exception ex)
        {
            response.Result = Result.FromError<TValue>(ex);
        }

        return response;
    }

    /// <summary>
    /// Validates the request before any extension code runs. For example, a ListID of '  ' raises
    /// ArgumentException, which becomes an error result that still carries the request ID.
    /// </summary>
    private TResponse HandleRequestResponse<TRequest, TValue, TResponse>(TRequest request, TResponse response, Func<CustomListData, ICustomList, Result<TValue>> executeFunc)
        where TRequest : CustomListDataRequestMessage
        where TResponse : ResultResponseMessage<TValue>
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(response);

        response.RequestID = request.ID;

        try
        {
            if (string.IsNullOrWhiteSpace(request.ListID))
                throw new ArgumentException("ListID is not defined.", nameof(request));

            if (request.Data == null)
                throw new ArgumentException("Data is not defined.", nameof(request));

            if (string.IsNullOrWhiteSpace(request.Data.ListName))
                throw new ArgumentException("Data.ListName is not defined.", nameof(request));

            var customList = _customListService!.GetCustomList(request.ListID).GetOrThrowIfFailed().Value!;
            
            response.Result = executeFunc(request.Data, customList);
        }
        catch (Exception ex)
        {
            response.Result = Result.FromError<TValue>(ex);
        }

        return response;
    }
}
