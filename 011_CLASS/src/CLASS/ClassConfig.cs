/*
 * Holds the classification settings for one index and stores them as config.xml in the index
 * folder. The internal constructor reads that file and copies each recognised value into this
 * object and into the engine configuration it is given. When the file is missing, it takes the
 * values from the engine configuration and writes a new file at once. Save rewrites the whole file
 * from the current values and then copies the loading and search settings back into the engine's
 * configuration, so property edits reach the engine only through Save. CopyFrom takes every
 * setting from another instance, including the per-rubric threshold tables.
 */
using System;
using System.IO;
using System.Xml;
using System.ComponentModel;
using System.Collections.Generic;

using ITS;
using EP.Util;

namespace CLASS
{
    /// <summary>
    /// Класс настроек классификации
    /// </summary>
    public class ClassConfig
    {
        /// <summary>
        /// Full path of config.xml, set only by the internal constructor; Save writes to this path.
        /// </summary>
        string m_FileName;

        /// <summary>
        /// Engine whose index folder gives the file location and whose configuration Save updates;
        /// set only by the internal constructor.
        /// </summary>
        Internal.EngineImpl m_Engine;

        bool m_UseKeywordsAsTerms;
        bool m_IgnoreNondictionaryWords;
        bool m_IgnorePropernames;

        /// <summary>
        /// Starts true, so a config.xml without a SignNotZero element keeps the non-zero
        /// significance mode.
        /// </summary>
        bool m_SignNotZero = true;
        int m_MaxTextLength;
        int m_SecIndexCoef;
        string m_SpecTermsList;
        bool m_UseDerivates;
        /// <summary>
        /// True maps to BigramManageType.MorphoControl and false to TwoWord, both when reading and
        /// in Save.
        /// </summary>
        bool m_BigrammMorphcontrol;

        /// <summary>
        /// Values used when config.xml has no CoefTP or CoefBP element: 0.4 and 1.
        /// </summary>
        float m_CoefTP = 0.4f;
        float m_CoefBP = 1;

        float m_PercentFirstSecond;
        float m_DeltaFirstSecond;

        /// <summary>
        /// Per-rubric tables, keyed by the rubric attribute of the MinTp, MinBp and Lev elements.
        /// Save writes only entries above zero, so a zero or negative entry does not survive a save
        /// followed by a reload.
        /// </summary>
        internal Dictionary<string, double> RubMinTp = new Dictionary<string, double>();
        internal Dictionary<string, double> RubMinBp = new Dictionary<string, double>();
        internal Dictionary<string, double> RubLev = new Dictionary<string, double>();
        public CoefCorrection Correction = new CoefCorrection();

        /// <summary>
        /// Leaves the file path and engine unset, so the instance holds only the field defaults and
        /// whatever is assigned or copied into it.
        /// </summary>
        public ClassConfig()
        { 
        }

