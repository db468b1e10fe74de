using System.Diagnostics;

namespace ERPConnect.XtractQL
{
	/// <summary>
	///		Describes an XtractQL Token.
	/// </summary>
	[DebuggerDisplay("Type = {Type}, Value = {Value}")]
	public class Token
	{
		/// <summary>
		///		Token Type of the XtractQL Token.
		/// </summary>
		public TokenKind Type { get; set; }

		/// <summary>
		///		Reveals the String Value of the XtractQL Token.
		/// </summary>
		public string Value { get; set; }

		/// <summary>
		///		Creates the <see cref="Token">Token</see> object.
		/// </summary>
		/// <param name="type">Token Type of the XtractQL Token.</param>
		public Token(TokenKind type)
		{
			Type = type;
			// A token made without a value has a null Value, e.g. punctuation and EOT.
			Value = null;
		}

		/// <summary>
		///		Creates the <see cref="Token">Token</see> object.
		/// </summary>
		/// <param name="type">Token Type of the XtractQL Token.</param>
		/// <param name="value">Value of the XtractQL Token.</param>
		public Token(TokenKind type, string value)
		{
			Type = type;
			Value = value;
		}
	}
}
