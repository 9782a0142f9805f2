/*
 * Drives an out-of-process Word application whose main window is reparented into a WinForms
 * container control, and manages the document shown in it. ShowEditor embeds Word's window, strips
 * its caption and borders and maximizes it inside the container; Resize, Activate, Update and
 * BanUpdating keep that window sized, focused and redrawn. LoadFile replaces the current document
 * and swaps a protected one for an unprotected copy. Word's own DocumentOpen event becomes a
 * DocumentOpened notification carrying the file path, unless MSWordControl.m_IgnoreDocOpened is
 * raised. Dispose quits Word and kills its recorded process.
 */
using System;

using System.Collections.Generic;
using Microsoft.Office.Core;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;

using DialogResult = System.Windows.Forms.DialogResult;
using System.Diagnostics;

namespace TALSADEX.Office
{
    internal partial class WordEditor : IDisposable
    {
        #region protected vars
        protected uint m_WordWindowHandle = 0;

        protected System.Windows.Forms.Control m_ContainerControl;

        /// <summary>
        /// Missing.Value and the boxed booleans are passed by ref to Word interop methods, which
        /// take their optional arguments as ref object.
        /// </summary>
        protected object m_Missing = Missing.Value;
        protected object m_FalseValue = false;
        protected object m_TrueValue = true;

        #region common interop variables
        /// <summary>
        /// Set only by CloseWord; Application_DocumentBeforeClose cancels any document close while
        /// it is false.
        /// </summary>
        protected bool m_ValidClose = false;
        protected string m_CodeName = string.Empty;
        #endregion vars

        #endregion protected vars

        /// <summary>
        /// Word Object
        /// </summary>
        private Microsoft.Office.Interop.Word.Application m_WordAppln;
        private Microsoft.Office.Interop.Word.Document m_Document;
        private string m_title = string.Empty;
        private uint m_WordProcessID = 0;
        private bool m_CanClose = false;
        private uint m_WordWnd = 0;
        private List<string> CommandBarList = new List<string>();
        private bool m_DocWasLoaded = false;

        private EventHandler m_ocxOK = null;

        public Microsoft.Office.Interop.Word.Application Word
        {
            get
            {
                return m_WordAppln;
            }
        }

        public IntPtr ContainerHandle
        {
            get
            {
                return this.m_ContainerControl.Handle;
            }
        }

        public bool IsLoaded
        {
            get;
            set;
        }

        public event EventHandler DocumentOpened
        {
            add
            {
                this.m_ocxOK += value;
            }
            remove
            {
                this.m_ocxOK -= value;
            }
        }

        public string Title
        {
            get
            {
                return m_title;
            }
            set
            {
                m_title = value;
            }
        }

