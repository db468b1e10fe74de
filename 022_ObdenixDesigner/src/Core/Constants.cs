/*
 * Gathers the designer's fixed values in one static class: file and package names, download and
 * version-file addresses, package explorer tree positions, timeouts, preview counts, ports, colors
 * and local folder paths. Most members are compile-time constants, so their values are copied into
 * each caller when it is built. The folder paths, accent colors and hub temp path are static
 * fields computed once, when the class is first used. Download addresses that depend on a release
 * branch come from methods that fall back to CurrentVersion.BranchName when no branch is given.
 */
namespace Obdenix.Designer.Core
{
    using System;
    using System.Windows.Media;
    using Obdenix.Designer.Core.Versioning;
    using Obdenix.Designer.Helpers;

    internal static class Constants
    {
        #region Constants.

        /// <summary>
        /// Prefixes of the resource keys the property grid shows, e.g. "_General" + "_Left".
        /// </summary>
        public const string ResourceGeneral = "_General";
        public const string ResourcePaddingInfo = "PaddingInfo";
        public const string ResourcePDFViewerInfo = "PDFViewerInfo";

        /// <summary>
        /// Both timeouts count seconds: 180 is three minutes and the short period is 4 seconds, so
        /// multiply by 1000 wherever an API takes milliseconds.
        /// </summary>
        public const int TimeoutInSeconds = 180;
        public const int TimeoutInSecondsShortPeriod = 4;
        /// <summary>
        /// Held without a leading dot, so a dot has to be added when building a file name; for
        /// example "preview" becomes "preview.png".
        /// </summary>
        public const string ImageFileExtension = "png";
        public const string PackageNamespace = "http://schemas.wellano-software.com/pbmx/2015";
        /// <summary>
        /// The manifest namespace is the package namespace with a "/manifest" segment appended, so
        /// the two have to change together.
        /// </summary>
        public const string PackageNamespaceManifest = "http://schemas.wellano-software.com/pbmx/2015/manifest";
        public const string DefaultVisualizationId = "b8dbaa27-6044-4569-8902-e621cd9c99ac";
        public const string RuntimePackageFileNameArm = "ObdeNixRuntime.appxbundle";
        public const string RuntimePackageFileNameX86 = "ObdeNixRuntime_x86.appxbundle";
        public const string RuntimePackageFileNameX64 = "ObdeNixRuntime_x64.appxbundle";
        public const string RuntimeUpdateFile = "ObdenixRuntimeSetup.exe";
        public const string RuntimeCertificateUpdateFile = "certificateUpdate.xml";
        public const string NetCorePackageName = "NETCoreRuntime.appx";
        public const string NetCoreFrameworkDebug = "Microsoft.NET.CoreFramework.Debug.2.2.appx";
        public const string VcLibsPackageName = "VCLibs.appx";

        public const string WpfRuntimeInstallerXml = "runtimeUpdate.xml";
        public const string WpfRuntimeInstallerSignature = "updateSignature.xml";
        /// <summary>
        /// Like ImageFileExtension, this extension has no dot; every connection file name below
        /// ends in ".pbcx" to match it.
        /// </summary>
        public const string ConnectionsFileExtension = "pbcx";
        public const string ConnectionsFileName = "Connections.pbcx";
        public const string GlobalConnectionsKeyFileName = "LocalCon.key";
        public const string PersonalConnectionsFileName = "LocalCon.pbcx";
        public const string HUBConnectionsFileName = "HUBLocalCon.pbcx";
        public const string HUBInfoFileName = "HUBInfo.pbcx";
        public const string HUBAuthenticationInfoFileName = "HUBAuthenticationInfo.pbcx";
        /// <summary>
        /// This relative path starts with a backslash, and that makes Path.Combine treat it as
        /// rooted and drop the base folder, so it has to be appended by plain string concatenation.
        /// It differs from UserConfigPathOld only in its first folder segment.
        /// </summary>
        public const string UserConfigPath = "\\Obdenix\\Obdenix.Designer.exe_StrongName_tkkanz3rreymszgna0ztlekc2zkgddym\\1.0.0.0\\user.config";
        public const string UserConfigPathOld = "\\Wellano_Software_GmbH\\Obdenix.Designer.exe_StrongName_tkkanz3rreymszgna0ztlekc2zkgddym\\1.0.0.0\\user.config";
        public const string EmptyTemplateName = "EmptyTemplate";
        public const string UpdateFileName = "Obdenix.Runtime_Update.pbux";

