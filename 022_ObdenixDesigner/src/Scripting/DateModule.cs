/*
 * Gives MoonSharp Lua scripts a "date" table of functions. They reformat date text between formats
 * and cultures, convert between date text and Unix seconds, split Unix seconds into a Lua-style
 * time table, and compute a shift's working seconds minus its pauses. Each callback checks its
 * argument count and types first, then does one conversion. Parse, culture and format failures
 * become a ScriptRuntimeException with localized text from ResourcesHelper. Every numeric date
 * passes through the UTC epoch in GetUnixTime or FromUnixTime, so script numbers are seconds since
 * the Unix epoch read as UTC.
 */
using MoonSharp.Interpreter;
using System;
using System.Globalization;

namespace Obdenix.Designer.Scripting;

[MoonSharpModule(Namespace = "date")]
public class DateModule
{
    /// <summary>
    /// This is the zero point for both Unix conversions. DateTime subtraction ignores Kind, so a
    /// parsed date of unspecified kind is measured as if it were UTC wall time.
    /// </summary>
    private static readonly DateTime _epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static void MoonSharpInit(Table globalTable, Table ioTable) { }

    /// <summary>
    /// Takes three required strings: the date text, its exact input format and the output format.
    /// Parsing uses the invariant culture, but the output uses the current thread culture, so month
    /// names and separators in the result can differ between machines.
    /// </summary>
    [MoonSharpModuleMethod(Name = "changedateformat")]
    public static DynValue ChangeDateFormat(ScriptExecutionContext executionContext, CallbackArguments args)
    {
        if (args.Count != 3)
        {
            throw new ScriptRuntimeException(ResourcesHelper.GetValue("DateModule_WrongNumberOfArgumentsTo_changedateformat"));
        }

        string dateToChange = args.AsType(0, "changedateformat", DataType.String, false).String;
        string oldDateFormat = args.AsType(1, "changedateformat", DataType.String, false).String;
        string newDateFormat = args.AsType(2, "changedateformat", DataType.String, false).String;

        // DateTimeStyles.None requires the whole text to match the format, with no extra leading
        // or trailing white space. Any mismatch raises the parse error key, not the convert one.
        if (!DateTime.TryParseExact(dateToChange, oldDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateResult))
        {
            throw new ScriptRuntimeException(ResourcesHelper.GetValue("DateModule_UnableToParseDate"));
        }
        else
        {
            try
            {
                // An invalid output format makes ToString throw, and the catch maps that to the
                // convert error.
                return DynValue.NewString(dateResult.ToString(newDateFormat));
            }
            catch (Exception)
            {
                throw new ScriptRuntimeException(ResourcesHelper.GetValue("DateModule_UnableToConvertDate"));
            }
        }
    }

    /// <summary>
    /// Works like changedateformat but takes five strings: date text, input format, input culture
    /// name, output format and output culture name. Parsing and output therefore use explicit
    /// cultures. An unknown culture name on either side is reported with the convert error key.
    /// </summary>
    [MoonSharpModuleMethod(Name = "changedateformatc")]
    public static DynValue ChangeDateFormatC(ScriptExecutionContext executionContext, CallbackArguments args)
    {
        if (args.Count != 5)
        {
            throw new ScriptRuntimeException(ResourcesHelper.GetValue("DateModule_WrongNumberOfArgumentsTo_changedateformatc"));
        }

        string dateToChange = args.AsType(0, "changedateformatc", DataType.String, false).String;
        string oldDateFormat = args.AsType(1, "changedateformatc", DataType.String, false).String;
        string oldCultureString = args.AsType(2, "changedateformatc", DataType.String, false).String;
        string newDateFormat = args.AsType(3, "changedateformatc", DataType.String, false).String;
        string newCultureString = args.AsType(4, "changedateformatc", DataType.String, false).String;

        // An unknown culture name throws CultureNotFoundException here, which is mapped to a
        // localized script error.
        CultureInfo oldCulture;
        CultureInfo newCulture;
        try
        {
            oldCulture = new CultureInfo(oldCultureString);
            newCulture = new CultureInfo(newCultureString);
        }
        catch (CultureNotFoundException)
        {
            throw new ScriptRuntimeException(ResourcesHelper.GetValue("DateModule_UnableToConvertDate"));
        }

        if (!DateTime.TryParseExact(dateToChange, oldDateFormat, oldCulture, DateTimeStyles.None, out DateTime dateResult))
        {
            // When exact parsing fails, FormatConverter.TryParseDayName gets a second try with the
            // same text and input culture. The parse error is raised only if that also fails.
            if (!FormatConverter.TryParseDayName(dateToChange, oldCulture, out dateResult))
            {

                throw new ScriptRuntimeException(ResourcesHelper.GetValue("DateModule_UnableToParseDate"));
            }
        }
        try
        {
            return DynValue.NewString(dateResult.ToString(newDateFormat, newCulture));
        }
        catch (Exception)
        {
            throw new ScriptRuntimeException(ResourcesHelper.GetValue("DateModule_UnableToConvertDate"));
        }
    }

