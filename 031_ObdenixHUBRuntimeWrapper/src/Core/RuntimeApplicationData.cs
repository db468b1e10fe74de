/*
 * Holds runtime-wide state in static members. Some read through to the current runtime
 * application; others are set elsewhere and shared by the managers in this namespace. CleanupAsync
 * resets the flow and database state.
 */
using System.Threading.Tasks;
using Obdenix.HUB.RuntimeWrapper.ExtensionKit;
using Obdenix.Runtime;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.HUB.RuntimeWrapper.Core;

internal static class RuntimeApplicationData
{
    /// <summary>
    /// These pass-throughs read RuntimeApplication.Current on every access, so they throw if no
    /// runtime application is current.
    /// </summary>
    public static string ObdenixId => RuntimeApplication.Current.ProjectID;

    public static string Title { get; set; } = string.Empty;

    public static string FlowFolder { get; set; } = string.Empty;

    public static string AssociatedHostname => RuntimeApplication.Current.HostName;

    public static string AssociatedAddress { get; set; }

    public static Obdenix.Runtime.Data Data => RuntimeApplication.Current.Data;

    public static ConnectionCollection Connections => RuntimeApplication.Current.ConnectionCollection;

    public static FlowCollection Flows { get; set; }

    public static FunctionScriptCollection FunctionScriptCollection { get; set; } = new FunctionScriptCollection();

    public static FlowManager FlowManager { get; set; }

    public static bool DatabaseAvailable { get; set; } = false;

    public static string HubDatabaseConnectionString { get; set; }

    public static bool HubMqttEnabled { get; set; }

    public static string HubMqttBroker { get; set; }

    public static int HubMqttPort { get; set; }

    internal static RuntimeExtensionManager ExtensionManager { get; set; }

    public static async Task CleanupAsync()
    {
        DatabaseAvailable = false;
        FunctionScriptCollection = new FunctionScriptCollection();
        Flows = null;
        // The flow manager is cleaned up before its reference is dropped; if none is set, the call
        // is skipped.
        FlowManager?.Cleanup();
        FlowManager = null;
    }
}
