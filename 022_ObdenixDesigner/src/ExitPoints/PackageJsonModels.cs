using Newtonsoft.Json.Linq;

namespace Obdenix.Designer.ExitPoints
{
    /// <summary>
    /// The loading migrations read stored package JSON of older versions and name its keys after
    /// the models that wrote them. The current DataModels hold most of these keys; the shapes
    /// below hold the ones they no longer have, with only the keys the migrations read.
    /// </summary>
    internal static class LegacyPackageJson
    {
        /// <summary>Control type names as stored in a control's ControlTypeName.</summary>
        internal enum InfoType
        {
            ListViewInfo,
            TextBlockInfo,
            LinearGaugeInfo,
            RectangleInfo
        }

        /// <summary>A stored control: its name and the binding it reads.</summary>
        internal class ControlModel
        {
            public string Name { get; set; }

            public string Source { get; set; }

            public string Text { get; set; }
        }

        /// <summary>A stored text block with its rule changer data.</summary>
        internal class TextBlockModel : ControlModel
        {
            public string RuleChangerData { get; set; }
        }

        /// <summary>A stored data source element with its resource and enabled flag.</summary>
        internal class ListElementInfo
        {
            public string Name { get; set; }

            public string ElementTypeName { get; set; }

            public bool IsEnabled { get; set; }

            public JObject Resource { get; set; }
        }

        /// <summary>A stored web resource and the sign-in it uses.</summary>
        internal class WebResourceInfo
        {
            public JObject Authentication { get; set; }

            public string WebAuthTypeName { get; set; }
        }

        /// <summary>
        /// A stored OAuth sign-in with the server settings as flat keys, before they moved into
        /// its ServerInformation.
        /// </summary>
        internal class WebAuthOAuthInfo
        {
            public string Name { get; set; }

            public string Scope { get; set; }

            public string AuthUri { get; set; }

            public string AuthUriString { get; set; }

            public string AccessTokenUriString { get; set; }

            public string RefreshUri { get; set; }

            public string InitUri { get; set; }

            public string InitUriString { get; set; }

            public string ClientId { get; set; }

            public string ClientSecret { get; set; }

            public string AccessType { get; set; }

            public string GrantType { get; set; }

            public string UserName { get; set; }

            public string Email { get; set; }

            public string Password { get; set; }
        }
    }
}
