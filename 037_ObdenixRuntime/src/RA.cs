/*
 * Names runtime services and state items, from the project ID and host name through the managers
 * and hub links to the broadcast lock, as one flags-attributed enum.
 */
using System;

namespace Obdenix.Runtime
{
    [Flags]
    public enum RA
    {
        /// <summary>
        /// ProjectID takes the implicit value 0 and each later member counts up by one, so
        /// inserting a member mid-list renumbers every member after it.
        /// </summary>
        ProjectID,

        HostName,

        Data,

        FlowManager,

        DispatcherManager,

        FileManager,

        FolderManager,

        ResourceManager,

        DatabaseManager,

        HubFlowStepManager,

        QueryListElementParametersItemsCacheManager,

        ScreenshotManager,

        ConnectionCollection,

        ConnectionUserData,

        ScriptEvaluator,

        ObdenixHubMQTT,

        ObdenixHubData,

        LocalCertificatesFolder,
        
        ConditionalFormatting,
        
        Events,
        
        ErrorHandling,
        
        ScriptingDescriptors,
        
        DataSourceCreators,
        
        ScreenView,
        
        ScreenViewLogHandler,

        TimeServer,

        ManagementServiceClient,

        LogFlowData,

        BroadcastLock
    }
}
