/*
 * An Excel connection for the network-share source that adds a username and a password; both are
 * copied on clone, and the password goes through PasswordJsonConverter during JSON conversion.
 */
using Obdenix.Designer.Json;
using Obdenix.Designer.ConnectionManager;
using Newtonsoft.Json;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.ConnectionManager
{
    internal class ExcelUsernamePasswordConnectionInfo : ExcelConnectionInfo
    {
        private string _username;
        public string Username
        {
            get => _username;
            // Null is stored as an empty string, so Username reads back null only when it was
            // never assigned, as after the parameterless constructor.
            set => SetProperty(value ?? string.Empty, ref _username);
        }

        private string _password;
        [JsonConverter(typeof(PasswordJsonConverter))]
        public string Password
        {
            get => _password;
            set => SetProperty(value, ref _password, nameof(Username));
        }

        public ExcelUsernamePasswordConnectionInfo() : base()
        {
        }

        /// <summary>
        /// Sets Username to empty, while Password stays null until it is assigned.
        /// </summary>
        public ExcelUsernamePasswordConnectionInfo(FileSourceType fileSourceType) : base(fileSourceType)
        {
            Username = string.Empty;
        }

        /// <summary>
        /// A null username becomes empty through the setter; key is stored exactly as given, null
        /// included.
        /// </summary>
        public ExcelUsernamePasswordConnectionInfo(string username, string key, FileSourceType fileSourceType) : base(fileSourceType)
        {
            Username = username;
            Password = key;
        }

        protected override object CloneOverride()
        {
            return new ExcelUsernamePasswordConnectionInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<ExcelUsernamePasswordConnectionInfo>(c =>
            {
                c.Password = Password;
                c.Username = Username;
            }));
        }
    }
}
