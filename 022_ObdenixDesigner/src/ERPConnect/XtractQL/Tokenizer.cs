using System.Collections;
using System.Text;

namespace ERPConnect.XtractQL
{
	/// <summary>
	///		Describes an XtractQL Tokenizer.
	/// </summary>
	/// <remarks>
	///		Used by the ERPConnect XtractQL Parser to tokenize an XtractQL query.
	/// </remarks>
	public class Tokenizer
	{
		private readonly string _text;
		private int _i;
		private Token _preview;
		private readonly Hashtable _mappings;

		/// <summary>
		///	    Creates the <see cref="Tokenizer">Tokenizer</see> object.
		/// </summary>
		/// <param name="text">Text to tokenize.</param>
		public Tokenizer(string text)
		{
			// The appended newline gives every scanner a final character to stop on, so lookahead
			// like _text[_i + 1] after an operator or '/' stays in range, and an empty or null
			// query still yields EOT.
			_text = (text ?? string.Empty) + "\n";
			_i = 0;
			_preview = null;

			_mappings = new Hashtable();

			_mappings.Add('(', TokenKind.ParenthesisOpen);
			_mappings.Add(')', TokenKind.ParenthesisClose);
			_mappings.Add('*', TokenKind.Asterisk);
			_mappings.Add('.', TokenKind.Dot);
			_mappings.Add('=', TokenKind.Equal);
			_mappings.Add(',', TokenKind.Comma);
			_mappings.Add(';', TokenKind.Semikolon);
			
			_mappings.Add("EQ", TokenKind.Equal);
			_mappings.Add("NE", TokenKind.NotEqual);
			_mappings.Add("GT", TokenKind.GreaterThan);
			_mappings.Add("LT", TokenKind.LessThan);
			_mappings.Add("GE", TokenKind.GreaterThanOrEqual);
			_mappings.Add("LE", TokenKind.LessThanOrEqual);
			_mappings.Add("BT", TokenKind.Between);
			_mappings.Add("MP", TokenKind.MatchesPattern);
			
			_mappings.Add("SELECT", TokenKind.Select);
			_mappings.Add("TOP", TokenKind.Top);
			_mappings.Add("SKIP", TokenKind.Skip);
			_mappings.Add("FROM", TokenKind.From);
			_mappings.Add("QUERY", TokenKind.Query);
			_mappings.Add("TABLE", TokenKind.Table);
			_mappings.Add("INTO", TokenKind.Into);
			_mappings.Add("WHERE", TokenKind.Where);
			
			_mappings.Add("I", TokenKind.Include);
			_mappings.Add("INCLUDE", TokenKind.Include);
			_mappings.Add("E", TokenKind.Exclude);
			_mappings.Add("EXCLUDE", TokenKind.Exclude);
			_mappings.Add("BETWEEN", TokenKind.Between);
			_mappings.Add("OR", TokenKind.Or);
			_mappings.Add("AND", TokenKind.And);
			_mappings.Add("LIKE", TokenKind.MatchesPattern);
			_mappings.Add("IN", TokenKind.In);
			_mappings.Add("IS", TokenKind.Is);
			_mappings.Add("NOT", TokenKind.Not);
			_mappings.Add("NULL", TokenKind.Null);
			_mappings.Add("USING", TokenKind.Using);
			_mappings.Add("EXECUTE", TokenKind.Execute);
			_mappings.Add("FUNCTION", TokenKind.Function);
			_mappings.Add("EXPORTS", TokenKind.Exporting);
			_mappings.Add("EXPORTING", TokenKind.Exporting);
			_mappings.Add("IMPORTS", TokenKind.Importing);
			_mappings.Add("IMPORTING", TokenKind.Importing);
			_mappings.Add("CHANGING", TokenKind.Changing);
			_mappings.Add("CHANGINGS", TokenKind.Changing);
			_mappings.Add("TABLES", TokenKind.Tables);

            _mappings.Add("TABLES-STRUCTURE", TokenKind.TablesStructure);
            _mappings.Add("TABLES-DATATABLE", TokenKind.TablesDataTable);

            _mappings.Add("OF", TokenKind.Of);
			_mappings.Add("WITH", TokenKind.WithOptions);
			_mappings.Add("WITH-OPTIONS", TokenKind.WithOptions);
			_mappings.Add("RESULTSET", TokenKind.ResultSet);
			_mappings.Add("RESULTS", TokenKind.ResultSet);
			_mappings.Add("DESCRIBE", TokenKind.Describe);
			_mappings.Add("GET", TokenKind.Get);
			_mappings.Add("FIELDS", TokenKind.Fields);
			_mappings.Add("FIELDLIST", TokenKind.Fields);
			_mappings.Add("AS", TokenKind.As);
			_mappings.Add("SELECTION-PARAMETERS", TokenKind.SelectionParameters);
			_mappings.Add("VARIANTS", TokenKind.Variants);
			_mappings.Add("WORKSPACE", TokenKind.Workspace);
			_mappings.Add("USERGROUP", TokenKind.Usergroup);
			_mappings.Add("TABLENAME", TokenKind.TableName);
			_mappings.Add("QUERYNAME", TokenKind.QueryName);
			_mappings.Add("FUNCTIONNAME", TokenKind.FunctionName);
			_mappings.Add("CATALOG", TokenKind.Catalog);
			_mappings.Add("STRUCTURE", TokenKind.Structure);
			_mappings.Add("REPORT", TokenKind.Report);
			_mappings.Add("REPORTNAME", TokenKind.ReportName);
			_mappings.Add("MDX", TokenKind.MDX);

			_mappings.Add("BWQUERY", TokenKind.QueryBW);
			_mappings.Add("CUBENAME", TokenKind.CubeName);
			_mappings.Add("MEASURES", TokenKind.Measures);
			_mappings.Add("VARIABLES", TokenKind.Variables);
			_mappings.Add("DIMENSIONS", TokenKind.Dimensions);
			_mappings.Add("DIMENSIONS-PROPERTIES", TokenKind.DimensionsProperties);          
        }
        
