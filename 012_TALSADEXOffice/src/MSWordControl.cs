/*
 * Hosts a Word editor inside a WinForms user control and forwards document loading, painting,
 * sizing, focus and screen-update calls to a WordEditor instance. The editor is created lazily,
 * either by the Load handler or by the TargetFile setter when a file is assigned first. Assigning
 * TargetFile loads the file through the editor while the static m_IgnoreDocOpened flag is raised,
 * so the editor's own DocumentOpen handling stays quiet. When Word opens a document by itself, the
 * editor reports the path back, and the control reopens it through TargetFile and then raises
 * DocumentOpened. Nearly all calls swallow exceptions, so a failure shows up only as a missing
 * editor or document.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;

namespace TALSADEX.Office
{
    #region Office Control class

    public partial class MSWordControl : UserControl
    {
        private string m_TargetFile;            // If set, then the file argument will be opened on start-up
        private Microsoft.Office.Interop.Word.Document m_Document = null;
        private EventHandler m_ocxOK;
        private WordEditor m_Editor = null;
        /// <summary>
        /// Static, so one flag is shared by every control instance in the process; WordEditor's
        /// DocumentOpen handler skips its work while the flag is above zero.
        /// </summary>
        public static int m_IgnoreDocOpened = 0;

        public MSWordControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }
        /// <summary>
        /// Hides the inherited non-virtual Control.Update, so a call made through a Control
        /// reference runs only the base repaint and never turns Word screen updating back on.
        /// </summary>
        public void Update()
        {
            base.Update();
            try
            {
                if (this.m_Editor != null)
                    this.m_Editor.Update();
            }
            catch (Exception ex)
            {
                 
            }
        }
        /// <summary>
        /// Pairs with Update: Word stops redrawing until Update re-enables screen updating.
        /// </summary>
        public void BanUpdating()
        {
            try
            {
                if (this.m_Editor != null)
                    this.m_Editor.BanUpdating();
            }
            catch (Exception ex)
            {
              
            }
        }
        // Description:
        //    Disposes of the Office editors.

        private void _wordDispose()
        {
            try
            {
                if (m_Editor != null)
                    m_Editor.Dispose();
                m_Editor = null;
            }
            catch (Exception ex)
            {
             
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
          DefaultValue(null)]
        public string TargetFile
        {
            get
            {
                return this.m_TargetFile;
            }
            set
            {
                try
                {
                    // With no editor yet, a null value is dropped without being stored; otherwise
                    // the Load handler builds the editor, and if that fails the value is also
                    // dropped.
                    if (this.m_Editor == null)
                    {
                        if (value == null)
                            return;

                        this.WordHostControl_Load(this, EventArgs.Empty);
                        if (null == this.m_Editor)
                            return;
                    }

                    // A null value with an existing editor reaches LoadFile(null), which closes
                    // the current document and opens nothing, so Document becomes null.
                    this.m_TargetFile = value;

                    // Raised around LoadFile so the DocumentOpen event that Open fires is ignored;
                    // the flag is reset to 0 even if LoadFile throws.
                    MSWordControl.m_IgnoreDocOpened = 1;
                    try
                    {
                        this.m_Document = m_Editor.LoadFile(this.m_TargetFile);
                    }
                    finally
                    {
                        MSWordControl.m_IgnoreDocOpened = 0;
                    }

                    // Only a non-empty path notifies subscribers; an empty string still creates a
                    // blank document through LoadFile but raises nothing.
                    if (null != this.m_ocxOK && !string.IsNullOrEmpty(this.m_TargetFile))
                    {
                        this.m_ocxOK(this, EventArgs.Empty);
                    }
                }
                catch (Exception ex )
                {
                  
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Microsoft.Office.Interop.Word.Document Document
        {
            get
            {
                return this.m_Document;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Microsoft.Office.Interop.Word.Application Application
        {
            get
            {
                if (this.m_Editor != null)
                {
                    return this.m_Editor.Word;
                }

                return null;
            }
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
        private void WordHostControl_Load(object sender, System.EventArgs e)
        {
            // The editor check turns a second call, whether from the Load event or from the
            // TargetFile setter, into a no-op.
            if (this.DesignMode || null != m_Editor)
            {
                return;
            }  
            try
            {
                m_Editor = new WordEditor(this);
                m_Editor.DocumentOpened += new EventHandler(m_Editor_DocumentOpened);
                Type editorType = this.m_Editor.GetType();
                object[] attributes = editorType.GetCustomAttributes(false);
                 
                this.m_Editor.ShowEditor();
                // VisibleChanged shares the size handler, so the Word window is sized again when
                // the control is shown.
                this.SizeChanged += new EventHandler(WordHostControl_SizeChanged);
                this.VisibleChanged += new EventHandler(WordHostControl_SizeChanged);
                this.Paint += new PaintEventHandler(MSWordControl_Paint);
            }
            catch (Exception ex)
            {
            }
        }

        private void m_Editor_DocumentOpened(object sender, EventArgs e)
        {
            // The sender is the full path Word opened; the flag test keeps opens started by
            // TargetFile from looping back here.
            if (null != this.m_ocxOK && m_IgnoreDocOpened == 0)
            {
                this.m_TargetFile = sender as string;
                // When the event arrives on another thread, the reload runs on the control's
                // thread through Invoke.
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(_docOpened));
                }
                else
                    _docOpened();
            }
        }
        private void _docOpened()
        {
            // Reloads the path through the setter, which itself raises DocumentOpened for a
            // non-empty path, so subscribers are then notified a second time by the next line.
            this.TargetFile = this.m_TargetFile;
            this.m_ocxOK(this, EventArgs.Empty);	// Notify user that the document+toolbars are loaded
        }
        // Summary:
        //    Repaints the control.
        //
        private void MSWordControl_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            if (this.DesignMode || null == m_Editor)
            {
                return;
            }  
            try
            {
                // Paint sizes Word one pixel smaller in each direction than SizeChanged does,
                // which passes the full Height and Width.
                this.m_Editor.Resize(this.Height - 1, this.Width - 1);
            }
            catch (Exception ex)
            {

            }
        }
        private void WordHostControl_SizeChanged(object sender, EventArgs e)
        {
            if (this.DesignMode || null == m_Editor)
            {
                return;
            }  
            try
            {
                this.m_Editor.Resize(this.Height, this.Width);
            }
            catch (Exception ex)
            {
            }
        }

        public void Activate()
        {
            try
            {
                if (null != this.m_Editor)
                {
                    this.Focus();
                    this.m_Editor.Activate();
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void CleanUp()
        {
            try
            {
                if (this.m_Editor != null)
                {
                    this.m_Editor.Dispose();
                }
                this.m_Editor = null;

              
            }
            catch (Exception ex)
            {
             
            }
        }
    } // end class OfficeControl
    #endregion // Class definition
} // end namespace Office