    /// <summary>
    /// Takes a date, a format string and an optional culture name. The date may be a DateTime
    /// passed as userdata, or text parsed leniently with the invariant culture. The format is
    /// type-checked first, so a bad format argument is reported before a bad date. Without a
    /// culture, the current thread culture formats the result.
    /// </summary>
    [MoonSharpModuleMethod(Name = "formatdatetime")]
    public static DynValue FormatDateTime(ScriptExecutionContext executionContext, CallbackArguments args)
    {
        if (args.Count < 2 || args.Count > 3)
        {
            throw new ScriptRuntimeException(ResourcesHelper.GetValue("DateModule_WrongNumberOfArgumentsTo_formatdatetime"));
        }

        string format = args.AsType(1, "formatdatetime", DataType.String, false).String;

        DateTime aDateTime;

        // Only userdata wrapping a boxed DateTime matches here; any other userdata falls to the
        // final else and raises the parse error.
        if (args[0].Type == DataType.UserData && args[0].UserData.Object is DateTime valDateTime)
        {
            aDateTime = valDateTime;
        }
        else if (args[0].Type == DataType.String)
        {
            if (!DateTime.TryParse(args[0].String, CultureInfo.InvariantCulture, DateTimeStyles.None, out aDateTime))
            {
                throw new ScriptRuntimeException(ResourcesHelper.GetValue("DateModule_UnableToParseDate"));
            }
        }
        else
        {
            throw new ScriptRuntimeException(ResourcesHelper.GetValue("DateModule_UnableToParseDate"));
        }

        try
        {
            if (args.Count == 3)
            {
                // The culture is built inside the try, so the exception for an unknown name is
                // caught below and becomes the convert error.
                string cultureString = args.AsType(2, "formatdatetime", DataType.String, false).String;
                CultureInfo provider = new CultureInfo(cultureString);
                return DynValue.NewString(aDateTime.ToString(format, provider));
            }

            return DynValue.NewString(aDateTime.ToString(format));
        }
        catch (Exception)
        {
            throw new ScriptRuntimeException(ResourcesHelper.GetValue("DateModule_UnableToConvertDate"));
        }
    }

    /// <summary>
    /// Parses text against an exact format under the invariant culture and returns seconds since
    /// the epoch through GetUnixTime. Any date before the epoch yields nil.
    /// </summary>
    [MoonSharpModuleMethod(Name = "parse")]
    public static DynValue Parse(ScriptExecutionContext executionContext, CallbackArguments args)
    {
        if (args.Count != 2)
        {
            throw new ScriptRuntimeException(ResourcesHelper.GetValue("DateModule_WrongNumberOfArgumentsTo_parse_"));
        }

        string dateToParse = args.AsType(0, "parse", DataType.String, false).String;
        string parseFormat = args.AsType(1, "parse", DataType.String, false).String;

        if (!DateTime.TryParseExact(dateToParse, parseFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateResult))
        {
            throw new ScriptRuntimeException(ResourcesHelper.GetValue("DateModule_UnableToParseDate"));
        }

        return GetUnixTime(dateResult);
    }

    /// <summary>
    /// Formats Unix seconds in the current thread culture. FromUnixTime runs inside the try, so
    /// NaN, seconds beyond the DateTime range and bad formats all surface as the convert error.
    /// </summary>
    [MoonSharpModuleMethod(Name = "tostring")]
    public static DynValue ToString(ScriptExecutionContext executionContext, CallbackArguments args)
    {
        if (args.Count != 2)
        {
            throw new ScriptRuntimeException(ResourcesHelper.GetValue("_General_WrongNumberOfArgumentsTo_tostring_"));
        }

        double dateToConvert = args.AsType(0, "tostring", DataType.Number, false).Number;
        string newFormat = args.AsType(1, "tostring", DataType.String, false).String;

        try
        {
            return DynValue.NewString(FromUnixTime(dateToConvert).ToString(newFormat));
        }
        catch (Exception)
        {
            throw new ScriptRuntimeException(ResourcesHelper.GetValue("DateModule_UnableToConvertDate"));
        }
    }

