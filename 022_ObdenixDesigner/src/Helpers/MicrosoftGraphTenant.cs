/*
 * Lists tenant modes, with Multitenant as the default 0 and Singletenant as 1.
 */
namespace Obdenix.Designer.Helpers
{
    public enum MicrosoftGraphTenant
    {
        Multitenant = 0,
        Singletenant =1
    }
}
