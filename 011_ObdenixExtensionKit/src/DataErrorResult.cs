/*
 * A result with helpers for adding errors and warnings, and a way to raise them as a
 * DataErrorException.
 */
using System;

namespace Obdenix.ExtensionKit
{
    public class DataErrorResult : Result
    {
        public DataErrorResult() : base() { }

        public DataErrorResult(ErrorCollection errors, WarningCollection warnings) : base(errors, warnings) { }

        public void AddError(string message) => Errors.Add(message);

        public void AddError(string message, int code) => Errors.Add(message, code);

        public void AddError(Exception exception) => Errors.Add(exception);

        public void AddError(Exception exception, int code) => Errors.Add(exception, code);

        public void AddWarning(string message) => Warnings.Add(message);

        public void AddWarning(string message, int code) => Warnings.Add(message, code);

        /// <summary>
        /// With throwOnErrorsOnly true, warnings alone are tolerated; by default any error or
        /// warning throws. The thrown exception carries this same instance, so one warning and no
        /// errors throws only when the flag is false.
        /// </summary>
        public void ThrowOrIgnore(bool throwOnErrorsOnly = false)
        {
            if (throwOnErrorsOnly)
            {
                if (Errors.Count > 0)
                {
                    throw new DataErrorException(this);
                }
            }
            else
            {
                if (Errors.Count > 0 || Warnings.Count > 0)
                {
                    throw new DataErrorException(this); ;
                }
            }
        }
    }
}