        /// <summary>
        /// Reads the settings for the index at eng.m_IndexPath and mirrors most of them into cfg.
        /// Elements are matched by local name only and unknown names are skipped. A value that
        /// fails to parse leaves the current value unchanged.
        /// </summary>
        internal ClassConfig(Internal.EngineImpl eng, EngineConfig cfg)
        {
            m_Engine=eng;

            m_FileName = Path.Combine(eng.m_IndexPath, "config.xml");

            if (File.Exists(m_FileName))
            {
                XmlDocument doc = new XmlDocument();
                // With a null resolver, external references in the document such as DTDs are not
                // fetched during loading.
                doc.XmlResolver = null;
                using (FileStream st = new FileStream(m_FileName, FileMode.Open, FileAccess.Read))
                {
                    doc.Load(st);
                }

                // Only direct children of the root element are examined, and their order does not
                // matter. For a repeated element, scalar settings take the last occurrence, while
                // the rubric tables keep the first.
                foreach (XmlNode root in doc.DocumentElement.ChildNodes)
                {
                    // Booleans compare with the exact string "true", so "True" or "1" reads as
                    // false. Each chained assignment stores the value here and in cfg. Numbers
                    // parse as float, and MaxTextLength and SecIndexCoef are truncated to int, so
                    // "12.7" gives 12. MaxTextLength, SecIndexCoef, PercentFirstSecond and
                    // DeltaFirstSecond are stored only in this object, not in cfg.
                    if (root.LocalName == "UseKeywordsAsTerms") cfg.Loading.UseKeywordsAsTerms = UseKeywordsAsTerms = root.InnerText == "true";
                    else if (root.LocalName == "IgnoreNondictionaryWords") cfg.Loading.IgnoreNondictionaryWords = IgnoreNondictionaryWords = root.InnerText == "true";
                    else if (root.LocalName == "IgnorePropernames") cfg.Loading.IgnoreProperNames = IgnorePropernames = root.InnerText == "true";
                    else if (root.LocalName == "SignNotZero") cfg.Loading.NonzeroSignificAlgorithm = SignNotZero = root.InnerText == "true";
                    else if (root.LocalName == "AlgoClass") cfg.Search.AlgoClass = AlgoClass = root.InnerText == "true";
                    else if (root.LocalName == "SpecTerms") cfg.Loading.UserTerms = m_SpecTermsList = root.InnerText;
                    else if (root.LocalName == "BigrammControl") cfg.Loading.BigramTyp = (BigrammMorphcontrol = root.InnerText == "true") ? LoadConfig.BigramManageType.MorphoControl : LoadConfig.BigramManageType.TwoWord;
                    else if (root.LocalName == "UseDerivates") m_UseDerivates = cfg.Loading.UseDerivateNormalization = root.InnerText == "true";
                    else if (root.LocalName == "MaxTextLength") { float f; if (MiscHelper.TryParseFloat(root.InnerText, out f)) MaxTextLength = (int)f; }
                    else if (root.LocalName == "SecIndexCoef") { float f; if (MiscHelper.TryParseFloat(root.InnerText, out f)) SecIndexCoef = (int)f; }
                    else if (root.LocalName == "CoefTP") { float f; if (MiscHelper.TryParseFloat(root.InnerText, out f)) cfg.Search.CoefTP=CoefTP = f; }
                    else if (root.LocalName == "CoefBP") { float f; if (MiscHelper.TryParseFloat(root.InnerText, out f)) cfg.Search.CoefBP=CoefBP = f; }
                    else if (root.LocalName == "PercentFirstSecond") { float f; if (MiscHelper.TryParseFloat(root.InnerText, out f)) PercentFirstSecond = f; }
                    else if (root.LocalName == "DeltaFirstSecond") { float f; if (MiscHelper.TryParseFloat(root.InnerText, out f)) DeltaFirstSecond = f; }
					else if (root.LocalName == "Correction")
					{
						// Correction reads its own settings from this element and is then assigned
						// to the engine's search settings.
						Correction.Load(root);
                        cfg.Search.Correction = Correction;
					}
                    else if (root.LocalName == "MinTp")
                    {
                        // A missing rubric or val attribute makes the attribute indexer return
                        // null. The resulting exception is caught here, so that element is skipped
                        // without stopping the load.
                        try
                        {
                            string key = root.Attributes["rubric"].Value;
                            double val = 0;
                            // An unparsable val skips the element through continue, which moves on
                            // to the next child node.
                            if (!MiscHelper.TryParseDouble(root.Attributes["val"].Value, ref val))
                                continue;
                            // The first entry for a rubric wins; later duplicates are ignored
                            // rather than overwriting the value or throwing.
                            if (!RubMinTp.ContainsKey(key))
                                RubMinTp.Add(key, val);

                        }
                        catch (Exception) { }
                    }
                    else if (root.LocalName == "MinBp")
                    {
                        // Same handling as MinTp: a bad or missing attribute skips the element,
                        // and the first value per rubric is kept.
                        try
                        {
                            string key = root.Attributes["rubric"].Value;
                            double val = 0;
                            if (!MiscHelper.TryParseDouble(root.Attributes["val"].Value, ref val))
                                continue;
                            if (!RubMinBp.ContainsKey(key))
                                RubMinBp.Add(key, val);
                        }
                        catch (Exception) { }
                    }
                    else if (root.LocalName == "Lev")
                    {
                        // Same handling as MinTp and MinBp, this time filling RubLev.
                        try
                        {
                            string key = root.Attributes["rubric"].Value;
                            double val = 0;
                            if (!MiscHelper.TryParseDouble(root.Attributes["val"].Value, ref val))
                                continue;
                            if (!RubLev.ContainsKey(key))
                                RubLev.Add(key, val);
                        }
                        catch (Exception) { }
                    }
                }
            }
            else //конфиг не существует, берём настройки из конфигурации движка и сохраняем
            {
                // Without a file, the loading and search flags and coefficients come from the
                // engine configuration. MaxTextLength, SecIndexCoef, SpecTermsList,
                // PercentFirstSecond, DeltaFirstSecond and the rubric tables keep their defaults.
                UseKeywordsAsTerms = cfg.Loading.UseKeywordsAsTerms;
                IgnoreNondictionaryWords = cfg.Loading.IgnoreNondictionaryWords;
                IgnorePropernames = cfg.Loading.IgnoreProperNames;
                UseDerivates = cfg.Loading.UseDerivateNormalization;
                AlgoClass = cfg.Search.AlgoClass;
                BigrammMorphcontrol = cfg.Loading.BigramTyp == LoadConfig.BigramManageType.MorphoControl;
                CoefBP = cfg.Search.CoefBP;
                CoefTP = cfg.Search.CoefTP;

                // Writes config.xml immediately, so the next construction for this index takes the
                // file branch. Save also writes the same values back into the engine
                // configuration.
                Save();
            }
        }

