using System.Text.RegularExpressions;
using System.Windows.Markup;

// The screen controls the Designer writes under "using:Obdenix.Runtime.Controls": the runtime's own and the
// chart, signal block and numerical axis it builds from the Designer (Obdenix.Designer.Controls and its
// Runtime namespace), under one XML namespace.
[assembly: XmlnsDefinition(Obdenix.Runtime.XamlTextPreprocessor.RuntimeControlsXmlNamespace, "Obdenix.Runtime.Controls")]
[assembly: XmlnsDefinition(Obdenix.Runtime.XamlTextPreprocessor.RuntimeControlsXmlNamespace, "Obdenix.Designer.Controls")]
[assembly: XmlnsDefinition(Obdenix.Runtime.XamlTextPreprocessor.RuntimeControlsXmlNamespace, "Obdenix.Designer.Controls.Runtime")]

namespace Obdenix.Runtime
{
    /// <summary>
    /// What <see cref="XamlTextPreprocessor"/> rewrites in a screen's or style's XAML.
    /// </summary>
    public class XamlTextPreprocessorConfiguration
    {
        public static XamlTextPreprocessorConfiguration Default { get; } = new();

        /// <summary>Rewrites "ts-pbmxdata://" resource URIs to file URIs in the package's folder.</summary>
        public bool ConvertPbmxDataUris { get; init; } = true;

        /// <summary>Rewrites "~CF://" custom font URIs to file URIs in the package's folder.</summary>
        public bool ConvertCustomFontUris { get; init; } = true;
    }

    /// <summary>
    /// Rewrites the package-relative URIs in a XAML text before XamlReader parses it, so that
    /// images, media and fonts load from the package's local folder, and the Designer's "using:"
    /// namespace mappings into WPF's form.
    /// </summary>
    public class XamlTextPreprocessor
    {
        public const string RuntimeControlsXmlNamespace = "http://schemas.obdenix.com/runtime/controls";

        private static readonly Regex _pbmxDataUri = new(@"ts-pbmxdata://[^""'<>\s]*", RegexOptions.Compiled);
        private static readonly Regex _customFontUri = new(@"~CF://[^""'<>\s#]*", RegexOptions.Compiled);
        private static readonly Regex _usingNamespace = new(@"(xmlns:\w+\s*=\s*[""'])using:([\w.]+)", RegexOptions.Compiled);

        // The assemblies of the "using:" namespaces the Designer writes (ScreenInfo, SfChartInfo); WPF's
        // parser takes only the "clr-namespace:…;assembly=…" form.
        private static readonly Dictionary<string, string> _usingNamespaceAssemblies = new()
        {
            ["Syncfusion.UI.Xaml.Charts"] = "Syncfusion.SfChart.WPF",
        };

        private readonly string _obdenixID;
        private readonly XamlTextPreprocessorConfiguration _configuration;

        public XamlTextPreprocessor(string obdenixID, XamlTextPreprocessorConfiguration configuration)
        {
            _obdenixID = obdenixID;
            _configuration = configuration ?? XamlTextPreprocessorConfiguration.Default;
        }

        public string Execute(string xaml)
        {
            if (string.IsNullOrEmpty(xaml))
            {
                return xaml;
            }

            if (_configuration.ConvertPbmxDataUris)
            {
                xaml = _pbmxDataUri.Replace(xaml, m => UriSchemeHelper.ConvertPbmxDataSchemeToLocalFolderInUriStyle(m.Value, _obdenixID));
            }

            if (_configuration.ConvertCustomFontUris)
            {
                xaml = _customFontUri.Replace(xaml, m => UriSchemeHelper.GettingCustomFontUrlBasedOnSetFontFamily(m.Value, _obdenixID));
            }

            // A namespace of no known assembly stays as written, and the parser reports it.
            xaml = _usingNamespace.Replace(xaml, m => m.Groups[2].Value == "Obdenix.Runtime.Controls"
                ? m.Groups[1].Value + RuntimeControlsXmlNamespace
                : _usingNamespaceAssemblies.TryGetValue(m.Groups[2].Value, out var assembly)
                    ? $"{m.Groups[1].Value}clr-namespace:{m.Groups[2].Value};assembly={assembly}"
                    : m.Value);

            return xaml;
        }
    }
}
