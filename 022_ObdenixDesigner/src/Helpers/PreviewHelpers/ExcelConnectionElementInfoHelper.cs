/*
 * Extends the generic element info helper with a connection: the element info and optional window
 * go to the base constructor, and the ConnectionInfo is kept for subclasses.
 */
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;
using System;
using System.Windows;

namespace Obdenix.Designer.Helpers.PreviewHelpers;

[Obsolete("This is a temporary class, which deals with the tech debt of the excel data dialog. Do no use this anywhere!")]
class ExcelConnectionElementInfoHelper<T> : ElementInfoHelpers.ElementInfoHelper<T> where T : ConnectionListElementInfo
{
    protected ConnectionInfo Connection { get; }

    /// <summary>
    /// Protected, so only subclasses can create instances.
    /// </summary>
    protected ExcelConnectionElementInfoHelper(T elementInfo, ConnectionInfo connection, Window? window = null) : base(elementInfo, window)
    {
        this.Connection = connection;
    }
}
