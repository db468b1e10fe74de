/*
 * Date and time helpers registered under the Lua table date. Dates pass between scripts and .NET
 * in two forms: as formatted strings, parsed with one format and culture and printed with another,
 * or as Unix timestamps in seconds from the UTC epoch field, which parse, tostring and totimetable
 * convert through GetUnixTime and FromUnixTime. calculateshiftduration uses only the time of day
 * and puts every time on the first day of year 1, so a shift and its pauses can be compared and
 * clipped. Failures reach the script as a ScriptRuntimeException.
 */
using System;
using System.Globalization;
using MoonSharp.Interpreter;

namespace Obdenix.Runtime.Scripting
{
    [MoonSharpModule(Namespace = "date")]
    public class DateModule
    {
        /// <summary>
        /// MoonSharp calls this when the module is registered, and the date functions need no extra
        /// setup.
        /// </summary>
        public static void MoonSharpInit(Table globalTable, Table ioTable)
        {
        }

        /// <summary>
        /// The Unix epoch as a UTC DateTime. Each timestamp conversion adds to it or subtracts from
        /// it, so numbers are read and produced as UTC wall-clock seconds.
        /// </summary>
        private static readonly DateTime _epoch = new(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        [MoonSharpModuleMethod(Name = "changedateformat")]
        public static DynValue ChangeDateFormat(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Takes exactly the date, the input format and the output format. Parsing uses the
            // invariant culture, but the output uses the thread's current culture because ToString
            // gets no provider, so month and day names follow that culture.
            if (args.Count != 3)
                throw new ScriptRuntimeException("wrong number of arguments to 'changedateformat'");

            var dateString = args.AsType(0, "changedateformat", DataType.String).String;

            var oldFormatString = args.AsType(1, "changedateformat", DataType.String).String;

            var newFormatString = args.AsType(2, "changedateformat", DataType.String).String;

            // Try parse existing given String
            if (!DateTime.TryParseExact(dateString, oldFormatString, CultureInfo.InvariantCulture, DateTimeStyles.None,
                out var value))
                throw new ScriptRuntimeException("Unable to parse date");

            // Try create new date format
            try
            {
                // An invalid output format makes ToString throw, and the catch below turns that
                // into a script error.
                return DynValue.NewString(value.ToString(newFormatString));
            }
            catch (Exception)
            {
                throw new ScriptRuntimeException("Unable to convert date");
            }
        }

        // Change Culture of date

        [MoonSharpModuleMethod(Name = "changedateformatc")]
        public static DynValue ChangeDateFormatC(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Takes the date, the input format, a parse culture name, the output format and an
            // output culture name, in that order: the third argument drives parsing and the fifth
            // drives formatting.
            if (args.Count != 5)
                throw new ScriptRuntimeException("wrong number of arguments to 'changedateformatc'");

            var dateString = args.AsType(0, "changedateformatc", DataType.String).String;

            var oldFormatString = args.AsType(1, "changedateformatc", DataType.String).String;

            var newCulturParam = args.AsType(2, "changedateformatc", DataType.String).String;

            var newFormatString = args.AsType(3, "changedateformatc", DataType.String).String;

            var currentCulture = args.AsType(4, "changedateformatc", DataType.String).String;

            CultureInfo currentCultureInfo;
            CultureInfo currentCultureDateInfo;
            try
            {
                currentCultureInfo = new CultureInfo(newCulturParam);

                currentCultureDateInfo = new CultureInfo(currentCulture);
            }
            catch (CultureNotFoundException)
            {
                // An unknown culture name in either argument ends the call here.
                throw new ScriptRuntimeException("Unable to convert date");
            }

            // Try parse existing given String - first standard pattern, then day names
            if (!DateTime.TryParseExact(dateString, oldFormatString, currentCultureInfo, DateTimeStyles.None, out var value))
            {
                // This runs only when the exact-format parse fails, and it uses the parse culture
                // from the third argument. If it fails too, the script gets a parse error.
                if (!FormatConverter.TryParseDayName(dateString, currentCultureInfo, out value))
                    throw new ScriptRuntimeException("Unable to parse date");
            }

            // Try create new date format
            try
            {
                return DynValue.NewString(value.ToString(newFormatString, currentCultureDateInfo));
            }
            catch (Exception)
            {
                throw new ScriptRuntimeException("Unable to convert date");
            }
        }

        [MoonSharpModuleMethod(Name = "formatdatetime")]
        public static DynValue FormatDateTime(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count < 2 || args.Count > 3)
                throw new ScriptRuntimeException("wrong number of arguments to 'formatdatetime'");

            var formatString = args.AsType(1, "formatdatetime", DataType.String).String;
            DateTime dateValue;

            var dateOrString = args[0];
            // The date may be a DateTime passed in as userdata, which is used as it is, or a
            // string parsed loosely with the invariant culture; numbers and other types are
            // rejected.
            if (dateOrString.Type == DataType.UserData &&
                dateOrString.UserData.Object is DateTime dateTime)
            {
                dateValue = dateTime;
            }
            else if (dateOrString.Type == DataType.String)
            {
                if (!DateTime.TryParse(dateOrString.String, CultureInfo.InvariantCulture, DateTimeStyles.None,
                    out dateValue))
                    throw new ScriptRuntimeException("Unable to parse date");
            }
            else
                throw new ScriptRuntimeException("Unable to parse date");

            // Try create new date format
            try
            {
                // With a third argument the output uses that culture, otherwise the current
                // culture. An unknown culture name throws inside the try, so it surfaces as a
                // conversion error rather than a parse error.
                if (args.Count == 3)
                {
                    var cultureInfoString = args.AsType(2, "formatdatetime", DataType.String).String;
                    var cultureInfo = new CultureInfo(cultureInfoString);
                    return DynValue.NewString(dateValue.ToString(formatString, cultureInfo));
                }
                return DynValue.NewString(dateValue.ToString(formatString));
            }
            catch (Exception)
            {
                throw new ScriptRuntimeException("Unable to convert date");
            }
        }

