/*
 * Defines an abstract base for list elements that fetch data from a URI, which may contain script.
 * Setup turns Uri into PreparedUri, and GetEvaluatedUri evaluates that prepared text each time it
 * is called. Validate requires a URI, a non-negative MaxItems and at least one column with both
 * names set. LoadDataFromXml reads the Uri attribute, an Authentication child that selects the
 * web-auth class by type name, and MaxItems.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Obdenix.Common;

namespace Obdenix.Runtime;

/// <summary>
/// ReloadableListElement with an adjustable Uri
/// </summary>
[Obsolete("Use ResourceBasedReloadableList with UrlResourceInfo instead")]
public abstract class UriBasedReloadableListElement : ReloadableListElement
{
    /// <summary>
    /// URI to retrieve data from
    /// </summary>
    public string Uri { get; set; }

    /// <summary>
    /// URI preparsed and contains script to resolve the final URI (might change at runtime).
    /// </summary>
    public PreparedText PreparedUri { get; set; }

    /// <summary>
    /// Authentication method of the web-request. When null, no authentication is used
    /// </summary>
    public WebAuth Authentication { get; set; }

    protected override async Task SetupOverrideAsync()
    {

        // PreparedUri is only available after this runs; GetEvaluatedUri throws before that.
        PreparedUri = await ScriptHelper.PrepareEvalTextAsync(Uri);
        await base.SetupOverrideAsync();
    }

    /// <summary>
    /// Each call re-evaluates the script, so the resulting URI can differ between calls.
    /// </summary>
    public Task<string> GetEvaluatedUri()
    {
        if (PreparedUri == null)
        {
            throw new InvalidOperationException("PreparedUri is not available.");
        }

        return ScriptHelper.EvalPreparedTextAsync(PreparedUri);
    }


    protected override void Validate()
    {
        if (Uri.IsNullOrEmpty())
        {
            // The message uses the runtime class name with "ListElement" removed; for example,
            // FooListElement is reported as "Foo".
            throw new InvalidOperationException("Uri not defined for {0} data source.".ReplaceWith(GetType().Name.Replace("ListElement", string.Empty)));
        }

        // Only negative values are rejected; 0 passes.
        if (MaxItems < 0)
        {
            throw new InvalidOperationException("MaxItems not valid for {0} data source.".ReplaceWith(GetType().Name.Replace("ListElement", string.Empty)));
        }

        if (Columns.Count == 0)
        {
            throw new InvalidOperationException("No columns are defined for {0} data source.".ReplaceWith(GetType().Name.Replace("ListElement", string.Empty)));
        }

        // Every column needs both a non-blank Name and a non-blank ElementName.
        if(Columns.Any(c=>c.Name.IsNullOrWhiteSpace()||c.ElementName.IsNullOrWhiteSpace()))
        {
            throw new InvalidOperationException("At least one columns is not valid for {0} data source.".ReplaceWith(GetType().Name.Replace("ListElement", string.Empty)));
        }
    }


    public override void LoadDataFromXml(XElement element)
    {
        base.LoadDataFromXml(element);

        Uri = element.AttributeValueOrDefault("Uri");

        foreach (var childElement in element.Elements())
        {
            if (childElement.Name.LocalName.Equals("Authentication", StringComparison.Ordinal))
            {
                // The type is read from an "AuthenticationType" child in the element's default
                // namespace; when that child is missing, the empty string falls through to the
                // null branch below.
                var authType =
                    childElement.Element(childElement.GetDefaultNamespace() + "AuthenticationType")?.Value ?? string.Empty;

                // Matching against the enum member names ignores case. Basic and Bearer both map
                // to HeaderBasedWebAuth.
                if (authType.Equals(Obdenix.Runtime.Authentication.abas.ToString(),StringComparison.OrdinalIgnoreCase))
                {
                    Authentication = new WebAuthAbas();
                }
                else if (authType.Equals(Obdenix.Runtime.Authentication.Basic.ToString(), StringComparison.OrdinalIgnoreCase) || authType.Equals(Obdenix.Runtime.Authentication.Bearer.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    Authentication = new HeaderBasedWebAuth();
                }
                else if (authType.Equals(Obdenix.Runtime.Authentication.OAuth.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    Authentication = new WebAuthOAuth();
                }
                else
                {
                    // An unrecognised type clears Authentication, so the next line skips FromXml
                    // and no authentication is used.
                    Authentication = null;
                }

                Authentication?.FromXml(childElement);
            }
            else if(childElement.Name.LocalName.Equals("MaxItems",StringComparison.Ordinal))
            {
                // MaxItems is parsed from the child's text, with 100 passed to AsInteger as the
                // fallback value.
                MaxItems = childElement.Value.AsInteger(100);
            }
        }

    }
}
