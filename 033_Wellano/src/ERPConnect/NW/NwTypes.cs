using System;
using System.Runtime.InteropServices;

namespace ERPConnect.NW
{
	/// <summary>Return code of SAP's NetWeaver RFC library (sapnwrfc).</summary>
	internal enum RFC_RC
	{
		RFC_OK = 0,
		RFC_COMMUNICATION_FAILURE = 1,
		RFC_LOGON_FAILURE = 2,
		RFC_ABAP_RUNTIME_FAILURE = 3,
		RFC_ABAP_MESSAGE = 4,
		RFC_ABAP_EXCEPTION = 5,
		RFC_CLOSED = 6,
		RFC_CANCELED = 7,
		RFC_TIMEOUT = 8,
		RFC_MEMORY_INSUFFICIENT = 9,
		RFC_VERSION_MISMATCH = 10,
		RFC_INVALID_PROTOCOL = 11,
		RFC_SERIALIZATION_FAILURE = 12,
		RFC_INVALID_HANDLE = 13,
		RFC_RETRY = 14,
		RFC_EXTERNAL_FAILURE = 15,
		RFC_EXECUTED = 16,
		RFC_NOT_FOUND = 17,
		RFC_NOT_SUPPORTED = 18,
		RFC_ILLEGAL_STATE = 19,
		RFC_INVALID_PARAMETER = 20,
	}

	/// <summary>Direction of a function module parameter, seen from the function module.</summary>
	internal enum RFC_DIRECTION
	{
		RFC_IMPORT = 1,
		RFC_EXPORT = 2,
		RFC_CHANGING = RFC_IMPORT | RFC_EXPORT,
		RFC_TABLES = 4 | RFC_CHANGING,
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct RFC_ERROR_INFO
	{
		public RFC_RC code;
		public int group;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string key;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)] public string message;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)] public string abapMsgClass;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)] public string abapMsgType;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)] public string abapMsgNumber;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 51)] public string abapMsgV1;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 51)] public string abapMsgV2;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 51)] public string abapMsgV3;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 51)] public string abapMsgV4;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct RFC_ATTRIBUTES
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 65)] public string dest;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 101)] public string host;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 101)] public string partnerHost;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)] public string sysNumber;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)] public string sysId;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)] public string client;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 13)] public string user;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)] public string language;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)] public string trace;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)] public string isoLanguage;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)] public string codepage;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)] public string partnerCodepage;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)] public string rfcRole;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)] public string type;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)] public string partnerType;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)] public string rel;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)] public string partnerRel;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)] public string kernelRel;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)] public string cpicConvId;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)] public string progName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)] public string partnerBytesPerChar;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)] public string partnerSystemCodepage;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string partnerIP;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 46)] public string partnerIPv6;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)] public string reserved;

		public override string ToString() =>
			"dest=" + dest + " host=" + host + " partnerHost=" + partnerHost + " sysNumber=" + sysNumber + " sysId=" + sysId +
			" client=" + client + " user=" + user + " language=" + language + " partnerCodepage=" + partnerCodepage +
			" rfcRole=" + rfcRole + " partnerRel=" + partnerRel + " kernelRel=" + kernelRel + " cpicConvId=" + cpicConvId;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct RFC_CONNECTION_PARAMETER
	{
		[MarshalAs(UnmanagedType.LPWStr)] public string name;
		[MarshalAs(UnmanagedType.LPWStr)] public string value;

		public RFC_CONNECTION_PARAMETER(string name, string value)
		{
			this.name = name;
			this.value = value ?? string.Empty;
		}
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct RFC_PARAMETER_DESC
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)] public string name;
		public RFCTYPE type;
		public RFC_DIRECTION direction;
		public uint nucLength;
		public uint ucLength;
		public uint decimals;
		public IntPtr typeDescHandle;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)] public string defaultValue;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)] public string parameterText;
		public byte optional;
		public IntPtr extendedDescription;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct RFC_FIELD_DESC
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)] public string name;
		public RFCTYPE type;
		public uint nucLength;
		public uint nucOffset;
		public uint ucLength;
		public uint ucOffset;
		public uint decimals;
		public IntPtr typeDescHandle;
		public IntPtr extendedDescription;
	}

	[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	internal delegate RFC_RC RFC_SERVER_FUNCTION(IntPtr rfcHandle, IntPtr funcHandle, ref RFC_ERROR_INFO errorInfo);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	internal delegate RFC_RC RFC_FUNC_DESC_CALLBACK(string functionName, RFC_ATTRIBUTES rfcAttributes, ref IntPtr funcDescHandle);
}
