namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Codes a <see cref="Obdenix.Common.Exceptions.MessageException"/> carries so a caller can
    /// react to one failure in particular.
    /// </summary>
    public enum ErrorCodes : uint
    {
        None = 0,

        /// <summary>A feed answered with a permanent redirect; the new address is in Data["NewURI"].</summary>
        FeedUriPermanentlyChanged = 1
    }
}
