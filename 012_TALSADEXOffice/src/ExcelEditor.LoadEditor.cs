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
            this.m_ExcelAppln = new Microsoft.Office.Interop.Excel.Application();
            this.m_CodeName = "TALSADEX " + Guid.NewGuid().ToString("N");
            this.m_ExcelAppln.Caption = this.m_CodeName;
            this.m_ExcelWindowHandle = WinAPI.FindWindow("XLMAIN", this.m_CodeName);
            this.m_ExcelWnd = this.m_ExcelWindowHandle;
            this.m_ExcelProcessID = WinAPI.GetWindowThreadProcessId(this.m_ExcelWnd);

            this.m_Open = new AppEvents_WorkbookOpenEventHandler(this.m_ExcelAppln_WorkbookOpen);
            this.m_Deactivate = new AppEvents_WindowDeactivateEventHandler(this.m_ExcelAppln_WindowDeactivate);
            ((AppEvents_Event)this.m_ExcelAppln).WorkbookOpen += this.m_Open;
            ((AppEvents_Event)this.m_ExcelAppln).WindowDeactivate += this.m_Deactivate;
            this.IsLoaded = true;
        }
    }
}
