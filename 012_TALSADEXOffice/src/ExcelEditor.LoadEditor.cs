using System;
using Microsoft.Office.Interop.Excel;

namespace TALSADEX.Office
{
    internal partial class ExcelEditor
    {
        /// <summary>
        /// Starts a hidden Excel, finds its main window by a caption of its own (no window where the
        /// platform has no such call), records its process and hooks the application events.
        /// </summary>
        public void LoadEditor()
        {
            this.m_WordAppln = new Microsoft.Office.Interop.Excel.Application();
            this.m_CodeName = "TALSADEX " + Guid.NewGuid().ToString("N");
            this.m_WordAppln.Caption = this.m_CodeName;
            this.m_WordWindowHandle = WinAPI.FindWindow("XLMAIN", this.m_CodeName);
            this.m_WordWnd = this.m_WordWindowHandle;
            this.m_WordProcessID = WinAPI.GetWindowThreadProcessId(this.m_WordWnd);

            this.m_Open = new AppEvents_WorkbookOpenEventHandler(this.m_WordAppln_WorkbookOpen);
            this.m_Deactivate = new AppEvents_WindowDeactivateEventHandler(this.m_WordAppln_WindowDeactivate);
            ((AppEvents_Event)this.m_WordAppln).WorkbookOpen += this.m_Open;
            ((AppEvents_Event)this.m_WordAppln).WindowDeactivate += this.m_Deactivate;
            this.IsLoaded = true;
        }
    }
}
