using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Wellano.Common;
using Encoding = Wellano.Common.Encoding;

namespace Wellano.Json
{
	/// <summary>
	/// Class to de-serialize objects from JSON.
	/// </summary>
	internal sealed class JsonReader
	{
		/// <summary>
		/// readResult is the only lookahead. Every parse routine leaves it on the first character
		/// not yet consumed, and -1 marks the end of input.
		/// </summary>
		readonly System.IO.TextReader textReader;

		int readResult;

		readonly StringBuilder tokenBuilder = new StringBuilder();
		readonly char[] tokenBuffer = new char[4];

		/// <summary>
		/// For example "PT01H02M03.004S" gives 1 hour, 2 minutes, 3 seconds and 4 milliseconds.
		/// Every field must have exactly the digit count shown.
		/// </summary>
		static readonly Regex DurationPattern = new Regex(@"^PT(\d\d)H(\d\d)M(\d\d).(\d\d\d)S$", RegexOptions.Compiled);

		/// <summary>
		/// Create a new reader from the specified text.
		/// </summary>
		/// <param name="textReader">The source text.</param>
		public JsonReader(System.IO.TextReader textReader)
		{
			if (textReader is null)
				throw new ArgumentNullException(nameof(textReader));

			this.textReader = textReader;

			// Move on to the first character.
			this.ReadCharacter();
		}

		void AssertNotEof()
		{
			// Once the end of input has been seen, any further read throws. Reading past the end
			// therefore fails with "unexpected EOF" instead of returning -1 over and over.
			if (-1 == this.readResult)
				throw new JsonException("unexpected EOF");
		}

		void ReadCharacter()
		{
			this.AssertNotEof();
			this.readResult = this.textReader.Read();
		}

		void SkipWhitespace()
		{
			// Only the four JSON whitespace characters are skipped. Any other character ends the
			// skip and is treated as the start of a token.
			while (' ' == this.readResult || '\n' == this.readResult || '\r' == this.readResult || '\t' == this.readResult)
			{
				this.ReadCharacter();
			}
		}

		static int ParseHexDigit(char c)
		{
			if (c >= '0' && c <= '9')
				return checked(c - '0');

			if (c >= 'A' && c <= 'F')
				return checked(c - 'A' + 10);

			if (c >= 'a' && c <= 'f')
				return checked(c - 'a' + 10);

			throw new JsonException("expected hexadecimal number");
		}

		void ParseEscapeSequence()
		{
			this.ReadCharacter();
			this.AssertNotEof();

			switch (this.readResult)
			{
				case '"':
					this.tokenBuilder.Append('"');
					break;

				case '\\':
					this.tokenBuilder.Append('\\');
					break;

				case '/':
					this.tokenBuilder.Append('/');
					break;

				case 'b':
					this.tokenBuilder.Append('\b');
					break;

				case 'f':
					this.tokenBuilder.Append('\f');
					break;

				case 'n':
					this.tokenBuilder.Append('\n');
					break;

				case 'r':
					this.tokenBuilder.Append('\r');
					break;

				case 't':
					this.tokenBuilder.Append('\t');
					break;

				case 'u':
					// ReadBlock reads straight from textReader and bypasses readResult. readResult
					// still holds the 'u' until ParseString's next ReadCharacter moves past the
					// four digits.
					var read = this.textReader.ReadBlock(this.tokenBuffer, 0, 4);

					if (read != 4)
						throw new JsonException("expected hexadecimal number");

					var d1 = ParseHexDigit(this.tokenBuffer[0]);
					var d2 = ParseHexDigit(this.tokenBuffer[1]);
					var d3 = ParseHexDigit(this.tokenBuffer[2]);
					var d4 = ParseHexDigit(this.tokenBuffer[3]);

					// For example the digits "00e9" give 0x00E9. Only one UTF-16 unit is produced,
					// so a surrogate pair arrives as two escapes that are appended one after the
					// other.
					var codePoint = (d1 << 12) | (d2 << 8) | (d3 << 4) | d4;

					this.tokenBuilder.Append((char)codePoint);
					break;

				default:
					throw new JsonException("illegal escape sequence");
			}
		}

		/// <summary>
		/// On entry <see cref="readResult"/> should be the opening quotation mark.
		/// This method leaves <see cref="readResult"/> at the first character after
		/// the closing quotation mark.
		/// </summary>
		void ParseString()
		{
			// Clearing the builder means the text of the previous token is gone from here on.
			// Callers must call ToString before the next Read.
			this.tokenBuilder.Length = 0;

			for (; ; )
			{
				this.ReadCharacter();

				this.AssertNotEof();

				if ('"' == this.readResult)
					break;

				if ('\\' == this.readResult)
				{
					this.ParseEscapeSequence();

					continue;
				}

				// Characters 0 to 31 must be escaped in a JSON string, so only characters above 31
				// are appended as they stand.
				if (this.readResult < 0 || this.readResult > 31)
				{
					this.tokenBuilder.Append((char)this.readResult);
					continue;
				}

				throw new JsonException("illegal character");
			}

			// This steps past the closing quote, so that readResult becomes the lookahead for the
			// next token.
			this.ReadCharacter();
		}

