/*
 * JSON reply to a box login, mapped by Newtonsoft.Json through the JsonProperty names. Each
 * property reads and writes its own backing field with no checks.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
    public class ObdenixHubBoxAuthenticationResponse
    {
        private ObdenixHubBoxLoginResponseAuthentication _authentication;
        /// <summary>
        /// Stays null when the reply has no errors field, because the deserializer leaves missing
        /// members unset.
        /// </summary>
        private List<string> _errors;
        private bool _hasErrors;
        private int? _statusCode;

        /// <summary>
        /// This data object holds only tokens and their expiry times, with no user group list like
        /// the user login reply has.
        /// </summary>
        [JsonProperty("data")]
        public ObdenixHubBoxLoginResponseAuthentication Authentication
        {
            get
            {
                return _authentication;
            }

            set
            {
                _authentication = value;
            }
        }

        [JsonProperty("errors")]
        public List<string> Errors
        {
            get
            {
                return _errors;
            }

            set
            {
                _errors = value;
            }
        }

        [JsonProperty("hasErrors")]
        public bool HasErrors
        {
            get
            {
                return _hasErrors;
            }

            set
            {
                _hasErrors = value;
            }
        }

        /// <summary>
        /// Nullable, so a reply without statusCode gives null rather than 0.
        /// </summary>
        [JsonProperty("statusCode")]
        public int? StatusCode
        {
            get
            {
                return _statusCode;
            }

            set
            {
                _statusCode = value;
            }
        }
    }
}
