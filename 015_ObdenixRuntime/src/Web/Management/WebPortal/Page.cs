namespace Obdenix.Runtime.Web.Management.WebPortal
{
    /// <summary>
    /// A whole portal page: its markup with the styles and scripts inline.
    /// </summary>
    internal interface Page
    {
        string Build();
    }

    /// <summary>
    /// A part of a portal page, rendered from its template of the same name.
    /// </summary>
    internal interface Component
    {
        string GetName();

        ComponentInfo Render();
    }
}
