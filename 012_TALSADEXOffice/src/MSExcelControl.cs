/*
 * Hosts an ExcelEditor inside a UserControl and exposes the loaded workbook and a DocumentOpened
 * event. The editor is created on the control's Load, which shows Excel and wires size, visibility
 * and paint changes to Resize. Load then applies any TargetFile set beforehand. Setting TargetFile
 * afterwards loads the file through the editor and raises DocumentOpened once. A workbook opened
 * from inside Excel arrives through the editor's event and is routed back through TargetFile on
 * the UI thread.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Microsoft.Office.Interop.Excel;

namespace TALSADEX.Office
{
    public class MSExcelControl : System.Windows.Forms.UserControl
    {
        public MSExcelControl()
            : base()
        {
            // This call is required by the Windows.Forms Designer.
            this.InitializeComponent();
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private string m_TargetFile;
        private Microsoft.Office.Interop.Excel.Workbook m_Document;
        private ExcelEditor m_Editor;
        /// <summary>
        /// Static, so the suppression set while one control loads a file is shared by every
        /// MSExcelControl in the process; 1 means editor open notifications are ignored, 0 means
        /// they pass.
        /// </summary>
        public static int m_IgnoreDocOpened = 0;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            // Runs on both the disposing and finalizer paths, so the editor's Cleanup also runs
            // when the control is finalized.
            _excelDispose();
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // WordHostControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "WordHostControl";
            this.Load += new System.EventHandler(this.ExcelHostControl_Load);
            this.ResumeLayout(false);

        }

        #endregion

        #region Methods
        /// <summary>
        /// Hides UserControl.Update; the cast calls the base non-virtual Update, which repaints
        /// invalidated areas of the control, and then turns Excel screen updating back on.
        /// </summary>
        public new void Update()
        {
            ((UserControl)this).Update();
            if (m_Editor != null)
                m_Editor.Update();
        }

        public void BanUpdating()
        {
            if (m_Editor != null)
                m_Editor.BanUpdating();
        }

        private void _excelDispose()
        {
            try
            {
                if (m_Editor != null)
                    m_Editor.Dispose();
                m_Editor = null;
            }
            catch (Exception)
            {
            }
        }

        #endregion
        #region Properties

        [System.ComponentModel.DefaultValue(null)]
        public string TargetFile
        {
            get { return this.m_TargetFile; }
            set
            {
                m_TargetFile = value;
                // Returns early while the editor does not exist yet; the path is kept in
                // m_TargetFile and loaded by Load.
                if (m_Editor == null)
                    return;
                // Any WorkbookOpen raised while LoadFile runs is ignored through this flag,
                // because DocumentOpened is raised once just below; it is reset even if LoadFile
                // throws.
                m_IgnoreDocOpened = 1;
                try
                {
                    m_Document = m_Editor.LoadFile(this.m_TargetFile);
                }
                finally
                {
                    m_IgnoreDocOpened = 0;
                }
                // A null target raises no event here; _docOpened raises it in that case.
                if (m_DocumentOpened != null && m_TargetFile != null)
                    m_DocumentOpened(this, EventArgs.Empty);
            }
        }
     
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Microsoft.Office.Interop.Excel.Workbook Document
        {
            get { return this.m_Document; }
        }

        #endregion

        #region Events
        private EventHandler m_DocumentOpened;
        public event EventHandler DocumentOpened
        {
            add
            {
                m_DocumentOpened += value;
            }
            remove
            {
                m_DocumentOpened -= value;
            }
        }

        #endregion

        #region PrivateMethods

        /// <summary>
        /// Returns in design mode or when an editor already exists, so a repeated Load creates no
        /// second editor and no duplicate handlers.
        /// </summary>
        private void ExcelHostControl_Load(object sender, EventArgs e)
        {
            if (this.DesignMode || m_Editor != null)
            {
                return;
            }
            m_Editor = new ExcelEditor(this);
            m_Editor.DocumentOpened += new EventHandler(m_Editor_DocumentOpened);
            m_Editor.ShowEditor();
            SizeChanged += new EventHandler(this.ExcelHostControl_SizeChanged);
            VisibleChanged += new EventHandler(this.ExcelHostControl_SizeChanged);
            Paint += new PaintEventHandler(this.MSExcelControl_Paint);
            // Assigning TargetFile to itself re-runs the setter now that the editor exists, which
            // loads the file that was set before Load.
            if (m_TargetFile != null)
                this.TargetFile = m_TargetFile;
        }

        /// <summary>
        /// The sender is the path string from the editor's WorkbookOpen handler. When the event
        /// arrives off the UI thread, InvokeRequired routes the reload through Invoke.
        /// </summary>
        private void m_Editor_DocumentOpened(object sender, EventArgs e)
        {
            if (m_DocumentOpened != null && m_IgnoreDocOpened == 0)
            {
                m_TargetFile = sender as string;
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(_docOpened));
                    return;
                }
                _docOpened();
            }
        }
        private void _docOpened()
        {
            // Setting TargetFile reloads the path through the editor, closing the previous
            // workbook, and raises DocumentOpened itself when the path is non-null.
            this.TargetFile = m_TargetFile;
            if (m_TargetFile == null)
                m_DocumentOpened(this, EventArgs.Empty);                   
        }
            
        /// <summary>
        /// Paint sizes Excel one pixel smaller than the control: a 300 by 400 control gives Height
        /// 299 and Width 399. SizeChanged passes the full size.
        /// </summary>
        private void MSExcelControl_Paint(object sender, PaintEventArgs e)
        {
            m_Editor.Resize(this.Height - 1, this.Width - 1);
        }
        private void ExcelHostControl_SizeChanged(object sender, EventArgs e)
        {
            if (m_Editor != null)
                m_Editor.Resize(this.Height, this.Width);
        }
        public void Activate()
        {
            try
            {
                if (m_Editor != null)
                {
                    this.Focus();
                    m_Editor.Activate();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Same teardown as _excelDispose; failures are swallowed so closing the host never throws.
        /// </summary>
        private void CleanUp()
        {
            try
            {
                if (m_Editor != null)
                    m_Editor.Dispose();
                m_Editor = null;
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