		/// <summary>
		///		Gets the next token.
		///	</summary>
		///	<returns>Returns the next token of the <see cref="Token">Token</see> object.</returns>
		public Token Next()
		{
			// A token fetched by Peek is handed out once here and then cleared, so Peek followed
			// by Next never scans the same text twice.
			var tok = _preview ?? Scan();
			_preview = null;
			return tok;
		}
        
		/// <summary>
		///		Peeks at the next token.
		/// </summary>
		/// <remarks>
		///		Doesn't remove the next token from queue.
		///	</remarks>
		///	<returns>Returns the next token of the <see cref="Token">Token</see> object.</returns>
		/// <seealso cref="Next">Next</seealso>
		public Token Peek()
		{
			// Repeated Peek calls return the same cached token until Next consumes it.
			return _preview ?? (_preview = Scan());
		}
        
		/// <summary>
		///		Tokenizes and scans the text.
		/// </summary>
		///	<returns>Returns the next token of the <see cref="Token">Token</see> object.</returns>
		private Token Scan()
		{
			Token token;

			while (_i < _text.Length)
			{
				// Ignore white spaces.
				if (char.IsWhiteSpace(_text[_i]))
				{
					_i++;
					continue;
				}

				// Check for single character mapping, e.g., parenthesis, comma, etc.
				switch (_text[_i])
				{
					case '(':
					case ')':
					case '*':
					case ',':
					case ';':
					case '.':
						// Only characters that are keys in _mappings may reach this cast.
						return new Token((TokenKind)_mappings[_text[_i++]]);
					case '=':
						// '=' carries the EQ option text as its value so comparison tokens all
						// hold a range option name.
						return new Token((TokenKind)_mappings[_text[_i++]], Range.Options.EQ.ToString());

					
					// Check for other known tokens.
					case '!':
						// A lone '!' is an error; only "!=" is accepted, yielding the same
						// NotEqual token as "<>" and "><".
						if (_text[_i + 1] != '=')
							Abort("Expected '=' after '!'.");
						_i += 2;
						return new Token(TokenKind.NotEqual, Range.Options.NE.ToString());
					case '<':
						if (_text[_i + 1] == '>')
						{
							_i += 2;
							return new Token(TokenKind.NotEqual, Range.Options.NE.ToString());
						}
						if (_text[_i + 1] == '=')
						{
							_i += 2;
							return new Token(TokenKind.LessThanOrEqual, Range.Options.LE.ToString());
						}
						_i++;
						return new Token(TokenKind.LessThan, Range.Options.LT.ToString());
					case '>':
						// "><" is accepted as a second spelling of not-equal.
						if (_text[_i + 1] == '<')
						{
							_i += 2;
							return new Token(TokenKind.NotEqual, Range.Options.NE.ToString());
						}
						if (_text[_i + 1] == '=')
						{
							_i += 2;
							return new Token(TokenKind.GreaterThanOrEqual, Range.Options.GE.ToString());
						}
						_i++;
						return new Token(TokenKind.GreaterThan, Range.Options.GT.ToString());

					// Check for strings.
					case '\'':
						return ScanString('\'', TokenKind.String, false);
					case '"':
						return ScanString('"', TokenKind.String, false);
					case '[':
						// Bracket and pipe strings are pass-through text and, unlike quoted
						// strings, may span lines.
						return ScanString(']', TokenKind.StringPassThrough, true);
					case '|':
						return ScanString('|', TokenKind.StringPassThrough, true);

					// Check for comments.
					case '/':
						if (_text[_i + 1] == '/')
						{
							// Scan until end of line.
							do
							{
								// The loop stops on the trailing newline that the constructor
								// always appends, so a line comment at the end of the text cannot
								// run past it.
								_text[++_i].ToString();
							} while (_text[_i] != '\n');
							break;
						}
						if (_text[_i + 1] == '*')
						{
							// Scan until next '*/'.
							_i += 2;
							while (true)
							{
								// Reaching the end of text inside a block comment aborts rather
								// than returning EOT.
								if (_i >= _text.Length)
									Abort("Comments must end with '*/'.");

								if (_text[_i] == '*' && _text[_i + 1] == '/')
								{
									_i += 2;
									break;
								}
								_i++;
							}
							break;
						}
						Abort("Comments must begin with '//' or '/*'.");
						break;
					default:
						// Check for other tokens (e.g., numbers, names, etc.).
						if ((token = ScanInteger()) != null ||
						    (token = ScanNumber()) != null ||
						    (token = ScanIdentifier()) != null ||
						    (token = ScanVariable()) != null)
							return token;

						if (char.IsControl(_text[_i]))
							Abort("Unrecognized character found near \"{0}\".", _i);
						else
							Abort("Unrecognized character (\"" + _text[_i] + "\") found near \"{0}\".", _i);
						break;
				}
			}

			// End of text is reported as an EOT token, and repeated calls keep returning EOT.
			return new Token(TokenKind.EOT);
		}
       
