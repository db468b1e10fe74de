/*
 * Parses number, date/time and time-span text and rewrites it in a configured output format, with
 * a converter's Type choosing which of the three parse-and-format paths Convert runs. Each path
 * tries the InputFormats definitions in list order until one parses the value, then formats the
 * result through OutputFormat; when no definition succeeds, CreateErrorText decides what is
 * returned. Definition names starting with "pb-" go through the converter's own parse and format
 * routines, while any other name is treated as a .NET culture name and resolved by
 * TryCreateSpecificCulture. The static constructor fills three shared preset collections, which
 * TransformToNewConverterIfNeeded uses to map older converters onto CUSTOMDEF ones. ToString and
 * Parse write and read a pipe-separated text form of a converter.
 */
using Obdenix;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Obdenix.Runtime
{
    /// <summary>
    ///     A value converter object that can be used to convert number, date/time and time span formats to another format.
    /// </summary>
    public class FormatConverter
    {
        #region Public Static Members

        /// <summary>
        /// The default converter collection. (always new instance each time)
        /// </summary>
        public static FormatConverterCollection DefaultConverters;

        /// <summary>
        /// The default converter collection (if they do not use CUSTOM format) (always new instance each time)
        /// </summary>
        public static FormatConverterCollection NotDefaultConverters;

        /// <summary>
        /// The version 4.5 default converter collection. (always same instance)
        /// </summary>
        public static FormatConverterCollection OldDefaultConverters;

        public const string CustomFormatDisplayNameShort = "Custom";

        /// <summary>
        /// The custom format name prefix
        /// </summary>
        public const string CustomFormatNamePrefix = "CUSTOM";

        /// <summary>
        /// The definable format name
        /// </summary>
        public const string CustomDefFormatName = CustomFormatNamePrefix + "DEF";

        /// <summary>
        /// The definable format display name
        /// </summary>
        public const string CustomDefFormatDisplayName = "Custom Format";

        /// <summary>
        /// The number custom (old) format name
        /// </summary>
        public const string CustomNumberFormatName = CustomFormatNamePrefix + "NUM";

        /// <summary>
        /// The number custom (old) format display name
        /// </summary>
        public const string CustomNumberFormatDisplayName = "Custom Number Format";

        /// <summary>
        /// The date time custom (old) format name
        /// </summary>
        public const string CustomDateTimeFormatName = CustomFormatNamePrefix + "DT";

        /// <summary>
        /// The date time custom (old) format display name
        /// </summary>
        public const string CustomDateTimeFormatDisplayName = "Custom DateTime Format";

        /// <summary>
        /// The custom input format for date and times in iCore (SAP)
        /// </summary>
        public const string CustomDateTimeInputFormat = "yyyyMMddHHmmss";

        /// <summary>
        /// The custom culture name prefix
        /// </summary>
        public const string CustomCultureNamePrefix = "pb-";

        /// <summary>
        /// The custom culture name (V5 and new format)
        /// </summary>
        public const string CustomCultureNamePBDEF = CustomCultureNamePrefix + "DEF";

        /// <summary>
        /// The custom culture name for input date/times
        /// </summary>
        public const string CustomCultureNamePBSAPDT = CustomCultureNamePrefix + "SAP-DT";

        /// <summary>
        /// The custom culture name for input numbers without any thousand separator
        /// </summary>
        public const string CustomCultureNamePBSAPNUM1 = CustomCultureNamePrefix + "SAP-NUM1";

        /// <summary>
        /// The custom culture name for input numbers with dots as thousand separator and comma as decimal separator
        /// </summary>
        public const string CustomCultureNamePBSAPNUM2 = CustomCultureNamePrefix + "SAP-NUM2";

        /// <summary>
        /// The constant format string for default error in converted
        /// </summary>
        public const string DefaultErrorText = "N/A";

        /// <summary>
        /// The constant value which means an empty string ('#*EMPTY+#')
        /// </summary>
        public const string ErrorTextEmptyID = "#*EMPTY+#";

        /// <summary>
        /// Flags shared by most date parsing in this class: whitespace is accepted before, after
        /// and inside the text, and a value that carries no time zone is taken as local time. The
        /// explicit exact-pattern parse in ConvertDateTime spells out the same flag set inline
        /// rather than using this constant.
        /// </summary>
        public const DateTimeStyles DateTimeStyle = DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal;
        public const TimeSpanStyles TimeSpanStyle = TimeSpanStyles.None;

        #region Static constructor
        
        /// <summary>
        /// Runs once, before first use of the class, and builds three collections one after the
        /// other in the reused local cs. Every preset gets its own FormatConverter and
        /// FormatDefinition objects, so the three collections share no entries even where names
        /// match. The first two collections use only "pb-DEF" definitions; the third uses real
        /// culture names with standard .NET format strings plus the "pb-SAP" parsers.
        /// </summary>
        static FormatConverter()
        {
            // Default converters
            FormatConverterCollection cs = new FormatConverterCollection();

            // Number presets keep their output parameters in the order
            // TryCreateCustomConverterForNumber writes them: multiplier, decimal separator, group
            // separator, decimal digits, prefix, suffix. Here that is multiplier 1, decimal ",",
            // group "." and 0 digits, so 1234.5 is rounded away from zero to 1235 and printed as
            // "1.235".
            cs.Add(new FormatConverter(FormatConverterTypes.Number)
            {
                Name = "NUMBDE0",
                DisplayName = "Number",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "1", ",", ".", "0", "", "" } },
                ErrorText = DefaultErrorText

            });

            // Two decimals: 1234.5 prints as "1.234,50". No preset sets
            // ShowDecimalDigitsForInteger, so it stays false and a whole value such as 1234 drops
            // its decimals and prints as "1.234".
            cs.Add(new FormatConverter(FormatConverterTypes.Number)
            {
                Name = "NUMBDE2",
                DisplayName = "Number with 2 decimals",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "1", ",", ".", "2", "", "" } },
                ErrorText = DefaultErrorText

            });

            // The suffix " €" is appended after the formatted number: 12.5 prints as "12,50 €",
            // while a whole 12 prints as "12 €" because whole values lose their decimals.
            cs.Add(new FormatConverter(FormatConverterTypes.Number)
            {
                Name = "CURRDE2",
                DisplayName = "Currency",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "1", ",", ".", "2", "", " €" } },
                ErrorText = DefaultErrorText

            });

            // Multiplier 100 turns a fraction into a percentage before rounding: 0.256 becomes
            // 25.6, is rounded to 26 and printed as "26 %".
            cs.Add(new FormatConverter(FormatConverterTypes.Number)
            {
                Name = "PERCDE0",
                DisplayName = "Percentage",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "100", ",", ".", "0", "", " %" } },
                ErrorText = DefaultErrorText

            });

            // 0.1234 becomes 12.34 and prints as "12,34 %", but 0.25 becomes the whole value 25
            // after multiplying, so it prints as "25 %" rather than "25,00 %".
            cs.Add(new FormatConverter(FormatConverterTypes.Number)
            {
                Name = "PERCDE2",
                DisplayName = "Percentage with 2 decimals",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "100", ",", ".", "2", "", " %" } },
                ErrorText = DefaultErrorText

            });

            // Date presets carry only the output pattern and no language tag. Their empty input
            // parameter list is handed to FormatDefInputDateTimeInfo.CreateFrom, and what it
            // reports there decides whether ConvertDateTime uses automated detection or an exact
            // pattern.
            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "DATEDE",
                DisplayName = "Date (dd.MM.yyyy)",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "dd.MM.yyyy" } },
                ErrorText = DefaultErrorText

            });

            // The pattern has no 'c', so GetFormatDateTimeCalendarWeek passes it through
            // unchanged, and under .NET rules the '/' characters print as the date separator of
            // the culture resolved from the language tag.
            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "DATEEN",
                DisplayName = "Date (MM/dd/yyyy)",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "MM/dd/yyyy" } },
                ErrorText = DefaultErrorText

            });

            // Under .NET rules the ':' prints as the time separator of the resolved culture, just
            // as '.' here is a literal character.
            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "DATETIMEDE",
                DisplayName = "Date & Time (dd.MM.yyyy HH:mm)",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "dd.MM.yyyy HH:mm" } },
                ErrorText = DefaultErrorText

            });

            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "DATETIMEEN",
                DisplayName = "Date & Time (MM/dd/yyyy HH:mm)",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "MM/dd/yyyy HH:mm" } },
                ErrorText = DefaultErrorText

            });

            // A bare "cc" pattern is caught by TryConvertCustomCultureDateTime and printed as the
            // two-digit week number alone, for example "07", using the week rule of the resolved
            // culture.
            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "CALWEEK",
                DisplayName = "Calendar week (cc)",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "cc" } },
                ErrorText = DefaultErrorText

            });

            // TIMEC3 is also the name of an old default, so an old TIMEC3 converter is mapped to
            // this entry by TransformToNewConverterIfNeeded.
            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "TIMEC3",
                DisplayName = "Time (HH:mm)",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "HH:mm" } },
                ErrorText = DefaultErrorText

            });

            // The "xh" input parameter makes ConvertTimeSpan read the text as a number of hours:
            // "1.5" becomes 1:30 and prints as "01:30 hours". The hh specifier shows only the hour
            // component, so 25.5 hours prints as "01:30 hours", the whole day being dropped.
            cs.Add(new FormatConverter(FormatConverterTypes.TimeSpan)
            {
                Name = "TIMESPANH",
                DisplayName = "Timespan (hh:mm hours)",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "xh" } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { @"hh':'mm' hours'" } },
                ErrorText = DefaultErrorText

            });

            // "xm" reads minutes: "2.5" becomes two and a half minutes and prints as "02:30
            // minutes"; the hour component is not shown by this pattern.
            cs.Add(new FormatConverter(FormatConverterTypes.TimeSpan)
            {
                Name = "TIMESPANM",
                DisplayName = "Timespan (mm:ss minutes)",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "xm" } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { @"mm':'ss' minutes'" } },
                ErrorText = DefaultErrorText

            });

            // "xd" reads days: "1.5" becomes one day and twelve hours and prints as "01 days 12
            // hours".
            cs.Add(new FormatConverter(FormatConverterTypes.TimeSpan)
            {
                Name = "TIMESPAND",
                DisplayName = "Timespan (dd days hh hours)",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "xd" } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { @"dd' days 'hh' hours'" } },
                ErrorText = DefaultErrorText
            });

            // These instances stay in the static collection for the life of the process, and
            // TransformToNewConverterIfNeeded can return an entry from it.
            FormatConverter.DefaultConverters = cs;

            //Not default converters (if they do not use CUSTOM format)
            cs = new FormatConverterCollection();

            // The separators are swapped against NUMBDE0: decimal "." and group ",", so 1234.5
            // prints as "1,235".
            cs.Add(new FormatConverter(FormatConverterTypes.Number)
            {
                Name = "NUMBEN0",
                DisplayName = "Number",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "1", ".", ",", "0", "", "" } },
                ErrorText = DefaultErrorText

            });

            // Same swap with two decimals: 1234.5 prints as "1,234.50", and a whole 1234 prints as
            // "1,234".
            cs.Add(new FormatConverter(FormatConverterTypes.Number)
            {
                Name = "NUMBEN2",
                DisplayName = "Number",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "1", ".", ",", "2", "", "" } },
                ErrorText = DefaultErrorText

            });

            // German separators with no decimals and a " €" suffix: 12.5 is rounded away from zero
            // to 13 and printed as "13 €".
            cs.Add(new FormatConverter(FormatConverterTypes.Number)
            {
                Name = "CURRDE0",
                DisplayName = "Number",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "1", ",", ".", "0", "", " €" } },
                ErrorText = DefaultErrorText

            });

            // The fifth parameter is the prefix, so "$" comes before the number: 1234 prints as
            // "$1,234".
            cs.Add(new FormatConverter(FormatConverterTypes.Number)
            {
                Name = "CURREN0",
                DisplayName = "Number",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "1", ".", ",", "0", "$", "" } },
                ErrorText = DefaultErrorText

            });

            // 1234.5 prints as "$1,234.50"; the prefix sits in front of any positive or negative
            // prefix text.
            cs.Add(new FormatConverter(FormatConverterTypes.Number)
            {
                Name = "CURREN2",
                DisplayName = "Currency with 2 decimals (EN)",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "1", ".", ",", "2", "$", "" } },
                ErrorText = DefaultErrorText

            });

            // Percentage with "." as decimal separator: 0.256 prints as "26 %".
            cs.Add(new FormatConverter(FormatConverterTypes.Number)
            {
                Name = "PERCEN0",
                DisplayName = "Percentage (EN)",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "100", ".", ",", "0", "", " %" } },
                ErrorText = DefaultErrorText

            });

            // 0.1234 prints as "12.34 %"; a value that becomes whole after multiplying by 100
            // drops its decimals.
            cs.Add(new FormatConverter(FormatConverterTypes.Number)
            {
                Name = "PERCEN2",
                DisplayName = "Percentage with 2 decimals (EN)",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "100", ".", ",", "2", "", " %" } },
                ErrorText = DefaultErrorText

            });

            // The compact date patterns below put no separators between fields, so the output
            // culture only affects how digits are written.
            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "DATEC1",
                DisplayName = "Date (yyyyMMdd)",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "yyyyMMdd" } },
                ErrorText = DefaultErrorText

            });

            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "DATEC2",
                DisplayName = "Date (yyyy-MM-dd)",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "yyyy-MM-dd" } },
                ErrorText = DefaultErrorText

            });

            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "DATETIMEC1",
                DisplayName = "DateTime (yyyyMMddHHmm)",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "yyyyMMddHHmm" } },
                ErrorText = DefaultErrorText

            });

            // Reuses CustomDateTimeInputFormat as the output pattern, so a change to that constant
            // changes this preset as well.
            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "DATETIMEC2",
                DisplayName = "Date (yyyyMMddHHmmss)",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { CustomDateTimeInputFormat } },
                ErrorText = DefaultErrorText

            });

            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "DATETIMEC3",
                DisplayName = "Date (yyyy-MM-dd HH:mm:ss)",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "yyyy-MM-dd HH:mm:ss" } },
                ErrorText = DefaultErrorText

            });

            // Time-only presets format the time part of a DateTime; the date part is ignored.
            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "TIMEC1",
                DisplayName = "Time (HHmm)",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "HHmm" } },
                ErrorText = DefaultErrorText

            });

            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "TIMEC2",
                DisplayName = "Time (HHmmss)",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "HHmmss" } },
                ErrorText = DefaultErrorText

            });

            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "TIMEC4",
                DisplayName = "Time (HH:mm:ss)",
                InputFormats =
                {
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } }
                },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "HH:mm:ss" } },
                ErrorText = DefaultErrorText

            });

            // Published once; from here on the local cs is refilled with the old-style presets.
            FormatConverter.NotDefaultConverters = cs;


            //old default converters
            cs = new FormatConverterCollection();

            // Old presets try en-US first, then de-DE, then the pb-SAP-NUM1 parser. Because en-US
            // is first and NumberStyles.Any allows group separators, "1,5" is read as 15 rather
            // than 1.5. Output goes through the ordinary culture path: "N0" under de-DE, with
            // 1234.5 rounded to 1235 and printed as "1.235".
            cs.Add(new FormatConverter(FormatConverterTypes.Number)
            {
                Name = "NUMBDE0",
                DisplayName = "Number with 0 decimals (DE)",
                InputFormats =
                {
                    new FormatDefinition { Name = "en-US" },
                    new FormatDefinition { Name = "de-DE" },
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBSAPNUM1 }
                },
                OutputFormat = new FormatDefinition { Name = "de-DE", Parameters = new string[] { "N0" } },
                ErrorText = DefaultErrorText

            });

            cs.Add(new FormatConverter(FormatConverterTypes.Number)
            {
                Name = "NUMBDE2",
                DisplayName = "Number with 2 decimals (DE)",
                InputFormats =
                {
                    new FormatDefinition { Name = "en-US" },
                    new FormatDefinition { Name = "de-DE" },
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBSAPNUM1 }
                },
                OutputFormat = new FormatDefinition { Name = "de-DE", Parameters = new string[] { "N2" } },
                ErrorText = DefaultErrorText

            });

            cs.Add(new FormatConverter(FormatConverterTypes.Number)
            {
                Name = "NUMBEN0",
                DisplayName = "Number with 0 decimals (EN)",
                InputFormats =
                {
                    new FormatDefinition { Name = "en-US" },
                    new FormatDefinition { Name = "de-DE" },
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBSAPNUM1 }
                },
                OutputFormat = new FormatDefinition { Name = "en-US", Parameters = new string[] { "N0" } },
                ErrorText = DefaultErrorText

            });

            cs.Add(new FormatConverter(FormatConverterTypes.Number)
            {
                Name = "NUMBEN2",
                DisplayName = "Number with 2 decimals (EN)",
                InputFormats =
                {
                    new FormatDefinition { Name = "en-US" },
                    new FormatDefinition { Name = "de-DE" },
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBSAPNUM1 }
                },
                OutputFormat = new FormatDefinition { Name = "en-US", Parameters = new string[] { "N2" } },
                ErrorText = DefaultErrorText

            });

            // "C0" takes its currency symbol and layout from the de-DE culture, and
            // DecimalDigitsOf returns 0 for it, so the value is rounded to whole units before
            // formatting.
            cs.Add(new FormatConverter(FormatConverterTypes.Number)
            {
                Name = "CURRDE0",
                DisplayName = "Currency with 0 decimals (DE)",
                InputFormats =
                {
                    new FormatDefinition { Name = "en-US" },
                    new FormatDefinition { Name = "de-DE" },
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBSAPNUM1 }
                },
                OutputFormat = new FormatDefinition { Name = "de-DE", Parameters = new string[] { "C0" } },
                ErrorText = DefaultErrorText

            });

            cs.Add(new FormatConverter(FormatConverterTypes.Number)
            {
                Name = "CURRDE2",
                DisplayName = "Currency with 2 decimals (DE)",
                InputFormats =
                {
                    new FormatDefinition { Name = "en-US" },
                    new FormatDefinition { Name = "de-DE" },
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBSAPNUM1 }
                },
                OutputFormat = new FormatDefinition { Name = "de-DE", Parameters = new string[] { "C2" } },
                ErrorText = DefaultErrorText

            });

            cs.Add(new FormatConverter(FormatConverterTypes.Number)
            {
                Name = "CURREN0",
                DisplayName = "Currency with 0 decimals (EN)",
                InputFormats =
                {
                    new FormatDefinition { Name = "en-US" },
                    new FormatDefinition { Name = "de-DE" },
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBSAPNUM1 }
                },
                OutputFormat = new FormatDefinition { Name = "en-US", Parameters = new string[] { "C0" } },
                ErrorText = DefaultErrorText

            });

            cs.Add(new FormatConverter(FormatConverterTypes.Number)
            {
                Name = "CURREN2",
                DisplayName = "Currency with 2 decimals (EN)",
                InputFormats =
                {
                    new FormatDefinition { Name = "en-US" },
                    new FormatDefinition { Name = "de-DE" },
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBSAPNUM1 }
                },
                OutputFormat = new FormatDefinition { Name = "en-US", Parameters = new string[] { "C2" } },
                ErrorText = DefaultErrorText

            });

            // For "P0" DecimalDigitsOf returns 0 + 2, so 0.12345 is first rounded to 0.12 and then
            // formatted by .NET as the percentage 12 in de-DE layout.
            cs.Add(new FormatConverter(FormatConverterTypes.Number)
            {
                Name = "PERCDE0",
                DisplayName = "Percentage with 0 decimals (DE)",
                InputFormats =
                {
                    new FormatDefinition { Name = "en-US" },
                    new FormatDefinition { Name = "de-DE" },
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBSAPNUM1 }
                },
                OutputFormat = new FormatDefinition { Name = "de-DE", Parameters = new string[] { "P0" } },
                ErrorText = DefaultErrorText

            });

            cs.Add(new FormatConverter(FormatConverterTypes.Number)
            {
                Name = "PERCDE2",
                DisplayName = "Percentage with 2 decimals (DE)",
                InputFormats =
                {
                    new FormatDefinition { Name = "en-US" },
                    new FormatDefinition { Name = "de-DE" },
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBSAPNUM1 }
                },
                OutputFormat = new FormatDefinition { Name = "de-DE", Parameters = new string[] { "P2" } },
                ErrorText = DefaultErrorText

            });

            cs.Add(new FormatConverter(FormatConverterTypes.Number)
            {
                Name = "PERCEN0",
                DisplayName = "Percentage with 0 decimals (EN)",
                InputFormats =
                {
                    new FormatDefinition { Name = "en-US" },
                    new FormatDefinition { Name = "de-DE" },
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBSAPNUM1 }
                },
                OutputFormat = new FormatDefinition { Name = "en-US", Parameters = new string[] { "P0" } },
                ErrorText = DefaultErrorText

            });

            cs.Add(new FormatConverter(FormatConverterTypes.Number)
            {
                Name = "PERCEN2",
                DisplayName = "Percentage with 2 decimals (EN)",
                InputFormats =
                {
                    new FormatDefinition { Name = "en-US" },
                    new FormatDefinition { Name = "de-DE" },
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBSAPNUM1 }
                },
                OutputFormat = new FormatDefinition { Name = "en-US", Parameters = new string[] { "P2" } },
                ErrorText = DefaultErrorText

            });

            // These date definitions have no parameters, so ConvertDateTime tries each culture
            // name as an exact pattern, then a loose parse in that culture, then month and day
            // names, and reaches the pb-SAP-DT parser only when both cultures fail.
            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "DATEEN",
                DisplayName = "Date (EN)",
                InputFormats =
                {
                    new FormatDefinition { Name = "en-US" },
                    new FormatDefinition { Name = "de-DE" },
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBSAPDT }
                },
                OutputFormat = new FormatDefinition { Name = "en-US", Parameters = new string[] { "MM/dd/yyyy" } },
                ErrorText = DefaultErrorText

            });

            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "DATETIMEEN",
                DisplayName = "DateTime (EN)",
                InputFormats =
                {
                    new FormatDefinition { Name = "en-US" },
                    new FormatDefinition { Name = "de-DE" },
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBSAPDT }
                },
                OutputFormat = new FormatDefinition { Name = "en-US", Parameters = new string[] { "MM/dd/yyyy HH:mm" } },
                ErrorText = DefaultErrorText

            });

            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "DATEDE",
                DisplayName = "Date (DE)",
                InputFormats =
                {
                    new FormatDefinition { Name = "en-US" },
                    new FormatDefinition { Name = "de-DE" },
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBSAPDT }
                },
                OutputFormat = new FormatDefinition { Name = "de-DE", Parameters = new string[] { "dd.MM.yyyy" } },
                ErrorText = DefaultErrorText

            });

            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "DATETIMEDE",
                DisplayName = "DateTime (DE)",
                InputFormats =
                {
                    new FormatDefinition { Name = "en-US" },
                    new FormatDefinition { Name = "de-DE" },
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBSAPDT }
                },
                OutputFormat = new FormatDefinition { Name = "de-DE", Parameters = new string[] { "dd.MM.yyyy HH:mm" } },
                ErrorText = DefaultErrorText

            });

            // An 8-digit compact value that neither culture parses ends at pb-SAP-DT, where it
            // matches yyyyMMdd and is printed again with the en-US culture.
            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "DATEC1",
                DisplayName = "Date (yyyyMMdd)",
                InputFormats =
                {
                    new FormatDefinition { Name = "en-US" },
                    new FormatDefinition { Name = "de-DE" },
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBSAPDT }
                },
                OutputFormat = new FormatDefinition { Name = "en-US", Parameters = new string[] { "yyyyMMdd" } },
                ErrorText = DefaultErrorText

            });

            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "DATEC2",
                DisplayName = "Date (yyyy-MM-dd)",
                InputFormats =
                {
                    new FormatDefinition { Name = "en-US" },
                    new FormatDefinition { Name = "de-DE" },
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBSAPDT }
                },
                OutputFormat = new FormatDefinition { Name = "en-US", Parameters = new string[] { "yyyy-MM-dd" } },
                ErrorText = DefaultErrorText

            });

            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "DATETIMEC1",
                DisplayName = "DateTime (yyyyMMddHHmm)",
                InputFormats =
                {
                    new FormatDefinition { Name = "en-US" },
                    new FormatDefinition { Name = "de-DE" },
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBSAPDT }
                },
                OutputFormat = new FormatDefinition { Name = "en-US", Parameters = new string[] { "yyyyMMddHHmm" } },
                ErrorText = DefaultErrorText

            });

            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "DATETIMEC2",
                DisplayName = "Date (yyyyMMddHHmmss)",
                InputFormats =
                {
                    new FormatDefinition { Name = "en-US" },
                    new FormatDefinition { Name = "de-DE" },
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBSAPDT }
                },
                OutputFormat = new FormatDefinition { Name = "en-US", Parameters = new string[] { FormatConverter.CustomDateTimeInputFormat } },
                ErrorText = DefaultErrorText

            });

            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "DATETIMEC3",
                DisplayName = "Date (yyyy-MM-dd HH:mm:ss)",
                InputFormats =
                {
                    new FormatDefinition { Name = "en-US" },
                    new FormatDefinition { Name = "de-DE" },
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBSAPDT }
                },
                OutputFormat = new FormatDefinition { Name = "en-US", Parameters = new string[] { "yyyy-MM-dd HH:mm:ss" } },
                ErrorText = DefaultErrorText

            });

            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "TIMEC1",
                DisplayName = "Time (HHmm)",
                InputFormats =
                {
                    new FormatDefinition { Name = "en-US" },
                    new FormatDefinition { Name = "de-DE" },
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBSAPDT }
                },
                OutputFormat = new FormatDefinition { Name = "en-US", Parameters = new string[] { "HHmm" } },
                ErrorText = DefaultErrorText

            });

            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "TIMEC2",
                DisplayName = "Time (HHmmss)",
                InputFormats =
                {
                    new FormatDefinition { Name = "en-US" },
                    new FormatDefinition { Name = "de-DE" },
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBSAPDT }
                },
                OutputFormat = new FormatDefinition { Name = "en-US", Parameters = new string[] { "HHmmss" } },
                ErrorText = DefaultErrorText

            });

            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "TIMEC3",
                DisplayName = "Time (HH:mm)",
                InputFormats =
                {
                    new FormatDefinition { Name = "en-US" },
                    new FormatDefinition { Name = "de-DE" },
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBSAPDT }
                },
                OutputFormat = new FormatDefinition { Name = "en-US", Parameters = new string[] { "HH:mm" } },
                ErrorText = DefaultErrorText

            });

            cs.Add(new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = "TIMEC4",
                DisplayName = "Time (HH:mm:ss)",
                InputFormats =
                {
                    new FormatDefinition { Name = "en-US" },
                    new FormatDefinition { Name = "de-DE" },
                    new FormatDefinition { Name = FormatConverter.CustomCultureNamePBSAPDT }
                },
                OutputFormat = new FormatDefinition { Name = "en-US", Parameters = new string[] { "HH:mm:ss" } },
                ErrorText = DefaultErrorText

            });

            // The old set uses the same preset names as the two new sets;
            // TransformToNewConverterIfNeeded checks a converter's name against it to decide
            // whether to map it.
            FormatConverter.OldDefaultConverters = cs;
        }
        #endregion

        #endregion

        #region Public Members

        /// <summary>
        /// Creates a new converter of the passed type.
        /// </summary>
        /// <param name="type">The value convert type.</param>
        public FormatConverter(FormatConverterTypes type)
        {
            // A new converter starts out named CUSTOMDEF, so IsCustom is true until Name is
            // changed. InputFormats starts as an empty collection, which lets the preset
            // initializers above Add to it; OutputFormat stays null until set.
            this.Name = CustomDefFormatName;
            this.Type = type;
            this.InputFormats = new FormatDefinitionCollection();
        }

        /// <summary>
        /// The value convert type of this object.
        /// </summary>
        public FormatConverterTypes Type
        {
            get;
            set;
        }

        /// <summary>
        /// The name of this converter.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Backing store for DisplayName. It is null until set, or until GetDisplayName computes a
        /// name from Name and caches it here.
        /// </summary>
        private string _displayName;
        /// <summary>
        /// The display name of this converter.
        /// </summary>
        public string DisplayName
        {
            get
            {
                // The getter can write _displayName, so the first read of a converter without a
                // set display name fixes its value from the current Name and Type.
                return GetDisplayName();
            }
            set
            {
                _displayName = value;
            }
        }

        /// <summary>
        /// The input formats collection for this converter object.
        /// </summary>
        public FormatDefinitionCollection InputFormats
        {
            get;
            set;
        }

        /// <summary>
        /// The output format to be used for this converter object.
        /// </summary>
        public FormatDefinition OutputFormat
        {
            get;
            set;
        }

        /// <summary>
        /// An error description string to be used with this converter object,
        /// if conversion fails.
        /// </summary>
        public string ErrorText
        {
            get;
            set;
        }

        /// <summary>
        ///  '0' is to hide, '1' is to show
        /// </summary>
        public bool ShowDecimalDigitsForInteger
        {
            get;
            set;
        }

        /// <summary>
        /// For custom usage. In Obdenix, it is already converted and changed to Name.
        /// </summary>
        public string Tag
        {
            get;
            set;
        }

        /// <summary>
        /// True only when there are no input definitions and no output definition; a converter with
        /// just an ErrorText still counts as empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return (InputFormats == null || InputFormats.Count == 0) && OutputFormat == null;
            }
        }

        /// <summary>
        /// Any Name starting with "CUSTOM" in any letter case counts, which covers CUSTOMDEF,
        /// CUSTOMNUM and CUSTOMDT; a null Name gives false.
        /// </summary>
        public bool IsCustom
        {
            get
            {
                return this.Name?.StartsWith(CustomFormatNamePrefix, StringComparison.OrdinalIgnoreCase) ?? false;
            }
        }

        /// <summary>
        /// Converts the passed string to output format. Returns an error string, if an error occurs.
        /// </summary>
        /// <param name="value">The value to be converted.</param>
        /// <returns>The converted value.</returns>
        public string Convert(string value)
        {
            // Each branch parses the text with the input definitions and then formats the result;
            // a Type outside the three cases returns the text unchanged.
            switch (this.Type)
            {
                case FormatConverterTypes.Number:
                    return this.ConvertNumber(value);
                case FormatConverterTypes.DateTime:
                    return this.ConvertDateTime(value);
                case FormatConverterTypes.TimeSpan:
                    return this.ConvertTimeSpan(value);
            }
            // Reached only for a Type value none of the cases match; no parsing or error text is
            // applied.
            return value;
        }

        /// <summary>
        /// Converts the passed number to output format.
        /// </summary>
        /// <param name="value">The value to be converted.</param>
        /// <returns>The converted value.</returns>
        public string Convert(double value)
        {
            // The typed overloads skip parsing and go straight to output formatting; calling one
            // that does not match Type throws NotSupportedException instead of falling back.
            if (this.Type == FormatConverterTypes.Number)
                return this.ConvertNumber(value);
            throw new NotSupportedException();
        }

        /// <summary>
        /// Converts the passed datetime to output format.
        /// </summary>
        /// <param name="value">The value to be converted.</param>
        /// <returns>The converted value.</returns>
        public string Convert(DateTime value)
        {
            if (this.Type == FormatConverterTypes.DateTime)
                return this.ConvertDateTime(value);
            throw new NotSupportedException();
        }

        /// <summary>
        /// Converts the passed timespan to output format.
        /// </summary>
        /// <param name="value">The value to be converted.</param>
        /// <returns>The converted value.</returns>
        public string Convert(TimeSpan value)
        {
            if (this.Type == FormatConverterTypes.TimeSpan)
                return this.ConvertTimeSpan(value);
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns a string that represents the object.
        /// </summary>
        /// <returns>A string representation of the object.</returns>
        public override string ToString()
        {
            // Includes the name; ToString(false) leaves the name part empty but keeps its
            // separators.
            return this.ToString(true);
        }

        /// <summary>
        /// Returns a string that represents the object. And decides if the name should be included in the string or not.
        /// </summary>
        /// <returns>A string representation of the object.</returns>
        public virtual string ToString(bool withName)
        {
            // Writes the layout type|name|inputs|output|error|flag, with |tag added only when Tag
            // is set. Parse reads the same positions, so adding or reordering parts here has to be
            // matched there. Inputs and output are written through their own ToString methods.
            StringBuilder sb = new StringBuilder();
            if (this.Type == FormatConverterTypes.Number)
            {
                sb.Append("N");
            }
            else if (this.Type == FormatConverterTypes.DateTime)
            {
                sb.Append("D");
            }
            else if (this.Type == FormatConverterTypes.TimeSpan)
            {
                sb.Append("T");
            }
            else
            {
                // Serializing a converter whose Type is outside the three known values throws
                // rather than writing an unreadable type letter.
                throw new NotImplementedException();
            }

            sb.Append("|");
            if (withName)
            {
                if (this.Name != null)
                {
                    sb.Append(this.Name);
                }
            }

            // A null Name, InputFormats, OutputFormat or ErrorText leaves its part empty, but the
            // separators are still written, so part positions stay fixed.
            sb.Append("|");
            if (this.InputFormats != null)
            {
                sb.Append(this.InputFormats);
            }

            sb.Append("|");
            if (this.OutputFormat != null)
            {
                sb.Append(this.OutputFormat);
            }

            sb.Append("|");
            if (this.ErrorText != null)
            {
                sb.Append(this.ErrorText);
            }

            // The flag is always written as "1" or "0" at position 5, which is how Parse tells it
            // apart from a Tag stored there.
            sb.Append($"|{(this.ShowDecimalDigitsForInteger ? "1" : "0")}");

            // Tag is optional, so the serialized text has six parts, or seven when a Tag is set.
            if (this.Tag.IsNotNullOrEmpty())
            {
                sb.Append("|");
                sb.Append(this.Tag);
            }

            return sb.ToString();
        }

        #endregion

        #region Conversion methods

        /// <summary>
        /// Tries each input definition in list order and keeps the first successful parse. "pb-"
        /// definitions go through TryParseCustomCultureNumber; any other name is resolved to a
        /// culture and parsed with NumberStyles.Any, which accepts currency symbols, group
        /// separators, exponents and parentheses.
        /// </summary>
        private string ConvertNumber(string value)
        {
            double result = 0.0;
            bool ok = false;
            if (this.InputFormats != null && this.InputFormats.Count > 0)
            {
                foreach (FormatDefinition culture in this.InputFormats)
                {
                    // The "pb-" test ignores letter case, and a definition with a null Name falls
                    // through to the culture branch, where it resolves to the invariant culture.
                    if (culture.Name?.StartsWith(CustomCultureNamePrefix, StringComparison.OrdinalIgnoreCase) ?? false)
                    {
                        if (this.TryParseCustomCultureNumber(value, culture, out object outResult))
                        {
                            if (outResult is double)
                            {
                                result = (double)outResult;
                                ok = true;
                                break;
                            }
                            else //a string result is returned as it is
                            {
                                // A parse result that is not a double is returned directly as the
                                // output text, skipping OutputFormat.
                                return outResult as string;
                            }
                        }
                    }
                    else
                    {
                        // Unknown culture names resolve to the invariant culture instead of
                        // throwing, so such a definition still parses with "." as decimal
                        // separator.
                        var ci = FormatConverter.TryCreateSpecificCulture(culture.Name);
                        if (double.TryParse(value, NumberStyles.Any, ci, out result))
                        {
                            ok = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                // With no input definitions the invariant culture is used: "1,234.5" parses as
                // 1234.5.
                if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                {
                    ok = true;
                }
                else
                {
                    return CreateErrorText(value);
                }
            }
            // Every definition failed, so the original text goes to CreateErrorText.
            if (!ok)
            {
                return CreateErrorText(value);
            }
            // The parsed double is formatted by the same routine that Convert(double) uses.
            return this.ConvertNumber(result);
        }

        /// <summary>
        /// A "pb-" output name uses the custom formatter. Any other name is a culture, with
        /// Parameters[0] as a .NET numeric format pattern. The value is rounded with ties away from
        /// zero to the number of decimals the pattern shows, so "N0" prints 2.5 as "3" and not as
        /// the even neighbour.
        /// </summary>
        private string ConvertNumber(double value)
        {
            if (this.OutputFormat == null)
            {
                // Without an output definition the value prints with the current thread culture's
                // default formatting.
                return value.ToString();
            }
            if (this.OutputFormat.Name?.StartsWith(CustomCultureNamePrefix, StringComparison.OrdinalIgnoreCase) ?? false)
            {
                if (this.TryConvertCustomCultureNumber(value, this.OutputFormat, out string outResult))
                {
                    return outResult;
                }
                // The error text is built from the double value, so with an empty ErrorText the
                // number is echoed in current-culture form.
                return CreateErrorText(value);
            }
            var ci = FormatConverter.TryCreateSpecificCulture(this.OutputFormat.Name);
            if (this.OutputFormat.Parameters != null && this.OutputFormat.Parameters.Length > 0)
            {
                if (!this.OutputFormat.Parameters[0].IsNullOrEmpty())
                {
                    var pattern = this.OutputFormat.Parameters[0];
                    return RoundCommercially(value, DecimalDigitsOf(pattern, ci)).ToString(pattern, ci);
                }
            }
            // No pattern: the resolved culture's default number formatting is used, with no
            // rounding step.
            return value.ToString(ci);
        }

        /// <summary>
        /// Rounds in the classic commercial way (ties away from zero: 2.5 => 3, -2.5 => -3),
        /// instead of the default banker's rounding. Values that are NaN or infinite,
        /// and decimal counts outside 0..15, are left untouched.
        /// </summary>
        private static double RoundCommercially(double value, int decimals)
        {
            // Math.Round accepts only 0 to 15 digits and throws outside that range; the -1 that
            // DecimalDigitsOf returns for an empty pattern also lands here and leaves the value
            // untouched.
            if (decimals < 0 || decimals > 15 || double.IsNaN(value) || double.IsInfinity(value))
                return value;
            return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Returns the number of decimal places a numeric format pattern shows,
        /// or -1 for an empty pattern.
        /// </summary>
        private static int DecimalDigitsOf(string pattern, CultureInfo culture)
        {
            // -1 tells RoundCommercially to skip rounding.
            if (pattern.IsNullOrEmpty()) return -1;

            var p = pattern.Trim();

            // Percent scales the value by 100 before formatting, so a pattern
            // like "p3" or "P2" shows (p + 2) decimal places, not p.
            var percentBonus = Char.ToUpperInvariant(p[0]) == 'P' ? 2 : 0;

            // A bare standard specifier uses the culture's default digit counts: invariant "N"
            // gives 2, invariant "P" gives 2 + 2 = 4 because the value is scaled by 100 before
            // display.
            if (p.Length == 1 &&
                (Char.ToUpperInvariant(p[0]) == 'N' || Char.ToUpperInvariant(p[0]) == 'F' ||
                 Char.ToUpperInvariant(p[0]) == 'P' || Char.ToUpperInvariant(p[0]) == 'C'))
            {
                // A null culture falls back to the invariant culture's number settings.
                var nf = culture?.NumberFormat ?? CultureInfo.InvariantCulture.NumberFormat;
                return Char.ToUpperInvariant(p[0]) == 'C' ? nf.CurrencyDecimalDigits
                     : Char.ToUpperInvariant(p[0]) == 'P' ? nf.PercentDecimalDigits + percentBonus
                     : nf.NumberDecimalDigits;
            }
            // A standard specifier with an explicit precision: "N3" gives 3 and "P1" gives 1 + 2 =
            // 3. If the rest does not parse as an integer, the pattern is handled as a custom one
            // below.
            if ((Char.ToUpperInvariant(p[0]) == 'N' || Char.ToUpperInvariant(p[0]) == 'F' ||
                 Char.ToUpperInvariant(p[0]) == 'P' || Char.ToUpperInvariant(p[0]) == 'C') &&
                Int32.TryParse(p.Substring(1), NumberStyles.Integer, CultureInfo.InvariantCulture, out var standardPrecision))
            {
                return standardPrecision + percentBonus;
            }

            // Custom patterns count the 0 and # placeholders right after the first '.'. Without a
            // '.', the result is 0, or 2 when the pattern contains '%'.
            var dotIndex = p.IndexOf('.');
            if (dotIndex < 0) return p.IndexOf('%') < 0 ? 0 : 2;

            var decimals = 0;
            // Counting stops at the first other character, so "#,##0.00 €" gives 2 and "0.0#"
            // gives 2.
            for (var i = dotIndex + 1; i < p.Length && (p[i] == '0' || p[i] == '#'); i++)
                decimals++;
            // A '%' in a custom pattern also multiplies by 100, so "0.0%" gives 1 + 2 = 3.
            return decimals + (p.IndexOf('%') >= 0 ? 2 : 0);
        }

        /// <summary>
        /// Tries each input definition in list order until one yields a DateTime, then formats it
        /// with ConvertDateTime(DateTime). Culture definitions go through several stages in turn,
        /// and "pb-" definitions go through TryParseCustomCultureDateTime, which can also return
        /// plain text for special values.
        /// </summary>
        private string ConvertDateTime(string value)
        {
            DateTime result = new DateTime();
            bool ok = false;
            if (this.InputFormats != null && this.InputFormats.Count > 0)
            {
                // When the first definition is "pb-DEF" and its parameters ask for automated
                // detection, the converter's own list is replaced for this call by the same en-US,
                // de-DE, pb-SAP-DT sequence the old date presets use; InputFormats itself is not
                // changed.
                FormatDefinitionCollection inputFormatCollection = null;
                // With automated detection, the default input cultures are used instead
                if (this.Type == FormatConverterTypes.DateTime &&
                    this.InputFormats[0].Name.Equals(CustomCultureNamePBDEF, StringComparison.OrdinalIgnoreCase) &&
                    FormatDefInputDateTimeInfo.CreateFrom(this.InputFormats[0].Parameters).IsAutomatedDetectionDefined)
                {
                    inputFormatCollection = new FormatDefinitionCollection
                    {
                        new FormatDefinition { Name = "en-US" },
                        new FormatDefinition { Name = "de-DE" },
                        new FormatDefinition { Name = CustomCultureNamePBSAPDT }
                    };
                }
                // Without automated detection the converter's own definitions are used as they
                // are.
                inputFormatCollection ??= this.InputFormats;
                foreach (FormatDefinition format in inputFormatCollection)
                {
                    // "pb-" definitions are matched case-insensitively; a pb-SAP-DT value of all
                    // zeros comes back as an empty string and is returned at once.
                    if (format.Name?.StartsWith(CustomCultureNamePrefix, StringComparison.OrdinalIgnoreCase) ?? false)
                    {
                        if (this.TryParseCustomCultureDateTime(value, format, out object outResult))
                        {
                            if (outResult is DateTime)
                            {
                                result = (DateTime)outResult;
                                ok = true;
                                break;
                            }
                            else //a string result is returned as it is
                            {
                                return outResult as string;
                            }
                        }
                    }
                    else
                    {
                        // Culture names that do not resolve become the invariant culture, so a
                        // definition named like a pattern still gets a usable culture.
                        var ci = FormatConverter.TryCreateSpecificCulture(format.Name);
                        // The definition's Name is used here as an exact pattern, so a definition
                        // named "yyyyMMdd" matches at this step.
                        if (DateTime.TryParseExact(value, format.Name, ci, FormatConverter.DateTimeStyle, out result))
                        {
                            ok = true;
                            break;
                        }
                        else if (format.Parameters != null && format.Parameters.Length > 0)
                        {
                            // Blank parameters are dropped, so a parameter list that holds only
                            // blanks counts as having no patterns.
                            List<string> parameters = new List<string>();
                            for (int i = 0; i < format.Parameters.Length; i++)
                            {
                                var parameter = format.Parameters[i];
                                if (parameter.IsNotNullOrWhiteSpace())
                                {
                                    parameters.Add(parameter);
                                }
                            }
                            if (parameters.Count > 0)
                            {
                                // All remaining parameters are tried together as exact patterns,
                                // and the first one that matches wins.
                                if (DateTime.TryParseExact(value, parameters.ToArray(), ci, DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal, out result))
                                {
                                    ok = true;
                                    break;
                                }
                                else if (this.TryParseSpecialInputFormatDateTime(value, ci, parameters[0], out result))
                                {
                                    // The day-name fallback receives only the first parameter, and
                                    // it is used only when that parameter is "ddd" or "dddd".
                                    ok = true;
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            // A definition that has parameters never reaches the loose culture
                            // parse below; a failure moves straight on to the next definition.
                            continue;
                        }
                        // A definition without parameters gets a loose culture parse, so "3/15"
                        // style text is read with that culture's field order.
                        if (DateTime.TryParse(value, ci, FormatConverter.DateTimeStyle, out result))
                        {
                            ok = true;
                            break;
                        }
                        // As a last attempt for this definition, month names and then weekday
                        // names in the culture are tried.
                        if (this.TryParseSpecialInputFormatDateTime(value, ci, null, out result))
                        {
                            ok = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                // With no input definitions the invariant culture is used in a single loose parse,
                // with no name fallback.
                if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, FormatConverter.DateTimeStyle, out result))
                {
                    return CreateErrorText(value);
                }
                else
                {
                    ok = true;
                }
            }
            if (!ok)
            {
                return CreateErrorText(value);
            }
            return this.ConvertDateTime(result);
        }

        /// <summary>
        /// A "pb-" output goes through TryConvertCustomCultureDateTime, and a name it does not
        /// handle produces the error text. Any other name is a culture, with Parameters[0] as a
        /// .NET date pattern.
        /// </summary>
        private string ConvertDateTime(DateTime value)
        {
            if (this.OutputFormat == null)
            {
                // With no output definition the current thread culture's default date and time
                // form is used.
                return value.ToString();
            }
            if (this.OutputFormat.Name?.StartsWith(CustomCultureNamePrefix, StringComparison.OrdinalIgnoreCase) ?? false)
            {
                if (this.TryConvertCustomCultureDateTime(value, this.OutputFormat, out string outResult))
                {
                    return outResult;
                }
                // Here the error text is built from the DateTime itself, so an empty ErrorText
                // echoes the parsed value rather than the original input.
                return CreateErrorText(value);
            }
            var ci = FormatConverter.TryCreateSpecificCulture(this.OutputFormat.Name);
            if (this.OutputFormat.Parameters != null && this.OutputFormat.Parameters.Length > 0)
            {
                if (!this.OutputFormat.Parameters[0].IsNullOrEmpty())
                {
                    return value.ToString(this.OutputFormat.Parameters[0], ci);
                }
            }
            return value.ToString(ci);
        }

        /// <summary>
        /// For each definition the text must first parse as a double in that definition's culture,
        /// with "pb-" names resolving to the invariant culture. Only then is the unit code applied,
        /// or TimeSpan.TryParse tried. Text such as "1:30" is not a number, so every definition
        /// skips it.
        /// </summary>
        private string ConvertTimeSpan(string value)
        {
            TimeSpan result = new TimeSpan();
            bool ok = false;
            if (this.InputFormats != null && this.InputFormats.Count > 0)
            {
                foreach (FormatDefinition format in this.InputFormats)
                {
                    var ci = FormatConverter.TryCreateSpecificCulture(format.Name);
                    if (Double.TryParse(value, NumberStyles.Any, ci, out var numText))
                    {
                        if (format.Parameters != null && format.Parameters.Length > 0)
                        {
                            if (!format.Parameters[0].IsNullOrWhiteSpace())
                            {
                                // Unit codes turn the number into a span: with "xh", "1.5" becomes
                                // 1 hour 30 minutes. Any other code leaves ok false and falls
                                // through to TimeSpan.TryParse.
                                switch (format.Parameters[0])
                                {
                                    case "xd":
                                        result = TimeSpan.FromDays(numText);
                                        ok = true;
                                        break;

                                    case "xh":
                                        result = TimeSpan.FromHours(numText);
                                        ok = true;
                                        break;

                                    case "xm":
                                        result = TimeSpan.FromMinutes(numText);
                                        ok = true;
                                        break;

                                    case "xs":
                                        result = TimeSpan.FromSeconds(numText);
                                        ok = true;
                                        break;

                                    default:
                                        break;
                                }
                                if (ok)
                                {
                                    // This break leaves the foreach; the breaks inside the switch
                                    // only end the switch.
                                    break;
                                }
                            }
                        }
                        // Without a unit code the text is parsed as a span: "2" becomes two days
                        // and "1.5" becomes one day and five hours, because the part after the '.'
                        // is read as hours.
                        if (TimeSpan.TryParse(value, ci, out result))
                        {
                            ok = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                // With no input definitions any TimeSpan text the invariant culture accepts works,
                // and no number pre-check is made.
                if (TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out result))
                {
                    ok = true;
                }
                else
                {
                    return CreateErrorText(value);
                }
            }
            if (!ok)
            {
                return CreateErrorText(value);
            }
            return this.ConvertTimeSpan(result);
        }

        /// <summary>
        /// The "pb-" prefix is not special here: TryCreateSpecificCulture maps it to the invariant
        /// culture, and Parameters[0] is used as a TimeSpan custom pattern. Without a pattern the
        /// span prints as days.hours:minutes:seconds.hundredths.
        /// </summary>
        private string ConvertTimeSpan(TimeSpan value)
        {
            if (this.OutputFormat == null)
            {
                return value.ToString();
            }
            var ci = FormatConverter.TryCreateSpecificCulture(this.OutputFormat.Name);
            string format = null;
            if (this.OutputFormat.Parameters != null && this.OutputFormat.Parameters.Length > 0)
            {
                if (!this.OutputFormat.Parameters[0].IsNullOrEmpty())
                {
                    format = this.RewriteFormatIfNeeded(this.OutputFormat.Parameters[0], value);
                    // TimeSpan custom patterns print no sign, so RewriteFormatIfNeeded adds one:
                    // minus 1.5 hours with "hh':'mm' hours'" prints as "-01:30 hours".
                    return value.ToString(format, ci);
                }
            }
            format = this.RewriteFormatIfNeeded(@"d\.hh\:mm\:ss\.ff", value);
            return value.ToString(format, ci);
        }

        private string RewriteFormatIfNeeded(string format, TimeSpan value)
        {
            // Prepends an escaped minus only for negative spans; zero and positive spans keep the
            // pattern as it is.
            return (value < TimeSpan.Zero ? @"\-" : string.Empty) + format;
        }

        /// <summary>
        /// An empty ErrorText echoes the failed value as text; the "#*EMPTY+#" marker in any letter
        /// case yields an empty string; any other ErrorText is returned in place of the value.
        /// </summary>
        private string CreateErrorText(Object value)
        {
            string s = value.ToString();
            if (this.ErrorText.IsNullOrEmpty())
            {
                return s;
            }
            if (this.ErrorText.Equals(ErrorTextEmptyID, StringComparison.OrdinalIgnoreCase))
            {
                return string.Empty;
            }
            else
            {
                return this.ErrorText;
            }
        }

        /// <summary>
        /// Parses a number with one of the "pb-" input definitions and reports false, with a null
        /// result, for any other name or a failed parse, so the caller tries the next definition.
        /// </summary>
        private bool TryParseCustomCultureNumber(string value, FormatDefinition inputFormat, out object result)
        {
            if (inputFormat.Name.IsNotNullOrWhiteSpace())
            {
                // The two pb-SAP-NUM names share this path and differ only in the second attempt
                // below. Defaults are "." decimal, "," group and "€" currency, which Parameters 0,
                // 1 and 2 override in that order.
                if (inputFormat.Name.Equals(CustomCultureNamePBSAPNUM1, StringComparison.OrdinalIgnoreCase) ||
                    inputFormat.Name.Equals(CustomCultureNamePBSAPNUM2, StringComparison.OrdinalIgnoreCase))
                {
                    if (value != null)
                    {
                        string customDecimalSeparator = ".", customGroupSeparator = ",", customCurrencySymbol = "€";
                        if (inputFormat.Parameters != null)
                        {
                            if (inputFormat.Parameters.Length > 0)
                            {
                                customDecimalSeparator = inputFormat.Parameters[0];
                            }
                            if (inputFormat.Parameters.Length > 1)
                            {
                                customGroupSeparator = inputFormat.Parameters[1];
                            }
                            if (inputFormat.Parameters.Length > 2)
                            {
                                customCurrencySymbol = inputFormat.Parameters[2];
                            }
                        }
                        // The invariant NumberFormatInfo is read-only, so a clone is changed
                        // instead; the same separators are set for number, currency and percent
                        // parsing because NumberStyles.Any can take any of these forms.
                        var tmpNumberFormat = NumberFormatInfo.InvariantInfo.Clone() as NumberFormatInfo;
                        tmpNumberFormat.CurrencyDecimalSeparator = customDecimalSeparator;
                        tmpNumberFormat.CurrencyGroupSeparator = customGroupSeparator;
                        tmpNumberFormat.CurrencySymbol = customCurrencySymbol;
                        tmpNumberFormat.NumberDecimalSeparator = customDecimalSeparator;
                        tmpNumberFormat.NumberGroupSeparator = customGroupSeparator;
                        tmpNumberFormat.PercentDecimalSeparator = customDecimalSeparator;
                        tmpNumberFormat.PercentGroupSeparator = customGroupSeparator;
                        //try normal first way
                        if (double.TryParse(value, NumberStyles.Any, tmpNumberFormat, out var resultDouble))
                        {
                            result = resultDouble;
                            return true;
                        }
                        //try second way
                        else if (inputFormat.Name.Equals(CustomCultureNamePBSAPNUM2, StringComparison.OrdinalIgnoreCase))
                        {
                            StringBuilder sb = new StringBuilder();
                            // For pb-SAP-NUM2 only, a second try keeps digits, '.', ',', signs and
                            // 'e'/'E' and drops everything else, so spaces and letters such as
                            // currency codes disappear.
                            foreach (var c in value.Where(c =>
                                                    Char.IsDigit(c) ||
                                                    c == '.' ||
                                                    c == ',' ||
                                                    c == '-' ||
                                                    c == '+' ||
                                                    c == 'e' ||
                                                    c == 'E'))
                            {
                                sb.Append(c);
                            }
                            // Stray leading or trailing 'E'/'e' left over from words are trimmed:
                            // "EUR 1,234.50" filters to "E1,234.50", trims to "1,234.50" and
                            // parses as 1234.5 with the default separators.
                            if (double.TryParse(sb.ToString().Trim(new char[] { 'E', 'e' }), NumberStyles.Any, tmpNumberFormat, out resultDouble))
                            {
                                result = resultDouble;
                                return true;
                            }
                        }
                    }
                }
                else if (inputFormat.Name.Equals(CustomCultureNamePBDEF, StringComparison.OrdinalIgnoreCase))
                {
                    // For "pb-DEF" the decimal separator comes from the definition's parameters,
                    // and the group separator is set to "," when the decimal is ",", and to "."
                    // otherwise.
                    var infoNumber = FormatDefInputNumberInfo.CreateFrom(inputFormat.Parameters);
                    string localGroupSeparator = infoNumber.DecimalSeparator == "," ? "," : ".";
                    NumberFormatInfo tmpNumberFormat = null;
                    tmpNumberFormat = NumberFormatInfo.InvariantInfo.Clone() as NumberFormatInfo;
                    tmpNumberFormat.CurrencyDecimalSeparator = infoNumber.DecimalSeparator;
                    tmpNumberFormat.CurrencyGroupSeparator = localGroupSeparator;
                    tmpNumberFormat.NumberDecimalSeparator = infoNumber.DecimalSeparator;
                    tmpNumberFormat.NumberGroupSeparator = localGroupSeparator;
                    tmpNumberFormat.PercentDecimalSeparator = infoNumber.DecimalSeparator;
                    tmpNumberFormat.PercentGroupSeparator = localGroupSeparator;
                    StringBuilder sb = new StringBuilder();
                    // Only digits, the first character of the decimal separator and '-' are kept,
                    // so group separators, currency text and spaces are removed before parsing:
                    // with "," as decimal, "1.234,5 €" becomes "1234,5" and parses as 1234.5.
                    foreach (var c in value.Where(c =>
                                            Char.IsDigit(c) ||
                                            c == tmpNumberFormat.NumberDecimalSeparator[0] ||
                                            c == '-'))
                    {
                        sb.Append(c);
                    }
                    // NumberStyles.Number allows a leading or trailing sign and one decimal
                    // separator, so the filtered text must still form a single plain number.
                    if (double.TryParse(sb.ToString(), NumberStyles.Number, tmpNumberFormat, out var resultDouble))
                    {
                        result = resultDouble;
                        return true;
                    }
                }
            }
            result = null;
            return false;
        }

        /// <summary>
        /// Formats a number for a "pb-" output definition and reports false for other names. The
        /// pb-SAP-NUM names give the invariant general form, for example 1234.5 as "1234.5".
        /// "pb-DEF" applies the parsed multiplier, separators, digits and prefix and suffix texts.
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
                    var outputNumber = FormatDefOutputNumberInfo.CreateFrom(outputFormat.Parameters);
                    // The invariant culture cannot be changed, so a clone supplies a writable
                    // NumberFormat for this one call.
                    var ci = CultureInfo.InvariantCulture.Clone() as CultureInfo;
                    var outNumberFormat = ci.NumberFormat;
                    outNumberFormat.NumberDecimalSeparator = outputNumber.DecimalSeparator;
                    outNumberFormat.NumberGroupSeparator = outputNumber.GroupSeparator;
                    outNumberFormat.NumberDecimalDigits = outputNumber.DecimalDigits;

                    // The negative prefix replaces the minus sign, so under the invariant negative
                    // layout it appears directly before the digits of a negative value.
                    outNumberFormat.NegativeSign = outputNumber.PrefixNegative;

                    value *= outputNumber.Multiplier;
                    // The whole-number test runs after multiplying: 0.25 times 100 is 25, so a
                    // two-decimal percentage prints "25 %" unless ShowDecimalDigitsForInteger is
                    // set.
                    if (!ShowDecimalDigitsForInteger && value % 1 == 0)
                        outNumberFormat.NumberDecimalDigits = 0;

                    // Rounding ahead of time means "N" formatting already sees a rounded value:
                    // with 0 digits, 2.5 becomes 3.
                    value = RoundCommercially(value, outNumberFormat.NumberDecimalDigits); //pre round commercially

                    // The positive prefix is added only for values above zero, so zero gets
                    // neither sign prefix. With prefix "$", 2 digits and "," as group separator,
                    // 1234.5 prints as "$1,234.50".
                    output = outputNumber.Prefix +
                        (value > 0 ? outputNumber.PrefixPositive : "") +
                        value.ToString("N", outNumberFormat) +
                        outputNumber.Suffix;
                    return true;
                }
            }
            output = null;
            return false;
        }

        /// <summary>
        /// With "ddd" or "dddd" as format, only weekday names are tried. With a blank format, month
        /// names are tried first, then weekday names. Any other format returns false with
        /// DateTime.MinValue.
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
                // Only a full or abbreviated month name in the culture matches, with surrounding
                // or inner whitespace allowed.
                if (DateTime.TryParseExact(value, new string[] { "MMM", "MMMM" }, culture, DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal, out result))
                {
                    return true;
                }
                if (TryParseDayName(value, culture, out result))
                {
                    return true;
                }
            }
            result = DateTime.MinValue;
            return false;
        }

        /// <summary>
        /// Parses a date for a "pb-" input definition; other names, or a null value for pb-SAP-DT,
        /// give false and a null result so the caller moves on to the next definition.
        /// </summary>
        private bool TryParseCustomCultureDateTime(string value, FormatDefinition inputFormat, out object result)
        {
            if (inputFormat.Name.IsNotNullOrWhiteSpace())
            {
                if (inputFormat.Name.Equals(CustomCultureNamePBSAPDT, StringComparison.OrdinalIgnoreCase))
                {
                    if (value != null)
                    {
                        // An all-zero eight-digit value counts as a successful parse that yields
                        // an empty string, which ConvertDateTime returns as the output without
                        // formatting.
                        if (value == "00000000")
                        {
                            result = string.Empty;
                            return true;
                        }
                        else if (value.StartsWith("9999"))
                        {
                            // Any value starting with "9999" becomes the last day of year 9999,
                            // whatever follows those digits.
                            result = new DateTime(9999, 12, 31);
                            return true;
                        }
                        else if (DateTime.TryParseExact(value, new string[] { "yyyyMMdd", "yyyyMMddHHmm", "HHmm" }, CultureInfo.InvariantCulture, FormatConverter.DateTimeStyle, out DateTime resultDateTime))
                        {
                            result = resultDateTime;
                            return true;
                        }
                    }
                }
                else if (inputFormat.Name.Equals(CustomCultureNamePBDEF, StringComparison.OrdinalIgnoreCase))
                {
                    // "pb-DEF" reads its parameters into either automated detection, meaning a
                    // loose invariant parse followed by month or weekday names, or one exact
                    // pattern.
                    var infoDateTime = FormatDefInputDateTimeInfo.CreateFrom(inputFormat.Parameters);
                    if (infoDateTime.IsAutomatedDetectionDefined)
                    {
                        if (DateTime.TryParse(value, CultureInfo.InvariantCulture, FormatConverter.DateTimeStyle, out DateTime resultDateTime))
                        {
                            result = resultDateTime;
                            return true;
                        }
                        if (TryParseSpecialInputFormatDateTime(value, CultureInfo.InvariantCulture, null, out resultDateTime))
                        {
                            result = resultDateTime;
                            return true;
                        }
                    }
                    else
                    {
                        // The exact pattern is parsed with the invariant culture; if it fails, the
                        // same pattern is passed on so "ddd" or "dddd" can still match a weekday
                        // name.
                        if (DateTime.TryParseExact(value, infoDateTime.Format, CultureInfo.InvariantCulture, FormatConverter.DateTimeStyle, out DateTime resultDateTime))
                        {
                            result = resultDateTime;
                            return true;
                        }
                        if (TryParseSpecialInputFormatDateTime(value, CultureInfo.InvariantCulture, infoDateTime.Format, out resultDateTime))
                        {
                            result = resultDateTime;
                            return true;
                        }
                    }
                }
            }
            result = null;
            return false;
        }

        /// <summary>
        /// Formats a date for a "pb-" output definition. pb-SAP-DT gives a fixed invariant
        /// month/day/year text. "pb-DEF" takes its pattern and language tag from the parameters.
        /// Any other name returns false, and ConvertDateTime turns that into the error text.
        /// </summary>
        private bool TryConvertCustomCultureDateTime(DateTime value, FormatDefinition outputFormat, out string output)
        {
            if (!outputFormat.Name.IsNullOrEmpty() && outputFormat.Name.Equals(CustomCultureNamePBSAPDT, StringComparison.OrdinalIgnoreCase))
            {
                output = value.ToString("MM/dd/yyy", CultureInfo.InvariantCulture);
                return true;
            }
            else if (outputFormat.Name.Equals(CustomCultureNamePBDEF, StringComparison.OrdinalIgnoreCase))
            {
                var outputDateTime = FormatDefOutputDateTimeInfo.CreateFrom(outputFormat.Parameters);
                // An empty or unknown language tag resolves to the invariant culture.
                var ci = FormatConverter.TryCreateSpecificCulture(outputDateTime.LanguageTag);
                if (outputDateTime.Format.IsNullOrWhiteSpace())
                {
                    // With no pattern, the culture's default date and time form is used.
                    output = value.ToString(ci);
                }
                else if (outputDateTime.Format == "c" || outputDateTime.Format == "cc")
                {
                    // A pattern that is only "c" or "cc" prints just the week number, without
                    // going through the pattern rewrite.
                    output = this.FormatDateTimeCalendarWeek(value, ci, outputDateTime.Format == "cc");
                }
                else
                {
                    // Week tokens inside a longer pattern are first replaced by the week digits;
                    // the rest of the pattern is then formatted by .NET.
                    var format = this.GetFormatDateTimeCalendarWeek(value, ci, outputDateTime.Format);
                    output = value.ToString(format, ci);
                }
                return true;
            }
            output = null;
            return false;
        }

        /// <summary>
        /// Rewrites a date pattern so that each unquoted 'c' or "cc" becomes the week number as
        /// literal digits, which .NET then copies unchanged. Text in single or double quotes is
        /// kept as is. "\c" keeps a literal 'c' and "\c\c" keeps "cc". With week 7, "'W'cc" becomes
        /// "'W'07" and prints as "W07".
        /// </summary>
        private string GetFormatDateTimeCalendarWeek(DateTime value, CultureInfo ci, string format)
        {
            try
            {
                // Three padding characters let the look-ahead at i + 1 to i + 3 read past the end
                // of the pattern without bounds checks; the loop stops before the padding.
                string s = (format ?? string.Empty) + "\0\0\0";
                StringBuilder sb = new StringBuilder();
                bool inQuote_1 = false, inQuote_2 = false;
                for (int i = 0; i < s.Length - 3; i++)
                {
                    char ch = s[i];
                    // A single quote toggles its quote state only while no double-quoted section
                    // is open, and the reverse holds for double quotes, so each kind can hold the
                    // other as plain text.
                    if (ch == '\'' && !inQuote_2)
                    {
                        inQuote_1 = !inQuote_1;
                        sb.Append(ch);
                    }
                    else if (ch == '"' && !inQuote_1)
                    {
                        inQuote_2 = !inQuote_2;
                        sb.Append(ch);
                    }
                    else if (inQuote_1 || inQuote_2)
                    {
                        if (ch != '\0') // TreatAsLiteral
                            sb.Append(ch);
                    }
                    else if (ch == '\\' && s[i + 1] == 'c') // c1 c2 c3
                    {
                        // Two escaped c's in a row are written as "cc" without backslashes; .NET
                        // has no "c" date specifier and copies the letters to the output.
                        if (s[i + 2] == '\\' && s[i + 3] == 'c') // c1 c2 c3 c4
                        {
                            sb.Append("cc");
                            i += 3;
                        }
                        else
                        {
                            sb.Append('c');
                            i += 1;
                        }
                    }
                    else if (ch == 'c')
                    {
                        // Only a directly following 'c' pairs up, so "ccc" prints the two-digit
                        // week followed by a one-digit week.
                        bool cc = (s[i + 1] == 'c');
                        sb.Append(this.FormatDateTimeCalendarWeek(value, ci, cc));
                        if (cc)
                            i++; // skip the second 'c'
                    }
                    else if (ch != '\0') // TreatAsLiteral
                        sb.Append(ch);
                } // for
                return sb.ToString();
            }
            catch
            {
                // If anything throws while rewriting, the unmodified pattern is returned and used
                // as it is.
                return format;
            }
        }

        /// <summary>
        /// The week number follows the culture's own calendar, CalendarWeekRule and FirstDayOfWeek,
        /// so the same date can get different numbers under different cultures, and the result can
        /// differ from ISO 8601 weeks around the turn of the year. Week 7 prints as "07" with cc
        /// and as "7" otherwise.
        /// </summary>
        private string FormatDateTimeCalendarWeek(DateTime value, CultureInfo ci, bool cc)
        {
            var calendar = ci.Calendar;
            var dtf = ci.DateTimeFormat;
            int weekOfYear = calendar.GetWeekOfYear(value, dtf.CalendarWeekRule, dtf.FirstDayOfWeek);
            return weekOfYear.ToString(cc ? "00" : "#0", ci);
        }

        private string ConvertDateTimeSap(double value)
        {
            // The double is turned into text with the current culture and then parsed like any
            // other input, so an eight-digit whole number has no separators and can match the
            // compact yyyyMMdd pattern.
            return this.ConvertDateTime(value.ToString());
        }

        /// <summary>
        /// A display name that was set wins. Otherwise it comes from Name and Type: CUSTOMNUM on a
        /// number converter and CUSTOMDT on a date converter get their specific names. Any other
        /// non-empty Name, including preset names such as NUMBDE0, gets "Custom Format". The result
        /// is cached in _displayName, except when Name is empty.
        /// </summary>
        private string GetDisplayName()
        {
            if (!this._displayName.IsNullOrEmpty())
            {
                return this._displayName;
            }
            if (!this.Name.IsNullOrEmpty())
            {
                if (this.Type == FormatConverterTypes.Number && this.Name == CustomNumberFormatName)
                {
                    return this._displayName = CustomNumberFormatDisplayName;
                }
                if (this.Type == FormatConverterTypes.DateTime && this.Name == CustomDateTimeFormatName)
                {
                    return this._displayName = CustomDateTimeFormatDisplayName;
                }
                return this._displayName = CustomDefFormatDisplayName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the shared CultureInfo.InvariantCulture instance for a blank name, for "iv" or
        /// "ivl", for any "pb-" name, and for any name the CultureInfo constructor rejects. Because
        /// the shared instance is returned, callers can test for "did not resolve" by reference
        /// equality, as TransformToNewConverterIfNeeded does.
        /// </summary>
        public static CultureInfo TryCreateSpecificCulture(string name)
        {
            var ci = CultureInfo.InvariantCulture;
            if (!String.IsNullOrWhiteSpace(name))
            {
                if (!"iv".Equals(name, StringComparison.OrdinalIgnoreCase) && !"ivl".Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        if (!name.IsNullOrEmpty())
                        {
                            if (!name.StartsWith(CustomCultureNamePrefix, StringComparison.OrdinalIgnoreCase))
                            {
                                ci = FormatConverter.CreateSpecificCulture(name);
                            }
                        }
                    }
                    catch
                    { }
                }
            }
            return ci;
        }

        public static CultureInfo CreateSpecificCulture(string name)
        {
            // Builds a new CultureInfo on each call; an unknown name throws
            // CultureNotFoundException, which TryCreateSpecificCulture catches.
            return new CultureInfo(name);
        }

        /// <summary>
        /// Reads the layout written by ToString(bool): type letter, name, ';'-separated input
        /// definitions, output definition, error text, flag and tag. An empty string or an unknown
        /// type letter gives null. Input entries that FormatDefinition.Parse rejects are skipped.
        /// </summary>
        public static FormatConverter Parse(string format)
        {
            FormatConverter converter = null;
            if (!format.IsNullOrEmpty())
            {
                var parts = FormatEncoder.Split('|', format);
                if (parts.Length > 0)
                {
                    if (parts[0] == "N")
                    {
                        converter = new FormatConverter(FormatConverterTypes.Number);
                    }
                    else if (parts[0] == "D")
                    {
                        converter = new FormatConverter(FormatConverterTypes.DateTime);
                    }
                    else if (parts[0] == "T")
                    {
                        converter = new FormatConverter(FormatConverterTypes.TimeSpan);
                    }
                    if (converter != null)
                    {
                        if (parts.Length > 1)
                        {
                            // Name, error text and tag go through FormatEncoder.Decode, while
                            // input and output parts are decoded by FormatDefinition.Parse.
                            converter.Name = FormatEncoder.Decode(parts[1].Trim());
                        }
                        if (parts.Length > 2)
                        {
                            foreach (var culture in FormatEncoder.Split(';', parts[2], StringSplitOptions.RemoveEmptyEntries))
                            {
                                var fd = FormatDefinition.Parse(culture);
                                if (fd != null) converter.InputFormats.Add(fd);
                            }
                        }
                    }
                    if (parts.Length > 3)
                    {
                        var fd = FormatDefinition.Parse(parts[3]);
                        if (fd != null) converter.OutputFormat = fd;
                    }
                    if (parts.Length > 4)
                    {
                        converter.ErrorText = FormatEncoder.Decode(parts[4]);
                    }
                    // Parsed converters default to showing decimals for whole values, while the
                    // constructor leaves the flag false, so text without a flag part behaves
                    // differently from a freshly built converter.
                    converter.ShowDecimalDigitsForInteger = true;
                    if (parts.Length > 5)
                    {
                        // Position 5 holds the flag when it is exactly "0" or "1"; any other text
                        // there is taken as the Tag, as in text that has no flag part.
                        if (parts[5] == "0" || parts[5] == "1")
                        {
                            converter.ShowDecimalDigitsForInteger = parts[5] == "1";
                        }
                        else
                        {
                            converter.Tag = FormatEncoder.Decode(parts[5]);
                        }
                    }
                    if (parts.Length > 6)
                    {
                        // A seventh part is always the Tag and overrides a Tag read from position
                        // 5.
                        converter.Tag = FormatEncoder.Decode(parts[6]);
                    }
                }
            }
            return converter;
        }

        /// <summary>
        /// Any exception thrown by Parse is swallowed; a null, empty or unparseable string yields
        /// false and a null converter.
        /// </summary>
        public static bool TryParse(string format, out FormatConverter converter)
        {
            try
            {
                if (!format.IsNullOrEmpty())
                {
                    converter = FormatConverter.Parse(format);
                    return converter != null;
                }
            }
            catch { }
            converter = null;
            return false;
        }

        /// <summary>
        /// Matches full weekday names first, then abbreviations, in any letter case. The index in
        /// DayNames equals the DayOfWeek number, because both start with Sunday. The result is
        /// today at midnight, or the most recent earlier day with that weekday: on a Wednesday,
        /// "Monday" gives two days ago and "Wednesday" gives today.
        /// </summary>
        public static bool TryParseDayName(string dayName, CultureInfo culture, out DateTime result)
        {
            int dayIndex = culture.DateTimeFormat.DayNames.IndexOf((n) => n.Equals(dayName, StringComparison.OrdinalIgnoreCase));
            if (dayIndex < 0)
            {
                dayIndex = culture.DateTimeFormat.AbbreviatedDayNames.IndexOf((n) => n.Equals(dayName, StringComparison.OrdinalIgnoreCase));
            }
            if (dayIndex > -1)
            {
                result = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, culture.Calendar);
                while (((int)result.DayOfWeek) != dayIndex)
                {
                    result = result.AddDays(-1);
                }
                return true;
            }
            result = DateTime.MinValue;
            return false;
        }

        /// <summary>
        /// If we have an own converter that is used on 4.5 and earlier,
        /// we now have to use the converters with CUSTOM format.
        /// </summary>
        public static FormatConverter TransformToNewConverterIfNeeded(FormatConverter converter)
        {
            // The flag saying whether the converter could be carried over completely is dropped.
            return FormatConverter.TransformToNewConverterIfNeeded(converter, out var _);
        }

        /// <summary>
        /// If we have an own converter that is used on 4.5 and earlier,
        /// we now have to use the converters with CUSTOM format.
        /// </summary>
        public static FormatConverter TransformToNewConverterIfNeeded(FormatConverter converter, out bool unableToTransformConverter)
        {
            // Changes the passed converter in place: a non-blank Tag becomes the Name and Tag is
            // cleared, even when nothing else changes. TimeSpan converters are returned as they
            // are. The flag is set only in the number branch below.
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
                    // CUSTOM names other than those starting with CUSTOMDEF, such as CUSTOMNUM or
                    // CUSTOMDT, are rebuilt as new CUSTOMDEF converters; names starting with
                    // CUSTOMDEF pass through unchanged.
                    if (converter.IsCustom)
                    {
                        if (!converter.Name.StartsWith(CustomDefFormatName, StringComparison.OrdinalIgnoreCase))
                        {
                            // Starts as a number converter; the DateTime branch switches Type
                            // afterwards.
                            var newConverter = new FormatConverter(FormatConverterTypes.Number)
                            {
                                Name = CustomDefFormatName,
                                DisplayName = CustomDefFormatDisplayName,
                                ErrorText = DefaultErrorText
                            };
                            if (converter.Type == FormatConverterTypes.Number)
                            {
                                // Only the decimal separator of the first input culture survives
                                // the change: "de-DE" gives "," and an empty list gives the
                                // invariant ".".
                                var ci = CultureInfo.InvariantCulture;
                                if (converter.InputFormats != null && converter.InputFormats.Count > 0)
                                {
                                    ci = FormatConverter.TryCreateSpecificCulture(converter.InputFormats[0].Name);
                                }
                                //Only InputFormat[0] is needed
                                newConverter.InputFormats.Add(new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { ci.NumberFormat.NumberDecimalSeparator } });
                                // The old output settings are not carried over; the output is
                                // fixed to the NUMBDE0 layout of multiplier 1, "," decimal, "."
                                // group and 0 digits, which is why the flag is raised.
                                newConverter.OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { "1", ",", ".", "0", "", "" } };
                                unableToTransformConverter = true;
                                return newConverter;
                            }
                            else if (converter.Type == FormatConverterTypes.DateTime)
                            {
                                // The DateTime branch reuses the old converter's input collection
                                // and output object as they are, so the definition changes below
                                // also show up on the passed converter.
                                newConverter.Type = FormatConverterTypes.DateTime;
                                newConverter.InputFormats = converter.InputFormats;
                                newConverter.OutputFormat = converter.OutputFormat;
                                // A definition whose name is neither "pb-DEF" nor a culture and
                                // which has no parameters holds a pattern in its Name; it is moved
                                // into Parameters under "pb-DEF". For example {Name "yyyyMMdd"}
                                // becomes {"pb-DEF", ["yyyyMMdd"]}. Real culture names and
                                // definitions with parameters stay as they are.
                                foreach (var input in newConverter.InputFormats)
                                {
                                    if (input.Name == FormatConverter.CustomCultureNamePBDEF) { }
                                    else if (input.Parameters != null && input.Parameters.Length > 0) { }
                                    else if (FormatConverter.TryCreateSpecificCulture(input.Name) == CultureInfo.InvariantCulture)
                                    {
                                        input.Parameters = new string[] { input.Name };
                                        input.Name = FormatConverter.CustomCultureNamePBDEF;
                                    }
                                    else continue;
                                }
                                // An en-US output with exactly one parameter is renamed to
                                // "pb-DEF", so that single parameter is then read by
                                // FormatDefOutputDateTimeInfo as the output pattern.
                                if (newConverter.OutputFormat.Name == "en-US" && newConverter.OutputFormat.Parameters != null && newConverter.OutputFormat.Parameters.Length == 1)
                                    newConverter.OutputFormat.Name = FormatConverter.CustomCultureNamePBDEF;
                                return newConverter;
                            }
                        }
                    }
                    else
                    {
                        //The tag can contain an old custom culture converter (DE,EN,LD)
                        if (converter.InputFormats.Count > 0 &&
                            !converter.InputFormats[0].Name.StartsWith(FormatConverter.CustomCultureNamePBDEF, StringComparison.OrdinalIgnoreCase) &&
                            FormatConverter.OldDefaultConverters[converter.Name] != null)
                        {
                            // New defaults are looked up by the old name first, then among the
                            // non-default ones. A non-default preset is copied before it is
                            // renamed, so its shared entry keeps its name.
                            var newConverter = FormatConverter.DefaultConverters[converter.Name];
                            // Old names such as NUMBDE0 or DATEDE are found among the new
                            // defaults, and that preset object is returned; names such as NUMBEN0
                            // or DATEC1 are found only among the non-default presets.
                            if (newConverter == null)
                            {
                                newConverter = FormatConverter.NotDefaultConverters[converter.Name];
                                if (newConverter == null)
                                {
                                    // With no matching preset, the passed converter itself is
                                    // renamed to CUSTOMDEF and returned.
                                    newConverter = converter;
                                    newConverter.Name = FormatConverter.CustomDefFormatName;
                                    newConverter.DisplayName = FormatConverter.CustomDefFormatDisplayName;
                                    // The exact old three-entry date input list is replaced by a
                                    // single empty "pb-DEF" definition, which
                                    // TryParseCustomCultureDateTime then handles.
                                    if (IsDefaultDateTimeInputFormat(newConverter))
                                    {
                                        newConverter.InputFormats.Clear();
                                        newConverter.InputFormats.Add(new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { } });
                                    }
                                    //Mitigation - false value in database
                                    if (newConverter.OutputFormat.Name == "en-US" && newConverter.OutputFormat.Parameters != null && newConverter.OutputFormat.Parameters.Length == 1)
                                        newConverter.OutputFormat.Name = FormatConverter.CustomCultureNamePBDEF;
                                }
                                else
                                {
                                    // The copy gets a new input list, but the FormatDefinition
                                    // objects and the OutputFormat are the same objects as in the
                                    // preset.
                                    var preset = newConverter;
                                    newConverter = new FormatConverter(preset.Type) { OutputFormat = preset.OutputFormat, ErrorText = preset.ErrorText, ShowDecimalDigitsForInteger = preset.ShowDecimalDigitsForInteger };
                                    foreach (var inF in preset.InputFormats) { newConverter.InputFormats.Add(inF); }
                                    newConverter.Name = FormatConverter.CustomDefFormatName;
                                    newConverter.DisplayName = FormatConverter.CustomDefFormatDisplayName;
                                }
                            }
                            return newConverter;
                        }
                    }
                }
            }
            // Converters that match none of the cases come back as the same object, with only the
            // Tag change applied.
            return converter;
        }

        /// <summary>
        /// Creates a converter optimized for PLC.
        /// </summary>
        /// <param name="inputDecimalSeparator">The supported decimal separators for input are '.' and ','.</param>
        /// <param name="outputMultiplier">The outout value will be multiplied with this value before its converted to string.</param>
        /// <param name="outputDecimalSeparator">The supported decimal separators for input are '.' and ','.</param>
        /// <param name="outputGroupSeparator">The supported group separators for input are '.' and ','.</param>
        /// <param name="outputDecimalDigits">Shown decimal digits, also if they are zero.</param>
        /// <param name="outputPrefix">Additional text for the prefix.</param>
        /// <param name="outputSuffix">Additional text for the suffix.</param>
        /// <param name="outputNegativePrefix">Additional text for the prefix of negativ values.</param>
        /// <param name="outputPositivePrefix">Additional text for the prefix of positiv values.</param>
        /// <param name="showDecimalDigitsForInteger">If a input value is an integer, the the decimals will be shown or not.</param>
        /// <param name="errorText">The returning string for not parsable values. If empty, the new string is the input string.</param>
        public static FormatConverter CreateCustomConverterForNumber(string inputDecimalSeparator, double outputMultiplier, string outputDecimalSeparator, string outputGroupSeparator, int outputDecimalDigits, string outputPrefix, string outputSuffix, string outputNegativePrefix, string outputPositivePrefix, bool showDecimalDigitsForInteger, string errorText)
        {
            // Returns null when the arguments fail validation in
            // TryCreateCustomConverterForNumber.
            TryCreateCustomConverterForNumber(inputDecimalSeparator, outputMultiplier, outputDecimalSeparator, outputGroupSeparator, outputDecimalDigits, outputPrefix, outputSuffix, outputNegativePrefix, outputPositivePrefix, showDecimalDigitsForInteger, errorText, out var converter);
            return converter;
        }
        /// <summary>
        /// Creates a converter optimized for PLC.
        /// </summary>
        /// <param name="inputDecimalSeparator">The supported decimal separators for input are '.' and ','.</param>
        /// <param name="outputMultiplier">The outout value will be multiplied with this value before its converted to string.</param>
        /// <param name="outputDecimalSeparator">The supported decimal separators for input are '.' and ','.</param>
        /// <param name="outputGroupSeparator">The supported group separators for input are '.' and ','.</param>
        /// <param name="outputDecimalDigits">Shown decimal digits, also if they are zero.</param>
        /// <param name="outputPrefix">Additional text for the prefix.</param>
        /// <param name="outputSuffix">Additional text for the suffix.</param>
        /// <param name="outputNegativePrefix">Additional text for the prefix of negativ values.</param>
        /// <param name="outputPositivePrefix">Additional text for the prefix of positiv values.</param>
        /// <param name="showDecimalDigitsForInteger">If a input value is an integer, the the decimals will be shown or not.</param>
        /// <param name="errorText">The returning string for not parsable values. If empty, the new string is the input string.</param>
        /// <param name="converter">Output of the created converter.</param>
        /// <returns>If the parameters are correct or not.</returns>
        public static bool TryCreateCustomConverterForNumber(string inputDecimalSeparator, double outputMultiplier, string outputDecimalSeparator, string outputGroupSeparator, int outputDecimalDigits, string outputPrefix, string outputSuffix, string outputNegativePrefix, string outputPositivePrefix, bool showDecimalDigitsForInteger, string errorText, out FormatConverter converter)
        {
            // Accepts "." or "," as input and output decimal separator, "", "." or "," as group
            // separator, and zero or more decimal digits; anything else returns false with a null
            // converter.
            converter = null;
            if (inputDecimalSeparator != "." && inputDecimalSeparator != ",")
            {
                return false;
            }
            if (outputDecimalDigits < 0)
            {
                return false;
            }
            if (outputDecimalSeparator != "." && outputDecimalSeparator != ",")
            {
                return false;
            }
            if (outputGroupSeparator != string.Empty && outputGroupSeparator != "." && outputGroupSeparator != ",")
            {
                return false;
            }
            // The multiplier and digit count are written with the invariant culture, so 0.5 is
            // always stored as "0.5" whatever the current culture.
            var outputMultiplierString = outputMultiplier.ToString(CultureInfo.InvariantCulture);
            var outputDecimalDigitsString = outputDecimalDigits.ToString(CultureInfo.InvariantCulture);
            // Null prefix or suffix become empty strings; the negative and positive prefixes are
            // stored as passed.
            if (outputPrefix == null) outputPrefix = string.Empty;
            if (outputSuffix == null) outputSuffix = string.Empty;
            // A "." input separator is stored as an empty parameter list and "," as a single
            // parameter. The eight output parameters follow the order
            // TryConvertCustomCultureNumber reads. A null errorText becomes "N/A", while an empty
            // one is kept, so failed input is echoed. With input ",", multiplier 100, output ","
            // and 1 digit, "0,1234" prints as "12,3" followed by the suffix.
            converter = new FormatConverter(FormatConverterTypes.Number)
            {
                Name = FormatConverter.CustomDefFormatName,
                DisplayName = FormatConverter.CustomDefFormatDisplayName,
                InputFormats =
                    {
                        new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = inputDecimalSeparator == "." ? new string[] { } : new string[] { inputDecimalSeparator } }
                    },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { outputMultiplierString, outputDecimalSeparator, outputGroupSeparator, outputDecimalDigitsString, outputPrefix, outputSuffix, outputNegativePrefix, outputPositivePrefix } },
                ShowDecimalDigitsForInteger = showDecimalDigitsForInteger,
                ErrorText = errorText ?? FormatConverter.DefaultErrorText
            };
            return true;
        }

        /// <summary>
        /// Creates a converter optimized for PLC.
        /// </summary>
        /// <param name="inputFormat">The input format text. Numbers can be used to specifiy the position or and text to find the position.</param>
        /// <param name="outputFormat">
        ///     .NET data and time format string (<see url="https://learn.microsoft.com/en-us/dotnet/standard/base-types/custom-date-and-time-format-strings" />).
        ///     E.g.
        /// <para/>
        /// c  Gregorian calendar week (1-53)
        /// <para/>
        /// cc Gregorian calendar week (01-53)
        /// </param>
        /// <param name="outputLanguageTag">If empty, the invariant culture is used.</param>
        /// <param name="errorText">The returning string for not parsable values. If empty, the new string is the input string.</param>
        public static FormatConverter CreateCustomConverterForDateTime(string inputFormat, string outputFormat, string outputLanguageTag, string errorText)
        {
            // The Try method always succeeds, so a converter is always returned.
            TryCreateCustomConverterForDateTime(inputFormat, outputFormat, outputLanguageTag, errorText, out var converter);
            return converter;
        }
        /// <summary>
        /// Creates a converter optimized for PLC.
        /// </summary>
        /// <param name="inputFormat">The input format text. Numbers can be used to specifiy the position or and text to find the position.</param>
        /// <param name="outputFormat">
        ///     .NET data and time format string (<see url="https://learn.microsoft.com/en-us/dotnet/standard/base-types/custom-date-and-time-format-strings" />).
        ///     E.g.
        /// <para/>
        /// c  Gregorian calendar week (1-53)
        /// <para/>
        /// cc Gregorian calendar week (01-53)
        /// </param>
        /// <param name="outputLanguageTag">If empty, the invariant culture is used.</param>
        /// <param name="errorText">The returning string for not parsable values. If empty, the new string is the input string.</param>
        /// <param name="converter">Output of the created converter.</param>
        /// <returns>If the parameters are correct or not.</returns>
        public static bool TryCreateCustomConverterForDateTime(string inputFormat, string outputFormat, string outputLanguageTag, string errorText, out FormatConverter converter)
        {
            // Blank inputs become empty strings, and a blank language tag becomes "iv", which
            // TryCreateSpecificCulture turns into the invariant culture.
            if (inputFormat.IsNullOrWhiteSpace()) inputFormat = string.Empty;
            if (outputFormat.IsNullOrWhiteSpace()) outputFormat = string.Empty;
            if (outputLanguageTag.IsNullOrWhiteSpace()) outputLanguageTag = "iv";
            // An empty input pattern gives an empty parameter list for FormatDefInputDateTimeInfo.
            // An empty output pattern drops the language tag as well, so the output then uses the
            // invariant culture's default form.
            converter = new FormatConverter(FormatConverterTypes.DateTime)
            {
                Name = FormatConverter.CustomDefFormatName,
                DisplayName = FormatConverter.CustomDefFormatDisplayName,
                InputFormats =
                    {
                        new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = inputFormat == string.Empty ? new string[] { } : new string[] { inputFormat } }
                    },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = outputFormat == string.Empty ? new string[] { } : new string[] { outputFormat, outputLanguageTag } },
                ErrorText = errorText ?? FormatConverter.DefaultErrorText
            };
            return true;
        }

        /// <summary>
        /// Creates a converter optimized for PLC.
        /// </summary>
        /// <param name="inputFormat">Empty is "xd" (days) else "xh" (hours), "xm" (minutes) and "xs" (seconds).</param>
        /// <param name="outputFormat">
        ///     .NET data and time format string (<see url="https://learn.microsoft.com/en-us/dotnet/standard/base-types/custom-date-and-time-format-strings" />).
        ///     E.g.
        /// <para/>
        /// c  Gregorian calendar week (1-53)
        /// <para/>
        /// cc Gregorian calendar week (01-53)
        /// </param>
        /// <param name="errorText">The returning string for not parsable values. If empty, the new string is the input string.</param>
        public static FormatConverter CreateCustomConverterForTimeSpan(string inputFormat, string outputFormat, string errorText)
        {
            TryCreateCustomConverterForTimeSpan(inputFormat, outputFormat, errorText, out var converter);
            return converter;
        }
        /// <summary>
        /// Creates a converter optimized for PLC.
        /// </summary>
        /// <param name="inputFormat">Empty is "xd" (days) else "xh" (hours), "xm" (minutes) and "xs" (seconds).</param>
        /// <param name="outputFormat">
        ///     .NET data and time format string (<see url="https://learn.microsoft.com/en-us/dotnet/standard/base-types/custom-date-and-time-format-strings" />).
        ///     E.g.
        /// <para/>
        /// c  Gregorian calendar week (1-53)
        /// <para/>
        /// cc Gregorian calendar week (01-53)
        /// </param>
        /// <param name="errorText">The returning string for not parsable values. If empty, the new string is the input string.</param>
        /// <param name="converter">Output of the created converter.</param>
        /// <returns>If the parameters are correct or not.</returns>
        public static bool TryCreateCustomConverterForTimeSpan(string inputFormat, string outputFormat, string errorText, out FormatConverter converter)
        {
            // Anything other than the four unit codes, including blank text or an unknown code
            // such as "xq", becomes "xd", so plain numbers are read as days.
            if (inputFormat.IsNullOrWhiteSpace() || (inputFormat != "xd" && inputFormat != "xh" && inputFormat != "xm" && inputFormat != "xs")) inputFormat = "xd";
            if (outputFormat.IsNullOrWhiteSpace()) outputFormat = string.Empty;
            // An empty output pattern leaves no parameters, and ConvertTimeSpan then uses its
            // days.hours:minutes:seconds.hundredths default.
            converter = new FormatConverter(FormatConverterTypes.TimeSpan)
            {
                Name = FormatConverter.CustomDefFormatName,
                DisplayName = FormatConverter.CustomDefFormatDisplayName,
                InputFormats =
                    {
                        new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = new string[] { inputFormat } }
                    },
                OutputFormat = new FormatDefinition { Name = FormatConverter.CustomCultureNamePBDEF, Parameters = outputFormat == string.Empty ? new string[] { } : new string[] { outputFormat } },
                ErrorText = errorText ?? FormatConverter.DefaultErrorText
            };
            return true;
        }

        /// <summary>
        /// True only for exactly three input definitions in the order en-US, de-DE, pb-SAP-DT, each
        /// without parameters. Names are compared with == and so must match exactly, including
        /// letter case. This is the same list the old date presets and automated detection use.
        /// </summary>
        public static bool IsDefaultDateTimeInputFormat(FormatConverter converter)
        {
            return (converter != null && converter.InputFormats != null && converter.InputFormats.Count == 3 &&
                converter.InputFormats[0].Name == "en-US" && (converter.InputFormats[0].Parameters == null || converter.InputFormats[0].Parameters.Length == 0)
                && converter.InputFormats[1].Name == "de-DE" && (converter.InputFormats[1].Parameters == null || converter.InputFormats[1].Parameters.Length == 0)
                && converter.InputFormats[2].Name == FormatConverter.CustomCultureNamePBSAPDT && (converter.InputFormats[2].Parameters == null || converter.InputFormats[2].Parameters.Length == 0));
        }

        #endregion
    }
}
