#pragma warning disable 1591

namespace Obdenix {
    
    
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um Änderungen hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen Sie dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    public partial class Resources_en_US {
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Edit screen size ähnelt.
        /// </summary>
        public static string MainWindow_EditScreenSize {
            get {
                return ResourceManager.GetString("MainWindow_EditScreenSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Edit title ähnelt.
        /// </summary>
        public static string MainWindow_EditTitle {
            get {
                return ResourceManager.GetString("MainWindow_EditTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Edit description and version of the package ähnelt.
        /// </summary>
        public static string MainWindow_EditTitle_DescriptionAndVersionOfThePackage {
            get {
                return ResourceManager.GetString("MainWindow_EditTitle_DescriptionAndVersionOfThePackage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Enable / disable dataflow ähnelt.
        /// </summary>
        public static string MainWindow_Enable_DisableDataflow {
            get {
                return ResourceManager.GetString("MainWindow_Enable_DisableDataflow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Enable to edit locked controls ähnelt.
        /// </summary>
        public static string MainWindow_EnableToEditLockedControls {
            get {
                return ResourceManager.GetString("MainWindow_EnableToEditLockedControls", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Feed ähnelt.
        /// </summary>
        public static string MainWindow_Feed {
            get {
                return ResourceManager.GetString("MainWindow_Feed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Fill the remaining space below - hold CTRL to add a marg ähnelt.
        /// </summary>
        public static string MainWindow_FillBottom_HoldCTRLToAddMargin {
            get {
                return ResourceManager.GetString("MainWindow_FillBottom_HoldCTRLToAddMargin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Fill the remaining space below and left - hold CTRL to ad ähnelt.
        /// </summary>
        public static string MainWindow_FillBottomLeft_HoldCTRLToAddMargin {
            get {
                return ResourceManager.GetString("MainWindow_FillBottomLeft_HoldCTRLToAddMargin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Fill the remaining space below and right - hold CTRL to a ähnelt.
        /// </summary>
        public static string MainWindow_FillBottomRight_HoldCTRLToAddMargin {
            get {
                return ResourceManager.GetString("MainWindow_FillBottomRight_HoldCTRLToAddMargin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Fill the remaining space to the left - hold CTRL to add ä ähnelt.
        /// </summary>
        public static string MainWindow_FillLeft_HoldCTRLToAddMargin {
            get {
                return ResourceManager.GetString("MainWindow_FillLeft_HoldCTRLToAddMargin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Fill the remaining space to the right - hold CTRL to add ähnelt.
        /// </summary>
        public static string MainWindow_FillRight_HoldCTRLToAddMargin {
            get {
                return ResourceManager.GetString("MainWindow_FillRight_HoldCTRLToAddMargin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Fill the entire screen - hold CTRL to add a margin ähnelt.
        /// </summary>
        public static string MainWindow_FillScreen_HoldCTRLToAddMargin {
            get {
                return ResourceManager.GetString("MainWindow_FillScreen_HoldCTRLToAddMargin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Fill top - hold CTRL to add a margin ähnelt.
        /// </summary>
        public static string MainWindow_FillTop_HoldCTRLToAddMargin {
            get {
                return ResourceManager.GetString("MainWindow_FillTop_HoldCTRLToAddMargin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Fill top left - hold CTRL to add a margin ähnelt.
        /// </summary>
        public static string MainWindow_FillTopLeft_HoldCTRLToAddMargin {
            get {
                return ResourceManager.GetString("MainWindow_FillTopLeft_HoldCTRLToAddMargin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Fill top right - hold CTRL to add a margin ähnelt.
        /// </summary>
        public static string MainWindow_FillTopRight_HoldCTRLToAddMargin {
            get {
                return ResourceManager.GetString("MainWindow_FillTopRight_HoldCTRLToAddMargin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Free positioning ähnelt.
        /// </summary>
        public static string MainWindow_FreePositioning {
            get {
                return ResourceManager.GetString("MainWindow_FreePositioning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Move the control without any limitation ähnelt.
        /// </summary>
        public static string MainWindow_FreePositioningWithoutAnyLimitation {
            get {
                return ResourceManager.GetString("MainWindow_FreePositioningWithoutAnyLimitation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Combine all selected controls into one group ähnelt.
        /// </summary>
        public static string MainWindow_GroupAllSelectedControlsIntoOneUnit {
            get {
                return ResourceManager.GetString("MainWindow_GroupAllSelectedControlsIntoOneUnit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Only a group can add a framing control ähnelt.
        /// </summary>
        public static string MainWindow_GroupFraming_OnlyGroupAllowed {
            get {
                return ResourceManager.GetString("MainWindow_GroupFraming_OnlyGroupAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Only one group is allowed, the selection must not contai ähnelt.
        /// </summary>
        public static string MainWindow_GroupFraming_OnlyOneGroupNoSingleControls {
            get {
                return ResourceManager.GetString("MainWindow_GroupFraming_OnlyOneGroupNoSingleControls", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Group the selection ähnelt.
        /// </summary>
        public static string MainWindow_GroupSelection {
            get {
                return ResourceManager.GetString("MainWindow_GroupSelection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Help and support ähnelt.
        /// </summary>
        public static string MainWindow_HelpAndSupport {
            get {
                return ResourceManager.GetString("MainWindow_HelpAndSupport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Home ähnelt.
        /// </summary>
        public static string MainWindow_Home {
            get {
                return ResourceManager.GetString("MainWindow_Home", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge für die Adresse der Designer-Dokumentation.
        /// </summary>
        public static string MainWindow_Http_obdenix_io {
            get {
                return ResourceManager.GetString("MainWindow_Http_obdenix_io", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Information about Obdenix ähnelt.
        /// </summary>
        public static string MainWindow_InformationAboutObdenix {
            get {
                return ResourceManager.GetString("MainWindow_InformationAboutObdenix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Internal error: the item of the event args has to be of  ähnelt.
        /// </summary>
        public static string MainWindow_InternalError_TheItemOfTheEventArgsHasToBeOfType_0_ {
            get {
                return ResourceManager.GetString("MainWindow_InternalError_TheItemOfTheEventArgsHasToBeOfType_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key input ähnelt.
        /// </summary>
        public static string MainWindow_KeyInput {
            get {
                return ResourceManager.GetString("MainWindow_KeyInput", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Key pressed ähnelt.
        /// </summary>
        public static string MainWindow_KeyPressed {
            get {
                return ResourceManager.GetString("MainWindow_KeyPressed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die List view ähnelt.
        /// </summary>
        public static string MainWindow_ListView {
            get {
                return ResourceManager.GetString("MainWindow_ListView", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Live tile box ähnelt.
        /// </summary>
        public static string MainWindow_LiveTileBox {
            get {
                return ResourceManager.GetString("MainWindow_LiveTileBox", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Mail… ähnelt.
        /// </summary>
        public static string MainWindow_Mail {
            get {
                return ResourceManager.GetString("MainWindow_Mail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Make horizontal spacing equal ähnelt.
        /// </summary>
        public static string MainWindow_MakeHorizontalSpacingEqual {
            get {
                return ResourceManager.GetString("MainWindow_MakeHorizontalSpacingEqual", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Make same height ähnelt.
        /// </summary>
        public static string MainWindow_MakeSameHeight {
            get {
                return ResourceManager.GetString("MainWindow_MakeSameHeight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Make same size ähnelt.
        /// </summary>
        public static string MainWindow_MakeSameSize {
            get {
                return ResourceManager.GetString("MainWindow_MakeSameSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Make same width ähnelt.
        /// </summary>
        public static string MainWindow_MakeSameWidth {
            get {
                return ResourceManager.GetString("MainWindow_MakeSameWidth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Make vertical spacing equal ähnelt.
        /// </summary>
        public static string MainWindow_MakeVerticalSpacingEqual {
            get {
                return ResourceManager.GetString("MainWindow_MakeVerticalSpacingEqual", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Manage / upload ähnelt.
        /// </summary>
        public static string MainWindow_Manage_Upload {
            get {
                return ResourceManager.GetString("MainWindow_Manage_Upload", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Manage Obdenix boxes - connect new boxes or upload visua ähnelt.
        /// </summary>
        public static string MainWindow_ManageObdenixBoxes_ConnectNewBoxesOrUploadVisualizations {
            get {
                return ResourceManager.GetString("MainWindow_ManageObdenixBoxes_ConnectNewBoxesOrUploadVisualizations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Microsoft calendar ähnelt.
        /// </summary>
        public static string MainWindow_MicrosoftCalendar {
            get {
                return ResourceManager.GetString("MainWindow_MicrosoftCalendar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Models ähnelt.
        /// </summary>
        public static string MainWindow_Models {
            get {
                return ResourceManager.GetString("MainWindow_Models", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Modification of the filter settings results in a syntax  ähnelt.
        /// </summary>
        public static string MainWindow_Modified {
            get {
                return ResourceManager.GetString("MainWindow_Modified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Move down ähnelt.
        /// </summary>
        public static string MainWindow_MoveDown {
            get {
                return ResourceManager.GetString("MainWindow_MoveDown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Move up ähnelt.
        /// </summary>
        public static string MainWindow_MoveUp {
            get {
                return ResourceManager.GetString("MainWindow_MoveUp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die New file… ähnelt.
        /// </summary>
        public static string MainWindow_NewFile {
            get {
                return ResourceManager.GetString("MainWindow_NewFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die New version ähnelt.
        /// </summary>
        public static string MainWindow_NewVersion {
            get {
                return ResourceManager.GetString("MainWindow_NewVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No dataflow available in the clipboard!. ähnelt.
        /// </summary>
        public static string MainWindow_NoDataflowAvailableInClipboard_ {
            get {
                return ResourceManager.GetString("MainWindow_NoDataflowAvailableInClipboard_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No data source available ähnelt.
        /// </summary>
        public static string MainWindow_NoDataSourceAvailable {
            get {
                return ResourceManager.GetString("MainWindow_NoDataSourceAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No Obdenix package with name Obdenix.zip or Peakboar ähnelt.
        /// </summary>
        public static string MainWindow_NoObdenixPackageWithNameObdenix_zipOrObdenix_pbmxAvail {
            get {
                return ResourceManager.GetString("MainWindow_NoObdenixPackageWithNameObdenix_zipOrObdenix_pbmxAvail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No resource element available in the clipboard!. ähnelt.
        /// </summary>
        public static string MainWindow_NoResourceElementAvailableInClipboard_ {
            get {
                return ResourceManager.GetString("MainWindow_NoResourceElementAvailableInClipboard_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No screen element available in the clipboard!. ähnelt.
        /// </summary>
        public static string MainWindow_NoScreenElementAvailableInClipboard_ {
            get {
                return ResourceManager.GetString("MainWindow_NoScreenElementAvailableInClipboard_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No screens available ähnelt.
        /// </summary>
        public static string MainWindow_NoScreensAvailable {
            get {
                return ResourceManager.GetString("MainWindow_NoScreensAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No variable element available in the clipboard!. ähnelt.
        /// </summary>
        public static string MainWindow_NoVariableElementAvailableInClipboard_ {
            get {
                return ResourceManager.GetString("MainWindow_NoVariableElementAvailableInClipboard_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Only empty folders can be deleted ähnelt.
        /// </summary>
        public static string MainWindow_OnlyEmptyFoldersCanBeDeleted {
            get {
                return ResourceManager.GetString("MainWindow_OnlyEmptyFoldersCanBeDeleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Only images and scripts can currently be displayed with  ähnelt.
        /// </summary>
        public static string MainWindow_OnlyImagesAndScriptsCanCurrentlyBeDisplayedWithTheViewer_ {
            get {
                return ResourceManager.GetString("MainWindow_OnlyImagesAndScriptsCanCurrentlyBeDisplayedWithTheViewer_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Open an existing file ähnelt.
        /// </summary>
        public static string MainWindow_OpenAnExistingFile {
            get {
                return ResourceManager.GetString("MainWindow_OpenAnExistingFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Open file… ähnelt.
        /// </summary>
        public static string MainWindow_OpenFile {
            get {
                return ResourceManager.GetString("MainWindow_OpenFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Open Folder ähnelt.
        /// </summary>
        public static string MainWindow_OpenFolderWPFRT {
            get {
                return ResourceManager.GetString("MainWindow_OpenFolderWPFRT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Open from desktop… ähnelt.
        /// </summary>
        public static string MainWindow_OpenFromDesktop {
            get {
                return ResourceManager.GetString("MainWindow_OpenFromDesktop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Open log ähnelt.
        /// </summary>
        public static string MainWindow_OpenLog {
            get {
                return ResourceManager.GetString("MainWindow_OpenLog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Open recently used ähnelt.
        /// </summary>
        public static string MainWindow_OpenRecentlyUsed {
            get {
                return ResourceManager.GetString("MainWindow_OpenRecentlyUsed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Open temp folder ähnelt.
        /// </summary>
        public static string MainWindow_OpenTempFolder {
            get {
                return ResourceManager.GetString("MainWindow_OpenTempFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Open package.json ähnelt.
        /// </summary>
        public static string MainWindow_PackageJSON {
            get {
                return ResourceManager.GetString("MainWindow_PackageJSON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Open package.resx ähnelt.
        /// </summary>
        public static string MainWindow_PackageRESX {
            get {
                return ResourceManager.GetString("MainWindow_PackageRESX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Open package.xml ähnelt.
        /// </summary>
        public static string MainWindow_PackageXML {
            get {
                return ResourceManager.GetString("MainWindow_PackageXML", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Paste connection ähnelt.
        /// </summary>
        public static string MainWindow_PasteConnection {
            get {
                return ResourceManager.GetString("MainWindow_PasteConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die PDF viewer ähnelt.
        /// </summary>
        public static string MainWindow_PDFViewer {
            get {
                return ResourceManager.GetString("MainWindow_PDFViewer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Photo frame ähnelt.
        /// </summary>
        public static string MainWindow_PhotoFrame {
            get {
                return ResourceManager.GetString("MainWindow_PhotoFrame", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Please select a screen ähnelt.
        /// </summary>
        public static string MainWindow_PleaseSelectAScreen {
            get {
                return ResourceManager.GetString("MainWindow_PleaseSelectAScreen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Please select a script ähnelt.
        /// </summary>
        public static string MainWindow_PleaseSelectAScript {
            get {
                return ResourceManager.GetString("MainWindow_PleaseSelectAScript", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Position all the controls in a grid ähnelt.
        /// </summary>
        public static string MainWindow_PositionAllTheControlsInAGrid {
            get {
                return ResourceManager.GetString("MainWindow_PositionAllTheControlsInAGrid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Preview properties… ähnelt.
        /// </summary>
        public static string MainWindow_PreviewProperties {
            get {
                return ResourceManager.GetString("MainWindow_PreviewProperties", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Preview properties ähnelt.
        /// </summary>
        public static string MainWindow_PreviewPropertiesWPFRT {
            get {
                return ResourceManager.GetString("MainWindow_PreviewPropertiesWPFRT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Project ähnelt.
        /// </summary>
        public static string MainWindow_Project {
            get {
                return ResourceManager.GetString("MainWindow_Project", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Project info ähnelt.
        /// </summary>
        public static string MainWindow_ProjectInfo {
            get {
                return ResourceManager.GetString("MainWindow_ProjectInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Project settings ähnelt.
        /// </summary>
        public static string MainWindow_ProjectSettings {
            get {
                return ResourceManager.GetString("MainWindow_ProjectSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Proxy authentication ähnelt.
        /// </summary>
        public static string MainWindow_ProxyAuthentication {
            get {
                return ResourceManager.GetString("MainWindow_ProxyAuthentication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die QR code ähnelt.
        /// </summary>
        public static string MainWindow_QRCode {
            get {
                return ResourceManager.GetString("MainWindow_QRCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Query folder cannot be deleted, since at least one eleme ähnelt.
        /// </summary>
        public static string MainWindow_QueryFolderCannotBeDeleted_SinceAtLeastOneElementIsStillBoun {
            get {
                return ResourceManager.GetString("MainWindow_QueryFolderCannotBeDeleted_SinceAtLeastOneElementIsStillBoun", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Radio button ähnelt.
        /// </summary>
        public static string MainWindow_RadioButton {
            get {
                return ResourceManager.GetString("MainWindow_RadioButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Redo ähnelt.
        /// </summary>
        public static string MainWindow_Redo {
            get {
                return ResourceManager.GetString("MainWindow_Redo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Remove horizontal spacing ähnelt.
        /// </summary>
        public static string MainWindow_RemoveHorizontalSpacing {
            get {
                return ResourceManager.GetString("MainWindow_RemoveHorizontalSpacing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Remove vertical spacing ähnelt.
        /// </summary>
        public static string MainWindow_RemoveVerticalSpacing {
            get {
                return ResourceManager.GetString("MainWindow_RemoveVerticalSpacing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Resource cannot be deleted, since it&apos;s still bounded to ähnelt.
        /// </summary>
        public static string MainWindow_ResourceCannotBeDeleted_SinceIt_sStillBoundedToAtLeastOneScr {
            get {
                return ResourceManager.GetString("MainWindow_ResourceCannotBeDeleted_SinceIt_sStillBoundedToAtLeastOneScr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Resources cannot be moved, since at least one resource is ähnelt.
        /// </summary>
        public static string MainWindow_ResourceCannotBeMoved_SinceAtLeastOneResourceIsStillBoundedT {
            get {
                return ResourceManager.GetString("MainWindow_ResourceCannotBeMoved_SinceAtLeastOneResourceIsStillBoundedT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Resource cannot be moved, since it&apos;s still bounded to at lea ähnelt.
        /// </summary>
        public static string MainWindow_ResourceCannotBeMoved_SinceIt_sStillBoundedToAtLeastOneScree {
            get {
                return ResourceManager.GetString("MainWindow_ResourceCannotBeMoved_SinceIt_sStillBoundedToAtLeastOneScree", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Resource folder cannot be deleted, since at least one image ähnelt.
        /// </summary>
        public static string MainWindow_ResourceFolderCannotBeDeleted_SinceAtLeastOneImageIsStillBou {
            get {
                return ResourceManager.GetString("MainWindow_ResourceFolderCannotBeDeleted_SinceAtLeastOneImageIsStillBou", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Reveal file in explorer ähnelt.
        /// </summary>
        public static string MainWindow_RevealFileInExplorer {
            get {
                return ResourceManager.GetString("MainWindow_RevealFileInExplorer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Rich text ähnelt.
        /// </summary>
        public static string MainWindow_RichText {
            get {
                return ResourceManager.GetString("MainWindow_RichText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Run a preview of the visualization with real data ähnelt.
        /// </summary>
        public static string MainWindow_RunAPreviewOfTheVisualizationWithRealData {
            get {
                return ResourceManager.GetString("MainWindow_RunAPreviewOfTheVisualizationWithRealData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Save as… ähnelt.
        /// </summary>
        public static string MainWindow_SaveAs {
            get {
                return ResourceManager.GetString("MainWindow_SaveAs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Save file… ähnelt.
        /// </summary>
        public static string MainWindow_SaveFile {
            get {
                return ResourceManager.GetString("MainWindow_SaveFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Save to desktop… ähnelt.
        /// </summary>
        public static string MainWindow_SaveToDesktop {
            get {
                return ResourceManager.GetString("MainWindow_SaveToDesktop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The screen &apos;{0}&apos; was not found in the current package!. ähnelt.
        /// </summary>
        public static string MainWindow_ScreenNotFound {
            get {
                return ResourceManager.GetString("MainWindow_ScreenNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die A screen with the title &apos;{0}&apos; already exists in the current package. ähnelt.
        /// </summary>
        public static string MainWindow_ScreenWithTitle_0_AlreadyExistsInCurrentPackage_ThisMayCause {
            get {
                return ResourceManager.GetString("MainWindow_ScreenWithTitle_0_AlreadyExistsInCurrentPackage_ThisMayCause", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Script error ähnelt.
        /// </summary>
        public static string MainWindow_ScriptError {
            get {
                return ResourceManager.GetString("MainWindow_ScriptError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Script templates ähnelt.
        /// </summary>
        public static string MainWindow_ScriptTemplates {
            get {
                return ResourceManager.GetString("MainWindow_ScriptTemplates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Settings ähnelt.
        /// </summary>
        public static string MainWindow_Settings {
            get {
                return ResourceManager.GetString("MainWindow_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show helper lines ähnelt.
        /// </summary>
        public static string MainWindow_ShowHelperLines {
            get {
                return ResourceManager.GetString("MainWindow_ShowHelperLines", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show helper lines and align to other controls?. ähnelt.
        /// </summary>
        public static string MainWindow_ShowHelperLinesAndAlignToOtherControls_ {
            get {
                return ResourceManager.GetString("MainWindow_ShowHelperLinesAndAlignToOtherControls_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show all control elements ähnelt.
        /// </summary>
        public static string MainWindow_ShowScreenControls {
            get {
                return ResourceManager.GetString("MainWindow_ShowScreenControls", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show widgets for selected control(s) ähnelt.
        /// </summary>
        public static string MainWindow_ShowSelectedControls {
            get {
                return ResourceManager.GetString("MainWindow_ShowSelectedControls", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Snapping options ähnelt.
        /// </summary>
        public static string MainWindow_SnappingOptions {
            get {
                return ResourceManager.GetString("MainWindow_SnappingOptions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Snap to grid ähnelt.
        /// </summary>
        public static string MainWindow_SnapToGrid {
            get {
                return ResourceManager.GetString("MainWindow_SnapToGrid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Start from scratch ähnelt.
        /// </summary>
        public static string MainWindow_StartFromScratch {
            get {
                return ResourceManager.GetString("MainWindow_StartFromScratch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Start from template ähnelt.
        /// </summary>
        public static string MainWindow_StartFromTemplate {
            get {
                return ResourceManager.GetString("MainWindow_StartFromTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Surface layout ähnelt.
        /// </summary>
        public static string MainWindow_SurfaceLayout {
            get {
                return ResourceManager.GetString("MainWindow_SurfaceLayout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Swiped down ähnelt.
        /// </summary>
        public static string MainWindow_SwipedDown {
            get {
                return ResourceManager.GetString("MainWindow_SwipedDown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Swiped left ähnelt.
        /// </summary>
        public static string MainWindow_SwipedLeft {
            get {
                return ResourceManager.GetString("MainWindow_SwipedLeft", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Swiped right ähnelt.
        /// </summary>
        public static string MainWindow_SwipedRight {
            get {
                return ResourceManager.GetString("MainWindow_SwipedRight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Swiped up ähnelt.
        /// </summary>
        public static string MainWindow_SwipedUp {
            get {
                return ResourceManager.GetString("MainWindow_SwipedUp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Table / grid ähnelt.
        /// </summary>
        public static string MainWindow_TableGrid {
            get {
                return ResourceManager.GetString("MainWindow_TableGrid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Template item ähnelt.
        /// </summary>
        public static string MainWindow_TemplateItem {
            get {
                return ResourceManager.GetString("MainWindow_TemplateItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The browser framework could not be initialized correctly ähnelt.
        /// </summary>
        public static string MainWindow_TheBrowserFrameworkCouldNotBeInitializedCorrectly_TheFunctio {
            get {
                return ResourceManager.GetString("MainWindow_TheBrowserFrameworkCouldNotBeInitializedCorrectly_TheFunctio", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The filename &apos;{0}&apos; is too long. ähnelt.
        /// </summary>
        public static string MainWindow_TheFilename_0_IsTooLong_ {
            get {
                return ResourceManager.GetString("MainWindow_TheFilename_0_IsTooLong_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The folder cannot be deleted because there is still a scr ähnelt.
        /// </summary>
        public static string MainWindow_TheFolderCannotBeDeletedBecauseThereIsStillAScreenInIt_ {
            get {
                return ResourceManager.GetString("MainWindow_TheFolderCannotBeDeletedBecauseThereIsStillAScreenInIt_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The following extensions failed to load (see event log f ähnelt.
        /// </summary>
        public static string MainWindow_TheFollowingExtensionsFailedToLoad_seeEventLogForDetails_DoY {
            get {
                return ResourceManager.GetString("MainWindow_TheFollowingExtensionsFailedToLoad_seeEventLogForDetails_DoY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die There are no settings for this element. ähnelt.
        /// </summary>
        public static string MainWindow_ThereAreNoSettingsForThisElement_ {
            get {
                return ResourceManager.GetString("MainWindow_ThereAreNoSettingsForThisElement_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The screen is used in the script! ähnelt.
        /// </summary>
        public static string MainWindow_TheScreenIsUsedInTheScript_ {
            get {
                return ResourceManager.GetString("MainWindow_TheScreenIsUsedInTheScript_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The selected visualization wasn&apos;t found! ähnelt.
        /// </summary>
        public static string MainWindow_TheSelectedVisualizationWasn_tFound_ {
            get {
                return ResourceManager.GetString("MainWindow_TheSelectedVisualizationWasn_tFound_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die ausgewählte Visualisierung wurde nicht gefunden! {0}.  ähnelt.
        /// </summary>
        public static string MainWindow_TheSelectedVisualizationWasn_tFound_0_DoYouWantToRemoveTheIt {
            get {
                return ResourceManager.GetString("MainWindow_TheSelectedVisualizationWasn_tFound_0_DoYouWantToRemoveTheIt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The variable is used in the script! ähnelt.
        /// </summary>
        public static string MainWindow_TheVariableIsUsedInTheScript_ {
            get {
                return ResourceManager.GetString("MainWindow_TheVariableIsUsedInTheScript_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The variables in this folder are used in the script! ähnelt.
        /// </summary>
        public static string MainWindow_TheVariablesInThisFolderAreUsedInTheScript_ {
            get {
                return ResourceManager.GetString("MainWindow_TheVariablesInThisFolderAreUsedInTheScript_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die This name is already used by another control group. ähnelt.
        /// </summary>
        public static string MainWindow_ThisNameIsAlreadyUsedByAnotherControlGroup {
            get {
                return ResourceManager.GetString("MainWindow_ThisNameIsAlreadyUsedByAnotherControlGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die This name is already used by another data source! ähnelt.
        /// </summary>
        public static string MainWindow_ThisNameIsAlreadyUsedByAnotherDataSource_ {
            get {
                return ResourceManager.GetString("MainWindow_ThisNameIsAlreadyUsedByAnotherDataSource_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die This name is already used by another element! ähnelt.
        /// </summary>
        public static string MainWindow_ThisNameIsAlreadyUsedByAnotherElement_ {
            get {
                return ResourceManager.GetString("MainWindow_ThisNameIsAlreadyUsedByAnotherElement_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die This name is already used by another script! ähnelt.
        /// </summary>
        public static string MainWindow_ThisNameIsAlreadyUsedByAnotherScript_ {
            get {
                return ResourceManager.GetString("MainWindow_ThisNameIsAlreadyUsedByAnotherScript_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die This name is already used by another timer! ähnelt.
        /// </summary>
        public static string MainWindow_ThisNameIsAlreadyUsedByAnotherTimer_ {
            get {
                return ResourceManager.GetString("MainWindow_ThisNameIsAlreadyUsedByAnotherTimer_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die This title is already used by another screen. ähnelt.
        /// </summary>
        public static string MainWindow_ThisTitleIsAlreadyUsedByAnotherScreen_ {
            get {
                return ResourceManager.GetString("MainWindow_ThisTitleIsAlreadyUsedByAnotherScreen_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tile view ähnelt.
        /// </summary>
        public static string MainWindow_TileView {
            get {
                return ResourceManager.GetString("MainWindow_TileView", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Timeline / grid ähnelt.
        /// </summary>
        public static string MainWindow_TimelineGrid {
            get {
                return ResourceManager.GetString("MainWindow_TimelineGrid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die children ähnelt.
        /// </summary>
        public static string MainWindow_TreeViewItemSourceMarkers_Children {
            get {
                return ResourceManager.GetString("MainWindow_TreeViewItemSourceMarkers_Children", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die self ähnelt.
        /// </summary>
        public static string MainWindow_TreeViewItemSourceMarkers_Self {
            get {
                return ResourceManager.GetString("MainWindow_TreeViewItemSourceMarkers_Self", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die self+children ähnelt.
        /// </summary>
        public static string MainWindow_TreeViewItemSourceMarkers_SelfAndChildren {
            get {
                return ResourceManager.GetString("MainWindow_TreeViewItemSourceMarkers_SelfAndChildren", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unable to add query element {0} from clipboard. ähnelt.
        /// </summary>
        public static string MainWindow_UnableToAddQueryElement_0_FromClipboard {
            get {
                return ResourceManager.GetString("MainWindow_UnableToAddQueryElement_0_FromClipboard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unable to delete resource file from visualization? ähnelt.
        /// </summary>
        public static string MainWindow_UnableToDeleteResourceFileFromVisualization_ {
            get {
                return ResourceManager.GetString("MainWindow_UnableToDeleteResourceFileFromVisualization_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unable to find preview.configuration! ähnelt.
        /// </summary>
        public static string MainWindow_UnableToFindPreviewConfiguration_ {
            get {
                return ResourceManager.GetString("MainWindow_UnableToFindPreviewConfiguration_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unable to open script file &apos;{0}&apos;. ähnelt.
        /// </summary>
        public static string MainWindow_UnableToOpenScriptFile_0_ {
            get {
                return ResourceManager.GetString("MainWindow_UnableToOpenScriptFile_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unable to paste from clipboard, because no resource eleme ähnelt.
        /// </summary>
        public static string MainWindow_UnableToPasteFromClipboard_BecauseNoResourceElementIsAvailab {
            get {
                return ResourceManager.GetString("MainWindow_UnableToPasteFromClipboard_BecauseNoResourceElementIsAvailab", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unable to read dataflow from clipboard. ähnelt.
        /// </summary>
        public static string MainWindow_UnableToReadDataflowFromClipboard_ {
            get {
                return ResourceManager.GetString("MainWindow_UnableToReadDataflowFromClipboard_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unable to read resource from clipboard. ähnelt.
        /// </summary>
        public static string MainWindow_UnableToReadResourceFromClipboard_ {
            get {
                return ResourceManager.GetString("MainWindow_UnableToReadResourceFromClipboard_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unable to read screen from clipboard. ähnelt.
        /// </summary>
        public static string MainWindow_UnableToReadScreenFromClipboard_ {
            get {
                return ResourceManager.GetString("MainWindow_UnableToReadScreenFromClipboard_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unable to read variable element from clipboard. ähnelt.
        /// </summary>
        public static string MainWindow_UnableToReadVariableElementFromClipboard_ {
            get {
                return ResourceManager.GetString("MainWindow_UnableToReadVariableElementFromClipboard_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Undo ähnelt.
        /// </summary>
        public static string MainWindow_Undo {
            get {
                return ResourceManager.GetString("MainWindow_Undo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Ungroup selected groups ähnelt.
        /// </summary>
        public static string MainWindow_UngroupSelectedGroups {
            get {
                return ResourceManager.GetString("MainWindow_UngroupSelectedGroups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Ungroup ähnelt.
        /// </summary>
        public static string MainWindow_UngroupSelection {
            get {
                return ResourceManager.GetString("MainWindow_UngroupSelection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unknown type ähnelt.
        /// </summary>
        public static string MainWindow_UnknownType {
            get {
                return ResourceManager.GetString("MainWindow_UnknownType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unlock all ähnelt.
        /// </summary>
        public static string MainWindow_UnlockAll {
            get {
                return ResourceManager.GetString("MainWindow_UnlockAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unlock all controls ähnelt.
        /// </summary>
        public static string MainWindow_UnlockAllControls {
            get {
                return ResourceManager.GetString("MainWindow_UnlockAllControls", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Update of data source &apos;{0}&apos; failed!{1}. ähnelt.
        /// </summary>
        public static string MainWindow_UpdateOfDataSourceFailed {
            get {
                return ResourceManager.GetString("MainWindow_UpdateOfDataSourceFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Update the Obdenix designer ähnelt.
        /// </summary>
        public static string MainWindow_UpdateTheObdenixDesigner {
            get {
                return ResourceManager.GetString("MainWindow_UpdateTheObdenixDesigner", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Update to latest release ähnelt.
        /// </summary>
        public static string MainWindow_UpdateToLatestRelease {
            get {
                return ResourceManager.GetString("MainWindow_UpdateToLatestRelease", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Video ähnelt.
        /// </summary>
        public static string MainWindow_Video {
            get {
                return ResourceManager.GetString("MainWindow_Video", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die View ähnelt.
        /// </summary>
        public static string MainWindow_View {
            get {
                return ResourceManager.GetString("MainWindow_View", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Web page ähnelt.
        /// </summary>
        public static string MainWindow_WebPage {
            get {
                return ResourceManager.GetString("MainWindow_WebPage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Webpage table ähnelt.
        /// </summary>
        public static string MainWindow_WebpageTable {
            get {
                return ResourceManager.GetString("MainWindow_WebpageTable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The web resource &apos;{0}&apos; already exists, it has to be deleted to ähnelt.
        /// </summary>
        public static string MainWindow_WebResourceAlreadyExists_0_ {
            get {
                return ResourceManager.GetString("MainWindow_WebResourceAlreadyExists_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Web widget ähnelt.
        /// </summary>
        public static string MainWindow_WebWidget {
            get {
                return ResourceManager.GetString("MainWindow_WebWidget", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Welcome&amp;#33; ähnelt.
        /// </summary>
        public static string MainWindow_Welcome_ {
            get {
                return ResourceManager.GetString("MainWindow_Welcome_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Welcome to Obdenix Designer {0} ähnelt.
        /// </summary>
        public static string MainWindow_WelcomeToObdenix {
            get {
                return ResourceManager.GetString("MainWindow_WelcomeToObdenix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die You&apos;re trying to use an invalid name. Only a-z, A-Z and 0-ähnelt.
        /// </summary>
        public static string MainWindow_You_reTryingToUseAnInvalidName_OnlyA_z_A_Z_0_9AreAllowedForT {
            get {
                return ResourceManager.GetString("MainWindow_You_reTryingToUseAnInvalidName_OnlyA_z_A_Z_0_9AreAllowedForT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Couldn&apos;t open the package .... ähnelt.
        /// </summary>
        public static string MainWindowViewModel_Couldn_tOpenThePackage_ {
            get {
                return ResourceManager.GetString("MainWindowViewModel_Couldn_tOpenThePackage_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Definition file is not defined in visualization!{0} If questi ähnelt.
        /// </summary>
        public static string MainWindowViewModel_DefinitionFileIsNotDefinedInVisualization_0_1_ {
            get {
                return ResourceManager.GetString("MainWindowViewModel_DefinitionFileIsNotDefinedInVisualization_0_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Items that are no longer supported have been deleted!{0}The ähnelt.
        /// </summary>
        public static string MainWindowViewModel_ItemsThatAreNoLongerSupportedHaveBeenDeleted_TheFollowingIte {
            get {
                return ResourceManager.GetString("MainWindowViewModel_ItemsThatAreNoLongerSupportedHaveBeenDeleted_TheFollowingIte", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Manifest file is not defined in visualization!{0} If questio ähnelt.
        /// </summary>
        public static string MainWindowViewModel_ManifestFileIsNotDefinedInVisualization_0_1_ {
            get {
                return ResourceManager.GetString("MainWindowViewModel_ManifestFileIsNotDefinedInVisualization_0_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Resources file not found in visualization! ähnelt.
        /// </summary>
        public static string MainWindowViewModel_ResourcesFileNotFoundInVisualization_ {
            get {
                return ResourceManager.GetString("MainWindowViewModel_ResourcesFileNotFoundInVisualization_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The file was created with a newer version of the Obdenix ähnelt.
        /// </summary>
        public static string MainWindowViewModel_TheFileWasCreatedWithANewerVersionOfTheObdenixDesigner_1_A {
            get {
                return ResourceManager.GetString("MainWindowViewModel_TheFileWasCreatedWithANewerVersionOfTheObdenixDesigner_1_A", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unable to move all resources to new position!{0}Please try ähnelt.
        /// </summary>
        public static string MainWindowViewModel_UnableToMoveAllResourcesToNewPosition_ {
            get {
                return ResourceManager.GetString("MainWindowViewModel_UnableToMoveAllResourcesToNewPosition_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unable to move the resource to new position!{0}Please try a ähnelt.
        /// </summary>
        public static string MainWindowViewModel_UnableToMoveResourceToNewPosition_ {
            get {
                return ResourceManager.GetString("MainWindowViewModel_UnableToMoveResourceToNewPosition_", resourceCulture);
            }
        }
    }
}

#pragma warning restore 1591
