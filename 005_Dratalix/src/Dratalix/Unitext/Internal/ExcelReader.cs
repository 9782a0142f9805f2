/*
 * Reads an xls or xlsx workbook through ExcelDataReader and returns a document holding one table
 * per worksheet, in sheet order. Each non-empty value becomes a plain-text cell at its row and
 * column, with text made by ToText. Merged ranges then collapse into one spanning cell. A sheet
 * with no cells left is not added.
 */
using System;
using System.Globalization;
using System.IO;

using ExcelDataReader;

namespace Dratalix.Unitext.Internal
{
    /// <summary>
    /// Чтение книг Excel (xls, xlsx) пакетом ExcelDataReader: по таблице на каждый непустой лист
    /// </summary>
    static class ExcelReader
    {
        internal static UnitextDocument Read(byte[] content)
        {
            UnitextContainer cnt = new UnitextContainer();
            using (MemoryStream ms = new MemoryStream(content))
            {
                using (IExcelDataReader rd = ExcelReaderFactory.CreateReader(ms))
                {
                    // do/while because the reader starts on the first sheet; NextResult moves to
                    // the next.
                    do
                    {
                        UnitextTable tab = new UnitextTable() { SourceInfo = "XLS_SHEET:" + rd.Name };
                        // The row index advances on every Read, so empty rows still take a
                        // position.
                        for (int row = 0; rd.Read(); row++)
                        {
                            for (int col = 0; col < rd.FieldCount; col++)
                            {
                                string txt = ExcelReader.ToText(rd.GetValue(col));
                                if (!string.IsNullOrEmpty(txt))
                                    tab.AddCell(row, row, col, col, new UnitextPlaintext() { Text = txt });
                            }
                        }
                        if (rd.MergeCells != null)
                        {
                            foreach (CellRange m in rd.MergeCells)
                            {
                                // объединённая ячейка: значение в левой верхней, остальные пусты
                                UnitextTablecell cel = tab.Cells.Find(c => c.RowBegin == m.FromRow && c.ColBegin == m.FromColumn);
                                tab.Cells.RemoveAll(c => c != cel && c.RowBegin >= m.FromRow && c.RowBegin <= m.ToRow && c.ColBegin >= m.FromColumn && c.ColBegin <= m.ToColumn);
                                if (cel == null)
                                    cel = tab.AddCell(m.FromRow, m.ToRow, m.FromColumn, m.ToColumn, null);
                                cel.RowEnd = m.ToRow;
                                cel.ColEnd = m.ToColumn;
                                // Table size grows to cover the merged range even past the last
                                // value.
                                tab.RowsCount = Math.Max(tab.RowsCount, m.ToRow + 1);
                                tab.ColsCount = Math.Max(tab.ColsCount, m.ToColumn + 1);
                            }
                        }
                        if (tab.Cells.Count > 0)
                            cnt.Add(tab);
                    } while (rd.NextResult());
                }
            }
            UnitextDocument doc = new UnitextDocument();
            doc.SetContent(cnt);
            return doc;
        }

        static string ToText(object val)
        {
            if (val == null)
                return null;
            // Up to ten decimals with trailing zeros dropped, in invariant culture: 3.0 gives "3"
            // and 2.50 gives "2.5".
            if (val is double d)
                return d.ToString("0.##########", CultureInfo.InvariantCulture);
            // A value at exact midnight prints only day, month and year.
            if (val is DateTime dt)
                return dt.TimeOfDay.Ticks == 0 ? dt.ToString("dd.MM.yyyy") : dt.ToString("dd.MM.yyyy HH:mm:ss");
            if (val is TimeSpan ts)
                return ts.ToString();
            // Other values are trimmed, so whitespace-only text becomes empty and gets no cell.
            return Convert.ToString(val, CultureInfo.InvariantCulture).Trim();
        }
    }
}
