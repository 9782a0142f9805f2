/*
 * Classifies a file by fixed byte signatures at its start, then by ZIP entry names, then by a text
 * sniff of at most the first 10000 bytes. Signature checks run before the text checks, so binary
 * formats are decided by content. The extension only settles OLE files, unreadable ZIP archives,
 * HTML and CSV.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

using Dratalix.Unitext;

namespace Dratalix.Util
{
    /// <summary>
    /// Определение формата файла
    /// </summary>
    public static class FileFormatsHelper
    {
        /// <summary>
        /// Определить формат файла по содержимому и расширению
        /// </summary>
        /// <param name="fileName">имя файла (может быть null, если задано содержимое)</param>
        /// <param name="content">содержимое (null - читается из файла)</param>
        public static FileFormat AnalizeFileFormat(string fileName, byte[] content = null)
        {
            string ext = fileName == null ? "" : Path.GetExtension(fileName).ToLower();
            // Content passed in takes precedence over the file; a missing file or empty content
            // gives Undefined.
            if (content == null)
            {
                if (fileName == null || !File.Exists(fileName))
                    return FileFormat.Undefined;
                content = File.ReadAllBytes(fileName);
            }
            if (content.Length == 0)
                return FileFormat.Undefined;
            if (FileFormatsHelper.StartsWith(content, 0x25, 0x50, 0x44, 0x46))
                return FileFormat.Pdf;
            // An extension starting with .xls, or the UTF-16LE bytes of either stream name
            // anywhere in the data, makes it Xls; every other OLE file is taken as Doc.
            if (FileFormatsHelper.StartsWith(content, 0xD0, 0xCF, 0x11, 0xE0))
            {
                // составной файл OLE: книга Excel содержит поток "Workbook" (или "Book")
                if (ext.StartsWith(".xls") || FileFormatsHelper.IndexOf(content, Encoding.Unicode.GetBytes("Workbook")) >= 0 || 
                    FileFormatsHelper.IndexOf(content, Encoding.Unicode.GetBytes("Book")) >= 0)
                    return FileFormat.Xls;
                return FileFormat.Doc;
            }
            if (FileFormatsHelper.StartsWith(content, 0x50, 0x4B, 0x03, 0x04))
                return FileFormatsHelper.AnalizeZip(content, ext);
            if (FileFormatsHelper.StartsWith(content, 0x7B, 0x5C, 0x72, 0x74, 0x66))
                return FileFormat.Rtf;
            if (FileFormatsHelper.StartsWith(content, 0xFF, 0xD8) || FileFormatsHelper.StartsWith(content, 0x89, 0x50, 0x4E, 0x47) || 
                FileFormatsHelper.StartsWith(content, 0x47, 0x49, 0x46, 0x38) || FileFormatsHelper.StartsWith(content, 0x49, 0x49, 0x2A, 0x00) || 
                FileFormatsHelper.StartsWith(content, 0x4D, 0x4D, 0x00, 0x2A) || (FileFormatsHelper.StartsWith(content, 0x42, 0x4D) && ext == ".bmp"))
                return FileFormat.Image;
            // текстовые форматы
            int pos;
            // Only the first 10000 bytes are decoded and scanned, which bounds the cost for large
            // files.
            byte[] head = content;
            if (head.Length > 10000)
            {
                head = new byte[10000];
                Array.Copy(content, head, head.Length);
            }
            EncodingWrapper enc = EncodingWrapper.CheckEncoding(head, out pos);
            if (enc == null)
                return FileFormat.Undefined;
            string txt = enc.Decode(head, pos, -1);
            int ctrl = 0;
            foreach (char ch in txt)
            {
                if (ch < ' ' && ch != '\r' && ch != '\n' && ch != '\t' && ch != '\f')
                    ctrl++;
            }
            // Tolerance is one control character per 20 plus one: 1000 decoded characters allow
            // 51, and 52 make the content Undefined; tab, CR, LF and form feed are not counted.
            if (ctrl > txt.Length / 20 + 1)
                return FileFormat.Undefined;
            string low = txt.TrimStart().ToLower();
            if (ext == ".htm" || ext == ".html" || low.StartsWith("<!doctype html") || low.StartsWith("<html") || 
                (low.StartsWith("<") && low.Contains("<body")))
                return FileFormat.Html;
            // Only the .csv extension marks CSV; the CP1251 guess picks CsvWin, any other encoding
            // Csv.
            if (ext == ".csv")
                return enc.StdTyp == EncodingStandard.CP1251 ? FileFormat.CsvWin : FileFormat.Csv;
            return FileFormat.Txt;
        }

        static FileFormat AnalizeZip(byte[] content, string ext)
        {
            try
            {
                // The first entry matching either part name decides; a corrupt archive throws, is
                // caught, and falls through to the extension.
                using (ZipArchive zip = new ZipArchive(new MemoryStream(content), ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry e in zip.Entries)
                    {
                        if (e.FullName == "word/document.xml")
                            return FileFormat.Docx;
                        if (e.FullName == "xl/workbook.xml")
                            return FileFormat.Xlsx;
                    }
                }
            }
            catch (Exception)
            {
            }
            if (ext == ".docx")
                return FileFormat.Docx;
            // Any extension starting with .xls, including .xls itself, maps to Xlsx here.
            if (ext.StartsWith(".xls"))
                return FileFormat.Xlsx;
            return FileFormat.Undefined;
        }

        static bool StartsWith(byte[] data, params byte[] sig)
        {
            // Data shorter than the signature never matches.
            if (data.Length < sig.Length)
                return false;
            for (int i = 0; i < sig.Length; i++)
            {
                if (data[i] != sig[i])
                    return false;
            }
            return true;
        }

        static int IndexOf(byte[] data, byte[] sub)
        {
            // Brute-force search returning the offset of the first match or -1; an empty pattern
            // matches at 0.
            for (int i = 0; i + sub.Length <= data.Length; i++)
            {
                int j;
                for (j = 0; j < sub.Length; j++)
                {
                    if (data[i + j] != sub[j])
                        break;
                }
                if (j >= sub.Length)
                    return i;
            }
            return -1;
        }
    }
}
