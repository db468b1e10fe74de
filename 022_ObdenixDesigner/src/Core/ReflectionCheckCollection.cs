using System.Collections.ObjectModel;

namespace Obdenix.Designer.Core;

/// <summary>
/// Collection of reflection check failures; empty means every check passed.
/// </summary>
public class ReflectionCheckCollection : Collection<ReflectionCheckResult>
{
    #region Methods

    public void AddMessage(string message)
    {
        Add(new ReflectionCheckResult(message));
    }
    #endregion
}
