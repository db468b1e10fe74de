using System;
using System.Collections.Generic;
using System.Linq;
using MoonSharp.Interpreter;
using Obdenix.Runtime.ConnectionManager;
using Opc.Ua;


namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// Exposes the conversion functions as global script functions; every one of them funnels into
    /// ToType, so argument checks and error messages are shared.
    /// </summary>
    [MoonSharpModule]
    public class TypeConversionModule
    {
        /// <summary>
        /// Required by the module registration; this module needs no extra globals, so the body
        /// stays empty.
        /// </summary>
        public static void MoonSharpInit(Table globalTable, Table ioTable)
        {
        }

        /// <summary>
        /// Wird zu 'tobyte(...)' kompiliert.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="args"></param>
        /// <returns>Konvertiert den Wert in einen byte Typ.</returns>
        [MoonSharpModuleMethod(Name = "tobyte")]
        public static DynValue ToByte(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Numeric targets skip the converter delegate entirely and go through the script
            // number path inside ToType.
            return ToType<byte>(nameof(ToByte), args);
        }

        /// <summary>
        /// Wird zu 'tosbyte(...)' kompiliert.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="args"></param>
        /// <returns>Konvertiert den Wert in einen sbyte Typ.</returns>
        [MoonSharpModuleMethod(Name = "tosbyte")]
        public static DynValue ToSByte(ScriptExecutionContext executionContext, CallbackArguments args)
        {
           return ToType<sbyte>(nameof(ToSByte), args);
        }

        /// <summary>
        /// Wird zu 'tofloat(...)' kompiliert.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="args"></param>
        /// <returns>Konvertiert den Wert in einen float Typ.</returns>
        [MoonSharpModuleMethod(Name = "tofloat")]
        public static DynValue ToFloat(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return ToType<float>(nameof(ToFloat), args);
        }

        /// <summary>
        /// Wird zu 'tosingle(...)' kompiliert.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="args"></param>
        /// <returns>Konvertiert den Wert in einen single Typ. Gleich zu ToFloat.</returns>
        [MoonSharpModuleMethod(Name = "tosingle")]
        public static DynValue ToSingle(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Same target type as tofloat; both names exist so scripts can use either spelling.
            return ToType<float>(nameof(ToSingle), args);
        }

        /// <summary>
        /// Wird zu 'toshort(...)' kompiliert.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="args"></param>
        /// <returns>Konvertiert den Wert in einen short Typ.</returns>
        [MoonSharpModuleMethod(Name = "toshort")]
        public static DynValue ToShort(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return ToType<short>(nameof(ToShort), args);
        }

        /// <summary>
        /// Wird zu 'toint16(...)' kompiliert.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="args"></param>
        /// <returns>Konvertiert den Wert in einen int16 Typ. Gleich zu ToShort.</returns>
        [MoonSharpModuleMethod(Name = "toint16")]
        public static DynValue ToInt16(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return ToType<short>(nameof(ToInt16), args);
        }

        /// <summary>
        /// Wird zu 'toushort(...)' kompiliert.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="args"></param>
        /// <returns>Konvertiert den Wert in einen ushort Typ.</returns>
        [MoonSharpModuleMethod(Name = "toushort")]
        public static DynValue ToUShort(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return ToType<ushort>(nameof(ToUShort), args);
        }

        /// <summary>
        /// Wird zu 'touint16(...)' kompiliert.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="args"></param>
        /// <returns>Konvertiert den Wert in einen uint16 Typ.</returns>
        [MoonSharpModuleMethod(Name = "touint16")]
        public static DynValue ToUInt16(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return ToType<ushort>(nameof(ToUInt16), args);
        }

        /// <summary>
        /// Wird zu 'toint(...)' kompiliert.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="args"></param>
        /// <returns>Konvertiert den Wert in einen int Typ.</returns>
        [MoonSharpModuleMethod(Name = "toint")]
        public static DynValue ToInt(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return ToType<int>(nameof(ToInt), args);
        }

        /// <summary>
        /// Wird zu 'toint32(...)' kompiliert.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="args"></param>
        /// <returns>Konvertiert den Wert in einen int32 Typ. Gleich zu ToInt.</returns>
        [MoonSharpModuleMethod(Name = "toint32")]
        public static DynValue ToInt32(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return ToType<int>(nameof(ToInt32), args);
        }

        /// <summary>
        /// Wird zu 'touint(...)' kompiliert.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="args"></param>
        /// <returns>Konvertiert den Wert in einen uint Typ.</returns>
        [MoonSharpModuleMethod(Name = "touint")]
        public static DynValue ToUInt(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return ToType<uint>(nameof(ToUInt), args);
        }

        /// <summary>
        /// Wird zu 'touint32(...)' kompiliert.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="args"></param>
        /// <returns>Konvertiert den Wert in einen uint32 Typ. Gleich zu ToUInt.</returns>
        [MoonSharpModuleMethod(Name = "touint32")]
        public static DynValue ToUInt32(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return ToType<uint>(nameof(ToUInt32), args);
        }

        /// <summary>
        /// Wird zu 'tolong(...)' kompiliert.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="args"></param>
        /// <returns>Konvertiert den Wert in einen long Typ.</returns>
        [MoonSharpModuleMethod(Name = "tolong")]
        public static DynValue ToLong(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return ToType<long>(nameof(ToLong), args);
        }

        /// <summary>
        /// Wird zu 'toint64(...)' kompiliert.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="args"></param>
        /// <returns>Konvertiert den Wert in einen int64 Typ. Gleich zu ToLong.</returns>
        [MoonSharpModuleMethod(Name = "toint64")]
        public static DynValue ToInt64(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return ToType<long>(nameof(ToInt64), args);
        }

        /// <summary>
        /// Wird zu 'toulong(...)' kompiliert.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="args"></param>
        /// <returns>Konvertiert den Wert in einen ulong Typ.</returns>
        [MoonSharpModuleMethod(Name = "toulong")]
        public static DynValue ToULong(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return ToType<ulong>(nameof(ToULong), args);
        }

        /// <summary>
        /// Wird zu 'touint64(...)' kompiliert.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="args"></param>
        /// <returns>Konvertiert den Wert in einen uint64 Typ. Gleich zu ToULong.</returns>
        [MoonSharpModuleMethod(Name = "touint64")]
        public static DynValue ToUInt64(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return ToType<ulong>(nameof(ToUInt64), args);
        }

        /// <summary>
        /// Wird zu 'todatetime(...)' kompiliert.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="args"></param>
        /// <returns>Konvertiert den Wert in einen <see cref="DateTime"/> Typ.</returns>
        [MoonSharpModuleMethod(Name = "todatetime")]
        public static DynValue ToDateTime(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // DateTime is not numeric, so the delegate below does all the work for each argument.
            return ToType<DateTime>(nameof(ToDateTime), args, value =>
            {
                // If value is a string, try to parse it ...
                if (value.Type == DataType.String)
                {
                    // ... but if string is null or empty, give it a valid DateTime value.
                    if (value.String.IsNotNullOrEmpty() is false)
                    {
                        // An empty string yields the current local time instead of failing, so
                        // callers never get an error for blank input.
                        return DateTime.Now;
                    }

                    // Only these exact invariant layouts are accepted; for example "20240131"
                    // becomes midnight of that day, while "2024-01-31" falls through to the cast
                    // error.
                    if (DateTime.TryParseExact(value.String, new[] { "yyyyMMdd", "yyyyMMddHHmm", "yyyyMMddHHmmss", "HHmm", "HHmmss" }, 
                        System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var result))
                    {
                        return result;
                    }
                }
                else if (value.Type == DataType.UserData && value.UserData.Object is DateTime dt)
                {
                    // If the object is already of type DateTime, just return it.
                    return dt;
                }

                // Reached for numbers, tables and unparsable strings; ToType turns this into a
                // bad-argument error naming the position.
                throw new System.InvalidCastException();
            });
        }

        /// <summary>
        /// Wird zu 'toguid(...)' kompiliert.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="args"></param>
        /// <returns>Konvertiert den Wert in einen <see cref="Guid"/> Typ.</returns>
        [MoonSharpModuleMethod(Name = "toguid")]
        public static DynValue ToGuid(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return ToType<Guid>(nameof(ToGuid), args, value =>
            {
                // Accepts any format Guid.TryParse understands, with or without braces and dashes.
                if (value.Type == DataType.String && Guid.TryParse(value.String, out var result))
                {
                    return result;
                }
                else if (value.Type == DataType.UserData && value.UserData.Object is Guid guid)
                {
                    return guid;
                }

                throw new System.InvalidCastException();
            });
        }

        /// <summary>
        /// Wird zu 'toopcuuid(...)' kompiliert.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="args"></param>
        /// <returns>Konvertiert den Wert in einen <see cref="Opc.Ua.Uuid"/> Typ.</returns>
        [MoonSharpModuleMethod(Name = "toopcuuid")]
        public static DynValue ToOpcUuid(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Parsing is done as Guid and then converted, so the accepted text is the same as for
            // toguid.
            return ToType<Uuid>(nameof(ToOpcUuid), args, value =>
            {
                if (value.Type == DataType.String && Guid.TryParse(value.String, out var result))
                {
                    return (Uuid)result;
                }
                else if (value.Type == DataType.UserData && value.UserData.Object is Guid guid)
                {
                    return (Uuid)guid;
                }

                throw new System.InvalidCastException();
            });
        }

        /// <summary>
        /// Wird zu 'toopcnodeid(...)' kompiliert.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="args"></param>
        /// <returns>Konvertiert den Wert in einen <see cref="NodeId"/> Typ.</returns>
        [MoonSharpModuleMethod(Name = "toopcnodeid")]
        public static DynValue ToOpcNodeId(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Results are always ExpandedNodeId, even when the input is a plain NodeId string or
            // object.
            return ToType<ExpandedNodeId>(nameof(ToOpcNodeId), args, value =>
            {
                if (value.Type == DataType.String)
                {
                    try
                    {
                        var s = value.String;

                        // A namespace URI prefix such as "nsu=urn:x;i=5" is split at the first
                        // semicolon: "urn:x" becomes the URI and "i=5" the identifier.
                        if (s.StartsWith("nsu=", StringComparison.Ordinal))
                        {
                            var index = s.IndexOf(';');
                            if (index == -1)
                            {
                                throw new System.InvalidCastException("Invalid namespace URI.");
                            }

                            // Four is the length of the "nsu=" prefix.
                            var nsu = s.Substring(4, index - 4);
                            s = s.Substring(index + 1);

                            return new ExpandedNodeId(s, nsu);
                        }

                        // Without the URI prefix, the standard NodeId text form applies, for
                        // example "ns=2;s=Motor".
                        return NodeId.Parse(s);
                    }
                    catch
                    {
                    }
                }
                else if (value.Type == DataType.UserData)
                {
                    // Accepts NodeId objects and anything deriving from it; other userdata is
                    // rejected.
                    var userData = value.UserData.Object as NodeId;

                    if (userData != null)
                    {
                        return userData;
                    }
                }

                throw new System.InvalidCastException();
            });
        }

        /// <summary>
        /// Wird zu 'toopcvariant(...)' kompiliert.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="args"></param>
        /// <returns>Konvertiert den Wert in einen <see cref="Variant"/> Typ.</returns>
        [MoonSharpModuleMethod(Name = "toopcvariant")]
        public static DynValue ToOpcVariant(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return ToType<Variant>(nameof(ToOpcVariant), args, value =>
            {
                // An existing Variant passes through unchanged so it is not wrapped a second time.
                if (value.Type == DataType.UserData && value.UserData.Object is Variant variant)
                {
                    return variant;
                }

                // Everything else is unwrapped to a CLR object first; the Variant constructor
                // throws for unsupported types, which becomes a cast error.
                var objValue = value.ToObjectValue();

                try
                {
                    return new Variant(objValue);
                }
                catch
                {
                }

                throw new System.InvalidCastException();
            });
        }

        /// <summary>
        /// Wird zu 'toopclocalizedtext(...)' kompiliert.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="args"></param>
        /// <returns>Konvertiert den Wert in einen <see cref="LocalizedText"/> Typ.</returns>
        [MoonSharpModuleMethod(Name = "toopclocalizedtext")]
        public static DynValue ToOpcLocalizedText(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return ToType<LocalizedText>(nameof(ToOpcLocalizedText), args, value =>
            {
                if (value.Type == DataType.String)
                {
                    var text = value.String ?? string.Empty;
                    // A leading locale is detected only by the position of the first colon: index
                    // 2 fits "de:Text", index 5 fits "en-US:Text".
                    var index = text.IndexOf(':');

                    string locale = null;

                    // A colon at any other position is kept as part of the text, so "Time: 12:00"
                    // has no locale.
                    if (index > -1)
                    {
                        if (index == 2 || index == 5)
                        {
                            locale = text.Substring(0, index);
                            // The index is advanced past the colon; "de:" with nothing after it
                            // gives an empty text rather than an out-of-range substring.
                            text = text.Length > ++index ? text.Substring(index) : string.Empty;
                        }
                    }
                    
                    try
                    {
                        return locale == null ? new LocalizedText(text) : new LocalizedText(locale, text);
                    }
                    catch
                    {
                    }
                }
                else if (value.Type == DataType.UserData)
                {
                    var userData = value.UserData.Object as LocalizedText;

                    if (userData != null)
                    {
                        return userData;
                    }
                }
                
                throw new System.InvalidCastException();
            });
        }

        /// <summary>
        /// Converts every argument, including elements of flattened tables, and returns one value
        /// for one result or an array for several.
        /// </summary>
        private static DynValue ToType<T>(string funcName, CallbackArguments args, Func<DynValue, T> convertFunc = null)
        {
            // At least one argument is required; extra arguments are converted too rather than
            // ignored.
            if (args.Count < 1)
            {
                throw new ScriptRuntimeException($"wrong number of arguments to '{funcName}'");
            }

            // Flattening means the index in error messages refers to the flattened position, not
            // necessarily the original argument number.
            var argsArray = args.ToFlatList().ToArray();
            var resultList = new List<T>();
            var type = typeof(T);
            var isNumeric = type.IsNumericType();

            for (var i = 0; i < argsArray.Length; i++)
            {
                var arg = argsArray[i];

                // Nil and NaN are rejected up front for every target type, so converters never see
                // them.
                if (arg is null || arg.IsNilOrNan())
                {
                    throw ScriptRuntimeException.BadArgument(i, funcName, $"unable to convert to type '{type.Name}'");
                }

                try
                {
                    if (isNumeric)
                    {
                        // Strings holding numbers are accepted here as well as numbers.
                        var number = arg.CastToNumber();

                        if (!number.HasValue)
                        {
                            throw ScriptRuntimeException.BadArgument(i, funcName, $"unable to convert value of type {arg.Type} to number type");
                        }

                        // Convert.ChangeType rounds fractional values and throws on out-of-range
                        // values, for example 300 to byte; that overflow becomes "unable to
                        // convert value".
                        resultList.Add((T)Convert.ChangeType(number, type));
                    }
                    else
                    {
                        // Non-numeric targets must supply a converter; without one this throws and
                        // surfaces as the same generic error.
                        resultList.Add(convertFunc.GetOrThrowIfNull(nameof(convertFunc))(arg));
                    }
                }
                catch (ScriptRuntimeException)
                {
                    // Errors already carrying a script message are passed on unchanged instead of
                    // being replaced by the generic one.
                    throw;
                }
                catch (Exception)
                {
                    throw ScriptRuntimeException.BadArgument(i, funcName, "unable to convert value");
                }
            }

            if (resultList.Count == 1)
            {
                // Results are returned as userdata, not script numbers, so script arithmetic on
                // them depends on userdata handling.
                return UserData.Create(resultList[0]);
            }

            return UserData.Create(resultList.ToArray());
        }
    }
}
