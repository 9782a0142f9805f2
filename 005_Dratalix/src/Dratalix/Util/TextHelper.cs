using System;
using System.IO;
using System.Text;

using Dratalix.Unitext;

namespace Dratalix.Util
{
    /// <summary>
    /// Работа с текстами и текстовыми файлами
    /// </summary>
    public static class TextHelper
    {
        /// <summary>
        /// Извлечь плоский текст из файла любого поддерживаемого формата
        /// </summary>
        /// <param name="fileName">имя файла (при заданном content - только для определения формата)</param>
        /// <param name="content">содержимое (null - читается из файла)</param>
        /// <param name="useInnerDocuments">добавлять тексты вложенных документов</param>
        /// <returns>текст или null, если он не получен</returns>
        public static string ExtractText(string fileName, byte[] content, bool useInnerDocuments)
        {
            UnitextDocument doc = UnitextService.CreateDocument(fileName, content, null);
            if (doc == null)
                return null;
            StringBuilder res = new StringBuilder();
            doc.GetPlaintext(res, new GetPlaintextParam() { UseInnerDocuments = useInnerDocuments });
            string txt = res.ToString().Trim();
            return txt.Length == 0 ? null : txt;
        }

        /// <summary>
        /// Определить кодировку. len - длина преамбулы (BOM), с которой начинается текст.
        /// </summary>
        public static EncodingWrapper CheckEncoding(byte[] data, ref int len)
        {
            return EncodingWrapper.CheckEncoding(data, out len);
        }

        /// <summary>
        /// Прочитать текст из файла
        /// </summary>
        /// <param name="fileName">имя файла</param>
        /// <param name="utf8">файл в UTF-8 (false - кодировка определяется по содержимому)</param>
        public static string ReadStringFromFile(string fileName, bool utf8)
        {
            byte[] data = File.ReadAllBytes(fileName);
            int pos;
            EncodingWrapper enc = EncodingWrapper.CheckEncoding(data, out pos);
            if (enc == null)
                return "";
            if (utf8 && enc.StdTyp != EncodingStandard.UTF_16LE && enc.StdTyp != EncodingStandard.UTF_16BE)
                enc = new EncodingWrapper(EncodingStandard.UTF_8);
            return enc.Decode(data, pos, -1);
        }

        /// <summary>
        /// Записать текст в файл в кодировке UTF-8 (с BOM)
        /// </summary>
        public static void WriteStringToFile(string text, string fileName)
        {
            File.WriteAllText(fileName, text ?? "", new UTF8Encoding(true));
        }

        /// <summary>
        /// Записать текст в файл в кодировке Windows-1251
        /// </summary>
        public static void WriteString1251ToFile(string text, string fileName)
        {
            File.WriteAllText(fileName, text ?? "", Encoding.GetEncoding(1251));
        }
    }
}