        /// <summary>
        /// Copies the values property by property. Writes nothing to disk and does not touch the
        /// engine configuration; Save does both.
        /// </summary>
        public void CopyFrom(ClassConfig cfg)
        {
            UseKeywordsAsTerms = cfg.UseKeywordsAsTerms;
            IgnoreNondictionaryWords = cfg.IgnoreNondictionaryWords;
            IgnorePropernames = cfg.IgnorePropernames;
            BigrammMorphcontrol = cfg.BigrammMorphcontrol;
            UseDerivates = cfg.UseDerivates;
            AlgoClass = cfg.AlgoClass;
            CoefTP = cfg.CoefTP;
            CoefBP = cfg.CoefBP;
            Correction = cfg.Correction;
            SignNotZero = cfg.SignNotZero;
            MaxTextLength = cfg.MaxTextLength;
            SecIndexCoef = cfg.SecIndexCoef;
            SpecTermsList = cfg.SpecTermsList;
            PercentFirstSecond = cfg.PercentFirstSecond;
            DeltaFirstSecond = cfg.DeltaFirstSecond;

            // The rubric tables are cleared and refilled, so entries missing from cfg are removed.
            // Add cannot meet a duplicate key, because the source is itself a dictionary and the
            // target was just emptied.
            RubMinTp.Clear();
            foreach (var item in cfg.RubMinTp)
                RubMinTp.Add(item.Key, item.Value);
            RubMinBp.Clear();
            foreach (var item in cfg.RubMinBp)
                RubMinBp.Add(item.Key, item.Value);
            RubLev.Clear();
            foreach (var item in cfg.RubLev)
                RubLev.Add(item.Key, item.Value);
        }

        /// <summary>
        /// Говорит использовать слова или именные группы в качестве термов при загрузке
        /// </summary>
        [Description("При true в качестве термов используются именные группы, иначе просто слова"), Category("Загрузка"), DisplayName("Термы - именные группы"), DefaultValue(false)]
        public bool UseKeywordsAsTerms { get { return m_UseKeywordsAsTerms; } set { m_UseKeywordsAsTerms = value; } }

        /// <summary>
        /// Говорит игнорировать ли термы, не попавшие в словарь при при загрузке
        /// </summary>
        [Description("При true термы не из словаря игнорируются"), Category("Загрузка"), DisplayName("Игнорировать несловарные термы"), DefaultValue(false)]
        public bool IgnoreNondictionaryWords { get { return m_IgnoreNondictionaryWords; } set { m_IgnoreNondictionaryWords = value; } }

        /// <summary>
        /// Игнорировать ли собственные имена при загрузке
        /// </summary>
        [Description("При true имена, фамилии, географические названия и т.п. игнорируются"), Category("Загрузка"), DisplayName("Игнорировать собственные имена"), DefaultValue(true)]
        public bool IgnorePropernames { get { return m_IgnorePropernames; } set { m_IgnorePropernames = value; } }

        /// <summary>
        /// Признак использования нового алгоритма вычисления значимости
        /// </summary>
        [Description("При true все элементы всегда имеют ненулевые значимости"), Category("Загрузка"), DisplayName("Новый алгоритм значимости"), DefaultValue(true)]
        public bool SignNotZero { get { return m_SignNotZero; } set { m_SignNotZero = value; } }

        /// <summary>
        /// Ограничения на длину обучаемого текста в числе символов
        /// </summary>
        [Description("Тексты длиной более указанного числа символов игнорируются при обучении, если 0 - ограничения нет"), Category("Загрузка"), DisplayName("Максимальная длина текста"), DefaultValue(0)]
        public int MaxTextLength { get { return m_MaxTextLength; } set { m_MaxTextLength = value; } }