        public WordEditor(Control parentControl)
        {
            m_ContainerControl = parentControl;
        }
        public void Update()
        {
            try
            {
                if (this.m_WordAppln != null)
                {
                    this.m_WordAppln.ScreenUpdating = true;
                    this.m_WordAppln.ScreenRefresh();
                }
            }
            catch (Exception ex)
            {

            }
        }
        public void BanUpdating()
        {
            try
            {
                if (this.m_WordAppln != null)
                {
                    this.m_WordAppln.ScreenUpdating = false;
                }
            }
            catch (Exception ex)
            {

            }
        }
        public Microsoft.Office.Interop.Word.Document LoadFile(string fileName)
        {
            // The previous document is closed without saving, since SaveChanges receives false,
            // before the next one is created or opened.
            if (null != m_Document)
            {
                try
                {
                    this.m_Document.Close(ref m_FalseValue, ref m_Missing, ref m_Missing);
                    this.m_Document = null;
                }
                catch (Exception ex)
                {

                }
            }

            if (null == this.m_WordAppln)
                this.LoadEditor();

            // A null name opens nothing, an empty name adds a blank document, and any other name
            // is opened from disk; with null the method returns null unless the earlier close
            // threw and left the old document in place.
            if (null != fileName)
            {
                if (fileName.Length == 0)
                    this.m_Document = m_WordAppln.Documents.Add(ref m_Missing, ref m_Missing, ref m_Missing, ref m_Missing);
                else
                {
                    object file = fileName;
                    // Positionally, ConfirmConversions, ReadOnly and AddToRecentFiles are false,
                    // while Visible, OpenAndRepair and NoEncodingDialog, the twelfth, thirteenth
                    // and fifteenth arguments, are true.
                    this.m_Document = m_WordAppln.Documents.Open(ref file, ref m_FalseValue, ref m_FalseValue,
                                                            ref m_FalseValue, ref m_Missing, ref m_Missing,
                                                            ref m_Missing, ref m_Missing, ref m_Missing,
                                                            ref m_Missing, ref m_Missing, ref m_TrueValue,
                                                            ref m_TrueValue, ref m_Missing, ref m_TrueValue,
                                                            ref m_Missing);
                }
            }
            if (this.m_Document == null)
                return null;

            try
            {
                // A protected document is replaced by an unprotected copy: its whole range goes
                // through the clipboard into a new blank document, so the returned document is not
                // bound to the file on disk and the clipboard's earlier content is overwritten.
                if (m_Document.ProtectionType != WdProtectionType.wdNoProtection)
                {
                    this.m_Document.Select();
                    Microsoft.Office.Interop.Word.Range objRange = this.m_Document.Range(Type.Missing, Type.Missing);
                    objRange.Copy();
                    this.m_Document.Close(ref m_FalseValue, ref m_Missing, ref m_Missing);
                    m_Document = m_WordAppln.Documents.Add(ref m_Missing, ref m_Missing, ref m_Missing, ref m_Missing);
                    objRange = m_Document.Range(Type.Missing, Type.Missing);
                    objRange.Paste();
                }
            }
            catch
            {

            }

            try
            {
                // Forces print layout view; failures here and in the protection step are ignored,
                // so a document is still returned.
                if (m_Document.ActiveWindow.View.Type != WdViewType.wdPrintView)
                    m_Document.ActiveWindow.View.Type = WdViewType.wdPrintView;
            }
            catch
            {

            }
            ShowEditor();

            m_DocWasLoaded = true;
            return this.m_Document;
        }
        /// <summary>
        /// Each handler is detached only if it was stored, then all three fields are nulled, so a
        /// second call detaches nothing.
        /// </summary>
        private void _clearEvents()
        {
            if (this.m_WordAppln != null)
            {
                if (h_DocumentOpen != null)
                    ((Microsoft.Office.Interop.Word.ApplicationEvents4_Event)this.m_WordAppln).DocumentOpen -= this.h_DocumentOpen;

                if (h_WindowDeactivate != null)
                    ((Microsoft.Office.Interop.Word.ApplicationEvents4_Event)this.m_WordAppln).WindowDeactivate -= this.h_WindowDeactivate;

                if (h_AppQuit != null)
                    ((Microsoft.Office.Interop.Word.ApplicationEvents3_Event)this.m_WordAppln).Quit -= this.h_AppQuit;

                this.h_DocumentOpen = null;
                this.h_WindowDeactivate = null;
                this.h_AppQuit = null;
            }
        }
        /// <summary>
        /// Drops the event handlers and the application reference, after which methods that test
        /// m_WordAppln for null skip their Word calls.
        /// </summary>
        private void WordEditor_Quit()
        {
            _clearEvents();
            this.m_WordAppln = null;
        }

        // Description:
        //    Event handler, called when the active word window
        //    changes.

        private void m_WordAppln_WindowDeactivate(Microsoft.Office.Interop.Word.Document Doc,
                               Microsoft.Office.Interop.Word.Window Wn)
        {
        }

        // Description:
        //    Event handler, called when the object loads a new
        //    document into it's current window.

        private void m_WordAppln_DocumentOpen(Microsoft.Office.Interop.Word.Document Doc)
        {
            // Raised by MSWordControl.TargetFile around its own LoadFile call, so documents opened
            // by this class are not handled twice.
            if (MSWordControl.m_IgnoreDocOpened > 0)
                return;
            if (null != m_Document)
            {
                try
                {
                    this.m_Document.Close(ref m_FalseValue, ref m_Missing, ref m_Missing);
                    this.m_Document = null;
                }
                catch (Exception ex)
                {

                }
            }

            // Word opened the file in its own window; the path is kept, that document is closed
            // unsaved, and the path is handed as sender to DocumentOpened so the control can
            // reopen it through LoadFile.
            object fp = Doc.FullName;
            try
            {
                Doc.Close(ref m_FalseValue, ref m_Missing, ref m_Missing);
            }
            catch (Exception ex)
            {

            }
            if (null != this.m_ocxOK)
            {
                this.m_ocxOK(fp, EventArgs.Empty);	// Notify user that the document+toolbars are loaded
            }

        }

