/*
 * Cloud storage connections that share a single Token setting, stored through SetProperty. The
 * four provider subclasses add no members, so they differ only by their type.
 */
using Newtonsoft.Json;
using Obdenix.Runtime.Json;

namespace Obdenix.Runtime.ConnectionManager
{
    public abstract class CloudResourceConnection : Connection
    {

        /// <summary>
        /// Backing field for Token, written only through the setter below.
        /// </summary>
        private string _token;
        public string Token {
            get {
                return _token;
            }
            set {
                SetProperty(value, ref _token, nameof(Token));
            }
        }
    }
    public class DropboxResourceConnection : CloudResourceConnection
    {
    }
    public class GoogleDriveResourceConnection : CloudResourceConnection
    {
    }
    public class OneDriveResourceConnection : CloudResourceConnection
    {
    }
    public class SharePointResourceConnection : CloudResourceConnection
    {
    }
}
