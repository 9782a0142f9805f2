using System;
using System.Collections.Generic;
using Dratalix.Morph;

namespace Dratalix.Ner
{
    /// <summary>
    /// Глобальный сервис: регистрация анализаторов и создание процессоров
    /// </summary>
    public static class ProcessorService
    {
        /// <summary>
        /// Версия SDK
        /// </summary>
        public static string Version { get { return "1.0"; } }

        static List<Analyzer> m_Analyzers = new List<Analyzer>();
        static Dictionary<string, ImageWrapper> m_Images = new Dictionary<string, ImageWrapper>();
        static object m_Lock = new object();

        /// <summary>
        /// Инициализация (морфология); анализаторы регистрируются своими Initialize()
        /// </summary>
        public static void Initialize(MorphLang langs = null)
        {
            Morphology.Initialize(langs);
        }

        /// <summary>
        /// Зарегистрированные анализаторы-прототипы
        /// </summary>
        public static IEnumerable<Analyzer> Analyzers
        {
            get { lock (m_Lock) return m_Analyzers.ToArray(); }
        }

        /// <summary>
        /// Зарегистрировать анализатор (прототип; в процессоры попадают его копии)
        /// </summary>
        public static void RegisterAnalyzer(Analyzer analyzer)
        {
            if (analyzer == null)
                return;
            lock (m_Lock)
            {
                m_Analyzers.RemoveAll(a => a.Name == analyzer.Name);
                m_Analyzers.Add(analyzer);
                Dictionary<string, byte[]> imgs = analyzer.Images;
                if (imgs != null)
                    foreach (KeyValuePair<string, byte[]> kp in imgs)
                        if (!m_Images.ContainsKey(kp.Key))
                            m_Images.Add(kp.Key, new ImageWrapper() { Id = kp.Key, Content = kp.Value });
            }
        }

        /// <summary>
        /// Процессор со всеми общими (не специфическими) анализаторами
        /// </summary>
        public static Processor CreateProcessor()
        {
            return CreateSpecificProcessor(null);
        }

        /// <summary>
        /// Процессор без анализаторов
        /// </summary>
        public static Processor CreateEmptyProcessor()
        {
            return new Processor();
        }

        /// <summary>
        /// Процессор с общими анализаторами и специфическими, названными в списке через ';'
        /// </summary>
        public static Processor CreateSpecificProcessor(string specAnalyzerNames)
        {
            Processor res = new Processor();
            List<string> names = new List<string>();
            if (specAnalyzerNames != null)
                foreach (string s in specAnalyzerNames.Split(new char[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    names.Add(s.ToUpper());
            foreach (Analyzer a in Analyzers)
                if (!a.IsSpecific)
                    res.AddAnalyzer(a.Clone());
            foreach (Analyzer a in Analyzers)
                if (a.IsSpecific && names.Contains(a.Name.ToUpper()))
                    res.AddAnalyzer(a.Clone());
            return res;
        }

        /// <summary>
        /// Картинка по идентификатору (из картинок зарегистрированных анализаторов)
        /// </summary>
        public static ImageWrapper GetImageById(string imageId)
        {
            if (imageId == null)
                return null;
            lock (m_Lock)
            {
                ImageWrapper res;
                return m_Images.TryGetValue(imageId, out res) ? res : null;
            }
        }
    }
}
