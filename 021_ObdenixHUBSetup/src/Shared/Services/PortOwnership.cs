using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Obdenix.HUB.Setup.Services;

namespace Obdenix.HUB.Setup.Shared.Services;

/// <summary>
/// Detects TCP ports that are already in use by something that is NOT this installation. Asking the SCM
/// whether a name is taken answers "is something called X running?"; it never asks whether something is
/// listening on a port.
/// </summary>
public static class PortOwnership
{
    // A listener that belongs to another installation, ready for its failure message.
    public sealed class PortConflict
    {
        public int Port { get; set; }
        public string? Owner { get; set; }

        public override string ToString() => $"port {Port} is in use by {Owner}";
    }

    internal sealed class ListenerProcess
    {
        public ListenerProcess(int pid, string name, string? imagePath)
        {
            Pid = pid;
            Name = name;
            ImagePath = imagePath;
        }

        public int Pid { get; }
        public string Name { get; }
        public string? ImagePath { get; }
    }

    internal const int SystemPid = 4;

    // The snapshot: every TCP listener's local port together with the PID that owns it, read from the
    // owner-PID listener table.
    [DllImport("iphlpapi.dll", SetLastError = true)]
    private static extern uint GetExtendedTcpTable(IntPtr pTcpTable, ref int dwOutBufLen, bool sort, int ipVersion, int tableClass, int reserved);

    private const int AfInet = 2;
    private const int AfInet6 = 23;
    private const int TcpTableOwnerPidListener = 3;
    private const int TcpStateListen = 2;

    // Row layouts, read by offset because the rows are fixed-size records.
    private const int Row4Size = 24;       // state, localAddress, localPort, remoteAddress, remotePort, owningPid
    private const int Row4State = 0;
    private const int Row4LocalPort = 8;   // network byte order in the low 16 bits
    private const int Row4Pid = 20;

    private const int Row6Size = 56;       // localAddress[16], localScopeId, localPort, remoteAddress[16], remoteScopeId, remotePort, state, pid
    private const int Row6State = 48;
    private const int Row6LocalPort = 20;
    private const int Row6Pid = 52;

    // Every port in {ports} that something outside {ownPaths} is listening on. A port we own doesn't
    // count — those rows are an upgrade updating the installation it's standing on.
    public static IReadOnlyList<PortConflict> FindForeignConflicts(IEnumerable<int> ports, IEnumerable<string> ownPaths)
    {
        var conflicts = new List<PortConflict>();
        // Zero and negative entries are dropped and duplicates collapse, so each port is checked
        // and reported at most once; a null or empty list yields no conflicts without touching the
        // TCP tables.
        var candidates = ports?.Where(p => p > 0).Distinct().ToList() ?? new List<int>();
        if (candidates.Count == 0) return conflicts;

        var own = ownPaths?.Where(p => !string.IsNullOrWhiteSpace(p)).ToList() ?? new List<string>();

        HashSet<int> listeningPorts;
        try
        {
            // The cheap managed listener list gates the per-port PID lookup, so the raw table is
            // only read for ports that are actually taken.
            listeningPorts = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Select(l => l.Port).ToHashSet();
        }
        catch (Exception ex)
        {
            // Port ownership is advisory. If the enumeration itself fails, fall back to letting the install
            // run and getting its own specific failure out of the service layer.
            LogService.LogWarning("Could not enumerate listening ports: " + ex.Message);
            return conflicts;
        }

        foreach (var port in candidates)
        {
            if (!listeningPorts.Contains(port)) continue;

            // Null here means every listener on the port belongs to this installation, so the port
            // is not reported.
            var owner = DescribeForeignOwner(port, own);
            if (owner != null) conflicts.Add(new PortConflict { Port = port, Owner = owner });
        }

        return conflicts;
    }

    // Says who's actually listening on a port that is known to be taken, or null when it turns out to be
    // us. Resolving the IIS site also explains HTTP.sys's PID 4 answer.
    private static string? DescribeForeignOwner(int port, IReadOnlyList<string> ownPaths)
    {
        IReadOnlyList<int> pids;
        try
        {
            // A failed PID lookup becomes an empty list, which Decide treats like an HTTP.sys
            // holder and hands to the IIS check.
            pids = OwningProcessIds(port);
        }
        catch (Exception ex)
        {
            LogService.LogWarning($"Could not identify the process on port {port}: {ex.Message}");
            pids = Array.Empty<int>();
        }

        // PID 4 is filtered out before DescribeProcess because it cannot be inspected as an
        // ordinary process; it is still passed in the raw pid list so Decide can see it.
        return Decide(
            pids.Where(p => p != SystemPid).Select(DescribeProcess).ToList(),
            pids,
            () => DescribeHttpSysOwner(port, ownPaths),
            ownPaths);
    }

