/*
 * Groups the request shapes for web runtime operations; most carry a string application or
 * instance ID, or an integer device or user ID, plus a new name, a flag or a list. None holds
 * logic, and each is a plain settable property bag. Only the overview-state request sets defaults.
 */
using System.Collections.Generic;
using Obdenix.HUB.Common;

namespace Obdenix.HUB.BLL.DTO.Request.WebRuntime;

public class WebRuntimeProjectRequest
{
    public string ApplicationId { get; set; }
}

public class WebRuntimeInstanceRequest
{
    public string InstanceId { get; set; }
}

public class WebRuntimeExportLogsRequest
{
    public string InstanceId { get; set; }
    /// <summary>
    /// Log levels travel as raw integers beside the ExportAll flag, and nothing here checks the two
    /// against each other.
    /// </summary>
    public List<int> Levels { get; set; }
    public bool ExportAll { get; set; }
}

public class WebRuntimeCreateRequest
{
    /// <summary>
    /// A long rather than an int, unlike the other IDs in this file, so values past int range fit.
    /// </summary>
    public long FileManagementBlobHeadId { get; set; }
}

public class WebRuntimeRenameRequest
{
    public string ApplicationId { get; set; }
    public string Name { get; set; }
}

public class WebRuntimeInstanceRenameRequest
{
    public string InstanceId { get; set; }
    public string Name { get; set; }
}

public class WebRuntimeClientRenameRequest
{
    public string InstanceId { get; set; }
    /// <summary>
    /// Nullable, unlike DeviceId in the device requests, so a client rename can leave the device
    /// out.
    /// </summary>
    public int? DeviceId { get; set; }
    public string Name { get; set; }
}

public class WebRuntimeDeviceLicenseRequest
{
    public int DeviceId { get; set; }
    public bool Licensed { get; set; }
}

public class WebRuntimeDeviceRenameRequest
{
    public int DeviceId { get; set; }
    public string Name { get; set; }
}

public class WebRuntimeUserLicenseRequest
{
    public int UserId { get; set; }
    public bool Licensed { get; set; }
}

public class WebRuntimeInstanceVariablesRequest
{
    public string InstanceId { get; set; }
    /// <summary>
    /// Variables arrive as one string, not a list, so any parsing is left to the reader.
    /// </summary>
    public string UploadDefinedVariables { get; set; }
}

public class WebRuntimeInstanceAccessRequest
{
    public string InstanceId { get; set; }
    public bool Enabled { get; set; }
}

public class WebRuntimeOverviewStateRequest
{
    /// <summary>
    /// Both lists start empty, so an omitted list reads as empty rather than null.
    /// </summary>
    public List<string> CollapsedProjects { get; set; } = [];
    public List<string> ExpandedInstances { get; set; } = [];
}

// ---- List Sorting ----

/// <summary>
/// Request to save the sort state for a single list.
/// </summary>
public class WebRuntimeListSortRequest
{
    /// <summary>
    /// The list key.
    /// </summary>
    public string List { get; set; }

    /// <summary>
    /// The field to sort by.
    /// </summary>
    public string Field { get; set; }

    /// <summary>
    /// <c>true</c> for ascending, <c>false</c> for descending.
    /// </summary>
    public bool Ascending { get; set; }
}

/// <summary>
/// A single sort entry.
/// </summary>
public class WebRuntimeListSortEntry
{
    /// <summary>
    /// Same field and direction pair as the sort request, minus the list key.
    /// </summary>
    public string Field { get; set; }
    public bool Ascending { get; set; }
}
