namespace Dratalix.Unitext
{
    /// <summary>
    /// Формат исходного файла
    /// </summary>
    public enum FileFormat
    {
        // Прежние имена тех же значений (объявлены первыми: так ToString выдаёт основные имена)
        ISS = 1,
        Test = 1,
        CSV = 2,
        Excel = 3,

        /// <summary>
        /// Не определён
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// Плоский текст
        /// </summary>
        Txt = 1,
        /// <summary>
        /// CSV в кодировке UTF-8 (или ASCII, UTF-16)
        /// </summary>
        Csv = 2,
        /// <summary>
        /// CSV в кодировке Windows-1251 (так его сохраняет Excel)
        /// </summary>
        CsvWin = 3,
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
    }
}
