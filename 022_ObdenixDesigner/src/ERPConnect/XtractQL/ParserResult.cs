using System.Collections;

namespace ERPConnect.XtractQL
{
	/// <summary>
	///		Holds the commands of a successfully parsed XtractQL query.
	/// </summary>
	public class ParserResult
	{
		/// <summary>
		///		The ArrayList of commands of the parsed XtractQL query.
		/// </summary>
		public ArrayList Commands { get; set; }

		/// <summary>
		///		Creates the <see cref="ParserResult">ParserResult</see> object.
		/// </summary>
		public ParserResult()
		{
			// The list always starts empty, so callers can add commands without a null check.
			Commands = new ArrayList();
		}
	}
}
