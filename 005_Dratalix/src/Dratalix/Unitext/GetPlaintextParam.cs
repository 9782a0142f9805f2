namespace Dratalix.Unitext
{
    /// <summary>
    /// Параметры получения плоского текста
    /// </summary>
    public class GetPlaintextParam
    {
        /// <summary>
        /// Максимальная длина текста (0 - без ограничения), после неё элементы не выводятся
        /// </summary>
        public int MaxTextLength;
        /// <summary>
        /// Добавлять тексты внутренних документов (вложений)
        /// </summary>
        public bool UseInnerDocuments;
        /// <summary>
        /// Устанавливать у элементов и стилевых фрагментов позиции BeginChar..EndChar в получаемом тексте
        /// </summary>
        public bool SetPositions;
    }

    /// <summary>
    /// Параметры создания документа
    /// </summary>
    public class CreateDocumentParam
    {
        /// <summary>
        /// Параметры корректировки (null - без корректировки)
        /// </summary>
        public CorrectDocumentParam CorrectParams;
        /// <summary>
        /// Извлекать картинки страниц
        /// </summary>
        public bool ExtractPageImageContent;
        /// <summary>
        /// Максимальный размер извлекаемой картинки в байтах (0 - без ограничения)
        /// </summary>
        public int MaxImageSize;
        /// <summary>
        /// Загружать структуру документа (стили, стилевые фрагменты, колонтитулы)
        /// </summary>
        public bool LoadDocumentStructure;
    }

    /// <summary>
    /// Параметры корректировки документа после чтения
    /// </summary>
    public class CorrectDocumentParam
    {
        /// <summary>
        /// Применять все корректировки: склеивать переносы слов в конце строк,
        /// удалять пустые абзацы, заменять неразрывные пробелы и мягкие переносы
        /// </summary>
        public bool ChooseAll;
    }
}
