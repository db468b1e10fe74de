/*
 * Type tests for Connection values. A generic Is<T> check, with and without an out cast, is
 * wrapped by named shortcuts for each connection kind. Because these use is and as, subclasses of
 * a connection type also match, and a null value gives false. The out overloads always assign
 * their parameter: the cast object on success, null otherwise.
 */
namespace Obdenix.BuildingBlocks
{
    public static class ConnectionExtensions
    {
        #region Methods

        public static bool Is<T>(this Connection value) where T : Connection
        {
            return value is T;
        }

        public static bool Is<T>(this Connection value, out T connection) where T : Connection
        {
            // The assignment inside the comparison sets connection in every case, so callers can
            // use it right after a true result without casting again.
            return (connection = value as T) != null;
        }

        public static bool IsInputValue(this Connection value)
        {
            return value.Is<InputValueConnection>();
        }

        public static bool IsInputValue(this Connection value, out InputValueConnection input)
        {
            return value.Is(out input);
        }

        public static bool IsOutputValue(this Connection value)
        {
            return value.Is<OutputValueConnection>();
        }

        public static bool IsOutputValue(this Connection value, out OutputValueConnection input)
        {
            return value.Is(out input);
        }

        public static bool IsStatementInput(this Connection value)
        {
            return value.Is<StatementInputConnection>();
        }

        public static bool IsStatementInput(this Connection value, out StatementInputConnection input)
        {
            return value.Is(out input);
        }

        public static bool IsNextStatement(this Connection value)
        {
            return value.Is<NextStatementConnection>();
        }

        public static bool IsNextStatement(this Connection value, out NextStatementConnection input)
        {
            return value.Is(out input);
        }

        public static bool IsPreviousStatement(this Connection value)
        {
            return value.Is<PreviousStatementConnection>();
        }

        public static bool IsPreviousStatement(this Connection value, out PreviousStatementConnection input)
        {
            return value.Is(out input);
        }

        /// <summary>
        /// True when the value is, or derives from, NextStatementConnection or
        /// StatementInputConnection; for a null value both checks give false.
        /// </summary>
        public static bool IsNextStatementOrStatementInput(this Connection value)
        {
            return value.Is<NextStatementConnection>() || value.Is<StatementInputConnection>();
        }
        #endregion
    }
}
