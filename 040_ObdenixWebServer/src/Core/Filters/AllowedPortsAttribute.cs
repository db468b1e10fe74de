using System;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Obdenix.WebServer.Core.Filters;

/// <summary>
/// Restricts an action to the ports listed in a semicolon-separated string, for example "80;40405".
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
public class AllowedPortsAttribute : ActionFilterAttribute
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="AllowedPortsAttribute"/> class.
    /// </summary>
    /// <param name="ports">The ports.</param>
    public AllowedPortsAttribute(string ports)
    {
        _ports = ports;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AllowedPortsAttribute"/> class.
    /// </summary>
    /// <param name="port">The port.</param>
    public AllowedPortsAttribute(int port)
    {
        _ports = Convert.ToString(port, CultureInfo.InvariantCulture);
    }

    #endregion

    #region Methods

    /// <inheritdoc />
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        // A host without a port gives an empty string, which matches no listed port, so the
        // request is refused.
        var requestPort = Convert.ToString(context?.HttpContext.Request.Host.Port, CultureInfo.InvariantCulture);

        // Entries are compared as exact strings, so spaces in "80; 443" make " 443" never match.
        var ports = _ports.Split(';').ToList();

        if (!ports.Contains(requestPort))
        {
            // The 404 hides the action on other ports instead of reporting it as forbidden.
            context.Result = new NotFoundObjectResult(null);
            return;
        }

        base.OnActionExecuting(context);
    }

    #endregion

    #region Fields

    private readonly string _ports;

    #endregion
}
