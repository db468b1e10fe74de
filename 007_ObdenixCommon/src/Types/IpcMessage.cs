/*
 * An IPC request that names a procedure, carries string parameters, and converts to and from JSON
 * through Newtonsoft.Json.
 */
using System.Collections.Generic;

namespace Obdenix.Common.Types
{
	public class IpcMessage
	{
		/// <summary>
		/// Parameter has no setter, so it is created here and is never null on a new instance.
		/// </summary>
		public IpcMessage()
		{
			Parameter = new Dictionary<string, string>();
		}

		public IpcMessageType Procedure { get; set; }

		public Dictionary<string, string> Parameter { get; }

		public string ToJson()
		{
			return Newtonsoft.Json.JsonConvert.SerializeObject(this);
		}

		public static IpcMessage FromJson(string json)
		{
			return Newtonsoft.Json.JsonConvert.DeserializeObject<IpcMessage>(json);
		}
	}
}
