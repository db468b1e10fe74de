namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Type tests for block inputs. A null input gives false and a null out value.
    /// </summary>
    public static class InputExtensions
    {
        /// <summary>
        /// Indicates if the <see cref="Input"/> is of the specified type T.
        /// </summary>
        /// <typeparam name="T">The derived <see cref="Input"/> type to check.</typeparam>
        /// <param name="value">The <see cref="Input"/>.</param>
        /// <returns>True if <see cref="Input"/> is of type T, otherwise false.</returns>
        public static bool Is<T>(this Input value) where T : Input
        {
            // The is test also accepts subclasses of T.
            return value is T;
        }

        /// <summary>
        /// Indicates if the <see cref="Input"/> is of the specified type T.
        /// </summary>
        /// <typeparam name="T">The derived <see cref="Input"/> type to check.</typeparam>
        /// <param name="value">The <see cref="Input"/>.</param>
        /// <param name="input">If <see cref="Input"/> was of type T the typed element will returned an true-value, otherwise false-value.</param>
        /// <returns>True if <see cref="Input"/> is of type T, otherwise false.</returns>
        public static bool Is<T>(this Input value, out T input) where T : Input
        {
            // The as cast gives null when value is null or not a T, so the out parameter is never
            // left unassigned.
            input = value as T;

            return input != null;
        }

        /// <summary>
        /// Indicates if the <see cref="Input"/> is of the type <see cref="DummyInput"/>.
        /// </summary>
        /// <param name="value">The <see cref="Input"/>.</param>
        /// <returns>True if <see cref="Input"/> is of type <see cref="DummyInput"/>, otherwise false.</returns>
        public static bool IsDummyInput(this Input value)
        {
            // Also true for any subclass of DummyInput.
            return Is<DummyInput>(value);
        }

        /// <summary>
        /// Indicates if the <see cref="Input"/> is of the type <see cref="DummyInput"/>.
        /// </summary>
        /// <param name="value">The <see cref="Input"/>.</param>
        /// <param name="input">If <see cref="Input"/> was of type <see cref="DummyInput"/> the typed element will returned an true-value, otherwise false-value.</param>
        /// <returns>True if <see cref="Input"/> is of type <see cref="DummyInput"/>, otherwise false.</returns>
        public static bool IsDummyInput(this Input value, out DummyInput input)
        {
            return Is(value, out input);
        }

        /// <summary>
        /// Indicates if the <see cref="Input"/> is of the type <see cref="ValueInput"/>.
        /// </summary>
        /// <param name="value">The <see cref="Input"/>.</param>
        /// <returns>True if <see cref="Input"/> is of type <see cref="ValueInput"/>, otherwise false.</returns>
        public static bool IsValueInput(this Input value)
        {
            // True for ValueInput and any subclass of it.
            return Is<ValueInput>(value);
        }

        /// <summary>
        /// Indicates if the <see cref="Input"/> is of the type <see cref="ValueInput"/>.
        /// </summary>
        /// <param name="value">The <see cref="Input"/>.</param>
        /// <param name="input">If <see cref="Input"/> was of type <see cref="ValueInput"/> the typed element will returned an true-value, otherwise false-value.</param>
        /// <returns>True if <see cref="Input"/> is of type <see cref="ValueInput"/>, otherwise false.</returns>
        public static bool IsValueInput(this Input value, out ValueInput input)
        {
            return Is(value, out input);
        }

        /// <summary>
        /// Indicates if the <see cref="Input"/> is of the type <see cref="StatementInput"/>.
        /// </summary>
        /// <param name="value">The <see cref="Input"/>.</param>
        /// <returns>True if <see cref="Input"/> is of type <see cref="StatementInput"/>, otherwise false.</returns>
        public static bool IsStatementInput(this Input value)
        {
            // True for StatementInput and any subclass of it.
            return Is<StatementInput>(value);
        }

        /// <summary>
        /// Indicates if the <see cref="Input"/> is of the type <see cref="StatementInput"/>.
        /// </summary>
        /// <param name="value">The <see cref="Input"/>.</param>
        /// <param name="input">If <see cref="Input"/> was of type <see cref="StatementInput"/> the typed element will returned an true-value, otherwise false-value.</param>
        /// <returns>True if <see cref="Input"/> is of type <see cref="StatementInput"/>, otherwise false.</returns>
        public static bool IsStatementInput(this Input value, out StatementInput input)
        {
            return Is(value, out input);
        }
        /// <summary>        
        /// Indicates if the <see cref="Connection"/> is connected properly, if <see cref="Connection"/> is <c>null</c> returns <c>false</c>. 
        /// </summary>
        /// 
        /// <param name="value">
        /// The <see cref="Input"/>.
        /// </param>
        /// 
        /// <returns>
        /// <c>true</c> if <see cref="Connection"/> connect properly to another connection, otherwise <c>false</c>.
        /// </returns>
        public static bool IsConnected(this Input value)
        {
            // A null input or a null connection counts as not connected; == true turns the null
            // result into false.
            return value?.Connection?.IsConnected() == true;
        }
    }
}