        /// <summary>
        /// Коэффициент для вторичного индексирования
        /// </summary>
        [Description("Если число > 0, то будет проводиться вторичное индексирование для нейронной сети с разбиением статистик на столько интервалов"), Category("Загрузка"), DisplayName("Коэф. вторичного индексирования"), DefaultValue(0)]
        public int SecIndexCoef { get { return m_SecIndexCoef; } set { m_SecIndexCoef = value; } }

        /// <summary>
        /// Список спецтермов, разделённый пробелами
        /// </summary>
        [Description("Список спецтермов, разделённый пробелами"), Category("Загрузка"), DisplayName("Специальные термы"), DefaultValue(null)]
        public string SpecTermsList { get { return m_SpecTermsList; } set { m_SpecTermsList = value; } }

        /// <summary>
        /// Говорит использовать слова или дериваты в качестве термов при загрузке
        /// </summary>
        [Description("При true слово приводится к нормальной дериватной форме"), Category("Загрузка"), DisplayName("Использовать дериваты для термов"), DefaultValue(false)]
        public bool UseDerivates { get { return m_UseDerivates; } set { m_UseDerivates = value; } }

        /// <summary>
        /// Морфконторль биграмм при загрузке
        /// </summary>
        [Description("При true не все рядом стоящие термы образуют биграмму"), Category("Загрузка"), DisplayName("Морфконтроль биграмм"), DefaultValue(false)]
        public bool BigrammMorphcontrol { get { return m_BigrammMorphcontrol; } set { m_BigrammMorphcontrol = value; } }

        /// <summary>
        /// Признак использования нового алгоритма вычисления коэффициентов при классификации
        /// </summary>
        [Description("При true используется новый алгоритм вычисления коэффициентов при классификации"), Category("Поиск"), DisplayName("Новый алгоритм"), DefaultValue(false)]
        public bool AlgoClass { get; set; }

        /// <summary>
        /// Говорит какая часть веса выделенных поиском термов попадёт в вес класса
        /// </summary>
        [Category("Поиск"), DisplayName("Коэффициент Терм-Класс"), DefaultValue(0.4f)]
        public float CoefTP { get { return m_CoefTP; } set { m_CoefTP = value; } }

        /// <summary>
        /// Говорит какая часть веса выделенных поиском биграмм попадёт в вес класса
        /// </summary>
        [Category("Поиск"), DisplayName("Коэффициент Биграмма-Класс"), DefaultValue(1f)]
        public float CoefBP { get { return m_CoefBP; } set { m_CoefBP = value; } }

        /// <summary>
        /// Контрольный процент ранга второй рубрики от ранга первой,
        /// если 0 то контроль не ведётся
        /// </summary>
        [Category("Поиск"), DisplayName("Процент опережения 1-й рубрики"), DefaultValue(0), Description("Если ранг второй рубрики больше, чем указанный процент от ранга первой рубрики, то классификация неуверенная (на ручную обработку)")]
        public float PercentFirstSecond { get { return m_PercentFirstSecond; } set { m_PercentFirstSecond = value; } }

        /// <summary>
        /// Контрольный зазор между рангами первой и второй отнесённых рубрик,
        /// если 0 то контроль не ведётся
        /// </summary>
        [Category("Поиск"), DisplayName("Зазор между 1 и 2-й рангами"), DefaultValue(0), Description("Если разница (абсолютн. знач.) между рангами первой и второй рубрик меньше этого порога, то классификация неуверенная (на ручную обработку) ")]
        public float DeltaFirstSecond { get { return m_DeltaFirstSecond; } set { m_DeltaFirstSecond = value; } }

