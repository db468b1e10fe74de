using System;

namespace Wellano.Common {
	/// <summary>
	/// Represents a type of <see cref="ArgumentException"/>, where the argument must not be null or empty.
	/// </summary>
	internal sealed class ArgumentNullOrEmptyException : ArgumentException {
		/// <summary>
		/// The message is fixed; only the parameter name tells the cases apart.
		/// </summary>
		public ArgumentNullOrEmptyException(string parameterName) : base("argument cannot be null or empty", parameterName) { }
	}
}
