/*
 * Holds one process-wide set of services, settings and delegate hooks that host code assigns
 * before runtime features use them. CheckAccess groups these members into features named by RA
 * flags. For each requested feature it makes sure every member of the group is set. At the first
 * gap it throws, or it logs and returns false, depending on the arguments.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml.Linq;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;
using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime
{
    public class RuntimeApplication
    {
        /// <summary>
        /// Created eagerly. The constructor is private, so this is the only instance.
        /// </summary>
        public static RuntimeApplication Current { get; } = new RuntimeApplication();

        public static Version DotNetVersion { get; } = Environment.Version;

        /// <summary>
        /// Null when the process has no entry assembly, and then IsRuntimeHost below is false.
        /// </summary>
        public static string EntryAssemblyName { get; } = Assembly.GetEntryAssembly()?.GetName().Name;

        /// <summary>
        /// Uses an ordinal substring test. For example, "Obdenix.Runtime.Host" gives true, but
        /// "Obdenix.Runtime" gives false because there is no dot after "Runtime".
        /// </summary>
        public static bool IsRuntimeHost { get; } = EntryAssemblyName?.Contains(".Runtime.") ?? false;

        public static ExitPoints ExitPoints { get; } = new ExitPoints();

        public string ProjectID { get; set; }

        public string HostName { get; set; }

        public Data Data { get; set; }

        public FlowManager FlowManager { get; set; }

        public IScreenshotManager ScreenshotManager { get; set; }

        public IDispatcherManager DispatcherManager { get; set; }

        public IFileManager FileManager { get; set; }

        public IFolderManager FolderManager { get; set; }

        public IResourceManager ResourceManager { get; set; }

        public IDatabaseManager DatabaseManager { get; set; }

        public IHubFlowStepManager HubFlowStepManager { get; set; }

        public IQueryListElementParametersItemsCacheManager QueryListElementParametersItemsCacheManager { get; set; }

        public ConnectionCollection ConnectionCollection { get; set; }

        public ScriptEvaluator ScriptEvaluator { get; set; }

        public string ObdenixHubUrl { get; set; }

        public string ObdenixHubMQTTServer { get; set; }

        public int? ObdenixHubMQTTServerPort { get; set; }

        public bool? ObdenixHubIsMQTTSecureChannel { get; set; }

        public string ObdenixHubUserGroupKey { get; set; }

        public string LocalCertificatesFolder { get; set; }

        public bool IsInDebugMode { get; set; }

        public Action<string> ApplyRulesByChangedDatasourceForConditionalFormattingAction { get; set; }

        public Func<Exception, string> GetFinalErrorMessageFunc { get; set; }

        public Func<string, string, Task> CallDataSourceUpdateFailedEventAsyncFunc { get; set; }

        public Action<Exception, string> HandleScriptErrorAction { get; set; }

        public Func<int> GetScreenViewCountFunc { get; set; }

        public Func<string, object, object[], string> CreateMessageForScreenViewFunc { get; set; }

        public Func<Connection, DynValue> GetConnectionUserDataFromIDFunc { get; set; }

        public Func<DispatchingUserDataDescriptor, LowercaseDispatchingUserDataDescriptor> CreateLowercaseDispatchingUserDataDescriptorFunc { get; set; }

        public Func<DataElement, Scripting.IListElementUserData, DynValue> ToDynValueFunc { get; set; }

        public Func<DataElement, string, bool, IMemberDescriptor> ToMemberDescriptorFunc { get; set; }

        public Func<DataElement, object> ToListUserDataFunc { get; set; }

        public Func<DataElement, string, IMemberDescriptor> ToListMemberDescriptorFunc { get; set; }

        public Func<XElement, DataElement> ToDataSourceFromXmlFunc { get; set; }

        public Func<StoreName, X509Certificate2Collection, Task<string>> ManagementServiceClientCallAddLocalCertificatesAsyncFunc { get; set; }

        public Func<StoreName, X509Certificate2Collection, Task<string>> ManagementServiceClientCallRemoveLocalCertificatesAsyncFunc { get; set; }

        public Func<Task<bool>> CheckTimeserverFuncAsync { get; set; }

        /// <summary>Starts listening on an edge device's message broker topic (device, message handler, error handler, reconnect).</summary>
        public Func<ObdenixEdgeDevice, EventHandler<Obdenix.Common.AzureServiceBus.TopicMessageReceivedEventArgs>, EventHandler<ExceptionEventArgs>, bool, Task> MessageBrokerServiceStartTopicServerAsyncFunc { get; set; }

        public Action<Flow, FlowTrigger, string> LogFlowStartAction { get; set; }

        public Action<Flow, FlowStep, Exception> LogFlowStepAction { get; set; }

        public INetworkBroadcastLock BroadcastLock { get; set; }

        /// <summary>
        /// Only DispatcherManager gets a default, so RA.DispatcherManager passes from the start.
        /// Every other feature fails CheckAccess until its members are assigned.
        /// </summary>
        private RuntimeApplication()
        {
            DispatcherManager = new DefaultDispatcherManager();
        }

        /// <summary>
        /// Uses abort = true, so a missing feature always throws RuntimeApplicationException
        /// instead of returning false.
        /// </summary>
        public bool CheckAccess(params RA[] flags)
        {
            return CheckAccess(true, true, flags);
        }

        internal bool CheckAccess(bool abort, params RA[] flags)
        {
            return CheckAccess(abort, true, flags);
        }

        /// <summary>
        /// The dictionary is rebuilt on each call from the current property values, so members
        /// assigned since an earlier check are seen. MessageBrokerServiceStartTopicServerAsyncFunc
        /// and GetFinalErrorMessageFunc have no entry, so no flag checks them. A group passes only
        /// if every member is set. For example, RA.ObdenixHubMQTT with server "broker", port 1883
        /// and secure-channel null fails on the third value.
        /// </summary>
        internal bool CheckAccess(bool abort, bool log, params RA[] flags)
        {
            var dictionary = new Dictionary<RA, object[]>
            {
                {RA.ProjectID, new object[] {ProjectID}},
                {RA.HostName, new object[] {HostName}},
                {RA.Data, new object[] {Data}},
                {RA.FlowManager, new object[] {FlowManager}},
                {RA.DispatcherManager, new object[] {DispatcherManager}},
                {RA.FileManager, new object[] {FileManager}},
                {RA.FolderManager, new object[] {FolderManager}},
                {RA.ResourceManager, new object[] {ResourceManager}},
                {RA.DatabaseManager, new object[] {DatabaseManager}},
                {RA.HubFlowStepManager, new object[] {HubFlowStepManager}},
                {RA.QueryListElementParametersItemsCacheManager, new object[] {QueryListElementParametersItemsCacheManager}},
                {RA.ConnectionCollection, new object[] {ConnectionCollection}},
                {RA.ConnectionUserData, new object[] {GetConnectionUserDataFromIDFunc}},
                {RA.ScriptEvaluator, new object[] {ScriptEvaluator}},
                {RA.ObdenixHubMQTT, new object[] {ObdenixHubMQTTServer, ObdenixHubMQTTServerPort, ObdenixHubIsMQTTSecureChannel}},
                {RA.ObdenixHubData, new object[] {ObdenixHubUrl, ObdenixHubUserGroupKey}},
                {RA.LocalCertificatesFolder, new object[] {LocalCertificatesFolder}},
                {RA.ConditionalFormatting, new object[] {ApplyRulesByChangedDatasourceForConditionalFormattingAction}},
                {RA.Events, new object[] {CallDataSourceUpdateFailedEventAsyncFunc}},
                {RA.ErrorHandling, new object[] {HandleScriptErrorAction}},
                {
                    RA.ScriptingDescriptors,
                    new object[]
                    {
                        CreateLowercaseDispatchingUserDataDescriptorFunc,
                        ToDynValueFunc,
                        ToMemberDescriptorFunc,
                        ToListUserDataFunc,
                        ToListMemberDescriptorFunc
                    }
                },
                {RA.DataSourceCreators, new object[] {ToDataSourceFromXmlFunc}},
                {RA.ScreenView, new object[] {GetScreenViewCountFunc}},
                {RA.ScreenViewLogHandler, new object[] {CreateMessageForScreenViewFunc}},
                {RA.ScreenshotManager, new object[] {ScreenshotManager}},
                {RA.TimeServer, new object[] {CheckTimeserverFuncAsync}},
                {RA.ManagementServiceClient, new object[] {ManagementServiceClientCallAddLocalCertificatesAsyncFunc, ManagementServiceClientCallRemoveLocalCertificatesAsyncFunc}},
                {
                    RA.LogFlowData,
                    new object[] {LogFlowStartAction, LogFlowStepAction}
                },
                {RA.BroadcastLock, new object[] {BroadcastLock}}
            };

            foreach (var flag in flags)
            {
                // A flag with no entry in the dictionary is skipped and counts as available.
                if(!dictionary.TryGetValue(flag, out var args))
                {
                    continue;
                }

                var message = $"Feature ({flag}) is not defined in {nameof(RuntimeApplication)} class.";
               
                // Every value in the group must be set. A boxed int? or bool? with no value is
                // null, so an unset MQTT port fails RA.ObdenixHubMQTT.
                foreach (var arg in args)
                {
                    // A non-null value passes, except a string for which the IsNullOrEmpty
                    // extension returns true.
                    if (arg != null && !(arg is string value && value.IsNullOrEmpty()))
                    {
                        continue;
                    }

                    if (abort)
                    {
                        // abort wins over log. When the exception is thrown, nothing is logged
                        // here and the remaining flags are not checked.
                        throw new RuntimeApplicationException(message);
                    }

                    if (log)
                    {
                        Log.Error(message);
                    }

                    // Stops at the first missing value, so later values and flags are not checked.
                    return false;
                }
            }

            // Also reached when flags is empty, so calling with no flags returns true.
            return true;
        }
    }
}
