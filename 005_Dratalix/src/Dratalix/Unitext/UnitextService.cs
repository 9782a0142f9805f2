/*
 * Builds Unitext documents from files or text. CreateDocument reads the bytes if none are given,
 * detects the format, passes the content to the reader for that format, and turns any exception
 * into a document carrying ErrorMessage. Every document past the file check then gets the file
 * name and format, is corrected with the caller's parameters and has its ids assigned.
 */
using System;
using System.IO;

using Dratalix.Unitext.Internal;
using Dratalix.Util;

namespace Dratalix.Unitext
{
    /// <summary>
    /// Сервис создания документов Unitext из файлов разных форматов
    /// </summary>
    public static class UnitextService
    {
        /// <summary>
        /// Версия сервиса
        /// </summary>
        public static string Version
        {
            // Taken from the assembly version of this library.
            get { return typeof(UnitextService).Assembly.GetName().Version.ToString(); }
        }

        /// <summary>
        /// Создать документ из файла
        /// </summary>
        /// <param name="fileName">имя файла (при заданном content - только для определения формата)</param>
        /// <param name="content">содержимое (null - читается из файла)</param>
        /// <param name="pars">параметры (может быть null)</param>
        /// <returns>документ; если файл прочитать не удалось, в нём ErrorMessage</returns>
        public static UnitextDocument CreateDocument(string fileName, byte[] content, CreateDocumentParam pars)
        {
            // A default parameter object is used so the reader calls and Correct below can read
            // pars without null checks.
            if (pars == null)
                pars = new CreateDocumentParam();
            UnitextDocument doc;
            FileFormat frm = FileFormat.Undefined;
            try
            {
                if (content == null)
                {
                    // This early return skips Correct and SetIds and leaves SourceFormat
                    // Undefined; with content given the file need not exist, and the name only
                    // helps detect the format.
                    if (fileName == null || !File.Exists(fileName))
                        return new UnitextDocument() { SourceFileName = fileName, ErrorMessage = string.Format("Файл '{0}' не найден", fileName) };
                    content = File.ReadAllBytes(fileName);
                }
                // Detection uses both the name and the bytes; a format without a case below gives
                // a document whose ErrorMessage names it.
                frm = FileFormatsHelper.AnalizeFileFormat(fileName, content);
                switch (frm)
                {
                    case FileFormat.Txt:
                        doc = TextReaders.CreateFromText(TextReaders.Decode(content));
                        break;
                    case FileFormat.Csv:
                    case FileFormat.CsvWin:
                        doc = TextReaders.CreateFromCsv(TextReaders.Decode(content));
                        break;
                    case FileFormat.Xls:
                    case FileFormat.Xlsx:
                        doc = ExcelReader.Read(content);
                        break;
                    case FileFormat.Docx:
                        doc = DocxReader.Read(content, pars.LoadDocumentStructure);
                        break;
                    case FileFormat.Pdf:
                        doc = PdfReader.Read(content, pars);
                        break;
                    case FileFormat.Html:
                        doc = HtmlReader.Read(TextReaders.Decode(content));
                        break;
                    default:
                        doc = new UnitextDocument() { ErrorMessage = string.Format("Формат {0} не поддерживается", frm) };
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure from reading, detection or a reader becomes the error text; frm
                // keeps any format already detected, so a failing PDF reader still yields
                // SourceFormat Pdf.
                doc = new UnitextDocument() { ErrorMessage = ex.Message };
            }
            // Set after the switch so the values are the same whether a reader succeeded, failed
            // or threw.
            doc.SourceFileName = fileName;
            doc.SourceFormat = frm;
            // Correct runs before SetIds, so items it removes or merges use no ids.
            doc.Correct(pars.CorrectParams);
            doc.SetIds();
            return doc;
        }

        /// <summary>
        /// Создать документ из плоского текста
        /// </summary>
        public static UnitextDocument CreateDocumentFromText(string text)
        {
            // Null text is read as empty text; unlike CreateDocument, no Correct step is run here.
            UnitextDocument doc = TextReaders.CreateFromText(text ?? "");
            doc.SourceFormat = FileFormat.Txt;
            doc.SetIds();
            return doc;
        }
    }
}
