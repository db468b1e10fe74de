/*
 * Sets when a token is renewed: on expiry, before every reload, or at a fixed interval.
 */
namespace Obdenix.Runtime
{
    public enum TokenRenewMode
    {
        WhenExpired,
        BeforeEveryReload,
        FixedInterval
    }
}
