/*
 * Models a list loaded from a URI with optional web authentication, and is marked obsolete in
 * favor of resource-based lists. Validation checks that a literal URI is absolute. XML output
 * writes the URI as a start-element attribute and the authentication as a nested element.
 */
using Newtonsoft.Json;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using System;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    [Obsolete("Use ResourceBasedReloadableList with UrlResourceInfo instead")]
    class UriBasedReloadableListElementInfo : ReloadableListElementInfo
    {
        private WebAuthInfo _authentication;
        private string _uri;

        public string Uri
        {
            get => _uri;
            // null becomes an empty string, so later checks only see empty or filled text.
            set => SetProperty(value ?? string.Empty, ref _uri, nameof(Uri));
        }

        public WebAuthInfo Authentication
        {
            get => _authentication;
            set => SetProperty(value, ref _authentication, nameof(Authentication));
        }

        public UriBasedReloadableListElementInfo() : this(null) { }

        public UriBasedReloadableListElementInfo(string name) : base(name)
        {

        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<UriBasedReloadableListElementInfo>(c =>
            {
                c.Uri = Uri;
                // The clone shares this Authentication instance rather than getting its own copy.
                c.Authentication = this.Authentication;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            // URIs that ScriptHelper reports as containing code are not checked. Example: an
            // absolute http address passes. A relative path such as list.xml gets an error naming
            // the type with ElementInfo removed, here UriBasedReloadableList.
            if (!Uri.IsNullOrEmpty() && !ScriptHelper.ContainsCode(Uri))
            {
                if (!System.Uri.TryCreate(Uri, UriKind.Absolute, out var _))
                {
                    messages.AddError(ResourcesHelper.GetValue("UriBasedReloadableListElementInfo_UriIsNotValidFor_0_", GetType().Name.Replace("ElementInfo", string.Empty)));
                }
            }
        }

        protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer)
        {
            base.WriteXmlAttributesForStartElement(writer);

            // The exact-type test leaves out the Uri attribute only for ODataListElementInfo
            // itself, not for types derived from it.
            if (GetType() != typeof(ODataListElementInfo) && !Uri.IsNullOrEmpty())
            {
                writer.WriteAttributeString("Uri", Uri);
            }
        }

        protected override void WriteXmlElements(XmlTextWriter writer)
        {
            base.WriteXmlElements(writer);

            if (this.Authentication != null)
            {
                writer.WriteStartElement("Authentication");

                // The writer is chosen by runtime type: header-based first, then WebAuthAbasInfo,
                // else the base WebAuthInfo writer. All of them write inside the one
                // Authentication element.
                if(this.Authentication is HeaderBasedWebAuthInfo hbwai)
                {
                    hbwai.WriteXmlElements(writer);
                }
                else if(this.Authentication is WebAuthAbasInfo wai)
                {
                    wai.WriteXmlElements(writer);
                }
                else
                {
                    this.Authentication.WriteXmlElements(writer);
                }

                writer.WriteEndElement();
            }
        }
    }
}
