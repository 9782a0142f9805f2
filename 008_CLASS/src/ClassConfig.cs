/*
 * Holds the classification settings for one index, keeps them in a config.xml file inside the
 * index directory, and copies most of them into the lower-level ITS.EngineConfig. The internal
 * constructor reads that file if it exists, writing each recognised value both into this object
 * and into the supplied engine config. If the file is missing, it takes its settings from the
 * engine config and calls Save to create the file. Save rewrites the whole file from the current
 * property values and then pushes the mirrored values into the engine's live Config, so edits to
 * those properties reach the engine only through Save. Per-rubric thresholds live in three
 * dictionaries that are loaded, copied and saved alongside the scalar settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using CLASS.Internal;
using System.ComponentModel;
using Dratalix.Util;
using ITS;

namespace CLASS
{
    /// <summary>
    /// Настроечный класс (свойства движка)
    /// </summary>
    public class ClassConfig
    {
        /// <summary>
        /// Full path of config.xml, set only by the internal constructor, so Save needs an instance
        /// created through it.
        /// </summary>
        string m_FileName;
        /// <summary>
        /// Owning engine; Save reaches its m_Engine.Config to push the settings after writing the
        /// file.
        /// </summary>
        EngineImpl m_Engine;
        bool m_UseKeywordsAsTerms = false;
        bool m_IgnoreNondictionaryWords = false;
        bool m_IgnorePropernames = false;
        /// <summary>
        /// Zero means no limit. Save omits the element unless the value is above zero, so zero or a
        /// negative value reads back as zero.
        /// </summary>
        int m_MaxTextLength = 0;
        /// <summary>
        /// Same storage rule as m_MaxTextLength: written only when above zero, otherwise reloaded
        /// as zero.
        /// </summary>
        int m_SecIndexCoef = 0;
        /// <summary>
        /// Space-separated special terms. Save writes them only when non-empty, so both null and
        /// empty reload as null.
        /// </summary>
        string m_SpecTermsList;
        bool m_UseDerivates = false;
        bool m_BigrammMorphcontrol = false;
        bool m_SignNotZero = true;
        /// <summary>
        /// These defaults match the DefaultValue attributes on CoefTP and CoefBP, and the internal
        /// constructor assigns them again before loading.
        /// </summary>
        float m_CoefTP = 0.4F;
        float m_CoefBP = 1;
        /// <summary>
        /// Both margins default to zero and are kept only here and in the file; neither the
        /// constructor nor Save copies them into the engine config.
        /// </summary>
        float m_PercentFirstSecond = 0;
        float m_DeltaFirstSecond = 0;

        /// <summary>
        /// Per-rubric thresholds keyed by rubric name with the default case-sensitive comparer.
        /// Loading keeps the first value seen for a rubric, and Save writes only entries whose
        /// value is above zero.
        /// </summary>
        internal Dictionary<string, double> RubMinTp = new Dictionary<string, double>();
        internal Dictionary<string, double> RubMinBp = new Dictionary<string, double>();
        internal Dictionary<string, double> RubLev = new Dictionary<string, double>();
        /// <summary>
        /// Корректирующие коэффициенты
        /// </summary>
        public CoefCorrection Correction = new CoefCorrection();

        /// <summary>
        /// Пустой конструктор
        /// </summary>
        public ClassConfig()
        {
        }
        /// <summary>
        /// Binds the settings to an engine and then loads or creates config.xml. eng.m_IndexPath
        /// must be set, and when the file is absent eng.m_Engine.Config must be reachable, because
        /// Save runs at the end.
        /// </summary>
        internal ClassConfig(EngineImpl eng, ITS.EngineConfig cfg)
        {
            RubMinTp = new Dictionary<string, double>();
            RubMinBp = new Dictionary<string, double>();
            RubLev = new Dictionary<string, double>();
            Correction = new CoefCorrection();
            m_SignNotZero = true;
            m_CoefTP = 0.4F;
            m_CoefBP = 1;
            m_Engine=eng;
            m_FileName = Path.Combine(eng.m_IndexPath, "config.xml");
            // An existing file wins over cfg: its values overwrite both this object and cfg. An
            // element missing from the file leaves cfg with its own value but this object with its
            // field default, so the two can differ until Save runs.
            if (File.Exists(m_FileName))
            {
                XmlDocument doc = new XmlDocument();
                using (FileStream stream = new FileStream(m_FileName, FileMode.Open, FileAccess.Read))
                {
                    doc.Load(stream);
                }
                // Elements are matched by local name, case-sensitively, and unknown names are
                // ignored. When a scalar element repeats, the later one overwrites the earlier
                // value.
                foreach (XmlNode xml in doc.DocumentElement.ChildNodes)
                {
                    // Booleans compare InnerText with the exact string "true": "true" gives true,
                    // while "True", "1" or " true" give false.
                    if (xml.LocalName == "UseKeywordsAsTerms")
                        cfg.Loading.UseKeywordsAsTerms = UseKeywordsAsTerms = xml.InnerText == "true";
                    else if (xml.LocalName == "IgnoreNondictionaryWords")
                        cfg.Loading.IgnoreNondictionaryWords = IgnoreNondictionaryWords = xml.InnerText == "true";
                    else if (xml.LocalName == "IgnorePropernames")
                        cfg.Loading.IgnoreProperNames = IgnorePropernames = xml.InnerText == "true";
                    else if (xml.LocalName == "SignNotZero")
                        cfg.Loading.NonzeroSignificAlgorithm = SignNotZero = xml.InnerText == "true";
                    else if (xml.LocalName == "AlgoClass")
                        cfg.Search.AlgoClass = AlgoClass = xml.InnerText == "true";
                    else if (xml.LocalName == "SpecTerms")
                        cfg.Loading.UserTerms = m_SpecTermsList = xml.InnerText;
                    else if (xml.LocalName == "BigrammControl")
                        cfg.Loading.BigramTyp = ((BigrammMorphcontrol = xml.InnerText == "true") ? ITS.LoadConfig.BigramManageType.MorphControl : ITS.LoadConfig.BigramManageType.Any); 
                    else if (xml.LocalName == "UseDerivates")
                        cfg.Loading.UseDerivateNormalization = m_UseDerivates = xml.InnerText == "true";
                    else if (xml.LocalName == "MaxTextLength")
                    {
                        // Numbers are parsed as float and then truncated toward zero, so "1500.9"
                        // becomes 1500. If TryParseFloat returns false, the field keeps its
                        // previous value.
                        float val = 0;
                        if (MiscHelper.TryParseFloat(xml.InnerText, ref val))
                            m_MaxTextLength = (int)val;
                    }
                    else if (xml.LocalName == "SecIndexCoef")
                    {
                        float val = 0;
                        if (MiscHelper.TryParseFloat(xml.InnerText, ref val))
                            m_SecIndexCoef = (int)val;
                    }
                    else if (xml.LocalName == "CoefTP")
                    {
                        // CoefTP and CoefBP also go to cfg.Search, while MaxTextLength,
                        // SecIndexCoef and the two margins stay only in this object.
                        float val = 0;
                        if (MiscHelper.TryParseFloat(xml.InnerText, ref val))
                            cfg.Search.CoefTP=m_CoefTP = val;
                    }
                    else if (xml.LocalName == "CoefBP")
                    {
                        float val = 0;
                        if (MiscHelper.TryParseFloat(xml.InnerText, ref val))
                            cfg.Search.CoefBP=m_CoefBP = val;
                    }
                    else if (xml.LocalName == "PercentFirstSecond")
                    {
                        float val = 0;
                        if (MiscHelper.TryParseFloat(xml.InnerText, ref val))
                            m_PercentFirstSecond = val;
                    }
                    else if (xml.LocalName == "DeltaFirstSecond")
                    {
                        float val = 0;
                        if (MiscHelper.TryParseFloat(xml.InnerText, ref val))
                            m_DeltaFirstSecond = val;
                    }
                    else if (xml.LocalName == "Correction")
                    {
                        // Correction reads its own child elements, and the result is then assigned
                        // to cfg.Search.Correction.
                        Correction.Load(xml);
                        cfg.Search.Correction = Correction;
                    }
                    else if (xml.LocalName == "MinTp")
                    {
                        // If the rubric or val attribute is missing, Attributes[...] yields null
                        // and .Value throws; the catch then skips that element. An unparsable val
                        // skips it through continue. For example, <MinTp rubric="A" val="0.3"/>
                        // followed by <MinTp rubric="A" val="0.5"/> keeps 0.3.
                        try
                        {
                            string rub = xml.Attributes["rubric"].Value;
                            double val = 0;
                            if (!MiscHelper.TryParseDouble(xml.Attributes["val"].Value, out val))
                                continue;
                            if (!RubMinTp.ContainsKey(rub))
                                RubMinTp.Add(rub, val);
                        }
                        catch(Exception)
                        {
                        }
                    }
                    else if (xml.LocalName == "MinBp")
                    {
                        // Same rules as MinTp, filling RubMinBp.
                        try
                        {
                            string rub = xml.Attributes["rubric"].Value;
                            double val = 0;
                            if (!MiscHelper.TryParseDouble(xml.Attributes["val"].Value, out val))
                                continue;
                            if (!RubMinBp.ContainsKey(rub))
                                RubMinBp.Add(rub, val);
                        }
                        catch(Exception)
                        {
                        }
                    }
                    else if (xml.LocalName == "Lev")
                    {
                        // Same rules as MinTp, filling RubLev.
                        try
                        {
                            string rub = xml.Attributes["rubric"].Value;
                            double val = 0;
                            if (!MiscHelper.TryParseDouble(xml.Attributes["val"].Value, out val))
                                continue;
                            if (!RubLev.ContainsKey(rub))
                                RubLev.Add(rub, val);
                        }
                        catch(Exception)
                        {
                        }
                    }
                }
            }
            else
            {
                // With no file yet, the current engine settings are taken over, written as a new
                // config.xml, and pushed back. MaxTextLength, SecIndexCoef and the margins keep
                // their defaults, and Save then sets cfg.Loading.UserTerms from SpecTermsList,
                // which is still null here.
                UseKeywordsAsTerms = cfg.Loading.UseKeywordsAsTerms;
                IgnoreNondictionaryWords = cfg.Loading.IgnoreNondictionaryWords;
                IgnorePropernames = cfg.Loading.IgnoreProperNames;
                UseDerivates = cfg.Loading.UseDerivateNormalization;
                AlgoClass = cfg.Search.AlgoClass;
                BigrammMorphcontrol = cfg.Loading.BigramTyp == ITS.LoadConfig.BigramManageType.MorphControl;
                CoefBP = cfg.Search.CoefBP;
                CoefTP = cfg.Search.CoefTP;
                Save();
            }
        }
        /// <summary>
        /// Копировать параметры из другого экземпляра
        /// </summary>
        /// <param name="cfg"></param>
        public void CopyFrom(ClassConfig cfg)
        {
            // Copies values only. The file path and engine binding stay those of this instance,
            // and nothing is written or pushed to the engine until Save is called.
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
            // The dictionaries are cleared and refilled entry by entry rather than replaced, so
            // this instance keeps its own dictionary objects. Add meets no duplicates here because
            // the source keys are already unique.
            RubMinTp.Clear();
            foreach (var kp in cfg.RubMinTp)
                RubMinTp.Add(kp.Key, kp.Value);
            RubMinBp.Clear();
            foreach (var kp in cfg.RubMinBp)
                RubMinBp.Add(kp.Key, kp.Value);
            RubLev.Clear();
            foreach (var kp in cfg.RubLev)
                RubLev.Add(kp.Key, kp.Value);
        }
        /// <summary>
        /// При true в качестве термов используются именные группы, иначе просто слова
        /// </summary>
        [Category("Загрузка")]
        [DisplayName("Термы - именные группы")]
        [Description("При true в качестве термов используются именные группы, иначе просто слова")]
        [DefaultValue(false)]
        public bool UseKeywordsAsTerms
        {
            // Plain field access. The Category, DisplayName, Description and DefaultValue
            // attributes above are what property editors such as PropertyGrid use for grouping,
            // labels, help text and reset.
            get { return m_UseKeywordsAsTerms; }
            set
            {
                m_UseKeywordsAsTerms = value;
            }
        }
        /// <summary>
        /// При true термы не из словаря игнорируются
        /// </summary>
        [Category("Загрузка")]
        [DisplayName("Игнорировать несловарные термы")]
        [Description("При true термы не из словаря игнорируются")]
        [DefaultValue(false)]
        public bool IgnoreNondictionaryWords
        {
            get { return m_IgnoreNondictionaryWords; }
            set
            {
                m_IgnoreNondictionaryWords = value;
            }
        }
        /// <summary>
        /// При true имена, фамилии, географические названия итд игнорируются
        /// </summary>
        [Category("Загрузка")]
        [DisplayName("Игнорировать собственные имена")]
        [Description("При true имена, фамилии, географические названия и т.п. игнорируются")]
        [DefaultValue(true)]
        public bool IgnorePropernames
        {
            get { return m_IgnorePropernames; }
            set
            {
                m_IgnorePropernames = value;
            }
        }
        /// <summary>
        /// При true все элементы всегда имеют ненулевые значимости
        /// </summary>
        [Category("Загрузка")]
        [DisplayName("Новый алгоритм значимости")]
        [Description("При true все элементы всегда имеют ненулевые значимости")]
        [DefaultValue(true)]
        public bool SignNotZero
        {
            // Loaded from the SignNotZero element and pushed to
            // cfg.Loading.NonzeroSignificAlgorithm.
            get { return m_SignNotZero; }
            set
            {
                m_SignNotZero = value;
            }
        }
        /// <summary>
        /// Тексты длиной более указанного числа символов игнорируются при обучении, если 0 - ограничения нет
        /// </summary>
        [Category("Загрузка")]
        [DisplayName("Максимальная длина текста")]
        [Description("Тексты длиной более указанного числа символов игнорируются при обучении, если 0 - ограничения нет")]
        [DefaultValue(0)]
        public int MaxTextLength
        {
            // Written to the file only when above zero, and not pushed to the engine config.
            get { return m_MaxTextLength; }
            set
            {
                m_MaxTextLength = value;
            }
        }
        /// <summary>
        /// Если число > 0, то будет проводиться вторичное индексирование для нейронной сети с разбиением статистик на столько интервалов
        /// </summary>
        [Category("Загрузка")]
        [DisplayName("Коэф. вторичного индексирования")]
        [DefaultValue(0)]
        [Description("Если число > 0, то будет проводиться вторичное индексирование для нейронной сети с разбиением статистик на столько интервалов")]
        public int SecIndexCoef
        {
            // Written only when above zero and not pushed to the engine config, like
            // MaxTextLength.
            get { return m_SecIndexCoef; }
            set
            {
                m_SecIndexCoef = value;
            }
        }
        /// <summary>
        /// Список спецтермов, разделённый пробелами
        /// </summary>
        [Category("Загрузка")]
        [DisplayName("Специальные термы")]
        [DefaultValue((string)null)]
        [Description("Список спецтермов, разделённый пробелами")]
        public string SpecTermsList
        {
            // Stored as read from the SpecTerms element. Save escapes it with CorrectXmlValue and
            // pushes it to cfg.Loading.UserTerms.
            get { return m_SpecTermsList; }
            set
            {
                m_SpecTermsList = value;
            }
        }
        /// <summary>
        /// При true слово приводится к нормальной дериватной форме
        /// </summary>
        [Category("Загрузка")]
        [DisplayName("Использовать дериваты для термов")]
        [Description("При true слово приводится к нормальной дериватной форме")]
        [DefaultValue(false)]
        public bool UseDerivates
        {
            // Mirrors cfg.Loading.UseDerivateNormalization on load and on Save.
            get { return m_UseDerivates; }
            set
            {
                m_UseDerivates = value;
            }
        }
        /// <summary>
        /// При true не все рядом стоящие термы образуют биграмму
        /// </summary>
        [Category("Загрузка")]
        [DisplayName("Морфконтроль биграмм")]
        [Description("При true не все рядом стоящие термы образуют биграмму")]
        [DefaultValue(false)]
        public bool BigrammMorphcontrol
        {
            // When pushed to cfg.Loading.BigramTyp, true becomes BigramManageType.MorphControl and
            // false becomes Any. Reading back from cfg treats any value other than MorphControl as
            // false.
            get { return m_BigrammMorphcontrol; }
            set
            {
                m_BigrammMorphcontrol = value;
            }
        }
        /// <summary>
        /// При true используется новый алгоритм вычисления коэффициентов при классификации
        /// </summary>
        [Category("Поиск")]
        [DisplayName("Новый алгоритм")]
        [Description("При true используется новый алгоритм вычисления коэффициентов при классификации")]
        [DefaultValue(false)]
        public bool AlgoClass { get; set; }
        /// <summary>
        /// Term–class weight, mirrored to cfg.Search.CoefTP. Save rounds it to four decimals, so
        /// 0.123456 is stored as 0.1235.
        /// </summary>
        [Category("Поиск")]
        [DisplayName("Коэффициент Терм-Класс")]
        [DefaultValue(0.4F)]
        public float CoefTP
        {
            get { return m_CoefTP; }
            set
            {
                m_CoefTP = value;
            }
        }
        /// <summary>
        /// Bigram–class weight, mirrored to cfg.Search.CoefBP, with the same four-decimal rounding
        /// on save.
        /// </summary>
        [Category("Поиск")]
        [DisplayName("Коэффициент Биграмма-Класс")]
        [DefaultValue(1F)]
        public float CoefBP
        {
            get { return m_CoefBP; }
            set
            {
                m_CoefBP = value;
            }
        }
        /// <summary>
        /// Если ранг второй рубрики больше, чем указанный процент от ранга первой рубрики, то классификация неуверенная (на ручную обработку)
        /// </summary>
        [Category("Поиск")]
        [DisplayName("Процент опережения 1-й рубрики")]
        [Description("Если ранг второй рубрики больше, чем указанный процент от ранга первой рубрики, то классификация неуверенная (на ручную обработку)")]
        [DefaultValue(0)]
        public float PercentFirstSecond
        {
            // Kept only in this object and the file, and rounded to four decimals on save.
            get { return m_PercentFirstSecond; }
            set
            {
                m_PercentFirstSecond = value;
            }
        }
        /// <summary>
        /// Если разница (абсолютн. знач.) между рангами первой и второй рубрик меньше этого порога, то классификация неуверенная (на ручную обработку) 
        /// </summary>
        [Category("Поиск")]
        [DisplayName("Зазор между 1 и 2-й рангами")]
        [DefaultValue(0)]
        [Description("Если разница (абсолютн. знач.) между рангами первой и второй рубрик меньше этого порога, то классификация неуверенная (на ручную обработку) ")]
        public float DeltaFirstSecond
        {
            get { return m_DeltaFirstSecond; }
            set
            {
                m_DeltaFirstSecond = value;
            }
        }
        /// <summary>
        /// Сохранить
        /// </summary>
        public void Save()
        {
            XmlWriterSettings setts = new XmlWriterSettings();
            setts.Indent = true;
            setts.IndentChars = " ";
            setts.Encoding = Encoding.UTF8;
            // FileMode.Create truncates any existing file, so the file holds only the current
            // state. The writer is closed inside the using block, which flushes its output before
            // the stream is disposed.
            using (FileStream stream = new FileStream(m_FileName, FileMode.Create, FileAccess.Write))
            {
                XmlWriter writer = XmlWriter.Create(stream, setts);
                writer.WriteStartDocument();
                writer.WriteStartElement("ClassConfig");
                // The version attribute is written, but the constructor never reads it.
                writer.WriteAttributeString("version", EngineService.Version.ToString());
                writer.WriteElementString("UseKeywordsAsTerms", UseKeywordsAsTerms ? "true" : "false");
                writer.WriteElementString("IgnoreNondictionaryWords", IgnoreNondictionaryWords ? "true" : "false");
                writer.WriteElementString("IgnorePropernames", IgnorePropernames ? "true" : "false");
                // Integer limits are omitted when zero or below, and the loader then leaves them
                // at zero.
                if (MaxTextLength > 0)
                    writer.WriteElementString("MaxTextLength", MaxTextLength.ToString());
                if (SecIndexCoef > 0)
                    writer.WriteElementString("SecIndexCoef", SecIndexCoef.ToString());
                writer.WriteElementString("SignNotZero", SignNotZero ? "true" : "false");
                writer.WriteElementString("AlgoClass", AlgoClass ? "true" : "false");
                writer.WriteElementString("UseDerivates", UseDerivates ? "true" : "false");
                writer.WriteElementString("BigrammControl", BigrammMorphcontrol ? "true" : "false");
                // Floats are rounded with Math.Round(…, 4) and formatted with OutDouble; the
                // loader reads them back with MiscHelper.TryParseFloat.
                writer.WriteElementString("CoefTP", Math.Round(CoefTP, 4).OutDouble());
                writer.WriteElementString("CoefBP", Math.Round(CoefBP, 4).OutDouble());
                writer.WriteElementString("PercentFirstSecond", Math.Round(PercentFirstSecond, 4).OutDouble());
                writer.WriteElementString("DeltaFirstSecond", Math.Round(DeltaFirstSecond, 4).OutDouble());
                if (!string.IsNullOrEmpty(m_SpecTermsList))
                    writer.WriteElementString("SpecTerms", m_SpecTermsList.CorrectXmlValue());
                // Correction writes its own element named Correction, which the loader hands back
                // to Correction.Load.
                Correction.Save(writer, "Correction");
                // Only thresholds above zero are saved, so a rubric set to 0 or below drops out of
                // the file and is absent from the dictionary after the next load.
                foreach (var kp in RubMinTp)
                {
                    if (kp.Value > 0)
                    {
                        writer.WriteStartElement("MinTp");
                        writer.WriteAttributeString("rubric", kp.Key);
                        writer.WriteAttributeString("val", kp.Value.OutDouble());
                        writer.WriteEndElement();
                    }
                }
                foreach (var kp in RubMinBp)
                {
                    if (kp.Value > 0)
                    {
                        writer.WriteStartElement("MinBp");
                        writer.WriteAttributeString("rubric", kp.Key);
                        writer.WriteAttributeString("val", kp.Value.OutDouble());
                        writer.WriteEndElement();
                    }
                }
                foreach (var kp in RubLev)
                {
                    if (kp.Value > 0)
                    {
                        writer.WriteStartElement("Lev");
                        writer.WriteAttributeString("rubric", kp.Key);
                        writer.WriteAttributeString("val", kp.Value.OutDouble());
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Close();
            }
            {
                // After the file is written, the same values go into the engine's live config; if
                // writing throws, this step is skipped. MaxTextLength, SecIndexCoef, the margins
                // and the per-rubric thresholds are not part of this push.
                ITS.EngineConfig cfg = m_Engine.m_Engine.Config;
                cfg.Loading.UseKeywordsAsTerms = UseKeywordsAsTerms;
                cfg.Loading.IgnoreNondictionaryWords = IgnoreNondictionaryWords;
                cfg.Loading.IgnoreProperNames = IgnorePropernames;
                cfg.Loading.NonzeroSignificAlgorithm = SignNotZero;
                cfg.Loading.UserTerms = SpecTermsList;
                cfg.Loading.UseDerivateNormalization = UseDerivates;
                cfg.Loading.BigramTyp = BigrammMorphcontrol ? ITS.LoadConfig.BigramManageType.MorphControl : ITS.LoadConfig.BigramManageType.Any;
                cfg.Search.AlgoClass=AlgoClass;
                cfg.Search.CoefBP=CoefBP;
                cfg.Search.CoefTP=CoefTP;
                cfg.Search.Correction=Correction;

            }
        }

    }
}
