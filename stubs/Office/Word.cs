// Stand-in for the Microsoft Word object model (Microsoft.Office.Interop.Word, part of Microsoft Office),
// with only the members that 012 calls. Word itself cannot be had here: this stand-in has no window and
// keeps each open document as its plain text. Open reads what the SDK's readers read (docx, html, pdf, text),
// and the protection of a docx; Save and SaveAs write docx (DocumentFormat.OpenXml), html or text;
// Range.Copy and Paste go through the clipboard.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Dratalix.Unitext;
using Microsoft.Office.Core;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Microsoft.Office.Interop.Word
{
    public enum WdProtectionType
    {
        wdNoProtection = -1,
        wdAllowOnlyRevisions = 0,
        wdAllowOnlyComments = 1,
        wdAllowOnlyFormFields = 2,
        wdAllowOnlyReading = 3
    }

    public enum WdViewType
    {
        wdNormalView = 1,
        wdPrintView = 3
    }

    public enum WdSaveOptions
    {
        wdDoNotSaveChanges = 0,
        wdSaveChanges = -1
    }

    public delegate void ApplicationEvents4_DocumentOpenEventHandler(Document Doc);
    public delegate void ApplicationEvents4_DocumentBeforeCloseEventHandler(Document Doc, ref bool Cancel);
    public delegate void ApplicationEvents4_WindowDeactivateEventHandler(Document Doc, Window Wn);
    public delegate void ApplicationEvents3_QuitEventHandler();

    public interface _Application
    {
        void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
    }

    public interface ApplicationEvents3_Event
    {
        event ApplicationEvents3_QuitEventHandler Quit;
    }

    public interface ApplicationEvents4_Event
    {
        event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
        event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;
        event ApplicationEvents4_WindowDeactivateEventHandler WindowDeactivate;
    }

    /// <summary>
    /// No Word process runs, so Visible, Caption, ScreenUpdating and AutomationSecurity are only
    /// stored, and no macros ever run.
    /// </summary>
    public class Application : _Application, ApplicationEvents3_Event, ApplicationEvents4_Event
    {
        private readonly Documents m_Documents;
        private readonly Options m_Options = new Options();
        private ApplicationEvents3_QuitEventHandler m_Quit;
        private bool m_HasQuit;
        internal Window m_ActiveWindow;

        public Application()
        {
            this.m_Documents = new Documents(this);
            this.ScreenUpdating = true;
            this.Caption = "Microsoft Word";
        }

        public event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
        public event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;
        public event ApplicationEvents4_WindowDeactivateEventHandler WindowDeactivate;

        event ApplicationEvents3_QuitEventHandler ApplicationEvents3_Event.Quit
        {
            add { this.m_Quit += value; }
            remove { this.m_Quit -= value; }
        }

        public bool Visible { get; set; }
        public string Caption { get; set; }
        public bool ScreenUpdating { get; set; }
        public MsoAutomationSecurity AutomationSecurity { get; set; }

        public Documents Documents
        {
            get { this.CheckAlive(); return this.m_Documents; }
        }

        public Options Options
        {
            get { this.CheckAlive(); return this.m_Options; }
        }

        /// <summary>There is no screen to redraw; only a quit application refuses the call.</summary>
        public void ScreenRefresh()
        {
            this.CheckAlive();
        }

        public void Activate()
        {
            this.CheckAlive();
        }

        /// <summary>Closes every document (a DocumentBeforeClose handler may cancel the quit), then raises Quit.</summary>
        void _Application.Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            this.CheckAlive();
            foreach (Document doc in this.m_Documents.m_List.ToArray())
            {
                bool cancel = false;
                if (this.DocumentBeforeClose != null)
                    this.DocumentBeforeClose(doc, ref cancel);
                if (cancel)
                    return;
                doc.Close(ref SaveChanges, ref OriginalFormat, ref RouteDocument);
            }
            if (this.m_Quit != null)
                this.m_Quit();
            this.m_HasQuit = true;
        }

        internal void CheckAlive()
        {
            if (this.m_HasQuit)
                throw StandIn.Error("The application has quit.", StandIn.Disconnected);
        }

        internal void OnDocumentOpen(Document doc)
        {
            if (this.DocumentOpen != null)
                this.DocumentOpen(doc);
        }

        internal void ActivateWindow(Window window)
        {
            Window old = this.m_ActiveWindow;
            this.m_ActiveWindow = window;
            if (old != null && old != window && this.WindowDeactivate != null)
                this.WindowDeactivate(old.m_Document, old);
        }
    }

    public class Documents
    {
        private readonly Application m_App;
        internal readonly List<Document> m_List = new List<Document>();
        private int m_Blanks;

        internal Documents(Application app)
        {
            this.m_App = app;
        }

        /// <summary>
        /// Only the plain text is loaded, so formatting, tables and images are lost, and
        /// ConfirmConversions, the passwords, Format, Encoding, Visible and the other arguments are
        /// ignored.
        /// </summary>
        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible,
            ref object OpenAndRepair, ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            string path = Path.GetFullPath((string)FileName);
            if (!File.Exists(path))
                throw StandIn.Error("Word cannot find the file " + path);
            bool readOnly = !StandIn.IsMissing(ReadOnly) && Convert.ToBoolean(ReadOnly);
            Document doc = Document.Load(this.m_App, path, readOnly);
            this.Add(doc);
            this.m_App.OnDocumentOpen(doc);
            return doc;
        }

        /// <summary>
        /// Template, NewTemplate, DocumentType and Visible are ignored, and the document starts
        /// empty.
        /// </summary>
        public Document Add(ref object Template, ref object NewTemplate, ref object DocumentType, ref object Visible)
        {
            Document doc = new Document(this.m_App, null, "Document" + (++this.m_Blanks), string.Empty, false,
                WdProtectionType.wdNoProtection);
            this.Add(doc);
            return doc;
        }

        private void Add(Document doc)
        {
            this.m_List.Add(doc);
            doc.Activate();
        }
    }

    public interface _Document
    {
        void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
            ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts,
            ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding,
            ref object InsertLineBreaks, ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks);
        void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
        Range Range(object Start = null, object End = null);
    }

    /// <summary>An open document: its file, its plain text (paragraphs end with '\r') and its window.</summary>
    public class Document : _Document
    {
        /// <summary>Word's save formats that the stand-in writes.</summary>
        private const int FormatText = 2, FormatHtml = 8, FormatFilteredHtml = 10, FormatXml = 12, FormatDefault = 16;

        internal readonly Application m_App;
        private string m_Path;
        private bool m_ReadOnly;
        internal string m_Text;

        internal Document(Application app, string path, string name, string text, bool readOnly, WdProtectionType protection)
        {
            this.m_App = app;
            this.m_Path = path;
            this.FullName = name;
            this.m_Text = text;
            this.m_ReadOnly = readOnly;
            this.ProtectionType = protection;
            this.ActiveWindow = new Window(this);
        }

        public string FullName { get; private set; }
        /// <summary>
        /// Only stored; Paste never records a revision.
        /// </summary>
        public bool TrackRevisions { get; set; }
        public WdProtectionType ProtectionType { get; private set; }
        public Window ActiveWindow { get; private set; }

        public void Activate()
        {
            this.m_App.ActivateWindow(this.ActiveWindow);
        }

        /// <summary>Selects the whole document in its window.</summary>
        public void Select()
        {
            this.Activate();
        }

        public Range Range(object Start = null, object End = null)
        {
            int end = StandIn.IsMissing(End) ? this.m_Text.Length : Math.Min(Convert.ToInt32(End), this.m_Text.Length);
            int start = StandIn.IsMissing(Start) ? 0 : Math.Min(Convert.ToInt32(Start), end);
            return new Range(this, start, end);
        }

        public void Save()
        {
            // Word asks for a file name when a new or read-only document is saved, whereas here
            // Save throws instead.
            if (this.m_Path == null || this.m_ReadOnly)
                throw StandIn.Error("The document " + this.FullName + " is read-only or has no file: use SaveAs.");
            this.Write(this.m_Path, FormatOf(this.m_Path));
        }

        public void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
            ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts,
            ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding,
            ref object InsertLineBreaks, ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks)
        {
            string path = Path.GetFullPath((string)FileName);
            // Only text, HTML and docx formats are written, and Password, Encoding, LineEnding and
            // the other arguments are ignored; the file keeps only the paragraphs' text, without
            // formatting or protection.
            this.Write(path, StandIn.IsMissing(FileFormat) ? FormatOf(path) : Convert.ToInt32(FileFormat));
            this.m_Path = path;
            this.FullName = path;
            this.m_ReadOnly = false;
        }

        /// <summary>Saves first only when asked with wdSaveChanges.</summary>
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            this.m_App.CheckAlive();
            // Unlike Word, this does not raise DocumentBeforeClose, and a missing SaveChanges or
            // wdPromptToSaveChanges closes without saving instead of prompting.
            if (!StandIn.IsMissing(SaveChanges) && Convert.ToInt32(SaveChanges) == (int)WdSaveOptions.wdSaveChanges)
                this.Save();
            List<Document> list = this.m_App.Documents.m_List;
            list.Remove(this);
            if (this.m_App.m_ActiveWindow == this.ActiveWindow)
                this.m_App.m_ActiveWindow = list.Count > 0 ? list[list.Count - 1].ActiveWindow : null;
        }

        /// <summary>Reads the file's text with the SDK's readers, and the protection of a docx.</summary>
        internal static Document Load(Application app, string path, bool readOnly)
        {
            UnitextDocument source = UnitextService.CreateDocument(path, null, null);
            if (source.ErrorMessage != null)
                throw StandIn.Error("Word cannot open " + path + ": " + source.ErrorMessage);
            string text = source.GetPlaintextString().Replace("\r\n", "\r").Replace('\n', '\r').TrimEnd('\r');
            WdProtectionType type = WdProtectionType.wdNoProtection;
            if (source.SourceFormat == FileFormat.Docx)
                using (WordprocessingDocument pkg = WordprocessingDocument.Open(path, false))
                {
                    W.DocumentProtection prot = pkg.MainDocumentPart.DocumentSettingsPart?.Settings?.GetFirstChild<W.DocumentProtection>();
                    if (prot != null && prot.Enforcement != null && prot.Enforcement.Value && prot.Edit != null)
                    {
                        W.DocumentProtectionValues edit = prot.Edit.Value;
                        type = edit == W.DocumentProtectionValues.ReadOnly ? WdProtectionType.wdAllowOnlyReading
                            : edit == W.DocumentProtectionValues.Comments ? WdProtectionType.wdAllowOnlyComments
                            : edit == W.DocumentProtectionValues.TrackedChanges ? WdProtectionType.wdAllowOnlyRevisions
                            : edit == W.DocumentProtectionValues.Forms ? WdProtectionType.wdAllowOnlyFormFields
                            : WdProtectionType.wdNoProtection;
                    }
                }
            return new Document(app, path, path, text, readOnly, type);
        }

        private static int FormatOf(string path)
        {
            string ext = Path.GetExtension(path).ToLowerInvariant();
            return ext == ".htm" || ext == ".html" ? FormatHtml : ext == ".txt" ? FormatText : FormatDefault;
        }

        private void Write(string path, int format)
        {
            string[] paragraphs = this.m_Text.Split('\r');
            if (format == FormatText)
                File.WriteAllText(path, string.Join("\r\n", paragraphs));
            else if (format == FormatHtml || format == FormatFilteredHtml)
            {
                StringBuilder html = new StringBuilder();
                html.Append("<html>\r\n<head><meta charset=\"utf-8\"><title>")
                    .Append(WebUtility.HtmlEncode(Path.GetFileNameWithoutExtension(this.FullName))).Append("</title></head>\r\n<body>\r\n");
                foreach (string p in paragraphs)
                    html.Append("<p>").Append(WebUtility.HtmlEncode(p)).Append("</p>\r\n");
                File.WriteAllText(path, html.Append("</body>\r\n</html>\r\n").ToString(), new UTF8Encoding(false));
            }
            else if (format == FormatDefault || format == FormatXml)
            {
                using (WordprocessingDocument pkg = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
                {
                    pkg.AddMainDocumentPart().Document = new W.Document(new W.Body(paragraphs.Select(p =>
                        new W.Paragraph(new W.Run(new W.Text(p) { Space = SpaceProcessingModeValues.Preserve })))));
                }
            }
            else
                throw StandIn.Error("The stand-in of Word cannot save in format " + format);
        }
    }

    /// <summary>A stretch of a document's text.</summary>
    public class Range
    {
        private readonly Document m_Document;
        private readonly int m_Start;
        private readonly int m_End;

        internal Range(Document doc, int start, int end)
        {
            this.m_Document = doc;
            this.m_Start = start;
            this.m_End = end;
        }

        /// <summary>
        /// Goes through the Windows Forms clipboard, which needs an STA thread, and puts only plain
        /// text there, whereas Word copies formatted content from any calling thread.
        /// </summary>
        public void Copy()
        {
            string text = this.m_Document.m_Text.Substring(this.m_Start, this.m_End - this.m_Start).Replace("\r", "\r\n");
            if (text.Length == 0)
                Clipboard.Clear();
            else
                Clipboard.SetText(text);
        }

        /// <summary>Replaces the range with the clipboard's text; a protected document refuses it.</summary>
        public void Paste()
        {
            // Any protection refuses the paste, although Word lets text be edited in a document
            // that is protected to allow only revisions.
            if (this.m_Document.ProtectionType != WdProtectionType.wdNoProtection)
                throw StandIn.Error("This method or property is not available because the document is protected.");
            if (!Clipboard.ContainsText())
                throw StandIn.Error("This method or property is not available because the clipboard is empty or not valid.");
            string text = Clipboard.GetText().Replace("\r\n", "\r").Replace('\n', '\r');
            string old = this.m_Document.m_Text;
            this.m_Document.m_Text = old.Substring(0, this.m_Start) + text + old.Substring(this.m_End);
        }
    }

    public class Window
    {
        internal readonly Document m_Document;

        internal Window(Document doc)
        {
            this.m_Document = doc;
            this.View = new View();
            this.Selection = new Selection(this);
        }

        public View View { get; private set; }
        public Selection Selection { get; private set; }

        public void Activate()
        {
            this.m_Document.Activate();
        }
    }

    public class View
    {
        /// <summary>
        /// Setting Type has no effect on anything.
        /// </summary>
        public WdViewType Type { get; set; } = WdViewType.wdPrintView;
    }

    public class Selection
    {
        private readonly Window m_Window;

        internal Selection(Window window)
        {
            this.m_Window = window;
        }

        /// <summary>True while its window is the active one.</summary>
        public bool Active
        {
            get { return this.m_Window.m_Document.m_App.m_ActiveWindow == this.m_Window; }
        }
    }

    public class Options
    {
        /// <summary>
        /// Only stored.
        /// </summary>
        public bool LabelSmartTags { get; set; }
    }
}
