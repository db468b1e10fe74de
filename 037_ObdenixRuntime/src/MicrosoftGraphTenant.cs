/*
 * Chooses between a multitenant and a single-tenant Microsoft Graph setup.
 */
namespace Obdenix.Runtime
{
    public enum MicrosoftGraphTenant
    {
        Multitenant,
        Singletenant
    }
}
