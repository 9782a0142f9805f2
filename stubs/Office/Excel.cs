// Stand-in for the Microsoft Excel object model (Microsoft.Office.Interop.Excel, part of Microsoft Office),
// with only the members that 012 calls. Excel itself cannot be had here: this stand-in has no window and
// keeps each open workbook as the values of its sheets. Open reads xls and xlsx (ExcelDataReader); SaveAs
// and Save write xlsx (DocumentFormat.OpenXml).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using ExcelDataReader;
using Microsoft.Office.Core;
using S = DocumentFormat.OpenXml.Spreadsheet;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFileFormat
    {
        xlOpenXMLWorkbook = 51
    }

    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1
    }

    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);
    public delegate void AppEvents_WindowDeactivateEventHandler(Workbook Wb, Window Wn);

    public interface AppEvents_Event
    {
        event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        event AppEvents_WindowDeactivateEventHandler WindowDeactivate;
    }

    /// <summary>
    /// No Excel process runs, so Visible, UserControl, DisplayAlerts, ScreenUpdating and Caption
    /// are only stored and change nothing.
    /// </summary>
    public class Application : AppEvents_Event
    {
        private readonly Workbooks m_Workbooks;
        private bool m_HasQuit;
        internal Workbook m_Active;

        public Application()
        {
            this.m_Workbooks = new Workbooks(this);
            this.ScreenUpdating = true;
            this.DisplayAlerts = true;
            this.Caption = "Microsoft Excel";
        }

        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        public event AppEvents_WindowDeactivateEventHandler WindowDeactivate;

        public bool Visible { get; set; }
        public bool UserControl { get; set; }
        public bool DisplayAlerts { get; set; }
        public bool ScreenUpdating { get; set; }
        public string Caption { get; set; }

        public Workbooks Workbooks
        {
            get { this.CheckAlive(); return this.m_Workbooks; }
        }

        /// <summary>Closes every workbook without saving.</summary>
        public void Quit()
        {
            // Ignores DisplayAlerts and never asks about unsaved changes, whereas Excel with
            // alerts on prompts before quitting.
            this.CheckAlive();
            foreach (Workbook wb in this.m_Workbooks.m_List.ToArray())
                wb.Close(false);
            this.m_HasQuit = true;
        }

        internal void CheckAlive()
        {
            if (this.m_HasQuit)
                throw StandIn.Error("The application has quit.", StandIn.Disconnected);
        }

        internal void OnWorkbookOpen(Workbook wb)
        {
            if (this.WorkbookOpen != null)
                this.WorkbookOpen(wb);
        }

        internal void ActivateWorkbook(Workbook wb)
        {
            Workbook old = this.m_Active;
            this.m_Active = wb;
            if (old != null && old != wb && this.WindowDeactivate != null)
                this.WindowDeactivate(old, old.m_Window);
        }
    }

    public class Workbooks
    {
        private readonly Application m_App;
        internal readonly List<Workbook> m_List = new List<Workbook>();

        internal Workbooks(Application app)
        {
            this.m_App = app;
        }

        /// <summary>
        /// UpdateLinks is ignored and only cell values are read, so formulas, formats and charts
        /// are lost.
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null)
        {
            string path = Path.GetFullPath(Filename);
            if (!File.Exists(path))
                throw StandIn.Error("Excel cannot find the file " + path);
            List<KeyValuePair<string, List<object[]>>> sheets = new List<KeyValuePair<string, List<object[]>>>();
            try
            {
                using (FileStream stream = File.OpenRead(path))
                using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
                {
                    do
                    {
                        List<object[]> rows = new List<object[]>();
                        while (reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            for (int i = 0; i < row.Length; i++)
                                row[i] = reader.GetValue(i);
                            rows.Add(row);
                        }
                        sheets.Add(new KeyValuePair<string, List<object[]>>(reader.Name, rows));
                    }
                    while (reader.NextResult());
                }
            }
            catch (Exception ex)
            {
                throw StandIn.Error("Excel cannot open " + path + ": " + ex.Message);
            }
            Workbook wb = new Workbook(this.m_App, path, sheets, !StandIn.IsMissing(ReadOnly) && Convert.ToBoolean(ReadOnly));
            this.m_List.Add(wb);
            this.m_App.OnWorkbookOpen(wb);
            wb.Activate();
            return wb;
        }
    }

    /// <summary>An open workbook: its file and the values of its sheets.</summary>
    public class Workbook
    {
        private readonly Application m_App;
        private readonly List<KeyValuePair<string, List<object[]>>> m_Sheets;
        private bool m_ReadOnly;
        internal readonly Window m_Window = new Window();

        internal Workbook(Application app, string path, List<KeyValuePair<string, List<object[]>>> sheets, bool readOnly)
        {
            this.m_App = app;
            this.FullName = path;
            this.m_Sheets = sheets;
            this.m_ReadOnly = readOnly;
        }

        public string FullName { get; private set; }

        public void Activate()
        {
            this.m_App.ActivateWorkbook(this);
        }

        public void Save()
        {
            // Excel saves a workbook back in its own format, such as xls, but here only an xlsx
            // file can be saved in place.
            if (this.m_ReadOnly || !this.FullName.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
                throw StandIn.Error("The workbook " + this.FullName + " is read-only or not an xlsx file: use SaveAs.");
            this.Write(this.FullName);
        }

        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword,
            object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution,
            object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            string path = Path.GetFullPath((string)Filename);
            // Only xlsx is written, and the password, access mode and other arguments are ignored,
            // unlike Excel.
            if (StandIn.IsMissing(FileFormat) ? !path.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase)
                : Convert.ToInt32(FileFormat) != (int)XlFileFormat.xlOpenXMLWorkbook)
                throw StandIn.Error("The stand-in of Excel saves only xlsx workbooks.");
            this.Write(path);
            this.FullName = path;
            this.m_ReadOnly = false;
        }

        /// <summary>Saves first only when SaveChanges is true.</summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            this.m_App.CheckAlive();
            // A missing SaveChanges closes the workbook without saving, where Excel would prompt
            // about changes, and Filename is ignored.
            if (!StandIn.IsMissing(SaveChanges) && Convert.ToBoolean(SaveChanges))
                this.Save();
            List<Workbook> list = this.m_App.Workbooks.m_List;
            list.Remove(this);
            if (this.m_App.m_Active == this)
                this.m_App.m_Active = list.Count > 0 ? list[list.Count - 1] : null;
        }

        private void Write(string path)
        {
            using (SpreadsheetDocument pkg = SpreadsheetDocument.Create(path, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart book = pkg.AddWorkbookPart();
                book.Workbook = new S.Workbook(new S.Sheets());
                uint id = 1;
                foreach (KeyValuePair<string, List<object[]>> sheet in this.m_Sheets)
                {
                    WorksheetPart part = book.AddNewPart<WorksheetPart>();
                    part.Worksheet = new S.Worksheet(new S.SheetData(sheet.Value.Select(row => new S.Row(row.Select(Cell)))));
                    book.Workbook.Sheets.Append(new S.Sheet { Id = book.GetIdOfPart(part), SheetId = id++, Name = sheet.Key });
                }
            }
        }

        private static S.Cell Cell(object value)
        {
            if (value == null)
                return new S.Cell();
            if (value is bool)
                return new S.Cell { DataType = S.CellValues.Boolean, CellValue = new S.CellValue((bool)value ? "1" : "0") };
            // Dates are written as bare serial numbers with no date format, so Excel shows them as
            // numbers.
            if (value is DateTime)
                return new S.Cell { CellValue = new S.CellValue(((DateTime)value).ToOADate()) };
            if (value is IConvertible && !(value is string))
                return new S.Cell { CellValue = new S.CellValue(Convert.ToDouble(value)) };
            return new S.Cell { DataType = S.CellValues.InlineString, InlineString = new S.InlineString(new S.Text(value.ToString())) };
        }
    }

    /// <summary>
    /// Empty, unlike Excel's Window object.
    /// </summary>
    public class Window
    {
    }
}
