/*
 * Adds reload behaviour to connection-based list elements: a row limit, a reload interval, an
 * enabled flag, a Unicode column name switch and a reload state. Disabling an element also
 * disables each query list element in the current project package whose base source name matches
 * this element's Name. Validate checks that the limit and interval strings parse. WriteXmlElements
 * writes these settings, plus the item values when runtime debug mode is on, before the elements
 * of the base class.
 */
using Newtonsoft.Json;
using Obdenix.Common.DataReload;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Json;
using System.Globalization;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    [DisplayIcon("pb_icon_synchronize")]
    internal class ReloadableListElementInfo : ConnectionListElementInfo
    {
        private string? _maxItems;
        private string? _reloadInterval;

        private bool _isEnabled = true;
        private bool _useUnicodeColumNames;
        private ReloadState _reloadState = ReloadState.Ready;
        /// <summary>
        /// Assigning null stores an empty string; the text is only checked for being a number in
        /// Validate.
        /// </summary>
        public string? MaxItems { get => _maxItems; set => SetProperty(value ?? string.Empty, ref _maxItems); }
        public string? ReloadInterval { get => _reloadInterval; set => SetProperty(value ?? string.Empty, ref _reloadInterval); }
        /// <summary>
        /// Read from the settings on every access, so XML output follows the setting current at
        /// write time.
        /// </summary>
        public bool IsDebugMode => SettingsHelper.ReadEnableRuntimeDebugMode();
        public bool IsEnabled {
            get => _isEnabled;
            set {
                // The own flag is set first; only disabling is passed on, and enabling leaves
                // dependent query list elements as they are.
                SetProperty(value, ref _isEnabled);

                // Sync query list elements based on this element
                if (!value)
                {
                    var elements = ObdenixProject.Package?.Data?.GetQueryListElements();
                    if (elements != null)
                    {
                        foreach (var ele in elements) 
                        {
                            var f = ele.GetBaseSourceName();

                            // Names are matched with a case-sensitive, invariant-culture
                            // comparison, and nothing happens when no package or data is loaded.
                            if ( Name.Equals(f, StringComparison.InvariantCulture) )                            
                                ele.IsEnabled = value;
                        }
                    } 
                }
            }
        }
        /// <summary>
        /// Sets IsEnabled without passing the value on to the query list elements based on this element.
        /// </summary>
        public void SetIsEnabledWithoutDataflows(bool value)
        {
            // Passes IsEnabled as the property name, so the change is reported as IsEnabled while
            // the cascade to query list elements is skipped.
            SetProperty(value, ref _isEnabled, nameof(IsEnabled));
        }

        public bool UseUnicodeColumNames { get => _useUnicodeColumNames; set => SetProperty(value, ref _useUnicodeColumNames); }
        public ReloadState ReloadState { get => _reloadState; set => SetProperty(value, ref _reloadState); }

        public ReloadableListElementInfo()
            : this(null)
        {
        }

        public ReloadableListElementInfo(string? name)
            : base(name)
        {
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<ReloadableListElementInfo>(c =>
            {
                c.MaxItems = MaxItems;
                c.ReloadInterval = ReloadInterval;
                c.UseUnicodeColumNames = UseUnicodeColumNames;
                c.IsEnabled = IsEnabled;
                c.ReloadState = ReloadState;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);
            
            if (!MaxItems.IsNullOrEmpty())
            {
                // A non-empty value must parse as an int in the current culture, e.g. "500" passes
                // and "5k" gives an error.
                if (!int.TryParse(MaxItems, out int result))
                {
                    messages.AddError(ResourcesHelper.GetValue("_General_Max_RowsMustBeDefinedOrIsNotValidFor_0_", GetType().Name.Replace("ElementInfo", string.Empty)));
                }
            }

            if (!ReloadInterval.IsNullOrEmpty())
            {
                // A value that TimeSpan.TryParse accepts is valid; otherwise it must parse as a
                // float above zero, and text that is neither, such as "soon", gives an error.
                if (!TimeSpan.TryParse(ReloadInterval, out TimeSpan span))
                {
                    if (ReloadInterval.IsNotNullOrWhiteSpace() && float.TryParse(ReloadInterval, out float seconds))
                    {
                        if (seconds <= 0)
                        {
                            messages.AddError(ResourcesHelper.GetValue("_General_Max_RowsMustBeDefinedOrIsNotValidFor_0_", GetType().Name.Replace("ElementInfo", string.Empty)));
                        }
                    }
                    else
                    {
                        messages.AddError(ResourcesHelper.GetValue("_General_Max_RowsMustBeDefinedOrIsNotValidFor_0_", GetType().Name.Replace("ElementInfo", string.Empty)));
                    }
                }
            }
        }

        protected override void WriteXmlElements(XmlTextWriter writer)
        {
            // Optional settings are written only when set, while ReloadState and IsEnabled are
            // always written; all of these come before the base class output, whereas the
            // subclasses here write theirs after it.
            if (UseUnicodeColumNames)
                writer.WriteElementString("UseUnicodeColumNames", UseUnicodeColumNames.ToString(CultureInfo.InvariantCulture));

            if (!MaxItems.IsNullOrEmpty())
                writer.WriteElementString("MaxItems", MaxItems);

            if (IsDebugMode)
            {
                writer.WriteElementString("IsDebugMode", IsDebugMode.ToString(CultureInfo.InvariantCulture));
                // Item values are included only in debug mode, through an overridable hook.
                WriteXmlElementsForValues(writer);
            }

            if (ReloadInterval.IsNotNullOrWhiteSpace())
                writer.WriteElementString("ReloadInterval", ReloadInterval);

            writer.WriteElementString("ReloadState", ReloadState.ToString());

            writer.WriteElementString("IsEnabled", IsEnabled.ToString());
            
            base.WriteXmlElements(writer);
        }

        protected virtual void WriteXmlElementsForValues(XmlTextWriter writer)
        {
            // The default writes the Items collection; subclasses can override this to write
            // values differently.
            this.Items.ToXml(writer);
        }
    }
}
