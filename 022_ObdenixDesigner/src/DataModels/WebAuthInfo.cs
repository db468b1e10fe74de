/*
 * Root of the web authentication kinds. It holds the AuthenticationType text, exposes the concrete
 * class name as WebAuthTypeName and copies AuthenticationType when cloning. It writes
 * AuthenticationType first in both XML forms, and subclasses call the base writer before adding
 * their own values. Equals compares objects of the same runtime type by every public property
 * except HasChanges; subclasses that override Equals replace this rule.
 */
using System.Reflection;
using System.Xml;
using System;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
    abstract class WebAuthInfo : InfoObject
    {
        public string AuthenticationType { get; set; }

        public string WebAuthTypeName => GetType().Name;

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<WebAuthInfo>(c =>
            {
                c.AuthenticationType = AuthenticationType;
            }));
        }

        /// <summary>
        /// test all properties for equality
        /// </summary>
        public override bool Equals(object obj)
        {
            // An exact runtime type match is required, so instances of two different subclasses
            // never compare equal here.
            if (obj == null || GetType() != obj.GetType()) return false;

            var properties = GetType().GetProperties();
            foreach (var property in properties)
            {
                var o1 = property.GetValue(this);
                var o2 = property.GetValue(obj);

                //HasChanges is not part of the comparison
                if (!property.Name.Equals("HasChanges", StringComparison.InvariantCulture))
                {
                    if (o1 == null && o2 != null) return false;
                    // Each value compares with its own Equals, so a WebAuthOAuthInfo's
                    // ServerInformation compares by OAuthServerInformation.Equals.
                    if (o1 != null && !o1.Equals(o2)) return false;
                }
            }
            return true;
        }

        public virtual void WriteXmlElements(XmlTextWriter writer)
        {
            writer.WriteElementString("AuthenticationType", AuthenticationType);
        }

        public virtual void WriteXmlAttributes(XmlTextWriter writer)
        {
            writer.WriteAttributeString("AuthenticationType", AuthenticationType);
        }
    }
}
