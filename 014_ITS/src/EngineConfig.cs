using System;
using System.Configuration;

using Dratalix.Util;

namespace ITS
{
    /// <summary>
    /// Конфигурация движка
    /// </summary>
    public class EngineConfig
    {
        /// <summary>
        /// Путь к индексу УПП Бифрост
        /// </summary>
        public string IndexPath;

        /// <summary>
        /// Путь к директории с текстом (РВ)
        /// </summary>
        public string InputPath;

        /// <summary>
        /// Добавление всех терминов для обученной выборки в индекс
        /// </summary>
        public bool ClassifyRegim;

        /// <summary>
        /// Инициализация
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="prefix"></param>
        /// <param name="args"></param>
        public void Initialize(ApplicationSettingsBase settings, string prefix = "", string[] args = null)
        {
            // Settings are applied first, so any -index or -input pair on the command line
            // overrides the stored value. Name matching ignores case and accepts both the long and
            // the short name.
            if (settings != null)
            {
                foreach (SettingsProperty sp in settings.Properties)
                {
                    if (String.Compare(sp.Name, prefix + "IndexPath", true) == 0 || String.Compare(sp.Name, prefix + "Index", true) == 0)
                        IndexPath = settings[sp.Name] as string;
                    else if (String.Compare(sp.Name, prefix + "InputPath", true) == 0 || String.Compare(sp.Name, prefix + "Input", true) == 0)
                        InputPath = settings[sp.Name] as string;
                    else if (String.Compare(sp.Name, prefix + "CurseControl", true) == 0)
                        CurseControl = (bool)settings[sp.Name];
                }
            }
            if (args != null)
            {
                // The loop stops one short of the end because every switch reads the argument
                // after it. A switch given as the last argument, with no value, is ignored.
                for (int i = 0; i < args.Length - 1; i++)
                {
                    if (String.Compare(args[i], "-index", true) == 0 || String.Compare(args[i], "-indexpath", true) == 0)
                        IndexPath = args[i + 1];
                    else if (String.Compare(args[i], "-input", true) == 0 || String.Compare(args[i], "-inputpath", true) == 0)
                        InputPath = args[i + 1];
                }
            }
            // The same settings, prefix and args go to every sub-config, so each one can pick its
            // own keys out of the same sources.
            Loading.Initialize(settings, prefix, args);
            Search.Initialize(settings, prefix, args);
            Log.Initialize(settings, prefix, args);
        }

        /// <summary>
        /// Конфигурация для загрузки индекса
        /// </summary>
        public LoadConfig Loading = new LoadConfig();

        /// <summary>
        /// Конфигурация для поиска
        /// </summary>
        public SearchConfig Search = new SearchConfig();

        /// <summary>
        /// Конфигурация протоколирования
        /// </summary>
        public LogConfig Log = new LogConfig();

        /// <summary>
        /// Контроль сквернословия
        /// </summary>
        public bool CurseControl = true;
    }
}
