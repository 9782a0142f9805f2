using System;
using Microsoft.Office.Interop.Word;

namespace TALSADEX.Office
{
    internal partial class WordEditor
    {
        /// <summary>
        /// Starts a hidden Word, finds its main window by a caption of its own (no window where the
        /// platform has no such call), records its process and hooks the application events.
        /// </summary>
        public void LoadEditor()
        {
            this.m_WordAppln = new Microsoft.Office.Interop.Word.Application();
            this.m_CodeName = "TALSADEX " + Guid.NewGuid().ToString("N");
            this.m_WordAppln.Caption = this.m_CodeName;
            this.m_WordWindowHandle = WinAPI.FindWindow("OpusApp", this.m_CodeName);
            this.m_WordWnd = this.m_WordWindowHandle;
            this.m_WordProcessID = WinAPI.GetWindowThreadProcessId(this.m_WordWnd);

            this.h_DocumentOpen = new ApplicationEvents4_DocumentOpenEventHandler(this.m_WordAppln_DocumentOpen);
            this.h_WindowDeactivate = new ApplicationEvents4_WindowDeactivateEventHandler(this.m_WordAppln_WindowDeactivate);
            this.h_AppQuit = new ApplicationEvents3_QuitEventHandler(this.WordEditor_Quit);
            ApplicationEvents4_Event events = this.m_WordAppln;
            events.DocumentOpen += this.h_DocumentOpen;
            events.WindowDeactivate += this.h_WindowDeactivate;
            events.DocumentBeforeClose += this.Application_DocumentBeforeClose;
            ((ApplicationEvents3_Event)this.m_WordAppln).Quit += this.h_AppQuit;
            this.IsLoaded = true;
        }
    }
}