    // The pure part: given what IIS reports for the port and whatever names the listening processes, who
    // owns it. Null means it's us.
    internal static string? Decide(
        IReadOnlyList<ListenerProcess> processes,
        IReadOnlyList<int> pids,
        Func<string?>? describeHttpSysOwner,
        IReadOnlyList<string> ownPaths)
    {
        // The first foreign process wins; an unreadable image path never counts as ours, so an
        // uninspectable process is reported rather than ignored.
        foreach (var process in processes ?? Array.Empty<ListenerProcess>())
        {
            if (IsOurs(process.ImagePath, ownPaths))
                continue;
            return string.IsNullOrEmpty(process.ImagePath)
                ? $"another application ({process.Name}, PID {process.Pid})"
                : $"{process.Name} ({process.ImagePath})";
        }

        // No ordinary owner means HTTP.sys is holding the port, and the PID the table gives us for that
        // is always 4 — which is the kernel, not something anyone can stop. Name the actual owner.
        if (pids == null || pids.Count == 0 || pids.Contains(SystemPid))
            return describeHttpSysOwner?.Invoke();

        // Every listener found here was ours.
        return null;
    }

    private static string? DescribeHttpSysOwner(int port, IReadOnlyList<string> ownPaths)
    {
        try
        {
            // Only a successful config read that names a site for this port is used; anything else
            // falls through to the generic answer.
            var owners = IisConfigReader.GetPortsBoundByOtherSites(null, out var configRead);
            if (configRead && owners.TryGetValue(port, out var siteName))
            {
                var path = IisConfigReader.GetSitePhysicalPath(siteName, out var pathRead);
                if (IsOurs(path, ownPaths))
                    return null; // one of ours after all

                return string.IsNullOrEmpty(path) ? $"IIS site '{siteName}'" : $"IIS site '{siteName}' ({path})";
            }
        }
        catch (Exception ex)
        {
            LogService.LogWarning($"Could not check IIS bindings for port {port}: {ex.Message}");
        }

        // Reached when IIS has no binding for the port or could not be read, so the port is still
        // reported as taken by an unnamed owner.
        return "another application";
    }

    private static ListenerProcess DescribeProcess(int pid)
    {
        try
        {
            using var process = Process.GetProcessById(pid);
            return new ListenerProcess(pid, process.ProcessName, ProcessPathScope.TryGetImagePath(process));
        }
        catch (Exception ex)
        {
            LogService.LogWarning($"Could not inspect process {pid} on a chosen port: {ex.Message}");
            return new ListenerProcess(pid, "unknown", null);
        }
    }

    // True when the image lives inside one of this installation's own directories.
    private static bool IsOurs(string? imagePath, IReadOnlyList<string> ownPaths)
    {
        // Without a path there is nothing to match, so the listener is treated as foreign.
        if (string.IsNullOrWhiteSpace(imagePath)) return false;

        foreach (var own in ownPaths)
        {
            // Exact equality covers an own path that is the image file itself; the second check
            // covers images anywhere beneath an own directory.
            if (IisConfigReader.PathsEqual(imagePath, own)) return true;
            if (ProcessPathScope.IsUnderInstallPath(imagePath, own)) return true;
        }
        return false;
    }

    // Every PID that has {port} in the LISTENING state, over IPv4 and IPv6.
    private static IReadOnlyList<int> OwningProcessIds(int port)
    {
        var pids = new List<int>();
        CollectOwners(port, AfInet, Row4Size, Row4State, Row4LocalPort, Row4Pid, pids);
        CollectOwners(port, AfInet6, Row6Size, Row6State, Row6LocalPort, Row6Pid, pids);
        // A dual-stack listener appears in both the IPv4 and IPv6 tables, so the same PID can be
        // collected twice.
        return pids.Distinct().ToList();
    }

    private static void CollectOwners(int port, int family, int rowSize, int stateOffset, int portOffset, int pidOffset, List<int> pids)
    {
        var size = 0;
        // The first call with a null buffer only reports the required size; its return code is
        // expected to signal an insufficient buffer and is ignored.
        GetExtendedTcpTable(IntPtr.Zero, ref size, false, family, TcpTableOwnerPidListener, 0);
        if (size <= 0) return;

        var buffer = Marshal.AllocHGlobal(size);
        try
        {
            // The table can grow between the two calls, so a non-zero result here just skips this
            // address family rather than retrying.
            if (GetExtendedTcpTable(buffer, ref size, false, family, TcpTableOwnerPidListener, 0) != 0)
                return;

            var rows = Marshal.ReadInt32(buffer);
            // The table starts with a 4-byte row count, and fixed-size rows follow it directly.
            var row = IntPtr.Add(buffer, sizeof(int));
            for (var i = 0; i < rows; i++)
            {
                if (Marshal.ReadInt32(row, stateOffset) == TcpStateListen
                    && PortFromNetworkOrder(Marshal.ReadInt32(row, portOffset)) == port)
                {
                    pids.Add(Marshal.ReadInt32(row, pidOffset));
                }
                row = IntPtr.Add(row, rowSize);
            }
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }

    // The port sits in the low 16 bits, byte-swapped.
    internal static int PortFromNetworkOrder(int raw) => ((raw & 0xFF) << 8) | ((raw >> 8) & 0xFF);
}