		/// <summary>
		///		Scans a string.
		/// </summary>
		/// <param name="limiter">The limiter of the string, e.g., ' or ".</param>
		/// <param name="tokenKind">The Token Kind.</param>
		/// <param name="allowNewLines">Allow new lines in string.</param>
		///	<returns>Returns a token of the <see cref="Token">Token</see> object.</returns>
		private Token ScanString(char limiter, TokenKind tokenKind, bool allowNewLines)
		{
			var val = new StringBuilder();

			do
			{
				// The first increment skips the opening delimiter.
				_i++;

				if (_text[_i] == '\r' || _text[_i] == '\n')
					if (!allowNewLines)
						Abort("String or pass-through text must be ended within the same line.");

				// A doubled delimiter is an escape for one literal delimiter, e.g. 'it''s' yields
				// it's; a single delimiter ends the string and leaves _i just past it.
				if (_text[_i] == limiter)
					if (_text[++_i] != limiter)
						return new Token(tokenKind, val.ToString());

				val.Append(_text[_i]);
			} while (_i < _text.Length);

			Abort("String or pass-through text must be ended before end of text is reached.");
			return null; // (Just for the compiler.)
		}

		/// <summary>
		///		Scans an integer.
		/// </summary>
		///	<returns>Returns a token of the <see cref="Token">Token</see> object.</returns>
		private Token ScanInteger()
		{
			if (char.IsDigit(_text[_i]))
			{
				int start = _i;
				var val = new StringBuilder(_text[_i].ToString());
				_i++;

				while (_i < _text.Length && char.IsDigit(_text[_i]))
					val.Append(_text[_i++]);

				if (_i < _text.Length && _text[_i] == '.')
				{
					_i = start;
					return null;
				}

				return new Token(TokenKind.Integer, val.ToString());
			}
			else
			{
				return null;
			}
		}
        
