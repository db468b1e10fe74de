/*
 * Exception type that only passes a message string to its base.
 */
using System;

namespace Obdenix.Designer.DataModels {
    internal sealed class QueryListElementInvalidIndexException : Exception {
        public QueryListElementInvalidIndexException(string message) : base(message) { }
    }
}
