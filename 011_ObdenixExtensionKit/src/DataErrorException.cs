/*
 * An exception that carries a DataErrorResult, so its errors and warnings travel with it and
 * Result.FromError can unpack them. A blank message becomes "An unknown error occurred."
 */
using System;

namespace Obdenix.ExtensionKit
{
    public class DataErrorException : Exception
    {
        private const string DefaultErrorMessage = "An error occurred in the extension.";
        private const string UnknownErrorMessage = "An unknown error occurred.";

        public DataErrorResult Result { get; }

        public DataErrorException(string message) : this(message, 0) { }

        public DataErrorException(string message, int code) : base(message)
        {
            Result = new DataErrorResult();
            Result.AddError(string.IsNullOrWhiteSpace(message) ? UnknownErrorMessage : message, code);
        }

        /// <summary>
        /// The chained constructor first builds a result holding the default message, and this body
        /// then replaces it with the given result; an empty one gets the unknown-error message,
        /// while the exception's Message keeps the default text.
        /// </summary>
        public DataErrorException(DataErrorResult result) : this(DefaultErrorMessage)
        {
            Result = result ?? new DataErrorResult();

            if (Result.Errors.Count == 0 && Result.Warnings.Count == 0)
            {
                Result.AddError(UnknownErrorMessage);
            }
        }

        public DataErrorException(ErrorCollection errors, WarningCollection warnings) : this(new DataErrorResult(errors, warnings)) { }
    }
}
