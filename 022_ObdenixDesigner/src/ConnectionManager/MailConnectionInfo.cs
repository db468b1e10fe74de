/*
 * Mail connection settings for a receiving server and an SMTP server, each with its port, plus
 * shared credentials and a socket security option. The constructor gives every property a default.
 * Validate reports a missing receiving server or credentials where only one part is set, and the
 * clone steps copy all seven properties.
 */
using System.ComponentModel;

using Obdenix.Designer.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Obdenix.Designer.DataModels;
using Obdenix.Designer.Views.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Common.Core.Enums;

namespace Obdenix.Designer.ConnectionManager
{
    [DisplayName("Mail")]
    [DisplayIcon("pb_datasource_mail")]
    [AssociatedDialog(typeof(EditMailConnectionInfo))]
    internal class MailConnectionInfo : ConnectionInfo
    {
        private string _server;
        public string Server
        {
            get => _server;
            set => SetProperty(value, ref _server);
        }

        private int _port;
        public int Port
        {
            get => _port;
            set => SetProperty(value, ref _port);
        }

        private string _serverSMTP;
        public string ServerSMTP
        {
            get => _serverSMTP;
            set => SetProperty(value, ref _serverSMTP);
        }

        private int _portSMTP;
        public int PortSMTP
        {
            get => _portSMTP;
            set => SetProperty(value, ref _portSMTP);
        }

        private string _userName;
        public string UserName
        {
            get => _userName;
            // Null becomes an empty string, so after construction neither UserName nor Password is
            // ever null.
            set => SetProperty(value ?? string.Empty, ref _userName);
        }

        private string _password;
        [JsonConverter(typeof(PasswordJsonConverter))]
        public string Password
        {
            get => _password;
            set => SetProperty(value ?? string.Empty, ref _password);
        }

        private MailSecureSocketOption _secureSocketOption;
        /// <summary>
        /// StringEnumConverter writes the option as its name rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public MailSecureSocketOption SecureSocketOption
        {
            get => _secureSocketOption;
            set => SetProperty(value, ref _secureSocketOption);
        }

        /// <summary>
        /// Every property gets a value here, so a new instance has no null strings. ServerSMTP and
        /// PortSMTP are not checked in Validate.
        /// </summary>
        public MailConnectionInfo() : base()
        {
            Server = string.Empty;
            Port = 993;
            ServerSMTP = string.Empty;
            PortSMTP = 587;
            UserName = string.Empty;
            Password = string.Empty;
            SecureSocketOption = MailSecureSocketOption.StartTls;
        }

        public void Validate(ValidationResultCollection messages)
        {
            // A value of only whitespace counts as missing, so " " fails just as an empty string
            // does.
            if (string.IsNullOrWhiteSpace(Server))
                messages.AddError(ResourcesHelper.GetValue("MailConnectionInfo_ServerMustBeDefinedForMailList_"));

            // && binds tighter than ||, so this is an exclusive test. User "a" with an empty
            // password fails, both blank passes, and both set passes.
            if (string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrWhiteSpace(Password) ||
                !string.IsNullOrWhiteSpace(UserName) && string.IsNullOrWhiteSpace(Password))
                messages.AddError(ResourcesHelper.GetValue("MailConnectionInfo_UsernameAndPasswordMustBeDefinedForMailList_"));
        }

        protected override object CloneOverride()
        {
            return new MailConnectionInfo();

        }
        /// <summary>
        /// Every value is a string, an int or an enum, so the clone shares no mutable object with
        /// the original.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<MailConnectionInfo>(c =>
            {
                c.Server = Server;
                c.Port = Port;
                c.ServerSMTP = ServerSMTP;
                c.PortSMTP = PortSMTP;
                c.UserName = UserName;
                c.Password = Password;
                c.SecureSocketOption = SecureSocketOption;
            }));
        }
    }
}