        /// <summary>
        /// Only CloseWord sets m_ValidClose, so a close started from Word itself is cancelled and
        /// the document stays open; m_CanClose records whether the close went ahead.
        /// </summary>
        private void Application_DocumentBeforeClose(Microsoft.Office.Interop.Word.Document Doc,
                     ref bool Cancel)
        {
            // Clean up any references we might have
            if (m_ValidClose)
            {
                this.m_Document = null;
                Trace.Write("Valid Word close");
            }
            else
                Cancel = true;
            m_CanClose = !Cancel;
        }

        private void ApplyDefaultSettings()
        {

            try
            {

                // For example, a style of 0x14CF0000 loses 0x00C00000 to give 0x140F0000, then
                // 0x00080000 to give 0x14070000, then 0x00040000 to give 0x14030000.
                int l = WinAPI.GetWindowLong(m_WordWnd, (int)WinAPI.GWL.GWL_STYLE);
                // no caption, system menu or sizing border
                int newL = l & ~0x00C00000 & ~0x00080000 & ~0x00040000;

                // not resizable
                WinAPI.SetWindowLong(m_WordWnd, (int)WinAPI.GWL.GWL_STYLE, newL);

            }
            catch (System.Runtime.InteropServices.COMException ex1)
            {
            }

        }

        // Description:
        //    Shows the editor on the tabbed container, and sizes
        //    it accordingly.

        public void ShowEditor()
        {
            try
            {

                // IsLoaded gates the LoadEditor call, while the next check tests the application
                // itself, so a failed load ends here with a message box.
                if (!this.IsLoaded)
                    LoadEditor();

                if (this.m_WordAppln == null)
                {
                    MessageBox.Show("MS Word application not loaded");
                    return;
                }
                // Makes Word's window a child of the container control, so its placement and size
                // afterwards are relative to the container.
                WinAPI.SetParent(this.m_WordWindowHandle, (int)this.ContainerHandle);
                m_WordAppln.Visible = true;
                try
                {
                    if (this.m_Document != null)
                        m_WordAppln.Activate();
                }
                catch { }
                try
                {
                    this.m_WordAppln.Options.LabelSmartTags = true;
                }
                catch { }

                // Called here and again after the placement change, so the stripped style is
                // applied once more after Word's window is maximized.
                ApplyDefaultSettings();


                WinAPI.WINDOWPLACEMENT wPlache = new WinAPI.WINDOWPLACEMENT();

                // The length field must hold the structure size before GetWindowPlacement fills
                // it.
                wPlache.length = Marshal.SizeOf(typeof(WinAPI.WINDOWPLACEMENT));

                WinAPI.GetWindowPlacement(this.m_WordWindowHandle, ref wPlache);

                wPlache.ptMaxPosition = new WinAPI.POINT(0, 0);
                // 3 is SW_SHOWMAXIMIZED, so Word fills the container, with its maximized position
                // pinned to the container's top-left corner.
                wPlache.showCmd = 3;


                WinAPI.SetWindowPlacement(this.m_WordWindowHandle, ref wPlache);

                ApplyDefaultSettings();
            }
            catch (System.Runtime.InteropServices.COMException ex1)
            {
                // On a COM failure, the settings and placement steps are repeated while Word is
                // still held, and the document is activated rather than the application.
                if (m_WordAppln == null)
                {
                    MessageBox.Show("MS Word application not loaded:\r\n" + ex1.ToString());
                }
                else
                {
                    // a second COM error here is not raised out of ShowEditor
                    try
                    {
                        this.m_WordAppln.Options.LabelSmartTags = true;
                    }
                    catch { }
                    ApplyDefaultSettings();


                    WinAPI.WINDOWPLACEMENT wPlache = new WinAPI.WINDOWPLACEMENT();

                    wPlache.length = Marshal.SizeOf(typeof(WinAPI.WINDOWPLACEMENT));

                    WinAPI.GetWindowPlacement(this.m_WordWindowHandle, ref wPlache);

                    wPlache.ptMaxPosition = new WinAPI.POINT(0, 0);
                    wPlache.showCmd = 3;


                    WinAPI.SetWindowPlacement(this.m_WordWindowHandle, ref wPlache);
                    try
                    {
                        if (this.m_Document != null)
                            m_Document.Activate();
                    }
                    catch { }


                    ApplyDefaultSettings();
                }
            }
            catch (Exception ex2)
            {
                // Any other exception is shown to the user instead of being raised to the caller.
                MessageBox.Show(ex2.ToString());
            }
        }
        public void Resize(int Height, int Width)
        {
            try
            {


                // 0x0016 has no 0x0020 bit, so the mask leaves the flags at 0x0016; with
                // SWP_NOZORDER the container handle passed as insert-after is ignored and only the
                // size changes.
                uint u32 = 0x0016;  // SWP_NOMOVE | SWP_NOZORDER | SWP_NOACTIVATE
                u32 &= ~0x0020u;    // without SWP_FRAMECHANGED

                WinAPI.SetWindowPos(m_WordWnd, this.ContainerHandle.ToInt32()
                                        , 0, 0, Width, Height, u32);

                if (this.m_WordAppln != null)
                    this.m_WordAppln.ScreenRefresh();
            }
            catch
            {
                // Any failure drops the application reference, after which Update, BanUpdating and
                // Activate do nothing and LoadFile loads the editor again.
                this.m_WordAppln = null;
            }
        }
        /// <summary>
        /// Not wrapped in a try block, so COM or window errors reach the caller;
        /// MSWordControl.Activate catches them.
        /// </summary>
        public void Activate()
        {
            if (m_WordAppln != null)
            {
                this.m_WordAppln.ScreenRefresh();
                if (this.m_Document != null)
                {
                    this.m_Document.ActiveWindow.Activate();
                    bool b = m_Document.ActiveWindow.Selection.Active;
                    // Keyboard focus and foreground go to the window in m_WordWnd, which is also
                    // the window that Resize and ApplyDefaultSettings act on.
                    WinAPI.SetFocus(m_WordWnd);
                    WinAPI.SetForegroundWindow(m_WordWnd);
                }
            }
        }