        public const string PackageExtensionsUri = "https://downloads.vendor.example/download/Extension.txt";

        public const string Edge1UpdateFileName = "ObdenixEdgeRuntime_Update.pbux";
        public const string UpdateEdge1PackageUri = "https://downloads.vendor.example/download/edge/ObdenixEdgeRuntime_Update.pbux";
        public const string UpdateEdge1PackageUriDebug = "https://downloads.vendor.example/download/debug/edge/ObdenixEdgeRuntime_Update.pbux";
        public const string EdgeUpdateFileName = "ObdenixEdge.pbux";
        public const string Edge2UpdateFileName = "ObdenixEdge2Update.pbux";
        /// <summary>
        /// Each Edge component has a release and a debug version file address, and the debug one
        /// differs only by an extra debug path segment; the Edge1 update package addresses above
        /// follow the same pattern.
        /// </summary>
        public const string Edge1ReleaseVersionFileUri = "https://downloads.vendor.example/download/edge/version.txt";
        public const string Edge1DebugVersionFileUri = "https://downloads.vendor.example/download/debug/edge/version.txt";
        public const string EdgeAdcReleaseVersionFileUri = "https://downloads.vendor.example/download/edgeadc/version.txt";
        public const string EdgeAdcDebugVersionFileUri = "https://downloads.vendor.example/download/debug/edgeadc/version.txt";
        public const string EdgeManagementServiceReleaseVersionFileUri = "https://downloads.vendor.example/download/edgemanagementservice/version.txt";
        public const string EdgeManagementServiceDebugVersionFileUri = "https://downloads.vendor.example/download/debug/edgemanagementservice/version.txt";
        public const string EdgeWebServiceReleaseVersionFileUri = "https://downloads.vendor.example/download/edgewebservice/version.txt";
        public const string EdgeWebServiceDebugVersionFileUri = "https://downloads.vendor.example/download/debug/edgewebservice/version.txt";

        internal const string CloudHubProdUrl = "https://hub.vendor.example";
        internal const string CloudHubDevUrl = "http://203.0.113.53:16545";

        /// <summary>
        /// Positions of the root nodes in the package explorer tree; the Resource and Hubflow roots
        /// share index 3, while Screen is 4 in both layouts.
        /// </summary>
        public const int PackageExplorerDataRootIndex = 0;
        public const int PackageExplorerVariableRootIndex = 1;
        public const int PackageExplorerScriptRootIndex = 2;
        public const int PackageExplorerResourceRootIndex = 3;
        public const int PackageExplorerHubflowRootIndex = 3;
        public const int PackageExplorerScreenRootIndex = 4;

        /// <summary>
        /// Positions of script entries below the script root; the Hubflow variants put global
        /// functions at 0 and refreshed scripts at 1, instead of 1 and 4.
        /// </summary>
        public const int PackageExplorerTimerScriptSubIndex = 0;
        public const int PackageExplorerGlobalFunctionsScriptSubIndex = 1;
        public const int PackageExplorerGlobalFunctionsScriptHubflowSubIndex = 0;
        public const int PackageExplorerGlobalEventsScriptSubIndex = 2;
        public const int PackageExplorerActivationScriptSubIndex = 3;
        public const int PackageExplorerRefreshedScriptSubIndex = 4;
        public const int PackageExplorerRefreshedScriptHubflowSubIndex = 1;
        public const int PackageExplorerControlsScriptSubIndex = 5;

        /// <summary>
        /// Interval in seconds: 20 gives three auto-saves per minute.
        /// </summary>
        public const int PackageAutoSaveInSeconds = 20;
        public const string PackageAutoSaveFolderName = "ObdenixAutoSaves";

        public const int CachedPreviewDataCount = 50;

        public const int UwpToWpfRuntimeDeltaMajor = -1;
        public const int UwpToWpfRuntimeDeltaMinor = 9;