		void ReadDigits()
		{
			while (this.readResult >= '0' && this.readResult <= '9')
			{
				this.tokenBuilder.Append((char)this.readResult);
				this.ReadCharacter();
			}
		}

		void ReadNumberInternal()
		{
			this.tokenBuilder.Length = 0;

			if ('-' == this.readResult)
			{
				this.tokenBuilder.Append('-');
				this.ReadCharacter();
				this.AssertNotEof();
			}

			// A leading zero is taken alone, so in "012" the token is "0" and the digits "12" stay
			// in the input for the next Read.
			if ('0' == this.readResult)
			{
				this.tokenBuilder.Append('0');
				this.ReadCharacter();
			}
			else
			{
				// If the first character is not a digit, the token stays empty or holds only "-".
				// The later numeric parse is what rejects it.
				this.ReadDigits();
			}

			if ('.' == this.readResult)
			{
				this.tokenBuilder.Append('.');
				this.ReadCharacter();
				this.AssertNotEof();
				this.ReadDigits();
			}

			// The exponent letter is kept in the token, so parsers must be given a style that
			// allows exponents. Otherwise they throw.
			if ('e' == this.readResult || 'E' == this.readResult)
			{
				this.tokenBuilder.Append((char)this.readResult);
				this.ReadCharacter();
				this.AssertNotEof();

				if ('+' == this.readResult || '-' == this.readResult)
				{
					this.tokenBuilder.Append((char)this.readResult);
					this.ReadCharacter();
					this.AssertNotEof();
				}

				this.ReadDigits();
			}
		}

		void ParseTrue()
		{
			// The leading 't' is already in readResult, so only the remaining three letters are
			// read here. ReadCharacter then loads the character after the literal.
			var read = this.textReader.ReadBlock(this.tokenBuffer, 0, 3);

			if (read != 3 || this.tokenBuffer[0] != 'r' || this.tokenBuffer[1] != 'u' || this.tokenBuffer[2] != 'e')
				throw new JsonException("expected 'true'");

			this.ReadCharacter();
		}

		void ParseFalse()
		{
			var read = this.textReader.ReadBlock(this.tokenBuffer, 0, 4);

			if (read != 4 || this.tokenBuffer[0] != 'a' || this.tokenBuffer[1] != 'l' || this.tokenBuffer[2] != 's' || this.tokenBuffer[3] != 'e')
				throw new JsonException("expected 'false'");

			this.ReadCharacter();
		}

		void ParseNull()
		{
			var read = this.textReader.ReadBlock(this.tokenBuffer, 0, 3);

			if (read != 3 || this.tokenBuffer[0] != 'u' || this.tokenBuffer[1] != 'l' || this.tokenBuffer[2] != 'l')
				throw new JsonException("expected 'null'");

			this.ReadCharacter();
		}

		/// <summary>
		/// Read the next token.
		/// </summary>
		/// <returns>The result of reading the token.</returns>
		JsonReadResult Read()
		{
			this.SkipWhitespace();

			if (-1 == this.readResult)
				return JsonReadResult.EOF;

			switch (this.readResult)
			{
				// A comma is returned as a token of its own. Public readers skip at most one comma
				// before the value they expect.
				case ',':
					this.ReadCharacter();
					return JsonReadResult.MemberOrElement;

				case '{':
					this.ReadCharacter();
					return JsonReadResult.StartObject;

				case '}':
					this.ReadCharacter();
					return JsonReadResult.EndObject;

				case '[':
					this.ReadCharacter();
					return JsonReadResult.StartArray;

				case ']':
					this.ReadCharacter();
					return JsonReadResult.EndArray;

				case '"':
					this.ParseString();
					this.SkipWhitespace();

					// A string followed by a colon is a member name, and the colon is consumed.
					// Both Name and String leave their text in tokenBuilder.
					if (':' == this.readResult)
					{
						this.ReadCharacter();
						return JsonReadResult.Name;
					}

					return JsonReadResult.String;

				case 't':
					this.ParseTrue();
					return JsonReadResult.True;

				case 'f':
					this.ParseFalse();
					return JsonReadResult.False;

				case 'n':
					this.ParseNull();
					return JsonReadResult.Null;

				default:
					// Assume it's a number.
					this.ReadNumberInternal();
					return JsonReadResult.Number;
			}
		}

		/// <summary>
		/// Discard this value and all its descendents.
		/// </summary>
		public void Skip()
		{
			// A scalar value is fully consumed by this Read. Only objects and arrays need the
			// recursive skips, and their nesting depth is limited by the call stack.
			var elementType = this.Read();

			switch (elementType)
			{
				case JsonReadResult.StartObject:
					this.SkipObject();
					break;

				case JsonReadResult.StartArray:
					this.SkipArray();
					break;
			}
		}

