/*
 * Lists Teams message modes: ChannelMessages is 0, Replies 1 and All 2.
 */
namespace Obdenix.Designer.Helpers
{
    public enum TeamsMessageMode
    {
        ChannelMessages = 0,
        Replies = 1,
        All = 2
    }
}
