/*
 * Finds installed Office programs through the App Paths registry keys, reads their executable
 * version, and converts or opens documents through Office automation. Version lookup chains three
 * steps: GetRegistryComponentPath finds the executable path, GetRegistryMajorVersion reads its
 * file major version, and getOfficeVersion reads the matching ProductVersion entry. Excel
 * conversion starts and quits its own hidden instance per call. The Word methods share one hidden
 * Word instance in m_WordApp, which _convertDocTo or OpenDoc creates on first need. It stays alive
 * until Deinitialize, or CloseDoc with closeApplicatin true, quits it.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using Microsoft.Office.Interop.Word;

namespace TALSADEX.Office
{
    /// <summary>
    /// Office version detection.
    /// cf. http://support.microsoft.com/kb/828041/en-us
    /// </summary>
    public static class OfficeHelper
    {
        #region Informations locales
        private enum OfficeComponent
        {
            /// <summary>
            /// Care : Respect the order.
            /// </summary>
            Word = 0,
            Excel = 1,
            PowerPoint = 2,
            Outlook = 3,
            Access = 4
        }

        private const string RegKey = "Software\\Microsoft\\Windows\\CurrentVersion\\App Paths";
        private const string RegKeyOffice = "Software\\Microsoft\\Office";

        /// <summary>
        /// These initializers run once, when the class is first used, so that first access performs
        /// up to ten registry lookups: current user, then local machine, for each of the five
        /// components.
        /// </summary>
        static string wordPath = GetRegistryComponentPath(OfficeComponent.Word);
        static string excelPath = GetRegistryComponentPath(OfficeComponent.Excel);
        static string pptPath = GetRegistryComponentPath(OfficeComponent.PowerPoint);
        static string outlookPath = GetRegistryComponentPath(OfficeComponent.Outlook);
        static string accessPath = GetRegistryComponentPath(OfficeComponent.Access);

        /// <summary>
        /// Null means no shared Word instance is running; _convertDocTo and OpenDoc create one on
        /// demand.
        /// </summary>
        static Microsoft.Office.Interop.Word.Application m_WordApp = null;

        /// <summary>
        /// Gets the installed MS Word version number on the system.
        /// </summary>
        /// <value>The version.Can be null.</value>
        public static System.Version MSWordVersion
        {
            // Recomputes the lookup on each read. A major below 5, including 0 when Word is not
            // found, gives null. Otherwise the ProductVersion string is used only if it parses and
            // has the same major: registry 12 with "12.0.6425.1000" returns that version, while
            // "11.0.1" or an unparsable string falls back to 12.0.
            get
            {
                int regVersion = GetRegistryMajorVersion(GetRegistryComponentPath(OfficeComponent.Word));
                if (regVersion < 5)
                {
                    return null;
                }

                string officeVersion = getOfficeVersion(regVersion);
                if (officeVersion != null)
                {
                    try
                    {
                        System.Version version = new System.Version(officeVersion);
                        if (version.Major == regVersion)
                            return version;
                    }
                    catch
                    {
                    }
                }
                return new System.Version(regVersion, 0);
            }
        }

        /// <summary>
        /// Gets registry path for each Office component.
        /// </summary>
        /// <param name="officeComponent">Name of the office component.</param>
        /// <returns>Path to Office component</returns>
        private static string GetRegistryComponentPath(OfficeComponent officeComponent)
        {
            string path = string.Empty;
            string officeComp = string.Empty;
            RegistryKey rk;

            // Maps the component to its executable name; for Excel the subkey opened below is
            // Software\Microsoft\Windows\CurrentVersion\App Paths\excel.exe.
            switch (officeComponent)
            {
                case OfficeComponent.Word:
                    officeComp = @"winword.exe";
                    break;

                case OfficeComponent.Excel:
                    officeComp = @"excel.exe";
                    break;

                case OfficeComponent.PowerPoint:
                    officeComp = @"powerpnt.exe";
                    break;

                case OfficeComponent.Outlook:
                    officeComp = @"outlook.exe";
                    break;

                case OfficeComponent.Access:
                    officeComp = @"msaccess.exe";
                    break;
            }

            // Looking for installation on current user
            rk = Registry.CurrentUser;
            try
            {
                string regPath = RegKey + "\\" + officeComp;
                rk = rk.OpenSubKey(regPath, false);
                if (rk != null)
                {
                    // string.Empty names the key's default value. If that value is absent,
                    // ToString on null throws and the catch leaves path empty, the same result as
                    // a missing key.
                    path = rk.GetValue(string.Empty).ToString();
                }
            }
            catch
            {
                // No installation on current user
            }

            // Installation find ?
            // YES -> OK
            // NO  -> Looking for installation on local machine
            rk = Registry.LocalMachine;
            // The local machine hive is consulted only when the current user gave no path, so a
            // per-user entry takes precedence.
            if (string.IsNullOrEmpty(path))
            {
                try
                {
                    string regPath = RegKey + "\\" + officeComp;
                    rk = rk.OpenSubKey(regPath, false);
                    if (rk != null)
                    {
                        path = rk.GetValue(string.Empty).ToString();
                    }
                }
                catch
                {
                    // No installation on local machine
                }
            }
            if (rk != null)
            {
                rk.Close();
            }
            // An empty string, not null, means neither hive had the entry.
            return path;
        }

        /// <summary>
        /// Gets the registry major version.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        private static int GetRegistryMajorVersion(string path)
        {
            int majorVersion = 0;
            // File.Exists is false for the empty path from a failed lookup, so a missing program
            // yields 0; an executable stamped 16.0.x yields 16.
            if (System.IO.File.Exists(path))
            {
                try
                {
                    FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(path);
                    majorVersion = fileVersion.FileMajorPart;
                }
                catch
                {
                    // Error accessing file version
                }
            }
            return majorVersion;
        }

        /// <summary>
        /// Gets the office version.
        /// </summary>
        /// <param name="majorRegistryVersion">The major registry version.</param>
        /// <returns></returns>
        private static string getOfficeVersion(int majorRegistryVersion)
        {
            RegistryKey rk = Registry.LocalMachine;
            try
            {
                // For major 16 the key is Software\Microsoft\Office\16.0\Common\ProductVersion,
                // read under the local machine hive only. LastProduct is returned as text, and a
                // missing key or value yields null.
                string regPath = string.Format("{0}\\{1}.0\\Common\\ProductVersion", RegKeyOffice, majorRegistryVersion);
                rk = rk.OpenSubKey(regPath, false);
                if (rk != null)
                {
                    string officeVersion = rk.GetValue("LastProduct").ToString();
                    rk.Close();
                    return officeVersion;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// These helpers chain the three lookups; a component whose executable is not found passes
        /// major 0, so the key read is the 0.0 one.
        /// </summary>
        private static string getCurrentWordVersion()
        {
            return getOfficeVersion(GetRegistryMajorVersion(GetRegistryComponentPath(OfficeComponent.Word)));
        }

        private static string getCurrentExcelVersion()
        {
            return getOfficeVersion(GetRegistryMajorVersion(GetRegistryComponentPath(OfficeComponent.Excel)));
        }

        private static string getCurrentAccessVersion()
        {
            return getOfficeVersion(GetRegistryMajorVersion(GetRegistryComponentPath(OfficeComponent.Access)));
        }

        private static string getCurrentPowerPointVersion()
        {
            return getOfficeVersion(GetRegistryMajorVersion(GetRegistryComponentPath(OfficeComponent.PowerPoint)));
        }

        private static string getCurrentOutlookVersion()
        {
            return getOfficeVersion(GetRegistryMajorVersion(GetRegistryComponentPath(OfficeComponent.Outlook)));
        }
        #endregion
        #region ExcelMet
        ///<summary> prevede excelovsky soubor .xls na novou verzi :.xlsx</summary>
        ///<param name="xlsFile"> vstupni soubor</param>
        ///<param name="resFile"> vystupni soubor</param>

        public static bool ConvertXlsToXslx(string xlsFile, string resFile)
        {
            // The gate reads the Word version: without a Word major of 12 or more, this returns
            // false before any Excel instance starts.
            System.Version ver = MSWordVersion;
            if (ver == null || ver.Major < 12)
                return false;
            Microsoft.Office.Interop.Excel.Application excelApp = null;
            Microsoft.Office.Interop.Excel.Workbook doc = null;
            bool bRes = false;
            try
            {
                // A fresh hidden Excel with UserControl false and alerts off, so no dialog waits
                // for a user during open or save.
                excelApp = new Microsoft.Office.Interop.Excel.Application();
                excelApp.Visible = false;
                excelApp.UserControl = false;
                excelApp.DisplayAlerts = false;
                // Open receives UpdateLinks false and ReadOnly false; SaveAs writes
                // xlOpenXMLWorkbook format with access mode xlNoChange.
                doc = excelApp.Workbooks.Open(xlsFile, false, false);
                doc.SaveAs(resFile, Microsoft.Office.Interop.Excel.XlFileFormat.xlOpenXMLWorkbook,
                            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange, false, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                bRes = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on success and failure alike: the source workbook closes without saving and
                // this call's Excel quits. Any exception from open or save has already become a
                // false result.
                if (doc != null)
                    doc.Close(false);
                if (excelApp != null)
                    excelApp.Quit();
            }
            return bRes;
        }
        #endregion

        #region WordMet

        /// <summary> zavre instanci wordu</summary>
        public static void Deinitialize()
        {
            _closeWordApp();
        }
        /// <summary>
        /// m_WordApp is cleared even when Quit throws, so the next Word call starts a new instance
        /// rather than reusing the old reference.
        /// </summary>
        private static void _closeWordApp()
        {
            if (m_WordApp != null)
            {
                try
                {
                    object saveChanges = global::System.Reflection.Missing.Value;
                    object originalFormat = global::System.Reflection.Missing.Value;
                    object routeDocument = global::System.Reflection.Missing.Value;
                    ((_Application)m_WordApp).Quit(ref saveChanges, ref originalFormat, ref routeDocument);
                }
                catch (Exception)
                {
                }
                m_WordApp = null;
            }
        }

        /// <summary> Konvertuje soubor citelny prorgramem MsWord na dokument ve formatu .docx</summary>
        /// <param name="docFileName"> Cesta k souboru, ktery bude konvertovan</param>
        /// <param name="resFileName"> Cesta k novemu souboru </param>
        /// <remarks>
        /// Puovodni soubor muze byt ve formatu:
        /// *.doc
        /// *.dot
        /// *.htm
        /// *.html
        /// *.mht
        /// *.mhtml
        /// *.rtf
        /// *.txt
        /// *.xml
        /// </remarks>

        public static void ConvertDocToDocx(string docFileName, string resFileName)
        {
            _convertDocTo(docFileName, resFileName, 16);
        }

        /// <summary> Konvertuje soubor citelny prorgramem MsWord na dokument ve formatu Html</summary>
        /// <param name="docFileName"> Cesta k souboru, ktery bude konvertovan</param>
        /// <param name="resFileName"> Cesta k novemu souboru </param>
        /// <remarks>
        /// Puovodni soubor muze byt ve formatu:
        /// *.doc
        /// *.dot
        /// *.htm
        /// *.html
        /// *.mht
        /// *.mhtml
        /// *.rtf
        /// *.txt
        /// *.xml
        /// </remarks>
        public static void ConvertDocToHtml(string docFileName, string resFileName)
        {
            // 8 is WdSaveFormat.wdFormatHTML in the Word interop library.
            _convertDocTo(docFileName, resFileName, 8);
        }
        private static void _convertDocTo(string docFileName, string resFileName, int typ)
        {

            // Creates the shared Word instance hidden, with macros in opened files force-disabled;
            // if setting that security level fails, the instance is still used.
            if (m_WordApp == null)
            {
                m_WordApp = new Microsoft.Office.Interop.Word.Application();
                m_WordApp.Visible = false;
                try
                {
                    m_WordApp.AutomationSecurity = Microsoft.Office.Core.MsoAutomationSecurity.msoAutomationSecurityForceDisable;
                }
                catch
                {
                }
            }
            object fileName = docFileName;
            object readOnly = true;
            object missingValue = global::System.Reflection.Missing.Value;
            object routeDocument = false;

            // Documents.Open gets ReadOnly true and, in the twelfth position (Visible), the value
            // named routeDocument, which is false, so the source opens read-only and hidden.
            // Exceptions here and in SaveAs are not caught and reach the caller.
            Microsoft.Office.Interop.Word.Document doc = m_WordApp.Documents.Open(
                                        ref fileName, ref missingValue, ref readOnly, ref missingValue, ref missingValue,
                                        ref missingValue, ref missingValue, ref missingValue, ref missingValue, ref missingValue,
                                        ref missingValue, ref routeDocument, ref missingValue, ref missingValue, ref missingValue, ref missingValue);
            object resName = resFileName;
            object fileFormat = typ;// WdSaveFormat.wdFormatDocumentDefault
            ((_Document)doc).SaveAs(ref resName, ref fileFormat, ref missingValue, ref missingValue,
                                    ref missingValue, ref missingValue, ref missingValue, ref missingValue, ref missingValue, ref missingValue,
                                    ref missingValue, ref missingValue, ref missingValue, ref missingValue, ref missingValue, ref missingValue);
            // The source is closed without saving; the converted output exists only as the file
            // written by SaveAs.
            object save = Microsoft.Office.Interop.Word.WdSaveOptions.wdDoNotSaveChanges;
            ((_Document)doc).Close(ref save, ref missingValue, ref missingValue);
        }

        /// <summary> Otevre dokument MsWoru</summary>
        /// <param name="docFileName">Cesta k otevirane souboru</param>
        /// <param name="readOnly"> rezim pro cteni</param>
        /// <remarks>
        /// Vychozi je cteni</remarks>

        public static Microsoft.Office.Interop.Word.Document OpenDoc(string docFileName, bool readOnly = true)
        {
            // The readOnly argument reaches Documents.Open's ReadOnly slot under the name
            // routeDocument, and ro, false, fills both AddToRecentFiles and Visible, so the
            // document opens hidden and stays off the recent list. It stays open in the shared
            // instance until CloseDoc closes it.
            object fileName = docFileName;
            object missingValue = global::System.Reflection.Missing.Value;
            object routeDocument = readOnly;
            object ro = false;
            try
            {
                if (m_WordApp == null)
                {
                    m_WordApp = new Microsoft.Office.Interop.Word.Application();
                    m_WordApp.Visible = false;
                    try
                    {
                        m_WordApp.AutomationSecurity = Microsoft.Office.Core.MsoAutomationSecurity.msoAutomationSecurityForceDisable;
                    }
                    catch
                    {
                    }
                }

                Microsoft.Office.Interop.Word.Document outDoc = m_WordApp.Documents.Open(
                                            ref fileName, ref missingValue, ref routeDocument, ref ro, ref missingValue,
                                            ref missingValue, ref missingValue, ref missingValue, ref missingValue, ref missingValue,
                                            ref missingValue, ref ro, ref missingValue, ref missingValue, ref missingValue, ref missingValue);
                return outDoc;
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary> Zavre dokument otevreny MsWordem</summary>
        /// <param name="doc"> Zaviraný dokument</param>
        /// <param name="closeApplicatin"> Urcuje, zda bude Uzavren i MsWord</param>
        public static void CloseDoc(Microsoft.Office.Interop.Word.Document doc, bool closeApplicatin = false)
        {
            try
            {
                // Closes without saving and swallows close errors; the shared Word is still quit
                // afterwards when requested, even if doc is null or closing failed.
                if (doc != null)
                {
                    object save = Microsoft.Office.Interop.Word.WdSaveOptions.wdDoNotSaveChanges;
                    object missingValue = global::System.Reflection.Missing.Value;
                    object routeDocument = global::System.Reflection.Missing.Value;
                    ((_Document)doc).Close(ref save, ref missingValue, ref routeDocument);
                }
            }
            catch (Exception)
            {
            }
            if (closeApplicatin)
                _closeWordApp();
        }

        /// <summary> duplikuje obsah dokumentu doc do dokumentu resFileName </summary>
        /// <param name="doc"> Cesta k otevirane souboru</param>
        /// <param name="resFileName">  Cesta k duplikovane souboru </param>
        /// <remarks>
        /// Zmeny v duplikatu se neprojevi v original souboru</remarks>
        ///
        public static bool CloneDoc(Microsoft.Office.Interop.Word.Document doc, string resFileName)
        {
            bool bRes = false;
            Microsoft.Office.Interop.Word.Document resDoc = null;
            try
            {
                // The disk copy starts from the last saved state of doc. Pasting the full range
                // afterwards replaces the body with doc's in-memory content, unsaved edits
                // included, so the copy matches what is currently open.
                System.IO.File.Copy(doc.FullName, resFileName, true);
                Range rangeFrom = ((_Document)doc).Range();
                // Range.Copy goes through the system clipboard, which the finally block clears, so
                // anything the user had there is lost.
                rangeFrom.Copy();


                // Opened writable; revision tracking is switched off so the paste is not recorded
                // as tracked changes.
                resDoc = OpenDoc(resFileName, false);
                resDoc.TrackRevisions = false;
                Range rangeTo = ((_Document)resDoc).Range();
                rangeTo.Paste();

                resDoc.Save();
                bRes = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                // The clone is closed without saving further changes; it was already saved above
                // when the paste succeeded.
                if (resDoc != null)
                    CloseDoc(resDoc);
                try
                {
                    System.Windows.Forms.Clipboard.Clear();
                }
                catch
                {
                }
            }
            // If any step failed, doc is saved in place and copied again over resFileName, so the
            // clone reflects the saved original without the paste. Every normal return is true; an
            // exception in this fallback propagates instead.
            if (!bRes)
            {
                doc.Save();
                System.IO.File.Copy(doc.FullName, resFileName, true);
            }

            return true;

        }
        #endregion
    }
}
