/*
 * Turns raw text, doubles, DateTime and TimeSpan values into formatted output strings. Each
 * converter holds a kind (Number, DateTime or TimeSpan), an ordered list of input format
 * definitions and one output format definition. A Convert call parses the input by trying the
 * input definitions in order until one succeeds, then renders the parsed value through the output
 * definition. Text that no definition accepts yields the text built by CreateErrorText.
 * Definitions whose names begin with "pb-" use built-in parsers and formatters; other names are
 * treated as culture names. Converters round-trip through a pipe-separated text form, and static
 * preset tables let TransformToNewConverterIfNeeded rewrite older culture-based presets into the
 * pb-DEF form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Obdenix.Designer
{
    public class FormatConverter
    {
        /// <summary>
        /// Presets in the pb-DEF form, looked up by Name. TransformToNewConverterIfNeeded returns
        /// the entry with the same name as an old preset. Built once by the static constructor; the
        /// field itself is public and writable.
        /// </summary>
        public static FormatConverterCollection DefaultConverters;
        /// <summary>
        /// Further pb-DEF presets. TransformToNewConverterIfNeeded uses one when an old preset name
        /// is absent from DefaultConverters, taking its settings into a new converter named
        /// CUSTOMDEF.
        /// </summary>
        public static FormatConverterCollection NotDefaultConverters;
        /// <summary>
        /// Culture-based presets in the older form: real culture names and .NET standard numeric
        /// and date format strings. TransformToNewConverterIfNeeded only replaces a non-custom
        /// converter whose Name is found here.
        /// </summary>
        public static FormatConverterCollection OldDefaultConverters;
        public const string CustomFormatDisplayNameShort = "Custom";
        /// <summary>
        /// Any Name starting with this text, in any case, makes IsCustom true, so CUSTOMDEF,
        /// CUSTOMNUM and CUSTOMDT all count as custom.
        /// </summary>
        public const string CustomFormatNamePrefix = "CUSTOM";
        public const string CustomDefFormatName = "CUSTOMDEF";
        public const string CustomDefFormatDisplayName = "Custom Format";
        public const string CustomNumberFormatName = "CUSTOMNUM";
        public const string CustomNumberFormatDisplayName = "Custom Number Format";
        public const string CustomDateTimeFormatName = "CUSTOMDT";
        public const string CustomDateTimeFormatDisplayName = "Custom DateTime Format";
        /// <summary>
        /// Fourteen-digit pattern running from year to second; the DATETIMEC2 presets also use it
        /// as their output pattern.
        /// </summary>
        public const string CustomDateTimeInputFormat = "yyyyMMddHHmmss";
        /// <summary>
        /// Definition names with this prefix, compared ignoring case, go to the built-in TryParse
        /// and TryConvert helpers of this class. TryCreateSpecificCulture maps them to the
        /// invariant culture instead of building a CultureInfo.
        /// </summary>
        public const string CustomCultureNamePrefix = "pb-";
        public const string CustomCultureNamePBDEF = "pb-DEF";
        public const string CustomCultureNamePBSAPDT = "pb-SAP-DT";
        public const string CustomCultureNamePBSAPNUM1 = "pb-SAP-NUM1";
        public const string CustomCultureNamePBSAPNUM2 = "pb-SAP-NUM2";
        public const string DefaultErrorText = "N/A";
        /// <summary>
        /// When ErrorText equals this marker, ignoring case, CreateErrorText returns an empty
        /// string rather than the marker itself.
        /// </summary>
        public const string ErrorTextEmptyID = "#*EMPTY+#";
        /// <summary>
        /// Used by every DateTime parse here. Whitespace before, after and inside the text is
        /// tolerated, and a parsed value without zone information is taken as local time.
        /// </summary>
        public const DateTimeStyles DateTimeStyle = DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal;
        public const TimeSpanStyles TimeSpanStyle = TimeSpanStyles.None;

        public FormatConverterTypes Type { get; set; }
        public string Name { get; set; }
        private string _displayName;
        /// <summary>
        /// Reading goes through GetDisplayName, which may prefer a resource text over the stored
        /// value. On first read it may also store a fallback name.
        /// </summary>
        public string DisplayName { get => GetDisplayName(); set { _displayName = value; } }
        public FormatDefinitionCollection InputFormats { get; set; }
        public FormatDefinition OutputFormat { get; set; }
        public string ErrorText { get; set; }
        public bool ShowDecimalDigitsForInteger { get; set; }
        public string Tag { get; set; }
        /// <summary>
        /// True only when there are no input definitions and no output definition; a null
        /// InputFormats counts as empty.
        /// </summary>
        public bool IsEmpty => (InputFormats == null || InputFormats.Count == 0) && OutputFormat == null;
        /// <summary>
        /// A null Name gives false.
        /// </summary>
        public bool IsCustom => Name?.StartsWith(CustomFormatNamePrefix, StringComparison.OrdinalIgnoreCase) == true;

        /// <summary>
        /// Fills the three preset tables once, before the type is first used. Each entry uses the
        /// InputFormats = { ... } collection initializer, which calls Add on the collection the
        /// instance constructor has already created; with a null collection the initializer would
        /// throw. DisplayName of the DefaultConverters entries is read from ResourcesHelper at this
        /// point.
        /// </summary>
        static FormatConverter()
        {
            #region NEW DEF CONVERTERS
            FormatConverterCollection defaultConverters = new FormatConverterCollection();
            // pb-DEF number output parameters follow the order that
            // TryCreateCustomConverterForNumber writes: multiplier, decimal separator, group
            // separator, decimal digits, prefix, suffix. NUMBDE0 therefore multiplies by 1, uses
            // ',' for decimals and '.' for groups, and shows 0 digits. Its input definition has no
            // parameters.
            defaultConverters.Add(new FormatConverter(FormatConverterTypes.Number) { Name = "NUMBDE0", DisplayName = ResourcesHelper.GetValue("FormatConverter_DN_NUMBDE0"), InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "1", ",", ".", "0", "", "" } }, ErrorText = DefaultErrorText });
            defaultConverters.Add(new FormatConverter(FormatConverterTypes.Number) { Name = "NUMBDE2", DisplayName = ResourcesHelper.GetValue("FormatConverter_DN_NUMBDE2"), InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "1", ",", ".", "2", "", "" } }, ErrorText = DefaultErrorText });
            // Same layout with 2 digits and the suffix " €" appended after the number.
            defaultConverters.Add(new FormatConverter(FormatConverterTypes.Number) { Name = "CURRDE2", DisplayName = ResourcesHelper.GetValue("FormatConverter_DN_CURRDE2"), InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "1", ",", ".", "2", "", " €" } }, ErrorText = DefaultErrorText });
            // A multiplier of 100 turns a fraction into percent: 0.25 becomes 25 and is shown as
            // "25 %".
            defaultConverters.Add(new FormatConverter(FormatConverterTypes.Number) { Name = "PERCDE0", DisplayName = ResourcesHelper.GetValue("FormatConverter_DN_PERCDE0"), InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "100", ",", ".", "0", "", " %" } }, ErrorText = DefaultErrorText });
            defaultConverters.Add(new FormatConverter(FormatConverterTypes.Number) { Name = "PERCDE2", DisplayName = ResourcesHelper.GetValue("FormatConverter_DN_PERCDE2"), InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "100", ",", ".", "2", "", " %" } }, ErrorText = DefaultErrorText });
            // pb-DEF DateTime output parameters start with a .NET custom date pattern.
            // TryCreateCustomConverterForDateTime also adds a language tag as a second entry;
            // these presets give only the pattern.
            defaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "DATEDE", DisplayName = ResourcesHelper.GetValue("FormatConverter_DN_DATEDE"), InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "dd.MM.yyyy" } }, ErrorText = DefaultErrorText });
            defaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "DATEEN", DisplayName = ResourcesHelper.GetValue("FormatConverter_DN_DATEEN"), InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "MM/dd/yyyy" } }, ErrorText = DefaultErrorText });
            defaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "DATETIMEDE", DisplayName = ResourcesHelper.GetValue("FormatConverter_DN_DATETIMEDE"), InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "dd.MM.yyyy HH:mm" } }, ErrorText = DefaultErrorText });
            defaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "DATETIMEEN", DisplayName = ResourcesHelper.GetValue("FormatConverter_DN_DATETIMEEN"), InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "MM/dd/yyyy HH:mm" } }, ErrorText = DefaultErrorText });
            // A pattern of exactly "cc" makes TryConvertCustomCultureDateTime output only the
            // calendar week number.
            defaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "CALWEEK", DisplayName = ResourcesHelper.GetValue("FormatConverter_DN_CALWEEK"), InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "cc" } }, ErrorText = DefaultErrorText });
            defaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "TIMEC3", DisplayName = ResourcesHelper.GetValue("FormatConverter_DN_TIMEC3"), InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "HH:mm" } }, ErrorText = DefaultErrorText });
            // For TimeSpan presets, the input parameter names the unit of a plain number: "xh"
            // hours, "xm" minutes, "xd" days. The output parameter is a .NET custom TimeSpan
            // pattern; see the worked example in ConvertTimeSpan.
            defaultConverters.Add(new FormatConverter(FormatConverterTypes.TimeSpan) { Name = "TIMESPANH", DisplayName = ResourcesHelper.GetValue("FormatConverter_DN_TIMESPANH"), InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "xh" } } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "hh':'mm' hours'" } }, ErrorText = DefaultErrorText });
            defaultConverters.Add(new FormatConverter(FormatConverterTypes.TimeSpan) { Name = "TIMESPANM", DisplayName = ResourcesHelper.GetValue("FormatConverter_DN_TIMESPANM"), InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "xm" } } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "mm':'ss' minutes'" } }, ErrorText = DefaultErrorText });
            defaultConverters.Add(new FormatConverter(FormatConverterTypes.TimeSpan) { Name = "TIMESPAND", DisplayName = ResourcesHelper.GetValue("FormatConverter_DN_TIMESPAND"), InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "xd" } } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "dd' days 'hh' hours'" } }, ErrorText = DefaultErrorText });
            DefaultConverters = defaultConverters;

            FormatConverterCollection notDefaultConverters = new FormatConverterCollection();
            // English-style variants use '.' for decimals and ',' for groups. CURREN0 and CURREN2
            // put "$" in the prefix position, where the German currency presets use a suffix.
            notDefaultConverters.Add(new FormatConverter(FormatConverterTypes.Number) { Name = "NUMBEN0", DisplayName = "Number", InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "1", ".", ",", "0", "", "" } }, ErrorText = DefaultErrorText });
            notDefaultConverters.Add(new FormatConverter(FormatConverterTypes.Number) { Name = "NUMBEN2", DisplayName = "Number", InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "1", ".", ",", "2", "", "" } }, ErrorText = DefaultErrorText });
            notDefaultConverters.Add(new FormatConverter(FormatConverterTypes.Number) { Name = "CURRDE0", DisplayName = "Number", InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "1", ",", ".", "0", "", " €" } }, ErrorText = DefaultErrorText });
            notDefaultConverters.Add(new FormatConverter(FormatConverterTypes.Number) { Name = "CURREN0", DisplayName = "Number", InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "1", ".", ",", "0", "$", "" } }, ErrorText = DefaultErrorText });
            notDefaultConverters.Add(new FormatConverter(FormatConverterTypes.Number) { Name = "CURREN2", DisplayName = "Currency with 2 decimals (EN)", InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "1", ".", ",", "2", "$", "" } }, ErrorText = DefaultErrorText });
            notDefaultConverters.Add(new FormatConverter(FormatConverterTypes.Number) { Name = "PERCEN0", DisplayName = "Percentage (EN)", InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "100", ".", ",", "0", "", " %" } }, ErrorText = DefaultErrorText });
            notDefaultConverters.Add(new FormatConverter(FormatConverterTypes.Number) { Name = "PERCEN2", DisplayName = "Percentage with 2 decimals (EN)", InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "100", ".", ",", "2", "", " %" } }, ErrorText = DefaultErrorText });
            notDefaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "DATEC1", DisplayName = "Date (yyyyMMdd)", InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "yyyyMMdd" } }, ErrorText = DefaultErrorText });
            notDefaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "DATEC2", DisplayName = "Date (yyyy-MM-dd)", InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "yyyy-MM-dd" } }, ErrorText = DefaultErrorText });
            notDefaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "DATETIMEC1", DisplayName = "DateTime (yyyyMMddHHmm)", InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "yyyyMMddHHmm" } }, ErrorText = DefaultErrorText });
            notDefaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "DATETIMEC2", DisplayName = "Date (yyyyMMddHHmmss)", InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { CustomDateTimeInputFormat } }, ErrorText = DefaultErrorText });
            notDefaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "DATETIMEC3", DisplayName = "Date (yyyy-MM-dd HH:mm:ss)", InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "yyyy-MM-dd HH:mm:ss" } }, ErrorText = DefaultErrorText });
            notDefaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "TIMEC1", DisplayName = "Time (HHmm)", InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "HHmm" } }, ErrorText = DefaultErrorText });
            notDefaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "TIMEC2", DisplayName = "Time (HHmmss)", InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "HHmmss" } }, ErrorText = DefaultErrorText });
            notDefaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "TIMEC4", DisplayName = "Time (HH:mm:ss)", InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { "HH:mm:ss" } }, ErrorText = DefaultErrorText });
            NotDefaultConverters = notDefaultConverters;
            #endregion

            #region OLD CONVERTERS
            FormatConverterCollection oldDefaultConverters = new FormatConverterCollection();
            // Old number presets try en-US, then de-DE, then the pb-SAP-NUM1 parser. They format
            // with real cultures and .NET standard strings such as N0, C2 or P2; the P formats
            // multiply by 100 themselves, while the pb-DEF presets carry an explicit multiplier.
            oldDefaultConverters.Add(new FormatConverter(FormatConverterTypes.Number) { Name = "NUMBDE0", DisplayName = "Number with 0 decimals (DE)", InputFormats = { new FormatDefinition() { Name = "en-US" }, new FormatDefinition() { Name = "de-DE" }, new FormatDefinition() { Name = CustomCultureNamePBSAPNUM1 } }, OutputFormat = new FormatDefinition() { Name = "de-DE", Parameters = new string[] { "N0" } }, ErrorText = DefaultErrorText });
            oldDefaultConverters.Add(new FormatConverter(FormatConverterTypes.Number) { Name = "NUMBDE2", DisplayName = "Number with 2 decimals (DE)", InputFormats = { new FormatDefinition() { Name = "en-US" }, new FormatDefinition() { Name = "de-DE" }, new FormatDefinition() { Name = CustomCultureNamePBSAPNUM1 } }, OutputFormat = new FormatDefinition() { Name = "de-DE", Parameters = new string[] { "N2" } }, ErrorText = DefaultErrorText });
            oldDefaultConverters.Add(new FormatConverter(FormatConverterTypes.Number) { Name = "NUMBEN0", DisplayName = "Number with 0 decimals (EN)", InputFormats = { new FormatDefinition() { Name = "en-US" }, new FormatDefinition() { Name = "de-DE" }, new FormatDefinition() { Name = CustomCultureNamePBSAPNUM1 } }, OutputFormat = new FormatDefinition() { Name = "en-US", Parameters = new string[] { "N0" } }, ErrorText = DefaultErrorText });
            oldDefaultConverters.Add(new FormatConverter(FormatConverterTypes.Number) { Name = "NUMBEN2", DisplayName = "Number with 2 decimals (EN)", InputFormats = { new FormatDefinition() { Name = "en-US" }, new FormatDefinition() { Name = "de-DE" }, new FormatDefinition() { Name = CustomCultureNamePBSAPNUM1 } }, OutputFormat = new FormatDefinition() { Name = "en-US", Parameters = new string[] { "N2" } }, ErrorText = DefaultErrorText });
            oldDefaultConverters.Add(new FormatConverter(FormatConverterTypes.Number) { Name = "CURRDE0", DisplayName = "Currency with 0 decimals (DE)", InputFormats = { new FormatDefinition() { Name = "en-US" }, new FormatDefinition() { Name = "de-DE" }, new FormatDefinition() { Name = CustomCultureNamePBSAPNUM1 } }, OutputFormat = new FormatDefinition() { Name = "de-DE", Parameters = new string[] { "C0" } }, ErrorText = DefaultErrorText });
            oldDefaultConverters.Add(new FormatConverter(FormatConverterTypes.Number) { Name = "CURRDE2", DisplayName = "Currency with 2 decimals (DE)", InputFormats = { new FormatDefinition() { Name = "en-US" }, new FormatDefinition() { Name = "de-DE" }, new FormatDefinition() { Name = CustomCultureNamePBSAPNUM1 } }, OutputFormat = new FormatDefinition() { Name = "de-DE", Parameters = new string[] { "C2" } }, ErrorText = DefaultErrorText });
            oldDefaultConverters.Add(new FormatConverter(FormatConverterTypes.Number) { Name = "CURREN0", DisplayName = "Currency with 0 decimals (EN)", InputFormats = { new FormatDefinition() { Name = "en-US" }, new FormatDefinition() { Name = "de-DE" }, new FormatDefinition() { Name = CustomCultureNamePBSAPNUM1 } }, OutputFormat = new FormatDefinition() { Name = "en-US", Parameters = new string[] { "C0" } }, ErrorText = DefaultErrorText });
            oldDefaultConverters.Add(new FormatConverter(FormatConverterTypes.Number) { Name = "CURREN2", DisplayName = "Currency with 2 decimals (EN)", InputFormats = { new FormatDefinition() { Name = "en-US" }, new FormatDefinition() { Name = "de-DE" }, new FormatDefinition() { Name = CustomCultureNamePBSAPNUM1 } }, OutputFormat = new FormatDefinition() { Name = "en-US", Parameters = new string[] { "C2" } }, ErrorText = DefaultErrorText });
            oldDefaultConverters.Add(new FormatConverter(FormatConverterTypes.Number) { Name = "PERCDE0", DisplayName = "Percentage with 0 decimals (DE)", InputFormats = { new FormatDefinition() { Name = "en-US" }, new FormatDefinition() { Name = "de-DE" }, new FormatDefinition() { Name = CustomCultureNamePBSAPNUM1 } }, OutputFormat = new FormatDefinition() { Name = "de-DE", Parameters = new string[] { "P0" } }, ErrorText = DefaultErrorText });
            oldDefaultConverters.Add(new FormatConverter(FormatConverterTypes.Number) { Name = "PERCDE2", DisplayName = "Percentage with 2 decimals (DE)", InputFormats = { new FormatDefinition() { Name = "en-US" }, new FormatDefinition() { Name = "de-DE" }, new FormatDefinition() { Name = CustomCultureNamePBSAPNUM1 } }, OutputFormat = new FormatDefinition() { Name = "de-DE", Parameters = new string[] { "P2" } }, ErrorText = DefaultErrorText });
            oldDefaultConverters.Add(new FormatConverter(FormatConverterTypes.Number) { Name = "PERCEN0", DisplayName = "Percentage with 0 decimals (EN)", InputFormats = { new FormatDefinition() { Name = "en-US" }, new FormatDefinition() { Name = "de-DE" }, new FormatDefinition() { Name = CustomCultureNamePBSAPNUM1 } }, OutputFormat = new FormatDefinition() { Name = "en-US", Parameters = new string[] { "P0" } }, ErrorText = DefaultErrorText });
            oldDefaultConverters.Add(new FormatConverter(FormatConverterTypes.Number) { Name = "PERCEN2", DisplayName = "Percentage with 2 decimals (EN)", InputFormats = { new FormatDefinition() { Name = "en-US" }, new FormatDefinition() { Name = "de-DE" }, new FormatDefinition() { Name = CustomCultureNamePBSAPNUM1 } }, OutputFormat = new FormatDefinition() { Name = "en-US", Parameters = new string[] { "P2" } }, ErrorText = DefaultErrorText });
            // Old date presets try en-US, then de-DE, then the pb-SAP-DT parser;
            // IsDefaultDateTimeInputFormat recognises exactly this triple.
            oldDefaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "DATEEN", DisplayName = "Date (EN)", InputFormats = { new FormatDefinition() { Name = "en-US" }, new FormatDefinition() { Name = "de-DE" }, new FormatDefinition() { Name = CustomCultureNamePBSAPDT } }, OutputFormat = new FormatDefinition() { Name = "en-US", Parameters = new string[] { "MM/dd/yyyy" } }, ErrorText = DefaultErrorText });
            oldDefaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "DATETIMEEN", DisplayName = "DateTime (EN)", InputFormats = { new FormatDefinition() { Name = "en-US" }, new FormatDefinition() { Name = "de-DE" }, new FormatDefinition() { Name = CustomCultureNamePBSAPDT } }, OutputFormat = new FormatDefinition() { Name = "en-US", Parameters = new string[] { "MM/dd/yyyy HH:mm" } }, ErrorText = DefaultErrorText });
            oldDefaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "DATEDE", DisplayName = "Date (DE)", InputFormats = { new FormatDefinition() { Name = "en-US" }, new FormatDefinition() { Name = "de-DE" }, new FormatDefinition() { Name = CustomCultureNamePBSAPDT } }, OutputFormat = new FormatDefinition() { Name = "de-DE", Parameters = new string[] { "dd.MM.yyyy" } }, ErrorText = DefaultErrorText });
            oldDefaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "DATETIMEDE", DisplayName = "DateTime (DE)", InputFormats = { new FormatDefinition() { Name = "en-US" }, new FormatDefinition() { Name = "de-DE" }, new FormatDefinition() { Name = CustomCultureNamePBSAPDT } }, OutputFormat = new FormatDefinition() { Name = "de-DE", Parameters = new string[] { "dd.MM.yyyy HH:mm" } }, ErrorText = DefaultErrorText });
            oldDefaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "DATEC1", DisplayName = "Date (yyyyMMdd)", InputFormats = { new FormatDefinition() { Name = "en-US" }, new FormatDefinition() { Name = "de-DE" }, new FormatDefinition() { Name = CustomCultureNamePBSAPDT } }, OutputFormat = new FormatDefinition() { Name = "en-US", Parameters = new string[] { "yyyyMMdd" } }, ErrorText = DefaultErrorText });
            oldDefaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "DATEC2", DisplayName = "Date (yyyy-MM-dd)", InputFormats = { new FormatDefinition() { Name = "en-US" }, new FormatDefinition() { Name = "de-DE" }, new FormatDefinition() { Name = CustomCultureNamePBSAPDT } }, OutputFormat = new FormatDefinition() { Name = "en-US", Parameters = new string[] { "yyyy-MM-dd" } }, ErrorText = DefaultErrorText });
            oldDefaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "DATETIMEC1", DisplayName = "DateTime (yyyyMMddHHmm)", InputFormats = { new FormatDefinition() { Name = "en-US" }, new FormatDefinition() { Name = "de-DE" }, new FormatDefinition() { Name = CustomCultureNamePBSAPDT } }, OutputFormat = new FormatDefinition() { Name = "en-US", Parameters = new string[] { "yyyyMMddHHmm" } }, ErrorText = DefaultErrorText });
            oldDefaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "DATETIMEC2", DisplayName = "Date (yyyyMMddHHmmss)", InputFormats = { new FormatDefinition() { Name = "en-US" }, new FormatDefinition() { Name = "de-DE" }, new FormatDefinition() { Name = CustomCultureNamePBSAPDT } }, OutputFormat = new FormatDefinition() { Name = "en-US", Parameters = new string[] { CustomDateTimeInputFormat } }, ErrorText = DefaultErrorText });
            oldDefaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "DATETIMEC3", DisplayName = "Date (yyyy-MM-dd HH:mm:ss)", InputFormats = { new FormatDefinition() { Name = "en-US" }, new FormatDefinition() { Name = "de-DE" }, new FormatDefinition() { Name = CustomCultureNamePBSAPDT } }, OutputFormat = new FormatDefinition() { Name = "en-US", Parameters = new string[] { "yyyy-MM-dd HH:mm:ss" } }, ErrorText = DefaultErrorText });
            oldDefaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "TIMEC1", DisplayName = "Time (HHmm)", InputFormats = { new FormatDefinition() { Name = "en-US" }, new FormatDefinition() { Name = "de-DE" }, new FormatDefinition() { Name = CustomCultureNamePBSAPDT } }, OutputFormat = new FormatDefinition() { Name = "en-US", Parameters = new string[] { "HHmm" } }, ErrorText = DefaultErrorText });
            oldDefaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "TIMEC2", DisplayName = "Time (HHmmss)", InputFormats = { new FormatDefinition() { Name = "en-US" }, new FormatDefinition() { Name = "de-DE" }, new FormatDefinition() { Name = CustomCultureNamePBSAPDT } }, OutputFormat = new FormatDefinition() { Name = "en-US", Parameters = new string[] { "HHmmss" } }, ErrorText = DefaultErrorText });
            oldDefaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "TIMEC3", DisplayName = "Time (HH:mm)", InputFormats = { new FormatDefinition() { Name = "en-US" }, new FormatDefinition() { Name = "de-DE" }, new FormatDefinition() { Name = CustomCultureNamePBSAPDT } }, OutputFormat = new FormatDefinition() { Name = "en-US", Parameters = new string[] { "HH:mm" } }, ErrorText = DefaultErrorText });
            oldDefaultConverters.Add(new FormatConverter(FormatConverterTypes.DateTime) { Name = "TIMEC4", DisplayName = "Time (HH:mm:ss)", InputFormats = { new FormatDefinition() { Name = "en-US" }, new FormatDefinition() { Name = "de-DE" }, new FormatDefinition() { Name = CustomCultureNamePBSAPDT } }, OutputFormat = new FormatDefinition() { Name = "en-US", Parameters = new string[] { "HH:mm:ss" } }, ErrorText = DefaultErrorText });
            OldDefaultConverters = oldDefaultConverters;
            #endregion
        }

        /// <summary>
        /// Every converter starts named CUSTOMDEF, with an empty InputFormats collection, no output
        /// definition and ShowDecimalDigitsForInteger false. Object initializers then override
        /// these values.
        /// </summary>
        public FormatConverter(FormatConverterTypes type)
        {
            Name = CustomDefFormatName;
            Type = type;
            InputFormats = new FormatDefinitionCollection();
        }

        /// <summary>
        /// Dispatches on Type to the matching string parser. A Type outside the three known kinds
        /// returns the input text unchanged.
        /// </summary>
        public string Convert(string value)
        {
            switch (Type)
            {
                case FormatConverterTypes.Number:
                    return ConvertNumber(value);
                case FormatConverterTypes.DateTime:
                    return ConvertDateTime(value);
                case FormatConverterTypes.TimeSpan:
                    return ConvertTimeSpan(value);
                default:
                    return value;
            }
        }

        /// <summary>
        /// The typed overloads skip parsing and go straight to formatting. Each throws
        /// NotSupportedException when the value's kind does not match Type.
        /// </summary>
        public string Convert(double value)
        {
            if (Type == FormatConverterTypes.Number)
            {
                return ConvertNumber(value);
            }
            else { throw new NotSupportedException(); }
        }

        public string Convert(DateTime value)
        {
            if (Type == FormatConverterTypes.DateTime)
            {
                return ConvertDateTime(value);
            }
            else { throw new NotSupportedException(); }
        }

        public string Convert(TimeSpan value)
        {
            if (Type == FormatConverterTypes.TimeSpan)
            {
                return ConvertTimeSpan(value);
            }
            else { throw new NotSupportedException(); }
        }

        public override string ToString()
        {
            return ToString(true);
        }

        /// <summary>
        /// Builds the pipe-separated form that Parse reads back. Fields in order: type letter (N, D
        /// or T), Name (left empty when withName is false), input definitions, output definition,
        /// error text, the 0/1 digits flag, and the Tag when present. A Number converter named
        /// NUMBDE0 with error text N/A and the flag false gives
        /// "N|NUMBDE0|&lt;inputs&gt;|&lt;output&gt;|N/A|0", where the inputs and output use those
        /// objects' own text forms. An unknown Type throws NotImplementedException.
        /// </summary>
        public virtual string ToString(bool withName)
        {
            StringBuilder sb = new StringBuilder();

            if (Type == FormatConverterTypes.Number) { sb.Append("N"); }
            else if (Type == FormatConverterTypes.DateTime) { sb.Append("D"); }
            else if (Type == FormatConverterTypes.TimeSpan) { sb.Append("T"); }
            else { throw new NotImplementedException(); }
            sb.Append('|');

            if (withName && Name != null) { sb.Append(Name); }
            sb.Append('|');

            if (InputFormats != null) { sb.Append(InputFormats); }
            sb.Append('|');

            if (OutputFormat != null) { sb.Append(OutputFormat); }
            sb.Append('|');

            if (ErrorText != null) { sb.Append(ErrorText); }
            // The flag always fills the sixth field, which lets Parse tell it apart from a Tag.
            sb.Append(string.Format("|{0}", ShowDecimalDigitsForInteger ? "1" : "0"));
            if (Tag.IsNotNullOrEmpty()) { sb.Append('|'); sb.Append(Tag); }

            return sb.ToString();
        }

        /// <summary>
        /// Tries each input definition in order and stops at the first that yields a double. pb-
        /// names go to TryParseCustomCultureNumber; other names go to double.TryParse with
        /// NumberStyles.Any under that culture. If every definition rejects the text, ok stays
        /// false and the error text is returned. A parsed number is rendered by
        /// ConvertNumber(double).
        /// </summary>
        private string ConvertNumber(string value)
        {
            double number = 0;
            bool ok = false;
            if (InputFormats != null && InputFormats.Count > 0)
            {
                foreach (FormatDefinition inputFormat in InputFormats)
                {                    
                    if (inputFormat.Name?.StartsWith(CustomCultureNamePrefix, StringComparison.OrdinalIgnoreCase) == true)
                    {
                        if (TryParseCustomCultureNumber(value, inputFormat, out object custResult))
                        {
                            // A custom parser may instead report a ready string, which is returned
                            // as the final output without passing through the output definition.
                            if (custResult is double custResultNum) { number = custResultNum; ok = true; break; }
                            else { return custResult as string; }
                        }
                    }
                    else
                    {
                        CultureInfo inputCulture = TryCreateSpecificCulture(inputFormat.Name);                        
                        // Order decides how text is read. In the old presets en-US comes first, so
                        // "1.234" is accepted there as 1.234. de-DE, where it would mean 1234, is
                        // never tried.
                        if (double.TryParse(value, NumberStyles.Any, inputCulture, out number))
                        {
                            ok = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                // No input format defined => try with CultureInfo.Invarint (decimal dot)
                if (!double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out number))
                {
                    return CreateErrorText(value);
                }
                ok = true;
            }

            if (!ok)
            {
                return CreateErrorText(value);
            }

            return ConvertNumber(number);
        }

        /// <summary>
        /// Renders a parsed number. With no output definition, the current culture's default text
        /// is used. pb- names go to TryConvertCustomCultureNumber, and a false result gives the
        /// error text. Any other name is a culture whose first parameter, when non-empty, is a .NET
        /// numeric format.
        /// </summary>
        private string ConvertNumber(double value)
        {
            if (OutputFormat == null)
            {
                return value.ToString();
            }
            else if (OutputFormat.Name?.StartsWith(CustomCultureNamePrefix, StringComparison.OrdinalIgnoreCase) == true)
            {
                if (TryConvertCustomCultureNumber(value, OutputFormat, out string output))
                {                    
                    return output;
                }
                else
                {
                    return CreateErrorText(value);
                }
            }
            else
            {
                CultureInfo outputCulture = TryCreateSpecificCulture(OutputFormat.Name);
                if (OutputFormat.Parameters != null && OutputFormat.Parameters.Length > 0 && OutputFormat.Parameters[0].IsNotNullOrEmpty())
                {
                    // For example, 1234.5 with de-DE and "N2" gives "1.234,50".
                    return value.ToString(OutputFormat.Parameters[0], outputCulture);
                }
                else { return value.ToString(outputCulture); }
            }
        }

        /// <summary>
        /// Works like the first-success loop of ConvertNumber(string), but for dates. A value that
        /// no definition accepts gives the error text; a parsed date is rendered by
        /// ConvertDateTime(DateTime).
        /// </summary>
        private string ConvertDateTime(string value)
        {

            DateTime dt = default;
            bool ok = false;
            if (InputFormats != null && InputFormats.Count > 0)
            {
                FormatDefinitionCollection formatsToRun = null;
                // When the first definition is pb-DEF set up for automatic detection, the list
                // tried is replaced by en-US, de-DE and pb-SAP-DT, the order the old presets use.
                // In that case neither the pb-DEF entry nor any further definition is tried.
                if (Type == FormatConverterTypes.DateTime && InputFormats[0].Name.Equals(CustomCultureNamePBDEF, StringComparison.OrdinalIgnoreCase) && FormatDefInputDateTimeInfo.CreateFrom(InputFormats[0].Parameters).IsAutomatedDetectionDefined)
                {
                    formatsToRun = new FormatDefinitionCollection() { new FormatDefinition() { Name = "en-US" }, new FormatDefinition() { Name = "de-DE" }, new FormatDefinition() { Name = CustomCultureNamePBSAPDT } };
                }
                // Without automatic detection, the converter's own definitions are tried as given.
                if (formatsToRun == null) { formatsToRun = InputFormats; }

                foreach (FormatDefinition inputFormat in formatsToRun)
                {
                    // SAP / New Def
                    if (inputFormat.Name?.StartsWith(CustomCultureNamePrefix, StringComparison.OrdinalIgnoreCase) == true)
                    {
                        if (TryParseCustomCultureDateTime(value, inputFormat, out object custResult))
                        {
                            if (custResult is DateTime custResultDt) { dt = custResultDt; ok = true; break; }
                            else { return custResult as string; }
                        }
                    }
                    // Others
                    else
                    {                        
                        // A culture-named definition first gets an exact parse that passes its
                        // Name as the pattern. After that come its Parameters as patterns, or, if
                        // it has none, a free parse under the culture.
                        CultureInfo inputCulture = TryCreateSpecificCulture(inputFormat.Name);
                        if (DateTime.TryParseExact(value, inputFormat.Name, inputCulture, DateTimeStyle, out dt))
                        {
                            ok = true;
                            break;
                        }
                        else if (inputFormat.Parameters?.Length > 0)
                        {
                            // Blank or whitespace entries are dropped. All remaining patterns are
                            // tried in one exact parse, and only the first pattern decides whether
                            // the day-name fallback applies.
                            List<string> formats = new List<string>();
                            for (int i = 0; i < inputFormat.Parameters.Length; i++)
                            {
                                string actFormat = inputFormat.Parameters[i];
                                if (actFormat.IsNotNullOrWhiteSpace()) { formats.Add(actFormat); }
                            }
                            if (formats.Count > 0)
                            {
                                if (DateTime.TryParseExact(value, formats.ToArray(), inputCulture, DateTimeStyle, out dt))
                                {
                                    ok = true;
                                    break;
                                }
                                else if (TryParseSpecialInputFormatDateTime(value, inputCulture, formats[0], out dt))
                                {
                                    ok = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // With no patterns, a culture-aware free parse runs first, then
                            // month-only ("MMM"/"MMMM") and day-name text are tried.
                            if (DateTime.TryParse(value, inputCulture, DateTimeStyle, out dt))
                            {
                                ok = true;
                                break;
                            }
                            else if (TryParseSpecialInputFormatDateTime(value, inputCulture, null, out dt))
                            {
                                ok = true;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // Without definitions, the invariant culture alone decides, and a failure returns
                // the error text at once.
                if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyle, out dt))
                {
                    return CreateErrorText(value);
                }
                ok = true;
            }

            if (!ok)
            {
                return CreateErrorText(value);
            }

            return ConvertDateTime(dt);
        }

        /// <summary>
        /// Renders a parsed date in one of three ways. With no output definition, the current
        /// culture's default text is used. pb- names go to the built-in formatter, and a false
        /// result gives the error text. Any other name is a culture with an optional .NET pattern
        /// in its first parameter.
        /// </summary>
        private string ConvertDateTime(DateTime value)
        {
            if (OutputFormat == null)
            {
                return value.ToString();
            }
            else if (OutputFormat.Name?.StartsWith(CustomCultureNamePrefix, StringComparison.OrdinalIgnoreCase) == true)
            {
                if (TryConvertCustomCultureDateTime(value, OutputFormat, out string output))
                {
                    return output;
                }
                else
                {
                    return CreateErrorText(value);
                }
            }
            else
            {
                CultureInfo outputCulture = TryCreateSpecificCulture(OutputFormat.Name);
                if (OutputFormat.Parameters != null && OutputFormat.Parameters.Length > 0 && !OutputFormat.Parameters[0].IsNullOrEmpty())
                {
                    return value.ToString(OutputFormat.Parameters[0], outputCulture);
                }
                else { return value.ToString(outputCulture); }
            }
        }

        /// <summary>
        /// Every definition reads the text through its culture; pb- names give the invariant
        /// culture. The text must first parse as a double. A first parameter of "xd", "xh", "xm" or
        /// "xs" then treats that number as days, hours, minutes or seconds; otherwise the text is
        /// parsed as a TimeSpan under the culture. If the text is not a number under any
        /// definition, the error text is returned.
        /// </summary>
        private string ConvertTimeSpan(string value)
        {   
            TimeSpan parsedTimeSpan = default;
            bool ok = false;
            if (InputFormats != null && InputFormats.Count > 0)
            {
                foreach (FormatDefinition inputFormat in InputFormats)
                {
                    CultureInfo inputCulture = TryCreateSpecificCulture(inputFormat.Name);                                                            
                    if (double.TryParse(value, NumberStyles.Any, inputCulture, out double parsedValue))
                    {
                        // Inverse calc.
                        if (inputFormat.Parameters != null && inputFormat.Parameters.Length > 0)
                        {
                            string actFormat = inputFormat.Parameters[0];
                            if (actFormat.IsNotNullOrWhiteSpace())
                            {
                                // For example, "1.5" under "xh" parses as 1.5 and becomes 1 hour
                                // 30 minutes. The TIMESPANH output pattern then gives "01:30
                                // hours".
                                if (actFormat == "xd") { parsedTimeSpan = TimeSpan.FromDays(parsedValue); ok = true; break; }
                                else if (actFormat == "xh") { parsedTimeSpan = TimeSpan.FromHours(parsedValue); ok = true; break; }
                                else if (actFormat == "xm") { parsedTimeSpan = TimeSpan.FromMinutes(parsedValue); ok = true; break; }
                                else if (actFormat == "xs") { parsedTimeSpan = TimeSpan.FromSeconds(parsedValue); ok = true; break; }
                            }
                        }
                        // Normal
                        if (TimeSpan.TryParse(value, inputCulture, out parsedTimeSpan))
                        {
                            ok = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                if (!TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out parsedTimeSpan))
                {
                    return CreateErrorText(value);
                }
                ok = true;
            }

            if (!ok)
            {
                return CreateErrorText(value);
            }

            return ConvertTimeSpan(parsedTimeSpan);
        }

        /// <summary>
        /// Renders a TimeSpan. With no output definition, the .NET default text is used. Otherwise
        /// the first parameter is a custom pattern under the definition's culture, with
        /// d.hh:mm:ss.ff when no parameter is given. Under that default, 1 day, 2 hours, 3 minutes
        /// and 4.5 seconds becomes "1.02:03:04.50".
        /// </summary>
        private string ConvertTimeSpan(TimeSpan value)
        {
            if (OutputFormat == null)
            {
                return value.ToString();
            }            
            else
            {
                CultureInfo outputCulture = TryCreateSpecificCulture(OutputFormat.Name);

                string format = null;
                if (OutputFormat.Parameters != null && OutputFormat.Parameters.Length > 0 && !OutputFormat.Parameters[0].IsNullOrEmpty())
                {
                    // Rewrite format
                    format = RewriteFormatIfNeeded(OutputFormat.Parameters[0], value);
                    return value.ToString(format, outputCulture);
                }
                else
                {
                    // default
                    format = RewriteFormatIfNeeded(@"d\.hh\:mm\:ss\.ff", value);
                    return value.ToString(format, outputCulture);
                }
            }
        }

        /// <summary>
        /// Custom TimeSpan patterns never print a sign, so a negative value gets an escaped minus
        /// in front of the pattern. For example, minus 1.5 hours with "hh':'mm' hours'" becomes
        /// "-01:30 hours".
        /// </summary>
        private string RewriteFormatIfNeeded(string format, TimeSpan value)
        {
            string rewrite = value < TimeSpan.Zero ? "\\-" : string.Empty;
            return rewrite + format;
        }

        /// <summary>
        /// Chooses the failure text. With ErrorText null or empty, the input itself is echoed back
        /// as text. With the ErrorTextEmptyID marker the result is empty. Otherwise ErrorText is
        /// returned.
        /// </summary>
        private string CreateErrorText(object value)
        {
            string errorTextToUse = value.ToString();
            if (ErrorText.IsNullOrEmpty()) { }
            else if (ErrorText.Equals(ErrorTextEmptyID, StringComparison.OrdinalIgnoreCase))
            {
                errorTextToUse = string.Empty;
            }
            else
            {
                errorTextToUse = ErrorText;
            }
            return errorTextToUse;
        }

        /// <summary>
        /// Built-in number parsers. pb-SAP-NUM1 and pb-SAP-NUM2 default to ".", "," and "€" when
        /// parameters are missing, and parse with NumberStyles.Any; NUM2 retries on a filtered copy
        /// of the text. pb-DEF keeps only digits, its decimal separator and '-' before parsing. Any
        /// other name, a null value for the SAP names, or a failed parse returns false with a null
        /// result.
        /// </summary>
        private bool TryParseCustomCultureNumber(string value, FormatDefinition inputFormat, out object result)
        {
            if (inputFormat.Name.IsNotNullOrWhiteSpace())
            {                
                if (inputFormat.Name.Equals(CustomCultureNamePBSAPNUM1, StringComparison.OrdinalIgnoreCase) || 
                    inputFormat.Name.Equals(CustomCultureNamePBSAPNUM2, StringComparison.OrdinalIgnoreCase))
                {
                    if (value != null)
                    {
                        // Params: DecSep GrpSep CurrUnit
                        string decSep = ".", grpSep = ",", currUnit = "€";
                        if (inputFormat.Parameters != null)
                        {
                            if (inputFormat.Parameters.Length > 0) { decSep = inputFormat.Parameters[0]; }
                            if (inputFormat.Parameters.Length > 1) { grpSep = inputFormat.Parameters[1]; }
                            if (inputFormat.Parameters.Length > 2) { currUnit = inputFormat.Parameters[2]; }
                        }
                        // InvariantInfo is read-only, so a clone is taken before its separators
                        // and currency symbol are replaced.
                        NumberFormatInfo nfi = NumberFormatInfo.InvariantInfo.Clone() as NumberFormatInfo;
                        nfi.CurrencyDecimalSeparator = decSep;
                        nfi.CurrencyGroupSeparator = grpSep;
                        nfi.CurrencySymbol = currUnit;
                        nfi.NumberDecimalSeparator = decSep;
                        nfi.NumberGroupSeparator = grpSep;
                        nfi.PercentDecimalSeparator = decSep;
                        nfi.PercentGroupSeparator = grpSep;

                        // Normal test
                        if (double.TryParse(value, NumberStyles.Any, nfi, out double result1))
                        {
                            result = result1;
                            return true;
                        }

                        // If NUM2 test more
                        if (inputFormat.Name.Equals(CustomCultureNamePBSAPNUM2, StringComparison.OrdinalIgnoreCase))
                        {
                            // Keeps digits, '.', ',', signs and exponent letters, then trims
                            // leading and trailing 'E'/'e'. With the defaults, "EUR 1,234.50"
                            // fails the normal parse. Filtering gives "E1,234.50", trimming gives
                            // "1,234.50", and that parses as 1234.5.
                            StringBuilder sb = new StringBuilder();
                            foreach (char ch in value.Where(c => char.IsDigit(c) || c == '.' || c == ',' || c == '-' || c == '+' || c == 'e' || c == 'E'))
                            {
                                sb.Append(ch);
                            }

                            if (double.TryParse(sb.ToString().Trim('E', 'e'), NumberStyles.Any, nfi, out double filteredResult))
                            {
                                result = filteredResult;
                                return true;
                            }
                        }
                    }
                }
                else if (inputFormat.Name.Equals(CustomCultureNamePBDEF, StringComparison.OrdinalIgnoreCase))
                {
                    // Params: DecSep
                    FormatDefInputNumberInfo paramsInfo = FormatDefInputNumberInfo.CreateFrom(inputFormat.Parameters);

                    // Only the decimal separator comes from the parameters. The group separator is
                    // ',' when the decimal separator is ',' and '.' otherwise.
                    string grpSep = paramsInfo.DecimalSeparator == "," ? "," : ".";

                    NumberFormatInfo nfi = null;
                    nfi = NumberFormatInfo.InvariantInfo.Clone() as NumberFormatInfo;
                    nfi.CurrencyDecimalSeparator = paramsInfo.DecimalSeparator;
                    nfi.CurrencyGroupSeparator = grpSep;
                    nfi.NumberDecimalSeparator = paramsInfo.DecimalSeparator;
                    nfi.NumberGroupSeparator = grpSep;
                    nfi.PercentDecimalSeparator = paramsInfo.DecimalSeparator;
                    nfi.PercentGroupSeparator = grpSep;

                    StringBuilder sb = new StringBuilder();
                    // Only the first character of the decimal separator is kept. With ',',
                    // "1.234,56 €" filters to "1234,56" and parses as 1234.56. Spaces, '+',
                    // currency marks and group marks are all dropped.
                    foreach (char ch in value.Where(c => char.IsDigit(c) || c == nfi.NumberDecimalSeparator[0] || c == '-'))
                    {
                        sb.Append(ch);
                    }

                    if (double.TryParse(sb.ToString(), NumberStyles.Number, nfi, out double result1))
                    {
                        result = result1;
                        return true;
                    }
                }
            }
            result = null;
            return false;
        }

        /// <summary>
        /// Built-in number formatters. The SAP names print the number in invariant general format,
        /// so 1234.5 becomes "1234.5". pb-DEF scales by the multiplier, applies separators and
        /// digits, and wraps the result in prefix and suffix, using the parameter order noted at
        /// DefaultConverters. Other names return false.
        /// </summary>
        private bool TryConvertCustomCultureNumber(double value, FormatDefinition outputFormat, out string output)
        {
            if (outputFormat.Name.IsNotNullOrWhiteSpace())
            {                
                if (outputFormat.Name.Equals(CustomCultureNamePBSAPNUM1, StringComparison.OrdinalIgnoreCase) || 
                    outputFormat.Name.Equals(CustomCultureNamePBSAPNUM2, StringComparison.OrdinalIgnoreCase))
                {
                    output = value.ToString("G", CultureInfo.InvariantCulture);
                    return true;
                }
                else if (outputFormat.Name.Equals(CustomCultureNamePBDEF, StringComparison.OrdinalIgnoreCase))
                {
                    // Params: NUM -> Output -> Scale (zB 100 => Prozent) | Prefix | Suffix
                    FormatDefOutputNumberInfo paramsInfo = FormatDefOutputNumberInfo.CreateFrom(outputFormat.Parameters);

                    NumberFormatInfo nfi = NumberFormatInfo.InvariantInfo.Clone() as NumberFormatInfo;
                    nfi.NumberDecimalSeparator = paramsInfo.DecimalSeparator;
                    nfi.NumberGroupSeparator = paramsInfo.GroupSeparator;
                    nfi.NumberDecimalDigits = paramsInfo.DecimalDigits;
                    // The negative prefix takes the place of the minus sign that "N" formatting
                    // puts before negative numbers.
                    nfi.NegativeSign = paramsInfo.PrefixNegative;

                    // Take multiplier 100, ',' and '.' separators, 2 digits and suffix " %". Then
                    // 0.1234 becomes 12.34 and prints "12,34 %". 0.5 becomes 50, a whole number,
                    // so with ShowDecimalDigitsForInteger false the digits drop to 0 and it prints
                    // "50 %".
                    value *= paramsInfo.Multiplier;
                    if (!ShowDecimalDigitsForInteger && value % 1 == 0)
                    {
                        nfi.NumberDecimalDigits = 0;
                    }
                    // PrefixPositive is added only for values above zero, so zero gets neither
                    // sign prefix.
                    output = paramsInfo.Prefix + (value > 0 ? paramsInfo.PrefixPositive : "") + value.ToString("N", nfi) + paramsInfo.Suffix;
                    return true;
                }
            }
            output = null;
            return false;
        }

        /// <summary>
        /// Fallback for names instead of numbers. With a "ddd" or "dddd" pattern it accepts a day
        /// name. With no pattern it accepts a month name ("MMM"/"MMMM") or a day name. Anything
        /// else returns false with DateTime.MinValue.
        /// </summary>
        private bool TryParseSpecialInputFormatDateTime(string value, CultureInfo culture, string format, out DateTime result)
        {
            if (format.IsNotNullOrWhiteSpace())
            {
                if (format == "ddd" || format == "dddd")
                {
                    if (TryParseDayName(value, culture, out result))
                    {
                        return true;
                    }
                }
            }
            else
            {
                if (DateTime.TryParseExact(value, new string[] { "MMM", "MMMM" }, culture, DateTimeStyle, out result)) { return true; }
                else if (TryParseDayName(value, culture, out result)) { return true; }
            }

            result = DateTime.MinValue;
            return false;
        }

        /// <summary>
        /// Built-in date parsers. pb-SAP-DT reads invariant yyyyMMdd, yyyyMMddHHmm or HHmm text; it
        /// maps "00000000" to an empty string and any text starting with "9999" to the last day of
        /// year 9999. pb-DEF parses freely under the invariant culture when automatic detection is
        /// set, and exactly against its configured pattern otherwise. Both pb-DEF paths fall back
        /// to TryParseSpecialInputFormatDateTime.
        /// </summary>
        private bool TryParseCustomCultureDateTime(string value, FormatDefinition inputFormat, out object result)
        {
            if (inputFormat.Name.IsNotNullOrWhiteSpace())
            {                
                // Old SAP format
                if (inputFormat.Name.Equals(CustomCultureNamePBSAPDT, StringComparison.OrdinalIgnoreCase))
                {
                    if (value != null)
                    {
                        // ConvertDateTime returns the empty-string result as the final output, so
                        // an all-zero SAP date shows as empty text instead of the error text.
                        if (value == "00000000") { result = string.Empty; return true; }
                        else if (value.StartsWith("9999")) { result = new DateTime(9999, 12, 31); return true; }
                        else if (DateTime.TryParseExact(value, new string[] { "yyyyMMdd", "yyyyMMddHHmm", "HHmm" }, CultureInfo.InvariantCulture, DateTimeStyle, out DateTime result1))
                        {
                            result = result1;
                            return true;
                        }
                    }
                }
                // New DEF DateTime Format
                else if (inputFormat.Name.Equals(CustomCultureNamePBDEF, StringComparison.OrdinalIgnoreCase))
                {
                    FormatDefInputDateTimeInfo paramsInfo = FormatDefInputDateTimeInfo.CreateFrom(inputFormat.Parameters);
                    if (paramsInfo.IsAutomatedDetectionDefined)
                    {
                        if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyle, out DateTime parsedResult1))
                        {
                            result = parsedResult1;
                            return true;
                        }
                        else if (TryParseSpecialInputFormatDateTime(value, CultureInfo.InvariantCulture, null, out DateTime parsedResult2))
                        {
                            result = parsedResult2;
                            return true;
                        }
                    }
                    else
                    {
                        // The configured pattern drives both the exact parse and the choice of
                        // day-name fallback.
                        if (DateTime.TryParseExact(value, paramsInfo.Format, CultureInfo.InvariantCulture, DateTimeStyle, out DateTime parsedResult1))
                        {
                            result = parsedResult1;
                            return true;
                        }
                        else if (TryParseSpecialInputFormatDateTime(value, CultureInfo.InvariantCulture, paramsInfo.Format, out DateTime parsedResult2))
                        {
                            result = parsedResult2;
                            return true;
                        }
                    }
                }
            }
            result = null;
            return false;
        }

        /// <summary>
        /// Built-in date formatters. pb-SAP-DT uses a fixed invariant pattern. pb-DEF takes a
        /// pattern and a language tag from its parameters. No pattern gives the culture's default
        /// text, a pattern of just "c" or "cc" gives only the week number, and any other pattern
        /// has its week tokens replaced before normal formatting. Other names return false, which
        /// ConvertDateTime turns into the error text.
        /// </summary>
        private bool TryConvertCustomCultureDateTime(DateTime value, FormatDefinition outputFormat, out string output)
        {
            if (outputFormat.Name.IsNotNullOrEmpty() && outputFormat.Name.Equals(CustomCultureNamePBSAPDT, StringComparison.OrdinalIgnoreCase))
            {
                output = value.ToString("MM/dd/yyy", CultureInfo.InvariantCulture);
                return true;
            }
            else if (outputFormat.Name.Equals(CustomCultureNamePBDEF, StringComparison.OrdinalIgnoreCase))
            {
                FormatDefOutputDateTimeInfo paramsInfo = FormatDefOutputDateTimeInfo.CreateFrom(outputFormat.Parameters);
                // A blank or "iv" tag resolves to the invariant culture through
                // TryCreateSpecificCulture.
                CultureInfo CurrentCulture = TryCreateSpecificCulture(paramsInfo.LanguageTag);
                if (paramsInfo.Format.IsNullOrWhiteSpace())
                {
                    output = value.ToString(CurrentCulture);
                }
                else if (paramsInfo.Format == "c" || paramsInfo.Format == "cc")
                {
                    output = FormatDateTimeCalendarWeek(value, CurrentCulture, paramsInfo.Format == "cc");
                }
                else
                {
                    string rewriteFormat = GetFormatDateTimeCalendarWeek(value, CurrentCulture, paramsInfo.Format);
                    output = value.ToString(rewriteFormat, CurrentCulture);
                }
                return true;
            }
            output = null;
            return false;
        }

        /// <summary>
        /// Replaces unquoted "c" and "cc" in a .NET date pattern with the calendar week number,
        /// since .NET date patterns have no week specifier. Text in single or double quotes is
        /// copied untouched, "\c" and "\c\c" become the plain letters, and everything else is
        /// copied. For a date in week 7, "'KW' cc/yyyy" becomes "'KW' 7/yyyy", which
        /// DateTime.ToString then completes. Any exception returns the pattern unchanged.
        /// </summary>
        private string GetFormatDateTimeCalendarWeek(DateTime value, CultureInfo ci, string format)
        {
            try
            {
                // Three NUL characters are appended so the look-ahead up to i+3 never runs past
                // the end. The loop bound stops at the last real character, and NULs are never
                // copied.
                string fm = (format ?? "") + "\0";
                fm += "\0\0";
                StringBuilder sb = new StringBuilder();
                bool inQuote = false;
                bool inDoubleQuote = false;
                for (int i = 0; i < (fm.Length - 3); i++)
                {
                    char thisChar = fm[i];

                    // A quote opens or closes a literal only when not inside the other quote kind.
                    // The quote itself is kept for DateTime.ToString.
                    if (thisChar == '\'' && !inDoubleQuote)
                    {
                        inQuote = !inQuote;
                        sb.Append(thisChar);
                        continue;
                    }

                    if (thisChar == '"' && !inQuote)
                    {
                        inDoubleQuote = !inDoubleQuote;
                        sb.Append(thisChar);
                        continue;
                    }

                    if (inQuote || inDoubleQuote)
                    {
                        if (thisChar != '\0') { sb.Append(thisChar); }
                        continue;
                    }

                    if (thisChar == '\\' && fm[i + 1] == 'c') // e.g. \c
                    {
                        if (fm[i + 2] == '\\' && fm[i + 3] == 'c') // e.g. \c\c
                        {
                            sb.Append("cc");
                            i += 3;
                        }
                        else
                        {
                            sb.Append("c");
                            i += 1;
                        }
                        continue;
                    }

                    // A second 'c' is consumed together with the first, so "cc" produces one week
                    // number, not two.
                    if (thisChar == 'c') // e.g. "c", "cc"
                    {
                        bool doublec = fm[i + 1] == 'c';
                        sb.Append(FormatDateTimeCalendarWeek(value, ci, doublec));
                        if (doublec) { i += 1; }
                        continue;
                    }

                    if (thisChar != '\0') { sb.Append(thisChar); }
                }
                return sb.ToString();
            }
            catch
            {
                return format;
            }
        }

        /// <summary>
        /// The week number follows the culture's own week rule and first day of the week, so the
        /// same date can get different numbers under different cultures.
        /// </summary>
        private string FormatDateTimeCalendarWeek(DateTime value, CultureInfo ci, bool cc)
        {
            int week = ci.Calendar.GetWeekOfYear(value, ci.DateTimeFormat.CalendarWeekRule, ci.DateTimeFormat.FirstDayOfWeek);
            return week.ToString(cc ? "#0" : "#0", ci);
        }

        /// <summary>
        /// Feeds the number's current-culture text through the string date parsing and formatting
        /// path.
        /// </summary>
        private string ConvertDateTimeSap(double value)
        {
            return ConvertDateTime(value.ToString());
        }

        /// <summary>
        /// With a stored name, a non-blank resource text under "FormatConverter_DN_" + Name wins
        /// over it. With no stored name but a Name, a fixed English name is chosen and stored, so
        /// later reads take the first branch. That name is the number text for CUSTOMNUM, the
        /// date-time text for CUSTOMDT, and "Custom Format" otherwise. With neither, the result is
        /// empty.
        /// </summary>
        private string GetDisplayName()
        {
            if (!_displayName.IsNullOrEmpty())
            {
                string valueFromResourceDict = ResourcesHelper.GetValue("FormatConverter_DN_" + Name);
                if (valueFromResourceDict.IsNotNullOrWhiteSpace())
                {
                    return valueFromResourceDict;
                }
                else { return _displayName; }
            }
            else if (!Name.IsNullOrEmpty())
            {
                if (Type == FormatConverterTypes.Number && Name == CustomNumberFormatName) { return _displayName = CustomNumberFormatDisplayName; }
                else if (Type == FormatConverterTypes.DateTime && Name == CustomDateTimeFormatName) { return _displayName = CustomDateTimeFormatDisplayName; }
                else { return _displayName = CustomDefFormatDisplayName; }
            }
            else { return string.Empty; }
        }

        /// <summary>
        /// Returns a culture for a definition name. The invariant culture is used for null or
        /// whitespace, "iv", "ivl", any pb- name, and any name CultureInfo rejects with an
        /// exception. TransformToNewConverterIfNeeded compares the result with
        /// CultureInfo.InvariantCulture by reference to detect that fallback.
        /// </summary>
        public static CultureInfo TryCreateSpecificCulture(string name)
        {
            // SAP Is 'iv', 'iv-IV' or 'ivl'
            CultureInfo outputCulture = CultureInfo.InvariantCulture;
            if (!(string.IsNullOrWhiteSpace(name) || name.Equals("iv", StringComparison.OrdinalIgnoreCase) || name.Equals("ivl", StringComparison.OrdinalIgnoreCase)))
            {
                try
                {
                    if (!name.IsNullOrEmpty() && !name.StartsWith(CustomCultureNamePrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        outputCulture = CreateSpecificCulture(name);
                    }
                }
                catch
                {
                }
            }
            return outputCulture;
        }

        public static CultureInfo CreateSpecificCulture(string name)
        {
            return new CultureInfo(name);
        }

        /// <summary>
        /// Reads the form written by ToString. Fields are split on '|' by FormatEncoder.Split.
        /// Name, error text and Tag pass through FormatEncoder.Decode, and Name is trimmed first.
        /// An empty string or an unknown type letter returns null.
        /// </summary>
        public static FormatConverter Parse(string format)
        {
            FormatConverter converter = null;
            if (format.IsNotNullOrEmpty())
            {
                string[] ss = FormatEncoder.Split('|', format);
                if (ss.Length > 0)
                {
                    if (ss[0] == "N") { converter = new FormatConverter(FormatConverterTypes.Number); }
                    else if (ss[0] == "D") { converter = new FormatConverter(FormatConverterTypes.DateTime); }
                    else if (ss[0] == "T") { converter = new FormatConverter(FormatConverterTypes.TimeSpan); }

                    if (converter != null)
                    {
                        if (ss.Length > 1) { converter.Name = FormatEncoder.Decode(ss[1].Trim()); }
                        if (ss.Length > 2)
                        {
                            // Input definitions are separated by ';' with empty entries skipped.
                            // An entry for which FormatDefinition.Parse returns null is left out.
                            string[] sss = FormatEncoder.Split(';', ss[2], StringSplitOptions.RemoveEmptyEntries);
                            foreach (string s in sss)
                            {
                                FormatDefinition fd = FormatDefinition.Parse(s);
                                if (fd != null) { converter.InputFormats.Add(fd); }
                            }
                        }
                    }
                    // Unknown type letters stop here, before the later fields are read.
                    if (converter == null) { return null; }

                    if (ss.Length > 3)
                    {
                        FormatDefinition fd = FormatDefinition.Parse(ss[3]);
                        if (fd != null) { converter.OutputFormat = fd; }
                    }
                    if (ss.Length > 4)
                    {
                        converter.ErrorText = FormatEncoder.Decode(ss[4]);
                    }

                    // If the flag field is missing, the converter defaults to showing decimals.
                    converter.ShowDecimalDigitsForInteger = true;

                    if (ss.Length > 5)
                    {
                        // A sixth field other than "0" or "1" is taken as the Tag, so strings with
                        // a Tag but no flag still load. A seventh field, when present, sets the
                        // Tag.
                        if (ss[5] == "0" || ss[5] == "1") { converter.ShowDecimalDigitsForInteger = ss[5] == "1"; }
                        else { converter.Tag = FormatEncoder.Decode(ss[5]); }
                    }

                    if (ss.Length > 6)
                    {
                        converter.Tag = FormatEncoder.Decode(ss[6]);
                    }
                }
            }
            return converter;
        }

        /// <summary>
        /// Any exception thrown by Parse is swallowed and reported as false with a null converter.
        /// </summary>
        public static bool TryParse(string format, out FormatConverter converter)
        {
            try
            {
                if (!format.IsNullOrEmpty())
                {
                    converter = Parse(format);
                    return converter != null;
                }
            }
            catch { }
            converter = null;
            return false;
        }

        /// <summary>
        /// Accepts a culture's full or abbreviated day name, ignoring case, and returns the most
        /// recent such day at midnight, today included. The name's position matches DayOfWeek
        /// because both lists start at Sunday.
        /// </summary>
        public static bool TryParseDayName(string dayName, CultureInfo culture, out DateTime result)
        {
            int dayIndex = culture.DateTimeFormat.DayNames.IndexOf(n => n.Equals(dayName, StringComparison.OrdinalIgnoreCase));
            if (dayIndex < 0) { dayIndex = culture.DateTimeFormat.AbbreviatedDayNames.IndexOf(n => n.Equals(dayName, StringComparison.OrdinalIgnoreCase)); }
            if (dayIndex > -1)
            {
                result = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, culture.Calendar);
                // For example, on a Wednesday "Monday" steps back two days, and "Wednesday"
                // returns today.
                while ((int)result.DayOfWeek != dayIndex)
                {
                    result = result.AddDays(-1);
                }
                return true;
            }
            result = DateTime.MinValue;
            return false;
        }

        public static FormatConverter TransformToNewConverterIfNeeded(FormatConverter converter)
        {
            return TransformToNewConverterIfNeeded(converter, out _);
        }

        /// <summary>
        /// Upgrades a converter in place or returns a replacement. A non-blank Tag first becomes
        /// the Name, and the Tag is always cleared; TimeSpan converters are otherwise left as they
        /// are. Custom converters whose Name does not start with CUSTOMDEF are rebuilt as
        /// CUSTOMDEF. Non-custom converters whose first input is not pb-DEF and whose Name is an
        /// old preset are replaced through the new preset tables. A null converter comes back null
        /// with the flag false.
        /// </summary>
        public static FormatConverter TransformToNewConverterIfNeeded(FormatConverter converter, out bool unableToTransformConverter)
        {
            unableToTransformConverter = false;
            if (converter != null)
            {
                if (converter.Tag.IsNotNullOrWhiteSpace())
                {
                    converter.Name = converter.Tag;
                }
                converter.Tag = null;

                if (converter.Type != FormatConverterTypes.TimeSpan)
                {
                    // Custom format but not DEF => convert
                    if (converter.IsCustom)
                    {
                        if (!converter.Name.StartsWith(CustomDefFormatName, StringComparison.OrdinalIgnoreCase))
                        {
                            // Custom number converters are rebuilt as a fresh CUSTOMDEF converter.
                            // Its input keeps only the decimal separator of the first input
                            // culture, invariant when there is none. Its output is fixed at
                            // multiplier 1, ',' decimals, '.' groups and 0 digits.
                            // unableToTransformConverter is set to report that the old settings
                            // were replaced.
                            FormatConverter newNumConv = new FormatConverter(FormatConverterTypes.Number) { Name = FormatConverter.CustomDefFormatName, DisplayName = FormatConverter.CustomDefFormatDisplayName, ErrorText = FormatConverter.DefaultErrorText };
                            if (converter.Type == FormatConverterTypes.Number)
                            {
                                CultureInfo inputCulture = CultureInfo.InvariantCulture;
                                if (converter.InputFormats != null && converter.InputFormats.Count > 0) { inputCulture = TryCreateSpecificCulture(converter.InputFormats[0].Name); }
                                newNumConv.InputFormats.Add(new FormatDefinition() { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { inputCulture.NumberFormat.NumberDecimalSeparator } });
                                newNumConv.OutputFormat = new FormatDefinition() { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "1", ",", ".", "0", "", "" } };

                                unableToTransformConverter = true; // Old Custom Number format cannot be transformed => rewrite!
                                return newNumConv;
                            }
                            else if (converter.Type == FormatConverterTypes.DateTime)
                            {
                                // Custom date converters keep their own definition objects, which
                                // are changed in place. An input that is not pb-DEF, has no
                                // parameters and whose name does not resolve to a culture becomes
                                // pb-DEF, with that name as its pattern. An en-US output with
                                // exactly one parameter is renamed pb-DEF and keeps its pattern.
                                newNumConv.Type = FormatConverterTypes.DateTime;
                                newNumConv.InputFormats = converter.InputFormats;
                                newNumConv.OutputFormat = converter.OutputFormat;
                                foreach (FormatDefinition inF in newNumConv.InputFormats)
                                {
                                    if (inF.Name != FormatConverter.CustomCultureNamePBDEF && (inF.Parameters == null || inF.Parameters.Length == 0) && TryCreateSpecificCulture(inF.Name) == CultureInfo.InvariantCulture)
                                    {
                                        inF.Parameters = new string[] { inF.Name };
                                        inF.Name = CustomCultureNamePBDEF;
                                    }
                                }
                                if (newNumConv.OutputFormat.Name == "en-US" && newNumConv.OutputFormat.Parameters != null && newNumConv.OutputFormat.Parameters.Length == 1)
                                {
                                    newNumConv.OutputFormat.Name = CustomCultureNamePBDEF;
                                }

                                return newNumConv;
                            }
                        }
                    }
                    // Standard et al.
                    else
                    {
                        // Converters that already start with a pb-DEF input are skipped. For an
                        // old preset name, the DefaultConverters entry of the same name is
                        // returned. If there is none, a CUSTOMDEF converter is built from the
                        // NotDefaultConverters entry. Failing that, the converter itself is
                        // renamed CUSTOMDEF, and its old default date inputs collapse into one
                        // pb-DEF input.
                        if (converter.InputFormats.Count > 0 && !converter.InputFormats[0].Name.StartsWith(CustomCultureNamePBDEF, StringComparison.OrdinalIgnoreCase) && OldDefaultConverters[converter.Name] != null)
                        {
                            FormatConverter newNumConv = FormatConverter.DefaultConverters[converter.Name];
                            if (newNumConv == null)
                            {
                                // same but not default
                                newNumConv = FormatConverter.NotDefaultConverters[converter.Name];
                                if (newNumConv == null)
                                {
                                    newNumConv = converter;
                                    newNumConv.Name = CustomDefFormatName;
                                    newNumConv.DisplayName = CustomDefFormatDisplayName;
                                    if (IsDefaultDateTimeInputFormat(newNumConv))
                                    {
                                        newNumConv.InputFormats.Clear();
                                        newNumConv.InputFormats.Add(new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = Array.Empty<string>() });
                                    }

                                    if (newNumConv.OutputFormat.Name == "en-US" && newNumConv.OutputFormat.Parameters != null && newNumConv.OutputFormat.Parameters.Length == 1)
                                    {
                                        newNumConv.OutputFormat.Name = CustomCultureNamePBDEF;
                                    }
                                }
                                else
                                {
                                    // The preset's type, output, error text, digits flag and input
                                    // definitions are taken over under the name CUSTOMDEF, so the
                                    // result counts as custom and not as a named preset.
                                    FormatConverter preset = newNumConv;
                                    newNumConv = new FormatConverter(preset.Type) { OutputFormat = preset.OutputFormat, ErrorText = preset.ErrorText, ShowDecimalDigitsForInteger = preset.ShowDecimalDigitsForInteger };
                                    foreach (FormatDefinition inF in preset.InputFormats) { newNumConv.InputFormats.Add(inF); }
                                    newNumConv.Name = CustomDefFormatName;
                                    newNumConv.DisplayName = CustomDefFormatDisplayName;
                                }
                            }
                            return newNumConv;
                        }
                        // Nothing to do
                    }
                }
            }
            return converter;
        }

        /// <summary>
        /// Wraps the Try variant and returns null when validation fails.
        /// </summary>
        public static FormatConverter CreateCustomConverterForNumber(string inputDecimalSeparator, double outputMultiplier, string outputDecimalSeparator, string outputGroupSeparator, int outputDecimalDigits, string outputPrefix, string outputSuffix, string outputNegativePrefix, string outputPositivePrefix, bool showDecimalDigitsForInteger, string errorText)
        {
            TryCreateCustomConverterForNumber(inputDecimalSeparator, outputMultiplier, outputDecimalSeparator, outputGroupSeparator, outputDecimalDigits, outputPrefix, outputSuffix, outputNegativePrefix, outputPositivePrefix, showDecimalDigitsForInteger, errorText, out FormatConverter converter);
            return converter;
        }

        /// <summary>
        /// Builds a pb-DEF number converter. It checks that both separators are '.' or ',' (the
        /// group separator may also be empty) and that the digit count is not negative; a failed
        /// check returns false with a null converter. Multiplier and digits are written as
        /// invariant text, so 100 becomes "100". A "." input separator is stored as an empty
        /// parameter list. A null prefix or suffix becomes empty, and a null error text becomes
        /// N/A.
        /// </summary>
        public static bool TryCreateCustomConverterForNumber(string inputDecimalSeparator, double outputMultiplier, string outputDecimalSeparator, string outputGroupSeparator, int outputDecimalDigits, string outputPrefix, string outputSuffix, string outputNegativePrefix, string outputPositivePrefix, bool showDecimalDigitsForInteger, string errorText, out FormatConverter converter)
        {
            converter = null;
            if (inputDecimalSeparator != "." && inputDecimalSeparator != ",") { return false; }
            if (outputDecimalDigits < 0) { return false; }
            if (outputDecimalSeparator != "." && outputDecimalSeparator != ",") { return false; }
            if (outputGroupSeparator != string.Empty && outputGroupSeparator != "." && outputGroupSeparator != ",") { return false; }
            string outputMultiplierStr = outputMultiplier.ToString(CultureInfo.InvariantCulture);
            string outputDecimalDigitsStr = outputDecimalDigits.ToString(CultureInfo.InvariantCulture);
            if (outputPrefix == null) { outputPrefix = string.Empty; }
            if (outputSuffix == null) { outputSuffix = string.Empty; }

            converter = new FormatConverter(FormatConverterTypes.Number) { Name = CustomDefFormatName, DisplayName = CustomDefFormatDisplayName, InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = inputDecimalSeparator == "." ? Array.Empty<string>() : new string[] { inputDecimalSeparator } } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { outputMultiplierStr, outputDecimalSeparator, outputGroupSeparator, outputDecimalDigitsStr, outputPrefix, outputSuffix, outputNegativePrefix, outputPositivePrefix } }, ShowDecimalDigitsForInteger = showDecimalDigitsForInteger, ErrorText = errorText ?? DefaultErrorText };
            return true;
        }

        public static FormatConverter CreateCustomConverterForDateTime(string inputFormat, string outputFormat, string outputLanguageTag, string errorText)
        {
            TryCreateCustomConverterForDateTime(inputFormat, outputFormat, outputLanguageTag, errorText, out FormatConverter converter);
            return converter;
        }

        /// <summary>
        /// Builds a pb-DEF date converter and always succeeds. A blank input pattern gives an input
        /// definition without parameters, and a blank output pattern gives an output without
        /// parameters. Otherwise the output holds the pattern followed by the language tag, which
        /// defaults to "iv", the invariant culture.
        /// </summary>
        public static bool TryCreateCustomConverterForDateTime(string inputFormat, string outputFormat, string outputLanguageTag, string errorText, out FormatConverter converter)
        {
            if (inputFormat.IsNullOrWhiteSpace()) { inputFormat = string.Empty; }
            if (outputFormat.IsNullOrWhiteSpace()) { outputFormat = string.Empty; }
            if (outputLanguageTag.IsNullOrWhiteSpace()) { outputLanguageTag = "iv"; }

            converter = new FormatConverter(FormatConverterTypes.DateTime) { Name = CustomDefFormatName, DisplayName = CustomDefFormatDisplayName, InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = inputFormat == string.Empty ? Array.Empty<string>() : new string[] { inputFormat } } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = outputFormat == string.Empty ? Array.Empty<string>() : new string[] { outputFormat, outputLanguageTag } }, ErrorText = errorText ?? DefaultErrorText };
            return true;
        }

        public static FormatConverter CreateCustomConverterForTimeSpan(string inputFormat, string outputFormat, string errorText)
        {
            TryCreateCustomConverterForTimeSpan(inputFormat, outputFormat, errorText, out FormatConverter converter);
            return converter;
        }

        /// <summary>
        /// Builds a pb-DEF TimeSpan converter and always succeeds. Any input unit other than "xd",
        /// "xh", "xm" or "xs", including a blank one, becomes "xd", so plain numbers are read as
        /// days. A blank output pattern leaves the output without parameters, which ConvertTimeSpan
        /// renders with its d.hh:mm:ss.ff default.
        /// </summary>
        public static bool TryCreateCustomConverterForTimeSpan(string inputFormat, string outputFormat, string errorText, out FormatConverter converter)
        {
            if (inputFormat.IsNullOrWhiteSpace() || (inputFormat != "xd" && inputFormat != "xh" && inputFormat != "xm" && inputFormat != "xs")) { inputFormat = "xd"; }
            if (outputFormat.IsNullOrWhiteSpace()) { outputFormat = string.Empty; }

            converter = new FormatConverter(FormatConverterTypes.TimeSpan) { Name = CustomDefFormatName, DisplayName = CustomDefFormatDisplayName, InputFormats = { new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = new string[] { inputFormat } } }, OutputFormat = new FormatDefinition() { Name = CustomCultureNamePBDEF, Parameters = outputFormat == string.Empty ? Array.Empty<string>() : new string[] { outputFormat } }, ErrorText = errorText ?? DefaultErrorText };
            return true;
        }

        /// <summary>
        /// True only for exactly three inputs, en-US, de-DE and pb-SAP-DT in that order, none
        /// carrying parameters; this is the input list of the old date presets.
        /// </summary>
        public static bool IsDefaultDateTimeInputFormat(FormatConverter converter)
        {
            return converter != null && converter.InputFormats != null && converter.InputFormats.Count == 3
                && converter.InputFormats[0].Name == "en-US" && (converter.InputFormats[0].Parameters == null || converter.InputFormats[0].Parameters.Length == 0)
                && converter.InputFormats[1].Name == "de-DE" && (converter.InputFormats[1].Parameters == null || converter.InputFormats[1].Parameters.Length == 0)
                && converter.InputFormats[2].Name == CustomCultureNamePBSAPDT && (converter.InputFormats[2].Parameters == null || converter.InputFormats[2].Parameters.Length == 0);
        }
    }
}
