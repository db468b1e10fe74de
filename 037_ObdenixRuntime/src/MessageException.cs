/*
 * Exception whose ShowMessageOnly flag survives serialization: GetObjectData writes it under a
 * fixed key, and the protected constructor reads it back under the same key.
 */
using System;
using System.Runtime.Serialization;

namespace Obdenix.Runtime
{
	[Serializable]
	public class MessageException : Exception
	{
		public bool ShowMessageOnly { get; set; }

		public MessageException(string message) : base(message) { }

		/// <summary>
		/// The message is built by applying the ReplaceWith string extension to the format and
		/// arguments before it reaches the base constructor.
		/// </summary>
		public MessageException(string format, params object[] args)
			: base(format.ReplaceWith(args)) { }

		protected MessageException(
			SerializationInfo info,
			StreamingContext context)
			: base(info, context)
		{
			ShowMessageOnly = info.GetBoolean("ShowMessageOnly");
		}

		public override void GetObjectData(
			SerializationInfo info,
			StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("ShowMessageOnly", ShowMessageOnly);
		}
	}
}
