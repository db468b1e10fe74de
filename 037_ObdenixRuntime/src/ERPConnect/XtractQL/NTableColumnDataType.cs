/*
 * Marks a table column as holding plain strings or nested tables.
 */
using System;

namespace ERPConnect.XtractQL
{
    public enum NTableColumnDataType
    {
        String,
        NTable
    }
}
