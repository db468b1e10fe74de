/*
 * Models a time data element with local IP, timezone, time format and time delta settings. The
 * constructor sets the defaults, and cloning copies all four settings. The XML start element
 * carries the settings as attributes and leaves out a timezone that matches the default. The
 * control menu offers a single text control.
 */
using System;
using System.Collections.Generic;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{
    [DisplayIcon("pb_datasource_time")]
    class TimeElementInfo : DataElementInfo<String>
    {
        /// <summary>
        /// Default timezone value; XML output omits the Timezone attribute while Timezone holds
        /// this value.
        /// </summary>
        public const string ObdenixTimezone = "Obdenix";

        private string _localIp;

        public string LocalIP
        {
            get => _localIp;
            // null is stored as an empty string, as with Timezone and TimeFormat.
            set => SetProperty(value ?? string.Empty, ref _localIp, string.Empty);
        }

        private string _timezone;

        public string Timezone
        {
            get => _timezone;
            set => SetProperty(value ?? string.Empty, ref _timezone, string.Empty);
        }

        private string _timeFormat;

        public string TimeFormat
        {
            get => _timeFormat;
            set => SetProperty(value ?? string.Empty, ref _timeFormat, string.Empty);
        }

        private string _timeDelta;

        public string TimeDelta
        {
            get => _timeDelta;
            // Unlike the other three settings, null is not turned into an empty string here.
            set => SetProperty(value, ref _timeDelta, "0;0;0;0;0;0");
        }

        public TimeElementInfo() : this(null) { }

        public TimeElementInfo(String name) : base(name)
        {
            Licenses = new[] { License.Basic, License.Professional, License.Enterprise, License.Community };
            Timezone = ObdenixTimezone;
            TimeDelta = "0;0;0;0;0;0";
            // Called after the defaults above are assigned, so they are not tracked as changes.
            SetUnchanged();
        }

        protected override object CloneOverride()
        {
            return new TimeElementInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<TimeElementInfo>(c =>
            {
                c.LocalIP = LocalIP;
                c.Timezone = Timezone;
                c.TimeFormat = TimeFormat;
                c.TimeDelta = TimeDelta;
            }));
        }

        protected override void WriteXmlAttributesForStartElement(System.Xml.XmlTextWriter writer)
        {
            base.WriteXmlAttributesForStartElement(writer);
            // Example: a new element has Timezone equal to ObdenixTimezone, so no attribute is
            // written. An empty or whitespace-only value is also left out.
            if (!string.IsNullOrWhiteSpace(Timezone) && !Timezone.Equals(ObdenixTimezone))
            {
                writer.WriteAttributeString("Timezone", Timezone);
            }
            if (TimeDelta.IsNotNullOrEmpty())
            {
                writer.WriteAttributeString("TimeDelta", TimeDelta);
            }

            // TimeFormat is written on every element, even when it is empty.
            writer.WriteAttributeString("TimeFormat", TimeFormat);
        }

        public override List<ControlMenuItem> GetControlMenuItems()
        {
            return new List<ControlMenuItem>()
            {
                new ControlMenuItem()
                {
                    // The menu holds exactly one text entry, mapped to the TextBlockItem type.
                    Name = ResourcesHelper.GetValue("_General_Text_1"),
                    IconName = "pb_control_text",
                    TypeName = "TextBlockItem"
                }
            };
        }
    }
}
