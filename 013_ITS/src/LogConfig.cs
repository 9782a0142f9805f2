namespace ITS
{
    /// <summary>
    /// Конфигурация логирования
    /// </summary>
    public class LogConfig
    {
        /// <summary>
        /// Файл лога
        /// </summary>
        public string LogFileName;
        /// <summary>
        /// Спрятать консоль
        /// </summary>
        public bool HideConsoleOutput;
        /// <summary>
        /// Количество дней хранения лог-файла
        /// </summary>
        public int ClearLogFilesDays;

        /// <summary>
        /// Инициализация из настроек программы
        /// </summary>
        /// <param name="settings">Настройки программы</param>
        /// <param name="prefix">Префикс для имени параметра</param>
        /// <param name="args">Параметры из строки запуска</param>
        public void Initialize(System.Configuration.ApplicationSettingsBase settings, string prefix = "", string[] args = null)
        {
            if (settings != null)
            {
                foreach (System.Configuration.SettingsProperty p in settings.Properties)
                {
                    // Setting names match case-insensitively with the prefix, and LogFile and
                    // LogFileName are both accepted.
                    if (string.Compare(p.Name, prefix + "LogFile", true) == 0 || string.Compare(p.Name, prefix + "LogFileName", true) == 0)
                        this.LogFileName = (string)settings[p.Name];
                    else if (string.Compare(p.Name, prefix + "HideConsoleOutput", true) == 0)
                        this.HideConsoleOutput = (bool)settings[p.Name];
                    else if (string.Compare(p.Name, prefix + "ClearLogFilesDays", true) == 0)
                        this.ClearLogFilesDays = (int)settings[p.Name];
                }
            }
            if (args != null)
            {
                // Stops one before the end, because every switch takes the next argument as its
                // value.
                for (int i = 0; i < args.Length - 1; i++)
                {
                    // Command-line values override the settings read above.
                    if (string.Compare(args[i], "-LogFile", true) == 0 || string.Compare(args[i], prefix + "-LogFileName", true) == 0)
                        this.LogFileName = args[i + 1];
                }
            }
        }
    }
}
