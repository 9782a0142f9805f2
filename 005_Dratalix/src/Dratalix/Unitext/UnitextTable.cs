/*
 * Models a table as a flat list of cells, each covering an inclusive range of rows and columns,
 * with the grid size held in RowsCount and ColsCount. AddCell grows that size to fit each new cell
 * and drops the cached position matrix, and GetCell rebuilds the matrix on demand so that every
 * position a merged cell covers maps to it. Plain-text output walks the grid row by row and prints
 * each cell once, at its top-left position. The XML form stores the grid size on the table and the
 * start and spans on each cell.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Dratalix.Unitext
{
    /// <summary>
    /// Таблица
    /// </summary>
    public class UnitextTable : UnitextItem
    {
        /// <summary>
        /// Ячейки (объединённая ячейка присутствует один раз)
        /// </summary>
        public List<UnitextTablecell> Cells = new List<UnitextTablecell>();
        /// <summary>
        /// Число строк
        /// </summary>
        public int RowsCount;
        /// <summary>
        /// Число столбцов
        /// </summary>
        public int ColsCount;

        /// <summary>
        /// Cache from (row, column) to the covering cell; GetCell rebuilds it when it is null or
        /// its size no longer matches RowsCount by ColsCount.
        /// </summary>
        UnitextTablecell[,] m_Matrix;

        internal override string XmlName
        {
            get { return "table"; }
        }

        internal override bool IsBlock
        {
            get { return true; }
        }

        /// <summary>
        /// Добавить ячейку (размеры таблицы расширяются)
        /// </summary>
        public UnitextTablecell AddCell(int rowBegin, int rowEnd, int colBegin, int colEnd, UnitextItem content)
        {
            UnitextTablecell cel = new UnitextTablecell() { RowBegin = rowBegin, RowEnd = rowEnd, ColBegin = colBegin, ColEnd = colEnd, Parent = this };
            cel.SetContent(content);
            this.Cells.Add(cel);
            // Size only grows: on an empty table AddCell(2, 3, 0, 1, x) sets RowsCount to 4 and
            // ColsCount to 2, and a later smaller cell leaves both alone.
            if (rowEnd >= this.RowsCount)
                this.RowsCount = rowEnd + 1;
            if (colEnd >= this.ColsCount)
                this.ColsCount = colEnd + 1;
            // Drops the cache because the new cell must appear in it even when the size did not
            // change.
            this.m_Matrix = null;
            return cel;
        }

        /// <summary>
        /// Ячейка в позиции (для объединённой ячейки - в каждой из её позиций), null - пустая
        /// </summary>
        public UnitextTablecell GetCell(int row, int col)
        {
            if (row < 0 || col < 0 || row >= this.RowsCount || col >= this.ColsCount)
                return null;
            // Also catches a size set directly, as FromXml does, so the matrix shape matches the
            // current size before it is indexed.
            if (this.m_Matrix == null || this.m_Matrix.GetLength(0) != this.RowsCount || this.m_Matrix.GetLength(1) != this.ColsCount)
            {
                this.m_Matrix = new UnitextTablecell[this.RowsCount, this.ColsCount];
                foreach (UnitextTablecell c in this.Cells)
                {
                    // Loops are clipped to the size, so a cell whose range runs past RowsCount or
                    // ColsCount fills only the part inside; where cells overlap, the one later in
                    // Cells wins.
                    for (int r = c.RowBegin; r <= c.RowEnd && r < this.RowsCount; r++)
                    {
                        for (int cc = c.ColBegin; cc <= c.ColEnd && cc < this.ColsCount; cc++)
                        {
                            this.m_Matrix[r, cc] = c;
                        }
                    }
                }
            }
            return this.m_Matrix[row, col];
        }

        internal override IEnumerable<UnitextItem> GetChildren()
        {
            return this.Cells;
        }

        protected override void AddPlaintext(StringBuilder res, GetPlaintextParam pars)
        {
            // строки таблицы - с новой строки, ячейки разделяются табуляцией
            for (int r = 0; r < this.RowsCount; r++)
            {
                // Starts each row on a fresh line unless the builder is empty or already ends with
                // a line break.
                if (res.Length > 0 && res[res.Length - 1] != '\n')
                    res.Append("\r\n");
                for (int c = 0; c < this.ColsCount; c++)
                {
                    // Tabs go before every column but the first even at empty positions, so a
                    // 3-column row with text only in column 0 gives that text followed by two
                    // tabs.
                    if (c > 0)
                        res.Append('\t');
                    UnitextTablecell cel = this.GetCell(r, c);
                    // Positions covered by a merged cell other than its top-left stay empty, so
                    // its text appears once.
                    if (cel != null && cel.RowBegin == r && cel.ColBegin == c)
                        cel.GetPlaintext(res, pars);
                }
            }
            if (res.Length > 0 && res[res.Length - 1] != '\n')
                res.Append("\r\n");
        }

        protected override void WriteXmlAttrs(XmlWriter xml)
        {
            xml.WriteAttributeString("rows", this.RowsCount.ToString());
            xml.WriteAttributeString("cols", this.ColsCount.ToString());
        }

        public override void FromXml(XmlNode xml)
        {
            base.FromXml(xml);
            this.RowsCount = UnitextItem.GetIntAttr(xml, "rows");
            this.ColsCount = UnitextItem.GetIntAttr(xml, "cols");
            foreach (XmlNode x in xml.ChildNodes)
            {
                if (UnitextItem.CreateFromXml(x, this) is UnitextTablecell cel)
                    this.Cells.Add(cel);
            }
        }

        public override string ToString()
        {
            return string.Format("Table {0}x{1}{2}", this.RowsCount, this.ColsCount, this.SourceInfo == null ? "" : " " + this.SourceInfo);
        }
    }

    /// <summary>
    /// Ячейка таблицы (может занимать несколько строк и столбцов)
    /// </summary>
    public class UnitextTablecell : UnitextContentItem
    {
        public int RowBegin;
        public int RowEnd;
        public int ColBegin;
        public int ColEnd;

        internal override string XmlName
        {
            get { return "cell"; }
        }

        protected override void AddPlaintext(StringBuilder res, GetPlaintextParam pars)
        {
            // After the content is written, trailing CR and LF characters are removed from the end
            // of the shared builder, so the table's tab or row break follows the text directly.
            base.AddPlaintext(res, pars);
            // переходы на новую строку в конце ячейки не нужны
            while (res.Length > 0 && (res[res.Length - 1] == '\n' || res[res.Length - 1] == '\r'))
                res.Length--;
        }

        protected override void WriteXmlAttrs(XmlWriter xml)
        {
            xml.WriteAttributeString("row", this.RowBegin.ToString());
            xml.WriteAttributeString("col", this.ColBegin.ToString());
            // Spans are written only when above one: RowBegin 2 with RowEnd 4 gives row=2 and
            // rowspan=3.
            if (this.RowEnd > this.RowBegin)
                xml.WriteAttributeString("rowspan", (this.RowEnd - this.RowBegin + 1).ToString());
            if (this.ColEnd > this.ColBegin)
                xml.WriteAttributeString("colspan", (this.ColEnd - this.ColBegin + 1).ToString());
        }

        public override void FromXml(XmlNode xml)
        {
            base.FromXml(xml);
            this.RowBegin = UnitextItem.GetIntAttr(xml, "row");
            this.ColBegin = UnitextItem.GetIntAttr(xml, "col");
            // Inverts WriteXmlAttrs; a rowspan or colspan below 1 is treated as 1, so the cell
            // ends where it begins.
            this.RowEnd = this.RowBegin + Math.Max(UnitextItem.GetIntAttr(xml, "rowspan"), 1) - 1;
            this.ColEnd = this.ColBegin + Math.Max(UnitextItem.GetIntAttr(xml, "colspan"), 1) - 1;
        }

        public override string ToString()
        {
            return string.Format("Cell [{0},{1}]{2}", this.RowBegin, this.ColBegin, 
                this.RowEnd > this.RowBegin || this.ColEnd > this.ColBegin ? string.Format(" .. [{0},{1}]", this.RowEnd, this.ColEnd) : "");
        }
    }
}
