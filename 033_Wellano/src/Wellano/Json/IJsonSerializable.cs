namespace Wellano.Json
{
	/// <summary>
	/// An object that reads itself from and writes itself to JSON.
	/// </summary>
	internal interface IJsonSerializable
	{
		/// <summary>
		/// Reads the object from the reader.
		/// </summary>
		/// <returns><c>false</c> when no object was read because the enclosing array ended or the input ran out.</returns>
		bool ReadJson(JsonReader reader);

		/// <summary>
		/// Writes the object, braces included, to the writer.
		/// </summary>
		void WriteJson(JsonWriter writer);
	}

	/// <summary>
	/// The kind of token <see cref="JsonReader"/> read last.
	/// </summary>
	internal enum JsonReadResult
	{
		EOF,
		MemberOrElement,
		StartObject,
		EndObject,
		StartArray,
		EndArray,
		Name,
		String,
		True,
		False,
		Null,
		Number,
	}
}
