/*
 * A network share connection that holds only a user name and password. Unlike MqttConnection,
 * these setters store null as it is, and Password is serialized through PasswordJsonConverter.
 */
using Newtonsoft.Json;
using Obdenix.Runtime.Json;

namespace Obdenix.Runtime.ConnectionManager
{
    public class NetworkShareFileDirectResourceConnection : Connection
    {
        private string _userName;
        private string _password;

        public string UserName {
            get {
                return _userName;
            }
            set {
                SetProperty(value, ref _userName, nameof(UserName));
            }
        }
        [JsonConverter(typeof(PasswordJsonConverter))]
        public string Password {
            get {
                return _password;
            }
            set {
                SetProperty(value, ref _password, nameof(Password));
            }
        }
    }
}
