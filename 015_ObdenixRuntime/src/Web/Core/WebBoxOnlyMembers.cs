using Obdenix.Common.Logging;

namespace Obdenix.Runtime.Web.Core;

/// <summary>
/// Reports script members that only a box (the device runtime) can carry out. Each member is logged once per
/// instance, so a script calling it in a loop does not flood the log.
/// </summary>
internal sealed class WebBoxOnlyMembers
{
    private readonly HashSet<string> _reported = new(StringComparer.OrdinalIgnoreCase);

    public void Report(string member)
    {
        lock (_reported)
        {
            if (!_reported.Add(member))
                return;
        }

        _ = Log.Warning($"'{member}' is only available on a box; the web runtime ignores it.");
    }
}
