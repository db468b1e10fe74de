using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Obdenix.Designer.Core;

/// <summary>
/// Represents a proxy on the local computer.
/// </summary>
public class Proxy
{
    #region Properties

    /// <summary>
    /// Excluded from JSON because it is derived from Address alone; a proxy with only bypass
    /// entries still counts as empty.
    /// </summary>
    [JsonIgnore]
    public bool IsEmpty => string.IsNullOrEmpty(Address);

    /// <summary>
    /// Gets or sets the IP address and port number of the proxy server.
    /// </summary>
    /// <example>localhost:8888</example>
    public string Address { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the local address to bypass the proxy server.
    /// </summary>
    public bool BypassProxyOnLocal { get; set; }

    /// <summary>
    /// Gets or sets a list of addresses that should bypass the proxy server.
    /// </summary>
    public string[] BypassList { get; set; }

    #endregion

    #region Constructor

    /// <summary>
    /// Parameterless constructor used by deserialization; BypassList starts empty so callers need
    /// no null check.
    /// </summary>
    public Proxy()
    {
        BypassList = Array.Empty<string>();
    }

    /// <summary>
    /// Initializes a new instance of the Proxy class.
    /// </summary>
    /// <param name="address">The IP address and port number of the proxy server.</param>
    public Proxy(string address) : this(address, false)
    {
    }

    /// <summary>
    /// Initializes a new instance of the Proxy class.
    /// </summary>
    /// <param name="address">The IP address and port number of the proxy server.</param>
    /// <param name="bypassProxyOnLocal">true to bypass the proxy server for local addresses; otherwise, false.</param>
    public Proxy(string address, bool bypassProxyOnLocal) : this(address, bypassProxyOnLocal, Array.Empty<string>())
    {
    }

    /// <summary>
    /// Initializes a new instance of the Proxy class.
    /// </summary>
    /// <param name="address">The IP address and port number of the proxy server.</param>
    /// <param name="bypassProxyOnLocal">true to bypass the proxy server for local addresses; otherwise, false.</param>
    /// <param name="bypassList">A list of addresses that should bypass the proxy server.</param>
    public Proxy(string address, bool bypassProxyOnLocal, string[] bypassList)
    {
        Address = address;
        BypassProxyOnLocal = bypassProxyOnLocal;
        // The array is stored as given, so a null passed here stays null until deserialization
        // runs.
        BypassList = bypassList;
    }

    /// <summary>
    /// Runs after deserialization and restores an empty bypass list when the JSON held null or
    /// omitted the value.
    /// </summary>
    [OnDeserialized]
    internal void OnDeserializingMethod(StreamingContext context)
    {
        if (BypassList == null)
        {
            BypassList = Array.Empty<string>();
        }
    }

    #endregion
}
