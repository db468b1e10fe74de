using System;

namespace Wellano.Json
{
	/// <summary>
	/// Holder for implementations of <see cref="IJsonSerializable"/> which can implement only the methods they need.
	/// </summary>
	internal abstract class JsonSerializableObject : IJsonSerializable
	{
		/// <summary>
		/// Called when an object's property is found in a JSON file.
		/// </summary>
		/// <param name="reader">Source of data to de-serialize from.</param>
		/// <param name="member">Name of the property to read.</param>
		/// <remarks>
		/// <para>
		/// The property is not consumed or skipped by the caller.
		/// To save resources, when the property should be discarded then the implementation should call the
		/// <see cref="JsonReader.Skip"/> method.
		/// </para>
		/// <para>
		/// The base implementation calls the <see cref="JsonReader.Skip"/> method to discard any unknown properties.
		/// </para>
		/// </remarks>
		/// <seealso cref="IJsonSerializable.ReadJson"/>
		public virtual void ReadJsonProperty(JsonReader reader, string member) => reader.Skip();

		/// <summary>
		/// Called to write all of an object's properties to JSON.
		/// </summary>
		/// <param name="writer">Target to serialize to.</param>
		/// <remarks>
		/// The base implementation writes nothing to the target and returns.
		/// </remarks>
		public virtual void WriteJsonFields(JsonWriter writer)
		{ }

		#region IJsonSerializable Members

		/// <inheritdoc cref="IJsonSerializable.ReadJson"/>
		public virtual bool ReadJson(JsonReader reader)
		{
			// A missing reader fails here as an argument error, before any input is consumed.
			if (reader == null)
				throw new ArgumentNullException(nameof(reader));

			// A false result means the enclosing array ended or the input ran out, so no object
			// was read. AddObjects relies on this to stop its loop.
			if (!reader.ReadObjectStart())
				return false;

			while (true)
			{
				// ReadName consumes any comma before the name. At the closing brace it returns
				// null with the brace already consumed, so no ReadObjectEnd call follows.
				var propertyName = reader.ReadName();

				if (propertyName == null)
					return true;

				// Each override must consume the whole value, including nested objects and arrays.
				// Anything left over would reach the next ReadName and fail there as "expected
				// name or end of object".
				ReadJsonProperty(reader, propertyName);
			}
		}

		/// <inheritdoc cref="IJsonSerializable.WriteJson"/>
		public void WriteJson(JsonWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException(nameof(writer));

			// The braces are always written here, so WriteJsonFields overrides write only the
			// members between them.
			writer.WriteObjectStart();
			WriteJsonFields(writer);
			writer.WriteObjectEnd();
		}

		#endregion
	}
}
