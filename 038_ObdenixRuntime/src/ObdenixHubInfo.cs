/*
 * Holds a board's hub connection settings: hub URL, user group key, and the MQTT server, port and
 * secure-channel flag. FromXml reads these from an ObdenixHubInfo element. It then reconciles URL
 * and key with the board's database properties, so a database value wins when one is present. The
 * two database-backed properties keep a private field and a database copy in step, while the MQTT
 * values live only in memory.
 */
using Obdenix.Common;
using System;
using System.Globalization;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    internal sealed class ObdenixHubInfo
    {
        private string _hubUrl;
        public string HubUrl 
        { 
            get { return _hubUrl; }
            set 
            { 
                _hubUrl = value;

                // Every assignment writes through to the database for the board the current viewer
                // engine runs, so setting this outside a running page needs RuntimePage.Current
                // to be available.
                DatabaseHelper.WriteVisualizationProperty(RuntimePage.Current.ViewerEngine.ObdenixID,
                    "HubUrl", 
                    value);
            }
        }

        private string _userGroupKey;
        public string UserGroupKey 
        { 
            get { return _userGroupKey; }
            set 
            { 
                _userGroupKey = value;

                DatabaseHelper.WriteVisualizationProperty(RuntimePage.Current.ViewerEngine.ObdenixID, 
                    "HubUserGroupKey", 
                    value);
            }
        }


        public string MQTTServer { get; set; }

        public int? MQTTServerPort { get; set; } 

        public bool? IsMQTTSecureChannel { get; set; } 

        public ObdenixHubInfo()
        {
            _hubUrl = String.Empty;
            _userGroupKey = String.Empty;
            MQTTServer = String.Empty;
            // Port and secure-channel flag stay null unless the XML has a matching element, so
            // null means not configured, unlike the empty strings used for the text settings.
            MQTTServerPort = null;
            IsMQTTSecureChannel = null;
        }

        public static ObdenixHubInfo FromXml(XElement element)
        {
            element.ThrowIfNameAndTypeIsNotValid("ObdenixHubInfo");

            var result = new ObdenixHubInfo();
            var hubUrl = String.Empty;
            var userGroupKey = String.Empty;

            foreach (var item in element.Elements())
            {
                if (item.Name.LocalName.Equals("HubUrl", StringComparison.Ordinal))
                    hubUrl = item.Value;
                // Only the user group key is decrypted; URL and MQTT values are taken as plain
                // text. If an element name repeats, the last one wins.
                if (item.Name.LocalName.Equals("UserGroupKey", StringComparison.Ordinal))
                    userGroupKey = Common.CryptoBase.DecryptText(item.Value);
                else if (item.Name.LocalName.Equals("MQTTServer", StringComparison.Ordinal))
                    result.MQTTServer = item.Value;
                // A port that is not an integer makes int.Parse throw, which aborts FromXml.
                if (item.Name.LocalName.Equals("MQTTServerPort", StringComparison.Ordinal))
                    result.MQTTServerPort = int.Parse(item.Value, NumberStyles.Integer, CultureInfo.InvariantCulture);
                // Only the exact text "True" sets the flag; "true" or "1" give false.
                if (item.Name.LocalName.Equals("IsMQTTSecureChannel", StringComparison.Ordinal))
                    result.IsMQTTSecureChannel = item.Value.Equals("True");
            }

            // The board ID resolved here, with the current viewer engine's ID passed in, is used
            // for every database read and write below.
            var obdeNixID = ObjectContext.Get("ObdenixID", RuntimePage.Current.ViewerEngine.ObdenixID);
            var urlFromDb = DatabaseHelper.ReadVisualizationProperty(obdeNixID, "HubUrl");
            var keyFromDb = DatabaseHelper.ReadVisualizationProperty(obdeNixID, "HubUserGroupKey");
            // An empty or missing database value falls back to the XML value. The chosen value
            // is then written back to the database for the same board.
            result._hubUrl = (String.IsNullOrEmpty(urlFromDb)) ? hubUrl : urlFromDb;
            // The fields are assigned directly instead of through the setters, so these writes go
            // to obdeNixID rather than to the viewer engine's ID that the setters use.
            DatabaseHelper.WriteVisualizationProperty(obdeNixID, "HubUrl", result._hubUrl);
            result._userGroupKey = (String.IsNullOrEmpty(keyFromDb)) ? userGroupKey : keyFromDb;
            DatabaseHelper.WriteVisualizationProperty(obdeNixID, "HubUserGroupKey", result._userGroupKey);
            

            return result;
        }
    }
}
