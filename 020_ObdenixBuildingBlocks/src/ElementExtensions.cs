namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Type tests for block elements. A null element always gives false, and the typed out
    /// parameter is then null.
    /// </summary>
    public static class ElementExtensions
    {
        /// <summary>
        /// Indicates if the <see cref="Element"/> is of the specified type T.
        /// </summary>
        /// <typeparam name="T">The derived <see cref="Element"/> type to check.</typeparam>
        /// <param name="value">The <see cref="Element"/>.</param>
        /// <returns>True if <see cref="Element"/> is of type T, otherwise false.</returns>
        public static bool Is<T>(this Element value) where T : Element
        {
            // The is test also accepts subclasses of T.
            return value is T;
        }

        /// <summary>
        /// Indicates if the <see cref="Element"/> is of the specified type T.
        /// </summary>
        /// <typeparam name="T">The derived <see cref="Element"/> type to check.</typeparam>
        /// <param name="value">The <see cref="Element"/>.</param>
        /// <param name="element">If <see cref="Element"/> was of type T the typed element will returned an true-value, otherwise false-value.</param>
        /// <returns>True if <see cref="Element"/> is of type T, otherwise false.</returns>
        public static bool Is<T>(this Element value, out T element) where T : Element
        {
            // The as cast gives null when value is null or not a T, so the out parameter is never
            // left unassigned.
            element = value as T;

            return element != null;
        }

        /// <summary>
        /// Indicates if the <see cref="Element"/> is of the type <see cref="InputElement"/>.
        /// </summary>
        /// <param name="value">The <see cref="Element"/>.</param>
        /// <returns>True if <see cref="Element"/> is of type <see cref="InputElement"/>, otherwise false.</returns>
        public static bool IsInput(this Element value)
        {
            // Also true for any subclass of InputElement.
            return Is<InputElement>(value);
        }

        /// <summary>
        /// Indicates if the <see cref="Element"/> is of the type <see cref="InputElement"/>.
        /// </summary>
        /// <param name="value">The <see cref="Element"/>.</param>
        /// <param name="element">If <see cref="Element"/> was of type <see cref="InputElement"/> the typed element will returned an true-value, otherwise false-value.</param>
        /// <returns>True if <see cref="Element"/> is of type <see cref="InputElement"/>, otherwise false.</returns>
        public static bool IsInput(this Element value, out InputElement element)
        {
            return Is(value, out element);
        }

        /// <summary>
        /// Indicates if the <see cref="Element"/> is of the type <see cref="InlineInputElement"/>.
        /// </summary>
        /// <param name="value">The <see cref="Element"/>.</param>
        /// <returns>True if <see cref="Element"/> is of type <see cref="InlineInputElement"/>, otherwise false.</returns>
        public static bool IsInlineInput(this Element value)
        {
            // True for InlineInputElement and any subclass of it.
            return Is<InlineInputElement>(value);
        }

        /// <summary>
        /// Indicates if the <see cref="Element"/> is of the type <see cref="InlineInputElement"/>.
        /// </summary>
        /// <param name="value">The <see cref="Element"/>.</param>
        /// <param name="element">If <see cref="Element"/> was of type <see cref="InlineInputElement"/> the typed element will returned an true-value, otherwise false-value.</param>
        /// <returns>True if <see cref="Element"/> is of type <see cref="InlineInputElement"/>, otherwise false.</returns>
        public static bool IsInlineInput(this Element value, out InlineInputElement element)
        {
            return Is(value, out element);
        }

        /// <summary>
        /// Indicates if the <see cref="Element"/> is of the type <see cref="ExternalInputElement"/>.
        /// </summary>
        /// <param name="value">The <see cref="Element"/>.</param>
        /// <returns>True if <see cref="Element"/> is of type <see cref="ExternalInputElement"/>, otherwise false.</returns>
        public static bool IsExternalInput(this Element value)
        {
            // True for ExternalInputElement and any subclass of it.
            return Is<ExternalInputElement>(value);
        }

        /// <summary>
        /// Indicates if the <see cref="Element"/> is of the type <see cref="ExternalInputElement"/>.
        /// </summary>
        /// <param name="value">The <see cref="Element"/>.</param>
        /// <param name="element">If <see cref="Element"/> was of type <see cref="ExternalInputElement"/> the typed element will returned an true-value, otherwise false-value.</param>
        /// <returns>True if <see cref="Element"/> is of type <see cref="ExternalInputElement"/>, otherwise false.</returns>
        public static bool IsExternalInput(this Element value, out ExternalInputElement element)
        {
            return Is(value, out element);
        }

        /// <summary>
        /// Indicates if the <see cref="Element"/> is of the type <see cref="StatementInputElement"/>.
        /// </summary>
        /// <param name="value">The <see cref="Element"/>.</param>
        /// <returns>True if <see cref="Element"/> is of type <see cref="StatementInputElement"/>, otherwise false.</returns>
        public static bool IsStatementInput(this Element value)
        {
            // True for StatementInputElement and any subclass of it.
            return Is<StatementInputElement>(value);
        }

        /// <summary>
        /// Indicates if the <see cref="Element"/> is of the type <see cref="StatementInputElement"/>.
        /// </summary>
        /// <param name="value">The <see cref="Element"/>.</param>
        /// <param name="element">If <see cref="Element"/> was of type <see cref="StatementInputElement"/> the typed element will returned an true-value, otherwise false-value.</param>
        /// <returns>True if <see cref="Element"/> is of type <see cref="StatementInputElement"/>, otherwise false.</returns>
        public static bool IsStatementInput(this Element value, out StatementInputElement element)
        {
            return Is(value, out element);
        }
        
        /// <summary>
        /// Indicates if the <see cref="Element"/> is of the type <see cref="FieldElement"/>.
        /// </summary>
        /// <param name="value">The <see cref="Element"/>.</param>
        /// <returns>True if <see cref="Element"/> is of type <see cref="FieldElement"/>, otherwise false.</returns>
        public static bool IsField(this Element value)
        {
            // True for FieldElement and any subclass of it.
            return Is<FieldElement>(value);
        }

        /// <summary>
        /// Indicates if the <see cref="Element"/> is of the type <see cref="FieldElement"/>.
        /// </summary>
        /// <param name="value">The <see cref="Element"/>.</param>
        /// <param name="element">If <see cref="Element"/> was of type <see cref="FieldElement"/> the typed element will returned an true-value, otherwise false-value.</param>
        /// <returns>True if <see cref="Element"/> is of type <see cref="FieldElement"/>, otherwise false.</returns>
        public static bool IsField(this Element value, out FieldElement element)
        {
            return Is(value, out element);
        }
    }
}