    /// <summary>
    /// Splits Unix seconds into a table with the keys of Lua's os.date("*t"), read from the UTC
    /// date-time. For example, 0 gives year 1970, month 1, day 1, hour 0, wday 5 and yday 1.
    /// </summary>
    [MoonSharpModuleMethod(Name = "totimetable")]
    public static DynValue ToTimeTable(ScriptExecutionContext executionContext, CallbackArguments args)
    {
        if (args.Count != 1)
        {
            throw new ScriptRuntimeException(ResourcesHelper.GetValue("_General_WrongNumberOfArgumentsTo_tostring_"));
        }

        double dateToConvert = args.AsType(0, "totimetable", DataType.Number, false).Number;
        DateTime parsed = FromUnixTime(dateToConvert);

        Table ret = new Table(executionContext.GetScript());
        ret.Set("year", DynValue.NewNumber(parsed.Year));
        ret.Set("month", DynValue.NewNumber(parsed.Month));
        ret.Set("day", DynValue.NewNumber(parsed.Day));
        ret.Set("hour", DynValue.NewNumber(parsed.Hour));
        ret.Set("min", DynValue.NewNumber(parsed.Minute));
        ret.Set("sec", DynValue.NewNumber(parsed.Second));
        // DayOfWeek counts Sunday as 0, so adding one gives Lua's numbering from Sunday as 1
        // through Saturday as 7.
        ret.Set("wday", DynValue.NewNumber((int)parsed.DayOfWeek + 1));
        ret.Set("yday", DynValue.NewNumber(parsed.DayOfYear));
        ret.Set("isdst", DynValue.NewBoolean(false));

        return DynValue.NewTable(ret);
    }

