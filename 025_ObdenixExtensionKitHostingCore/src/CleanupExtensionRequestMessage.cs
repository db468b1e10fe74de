/*
 * Request asking the extension to run its cleanup; it carries only the inherited request ID.
 */
namespace Obdenix.ExtensionKit.Hosting.Core
{
    public class CleanupExtensionRequestMessage : RequestMessage
    {
        #region Constructors
        public CleanupExtensionRequestMessage() : base()
        {
        }
        #endregion
    }
}
