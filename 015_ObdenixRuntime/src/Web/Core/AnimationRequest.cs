namespace Obdenix.Runtime.Web.Core;

/// <summary>
/// Ein einzelner Animations-Aufruf mit seinem Ziel-Screen.
/// </summary>
public sealed record AnimationRequest(string ScreenTitle, string ControlName
    , string AnimationName, int RepeatCount);
