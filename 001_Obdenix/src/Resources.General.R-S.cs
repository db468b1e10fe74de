namespace Obdenix {
    
    public partial class Resources {
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Reverse ähnelt.
        /// </summary>
        public static string _General_Reverse {
            // Each getter looks its text up on every read, so a culture change takes effect on the
            // next access without caching. When resourceCulture is null, the ResourceManager uses
            // the thread's current UI culture. A missing key gives null rather than throwing.
            get {
                // The key string must match the entry name in the resource file exactly, including
                // case. Renaming the property alone keeps the lookup working, but changing the
                // literal without changing the resource file makes the getter return null.
                return ResourceManager.GetString("_General_Reverse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Reverses the order of the characters in the text ähnelt.
        /// </summary>
        public static string _General_ReversesTheOrderOfTheCharactersInTheText_ {
            get {
                // The key keeps its trailing underscore. It must stay in step with the resource
                // entry, not with how the property is spelled.
                return ResourceManager.GetString("_General_ReversesTheOrderOfTheCharactersInTheText_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Right ähnelt.
        /// </summary>
        public static string _General_Right {
            get {
                return ResourceManager.GetString("_General_Right", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Role ähnelt.
        /// </summary>
        public static string _General_Role {
            get {
                return ResourceManager.GetString("_General_Role", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Role name ähnelt.
        /// </summary>
        public static string _General_RoleName {
            get {
                return ResourceManager.GetString("_General_RoleName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Roles ähnelt.
        /// </summary>
        public static string _General_Roles {
            get {
                return ResourceManager.GetString("_General_Roles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Rotate ähnelt.
        /// </summary>
        public static string _General_Rotate {
            get {
                return ResourceManager.GetString("_General_Rotate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Round ähnelt.
        /// </summary>
        public static string _General_Round {
            get {
                return ResourceManager.GetString("_General_Round", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Rounds a number up or down ähnelt.
        /// </summary>
        public static string _General_RoundANumberUpOrDown_ {
            get {
                return ResourceManager.GetString("_General_RoundANumberUpOrDown_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Rounds a number with decimals ähnelt.
        /// </summary>
        public static string _General_RoundANumberWithDecimals_ {
            get {
                return ResourceManager.GetString("_General_RoundANumberWithDecimals_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Rounded cap ähnelt.
        /// </summary>
        public static string _General_RoundedCap {
            get {
                return ResourceManager.GetString("_General_RoundedCap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Rounded cap ends ähnelt.
        /// </summary>
        public static string _General_RoundedCapEnds {
            get {
                return ResourceManager.GetString("_General_RoundedCapEnds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Rounded corners position ähnelt.
        /// </summary>
        public static string _General_RoundedCornersPosition {
            get {
                return ResourceManager.GetString("_General_RoundedCornersPosition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Round with decimals ähnelt.
        /// </summary>
        public static string _General_RoundWithDecimals {
            get {
                return ResourceManager.GetString("_General_RoundWithDecimals", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Row ähnelt.
        /// </summary>
        public static string _General_Row {
            get {
                return ResourceManager.GetString("_General_Row", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Row number ähnelt.
        /// </summary>
        public static string _General_RowNumber {
            get {
                return ResourceManager.GetString("_General_RowNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Rules ähnelt.
        /// </summary>
        public static string _General_Rules {
            get {
                return ResourceManager.GetString("_General_Rules", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Run ähnelt.
        /// </summary>
        public static string _General_Run {
            get {
                return ResourceManager.GetString("_General_Run", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Run: {0} ähnelt.
        /// </summary>
        public static string _General_Run_0_ {
            get {
                // The text has one placeholder, {0}, so a caller formatting it must supply at
                // least one argument. For example, formatting it with "Main" gives "Run: Main" in
                // English.
                return ResourceManager.GetString("_General_Run_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Run a SQL query ähnelt.
        /// </summary>
        public static string _General_RunASQLQuery_ {
            get {
                return ResourceManager.GetString("_General_RunASQLQuery_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Customfunction: {0} ähnelt.
        /// </summary>
        public static string _General_RunCustomFunction_0_ {
            get {
                // The key begins with "Run", but the English text reads "Customfunction: {0}".
                // Only {0} is used, so one format argument is enough.
                return ResourceManager.GetString("_General_RunCustomFunction_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Run function ähnelt.
        /// </summary>
        public static string _General_RunFunction {
            get {
                return ResourceManager.GetString("_General_RunFunction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Run SAP query ähnelt.
        /// </summary>
        public static string _General_RunSAPQuery {
            get {
                return ResourceManager.GetString("_General_RunSAPQuery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Run SQL query ähnelt.
        /// </summary>
        public static string _General_RunSQLQuery {
            get {
                return ResourceManager.GetString("_General_RunSQLQuery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Run SQL query: {1} ähnelt.
        /// </summary>
        public static string _General_RunSQLQuery_1 {
            get {
                // The text uses {1} but never {0}. A composite format call therefore needs at
                // least two arguments, and the first is ignored. With one argument string.Format
                // throws a FormatException.
                return ResourceManager.GetString("_General_RunSQLQuery_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Runs the selected function ähnelt.
        /// </summary>
        public static string _General_RunTheSelectedFunction_ {
            get {
                return ResourceManager.GetString("_General_RunTheSelectedFunction_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Runtime ähnelt.
        /// </summary>
        public static string _General_Runtime {
            get {
                return ResourceManager.GetString("_General_Runtime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sales email address ähnelt.
        /// </summary>
        public static string _General_SalesEmailAddress {
            get {
                return ResourceManager.GetString("_General_SalesEmailAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sample ähnelt.
        /// </summary>
        public static string _General_Sample {
            get {
                return ResourceManager.GetString("_General_Sample", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Save ähnelt.
        /// </summary>
        public static string _General_Save {
            get {
                return ResourceManager.GetString("_General_Save", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Save as default style ähnelt.
        /// </summary>
        public static string _General_SaveAsDefaultStyle {
            get {
                return ResourceManager.GetString("_General_SaveAsDefaultStyle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Save block ähnelt.
        /// </summary>
        public static string _General_SaveBlock {
            get {
                return ResourceManager.GetString("_General_SaveBlock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Save changes on Obdenix Box ähnelt.
        /// </summary>
        public static string _General_SaveChangesOnObdenixBox {
            get {
                return ResourceManager.GetString("_General_SaveChangesOnObdenixBox", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Saving... ähnelt.
        /// </summary>
        public static string _General_Saving_ {
            get {
                // The English text ends in an ellipsis. The key keeps only the trailing
                // underscore.
                return ResourceManager.GetString("_General_Saving_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scatter chart ähnelt.
        /// </summary>
        public static string _General_ScatterChart {
            get {
                return ResourceManager.GetString("_General_ScatterChart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Write coil ähnelt.
        /// </summary>
        public static string _General_SchreibeCoil {
            get {
                // The key and property name are German, but the English text reads "Write coil".
                // The lookup depends only on the key literal, so the name must not be translated
                // without renaming the resource entry too.
                return ResourceManager.GetString("_General_SchreibeCoil", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Writes the value of the tag on the PLC ähnelt.
        /// </summary>
        public static string _General_SchreibeDenWertDesTagsAufDerSPS_ {
            get {
                // The key is German and differs from the English text. Keep the key unchanged for
                // the lookup to succeed.
                return ResourceManager.GetString("_General_SchreibeDenWertDesTagsAufDerSPS_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Write Register ähnelt.
        /// </summary>
        public static string _General_SchreibeRegister {
            get {
                return ResourceManager.GetString("_General_SchreibeRegister", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Write tag ähnelt.
        /// </summary>
        public static string _General_SchreibeTag {
            get {
                return ResourceManager.GetString("_General_SchreibeTag", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Screen 0 ähnelt.
        /// </summary>
        public static string _General_Screen0 {
            get {
                // The "0" in this name is part of the text "Screen 0" and is not a placeholder.
                return ResourceManager.GetString("_General_Screen0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Screen count ähnelt.
        /// </summary>
        public static string _General_ScreenCount {
            get {
                return ResourceManager.GetString("_General_ScreenCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Screen last shown ähnelt.
        /// </summary>
        public static string _General_ScreenLastShown {
            get {
                return ResourceManager.GetString("_General_ScreenLastShown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Screen next ähnelt.
        /// </summary>
        public static string _General_ScreenNext {
            get {
                return ResourceManager.GetString("_General_ScreenNext", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Screen previous ähnelt.
        /// </summary>
        public static string _General_ScreenPrevious {
            get {
                return ResourceManager.GetString("_General_ScreenPrevious", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Screens ähnelt.
        /// </summary>
        public static string _General_Screens {
            get {
                return ResourceManager.GetString("_General_Screens", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Screenshot Upload Destination ähnelt.
        /// </summary>
        public static string _General_Screenshot_Upload_Destination {
            get {
                return ResourceManager.GetString("_General_Screenshot_Upload_Destination", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Screen title ähnelt.
        /// </summary>
        public static string _General_ScreenTitle {
            get {
                return ResourceManager.GetString("_General_ScreenTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Screen with title ähnelt.
        /// </summary>
        public static string _General_ScreenWithTitle {
            get {
                return ResourceManager.GetString("_General_ScreenWithTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Script ähnelt.
        /// </summary>
        public static string _General_Script {
            get {
                return ResourceManager.GetString("_General_Script", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Script editor ähnelt.
        /// </summary>
        public static string _General_ScriptEditor {
            get {
                return ResourceManager.GetString("_General_ScriptEditor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scrollable ähnelt.
        /// </summary>
        public static string _General_Scrollable {
            get {
                return ResourceManager.GetString("_General_Scrollable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Search type ähnelt.
        /// </summary>
        public static string _General_SearchType {
            get {
                return ResourceManager.GetString("_General_SearchType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Search up ähnelt.
        /// </summary>
        public static string _General_SearchUp {
            get {
                return ResourceManager.GetString("_General_SearchUp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Second ähnelt.
        /// </summary>
        public static string _General_Second {
            get {
                return ResourceManager.GetString("_General_Second", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Secondary axis ähnelt.
        /// </summary>
        public static string _General_SecondaryAxis {
            get {
                return ResourceManager.GetString("_General_SecondaryAxis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Secondary axis label font ähnelt.
        /// </summary>
        public static string _General_SecondaryAxisLabelFont {
            get {
                return ResourceManager.GetString("_General_SecondaryAxisLabelFont", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Secondary Color ähnelt.
        /// </summary>
        public static string _General_SecondaryColor {
            get {
                return ResourceManager.GetString("_General_SecondaryColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Seconds ähnelt.
        /// </summary>
        public static string _General_Seconds {
            get {
                return ResourceManager.GetString("_General_Seconds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Security ähnelt.
        /// </summary>
        public static string _General_Security {
            get {
                return ResourceManager.GetString("_General_Security", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Segment spacing ähnelt.
        /// </summary>
        public static string _General_SegmentSpacing {
            get {
                return ResourceManager.GetString("_General_SegmentSpacing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select ähnelt.
        /// </summary>
        public static string _General_Select {
            get {
                return ResourceManager.GetString("_General_Select", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select a data source ähnelt.
        /// </summary>
        public static string _General_SelectADataSource {
            get {
                return ResourceManager.GetString("_General_SelectADataSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select all ähnelt.
        /// </summary>
        public static string _General_SelectAll {
            get {
                return ResourceManager.GetString("_General_SelectAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Selected date ähnelt.
        /// </summary>
        public static string _General_SelectedDate {
            get {
                return ResourceManager.GetString("_General_SelectedDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select icon ähnelt.
        /// </summary>
        public static string _General_SelectIcon {
            get {
                return ResourceManager.GetString("_General_SelectIcon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select Icon from resources ähnelt.
        /// </summary>
        public static string _General_SelectIconFromResources {
            get {
                return ResourceManager.GetString("_General_SelectIconFromResources", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Selection ähnelt.
        /// </summary>
        public static string _General_Selection {
            get {
                return ResourceManager.GetString("_General_Selection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select last row ähnelt.
        /// </summary>
        public static string _General_SelectLastRow {
            get {
                return ResourceManager.GetString("_General_SelectLastRow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select OneDrive path ähnelt.
        /// </summary>
        public static string _General_SelectOneDrivePath {
            get {
                return ResourceManager.GetString("_General_SelectOneDrivePath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select package file ähnelt.
        /// </summary>
        public static string _General_SelectPackageFile {
            get {
                return ResourceManager.GetString("_General_SelectPackageFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select Obdenix Hub path ähnelt.
        /// </summary>
        public static string _General_SelectObdenixHubPath {
            get {
                return ResourceManager.GetString("_General_SelectObdenixHubPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select range ähnelt.
        /// </summary>
        public static string _General_SelectRange {
            get {
                return ResourceManager.GetString("_General_SelectRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select SharePoint library path ähnelt.
        /// </summary>
        public static string _General_SelectSharePointLibraryPath {
            get {
                return ResourceManager.GetString("_General_SelectSharePointLibraryPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select the data source ähnelt.
        /// </summary>
        public static string _General_SelectTheDataSourceBeforeEditingTheColumns {
            get {
                return ResourceManager.GetString("_General_SelectTheDataSourceBeforeEditingTheColumns", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select the desired data source and define which range you want to use: {
        ///You may need to scroll to find and select a row range with the mouse (click start cell and shift + click final cell).}{
        ///You may need to scroll to find and select a necessary column range with the mouse (click start cell and shift + click final cell).} ähnelt.
        /// </summary>
        public static string _General_SelectTheDesiredDataSourceAndDefineWhichRangeYouWantToUse_Yo {
            get {
                // The text contains braces that enclose whole sentences rather than numeric
                // indices. Passed unchanged to string.Format, it would throw a FormatException, so
                // it must be shown as is or have its braces handled by the caller. The braced
                // parts also begin with line breaks, which are kept in the resource value.
                return ResourceManager.GetString("_General_SelectTheDesiredDataSourceAndDefineWhichRangeYouWantToUse_Yo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select top ähnelt.
        /// </summary>
        public static string _General_SelectTop {
            get {
                return ResourceManager.GetString("_General_SelectTop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select triggers and steps ähnelt.
        /// </summary>
        public static string _General_SelectTriggersAndSteps {
            get {
                return ResourceManager.GetString("_General_SelectTriggersAndSteps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Send alert ähnelt.
        /// </summary>
        public static string _General_SendAlert {
            get {
                return ResourceManager.GetString("_General_SendAlert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Send backward ähnelt.
        /// </summary>
        public static string _General_SendBackward {
            get {
                return ResourceManager.GetString("_General_SendBackward", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Send email ähnelt.
        /// </summary>
        public static string _General_SendEmail {
            get {
                return ResourceManager.GetString("_General_SendEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Send an Email ähnelt.
        /// </summary>
        public static string _General_SendEmail_1 {
            get {
                return ResourceManager.GetString("_General_SendEmail_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Send email with attachment ähnelt.
        /// </summary>
        public static string _General_SendEmailWithAttachment {
            get {
                return ResourceManager.GetString("_General_SendEmailWithAttachment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Send email with screenshot ähnelt.
        /// </summary>
        public static string _General_SendEmailWithScreenshot {
            get {
                return ResourceManager.GetString("_General_SendEmailWithScreenshot", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Send an Email With Screenshot ähnelt.
        /// </summary>
        public static string _General_SendEmailWithScreenshot_1 {
            get {
                return ResourceManager.GetString("_General_SendEmailWithScreenshot_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Send email with screenshot in body ähnelt.
        /// </summary>
        public static string _General_SendEmailWithScreenshotInBody {
            get {
                return ResourceManager.GetString("_General_SendEmailWithScreenshotInBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sende Obdenix Hub ähnelt.
        /// </summary>
        public static string _General_SendeObdenixHub {
            get {
                // The key starts with the German "Sende", and the English text keeps that word.
                // The lookup uses the key only.
                return ResourceManager.GetString("_General_SendeObdenixHub", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Send Obdenix Hub alarm ähnelt.
        /// </summary>
        public static string _General_SendeObdenixHubAlarm {
            get {
                return ResourceManager.GetString("_General_SendeObdenixHubAlarm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Send mail to {0} ähnelt.
        /// </summary>
        public static string _General_SendMailToRecipient {
            get {
                // The text has one placeholder, {0}, for the recipient. For example, formatting it
                // with "ops" gives "Send mail to ops".
                return ResourceManager.GetString("_General_SendMailToRecipient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Send Mail {1} with Attachment ähnelt.
        /// </summary>
        public static string _General_SendMailWithAttachmentToRecipient {
            get {
                // The text uses {1} only, so string.Format needs two arguments, and the recipient
                // value must be the second one.
                return ResourceManager.GetString("_General_SendMailWithAttachmentToRecipient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Send Mail {1} with Screenshot ähnelt.
        /// </summary>
        public static string _General_SendMailWithScreenshotToRecipient {
            get {
                // Like the attachment variant, only {1} appears. Callers must pass at least two
                // arguments, or the call throws.
                return ResourceManager.GetString("_General_SendMailWithScreenshotToRecipient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sends an email without user authentication. ähnelt.
        /// </summary>
        public static string _General_SendsAnEmailWithoutUserAuthentication_ {
            get {
                return ResourceManager.GetString("_General_SendsAnEmailWithoutUserAuthentication_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sends email via custom SMTP ähnelt.
        /// </summary>
        public static string _General_SendsEmailViaCustomSMTP {
            get {
                return ResourceManager.GetString("_General_SendsEmailViaCustomSMTP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Send to back ähnelt.
        /// </summary>
        public static string _General_SendToBack {
            get {
                return ResourceManager.GetString("_General_SendToBack", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Series ähnelt.
        /// </summary>
        public static string _General_Series {
            get {
                return ResourceManager.GetString("_General_Series", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Server ähnelt.
        /// </summary>
        public static string _General_Server {
            get {
                return ResourceManager.GetString("_General_Server", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Server IMAP: ähnelt.
        /// </summary>
        public static string _General_Server_IMAP_ {
            get {
                // The English text ends in a colon, so it reads as a field label. The key marks
                // that colon with a trailing underscore.
                return ResourceManager.GetString("_General_Server_IMAP_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Server SMTP: ähnelt.
        /// </summary>
        public static string _General_Server_SMTP_ {
            get {
                return ResourceManager.GetString("_General_Server_SMTP_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Server returned {0} ähnelt.
        /// </summary>
        public static string _General_ServerReturned_0_ {
            get {
                // This has a single {0} placeholder for the value the server returned.
                return ResourceManager.GetString("_General_ServerReturned_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set ähnelt.
        /// </summary>
        public static string _General_Set {
            get {
                return ResourceManager.GetString("_General_Set", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set {0} variable ähnelt.
        /// </summary>
        public static string _General_Set_0_variable {
            get {
                // The placeholder {0} sits in the middle of the text, so the formatted value
                // appears between "Set" and "variable".
                return ResourceManager.GetString("_General_Set_0_variable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set {1}/{2} ähnelt.
        /// </summary>
        public static string _General_Set_1_2 {
            get {
                // The text uses {1} and {2} but not {0}. A composite format call therefore needs
                // at least three arguments; for example, arguments ("x", 3, 7) give "Set 3/7".
                return ResourceManager.GetString("_General_Set_1_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set 2 ähnelt.
        /// </summary>
        public static string _General_Set2 {
            get {
                // The "2" is literal text in "Set 2". It is not a format index.
                return ResourceManager.GetString("_General_Set2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set as master ähnelt.
        /// </summary>
        public static string _General_SetAsMaster {
            get {
                return ResourceManager.GetString("_General_SetAsMaster", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set boolean column at given index ähnelt.
        /// </summary>
        public static string _General_SetBooleanColumnAtGivenIndex_ {
            get {
                return ResourceManager.GetString("_General_SetBooleanColumnAtGivenIndex_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set boolean column in the specified list ähnelt.
        /// </summary>
        public static string _General_SetBooleanColumnInTheSpecifiedList_ {
            get {
                return ResourceManager.GetString("_General_SetBooleanColumnInTheSpecifiedList_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set boolean value ähnelt.
        /// </summary>
        public static string _General_SetBooleanValue {
            get {
                return ResourceManager.GetString("_General_SetBooleanValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set boolean variable ähnelt.
        /// </summary>
        public static string _General_SetBooleanVariable {
            get {
                return ResourceManager.GetString("_General_SetBooleanVariable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set Boolean Variable: ähnelt.
        /// </summary>
        public static string _General_SetBooleanVariable__1 {
            get {
                // The suffix "_1" separates this colon-terminated label from the plain "Set
                // boolean variable" entry. It is not a placeholder count.
                return ResourceManager.GetString("_General_SetBooleanVariable__1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set by row number ähnelt.
        /// </summary>
        public static string _General_SetByRowNumber {
            get {
                return ResourceManager.GetString("_General_SetByRowNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set Cell Text ähnelt.
        /// </summary>
        public static string _General_SetCellText {
            get {
                return ResourceManager.GetString("_General_SetCellText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set column in the specified list ähnelt.
        /// </summary>
        public static string _General_SetColumnInTheSpecifiedList_ {
            get {
                return ResourceManager.GetString("_General_SetColumnInTheSpecifiedList_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set entry in hub list ähnelt.
        /// </summary>
        public static string _General_SetEntryInHubList_ {
            get {
                return ResourceManager.GetString("_General_SetEntryInHubList_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set entry with ID ähnelt.
        /// </summary>
        public static string _General_SetEntryWithID {
            get {
                return ResourceManager.GetString("_General_SetEntryWithID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set Item at index ähnelt.
        /// </summary>
        public static string _General_SetItemAtIndex {
            get {
                return ResourceManager.GetString("_General_SetItemAtIndex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set item in selected list. ähnelt.
        /// </summary>
        public static string _General_SetItemInSelectedList_ {
            get {
                return ResourceManager.GetString("_General_SetItemInSelectedList_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set number column at given index ähnelt.
        /// </summary>
        public static string _General_SetNumberColumnAtGivenIndex_ {
            get {
                return ResourceManager.GetString("_General_SetNumberColumnAtGivenIndex_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set number column in the specified list ähnelt.
        /// </summary>
        public static string _General_SetNumberColumnInTheSpecifiedList_ {
            get {
                return ResourceManager.GetString("_General_SetNumberColumnInTheSpecifiedList_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set number value ähnelt.
        /// </summary>
        public static string _General_SetNumberValue {
            get {
                return ResourceManager.GetString("_General_SetNumberValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set number variable ähnelt.
        /// </summary>
        public static string _General_SetNumberVariable {
            get {
                return ResourceManager.GetString("_General_SetNumberVariable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set Number Variable: ähnelt.
        /// </summary>
        public static string _General_SetNumberVariable__1 {
            get {
                // This is the colon-terminated counterpart of _General_SetNumberVariable. The "_1"
                // is only a name suffix.
                return ResourceManager.GetString("_General_SetNumberVariable__1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set output PIN ähnelt.
        /// </summary>
        public static string _General_SetOutputPIN {
            get {
                return ResourceManager.GetString("_General_SetOutputPIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set properties ähnelt.
        /// </summary>
        public static string _General_SetProperties {
            get {
                return ResourceManager.GetString("_General_SetProperties", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set resources ähnelt.
        /// </summary>
        public static string _General_SetResources {
            get {
                return ResourceManager.GetString("_General_SetResources", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set Row: ähnelt.
        /// </summary>
        public static string _General_SetRow_ {
            get {
                return ResourceManager.GetString("_General_SetRow_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sets the data source value to the provided value. ähnelt.
        /// </summary>
        public static string _General_SetsTheDataSourceValueToTheProvidedValue_ {
            get {
                return ResourceManager.GetString("_General_SetsTheDataSourceValueToTheProvidedValue_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sets the entry at index to the provided data set. ähnelt.
        /// </summary>
        public static string _General_SetsTheEntryAtIndexToTheProvidedDataSet_ {
            get {
                return ResourceManager.GetString("_General_SetsTheEntryAtIndexToTheProvidedDataSet_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sets the property value of the specified control in the specified screen to the provided value ähnelt.
        /// </summary>
        public static string _General_SetsThePropertyValueOfTheSpecifiedControlInTheSpecifiedScree {
            get {
                return ResourceManager.GetString("_General_SetsThePropertyValueOfTheSpecifiedControlInTheSpecifiedScree", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set&apos;s this variable to be equal to the input. ähnelt.
        /// </summary>
        public static string _General_SetsThisVariableToBeEqualToTheInput_ {
            get {
                // The resource value holds an XML-escaped apostrophe. The returned string contains
                // a plain apostrophe.
                return ResourceManager.GetString("_General_SetsThisVariableToBeEqualToTheInput_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set string column at given index ähnelt.
        /// </summary>
        public static string _General_SetStringColumnAtGivenIndex_ {
            get {
                return ResourceManager.GetString("_General_SetStringColumnAtGivenIndex_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set string column in the specified list ähnelt.
        /// </summary>
        public static string _General_SetStringColumnInTheSpecifiedList_ {
            get {
                return ResourceManager.GetString("_General_SetStringColumnInTheSpecifiedList_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set string value ähnelt.
        /// </summary>
        public static string _General_SetStringValue {
            get {
                return ResourceManager.GetString("_General_SetStringValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set string variable ähnelt.
        /// </summary>
        public static string _General_SetStringVariable {
            get {
                return ResourceManager.GetString("_General_SetStringVariable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set String Variable: ähnelt.
        /// </summary>
        public static string _General_SetStringVariable__1 {
            get {
                // This is the colon-terminated counterpart of _General_SetStringVariable. It has
                // no placeholders.
                return ResourceManager.GetString("_General_SetStringVariable__1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set table cell text: ähnelt.
        /// </summary>
        public static string _General_SetTableCellText_ {
            get {
                return ResourceManager.GetString("_General_SetTableCellText_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set table cell text of column {0}: ähnelt.
        /// </summary>
        public static string _General_SetTableCellTextForColumnIndex {
            get {
                // This has one placeholder, {0}, for the column. For example, formatting it with 2
                // gives "Set table cell text of column 2:".
                return ResourceManager.GetString("_General_SetTableCellTextForColumnIndex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set the specified output pin on the edge box. ähnelt.
        /// </summary>
        public static string _General_SetTheSpecifiedOutputPinOnTheEdgeBox_ {
            get {
                return ResourceManager.GetString("_General_SetTheSpecifiedOutputPinOnTheEdgeBox_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set the variable value on the S7.. ähnelt.
        /// </summary>
        public static string _General_SetTheVariableValueOnTheS7_ {
            get {
                return ResourceManager.GetString("_General_SetTheVariableValueOnTheS7_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Settings ähnelt.
        /// </summary>
        public static string _General_Settings {
            get {
                return ResourceManager.GetString("_General_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set Value ähnelt.
        /// </summary>
        public static string _General_SetValue {
            get {
                return ResourceManager.GetString("_General_SetValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set Variable ähnelt.
        /// </summary>
        public static string _General_SetVariable {
            get {
                return ResourceManager.GetString("_General_SetVariable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set Variable: ähnelt.
        /// </summary>
        public static string _General_SetVariable_1 {
            get {
                // The "_1" suffix only keeps this colon-terminated label apart from
                // _General_SetVariable. The two keys are distinct entries.
                return ResourceManager.GetString("_General_SetVariable_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set the value of the specified variable. Create the variable on the Boxes OPC UA server... ähnelt.
        /// </summary>
        public static string _General_SetVariable_Tooltip {
            get {
                // The text ends in an ellipsis, so only its opening is shown here. The full value
                // comes from the resource file.
                return ResourceManager.GetString("_General_SetVariable_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set variable block ähnelt.
        /// </summary>
        public static string _General_SetVariableBlock {
            get {
                return ResourceManager.GetString("_General_SetVariableBlock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Shape ähnelt.
        /// </summary>
        public static string _General_Shape {
            get {
                return ResourceManager.GetString("_General_Shape", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Should the tag really be removed? ähnelt.
        /// </summary>
        public static string _General_ShouldTheTagReallyBeRemoved_ {
            get {
                return ResourceManager.GetString("_General_ShouldTheTagReallyBeRemoved_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show ähnelt.
        /// </summary>
        public static string _General_Show {
            get {
                return ResourceManager.GetString("_General_Show", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show all references ähnelt.
        /// </summary>
        public static string _General_ShowAllReferences {
            get {
                return ResourceManager.GetString("_General_ShowAllReferences", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show camera settings ähnelt.
        /// </summary>
        public static string _General_ShowCameraSettings {
            get {
                return ResourceManager.GetString("_General_ShowCameraSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show dialog with {0} ähnelt.
        /// </summary>
        public static string _General_ShowDialogWith {
            get {
                // This has one placeholder, {0}, for what the dialog shows.
                return ResourceManager.GetString("_General_ShowDialogWith", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show instances ähnelt.
        /// </summary>
        public static string _General_ShowInstances {
            get {
                return ResourceManager.GetString("_General_ShowInstances", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show label ähnelt.
        /// </summary>
        public static string _General_ShowLabel {
            get {
                return ResourceManager.GetString("_General_ShowLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show line ähnelt.
        /// </summary>
        public static string _General_ShowLine {
            get {
                return ResourceManager.GetString("_General_ShowLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show loading screen ähnelt.
        /// </summary>
        public static string _General_ShowLoadingScreen {
            get {
                return ResourceManager.GetString("_General_ShowLoadingScreen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show notification ähnelt.
        /// </summary>
        public static string _General_ShowNotification {
            get {
                return ResourceManager.GetString("_General_ShowNotification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show related blocks ähnelt.
        /// </summary>
        public static string _General_ShowRelatedBlocks {
            get {
                return ResourceManager.GetString("_General_ShowRelatedBlocks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show screen ähnelt.
        /// </summary>
        public static string _General_ShowScreen {
            get {
                return ResourceManager.GetString("_General_ShowScreen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Shows the defined tile. ähnelt.
        /// </summary>
        public static string _General_ShowsTheDefinedTile_ {
            get {
                return ResourceManager.GetString("_General_ShowsTheDefinedTile_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show threshold line ähnelt.
        /// </summary>
        public static string _General_ShowThresholdLine {
            get {
                return ResourceManager.GetString("_General_ShowThresholdLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show value ähnelt.
        /// </summary>
        public static string _General_ShowValue {
            get {
                return ResourceManager.GetString("_General_ShowValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Shut down ähnelt.
        /// </summary>
        public static string _General_ShutDown {
            get {
                return ResourceManager.GetString("_General_ShutDown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Shut down boxes ähnelt.
        /// </summary>
        public static string _General_ShutDownBoxes {
            get {
                return ResourceManager.GetString("_General_ShutDownBoxes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Shutdown in ähnelt.
        /// </summary>
        public static string _General_ShutdownIn {
            get {
                return ResourceManager.GetString("_General_ShutdownIn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Shutdown Obdenix Box ähnelt.
        /// </summary>
        public static string _General_ShutdownObdenixBox {
            get {
                return ResourceManager.GetString("_General_ShutdownObdenixBox", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Shutdown the Obdenix Box? ähnelt.
        /// </summary>
        public static string _General_ShutdownTheObdenixBox_ {
            get {
                return ResourceManager.GetString("_General_ShutdownTheObdenixBox_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die SID ähnelt.
        /// </summary>
        public static string _General_SID {
            get {
                return ResourceManager.GetString("_General_SID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Signal ähnelt.
        /// </summary>
        public static string _General_Signal {
            get {
                return ResourceManager.GetString("_General_Signal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Signal block ähnelt.
        /// </summary>
        public static string _General_SignalBlock {
            get {
                return ResourceManager.GetString("_General_SignalBlock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sign out ähnelt.
        /// </summary>
        public static string _General_SignOut {
            get {
                return ResourceManager.GetString("_General_SignOut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Simulate dark background ähnelt.
        /// </summary>
        public static string _General_SimulateDarkBackground {
            get {
                return ResourceManager.GetString("_General_SimulateDarkBackground", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Single application server ähnelt.
        /// </summary>
        public static string _General_SingleApplicationServer {
            get {
                return ResourceManager.GetString("_General_SingleApplicationServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Size ähnelt.
        /// </summary>
        public static string _General_Size {
            get {
                return ResourceManager.GetString("_General_Size", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Slider ähnelt.
        /// </summary>
        public static string _General_Slider {
            get {
                return ResourceManager.GetString("_General_Slider", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Slot ähnelt.
        /// </summary>
        public static string _General_Slot {
            get {
                return ResourceManager.GetString("_General_Slot", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Some roles don´t have a name defined ähnelt.
        /// </summary>
        public static string _General_SomeRolesDon_tHaveANameDefined {
            get {
                // The apostrophe in the text is the character ´, not '. The key replaces it with
                // an underscore.
                return ResourceManager.GetString("_General_SomeRolesDon_tHaveANameDefined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Some roles have duplicate names ähnelt.
        /// </summary>
        public static string _General_SomeRolesHaveDuplicateNames {
            get {
                return ResourceManager.GetString("_General_SomeRolesHaveDuplicateNames", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Something went wrong during visualization deleting. ähnelt.
        /// </summary>
        public static string _General_SomethingWentWrongDuringVisualizationDeleting_ {
            get {
                return ResourceManager.GetString("_General_SomethingWentWrongDuringVisualizationDeleting_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Something went wrong during visualization opening. ähnelt.
        /// </summary>
        public static string _General_SomethingWentWrongDuringVisualizationOpening_ {
            get {
                return ResourceManager.GetString("_General_SomethingWentWrongDuringVisualizationOpening_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Something went wrong during visualization starting. ähnelt.
        /// </summary>
        public static string _General_SomethingWentWrongDuringVisualizationStarting_ {
            get {
                return ResourceManager.GetString("_General_SomethingWentWrongDuringVisualizationStarting_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Something went wrong during visualization stopping. ähnelt.
        /// </summary>
        public static string _General_SomethingWentWrongDuringVisualizationStopping_ {
            get {
                return ResourceManager.GetString("_General_SomethingWentWrongDuringVisualizationStopping_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Something went wrong when checking the box version. ähnelt.
        /// </summary>
        public static string _General_SomethingWentWrongWhenCheckingTheBoxVersion_ {
            get {
                return ResourceManager.GetString("_General_SomethingWentWrongWhenCheckingTheBoxVersion_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Something went wrong when initializing the box. ähnelt.
        /// </summary>
        public static string _General_SomethingWentWrongWhenInitializingTheBox {
            get {
                return ResourceManager.GetString("_General_SomethingWentWrongWhenInitializingTheBox", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Something went wrong when selecting the icon. ähnelt.
        /// </summary>
        public static string _General_SomethingWentWrongWhenSelectingTheIcon_ {
            get {
                return ResourceManager.GetString("_General_SomethingWentWrongWhenSelectingTheIcon_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Something went wrong while connecting the Obdenix Box. {0}. {1}. ähnelt.
        /// </summary>
        public static string _General_SomethingWentWrongWhileConnectingTheObdenixBox_0_1_ {
            get {
                // The text has two placeholders, {0} and {1}, each followed by a period. A format
                // call needs at least two arguments.
                return ResourceManager.GetString("_General_SomethingWentWrongWhileConnectingTheObdenixBox_0_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Something went wrong while connecting the Obdenix Box. Error is unknown. ähnelt.
        /// </summary>
        public static string _General_SomethingWentWrongWhileConnectingTheObdenixBox_errorIsUnkn {
            get {
                // This is the fixed-text variant for when no error details are available. It has
                // no placeholders, so it can be shown without formatting.
                return ResourceManager.GetString("_General_SomethingWentWrongWhileConnectingTheObdenixBox_errorIsUnkn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Something went wrong while connecting the Obdenix Edge. {0}. {1}. ähnelt.
        /// </summary>
        public static string _General_SomethingWentWrongWhileConnectingTheObdenixEdge_0_1_ {
            get {
                // Like the box variant, this needs two format arguments, {0} and {1}.
                return ResourceManager.GetString("_General_SomethingWentWrongWhileConnectingTheObdenixEdge_0_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Something went wrong while connecting the Obdenix Edge. Error is unknown. ähnelt.
        /// </summary>
        public static string _General_SomethingWentWrongWhileConnectingTheObdenixEdge_errorIsUnkn {
            get {
                return ResourceManager.GetString("_General_SomethingWentWrongWhileConnectingTheObdenixEdge_errorIsUnkn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Some users don´t have a role assigned ähnelt.
        /// </summary>
        public static string _General_SomeUsersDon_tHaveARoleAssigned {
            get {
                return ResourceManager.GetString("_General_SomeUsersDon_tHaveARoleAssigned", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sort ähnelt.
        /// </summary>
        public static string _General_Sort {
            get {
                return ResourceManager.GetString("_General_Sort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sort ähnelt.
        /// </summary>
        public static string _General_Sort_1 {
            get {
                // The English text is identical to _General_Sort's, but the key is separate. The
                // two can still differ in other cultures.
                return ResourceManager.GetString("_General_Sort_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sort ascending ähnelt.
        /// </summary>
        public static string _General_SortAscending {
            get {
                return ResourceManager.GetString("_General_SortAscending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sort by column ähnelt.
        /// </summary>
        public static string _General_SortByColumn {
            get {
                return ResourceManager.GetString("_General_SortByColumn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sort descending ähnelt.
        /// </summary>
        public static string _General_SortDescending {
            get {
                return ResourceManager.GetString("_General_SortDescending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sorts the list. ähnelt.
        /// </summary>
        public static string _General_SortTheList_ {
            get {
                return ResourceManager.GetString("_General_SortTheList_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Source ähnelt.
        /// </summary>
        public static string _General_Source {
            get {
                return ResourceManager.GetString("_General_Source", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Source row ähnelt.
        /// </summary>
        public static string _General_SourceRow {
            get {
                return ResourceManager.GetString("_General_SourceRow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sources ähnelt.
        /// </summary>
        public static string _General_Sources {
            get {
                return ResourceManager.GetString("_General_Sources", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Source type ähnelt.
        /// </summary>
        public static string _General_SourceType {
            get {
                return ResourceManager.GetString("_General_SourceType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Specify ähnelt.
        /// </summary>
        public static string _General_Specify {
            get {
                return ResourceManager.GetString("_General_Specify", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Specify namespace URI. ähnelt.
        /// </summary>
        public static string _General_SpecifyNamespaceURI_ {
            get {
                return ResourceManager.GetString("_General_SpecifyNamespaceURI_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Specify password ähnelt.
        /// </summary>
        public static string _General_SpecifyPassword_ {
            get {
                return ResourceManager.GetString("_General_SpecifyPassword_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Specify proxy password ähnelt.
        /// </summary>
        public static string _General_SpecifyProxyPassword_ {
            get {
                return ResourceManager.GetString("_General_SpecifyProxyPassword_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Specify proxy username ähnelt.
        /// </summary>
        public static string _General_SpecifyProxyUsername_ {
            get {
                return ResourceManager.GetString("_General_SpecifyProxyUsername_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Specify username ähnelt.
        /// </summary>
        public static string _General_SpecifyUsername_ {
            get {
                return ResourceManager.GetString("_General_SpecifyUsername_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Spline area chart ähnelt.
        /// </summary>
        public static string _General_SplineAreaChart {
            get {
                return ResourceManager.GetString("_General_SplineAreaChart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Spline chart ähnelt.
        /// </summary>
        public static string _General_SplineChart {
            get {
                return ResourceManager.GetString("_General_SplineChart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die SSID ähnelt.
        /// </summary>
        public static string _General_SSID {
            get {
                return ResourceManager.GetString("_General_SSID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Stacking area ähnelt.
        /// </summary>
        public static string _General_StackingArea {
            get {
                return ResourceManager.GetString("_General_StackingArea", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Stacking area100 ähnelt.
        /// </summary>
        public static string _General_StackingArea100 {
            get {
                // The "100" is literal text in the name and value. It is not a placeholder.
                return ResourceManager.GetString("_General_StackingArea100", resourceCulture);
            }
        }
    }
}
