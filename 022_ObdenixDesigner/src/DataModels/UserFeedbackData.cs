using Newtonsoft.Json;

namespace Obdenix.Designer.DataModels;

/// <summary>
/// The usage record the Designer sends when the user allows feedback: who (a hash), which project and which
/// Designer versions made it.
/// </summary>
public class UserFeedbackData
{
    public UserFeedbackData(string userHash, string projectId, bool isDev, PackageInfo package)
    {
        UserHash = userHash;
        ProjectId = projectId;
        IsDev = isDev;
        ProjectVersion = package?.Manifest?.Version;
        CreatedDesignerVersion = package?.Manifest?.CreatedDesignerVersion;
        Resolution = package?.Manifest?.Resolution;
    }

    public string UserHash { get; }

    public string ProjectId { get; }

    public bool IsDev { get; }

    public string ProjectVersion { get; }

    public string CreatedDesignerVersion { get; }

    public string Resolution { get; }

    public string ToJson()
    {
        return JsonConvert.SerializeObject(this);
    }
}