		/// <summary>
		///		Scans a number.
		/// </summary>
		///	<returns>Returns a token of the <see cref="Token">Token</see> object.</returns>
		private Token ScanNumber()
		{
			if (char.IsDigit(_text[_i]) || ((_text[_i] == '-' || _text[_i] == '+') && char.IsDigit(_text[_i + 1])))
			{
				// A leading '+' or '-' is kept in the value only when a digit follows it.
				var val = new StringBuilder(_text[_i++].ToString());

				while (_i < _text.Length && char.IsDigit(_text[_i]))
					val.Append(_text[_i++]);

				if (_text[_i] == '.')
				{
					val.Append(_text[_i++]);

					// A dot must be followed by a digit, so "-3." aborts instead of producing a
					// number.
					if (!char.IsDigit(_text[_i]))
						Abort("Number is not defined correctly near {0}.", _i);

					while (_i < _text.Length && char.IsDigit(_text[_i]))
						val.Append(_text[_i++]);
				}

				return new Token(TokenKind.Number, val.ToString());
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		///		Scans an identifier.
		/// </summary>
		///	<returns>Returns a token of the <see cref="Token">Token</see> object.</returns>
		private Token ScanIdentifier()
		{
			if (char.IsLetter(_text[_i]) || _text[_i] == '_')
			{
				var val = new StringBuilder(_text[_i++].ToString());

				// After the first character, identifiers may also contain digits, '_', '-' and
				// '$', which is why keywords like "TABLES-STRUCTURE" and "WITH-OPTIONS" are
				// scanned as one word.
				while (_i < _text.Length && (char.IsLetterOrDigit(_text[_i]) || _text[_i] == '_' || _text[_i] == '-' || _text[_i] == '$'))
					val.Append(_text[_i++]);

				// Keyword lookup is case-insensitive, but the token keeps the original spelling as
				// its value.
				var value = val.ToString().ToUpper();

				if (!_mappings.ContainsKey(value))
					return new Token(TokenKind.Identifier, val.ToString());

				return new Token((TokenKind)_mappings[value], val.ToString());
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		///		Scans a variable.
		/// </summary>
		///	<returns>Returns a token of the <see cref="Token">Token</see> object.</returns>
		private Token ScanVariable()
		{
			// '@' must be followed by an identifier; a bare '@' returns null and then aborts as an
			// unrecognized character.
			if (_text[_i] == '@') // It's a variable.
			{
				_i++;
				Token t;

				if ((t = ScanIdentifier()) != null)
				{
					// The identifier is retyped as Variable even when its name matches a keyword,
					// so "@SELECT" is a variable.
					t.Type = TokenKind.Variable;
					return t;
				}
			}

			return null;
		}

		/// <summary>
		///		Aborts the tokenization process.
		/// </summary>
		///	<param name="message">The error message of the aborting.</param>
		private void Abort(string message, params string[] arg)
		{
			throw new XQLException(string.Format(message, arg));
		}

		/// <summary>
		///		Aborts the tokenization process.
		/// </summary>
		///	<param name="message">The error message of the aborting.</param>
		///	<param name="position">The position of the character, the method shall abort.</param>
		private void Abort(string message, int position)
		{
			// Negative positions are clamped to 0 so the excerpt loops start inside the text.
			if (position < 0)
				position = 0;
			// The error excerpt looks at most 10 characters back and 20 forward of the position,
			// stopping at line breaks, tabs, or a space more than 3 characters away.
			int i = position - 10;
			int j = 20;
			if (i < 0)
				i = 0;
			if (i + j > _text.Length)
				j = _text.Length - i;
			var extract = new StringBuilder();
			for (int n = position; n >= i; n--)
			{
				if (_text[n] == '\n' || _text[n] == '\r' || _text[n] == '\t' || (_text[n] == ' ' && (position - n) > 3))
					break;
				extract.Insert(0, _text[n]);
			}
			for (int n = position; n < i + j; n++)
			{
				if (_text[n] == '\n' || _text[n] == '\r' || _text[n] == '\t' || (_text[n] == ' ' && (n - position) > 3))
					break;
				extract.Append(_text[n]);
			}

			throw new XQLException(string.Format(message, extract));
		}
	}
}
