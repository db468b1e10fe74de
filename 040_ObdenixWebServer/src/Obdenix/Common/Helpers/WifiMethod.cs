/*
 * Names three Wi-Fi connection methods; Default has value 0.
 */
#nullable enable

namespace Obdenix.Common.Helpers;

public enum WifiMethod {
    Default,
    Enterprise,
    Wps
}
