using System.Collections.Generic;
using System.Linq;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Type tests and element queries for rows. A null row gives false and a null out value.
    /// </summary>
    public static class RowExtensions
    {
        /// <summary>
        /// Indicates if the <see cref="Row"/> is of the specified type T.
        /// </summary>
        /// <typeparam name="T">The derived <see cref="Row"/> type to check.</typeparam>
        /// <param name="value">The <see cref="Row"/>.</param>
        /// <returns>True if <see cref="Row"/> is of type T, otherwise false.</returns>
        public static bool Is<T>(this Row value) where T : Row
        {
            // The is test also accepts subclasses of T.
            return value is T;
        }

        /// <summary>
        /// Indicates if the <see cref="Row"/> is of the specified type T.
        /// </summary>
        /// <typeparam name="T">The derived <see cref="Row"/> type to check.</typeparam>
        /// <param name="value">The <see cref="Row"/>.</param>
        /// <param name="row">If <see cref="Row"/> was of type T the typed element will returned an true-value, otherwise false-value.</param>
        /// <returns>True if <see cref="Row"/> is of type T, otherwise false.</returns>
        public static bool Is<T>(this Row value, out T row) where T : Row
        {
            // The as cast gives null when value is null or not a T, so the out parameter is never
            // left unassigned.
            row = value as T;

            return row != null;
        }

        /// <summary>
        /// Indicates if the <see cref="Row"/> is of the type <see cref="InputRow"/>.
        /// </summary>
        /// <param name="value">The <see cref="Row"/>.</param>
        /// <returns>True if <see cref="Row"/> is of type <see cref="InputRow"/>, otherwise false.</returns>
        public static bool IsInputRow(this Row value)
        {
            // True for InputRow and any subclass of it.
            return Is<InputRow>(value);
        }

        /// <summary>
        /// Indicates if the <see cref="Row"/> is of the type <see cref="InputRow"/>.
        /// </summary>
        /// <param name="value">The <see cref="Row"/>.</param>
        /// <param name="row">If <see cref="Row"/> was of type <see cref="InputRow"/> the typed element will returned an true-value, otherwise false-value.</param>
        /// <returns>True if <see cref="Row"/> is of type <see cref="InputRow"/>, otherwise false.</returns>
        public static bool IsInputRow(this Row value, out InputRow row)
        {
            return Is(value, out row);
        }

        /// <summary>
        /// Indicates if the <see cref="Row"/> is of the type <see cref="TopRow"/>.
        /// </summary>
        /// <param name="value">The <see cref="Row"/>.</param>
        /// <returns>True if <see cref="Row"/> is of type <see cref="TopRow"/>, otherwise false.</returns>
        public static bool IsTopRow(this Row value)
        {
            // True for TopRow and any subclass of it.
            return Is<TopRow>(value);
        }

        /// <summary>
        /// Indicates if the <see cref="Row"/> is of the type <see cref="TopRow"/>.
        /// </summary>
        /// <param name="value">The <see cref="Row"/>.</param>
        /// <param name="row">If <see cref="Row"/> was of type <see cref="TopRow"/> the typed element will returned an true-value, otherwise false-value.</param>
        /// <returns>True if <see cref="Row"/> is of type <see cref="TopRow"/>, otherwise false.</returns>
        public static bool IsTopRow(this Row value, out TopRow row)
        {
            return Is(value, out row);
        }

        /// <summary>
        /// Indicates if the <see cref="Row"/> is of the type <see cref="BottomRow"/>.
        /// </summary>
        /// <param name="value">The <see cref="Row"/>.</param>
        /// <returns>True if <see cref="Row"/> is of type <see cref="BottomRow"/>, otherwise false.</returns>
        public static bool IsBottomRow(this Row value)
        {
            // True for BottomRow and any subclass of it.
            return Is<BottomRow>(value);
        }

        /// <summary>
        /// Indicates if the <see cref="Row"/> is of the type <see cref="BottomRow"/>.
        /// </summary>
        /// <param name="value">The <see cref="Row"/>.</param>
        /// <param name="row">If <see cref="Row"/> was of type <see cref="BottomRow"/> the typed element will returned an true-value, otherwise false-value.</param>
        /// <returns>True if <see cref="Row"/> is of type <see cref="BottomRow"/>, otherwise false.</returns>
        public static bool IsBottomRow(this Row value, out BottomRow row)
        {
            return Is(value, out row);
        }

        /// <summary>
        /// Indicates if the <see cref="Row"/> is of the type <see cref="TopRow"/> or <see cref="BottomRow"/>.
        /// </summary>
        /// <param name="value">The <see cref="Row"/>.</param>
        /// <returns>True if <see cref="Row"/> is of type <see cref="TopRow"/> or <see cref="BottomRow"/>, otherwise false.</returns>
        public static bool IsTopOrBottomRow(this Row value)
        {
            // False for a null row.
            return Is<TopRow>(value) || Is<BottomRow>(value);
        }

        /// <summary>
        /// Gets the elements of a <see cref="Row"/> by it's type.
        /// </summary>
        /// <typeparam name="T">The element type.</typeparam>
        /// <param name="value">The row.</param>
        /// <returns>A sequence of elements or an empty sequence.</returns>
        public static IEnumerable<T> GetElementsOfType<T>(this Row value) where T : Element
        {
            // Only a null row gives an empty sequence; a row whose Elements is null throws.
            return value?.Elements.OfType<T>() ?? Enumerable.Empty<T>();
        }

        /// <summary>
        /// Gets the elements of a <see cref="Row"/> by it's type or derived type.
        /// </summary>
        /// <typeparam name="T">The element type.</typeparam>
        /// <param name="value">The row.</param>
        /// <returns>A sequence of elements or an empty sequence.</returns>
        public static IEnumerable<T> GetElementsOfTypeOrBaseType<T>(this Row value) where T : Element
        {
            // This uses the null-tolerant-row path like the method above, but its OfTypeOrBaseType
            // throws on a null Elements only when the result is enumerated.
            return value?.Elements.OfTypeOrBaseType<T>() ?? Enumerable.Empty<T>();
        }

        /// <summary>
        /// Gets the <see cref="InputElement"/> objects.
        /// </summary>
        /// <param name="value">The <see cref="Row"/>.</param>
        /// <returns>A sequence of elements or an empty sequence.</returns>
        public static IEnumerable<InputElement> GetInputElements(this Row value)
        {
            // Elements are returned lazily in row order, and subclasses of InputElement are
            // included.
            return value.GetElementsOfTypeOrBaseType<InputElement>();
        }

        /// <summary>
        /// Gets the last <see cref="InputElement"/> of the <see cref="Row"/> or <c>null</c>.
        /// </summary>
        /// <param name="value">The <see cref="Row"/>.</param>
        /// <returns>The last <see cref="InputElement"/> or <c>null</c>.</returns>
        public static InputElement GetLastInputElement(this Row value)
        {
            // Enumerates all the elements to reach the last one; null if there is none.
            return value.GetElementsOfTypeOrBaseType<InputElement>().LastOrDefault();
        }
    }
}