        private Microsoft.Office.Interop.Word.ApplicationEvents4_DocumentOpenEventHandler
            h_DocumentOpen = null;

        private Microsoft.Office.Interop.Word.ApplicationEvents4_WindowDeactivateEventHandler
             h_WindowDeactivate = null;
        private Microsoft.Office.Interop.Word.ApplicationEvents3_QuitEventHandler
             h_AppQuit = null;

        /// <summary>
        /// Quits Word through its object model first, then kills the process whose id is recorded
        /// in m_WordProcessID if it is still running.
        /// </summary>
        public void Cleanup()
        {

            #region clean up
            try
            {
                if (m_WordAppln != null)
                {
                    // Events are detached before Quit; the cast to _Application selects the Quit
                    // method rather than the Quit event of the same name.
                    _clearEvents();
                    ((Microsoft.Office.Interop.Word._Application)this.m_WordAppln).Quit(ref m_Missing, ref m_Missing, ref m_Missing);

                    m_WordAppln = null;
                }

            }
            catch
            {
            }


            try
            {
                if (0 != m_WordProcessID)
                {
                    System.Diagnostics.Process[] procs = System.Diagnostics.Process.GetProcesses();
                    if (procs != null)
                    {
                        foreach (System.Diagnostics.Process proc in procs)
                        {
                            try
                            {
                                if (proc.Id == m_WordProcessID)
                                {
                                    proc.Kill();
                                    // Process ids are unique among running processes, so the
                                    // search stops at the first match.
                                    break;
                                }
                            }
                            catch (System.Exception ex1)
                            {
                            }
                        }
                    }
                    // Reset even when no matching process was found, so a later Cleanup skips the
                    // search.
                    m_WordProcessID = 0;
                    m_DocWasLoaded = false;
                }
            }
            catch (Exception ex)
            {
            }
   
            #endregion
        }

        public void Dispose()
        {
            CloseWord();
        }

        public void CloseWord()
        {
            // Set before shutting down so Application_DocumentBeforeClose lets the document close
            // instead of cancelling it.
            m_ValidClose = true;
            // CanClose always returns true, so Cleanup always runs.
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