    /// <summary>
    /// Returns a shift's working seconds from argument pairs: the shift start and end first, then
    /// any number of pause start and end pairs. The first value of each pair picks its kind. Text
    /// is read as a time of day; anything else must be Unix seconds, of which only the UTC time of
    /// day is kept. All times land on DateTime's first day, and an end earlier than its start is
    /// moved one day later.
    /// </summary>
    [MoonSharpModuleMethod(Name = "calculateshiftduration")]
    public static DynValue CalculateShiftDuration(ScriptExecutionContext executionContext, CallbackArguments args)
    {
        // The count must be even and at least two: one argument fails this test, and three fail
        // the next.
        if (args.Count < 2)
        {
            throw new ScriptRuntimeException(ResourcesHelper.GetValue("DateModule_AtLeastStartAndEndTimeMustBeSet"));
        }
        if ((args.Count % 2) != 0)
        {
            throw new ScriptRuntimeException(ResourcesHelper.GetValue("DateModule_AllIntervalsNeedAMatchingEndTime"));
        }

        var start = new DateTime();
        var end = new DateTime();

        if (args[0].Type == DataType.String)
        {
            string startText = args[0].String;
            string endText = args[1].String;

            // Prefixing a fixed date puts every shift and pause time on one base day so they
            // compare and subtract directly. For example, "22:00" becomes 0001-01-01 22:00.
            if (!DateTime.TryParse("0001/01/01 " + startText, CultureInfo.InvariantCulture, DateTimeStyles.None, out start))
            {
                throw new ScriptRuntimeException(ResourcesHelper.GetValue("DateModule_0_IsNotAValidTime", startText));
            }
            if (!DateTime.TryParse("0001/01/01 " + endText, CultureInfo.InvariantCulture, DateTimeStyles.None, out end))
            {
                throw new ScriptRuntimeException(ResourcesHelper.GetValue("DateModule_0_IsNotAValidTime", endText));
            }
        }
        else
        {
            double startDouble = args.AsType(0, "start", DataType.Number, false).Number;
            double endDouble = args.AsType(1, "end", DataType.Number, false).Number;

            start = FromUnixTime(startDouble);
            start = new DateTime(1, 1, 1, start.Hour, start.Minute, start.Second); //Strip the date
            end = FromUnixTime(endDouble);
            end = new DateTime(1, 1, 1, end.Hour, end.Minute, end.Second); //Strip the date;
        }

        if (end < start) //Enddate is before start date. Add one day to the end date.
        {
            end = end.AddDays(1);
        }

        // Truncated to whole seconds. For a 22:00 to 06:00 shift, the end was moved to day two
        // above, giving 28800.
        var spanSeconds = (int)end.Subtract(start).TotalSeconds;

        // Pairs start at index 2 and step by two. Stopping before Count - 1 keeps i + 1 in range,
        // and the even count means no value is left over.
        for (int i = 2; i < args.Count - 1; i += 2)
        {
            var pauseStart = new DateTime();
            var pauseEnd = new DateTime();

            if (args[i].Type == DataType.String)
            {
                string startText = args[i].String;
                string endText = args[i + 1].String;

                if (!DateTime.TryParse("0001/01/01 " + startText, CultureInfo.InvariantCulture, DateTimeStyles.None, out pauseStart))
                {
                    throw new ScriptRuntimeException(ResourcesHelper.GetValue("DateModule_0_IsNotAValidTime", startText));
                }
                if (!DateTime.TryParse("0001/01/01 " + endText, CultureInfo.InvariantCulture, DateTimeStyles.None, out pauseEnd))
                {
                    throw new ScriptRuntimeException(ResourcesHelper.GetValue("DateModule_0_IsNotAValidTime", endText));
                }
            }
            else
            {
                double startDouble = args.AsType(i, "pauseStart", DataType.Number, false).Number;
                double endDouble = args.AsType(i + 1, "pauseEnd", DataType.Number, false).Number;

                pauseStart = FromUnixTime(startDouble);
                pauseStart = new DateTime(1, 1, 1, pauseStart.Hour, pauseStart.Minute, pauseStart.Second);
                pauseEnd = FromUnixTime(endDouble);
                pauseEnd = new DateTime(1, 1, 1, pauseEnd.Hour, pauseEnd.Minute, pauseEnd.Second);
            }

            // A pause across midnight, such as 23:30 to 00:30, ends on day two just like a wrapped
            // shift end.
            if (pauseEnd < pauseStart)
            {
                pauseEnd = pauseEnd.AddDays(1);
            }

            // In a shift that crosses midnight, a pause ending before the shift start belongs to
            // the next day.
            if (end.Day > start.Day && pauseEnd <= start)
            {
                pauseStart = pauseStart.AddDays(1);
                pauseEnd = pauseEnd.AddDays(1);
            }

            // Only the part of a pause inside the shift is subtracted, and a pause wholly outside
            // subtracts nothing. For an 08:00 to 16:00 shift (28800 seconds), a 15:30 to 17:00
            // pause is clipped to 1800 seconds, leaving 27000.
            if (pauseEnd > start && pauseStart < end)
            {
                // A pause at 01:00 during a 22:00 to 06:00 shift was moved to day two above, so
                // it overlaps and is subtracted.
                var latestStart = pauseStart > start ? pauseStart : start;
                var earliestEnd = pauseEnd < end ? pauseEnd : end;
                var duration = (int)earliestEnd.Subtract(latestStart).TotalSeconds;
                spanSeconds -= duration;
            }

            // This check runs after each pause, so the error is raised as soon as the pauses so
            // far exceed the shift, before later pairs are read.
            if (spanSeconds < 0)
            {
                throw new ScriptRuntimeException(ResourcesHelper.GetValue("DateModule_DurationCannotBeLessThanZero"));
            }
        }

        return DynValue.NewNumber(spanSeconds);
    }

    /// <summary>
    /// Returns seconds since the epoch as a Lua number, or nil for dates before it. One day after
    /// the epoch gives 86400.
    /// </summary>
    private static DynValue GetUnixTime(DateTime dateTime)
    {
        double doubleDate = (dateTime - _epoch).TotalSeconds;

        return doubleDate < 0 ? DynValue.Nil : DynValue.NewNumber(doubleDate);
    }

    /// <summary>
    /// Adds the seconds to the UTC epoch, so the result is UTC. NaN, or values beyond the TimeSpan
    /// or DateTime range, throw here.
    /// </summary>
    private static DateTime FromUnixTime(double unixtime)
    {
        return _epoch + TimeSpan.FromSeconds(unixtime);
    }
}
