
namespace Obdenix.Runtime
{
    /// <summary>
    /// Name may be absent, as the comment on GetName says.
    /// </summary>
    internal interface Component
    {
        // get Name of component (or zero)
        string GetName();

        // render component
        ComponentInfo Render();
    }
}