        [MoonSharpModuleMethod(Name = "parse")]
        public static DynValue Parse(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count != 2)
                throw new ScriptRuntimeException("wrong number of arguments to 'parse'");

            var toParse = args.AsType(0, "parse", DataType.String).String;

            var pattern = args.AsType(1, "parse", DataType.String).String;

            // Parses exactly with the invariant culture. The result carries no time zone, and
            // DateTime subtraction ignores Kind, so the text is read as UTC: "1970-01-02" with
            // "yyyy-MM-dd" gives 86400.
            if (!DateTime.TryParseExact(toParse, pattern, CultureInfo.InvariantCulture, DateTimeStyles.None,
                    out var dateTime))
                throw new ScriptRuntimeException("Unable to parse date");

            // Dates before 1970 come back as nil; see GetUnixTime.
            return GetUnixTime(dateTime);
        }

        [MoonSharpModuleMethod(Name = "tostring")]
        public static DynValue ToString(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count != 2)
                throw new ScriptRuntimeException("wrong number of arguments to 'tostring'");

            var timestamp = args.AsType(0, "tostring", DataType.Number).Number;

            var pattern = args.AsType(1, "tostring", DataType.String).String;

            try
            {
                // The timestamp becomes a UTC DateTime, which is then formatted with the current
                // culture.
                return DynValue.NewString(FromUnixTime(timestamp).ToString(pattern));
            }
            catch (Exception)
            {
                throw new ScriptRuntimeException("Unable to convert date");
            }
        }

        [MoonSharpModuleMethod(Name = "totimetable")]
        public static DynValue ToTimeTable(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count != 1)
                throw new ScriptRuntimeException("wrong number of arguments to 'totimetable'");

            var dateTime = FromUnixTime(args.AsType(0, "totimetable", DataType.Number).Number);

            var timeTable = new Table(executionContext.GetScript());
            timeTable.Set("year", DynValue.NewNumber(dateTime.Year));
            timeTable.Set("month", DynValue.NewNumber(dateTime.Month));
            timeTable.Set("day", DynValue.NewNumber(dateTime.Day));
            timeTable.Set("hour", DynValue.NewNumber(dateTime.Hour));
            timeTable.Set("min", DynValue.NewNumber(dateTime.Minute));
            timeTable.Set("sec", DynValue.NewNumber(dateTime.Second));
            // DayOfWeek counts Sunday as 0, so adding one gives Lua's numbering with Sunday as 1.
            // Timestamp 0 is Thursday 1 January 1970, which gives wday 5 and yday 1.
            timeTable.Set("wday", DynValue.NewNumber((int)dateTime.DayOfWeek + 1));
            timeTable.Set("yday", DynValue.NewNumber(dateTime.DayOfYear));
            // No time zone is applied, so daylight saving time is reported as false.
            timeTable.Set("isdst", DynValue.NewBoolean(false));

            return DynValue.NewTable(timeTable);
        }

        /// <summary>
        /// Arguments come in start/end pairs: the first pair is the shift and each later pair is a
        /// pause. Each value is either a time string or a Unix timestamp of which only the time of
        /// day is used. The result is the shift length in seconds minus the part of each pause that
        /// falls inside the shift.
        /// </summary>
        [MoonSharpModuleMethod(Name = "calculateshiftduration")]
        public static DynValue CalculateShiftDuration(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count < 2)
            {
                throw new ScriptRuntimeException("At least the start and end time must be set.");
            }

            if (args.Count % 2 != 0)
            {
                throw new ScriptRuntimeException("All intervals need a matching end time");
            }

            var from = default(DateTime);
            var to = default(DateTime);

            if (args[0].Type == DataType.String)
            {
                string start = args[0].String;
                string end = args[1].String;

                // Prefixing a fixed date makes TryParse read only a time of day, so "22:00"
                // becomes 0001-01-01 22:00 and start and end land on the same day.
                if (!DateTime.TryParse("0001/01/01 " + start, CultureInfo.InvariantCulture, DateTimeStyles.None, out from))
                {
                    throw new ScriptRuntimeException($"'{start}' is not a valid time.");
                }

                if (!DateTime.TryParse("0001/01/01 " + end, CultureInfo.InvariantCulture, DateTimeStyles.None, out to))
                {
                    throw new ScriptRuntimeException($"'{end}' is not a valid time.");
                }
            }
            else
            {
                var unixFrom = args.AsType(0, "start", DataType.Number).Number;
                var unixTo = args.AsType(1, "end", DataType.Number).Number;

                from = FromUnixTime(unixFrom);
                // Rebuilding the value keeps the hour, minute and second of the UTC time and drops
                // fractions of a second, so timestamps from different days compare like plain
                // times.
                from = new DateTime(1, 1, 1, from.Hour, from.Minute, from.Second);
                to = FromUnixTime(unixTo);
                to = new DateTime(1, 1, 1, to.Hour, to.Minute, to.Second);
            }

            // An end before the start means the shift crosses midnight, so the end moves to the
            // next day: 22:00 to 06:00 becomes day 1 22:00 to day 2 06:00, which is 28800 seconds.
            if (to < from)
            {
                to = to.AddDays(1);
            }

            var secondsBetweenShift = (int)to.Subtract(from).TotalSeconds;

            // Stepping by two from index 2 reads each pause pair, and the even count checked above
            // guarantees that i + 1 exists.
            for (int i = 2; i < args.Count - 1; i += 2)
            {
                var pauseStart = default(DateTime);
                var pauseEnd = default(DateTime);

                if (args[i].Type == DataType.String)
                {
                    string shiftStart = args[i].String;
                    string shiftEnd = args[i + 1].String;

                    if (!DateTime.TryParse("0001/01/01 " + shiftStart, CultureInfo.InvariantCulture, DateTimeStyles.None, out pauseStart))
                    {
                        throw new ScriptRuntimeException($"'{shiftStart}' is not a valid time.");
                    }

                    if (!DateTime.TryParse("0001/01/01 " + shiftEnd, CultureInfo.InvariantCulture, DateTimeStyles.None, out pauseEnd))
                    {
                        throw new ScriptRuntimeException($"'{shiftEnd}' is not a valid time.");
                    }
                }
                else
                {
                    var unixPauseStart = args.AsType(i, "pauseStart", DataType.Number).Number;
                    var unixPauseEnd = args.AsType(i + 1, "pauseEnd", DataType.Number).Number;

                    pauseStart = FromUnixTime(unixPauseStart);
                    pauseStart = new DateTime(1, 1, 1, pauseStart.Hour, pauseStart.Minute, pauseStart.Second);
                    pauseEnd = FromUnixTime(unixPauseEnd);
                    pauseEnd = new DateTime(1, 1, 1, pauseEnd.Hour, pauseEnd.Minute, pauseEnd.Second);
                }

                // A pause that itself crosses midnight gets the same next-day treatment as the
                // shift.
                if (pauseEnd < pauseStart)
                {
                    pauseEnd = pauseEnd.AddDays(1);
                }

                // In a shift that crosses midnight, a pause ending before the shift start belongs
                // to the next day.
                if (to.Day > from.Day && pauseEnd <= from)
                {
                    // Example: in the 22:00 to 06:00 shift, a pause from 02:00 to 02:30 ends
                    // before 22:00 on day 1, so it moves to day 2 and then lies inside the shift.
                    pauseStart = pauseStart.AddDays(1);
                    pauseEnd = pauseEnd.AddDays(1);
                }

                // Only the overlap of pause and shift is subtracted, clipped at both ends. In the
                // example the full 1800 seconds are removed, leaving 27000.
                if (pauseEnd > from && pauseStart < to)
                {
                    var startTime = pauseStart > from ? pauseStart : from;
                    var endTime = pauseEnd < to ? pauseEnd : to;
                    var pauseSeconds = (int)endTime.Subtract(startTime).TotalSeconds;
                    secondsBetweenShift = secondsBetweenShift - pauseSeconds;
                }

                // Shouldn't be less than 0
                if (secondsBetweenShift < 0)
                {
                    // The check runs after each pause, so overlapping pauses that together remove
                    // more than the shift length stop the call with this error.
                    throw new ScriptRuntimeException("Duration cannot be less than zero. Please check the given time values.");
                }
            }

            return DynValue.NewNumber(secondsBetweenShift);
        }

        // Convert a DateTime into a Unix Timestamp DynValue Number
        private static DynValue GetUnixTime(DateTime dateTime)
        {
            // Subtraction ignores DateTime.Kind, so a local or unspecified value is counted as if
            // it were UTC.
            var unixTimestamp = (dateTime - _epoch).TotalSeconds;
            // Times before the epoch give a negative count and return nil instead of a number.
            return unixTimestamp >= 0 ? DynValue.NewNumber(unixTimestamp) : DynValue.Nil;
        }

        // Convert a Unix Timestamp into a Datetime
        private static DateTime FromUnixTime(double unixtime)
        {
            // Adding to the UTC epoch yields a Utc-kind DateTime, and negative values give dates
            // before 1970.
            return _epoch + TimeSpan.FromSeconds(unixtime);
        }
    }
}
