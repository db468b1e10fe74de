/*
 * Exception whose only constructor builds the message "Parameter: 'name' is missing." from the
 * given parameter name.
 */
using System;

namespace Obdenix.Common.Exceptions
{
    [Serializable]
    public class ParameterMissingException : Exception
    {
        private const string BasicMessage = "Parameter: '{0}' is missing.";
        public ParameterMissingException(string parameterName)
            : base(string.Format(BasicMessage, parameterName))
        {
        }
    }
}
