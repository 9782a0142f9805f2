namespace Dratalix.Unitext
{
    /// <summary>
    /// Формат исходного файла
    /// </summary>
    public enum FileFormat
    {
        /// <summary>
        /// Не определён
        /// </summary>
        Undefined,
        /// <summary>
        /// Плоский текст
        /// </summary>
        Txt,
        /// <summary>
        /// CSV в кодировке UTF-8 (или ASCII, UTF-16)
        /// </summary>
        Csv,
        /// <summary>
        /// CSV в кодировке Windows-1251 (так его сохраняет Excel)
        /// </summary>
        CsvWin,
        /// <summary>
        /// Книга Excel 97-2003
        /// </summary>
        Xls,
        /// <summary>
        /// Книга Excel OpenXML
        /// </summary>
        Xlsx,
        /// <summary>
        /// Документ Word 97-2003
        /// </summary>
        Doc,
        /// <summary>
        /// Документ Word OpenXML
        /// </summary>
        Docx,
        Pdf,
        Html,
        Rtf,
        /// <summary>
        /// Картинка (jpg, png, tif, bmp, gif)
        /// </summary>
        Image,

        // Прежние имена тех же значений
        CSV = Csv,
        Excel = CsvWin,
        Test = Txt,
        ISS = Txt,
    }
}