		void SkipObject()
		{
			JsonReadResult elementType;

			// Names, commas and scalars inside the object are discarded as they are read. Nested
			// containers recurse until their own closing token.
			while (JsonReadResult.EndObject != (elementType = this.Read()))
			{
				switch (elementType)
				{
					case JsonReadResult.EOF:
						throw new JsonException("unexpected EOF");

					case JsonReadResult.Number:
						if (0 == this.tokenBuilder.Length)
							throw new JsonException("illegal character");
						break;
					case JsonReadResult.StartObject:
						this.SkipObject();
						break;

					case JsonReadResult.StartArray:
						this.SkipArray();
						break;
				}
			}
		}

		void SkipArray()
		{
			JsonReadResult elementType;

			while (JsonReadResult.EndArray != (elementType = this.Read()))
			{
				switch (elementType)
				{
					case JsonReadResult.EOF:
						throw new JsonException("unexpected EOF");

					case JsonReadResult.Number:
						if (0 == this.tokenBuilder.Length)
							throw new JsonException("illegal character");
						break;
					case JsonReadResult.StartObject:
						this.SkipObject();
						break;

					case JsonReadResult.StartArray:
						this.SkipArray();
						break;
				}
			}
		}

		JsonReadResult SkipComma()
		{
			// At most one comma is skipped, so two commas in a row return the second one as a
			// MemberOrElement token.
			var result = this.Read();

			if (JsonReadResult.MemberOrElement != result)
				return result;

			return this.Read();
		}

		/// <summary>
		/// Consume the object start or abort if at the end of the elements.
		/// </summary>
		/// <returns><c>True</c> if an object follows; <c>false</c> if the end of this containing list has been reached.</returns>
		/// <exception cref="JsonException">The next item in the input is not as expected..</exception>
		public bool ReadObjectStart()
		{
			switch (this.SkipComma())
			{
				// Both the end of input and a closing bracket mean that no further object follows
				// in the current list.
				case JsonReadResult.EOF:
				case JsonReadResult.EndArray:
					return false;

				case JsonReadResult.StartObject:
					return true;

				default:
					throw new JsonException("expected start of object, comma, end of array or EOF");
			}
		}

		/// <summary>
		/// Read the end of an object.
		/// </summary>
		/// <exception cref="JsonException">The next item in the input is not the end of an object as expected..</exception>
		public void ReadObjectEnd()
		{
			if (JsonReadResult.EndObject != this.Read())
				throw new JsonException("expected end of object");
		}

		/// <summary>
		/// Read the start of an array.
		/// </summary>
		/// <exception cref="JsonException">The next item in the input is not the start of an array as expected..</exception>
		public void ReadArrayStart()
		{
			var element = this.Read();

			if (JsonReadResult.StartArray != element)
				throw new JsonException("expected start of array");
		}

		/// <summary>
		/// Read the end of an array.
		/// </summary>
		/// <exception cref="JsonException">The next item in the input is not the end of an array as expected..</exception>
		public void ReadArrayEnd()
		{
			if (JsonReadResult.EndArray != this.Read())
				throw new JsonException("expected end of array");
		}

		/// <summary>
		/// Skip over any optional comma then read the name of an object's member.
		/// </summary>
		/// <exception cref="JsonException">The next item in the input is not an object member name as expected..</exception>
		public string ReadName()
		{
			// Read result can be either (start of) name or the end of the object.
			var elementType = this.Read();

			// A comma before the name is allowed, which lets callers read member after member
			// without tracking separators.
			if (JsonReadResult.MemberOrElement == elementType)
			{
				// This block handles the end of an enumeration.
				elementType = this.Read();
			}

			switch (elementType)
			{
				case JsonReadResult.Name:
					// The name text stays valid only until the next Read refills tokenBuilder.
					return this.tokenBuilder.ToString();

				case JsonReadResult.EndObject:
					return null;

				default:
					throw new JsonException("expected name or end of object");
			}
		}

		/// <summary>
		/// Skip over any optional comma then read a string.
		/// </summary>
		/// <exception cref="JsonException">The next item in the input is not a string as expected..</exception>
		public string ReadString()
		{
			// Read result is the string but might be preceded by an element separator.
			var result = this.Read();

			// As in ReadName, one leading comma is consumed, so this works for the first member or
			// element and for later ones alike.
			if (JsonReadResult.MemberOrElement == result)
			{
				// If preceded by comma read the string for real.
				result = this.Read();
			}

			switch (result)
			{
				case JsonReadResult.String:
					return this.tokenBuilder.ToString();
				// A JSON null is returned as null. Only String and Null tokens are accepted.
				case JsonReadResult.Null:
					return null;
				default:
					throw new JsonException("expected string or null");
			}
		}