        public const int DataGridPreviewDataCount = 1000;

        public const int EdgeManagementPort = 40404;
        public const int EdgeDataPort = 40406;

        public const string RedirectUri = "https://www.vendor.example/oauth2-callback/";

        public const string UriSchemePbmx = "ts-pbmx";
        public const string UriSchemePbmxData = "ts-pbmxdata";

        /// <summary>
        /// Colors are #AARRGGBB strings; the leading FF alpha makes each one fully opaque, and
        /// ColorConverter parses them the same way SystemAccentColor is built below.
        /// </summary>
        public const string SfChartSeriesEmptyColor = "#FFD3D3D4";
        public const string SfChartSeriesDefaultColor = "#FF00717F";
        public const string ControlColorPrimary = "#FF00D8D8";
        public const string ControlColorTertiary = "#FFE6E6E6";

        public const int GridSize = 20;

        /// <summary>
        /// Script source text whose escaped quotes make the snippet return a string literal.
        /// </summary>
        public const string DefaultScriptedUrlCodeSnippet = "return \"https://mysite/mypath/\"";

        public const int MaxAzureServiceBusMessageSizeInMb = 20;

        /// <summary>
        /// Both update paths end with a backslash, so a file name can be appended directly.
        /// </summary>
        /// <summary>The Google Drive file picker page the Designer's picker dialog shows (it calls back setToken, setMimeTypeFilter, setParentFolder).</summary>
        public const string GoogleDrivePickerUri = "https://downloads.vendor.example/download/googlepicker/index.html";
        /// <summary>The Designer's folder in the user's local application data; Temp and the auto-saves live in it.</summary>
        public static readonly string AppDataLocalObdenixPath = $"{Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)}\\Obdenix";
        /// <summary>
        /// Static readonly values are computed once, on first use of the class, so a later change
        /// of the local application data folder is not picked up. The Edge path sits beside this
        /// one under the same Temp folder.
        /// </summary>
        public static readonly string UpdatePath = $"{Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)}\\Obdenix\\Temp\\ObdenixRuntime\\";
        public static readonly string EdgeUpdatePath = $"{Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)}\\Obdenix\\Temp\\EdgeRuntime\\";

        /// <summary>
        /// A null branch falls back to CurrentVersion.BranchName, while passing "beta" puts beta as
        /// the folder segment just before ObdenixSetup.exe. The three methods below build their
        /// addresses the same way.
        /// </summary>
        public static string GetUpdateDesignerUri(string branch = null) => $"https://downloads.vendor.example/download/Obdenix/{branch ?? CurrentVersion.BranchName}/ObdenixSetup.exe";

        public static string GetUpdatePackageUri(string branch = null) => $"https://downloads.vendor.example/download/Obdenix/{branch ?? CurrentVersion.BranchName}/ObdenixRuntime.pbux";

        public static string GetVersionFileUri(string branch = null) => $"https://pipelines.vendor.example/products/Obdenix/{branch ?? CurrentVersion.BranchName}/version";

        public static string GetUpdateEdgePackageUri(string branch = null) => $"https://downloads.vendor.example/download/ObdenixEdge/{branch ?? CurrentVersion.BranchName}/ObdenixEdge2Update.pbux";
        #endregion

        #region SystemColor.

        /// <summary>
        /// Static fields initialize in textual order, so the value string must stay above the Color
        /// and the Color above the brush; moving them would read a field that still holds its
        /// default.
        /// </summary>
        public static string SystemAccentColorValue = "#FF0078D7";
        public static Color SystemAccentColor = (Color)ColorConverter.ConvertFromString(SystemAccentColorValue);

        /// <summary>
        /// These fields are mutable but evaluated only once, so assigning a new
        /// SystemAccentColorValue later updates neither SystemAccentColor nor this brush.
        /// </summary>
        public static SolidColorBrush SystemAccentColorBrush = new SolidColorBrush(SystemAccentColor);

        #endregion
        /// <summary>
        /// Combines the system temp folder with a fixed subfolder name once, when the class
        /// initializes.
        /// </summary>
        public static string ObdenixHubTempFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ObdenixHubTempFiles").ToString();
    }
}
