/*
 * Describes a web page control for the designer: its URL, refresh interval, view mode, scroll
 * offsets, zoom, full-power flag, credentials and injected JavaScript. Each value is stored
 * through SetProperty and shown in the property grid according to its attributes. The user agent
 * and certificate options are not kept on the control; they read and write the browser settings of
 * the current main window's package and are left out of JSON. The data-element methods look for
 * element names in the URL, the encoded user name and password, and the injection script, so a
 * rename reaches all three. ToXaml writes a controls:ObdenixWebView element and passes Source to a
 * ScriptBinder when it holds a script.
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
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.Views;
using Obdenix.Localization;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.DataModels
{
    [DebuggerDisplay("Web Page: {Source}")]
    [LocalizedDisplayName("MainWindow_WebPage")]
    [DisplayIcon("pb_control_web_page")]
    [AssociatedMock(typeof(WebViewMock))]
    [AssociatedVisual(typeof(WebViewCefItem))]
    [AssociatedDialog(typeof(ControlPropertiesDialog))]
    [PbControlEditor(typeof(WebViewInfoEditor), typeof(MultipleWebViewInfoEditor))]
    internal class WebViewInfo : ControlInfo
    {
        /// <summary>
        /// Stays null until Source is first assigned, because the constructor never sets it;
        /// through the setter it can only ever become a string.
        /// </summary>
        private string _source;
        private int _refreshtime;
        private WebModes _webMode;
        private WebViewAuthentication _authentication;
        private string _injectionScript;
        private int _hScroll;
        private int _vScroll;
        private int _zoom;
        private bool _fullPower;

        [Display(Name = "_General_URL", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor))]
        [DefaultDialog]
        [ConditionalFormattingProperty(typeof(ConditionDataSourceSelectorEditor))]
        public string Source
        {
            get { return _source; }
            // A null assignment is stored as an empty string, so once Source has been assigned the
            // getter never returns null.
            set { SetProperty(value ?? string.Empty, ref _source); }
        }

        [Display(Name = "_General_RefreshTime", GroupName = "_General_General", Description = "_General_NumberOfSecondsBetweenTwoRefreshes_0_NoRefresh_", Order = 4, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(UIntegerUpDownEditor), typeof(UIntegerUpDownEditor))]
        public int RefreshTime
        {
            get { return _refreshtime; }
            set { SetProperty(value, ref _refreshtime); }
        }

        [Display(Name = "WebViewInfo_ViewType", GroupName = "_General_General", Order = 5, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<WebModes>))]
        [CopyableStyle]
        public WebModes WebMode
        {
            get { return _webMode; }
            set { SetProperty(value, ref _webMode); }
        }

        [Display(Name = "_General_HorizontalScroll", GroupName = "_General_Layout", Description = "_General_ThisIsOnlyAvailableInThePreviewAndOnYourObdenixBox", Order = 5, ResourceType = typeof(Resources))]
        [Category("Lay")]
        [CopyableStyle]
        public int HScroll
        {
            get { return _hScroll; }
            set { SetProperty(value, ref _hScroll); }
        }

        [Display(Name = "_General_VerticalScroll", GroupName = "_General_Layout", Description = "_General_ThisIsOnlyAvailableInThePreviewAndOnYourObdenixBox", Order = 6, ResourceType = typeof(Resources))]
        [Category("Lay")]
        [CopyableStyle]
        public int VScroll
        {
            get { return _vScroll; }
            set { SetProperty(value, ref _vScroll); }
        }

        [Display(Name = "_General_Zoom", GroupName = "_General_Layout", Description = "_General_ThisIsOnlyAvailableInThePreviewAndOnYourObdenixBox", Order = 7, ResourceType = typeof(Resources))]
        [Category("Lay")]
        [CopyableStyle]
        public int Zoom
        {
            get { return _zoom; }
            set { SetProperty(value, ref _zoom); }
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
            // A null assignment is swapped for a fresh WebViewAuthentication. Because the
            // constructor and CloneProperties also fill the field, Authentication is never null,
            // and the data-element methods below rely on that when they read Username and
            // Password.
            set { SetProperty(value ?? new WebViewAuthentication(), ref _authentication); }
        }

        [Display(Name = "_General_JavaScriptInjection", GroupName = "_General_Advanced", Order = 10, ResourceType = typeof(Resources))]
        [Category("Log")]
        [Editor(typeof(WebViewJavaScriptInjectionPropertyEditor), typeof(WebViewJavaScriptInjectionPropertyEditor))]
        [ControlPropertiesDialog(typeof(WebViewJavaScriptInjectionDialog))]
        public string InjectionScript
        {
            get { return _injectionScript; }
            // The constructor starts this as an empty string; the setter stores whatever it is
            // given, null included.
            set { SetProperty(value, ref _injectionScript); }
        }

        [Display(Name = "_General_UserAgent", Description = "_General_TheUserAgentIsSetGloballyForAllControls_TheUserAgentHasNoEff", GroupName = "_General_Advanced", Order = 11, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [JsonIgnore]
        [CopyableStyle]
        public string UserAgent
        {
            // Nothing is stored on the control. The getter returns null when the current window,
            // view model, package or browser is missing, and the setter then does nothing. Every
            // control that reads this property sees the same package-wide value.
            get { return MainWindow.Current?.ViewModel?.Package?.Browser?.GetUserAgent(); }
            set { MainWindow.Current?.ViewModel?.Package?.Browser?.SetUserAgent(value); }
        }

        [Display(Name = "_General_AllowAllCertificates", Description = "_General_AllowAllCertificatesIsSetGloballyForAllElements_ThisHasNoEff", GroupName = "_General_Advanced", Order = 11, ResourceType = typeof(Resources))]
        [Category("Log")]
        [JsonIgnore]
        [CopyableStyle]
        public bool AllowAllCertificates
        {
            // The ?? false makes the option read as false whenever the chain from
            // MainWindow.Current to the browser breaks.
            get { return MainWindow.Current?.ViewModel?.Package?.Browser?.GetAllowAllCertificates() ?? false; }
            set { MainWindow.Current?.ViewModel?.Package?.Browser?.SetAllowAllCertificates(value); }
        }

        [Category("Log")]
        [JsonIgnore]
        [CopyableStyle]
        public bool AllowCrossPlatformUsage
        {
            // Uses the same pass-through to the package browser as AllowAllCertificates, and falls
            // back to false the same way.
            get { return MainWindow.Current?.ViewModel?.Package?.Browser?.GetAllowCrossPlatformUsage() ?? false; }
            set { MainWindow.Current?.ViewModel?.Package?.Browser?.SetAllowCrossPlatformUsage(value); }
        }

        /// <summary>
        /// Authentication and the injection script are assigned to their fields directly, so they
        /// bypass SetProperty and the setters' null handling. Source is left unset.
        /// </summary>
        public WebViewInfo()
        {
            Width = 500;
            Height = 400;
            Zoom = 100;
            HScroll = 0;
            VScroll = 0;
            Margin = new ThicknessInfo(10, 10);
            WebMode = WebModes.Desktop;
            Padding = new PaddingInfo();
            _authentication = new WebViewAuthentication();
            _injectionScript = string.Empty;
            FullPower = true;
        }

        /// <summary>
        /// Returns an instance that carries only constructor defaults; CloneProperties then
        /// overwrites them with this control's values.
        /// </summary>
        protected override object CloneOverride()
        {
            return new WebViewInfo();
        }

        /// <summary>
        /// The package-wide browser options are not copied, since the clone reads the same browser
        /// settings anyway. The filled-in clone is then handed to base.CloneProperties for the
        /// inherited values.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<WebViewInfo>(c =>
            {
                c.Source = Source;
                // A new authentication object is made so the clone never shares credentials with
                // the source.
                c._authentication = new WebViewAuthentication(_authentication);
                c.WebMode = WebMode;
                c.InjectionScript = InjectionScript;
                c.Zoom = Zoom;
                c.HScroll = HScroll;
                c.VScroll = VScroll;
                c.RefreshTime = RefreshTime;
                c.FullPower = FullPower;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            // Adds one localized error when the URL is blank, after the base checks have run.
            if (Source.IsNullOrWhiteSpace())
            {
                messages.AddError(ResourcesHelper.GetValue("WebViewInfo_SourcePropertyMustBeDefinedForWebView_"));
            }
        }

        /// <summary>
        /// Names are added with nameof, so renaming a property keeps this list in step at compile
        /// time. The last five names are inherited properties rather than members of this class.
        /// </summary>
        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            var list = base.GetPropertiesForGrid(isDragging);

            list.Add(nameof(Source));
            list.Add(nameof(RefreshTime));
            list.Add(nameof(FullPower));
            list.Add(nameof(Authentication));
            list.Add(nameof(InjectionScript));
            list.Add(nameof(UserAgent));
            list.Add(nameof(AllowAllCertificates));
            list.Add(nameof(AllowCrossPlatformUsage));
            list.Add(nameof(WebMode));
            list.Add(nameof(HScroll));
            list.Add(nameof(VScroll));
            list.Add(nameof(Zoom));
            list.Add(nameof(Title));
            list.Add(nameof(Subtitle));
            list.Add(nameof(ShadowDepth));
            list.Add(nameof(Background));
            list.Add(nameof(Padding));

            return list;
        }

        public override bool IsDataElementUsed(DataElementInfo element)
        {
            // Short-circuits on the first match. It checks the URL as a binding, then the user
            // name and password as encoded scripts, then the injection script as parameterized
            // text, each through its own BindingHelper method.
            return BindingHelper.ContainsElementName(Source, element.Name, this) ||
                   BindingHelper.ContainsElementNameInEncodedScripts(new[] { Authentication.Username, Authentication.Password }, element.Name, this) ||
                   BindingHelper.ContainsElementNameInParameterizedText(InjectionScript, element.Name, this);
        }

        public override System.Collections.Generic.IList<string> GetDataElementReferences()
        {
            // Collects references from the same three places in the same order: the URL, then the
            // credentials, then the script. AddRange is chained onto the list that the URL lookup
            // returns.
            return BindingHelper.GetDataElementReferences(Source, this).AddRange(
                BindingHelper.GetDataElementReferencesInEncodedScripts(new[] { Authentication.Username, Authentication.Password })).AddRange(
                BindingHelper.GetDataElementReferencesInParameterizedText(InjectionScript));
        }

        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            // Source is renamed through its property name on this object. The credentials and the
            // script are written back only when their helper reports a change.
            BindingHelper.UpdateElementName(nameof(Source), oldName, newName, this);

            if (BindingHelper.TryUpdateElementNameInEncodedScripts(new[] { Authentication.Username, Authentication.Password }, oldName, newName, out var updatedEncodedScripts))
            {
                // Index 0 is the user name and index 1 the password, matching the order of the
                // array passed to the helper.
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
            // The start element is written before base.ToXaml so the inherited attributes land on
            // this element. Every attribute must be written before WriteEndElement closes it.
            writer.WriteStartElement("controls:ObdenixWebView");
            base.ToXaml(writer);

            var binder = new ScriptBinder();
            // A script in Source goes to the binder and is emitted later by ToXaml(writer,
            // binder). A plain non-empty URL becomes a literal attribute, and an empty one writes
            // no Source attribute at all.
            if (binder.IsScriptDefined(Source))
            {
                binder.BindToProperty(nameof(Source), Source);
            }
            else if (!Source.IsNullOrEmpty())
            {
                writer.WriteAttributeString("Source", ToXamlBindingString(Source));
            }

            // Numbers and the enum are written with ToString, so a default control gives
            // WebMode="Desktop", RefreshTime="0" and Zoom="100".
            writer.WriteAttributeString("WebMode", WebMode.ToString());
            writer.WriteAttributeString("RefreshTime", RefreshTime.ToString());
            // The credentials write their own output at this point, between RefreshTime and
            // InjectionScript.
            _authentication.ToXaml(writer);
            writer.WriteAttributeString("InjectionScript", InjectionScript);
            writer.WriteAttributeString("HScroll", HScroll.ToString());
            writer.WriteAttributeString("VScroll", VScroll.ToString());
            writer.WriteAttributeString("Zoom", Zoom.ToString());
            writer.WriteAttributeString("FullPower", FullPower ? "True" : "False");
            // Hands the binder, which holds any Source script, to the base overload before the
            // element is closed.
            ToXaml(writer, binder);
            WriteEndElement(writer);
        }
    }
}