        /// <summary>
        /// Rewrites the file in full, since FileMode.Create truncates any existing content.
        /// Afterwards it copies the loading and search settings into the engine configuration.
        /// </summary>
        public void Save()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = " ";
            settings.Encoding = System.Text.Encoding.UTF8;
            using (FileStream st = new FileStream(m_FileName, FileMode.Create, FileAccess.Write))
            {
                XmlWriter writer=XmlWriter.Create(st, settings);
                writer.WriteStartDocument();
                writer.WriteStartElement("ClassConfig");
                // The root element carries the engine version as an attribute; the constructor
                // reads only child nodes and ignores it.
                writer.WriteAttributeString("version", EngineService.Version.ToString());
                writer.WriteElementString("UseKeywordsAsTerms", UseKeywordsAsTerms?"true":"false");
                writer.WriteElementString("IgnoreNondictionaryWords", IgnoreNondictionaryWords ? "true" : "false");
                writer.WriteElementString("IgnorePropernames", IgnorePropernames ? "true" : "false");
                // A value of zero or below writes no element, and reading then leaves the default
                // of 0, which the property description treats as no limit; SecIndexCoef below
                // follows the same pattern.
                if (MaxTextLength>0)
                    writer.WriteElementString("MaxTextLength", MaxTextLength.ToString());
                if (SecIndexCoef > 0)
                    writer.WriteElementString("SecIndexCoef", SecIndexCoef.ToString());
                writer.WriteElementString("SignNotZero", SignNotZero ? "true" : "false");
                writer.WriteElementString("AlgoClass", AlgoClass ? "true" : "false");
                writer.WriteElementString("UseDerivates", UseDerivates ? "true" : "false");
                writer.WriteElementString("BigrammControl", BigrammMorphcontrol ? "true" : "false");
                // Coefficients are rounded to four decimals before output, so a CoefTP of 0.123456
                // is written as 0.1235.
                writer.WriteElementString("CoefTP", MiscHelper.OutDouble(Math.Round(CoefTP,4)));
                writer.WriteElementString("CoefBP", MiscHelper.OutDouble(Math.Round(CoefBP, 4)));
                writer.WriteElementString("PercentFirstSecond", MiscHelper.OutDouble(Math.Round(PercentFirstSecond, 4)));
                writer.WriteElementString("DeltaFirstSecond", MiscHelper.OutDouble(Math.Round(DeltaFirstSecond, 4)));
                // A null or empty terms list writes no element, and reading then leaves
                // m_SpecTermsList unset; other values pass through CorrectXmlValue before being
                // written.
                if (!String.IsNullOrEmpty(m_SpecTermsList))
                    writer.WriteElementString("SpecTerms",MiscHelper.CorrectXmlValue(m_SpecTermsList));
                Correction.Save(writer, "Correction");
                // All three tables use the rubric/val attribute layout that the constructor
                // expects, and only positive values are written.
                foreach (var item in RubMinTp)
                {
                    if (item.Value > 0)
                    {
                        writer.WriteStartElement("MinTp");
                        writer.WriteAttributeString("rubric", item.Key);
                        writer.WriteAttributeString("val", MiscHelper.OutDouble( item.Value));
                        writer.WriteEndElement();
                    }
                }

                foreach (var item in RubMinBp)
                {
                    if (item.Value > 0)
                    {
                        writer.WriteStartElement("MinBp");
                        writer.WriteAttributeString("rubric", item.Key);
                        writer.WriteAttributeString("val", MiscHelper.OutDouble( item.Value));
                        writer.WriteEndElement();
                    }
                }

                foreach (var item in RubLev)
                {
                    if (item.Value > 0)
                    {
                        writer.WriteStartElement("Lev");
                        writer.WriteAttributeString("rubric", item.Key);
                        writer.WriteAttributeString("val", MiscHelper.OutDouble(item.Value));
                        writer.WriteEndElement();
                    }
                }



                writer.WriteEndElement();
                writer.WriteEndDocument();
                // Close flushes the writer's buffered output before the using block disposes the
                // stream.
                writer.Close();
            }

            // Only settings that have a counterpart in the engine configuration are copied.
            // MaxTextLength, SecIndexCoef, PercentFirstSecond, DeltaFirstSecond and the rubric
            // tables stay in the file and in this object.
            EngineConfig cfg = m_Engine.m_Engine.Config;
            cfg.Loading.UseKeywordsAsTerms = UseKeywordsAsTerms;
            cfg.Loading.IgnoreNondictionaryWords = IgnoreNondictionaryWords;
            cfg.Loading.IgnoreProperNames = IgnorePropernames;
            cfg.Loading.NonzeroSignificAlgorithm = SignNotZero;
            cfg.Loading.UserTerms = SpecTermsList;
            cfg.Loading.UseDerivateNormalization = UseDerivates;
            cfg.Loading.BigramTyp = BigrammMorphcontrol ? LoadConfig.BigramManageType.MorphoControl : LoadConfig.BigramManageType.TwoWord;

            // The search side receives the algorithm switch, both coefficients and the Correction
            // object, just as in the file branch of the constructor.
            cfg.Search.AlgoClass = AlgoClass;
            cfg.Search.CoefBP = CoefBP;
            cfg.Search.CoefTP = CoefTP;
            cfg.Search.Correction = Correction;

        }
    }
}
