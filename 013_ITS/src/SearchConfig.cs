using System.Configuration;
using ITS.Internal;

namespace ITS
{
    /// <summary>
    /// Конфигурация поиска экспертов
    /// </summary>
    public class SearchConfig
    {
        /// <summary>
        /// Не выводить в лог
        /// </summary>
        public bool LogSilent;
        /// <summary>
        /// Выводить в лог подробности поиска
        /// </summary>
        public bool LogSearchProcessDetail;
        /// <summary>
        /// Алгоритм классификации (ранги нормируются на суммы)
        /// </summary>
        public bool AlgoClass;
        /// <summary>
        /// Умножать ранг по терминам на среднюю значимость терминов текста
        /// </summary>
        public bool MultTPAverageSignTerms;
        /// <summary>
        /// Коррекции значимостей
        /// </summary>
        public CoefCorrection Correction;
        /// <summary>
        /// Веса рангов: термины-персоны, биграммы-персоны, термины-термины, внешние термины
        /// </summary>
        public float CoefTP = 1;
        public float CoefBP = 1;
        public float CoefTT = 0.5f;
        public float CoefTE = 0.5f;
        /// <summary>
        /// Параметры привлечения близких терминов (термины-термины)
        /// </summary>
        public float TermsTermsGamma = 1;
        public float TermsTermsSigmaLevel = 1;
        public int UseTermsTermsIfTotalTermsLessThan = 20;
        public int TermsTermsMaxCount = 20;
        /// <summary>
        /// Биграммы используются, если терминов в тексте не больше (0 - всегда)
        /// </summary>
        public int UseBigramsIfTotalTermsLessThan;
        /// <summary>
        /// Максимум терминов текста (0 - все)
        /// </summary>
        public int TermsMaxCount = 100;
        /// <summary>
        /// Максимум экспертов в выдаче (0 - все)
        /// </summary>
        public int MaxExperts = 10;

        /// <summary>
        /// Инициализация из настроек программы (имена настроек - имена полей, с префиксом)
        /// и из строки запуска (-имя значение)
        /// </summary>
        public void Initialize(ApplicationSettingsBase settings, string prefix = "", string[] args = null)
        {
            UtilsHelper.SetFields(this, settings, prefix, args);
        }
    }

    /// <summary>
    /// Какие файлы (вложения, документы) загружать
    /// </summary>
    public class LoadFormatsConfig
    {
        /// <summary>
        /// Расширения файлов через ';'
        /// </summary>
        public string Extensions = "txt;htm;html;xml;rtf;doc;docx;odt;pdf;xls;xlsx;csv";
        /// <summary>
        /// Максимальный размер файла (байт)
        /// </summary>
        public int MaxFileSize = 20000000;

        /// <summary>
        /// Инициализация из настроек программы и строки запуска
        /// </summary>
        public void Initialize(ApplicationSettingsBase settings, string prefix = "", string[] args = null)
        {
            UtilsHelper.SetFields(this, settings, prefix, args);
        }

        /// <summary>
        /// Загружать ли такой файл
        /// </summary>
        public bool CanLoad(string fileName, byte[] content)
        {
            if (string.IsNullOrEmpty(fileName) || content == null || content.Length == 0 || content.Length > this.MaxFileSize)
                return false;
            string ext = System.IO.Path.GetExtension(fileName).TrimStart('.');
            foreach (string e in this.Extensions.Split(';'))
                if (string.Compare(e.Trim(), ext, true) == 0)
                    return true;
            return false;
        }
    }
}
