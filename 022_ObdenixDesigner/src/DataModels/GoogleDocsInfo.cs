/*
 * Holds the settings of a Google Docs control and writes them as attributes of a
 * controls:ObdenixGoogleDocs XAML element. The settings are file details, document name, refresh
 * token, reload interval and an authorization flag. The string setters turn null into an empty
 * string, and CloneProperties copies the file details, token, interval and name onto a clone.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Scripting;
using Obdenix.Localization;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml;
using Obdenix.Designer.ViewModels;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.ExtensionKit.Hosting;
using Obdenix.Designer.Views;

namespace Obdenix.Designer.DataModels
{
    [System.Diagnostics.DebuggerDisplayAttribute("Loc " + nameof(Resources._General_GoogleDocs))]
    [LocalizedDisplayName(nameof(Resources._General_GoogleDocs))]
    [DisplayIcon("pb_control_google_docs")]
    [AssociatedDialog(typeof(GoogleDocsModelDialog))]
    [AssociatedMock(typeof(GoogleDocsViewMock))]
    [AssociatedVisual(typeof(GoogleDocsItem))]
    [PbControlEditorAttribute(typeof(GoogleDocsInfoEditor), typeof(MultipleGoogleDocsInfoEditor))]

    class GoogleDocsInfo : ControlInfo
    {
        /// <summary>
        /// The string fields start as null, and the constructor does not set them. The setters turn
        /// null into an empty string, but a property read before any assignment still returns null.
        /// </summary>
        private string? _fileDetails;
        private string? _documentName;
        private bool _isAuthorized;
        private int _refreshtime;
        private string _refreshToken;

        /// <summary>
        /// Has no Display attribute and is not added in GetPropertiesForGrid. It is still copied by
        /// CloneProperties and written to XAML.
        /// </summary>
        public string RefreshToken
        {
            get { return _refreshToken; }
            set { SetProperty(value ?? string.Empty, ref _refreshToken); }
        }

        [Display(Name = nameof(Resources.GoogleDocsInfo_Data_Document), GroupName = nameof(Resources._General_General), Description = nameof(Resources.GoogleDocsInfo_DetailsOfTheGoogleFile), Order = 3, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(GoogleDocsFileIdPropertyEditor), typeof(GoogleDocsFileIdPropertyEditor))]
        public string DocumentName { get => _documentName; set => SetProperty(value ?? string.Empty, ref _documentName); }

        [Display(Name = nameof(Resources._General_ReloadInterval), GroupName = nameof(Resources._General_General), Description = nameof(Resources._General_NumberOfSecondsBetweenTwoRefreshes_0_NoRefresh_), Order = 4, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(UIntegerUpDownEditor), typeof(UIntegerUpDownEditor))]
        public int RefreshTime { get => _refreshtime; set => SetProperty(value, ref _refreshtime); }

        [Display(Name = nameof(Resources._General_IsAuthorized), GroupName = nameof(Resources._General_General), Order = 5, ResourceType = typeof(Resources))]
        [Category("Gen")]
        public bool IsAuthorized { get => _isAuthorized; set => SetProperty(value, ref _isAuthorized); }

        /// <summary>
        /// Not listed for the grid. ToXaml writes it with a leading slash.
        /// </summary>
        public string? FileDetails { get => _fileDetails; set => SetProperty(value ?? string.Empty, ref _fileDetails); }

        /// <summary>
        /// Sets only layout defaults: a 500 by 400 size, a margin and an empty padding. The
        /// document fields and token stay unset, and RefreshTime stays 0.
        /// </summary>
        public GoogleDocsInfo()
        {
            Width = 500;
            Height = 400;
            Margin = new ThicknessInfo(10, 10);
            Padding = new PaddingInfo();

        }
        protected override object CloneOverride() => new GoogleDocsInfo();

        /// <summary>
        /// Copies through the setters, so a null value on this instance arrives on the clone as an
        /// empty string.
        /// </summary>
        protected override object CloneProperties(object clone) => base.CloneProperties(clone.As<GoogleDocsInfo>(c =>
        {
            c.FileDetails = FileDetails;
            c.RefreshToken = RefreshToken;
            c.RefreshTime = RefreshTime;
            c.DocumentName = DocumentName;
        }));

        /// <summary>
        /// Adds DocumentName and RefreshTime, then shared appearance properties. RefreshToken,
        /// FileDetails and IsAuthorized are not added.
        /// </summary>
        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            var properties = base.GetPropertiesForGrid(isDragging);
            properties.Add(nameof(DocumentName));
            properties.Add(nameof(RefreshTime));
            properties.Add(nameof(Title));
            properties.Add(nameof(Subtitle));
            properties.Add(nameof(ShadowDepth));
            properties.Add(nameof(Background));
            properties.Add(nameof(Padding));
            return properties;
        }

        /// <summary>
        /// Every attribute is written after base.ToXaml and before WriteEndElement closes the
        /// element, because attributes cannot follow element content.
        /// </summary>
        public override void ToXaml(XmlTextWriter writer)
        {
            writer.WriteStartElement("controls:ObdenixGoogleDocs");

            base.ToXaml(writer);

            // The slash is always prepended. FileDetails "abc" becomes "/abc", and an empty or
            // never-set FileDetails becomes just "/".
            writer.WriteAttributeString("FileDetails", "/" + FileDetails);
            writer.WriteAttributeString("RefreshToken", RefreshToken);
            writer.WriteAttributeString("RefreshTime", RefreshTime.ToString());
            writer.WriteAttributeString("DocumentName", DocumentName);

            WriteEndElement(writer);
        }

    }
}
