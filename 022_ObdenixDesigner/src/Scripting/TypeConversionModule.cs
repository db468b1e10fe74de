/*
 * Registers Lua functions such as tobyte, todatetime and toopcnodeid that turn script values into
 * .NET or OPC UA values wrapped as userdata. Each exposed method delegates to ToType, which
 * flattens the arguments, converts each one, and returns a single userdata for one argument or an
 * array for several. Numeric targets go through the script number and Convert.ChangeType, while
 * other targets rely on the converter lambda passed in. Several Lua names are aliases for the same
 * target type, for example tofloat and tosingle.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MoonSharp.Interpreter;
using Opc.Ua;
using Guid = System.Guid;

namespace Obdenix.Designer.Scripting;

[MoonSharpModule]
public class TypeConversionModule
{
	/// <summary>
	/// Has no body, so nothing beyond the attributed methods is placed in the tables.
	/// </summary>
	public static void MoonSharpInit(Table globalTable, Table ioTable)
	{
	}

	[MoonSharpModuleMethod(Name = "tobyte")]
	public static DynValue ToByte(ScriptExecutionContext executionContext, CallbackArguments args)
	{
		// nameof passes the C# method name, so error messages say 'ToByte' rather than the Lua
		// name tobyte.
		return ToType<byte>(nameof(ToByte), args);
	}

	[MoonSharpModuleMethod(Name = "tosbyte")]
	public static DynValue ToSByte(ScriptExecutionContext executionContext, CallbackArguments args)
	{
		return ToType<sbyte>(nameof(ToSByte), args);
	}

	[MoonSharpModuleMethod(Name = "tofloat")]
	public static DynValue ToFloat(ScriptExecutionContext executionContext, CallbackArguments args)
	{
		return ToType<float>(nameof(ToFloat), args);
	}

	[MoonSharpModuleMethod(Name = "tosingle")]
	public static DynValue ToSingle(ScriptExecutionContext executionContext, CallbackArguments args)
	{
		return ToType<float>(nameof(ToSingle), args);
	}

	[MoonSharpModuleMethod(Name = "toshort")]
	public static DynValue ToShort(ScriptExecutionContext executionContext, CallbackArguments args)
	{
		return ToType<short>(nameof(ToShort), args);
	}
	
	[MoonSharpModuleMethod(Name = "toint16")]
	public static DynValue ToInt16(ScriptExecutionContext executionContext, CallbackArguments args)
	{
		return ToType<short>(nameof(ToInt16), args);
	}

	[MoonSharpModuleMethod(Name = "toushort")]
	public static DynValue ToUShort(ScriptExecutionContext executionContext, CallbackArguments args)
	{
		return ToType<ushort>(nameof(ToUShort), args);
	}
	
	[MoonSharpModuleMethod(Name = "touint16")]
	public static DynValue ToUInt16(ScriptExecutionContext executionContext, CallbackArguments args)
	{
		return ToType<ushort>(nameof(ToUInt16), args);
	}

	[MoonSharpModuleMethod(Name = "toint")]
	public static DynValue ToInt(ScriptExecutionContext executionContext, CallbackArguments args)
	{
		return ToType<int>(nameof(ToInt), args);
	}
	
	[MoonSharpModuleMethod(Name = "toint32")]
	public static DynValue ToInt32(ScriptExecutionContext executionContext, CallbackArguments args)
	{
		return ToType<int>(nameof(ToInt32), args);
	}
	
	[MoonSharpModuleMethod(Name = "touint")]
	public static DynValue ToUInt(ScriptExecutionContext executionContext, CallbackArguments args)
	{
		return ToType<uint>(nameof(ToUInt), args);
	}
	
	[MoonSharpModuleMethod(Name = "touint32")]
	public static DynValue ToUInt32(ScriptExecutionContext executionContext, CallbackArguments args)
	{
		return ToType<uint>(nameof(ToUInt32), args);
	}
	
	[MoonSharpModuleMethod(Name = "tolong")]
	public static DynValue ToLong(ScriptExecutionContext executionContext, CallbackArguments args)
	{
		return ToType<long>(nameof(ToLong), args);
	}
	
	[MoonSharpModuleMethod(Name = "toint64")]
	public static DynValue ToInt64(ScriptExecutionContext executionContext, CallbackArguments args)
	{
		return ToType<long>(nameof(ToInt64), args);
	}
	
	[MoonSharpModuleMethod(Name = "toulong")]
	public static DynValue ToULong(ScriptExecutionContext executionContext, CallbackArguments args)
	{
		return ToType<ulong>(nameof(ToULong), args);
	}
	
	[MoonSharpModuleMethod(Name = "touint64")]
	public static DynValue ToUInt64(ScriptExecutionContext executionContext, CallbackArguments args)
	{
		return ToType<ulong>(nameof(ToUInt64), args);
	}
	
	[MoonSharpModuleMethod(Name = "todatetime")]
	public static DynValue ToDateTime(ScriptExecutionContext executionContext, CallbackArguments args)
	{
		// Strings are matched exactly against the listed formats with invariant culture; an empty
		// string gives the current local time, and time-only formats such as HHmm ("0930") take
		// today's date.
		return ToType<DateTime>(nameof(ToDateTime), args, value =>
		{
			if (value.Type == DataType.String)
			{
				if (value.String.IsNullOrEmpty())
				{
					return DateTime.Now;
				}

				if (DateTime.TryParseExact(value.String, new string[]{"yyyyMMdd", "yyyyMMddHHmm", "yyyyMMddHHmmss", "HHmm", "HHmmss"}, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
				{
					return result;
				}
			}
			
			// DateTime userdata passes through unchanged; anything else ends in
			// InvalidCastException, which ToType reports as a bad argument.
			if (value.Type == DataType.UserData && value.UserData.Object is DateTime dt)
			{
				return dt;
			}

			throw new InvalidCastException();
		});
	}

	[MoonSharpModuleMethod(Name = "toguid")]
	public static DynValue ToGuid(ScriptExecutionContext executionContext, CallbackArguments args)
	{
		return ToType<Guid>(nameof(ToGuid), args, value =>
		{
			if (value.Type == DataType.String && Guid.TryParse(value.String, out var result))
			{
				return result;
			}

			if (value.Type == DataType.UserData && value.UserData.Object is Guid uuid)
			{
				return uuid;
			}

			throw new InvalidCastException();
		});
	}

	[MoonSharpModuleMethod(Name = "toopcuuid")]
	public static DynValue ToOpcUuid(ScriptExecutionContext executionContext, CallbackArguments args)
	{
		return ToType<Uuid>(nameof(ToOpcUuid), args, value =>
		{
			// Accepts the same inputs as toguid, a parseable GUID string or Guid userdata, and
			// wraps the result in an OPC UA Uuid.
			if (value.Type == DataType.String && Guid.TryParse(value.String, out var result))
			{
				return new Uuid(result);
			}

			if (value.Type == DataType.UserData && value.UserData.Object is Guid uuid)
			{
				return new Uuid(uuid);
			}

			throw new InvalidCastException();
		});
	}

	[MoonSharpModuleMethod(Name = "toopcnodeid")]
	public static DynValue ToOpcNodeId(ScriptExecutionContext executionContext, CallbackArguments args)
	{
		return ToType<ExpandedNodeId>(nameof(ToOpcNodeId), args, value =>
		{
			if (value.Type == DataType.String)
			{
				try
				{
					var text = value.String;

					// A "nsu=" prefix splits at the first ';': "nsu=urn:x;i=5" gives namespace URI
					// "urn:x" and identifier text "i=5" for the ExpandedNodeId constructor.
					if (text.StartsWith("nsu=", StringComparison.Ordinal))
					{
						var i = text.IndexOf(';');
						// This exception, like any parse failure below, is swallowed by the empty
						// catch, so control falls through to the userdata check and the final
						// generic InvalidCastException.
						if (i == -1) throw new InvalidCastException("Invalid namespace URI.");
						var namespaceUri = text.Substring(4, i - 4);
						text = text.Substring(i + 1);

						return new ExpandedNodeId(text, namespaceUri);
					}
					else
					{
						// Without the prefix the string is parsed as a NodeId, which the lambda
						// returns through an implicit conversion to ExpandedNodeId.
						return NodeId.Parse(text);
					}
				}
				catch
				{
				}
			}

			if (value.Type == DataType.UserData && value.UserData.Object is NodeId nodeId)
			{
				return new ExpandedNodeId(nodeId);
			}

			throw new InvalidCastException();
		});
	}
	
	[MoonSharpModuleMethod(Name = "toopcvariant")]
	public static DynValue ToOpcVariant(ScriptExecutionContext executionContext, CallbackArguments args)
	{
		// T is inferred as Variant from the lambda's return type.
		return ToType(nameof(ToOpcVariant), args, value =>
		{
			if  (value.Type == DataType.UserData && value.UserData.Object is Variant variant)
			{
				return variant;
			}

			// Non-Variant values are turned into a plain object first; if the Variant constructor
			// rejects it, the failure becomes InvalidCastException.
			var objectValue = value.ToObjectValue();
			
			try
			{
				return new Variant(objectValue);
			}
			catch
			{
			}

			throw new InvalidCastException();
		});
	}
	
		
	[MoonSharpModuleMethod(Name = "toopclocalizedtext")]
	public static DynValue ToOpcLocalizedText(ScriptExecutionContext executionContext, CallbackArguments args)
	{
		return ToType(nameof(ToOpcLocalizedText), args, value =>
		{
			if (value.Type == DataType.String)
			{
				var text = value.String ?? string.Empty;
				var i = text.IndexOf(':');
				string locale = null;

				if (i > -1)
				{
					// A colon at index 2 or 5 marks a locale prefix: "en-US:Hello" gives locale
					// "en-US" and text "Hello", "de:" gives empty text, while "abc:def" keeps the
					// whole string with no locale.
					if (i == 2 || i == 5)
					{
						locale = text.Substring(0, i);
						text = text.Length > (++i) ? text.Substring(i) : string.Empty;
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

			if (value.Type == DataType.UserData && value.UserData.Object is LocalizedText localizedText)
			{
				return localizedText;
			}

			throw new InvalidCastException();
		});
	}

	private static DynValue ToType<T>(string funcName, CallbackArguments args, Func<DynValue, T> convertFunc = null)
	{
		// Zero arguments are rejected before conversion; tuples are then flattened so each value
		// is checked and indexed separately.
		if (args.Count < 1)
		{
			throw new ScriptRuntimeException($"wrong number of arguments to '{funcName}'");
		}

		var objects = args.ToFlatList().ToArray();
		var list = new List<T>();
		var type = typeof(T);
		var isNumeric = type.IsNumericType();

		for (var i = 0; i < objects.Length; i++)
		{
			var arg = objects[i];

			// Nil or NaN is rejected for every target type, including non-numeric ones.
			if (arg == null || arg.IsNilOrNan())
			{
				throw ScriptRuntimeException.BadArgument(i, funcName, $"unable to convert to type '{type.Name}'");
			}

			try
			{
				if (isNumeric)
				{
					// Numbers and numeric strings convert; ChangeType then rounds halves to even
					// and overflows outside the range of T, so tobyte(300) fails and toint(2.5)
					// gives 2.
					var number = arg.CastToNumber();
					
					if (!number.HasValue)
					{
						throw ScriptRuntimeException.BadArgument(i, funcName, $"unable to convert value of type {arg.Type} to number type");
					}
					
					list.Add((T) Convert.ChangeType(number, type));
				}
				else
				{
					// Non-numeric targets use convertFunc, which defaults to null when a caller
					// passes none.
					list.Add(convertFunc.GetOrThrowIfNull(nameof(convertFunc))(arg));
				}
			}
			catch (ScriptRuntimeException)
			{
				// Rethrowing keeps the specific BadArgument messages raised inside the try instead
				// of replacing them with the generic one below.
				throw;
			}
			catch (Exception)
			{
				// Any other failure, such as overflow or InvalidCastException from a converter,
				// becomes a bad-argument error for that index.
				throw ScriptRuntimeException.BadArgument(i, funcName, $"unable to convert value");
			}
		}

		// One argument returns the value itself; more return a T[] in argument order.
		if (list.Count == 1)
		{
			return UserData.Create(list[0]);
		}

		return UserData.Create(list.ToArray());
	}

}
