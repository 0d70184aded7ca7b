/*
 * Collects specification rows, merging rows that share a vendor code, and renders them as an
 * AutoCAD Table with a title row, a header row and one numbered row per item. The table is built
 * in memory and is not added to a database here.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using SoldeVan.AutocadManager;
using SoldeVan.Extension;
using SoldeVan.Model;
using SoldeVan.Model.Connections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SoldeVan.Model
{
    internal class SpecData
    {

        public List<SpecRow> SpecRows { get; set; }

        public SpecData()
        {
            SpecRows = new List<SpecRow>();
        }

        /// <summary>
        /// Rows with the same VendorCode are merged by adding their counts, and the first row's
        /// other fields are kept. Example: adding code A with count 2 and then A with count 3
        /// leaves one row with count 5.
        /// </summary>
        public void AddRow(SpecRow specRow)
        {
            var rowWithVendCode = SpecRows.FirstOrDefault(x => x.VendorCode == specRow.VendorCode);
            if (rowWithVendCode != null)
            {
                rowWithVendCode.Count += specRow.Count;
            }
            else
            {
                SpecRows.Add(specRow);
            }
        }

        public Table GetTable()
        {
            Document document = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = document.Database;

            // The size is the row count plus 2, by 6 columns: row 0 holds the title, row 1 the
            // headers, and data starts at row 2. Three rows give a 5 x 6 table.
            Table table = new Table();
            table.TableStyle = db.Tablestyle;
            table.SetSize(SpecRows.Count + 2, 6);
            table.SetRowHeight(3);
            table.SetColumnWidth(20);

            table.SetValueWithStyle(0, 0, "Спецификация");
            table.SetValueWithStyle(1, 0, "Поз.");
            table.SetValueWithStyle(1, 1, "Артикул");
            table.SetValueWithStyle(1, 2, "Исполнение");
            table.SetValueWithStyle(1, 3, "Наименование");
            table.SetValueWithStyle(1, 4, "Кол.");
            table.SetValueWithStyle(1, 5, "Единицы измерения");

            var indOffsetRow = 2;
            for (var i = indOffsetRow; i < SpecRows.Count() + indOffsetRow; i++)
            {
                var row = SpecRows[i - indOffsetRow];
                // Position numbers start at 1 and follow list order, after any merging.
                table.SetValueWithStyle(i, 0, (i - indOffsetRow + 1).ToString());
                table.SetValueWithStyle(i, 1, row.VendorCode);
                table.SetValueWithStyle(i, 2, row.Performance);
                table.SetValueWithStyle(i, 3, row.Name);
                table.SetValueWithStyle(i, 4, row.Count.ToString());
                table.SetValueWithStyle(i, 5, row.Units);
            }

            return table;
        }
    }
}
