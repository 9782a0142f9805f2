using System;
using System.Collections.Generic;
using Dratalix.Morph;

namespace Dratalix.Ner.Metadata
{
    /// <summary>
    /// Описание типа сущности в модели данных
    /// </summary>
    public class ReferentClass
    {
        string m_Name;
        List<Feature> m_Features = new List<Feature>();

        public ReferentClass() { }

        /// <summary>
        /// Строковый идентификатор типа
        /// </summary>
        public virtual string Name { get { return m_Name; } }
        /// <summary>
        /// Название типа
        /// </summary>
        public virtual string Caption { get { return m_Name; } }
        /// <summary>
        /// Не показывать в графе
        /// </summary>
        public virtual bool HideInGraph { get { return false; } }

        /// <summary>
        /// Атрибуты
        /// </summary>
        public List<Feature> Features { get { return m_Features; } }

        /// <summary>
        /// Добавить атрибут
        /// </summary>
        public Feature AddFeature(string attrName, string attrCaption, int lowBound = 0, int upBound = 0)
        {
            Feature res = new Feature() { Name = attrName, Caption = attrCaption, LowerBound = lowBound, UpperBound = upBound };
            m_Features.Add(res);
            return res;
        }

        /// <summary>
        /// Найти атрибут по имени
        /// </summary>
        public Feature FindFeature(string name)
        {
            return m_Features.Find(f => f.Name == name);
        }

        /// <summary>
        /// Идентификатор картинки для сущности
        /// </summary>
        public virtual string GetImageId(Referent obj = null)
        {
            return null;
        }

        static Dictionary<string, ReferentClass> m_Defaults = new Dictionary<string, ReferentClass>();

        /// <summary>
        /// Описание по умолчанию для типа, у которого нет своего
        /// </summary>
        internal static ReferentClass GetDefault(string typeName)
        {
            lock (m_Defaults)
            {
                ReferentClass res;
                if (!m_Defaults.TryGetValue(typeName ?? "", out res))
                    m_Defaults.Add(typeName ?? "", res = new ReferentClass() { m_Name = typeName });
                return res;
            }
        }

        public override string ToString()
        {
            return this.Caption ?? this.Name;
        }
    }

    /// <summary>
    /// Атрибут типа сущности
    /// </summary>
    public class Feature
    {
        public string Name { get; set; }
        public string Caption { get; set; }
        public int LowerBound { get; set; }
        public int UpperBound { get; set; }
        /// <summary>
        /// Значение атрибута - родитель в графе
        /// </summary>
        public bool ShowAsParent { get; set; }
        /// <summary>
        /// Атрибут не выводится
        /// </summary>
        public bool Hidden { get; set; }

        List<string> m_InnerValues = new List<string>();
        List<string[]> m_OuterValues = new List<string[]>();

        /// <summary>
        /// Добавить значение: внутреннее и внешние (русское, украинское, английское)
        /// </summary>
        public void AddValue(string intVal, string extVal, string extValUa = null, string extValEn = null)
        {
            m_InnerValues.Add(intVal);
            m_OuterValues.Add(new string[] { extVal, extValUa, extValEn });
        }

        /// <summary>
        /// Перевести внутреннее значение во внешнее на языке lang
        /// </summary>
        public string ConvertInnerValueToOuterValue(string innerValue, MorphLang lang = null)
        {
            int i = m_InnerValues.FindIndex(v => string.Equals(v, innerValue, StringComparison.OrdinalIgnoreCase));
            if (i < 0)
                return innerValue;
            string[] ext = m_OuterValues[i];
            if (lang != null && lang.IsUa && ext[1] != null)
                return ext[1];
            if (lang != null && lang.IsEn && ext[2] != null)
                return ext[2];
            return ext[0] ?? innerValue;
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", this.Name, this.Caption);
        }
    }
}
