/*
 * Embeds an Excel application window inside a WinForms control and manages one workbook in it.
 * ShowEditor calls LoadEditor when IsLoaded is false. It then parents the window in
 * m_ExcelWindowHandle to the container, strips the frame styles of m_ExcelWnd and maximizes the
 * window. LoadFile swaps the open workbook and then calls ShowEditor again. Resize, Activate,
 * Update and BanUpdating act on the same window and application, and each checks for a null
 * application. Dispose runs CloseWord, which through Cleanup unhooks the COM event handlers, quits
 * Excel and then ends the process with the stored ID.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Forms;

namespace TALSADEX.Office
{
    internal partial class ExcelEditor : IDisposable
    {

        /// <summary>
        /// The Excel application
        /// </summary>
        private Microsoft.Office.Interop.Excel.Application m_ExcelAppln;

        /// <summary>
        /// The window handle for the Excel instance 
        /// </summary>
        protected UInt32 m_ExcelWindowHandle = 0;

        /// <summary>
        /// Control container for the Excel editor
        /// </summary>
        protected Control m_ContainerControl;

        /// <summary>
        /// The current Excel workbook
        /// </summary>
        private Microsoft.Office.Interop.Excel.Workbook m_Document;

        /// <summary>
        /// The process ID of the current Excel instance
        /// </summary>
        private UInt32 m_ExcelProcessID;
        private bool m_CanClose = false;
        protected bool m_ValidClose = false;
        /// <summary>
        /// A second window handle, separate from m_ExcelWindowHandle: ApplyDefaultSettings, Resize
        /// and Activate act on this one, while ShowEditor parents and places the other.
        /// </summary>
        private UInt32 m_ExcelWnd;
        /// <summary>
        /// Set by LoadFile after a workbook opens, and cleared by Cleanup when it resets a non-zero
        /// process ID.
        /// </summary>
        private bool m_DocWasLoaded;
        /// <summary>
        /// Turns Excel's ScreenUpdating back on; BanUpdating is its counterpart, and any failure in
        /// either is swallowed, so callers such as the host control's Update never see it.
        /// </summary>
        public void Update()
        {
            try
            {
                if (m_ExcelAppln != null)
                    m_ExcelAppln.ScreenUpdating = true;
            }
            catch
            {
            }
        }
        public void BanUpdating()
        {
            try
            {
                if (m_ExcelAppln != null)
                    m_ExcelAppln.ScreenUpdating = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the current Excel application
        /// </summary>
        public Microsoft.Office.Interop.Excel.Application Word
        {
            // Null after Cleanup, or after a failed Resize while no workbook is open.
            get { return m_ExcelAppln; }
        }

        /// <summary>
        /// Returns the handle of the current control container, in which
        /// the editor is hosted.
        /// </summary>
        public IntPtr ContainerHandle
        {
            // Reading Control.Handle creates the hosting control's window handle if it does not
            // exist yet.
            get { return m_ContainerControl.Handle; }

        }

        /// <summary>
        /// Contains information about the load status of the host.
        /// </summary>
        public bool IsLoaded { get; set; }

        protected string m_CodeName = String.Empty;
        protected object m_Missing = global::System.Reflection.Missing.Value;
        protected object m_FalseValue = false;
        protected object m_TrueValue = true;
        /// <summary>
        /// Raised from the WorkbookOpen handler with the workbook's full path as sender, not this
        /// editor; MSExcelControl reads the sender as a string.
        /// </summary>
        public event EventHandler DocumentOpened;
        public string Title
        {
            get { return m_title; }
            set { m_title = value; }
        }
        private string m_title = String.Empty;

        private List<string> CommandBarList = new List<string>();
        public ExcelEditor(Control parentControl)
        {
            m_ContainerControl = parentControl;
        }
        /// <summary>
        /// Closes the current workbook with SaveChanges false, so unsaved edits are discarded, and
        /// ignores close errors. Workbooks.Open then gets UpdateLinks false and ReadOnly false, so
        /// the file opens writable without updating links. A null fileName only closes, and then
        /// returns null as long as the close succeeded.
        /// </summary>
        public Workbook LoadFile(string fileName)
        {
            if (m_Document != null)
            {
                try
                {
                    object routeDoc = false;
                    m_Document.Close(routeDoc, global::System.Reflection.Missing.Value, global::System.Reflection.Missing.Value);
                    m_Document = null;
                }
                catch (Exception)
                {
                }
            }
            if (fileName != null)
            {
                object readOnly = false;
                object isVisible = false;
                m_Document = m_ExcelAppln.Workbooks.Open(fileName, readOnly, isVisible);
            }
            // Only a workbook that is now open leads to ShowEditor, which re-parents and maximizes
            // the window for the new document.
            if (m_Document == null)
                return null;
            ShowEditor();
            m_DocWasLoaded = true;
            return m_Document;
        }
        private AppEvents_WorkbookOpenEventHandler m_Open;
        private AppEvents_WindowDeactivateEventHandler m_Deactivate;
        /// <summary>
        /// Removes the stored handlers and forgets them; does nothing when the application is
        /// already null.
        /// </summary>
        private void _clearEvents()
        {
            if (m_ExcelAppln != null)
            {
                // Unhooked through the event interface, as ComAwareEventInfo is not implemented on Mono.
                if (m_Open != null)
                    ((Microsoft.Office.Interop.Excel.AppEvents_Event)m_ExcelAppln).WorkbookOpen -= m_Open;
                if (m_Deactivate != null)
                    ((Microsoft.Office.Interop.Excel.AppEvents_Event)m_ExcelAppln).WindowDeactivate -= m_Deactivate;
                m_Open = null;
                m_Deactivate = null;
            }
        }
        private void m_ExcelAppln_WindowDeactivate(Workbook Wb, Window Wn)
        {
        }

        private void m_ExcelAppln_WorkbookOpen(Workbook Wb)
        {
            string doc = Wb.FullName;
            if (DocumentOpened != null)
                DocumentOpened(doc, EventArgs.Empty);


        }
        /// <summary>
        /// Reads the window style of m_ExcelWnd, masks out the three frame bits and writes the
        /// result back. Only COMException is caught here, so other errors reach the caller's
        /// handlers; in ShowEditor that means the catch-all message box.
        /// </summary>
        private void ApplyDefaultSettings()
        {
            try
            {
                int old = WinAPI.GetWindowLong(this.m_ExcelWnd, WinAPI.GWL_STYLE);
                // clear WS_CAPTION, WS_SYSMENU and WS_THICKFRAME
                int nw = old & ~(0x00C00000 | 0x00080000 | 0x00040000);
                WinAPI.SetWindowLong(this.m_ExcelWnd, WinAPI.GWL_STYLE, nw);
            }
            catch (COMException)
            {
            }
        }

        /// <summary>
        /// Opens up the host editor and makes it visible, embedded in the
        /// parent control.
        /// </summary>
        public void ShowEditor()
        {
            try
            {
                if (!IsLoaded)
                {
                    LoadEditor();
                }
                if (m_ExcelAppln == null)
                {
                    MessageBox.Show("MS Excel application not loaded");
                    return;
                }
                // Re-parents the window in m_ExcelWindowHandle into the container before it is
                // shown and maximized.
                WinAPI.SetParent(this.m_ExcelWindowHandle, (int)this.ContainerHandle);

                m_ExcelAppln.Visible = true;
                this.ApplyDefaultSettings();

                // The struct needs length set to its own size before GetWindowPlacement fills it;
                // the maximized position is then moved to the origin, and showCmd 3
                // (SW_SHOWMAXIMIZED in Win32) opens the window maximized.
                WinAPI.WINDOWPLACEMENT placement;
                placement = new WinAPI.WINDOWPLACEMENT();
                placement.length = Marshal.SizeOf(typeof(WinAPI.WINDOWPLACEMENT));
                WinAPI.GetWindowPlacement(this.m_ExcelWindowHandle, ref placement);
                placement.ptMaxPosition = new WinAPI.POINT(0, 0);
                placement.showCmd = 3;
                WinAPI.SetWindowPlacement(this.m_ExcelWindowHandle, ref placement);
                // We're attaching new documents so we need to 
                // reset the options below on every attach.
                this.ApplyDefaultSettings();
            }
            catch (COMException ex)
            {
                // On a COM failure the window is still styled and maximized and the current
                // workbook activated; if the application is gone, only the message is shown.
                if (m_ExcelAppln == null)
                {
                    MessageBox.Show("MS Excel application not loaded:\r\n" + ex.ToString());
                    return;
                }

                this.ApplyDefaultSettings();

                WinAPI.WINDOWPLACEMENT placement;
                placement = new WinAPI.WINDOWPLACEMENT();
                placement.length = Marshal.SizeOf(typeof(WinAPI.WINDOWPLACEMENT));
                WinAPI.GetWindowPlacement(this.m_ExcelWindowHandle, ref placement);
                placement.ptMaxPosition = new WinAPI.POINT(0, 0);
                placement.showCmd = 3;
                WinAPI.SetWindowPlacement(this.m_ExcelWindowHandle, ref placement);

                // a second COM error here is not raised out of ShowEditor
                try
                {
                    if (m_Document != null)
                        m_Document.Activate();
                }
                catch (COMException) { }
                // We're attaching new documents so we need to 
                // reset the options below on every attach.
                this.ApplyDefaultSettings();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString()); ;
            }
        }

        /// <summary>
        /// Sets only the size of m_ExcelWnd: SWP_NOMOVE makes Win32 ignore the 0,0 position and
        /// SWP_NOZORDER ignores the container handle passed as insert-after, so the combined flags
        /// are 0x16. Height comes first in this method's parameters, but SetWindowPos receives
        /// Width and then Height.
        /// </summary>
        public void Resize(int Height, int Width)
        {
            try
            {
                // SWP_NOMOVE | SWP_NOZORDER | SWP_NOACTIVATE
                uint flags = 0x0002 | 0x0004 | 0x0010;
                // SWP_FRAMECHANGED
                flags &= ~0x0020u;
                WinAPI.SetWindowPos(m_ExcelWnd, ((IntPtr)this.ContainerHandle).ToInt32(), 0, 0, Width, Height, flags);
                if (m_ExcelAppln != null)
                    m_ExcelAppln.ScreenUpdating = true;
            }
            catch
            {
                // When resizing fails with no workbook open, the application reference is dropped,
                // so later calls that check it, such as Update or ShowEditor, treat Excel as not
                // loaded.
                if (m_Document == null)
                    m_ExcelAppln = null;
            }
        }
        /// <summary>
        /// Turns screen updating on and, only when a workbook is open, gives keyboard focus and
        /// foreground status to m_ExcelWnd; errors are not caught here, and MSExcelControl.Activate
        /// wraps this call in its own catch.
        /// </summary>
        public void Activate()
        {
            if (m_ExcelAppln != null)
            {
                m_ExcelAppln.ScreenUpdating = true;
                if (m_Document != null)
                {
                    WinAPI.SetFocus(m_ExcelWnd);
                    WinAPI.SetForegroundWindow(m_ExcelWnd);
                }
            }
        }
        /// <summary>
        /// Runs in two independent stages, so a failure in the first still lets the second run:
        /// unhook events and Quit through COM, then end the Excel process by its stored ID.
        /// </summary>
        public void Cleanup()
        {
            try
            {
                if (m_ExcelAppln != null)
                {
                    this._clearEvents();
                    m_ExcelAppln.Quit();
                    m_ExcelAppln = null;
                }
            }
            catch (Exception)
            {
                ;
            }
            try
            {
                if (this.m_ExcelProcessID != 0)
                {
                    // Scans all processes for the stored ID; errors on single processes are
                    // skipped, and the loop stops at the first match.
                    System.Diagnostics.Process[] proc = Process.GetProcesses();
                    if (proc != null)
                    {
                        foreach (Process process in proc)
                        {
                            try
                            {
                                if (process.Id == (int)this.m_ExcelProcessID)
                                {
                                    process.Kill();
                                    break;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    // Reset only inside the non-zero branch, so a second Cleanup does no process
                    // scan.
                    m_ExcelProcessID = 0;
                    m_DocWasLoaded = false;
                }
            }
            catch
            {
            }
        }
        public void Dispose()
        {
            this.CloseWord();
        }
        /// <summary>
        /// Sets m_ValidClose before cleanup; CanClose returns true in every case, so every call
        /// reaches Cleanup.
        /// </summary>
        public void CloseWord()
        {
            m_ValidClose = true;
            if (CanClose())
            {
                Cleanup();
            }
        }
        internal bool CanClose()
        {
            return true;
        }
    }
}
