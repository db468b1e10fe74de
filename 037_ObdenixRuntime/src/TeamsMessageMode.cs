/*
 * Chooses which Teams messages to use: channel messages, replies or all.
 */
namespace Obdenix.Runtime
{
    public enum TeamsMessageMode
    {
        ChannelMessages,
        Replies,
        All
    }
}
