/*
 * Writes a value into a table cell with text height 1 and centered alignment, storing an empty
 * string when the value is null.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System;

namespace SoldeVan.Extension
{
    static class TableExtension
    {
        internal static void SetValueWithStyle(this Table table, int numberRow,int numberColumn, string value)
        {
            var cell=table.Cells[numberRow, numberColumn];
            
            cell.TextHeight = 1;
            cell.Value = value ?? String.Empty;
            cell.Alignment = CellAlignment.MiddleCenter;
        }
    }
}