		/// <summary>
		/// Read the child that is a string array.
		/// </summary>
		/// <returns>Read array of strings.</returns>
		public IList<string> ReadStrings()
		{
			var strings = new List<string>();

			// The opening bracket is required here, unlike the callback overloads, which return
			// false when it is missing.
			this.ReadArrayStart();

			while (true)
			{
				var resultType = this.SkipComma();

				switch (resultType)
				{
					case JsonReadResult.EndArray:
						return strings;
					case JsonReadResult.String:
						strings.Add(this.tokenBuilder.ToString());
						break;
					case JsonReadResult.Null:
						strings.Add(null);
						break;
					default:
						throw new JsonException("expected end of array, string or null");
				}
			}
		}

		/// <summary>
		/// Read the child that is a number.
		/// </summary>
		/// <returns>Read number.</returns>
		public int ReadInt32()
		{
			var token = this.Read();

			if (JsonReadResult.MemberOrElement == token)
			{
				// Previous element followed by a separater so read the number.
				token = this.Read();
			}

			// Only a leading sign is allowed, so "1.5" or "1e3" throws FormatException from
			// int.Parse rather than JsonException. A value beyond the int range throws
			// OverflowException.
			if (JsonReadResult.Number == token)
				return int.Parse(this.tokenBuilder.ToString(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);

			throw new JsonException("expected number");
		}

		bool TryContentAsNumber(out Number number)
		{
			// The allowed styles match what ReadNumberInternal collects: a sign, a decimal point
			// and an exponent.
			if (Number.TryParse(this.tokenBuilder.ToString(), NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var result) && result.HasValue)
			{
				number = result.Value;
				return true;
			}

			// The out value must be assigned even when parsing fails. Callers ignore it whenever
			// the method returns false.
			number = new Number(0);
			return false;
		}

		/// <summary>
		/// Read the child that is a number.
		/// </summary>
		/// <returns>Read number.</returns>
		/// <exception cref="JsonException">An error in the underlying syntax.</exception>
		public Number ReadNumber()
		{
			var token = this.Read();

			if (JsonReadResult.MemberOrElement == token)
			{
				// Previous element followed by a separater so read the number.
				token = this.Read();
			}

			if (JsonReadResult.Number == token && this.TryContentAsNumber(out var number))
				return number;

			throw new JsonException("expected number");
		}

		public bool ReadBooleans(Action<bool?> processElement)
		{
			// If the next token is not '[', the method returns false and that token has already
			// been consumed.
			var element = this.SkipComma();

			if (JsonReadResult.StartArray != element)
				return false;

			while (true)
			{
				// Skip comma or opening array.
				element = this.SkipComma();

				// SkipComma has already removed one comma, so this check handles a second comma in
				// a row.
				if (JsonReadResult.MemberOrElement == element)
				{
					// Previous element followed by a comma so read the boolean.
					element = this.Read();
				}

				switch (element)
				{
					case JsonReadResult.EndArray:
						return true;
					case JsonReadResult.False:
						processElement(false);
						continue;
					case JsonReadResult.True:
						processElement(true);
						continue;
					case JsonReadResult.Null:
						processElement(null);
						continue;
					default:
						throw new JsonException("expected end of array or boolean");
				}
			}
		}

		/// <summary>
		/// This overload takes a callback, and the one above returns a list. Here a missing opening
		/// bracket gives false instead of an exception.
		/// </summary>
		public bool ReadStrings(Action<string> processElement)
		{
			var element = this.SkipComma();

			if (JsonReadResult.StartArray != element)
				return false;

			while (true)
			{
				// Skip comma or opening array.
				element = this.SkipComma();

				if (JsonReadResult.MemberOrElement == element)
				{
					// Previous element followed by a comma so read the string.
					element = this.Read();
				}

				switch (element)
				{
					case JsonReadResult.EndArray:
						return true;
					case JsonReadResult.String:
						var str = this.tokenBuilder.ToString();
						processElement(str);
						continue;
					case JsonReadResult.Null:
						processElement(null);
						continue;
					default:
						throw new JsonException("expected end of array or string");
				}
			}
		}

		public bool ReadNumbers(Action<Number?> processElement)
		{
			var element = this.SkipComma();

			if (JsonReadResult.StartArray != element)
				return false;

			while (true)
			{
				// Skip comma or opening array.
				element = this.SkipComma();

				if (JsonReadResult.MemberOrElement == element)
				{
					// Previous element followed by a comma so read the number.
					element = this.Read();
				}

				switch (element)
				{
					case JsonReadResult.EndArray:
						return true;
					case JsonReadResult.Number:
						// A null element is passed to the callback as null, and a number that does
						// not parse throws JsonException.
						if (Number.TryParse(this.tokenBuilder.ToString(), NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var number) && number.HasValue)
							processElement(number);
						else
							throw new JsonException("expected number");
						continue;
					case JsonReadResult.Null:
						processElement(null);
						continue;
					default:
						throw new JsonException("expected end of array or number");
				}
			}
		}

		/// <summary>
		/// Read the child that is an array of numbers.
		/// </summary>
		/// <returns>Read array of numbers.</returns>
		public IList<int> ReadInt32s()
		{
			var numbers = new List<int>();

			this.ReadArrayStart();

			while (true)
			{
				var entryType = this.SkipComma();

				switch (entryType)
				{
					case JsonReadResult.EndArray:
						return numbers;
					case JsonReadResult.Number:
						// int.Parse allows only a sign here, so an element such as "1.0" throws
						// FormatException.
						numbers.Add(int.Parse(this.tokenBuilder.ToString(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture));
						break;
					default:
						throw new JsonException("expected end of array or number");
				}
			}
		}

		public long ReadInt64()
		{
			// Unlike ReadInt32, this skips the comma through SkipComma. The result is the same for
			// a single leading comma.
			var token = this.SkipComma();

			if (JsonReadResult.Number == token)
				return long.Parse(this.tokenBuilder.ToString(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);

			throw new JsonException("expected number");
		}

		public ushort ReadUInt16()
		{
			var token = this.SkipComma();

			// The default Integer style allows a sign but no fraction or exponent. Negative values
			// and values above 65535 throw OverflowException.
			if (JsonReadResult.Number == token)
				return ushort.Parse(this.tokenBuilder.ToString(), CultureInfo.InvariantCulture);

			throw new JsonException("expected number");
		}

		public decimal ReadDecimal()
		{
			var token = this.SkipComma();

			// decimal.Parse uses the Number style by default, which has no exponent, so "1e3"
			// throws FormatException.
			if (JsonReadResult.Number == token)
				return decimal.Parse(this.tokenBuilder.ToString(), CultureInfo.InvariantCulture);

			throw new JsonException("expected number (decimal)");
		}

		public IList<decimal> ReadDecimals()
		{
			var decimals = new List<decimal>();

			this.ReadArrayStart();

			while (true)
			{
				var entryType = this.SkipComma();

				switch (entryType)
				{
					case JsonReadResult.EndArray:
						return decimals;
					case JsonReadResult.Number:
						decimals.Add(decimal.Parse(this.tokenBuilder.ToString(), CultureInfo.InvariantCulture));
						break;
					default:
						throw new JsonException("expected end of array or decimal");
				}
			}
		}

		public double ReadDouble()
		{
			var token = this.SkipComma();

			// double.Parse allows an exponent by default, so "1e3" is accepted here, unlike in
			// ReadDecimal.
			if (JsonReadResult.Number == token)
				return double.Parse(this.tokenBuilder.ToString(), CultureInfo.InvariantCulture);

			throw new JsonException("expected number (double)");
		}

		public IList<double> ReadDoubles()
		{
			var doubles = new List<double>();

			this.ReadArrayStart();

			while (true)
			{
				var entryType = this.SkipComma();

				switch (entryType)
				{
					case JsonReadResult.EndArray:
						return doubles;
					case JsonReadResult.Number:
						doubles.Add(double.Parse(this.tokenBuilder.ToString(), CultureInfo.InvariantCulture));
						break;
					default:
						throw new JsonException("expected end of array or double");
				}
			}
		}

		public bool ReadBoolean()
		{
			var token = this.SkipComma();

			// JSON null is not accepted here. Only true and false are.
			if (JsonReadResult.True == token)
				return true;

			if (JsonReadResult.False == token)
				return false;

			throw new JsonException("expected True or False");
		}

		public IList<bool> ReadBooleans()
		{
			var values = new List<bool>();

			this.ReadArrayStart();

			while (true)
			{
				var entryType = this.SkipComma();

				switch (entryType)
				{
					case JsonReadResult.EndArray:
						return values;
					case JsonReadResult.True:
						values.Add(true);
						break;
					case JsonReadResult.False:
						values.Add(false);
						break;
					default:
						throw new JsonException("expected end of array or boolean");
				}
			}
		}

		/// <summary>
		/// The text needs a compact date, a 'T', the time with three fractional digits, and a
		/// trailing 'Z'. The result is UTC. A JSON null reaches ParseExact as null and throws
		/// ArgumentNullException.
		/// </summary>
		public DateTime ReadTimestamp() => DateTime.ParseExact(this.ReadString(), @"yyyyMMdd'T'HHmmss.fff'Z'", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

		public TimeSpan ReadDuration()
		{
			var str = this.ReadString();
			// Both null and an empty string give a zero duration, not an exception.
			if (string.IsNullOrEmpty(str))
				return TimeSpan.Zero;

			var match = DurationPattern.Match(str);
			if (!match.Success)
				throw new JsonException("Cannot parse TimeSpan");

			var hours = int.Parse(match.Groups[1].Value, NumberStyles.None, CultureInfo.InvariantCulture);
			var minutes = int.Parse(match.Groups[2].Value, NumberStyles.None, CultureInfo.InvariantCulture);
			var seconds = int.Parse(match.Groups[3].Value, NumberStyles.None, CultureInfo.InvariantCulture);
			var milliseconds = int.Parse(match.Groups[4].Value, NumberStyles.None, CultureInfo.InvariantCulture);

			// The pattern allows up to 99 hours, and TimeSpan carries the overflow into days, so
			// 25 hours becomes 1 day and 1 hour.
			return new TimeSpan(0, hours, minutes, seconds, milliseconds);
		}

		public DateTime ReadDate()
		{
			var str = this.ReadString();
			// Null or empty text gives default(DateTime), not an exception.
			if (string.IsNullOrEmpty(str))
				return default;

			// Only the length and the separators are checked here. Non-digit text in the fields
			// fails in int.Parse with FormatException.
			if (10 != str.Length || '-' != str[4] || '-' != str[7])
				throw new JsonException("Expected yyyy-MM-dd but found '" + str + "'");

			var year = int.Parse(str.Substring(0, 4), NumberStyles.None, CultureInfo.InvariantCulture);
			var month = int.Parse(str.Substring(5, 2), NumberStyles.None, CultureInfo.InvariantCulture);
			var day = int.Parse(str.Substring(8, 2), NumberStyles.None, CultureInfo.InvariantCulture);

			// The date has Local kind, whereas ReadTimestamp returns UTC.
			return new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Local);
		}

		public TimeSpan ReadTime()
		{
			var str = this.ReadString();
			if (string.IsNullOrEmpty(str))
				return default;

			// Values out of range are not rejected. TimeSpan carries the excess, so "00:75:00"
			// becomes 1 hour and 15 minutes.
			if (8 != str.Length || ':' != str[2] || ':' != str[5])
				throw new JsonException("Expected HH:mm:ss but found '" + str + "'");

			var hours = int.Parse(str.Substring(0, 2), NumberStyles.None, CultureInfo.InvariantCulture);
			var minutes = int.Parse(str.Substring(3, 2), NumberStyles.None, CultureInfo.InvariantCulture);
			var seconds = int.Parse(str.Substring(6, 2), NumberStyles.None, CultureInfo.InvariantCulture);

			return new TimeSpan(0, hours, minutes, seconds);
		}

		public byte[] ReadBytes()
		{
			var text = this.ReadString();
			// A JSON null reaches FromBase64String as null and throws ArgumentNullException.
			return Convert.FromBase64String(text);
		}

		public T ReadEnum<T>()
		{
			var name = this.ReadString();
			// Matching is case-sensitive. A null name throws ArgumentNullException.
			return (T)Enum.Parse(typeof(T), name);
		}

		public IList<T> ReadEnums<T>()
			where T : struct
		{
			return this.ReadEnums<T>(false);
		}

		public IList<T> ReadEnums<T>(bool ignoreUnknownStrings)
			where T : struct
		{
			var values = new List<T>();
			this.ReadArrayStart();

			while (true)
			{
				var elementType = this.Read();

				// Only one comma is skipped here, so two commas in a row fall through to the
				// string check and throw.
				if (JsonReadResult.MemberOrElement == elementType)
				{
					// A comma follows another element, so read the next token.
					elementType = this.Read();
				}

				if (elementType == JsonReadResult.EndArray)
					break;

				if (elementType != JsonReadResult.String)
					throw new JsonException("expected end of array or string");

				var name = this.tokenBuilder.ToString();
				if (ignoreUnknownStrings)
				{
					// Unmatched names are dropped silently in this mode. In the other mode they
					// throw ArgumentException.
					if (Enum.TryParse(name, out T value))
						values.Add(value);
				}
				else
				{
					values.Add((T)Enum.Parse(typeof(T), name));
				}
			}

			return values;
		}

		public T ReadObject<T>(Func<T> createNewInstance)
			where T : IJsonSerializable
		{
			if (createNewInstance is null)
				throw new ArgumentNullException(nameof(createNewInstance));

			var instance = createNewInstance();
			// The result of ReadJson is not checked, so at the end of an array the instance is
			// still returned with its fields unset.
			instance.ReadJson(this);
			return instance;
		}

		public T ReadObject<T>()
			where T : IJsonSerializable, new()
		{
			return this.ReadObject<T>(() => new T());
		}

		public void AddObjects<T>(Func<T> createNewInstance, ICollection<T> collection)
			where T : IJsonSerializable
		{
			if (createNewInstance is null)
				throw new ArgumentNullException(nameof(createNewInstance));

			if (collection is null)
				throw new ArgumentNullException(nameof(collection));

			this.ReadArrayStart();

			while (true)
			{
				var value = createNewInstance();

				// ReadJson returns false once it has consumed the closing bracket, so no
				// ReadArrayEnd follows the loop.
				if (!value.ReadJson(this))
					break;

				collection.Add(value);
			}
		}

		public bool ReadArray(Func<JsonReader, bool> readElement)
		{
			if (readElement == null)
				throw new ArgumentNullException(nameof(readElement));

			var element = this.SkipComma();

			if (JsonReadResult.StartArray != element)
				return false;

			// readElement is responsible for consuming the closing bracket and must return false
			// once it has done so. Otherwise the loop never ends.
			while (readElement(this))
			{
			}

			return true;
		}

		public void AddObjects<T>(ICollection<T> collection)
			where T : IJsonSerializable, new()
		{
			this.AddObjects(() => new T(), collection);
		}

		public IList<T> ReadObjects<T>(Func<T> createNewInstance)
			where T : IJsonSerializable
		{
			var objects = new List<T>();

			this.AddObjects(createNewInstance, objects);

			return objects;
		}

		public IList<T> ReadObjects<T>()
			where T : IJsonSerializable, new()
		{
			return this.ReadObjects(() => new T());
		}

		object ReadDynamicValue()
		{
			var result = this.Read();

			switch (result)
			{
				case JsonReadResult.StartObject:
					return this.ReadDynamicObject();
				case JsonReadResult.StartArray:
					return this.ReadDynamicArray();
				case JsonReadResult.Number:
					if (this.TryContentAsNumber(out var number))
						return number;
					throw new JsonException("Expected number");
				case JsonReadResult.String:
					return this.tokenBuilder.ToString();
				case JsonReadResult.True:
					return true;
				case JsonReadResult.False:
					return false;
				case JsonReadResult.Null:
					return null;
				default:
					// Structural tokens such as ']' or the end of input end up here. They throw
					// ArgumentOutOfRangeException, not JsonException.
					throw new ArgumentOutOfRangeException(nameof(result), result, "Expected JSON value");
			}
		}

		Dictionary<string, object> ReadDynamicObject()
		{
			var members = new Dictionary<string, object>();

			while (true)
			{
				var name = this.ReadName();

				if (name == null)
					break;

				var value = this.ReadDynamicValue();

				// A repeated member name throws ArgumentException from Dictionary.Add.
				members.Add(name, value);
			}

			return members;
		}

		List<object> ReadDynamicArray()
		{
			var items = new List<object>();

			while (true)
			{
				var result = this.Read();

				if (JsonReadResult.MemberOrElement == result)
				{
					result = this.Read();
				}

				switch (result)
				{
					case JsonReadResult.EndArray:
						return items;
					case JsonReadResult.StartObject:
						items.Add(this.ReadDynamicObject());
						break;
					case JsonReadResult.StartArray:
						items.Add(this.ReadDynamicArray());
						break;
					case JsonReadResult.Number:
						if (!this.TryContentAsNumber(out var number))
							throw new JsonException("Expected number");

						items.Add(number);
						break;
					case JsonReadResult.String:
						items.Add(this.tokenBuilder.ToString());
						break;
					case JsonReadResult.True:
						items.Add(true);
						break;
					case JsonReadResult.False:
						items.Add(false);
						break;
					case JsonReadResult.Null:
						items.Add(null);
						break;
					default:
						// Reaching the end of input or a stray closing brace inside an array fails
						// here.
						throw new JsonException($"Unexpected JSON element '{result}' while reading array");
				}
			}
		}

		/// <summary>
		/// Read fields of an object from JSON.
		/// </summary>
		/// <param name="value">The object to be instantiated from JSON data.</param>
		/// <param name="json">The JSON data.</param>
		/// <exception cref="ArgumentNullException"><paramref name="value"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentOutOfRangeException">The value type doesn't match the current state of the reader.</exception>
		/// <exception cref="InvalidOperationException">The value type is not compatible with the current state of the reader.</exception>
		/// <exception cref="JsonException"><paramref name="json"/> is not valid JSON text.</exception>
		public static void ReadJson(IJsonSerializable value, string json)
		{
			if (value is null)
				throw new ArgumentNullException(nameof(value));

			// Disposing the StringReader after ReadJson is enough, because the JsonReader holds no
			// resources of its own.
			using (var textReader = new System.IO.StringReader(json))
				value.ReadJson(new JsonReader(textReader));
		}

		/// <summary>
		/// Read an object serialized in JSON.
		/// </summary>
		/// <typeparam name="T">The type of the object.</typeparam>
		/// <param name="json">The JSON data to be read.</param>
		/// <returns>The object recreated from JSON.</returns>
		/// <exception cref="JsonException"><paramref name="json"/> is not valid JSON text.</exception>
		/// <exception cref="System.Reflection.TargetInvocationException">The target constructor threw an exception.</exception>
		/// <exception cref="MissingMemberException">The target type doesn't have a parameterless constructor.</exception>
		/// <seealso cref="FromFile{T}"/>
		public static T FromJson<T>(string json)
			where T : IJsonSerializable, new()
		{
			var value = new T();
			ReadJson(value, json);
			return value;
		}

		/// <summary>
		/// Read an object serialized in JSON into a dynamic object.
		/// </summary>
		/// <param name="json">The JSON data to be read.</param>
		/// <returns>The object recreated from JSON.</returns>
		/// <exception cref="JsonException"><paramref name="json"/> is not valid JSON text.</exception>
		/// <seealso cref="FromFile{T}"/>
		public static Dictionary<string, object> FromJsonDynamic(string json)
		{
			using (var textReader = new System.IO.StringReader(json))
			{
				var reader = new JsonReader(textReader);
				// The opening brace must be consumed before ReadDynamicObject, which starts by
				// reading member names.
				reader.ReadObjectStart();

				return reader.ReadDynamicObject();
			}
		}

		public static List<object> FromJsonDynamicArray(string json)
		{
			using (var textReader = new System.IO.StringReader(json))
			{
				var reader = new JsonReader(textReader);
				// This throws unless the text begins with '[', unlike ReadObjectStart, which
				// returns false.
				reader.ReadArrayStart();

				return reader.ReadDynamicArray();
			}
		}

		public static IList<T> FromJsonArray<T>(string json)
			where T : IJsonSerializable, new()
		{
			using (var textReader = new System.IO.StringReader(json))
			{
				var reader = new JsonReader(textReader);

				var element = reader.Read();
				if (JsonReadResult.StartArray != element)
					throw new JsonException("expected start of array");

				// The first element is read before the loop, so each later element must be
				// preceded by a comma.
				var objects = new List<T>();
				var first = new T();
				if (!first.ReadJson(reader))
					return objects;
				objects.Add(first);

				while (true)
				{
					// Read comma or end of array.
					element = reader.Read();
					if (JsonReadResult.EndArray == element)
						break;

					if (JsonReadResult.MemberOrElement != element)
						throw new JsonException("expected element or end of array");

					var value = reader.ReadObject<T>();

					objects.Add(value);
				}

				return objects;
			}
		}

		/// <summary>
		/// Read from a JSON text file.
		/// </summary>
		/// <param name="value">The object to be instantiated from JSON data.</param>
		/// <param name="path">The path to the file containing the JSON data.</param>
		/// <exception cref="ArgumentNullException"><paramref name="value"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentNullOrEmptyException"><paramref name="path"/> is <c>null</c> or empty.</exception>
		/// <exception cref="System.IO.IOException">An I/O error occurred opening <paramref name="path"/>.</exception>
		/// <exception cref="UnauthorizedAccessException">Unable to read the target file.</exception>
		/// <exception cref="ArgumentOutOfRangeException">The value type doesn't match the current state of the reader.</exception>
		/// <exception cref="InvalidOperationException">The value type is not compatible with the current state of the reader.</exception>
		/// <exception cref="JsonException"><paramref name="path"/> does not refer to a valid JSON text file.</exception>
		public static void ReadFile(IJsonSerializable value, string path)
		{
			if (value is null)
				throw new ArgumentNullException(nameof(value));

			if (string.IsNullOrEmpty(path))
				throw new ArgumentNullOrEmptyException(nameof(path));

			// FileShare.Read lets other readers open the file at the same time, while writers are
			// refused.
			var stream = IoHelper.OpenFileRetryRead(path, System.IO.FileShare.Read);

			System.IO.TextReader textReader;
			try
			{
				// If the StreamReader cannot be created, the stream is disposed here. After that,
				// disposing textReader also closes the stream.
				textReader = new System.IO.StreamReader(stream, Encoding.Utf8NoPreamble.Instance);
			}
			catch
			{
				stream.Dispose();
				throw;
			}

			try
			{
				value.ReadJson(new JsonReader(textReader));
			}
			finally
			{
				// Disposing textReader also releases the file, even when parsing throws.
				textReader.Dispose();
			}
		}

		/// <summary>
		/// Create an instance of the specified type from a text file containing the object in JSON format.
		/// </summary>
		/// <typeparam name="T">The type of the object.</typeparam>
		/// <param name="path">The path to the file containing the JSON data.</param>
		/// <returns>The object recreated from JSON.</returns>
		/// <exception cref="ArgumentNullOrEmptyException"><paramref name="path"/> is <c>null</c> or empty.</exception>
		/// <exception cref="InvalidOperationException">Error reading the file's content.</exception>
		/// <exception cref="JsonException"><paramref name="path"/> does not refer to a valid JSON text file.</exception>
		/// <seealso cref="FromJson{T}"/>
		public static T FromFile<T>(string path)
			where T : IJsonSerializable, new()
		{
			var value = new T();
			ReadFile(value, path);
			return value;
		}
	}
}
