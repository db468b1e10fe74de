/*
 * Request asking the extension to run its setup; it carries only the request ID.
 */
namespace Obdenix.ExtensionKit.Hosting.Core
{
    public class SetupExtensionRequestMessage : RequestMessage
    {
        #region Constructors

        public SetupExtensionRequestMessage() : base()
        {
        }
        #endregion
    }
}
