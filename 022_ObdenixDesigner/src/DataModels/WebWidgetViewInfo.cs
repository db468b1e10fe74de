/*
 * Describes a web widget control that shows HTML typed into the designer instead of loading a URL.
 * It shares the web page control's refresh interval, full-power flag, credentials, injected
 * JavaScript and package-wide browser options. Values go through SetProperty, and the browser
 * options read and write the current package's browser and are kept out of JSON. Data-element
 * references are looked for only in the encoded user name and password and in the injection
 * script; the HTML itself is never scanned. ToXaml writes a controls:ObdenixWebWidget element and
 * substitutes a placeholder when HTMLCode is empty.
 */
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Designer.Core;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels
{
    [DebuggerDisplay("Web Widget: {HTMLCode}")]
    [LocalizedDisplayName("MainWindow_WebWidget")]
    [DisplayIcon("pb_control_web_widget")]
    [AssociatedMock(typeof(Scripting.Mocks.WebWidgetViewMock))]
    [AssociatedVisual(typeof(WebWidgetViewItem))]
    [PbControlEditor(typeof(WebWidgetViewInfoEditor), typeof(MultipleWebWidgetViewInfoEditor))]
    internal class WebWidgetViewInfo : ControlInfo
    {
        /// <summary>
        /// Filled by the constructor with a sample snippet, and never null after a set through
        /// HTMLCode.
        /// </summary>
        private string _htmlcode;
        private int _refreshtime;
        private WebViewAuthentication _authentication;
        private string _injectionScript;
        private bool _fullPower;

        [Display(Name = "_General_HTMLCode", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(HTMLCodePropertyEditor), typeof(HTMLCodePropertyEditor))]
        public string HTMLCode
        {
            get { return _htmlcode; }
            // Null becomes an empty string, which ToXaml later replaces with its placeholder
            // markup.
            set { SetProperty(value ?? string.Empty, ref _htmlcode); }
        }

        [Display(Name = "_General_RefreshTime", GroupName = "_General_General", Description = "_General_NumberOfSecondsBetweenTwoRefreshes_0_NoRefresh_", Order = 4, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(UIntegerUpDownEditor), typeof(UIntegerUpDownEditor))]
        public int RefreshTime
        {
            get { return _refreshtime; }
            set { SetProperty(value, ref _refreshtime); }
        }

        [Display(Name = "WebViewInfo_FullPower", GroupName = "_General_Advanced", Description = "WebViewInfo_FullPower_Description", Order = 9, ResourceType = typeof(Resources))]
        [Category("Log")]
        [CopyableStyle]
        public bool FullPower
        {
            get { return _fullPower; }
            set { SetProperty(value, ref _fullPower); }
        }

        [Display(Name = "_General_Authorize", GroupName = "_General_Advanced", Order = 10, ResourceType = typeof(Resources))]
        [Category("Log")]
        [Editor(typeof(WebViewAuthenticationPropertyEditor), typeof(WebViewAuthenticationPropertyEditor))]
        [ControlPropertiesDialog(typeof(WebViewAuthenticationDialog))]
        [CopyableStyle]
        public WebViewAuthentication Authentication
        {
            get { return _authentication; }
            // Null is replaced by a fresh WebViewAuthentication. Together with the constructor and
            // CloneProperties, this keeps Authentication non-null for the credential lookups
            // below.
            set { SetProperty(value ?? new WebViewAuthentication(), ref _authentication); }
        }

        [Display(Name = "_General_JavaScriptInjection", GroupName = "_General_Advanced", Order = 10, ResourceType = typeof(Resources))]
        [Category("Log")]
        [Editor(typeof(WebViewJavaScriptInjectionPropertyEditor), typeof(WebViewJavaScriptInjectionPropertyEditor))]
        [ControlPropertiesDialog(typeof(WebViewJavaScriptInjectionDialog))]
        public string InjectionScript
        {
            get { return _injectionScript; }
            set { SetProperty(value, ref _injectionScript); }
        }

        [Display(Name = "_General_UserAgent", Description = "_General_TheUserAgentIsSetGloballyForAllControls_TheUserAgentHasNoEff", GroupName = "_General_Advanced", Order = 11, ResourceType = typeof(Resources))]
        [Category("Log")]
        [JsonIgnore]
        [CopyableStyle]
        public string UserAgent
        {
            // Reads and writes the package browser, not the widget. If any link from
            // MainWindow.Current is missing, the getter returns null and the setter does nothing.
            get { return MainWindow.Current?.ViewModel?.Package?.Browser?.GetUserAgent(); }
            set { MainWindow.Current?.ViewModel?.Package?.Browser?.SetUserAgent(value); }
        }

        [Display(Name = "_General_AllowAllCertificates", Description = "_General_AllowAllCertificatesIsSetGloballyForAllElements_ThisHasNoEff", GroupName = "_General_Advanced", Order = 11, ResourceType = typeof(Resources))]
        [Category("Log")]
        [JsonIgnore]
        [CopyableStyle]
        public bool AllowAllCertificates
        {
            // Reports false when the browser can't be reached.
            get { return MainWindow.Current?.ViewModel?.Package?.Browser?.GetAllowAllCertificates() ?? false; }
            set { MainWindow.Current?.ViewModel?.Package?.Browser?.SetAllowAllCertificates(value); }
        }

        [Category("Log")]
        [JsonIgnore]
        [CopyableStyle]
        public bool AllowCrossPlatformUsage
        {
            get { return MainWindow.Current?.ViewModel?.Package?.Browser?.GetAllowCrossPlatformUsage() ?? false; }
            set { MainWindow.Current?.ViewModel?.Package?.Browser?.SetAllowCrossPlatformUsage(value); }
        }

        /// <summary>
        /// Shares the web page control's size, margin, padding and full-power defaults. The sample
        /// HTML and the credentials go straight into their fields, skipping SetProperty and the
        /// setters' null handling.
        /// </summary>
        public WebWidgetViewInfo()
        {
            Width = 500;
            Height = 400;
            Margin = new ThicknessInfo(10, 10);
            Padding = new PaddingInfo();
            FullPower = true;
            _authentication = new WebViewAuthentication();

            _htmlcode = "<!-- Enter your HTML-Code -->\r\n" +
                        "<h1>This is a web widget</h1>\r\n" +
                        "<p>Double-click the widget and replace the existing code.</p>\r\n";
        }

        protected override object CloneOverride()
        {
            // Returns a blank widget with constructor defaults, including the sample HTML, which
            // CloneProperties then overwrites with this widget's code.
            return new WebWidgetViewInfo();
        }

        protected override object CloneProperties(object clone)
        {
            // The clone gets a new WebViewAuthentication object constructed from this one rather
            // than the same reference. The browser-wide options are not copied.
            return base.CloneProperties(clone.As<WebWidgetViewInfo>(c =>
            {
                c.HTMLCode = HTMLCode;
                c.RefreshTime = RefreshTime;
                c._authentication = new WebViewAuthentication(_authentication);
                c.FullPower = FullPower;
                c.InjectionScript = InjectionScript;
            }));
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            // Adds no view-mode, scroll or zoom entries, since the widget has none of those
            // properties; the last five names are inherited.
            var list = base.GetPropertiesForGrid(isDragging);

            list.Add(nameof(HTMLCode));
            list.Add(nameof(RefreshTime));
            list.Add(nameof(FullPower));
            list.Add(nameof(Authentication));
            list.Add(nameof(InjectionScript));
            list.Add(nameof(UserAgent));
            list.Add(nameof(AllowAllCertificates));
            list.Add(nameof(AllowCrossPlatformUsage));
            list.Add(nameof(Title));
            list.Add(nameof(Subtitle));
            list.Add(nameof(ShadowDepth));
            list.Add(nameof(Background));
            list.Add(nameof(Padding));

            return list;
        }
        public override bool IsDataElementUsed(DataElementInfo element)
        {
            // Only the encoded credentials and the injection script are searched, so an element
            // name inside HTMLCode does not count as a use.
            return BindingHelper.ContainsElementNameInEncodedScripts(new[] { Authentication.Username, Authentication.Password }, element.Name, this) ||
                   BindingHelper.ContainsElementNameInParameterizedText(InjectionScript, element.Name, this);
        }

        public override System.Collections.Generic.IList<string> GetDataElementReferences()
        {
            // Lists credential references first, then the injection script, mirroring
            // IsDataElementUsed; HTMLCode contributes no references.
            return (BindingHelper.GetDataElementReferencesInEncodedScripts(new[] { Authentication.Username, Authentication.Password }).AddRange(
                BindingHelper.GetDataElementReferencesInParameterizedText(InjectionScript)));
        }

        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            // HTMLCode keeps the old element names after a rename. The credentials are written
            // back only when the helper reports a change, with the user name at index 0 and the
            // password at index 1.
            if (BindingHelper.TryUpdateElementNameInEncodedScripts(new[] { Authentication.Username, Authentication.Password }, oldName, newName, out var updatedEncodedScripts))
            {
                Authentication.Username = updatedEncodedScripts[0];
                Authentication.Password = updatedEncodedScripts[1];
            }

            if (BindingHelper.TryUpdateElementNameInParameterizedText(InjectionScript, oldName, newName, out var updatedInjectionScript))
            {
                InjectionScript = updatedInjectionScript;
            }
        }

        public override void ToXaml(XmlTextWriter writer)
        {
            // Unlike the web page control, no ScriptBinder is used here, so every value is written
            // as a literal attribute.
            writer.WriteStartElement("controls:ObdenixWebWidget");
            base.ToXaml(writer);

            // Null or empty HTML writes a fixed placeholder so the widget still renders text. A
            // widget with the constructor's sample writes that sample itself.
            if (!string.IsNullOrEmpty(HTMLCode))
            {
                writer.WriteAttributeString("HTMLCode", HTMLCode);
            }
            else
            {
                writer.WriteAttributeString("HTMLCode", "<center><b>No code or script provided</b></center>");
            }
            writer.WriteAttributeString("RefreshTime", RefreshTime.ToString());
            // FullPower is written as the literal True or False.
            writer.WriteAttributeString("FullPower", FullPower ? "True" : "False");
            _authentication.ToXaml(writer);
            writer.WriteAttributeString("InjectionScript", InjectionScript);

            // Closes the element after all attributes, with no binder step before it.
            WriteEndElement(writer);
        }
    }
}
