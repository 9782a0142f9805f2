/*
 * Models an extracted entity as a type name plus an ordered list of named slots, whose values are
 * strings or nested entities, together with its sorted occurrences in text. AddSlot and FindSlot
 * keep slot values unique. FindSlot and CanBeEquals together decide equality: strings match
 * ignoring case, and nested entities match when their slots match in both directions. MergeSlots
 * folds one entity into another through AddSlot and AddOccurence. Serialize writes a nested
 * referent/slot XML tree, which the internal Deserialize reads back through a factory keyed by
 * type name. Slot formats its value using the attribute description taken from the owner's class.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Dratalix.Morph;
using Dratalix.Ner.Core;
using Dratalix.Ner.Metadata;

namespace Dratalix.Ner
{
    /// <summary>
    /// Сущность, полученная в ходе анализа: тип и набор атрибутов (слотов)
    /// </summary>
    public class Referent
    {
        /// <summary>
        /// Only stores the type name. InstanceOf is resolved later, on first read.
        /// </summary>
        public Referent(string typ)
        {
            this.TypeName = typ;
        }

        /// <summary>
        /// Имя типа (= InstanceOf.Name)
        /// </summary>
        public string TypeName { get; private set; }

        ReferentClass m_InstanceOf;
        /// <summary>
        /// Ссылка на описание из модели данных
        /// </summary>
        public virtual ReferentClass InstanceOf
        {
            // The class from GetDefault is cached on first read. If GetDefault returns null, the
            // lookup runs again on every read. The setter overrides it.
            get { return m_InstanceOf ?? (m_InstanceOf = ReferentClass.GetDefault(this.TypeName)); }
            set { m_InstanceOf = value; }
        }

        /// <summary>
        /// Slots stay in insertion order. FindSlot, GetValue and the short form of ToStringEx all
        /// take the first match in this order.
        /// </summary>
        List<Slot> m_Slots = new List<Slot>();
        /// <summary>
        /// Значения атрибутов
        /// </summary>
        public List<Slot> Slots { get { return m_Slots; } }

        /// <summary>
        /// AddOccurence keeps this list sorted by BeginChar.
        /// </summary>
        List<TextAnnotation> m_Occurrence = new List<TextAnnotation>();
        /// <summary>
        /// Вхождения в текст
        /// </summary>
        public List<TextAnnotation> Occurrence { get { return m_Occurrence; } }

        /// <summary>
        /// Внешние сущности онтологии, с которыми отождествлена эта
        /// </summary>
        public List<ExtOntologyItem> OntologyItems { get; set; }
        /// <summary>
        /// Для внутреннего использования
        /// </summary>
        public object Tag { get; set; }
        /// <summary>
        /// Родительская сущность (например, для подразделения - организация)
        /// </summary>
        public virtual Referent ParentReferent { get { return null; } }
        /// <summary>
        /// Обобщающая сущность
        /// </summary>
        public Referent GeneralReferent { get; set; }

        /// <summary>
        /// Добавить значение атрибута
        /// </summary>
        /// <param name="attrName">имя атрибута</param>
        /// <param name="attrValue">значение</param>
        /// <param name="clearOldValue">удалить прежние значения этого атрибута</param>
        /// <param name="statCount">статистика</param>
        public Slot AddSlot(string attrName, object attrValue, bool clearOldValue, int statCount = 0)
        {
            // The old values are removed even when attrValue is null, so AddSlot(name, null, true)
            // deletes the attribute and returns null.
            if (clearOldValue)
                m_Slots.RemoveAll(s => s.TypeName == attrName);
            if (attrValue == null)
                return null;
            // Referent values match here only through Equals, while strings still match ignoring
            // case. A match only raises Count. For example, a slot "abc" with Count 1 plus
            // AddSlot(same name, "ABC", false, 2) keeps the value "abc" with Count 3.
            Slot res = this.FindSlot(attrName, attrValue, false);
            if (res != null)
            {
                res.Count += statCount;
                return res;
            }
            res = new Slot() { Owner = this, TypeName = attrName, Value = attrValue, Count = statCount };
            m_Slots.Add(res);
            return res;
        }

        /// <summary>
        /// Найти слот (attrValue = null - первый с таким именем)
        /// </summary>
        public Slot FindSlot(string attrName, object attrValue = null, bool useCanBeEqualsForReferents = true)
        {
            foreach (Slot s in m_Slots)
            {
                // A null attrName matches slots of any name.
                if (attrName != null && s.TypeName != attrName)
                    continue;
                // A null attrValue returns the first slot with the name. Equals also covers the
                // same instance and equal boxed values.
                if (attrValue == null || object.Equals(s.Value, attrValue))
                    return s;
                // CanBeEquals calls FindSlot on nested entities, so this comparison recurses
                // through the slot tree.
                if (useCanBeEqualsForReferents && (s.Value is Referent) && (attrValue is Referent)
                    && (s.Value as Referent).CanBeEquals(attrValue as Referent, ReferentsEqualType.WithinOneText))
                    return s;
                // Strings compare ordinally, ignoring case.
                if ((s.Value is string) && (attrValue is string) && string.Equals(s.Value as string, attrValue as string, StringComparison.OrdinalIgnoreCase))
                    return s;
            }
            return null;
        }

        /// <summary>
        /// Первое значение атрибута
        /// </summary>
        public object GetValue(string attrName)
        {
            Slot s = this.FindSlot(attrName);
            return s == null ? null : s.Value;
        }

        /// <summary>
        /// Первое значение атрибута строкой
        /// </summary>
        public string GetStringValue(string attrName)
        {
            // For a referent value, ToString gives its full ToStringEx form.
            object v = this.GetValue(attrName);
            return v == null ? null : v.ToString();
        }

        /// <summary>
        /// Все строковые значения атрибута
        /// </summary>
        public List<string> GetStringValues(string attrName)
        {
            // Returns an empty list, never null. Null values are skipped, and nested entities are
            // added through their ToString.
            List<string> res = new List<string>();
            foreach (Slot s in m_Slots)
                if (s.TypeName == attrName && s.Value != null)
                    res.Add(s.Value.ToString());
            return res;
        }

        /// <summary>
        /// Добавить вхождение (перекрывающиеся объединяются)
        /// </summary>
        public void AddOccurence(TextAnnotation anno)
        {
            if (anno == null)
                return;
            foreach (TextAnnotation a in m_Occurrence)
            {
                // Occurrences overlap when they share the same source object and their inclusive
                // ranges meet. For example, an existing 10..20 and a new 18..25 become 10..25.
                // 10..20 and 21..30 stay separate. On a merge the passed annotation is discarded
                // and its OccurenceOf is left unchanged.
                if (a.Sofa == anno.Sofa && a.BeginChar <= anno.EndChar && anno.BeginChar <= a.EndChar)
                {
                    a.BeginChar = Math.Min(a.BeginChar, anno.BeginChar);
                    a.EndChar = Math.Max(a.EndChar, anno.EndChar);
                    return;
                }
            }
            // The owner is set only on annotations that are actually stored.
            anno.OccurenceOf = this;
            int i;
            // The insertion point is before the first entry that starts later, so entries with
            // equal starts keep their order. The source object is not part of the sort.
            for (i = 0; i < m_Occurrence.Count; i++)
                if (anno.BeginChar < m_Occurrence[i].BeginChar)
                    break;
            m_Occurrence.Insert(i, anno);
        }

        /// <summary>
        /// Добавить вхождение по метатокену
        /// </summary>
        public void AddOccurenceOfRefTok(ReferentToken rt)
        {
            // The range runs from the begin token's first character to the end token's last, and
            // the source comes from the begin token's kit.
            this.AddOccurence(new TextAnnotation(rt.BeginToken, rt.EndToken, this));
        }

        /// <summary>
        /// Строковое представление
        /// </summary>
        /// <param name="shortVariant">сокращённый вариант</param>
        /// <param name="lang">язык</param>
        /// <param name="lev">уровень вложенности (ограничивает рекурсию)</param>
        public virtual string ToStringEx(bool shortVariant, MorphLang lang = null, int lev = 0)
        {
            StringBuilder res = new StringBuilder();
            foreach (Slot s in m_Slots)
            {
                // Internal "@" slots and null values are never printed.
                if (s.IsInternal || s.Value == null)
                    continue;
                // Nested entities are left out of the short form and below level 1. At level 0
                // they are printed in their own short form.
                if ((s.Value is Referent) && (shortVariant || lev > 1))
                    continue;
                string v = (s.Value is Referent) ? (s.Value as Referent).ToStringEx(true, lang, lev + 1) : s.ToStringEx(lang);
                if (res.Length > 0)
                    res.Append(", ");
                res.Append(v);
                // The short form stops after the first printable value. For example, slots
                // NAME="abc" and CITY=an entity give "abc" in short form, and "abc, " followed by
                // the city's short form in full.
                if (shortVariant)
                    break;
            }
            // Falls back to the type name when no slot was printed.
            return res.Length > 0 ? res.ToString() : this.TypeName;
        }

        public override string ToString()
        {
            return this.ToStringEx(false, MorphLang.Unknown, 0);
        }

        /// <summary>
        /// Строка для сортировки
        /// </summary>
        public virtual string ToSortString()
        {
            return this.ToString();
        }

        /// <summary>
        /// Идентификатор картинки (для ProcessorService.GetImageById)
        /// </summary>
        public string GetImageId()
        {
            // Null when the entity has no class description.
            return this.InstanceOf == null ? null : this.InstanceOf.GetImageId(this);
        }

        /// <summary>
        /// Проверка, что сущности могут обозначать одно и то же: совпадают тип и все атрибуты
        /// </summary>
        public virtual bool CanBeEquals(Referent obj, ReferentsEqualType typ = ReferentsEqualType.WithinOneText)
        {
            // Different type names never match. Otherwise, every non-internal slot of each entity
            // must be found in the other through FindSlot, which compares nested entities with
            // CanBeEquals. Counts are ignored. For example, {NAME=abc} and {NAME=ABC, @ID=1}
            // match.
            if (obj == null || obj.TypeName != this.TypeName)
                return false;
            if (obj == this)
                return true;
            foreach (Slot s in m_Slots)
                if (!s.IsInternal && obj.FindSlot(s.TypeName, s.Value, true) == null)
                    return false;
            foreach (Slot s in obj.Slots)
                if (!s.IsInternal && this.FindSlot(s.TypeName, s.Value, true) == null)
                    return false;
            return true;
        }

        /// <summary>
        /// Перенести атрибуты и вхождения другой сущности в эту
        /// </summary>
        public virtual void MergeSlots(Referent obj, bool mergeStatistic = true)
        {
            // Merging with null or with itself does nothing.
            if (obj == null || obj == this)
                return;
            // Goes through AddSlot, so values already present only add their count, and nothing
            // when mergeStatistic is false.
            foreach (Slot s in obj.Slots)
                this.AddSlot(s.TypeName, s.Value, false, mergeStatistic ? s.Count : 0);
            // Copies are made, so obj's annotations keep their owner. Overlaps merge through
            // AddOccurence.
            foreach (TextAnnotation a in obj.Occurrence)
                this.AddOccurence(new TextAnnotation(null, null, this) { Sofa = a.Sofa, BeginChar = a.BeginChar, EndChar = a.EndChar });
        }

        /// <summary>
        /// Сериализация в XML
        /// </summary>
        public string Serialize()
        {
            // The XML declaration is left out, so the string is a single element that
            // DeserializeReferent can load.
            StringBuilder res = new StringBuilder();
            using (XmlWriter xml = XmlWriter.Create(res, new XmlWriterSettings() { OmitXmlDeclaration = true }))
                this.Serialize(xml, 0);
            return res.ToString();
        }

        void Serialize(XmlWriter xml, int lev)
        {
            // Format: a referent element with a typ attribute, holding slot elements with name, an
            // optional count, and either a value attribute or a nested referent element.
            xml.WriteStartElement("referent");
            xml.WriteAttributeString("typ", this.TypeName);
            foreach (Slot s in m_Slots)
            {
                if (s.Value == null)
                    continue;
                xml.WriteStartElement("slot");
                xml.WriteAttributeString("name", s.TypeName);
                // Count is written only when positive. On reading, a missing count gives 0.
                if (s.Count > 0)
                    xml.WriteAttributeString("count", s.Count.ToString());
                if (s.Value is Referent)
                {
                    // Past depth 10 the slot element is written empty, which also ends chains of
                    // entities that refer back to each other. On reading, such a slot gets a null
                    // value.
                    if (lev < 10)
                        (s.Value as Referent).Serialize(xml, lev + 1);
                }
                else
                    xml.WriteAttributeString("value", s.Value.ToString());
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
        }

        /// <summary>
        /// Восстановление из XML (атрибуты-сущности создаются фабрикой)
        /// </summary>
        internal static Referent Deserialize(XmlNode node, Func<string, Referent> factory)
        {
            // A node without a typ attribute gives null, and so does a null node, such as the
            // missing child of an empty slot.
            if (node == null || node.Attributes["typ"] == null)
                return null;
            string typ = node.Attributes["typ"].Value;
            // If the factory returns null, a plain Referent of that type is created.
            Referent res = factory(typ) ?? new Referent(typ);
            foreach (XmlNode x in node.ChildNodes)
            {
                // Child nodes other than named slot elements are skipped.
                if (x.Name != "slot" || x.Attributes["name"] == null)
                    continue;
                // A value attribute comes back as a string, whatever type was written. Otherwise
                // the first child is read as a nested referent.
                object val = x.Attributes["value"] == null ? Deserialize(x.FirstChild, factory) : (object)x.Attributes["value"].Value;
                int cou = 0;
                // A missing or non-numeric count leaves 0.
                if (x.Attributes["count"] != null)
                    int.TryParse(x.Attributes["count"].Value, out cou);
                // Slots are added directly, not through AddSlot, so repeated values in the XML
                // stay as separate slots.
                res.m_Slots.Add(new Slot() { Owner = res, TypeName = x.Attributes["name"].Value, Value = val, Count = cou });
            }
            return res;
        }
    }

    /// <summary>
    /// Значение атрибута сущности
    /// </summary>
    public class Slot
    {
        /// <summary>
        /// Сущность-владелец
        /// </summary>
        public Referent Owner { get; set; }
        /// <summary>
        /// Имя атрибута
        /// </summary>
        public string TypeName { get; set; }
        /// <summary>
        /// Значение (строка или Referent)
        /// </summary>
        public object Value { get; set; }
        /// <summary>
        /// Статистика
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Created on first access to Occurrence.
        /// </summary>
        List<TextAnnotation> m_Occurrence;
        /// <summary>
        /// Вхождения значения в текст
        /// </summary>
        public List<TextAnnotation> Occurrence { get { return m_Occurrence ?? (m_Occurrence = new List<TextAnnotation>()); } }

        /// <summary>
        /// Служебный атрибут (имя начинается с @)
        /// </summary>
        public bool IsInternal { get { return this.TypeName != null && this.TypeName.StartsWith("@", StringComparison.Ordinal); } }

        /// <summary>
        /// Описание атрибута из модели данных
        /// </summary>
        public Feature DefiningFeature
        {
            // Null when the slot has no owner or the owner has no class. Otherwise it is the
            // class's feature with this attribute name.
            get { return this.Owner == null || this.Owner.InstanceOf == null ? null : this.Owner.InstanceOf.FindFeature(this.TypeName); }
        }

        /// <summary>
        /// Значение для вывода (внутренние значения переводятся во внешние)
        /// </summary>
        public string ToStringEx(MorphLang lang = null)
        {
            // Nested entities print in their full form. Strings pass through the feature's
            // conversion, and the raw value is kept when that conversion returns null.
            if (this.Value == null)
                return null;
            if (this.Value is Referent)
                return (this.Value as Referent).ToStringEx(false, lang, 0);
            string s = this.Value.ToString();
            Feature f = this.DefiningFeature;
            if (f != null)
                s = f.ConvertInnerValueToOuterValue(s, lang) ?? s;
            return s;
        }

        public override string ToString()
        {
            Feature f = this.DefiningFeature;
            // Uses the feature caption when there is one, otherwise the attribute name, for
            // example "NAME: abc".
            return string.Format("{0}: {1}", f == null || f.Caption == null ? this.TypeName : f.Caption, this.ToStringEx(MorphLang.Unknown));
        }
    }

    /// <summary>
    /// Вхождение сущности в текст
    /// </summary>
    public class TextAnnotation
    {
        public TextAnnotation(Token begin, Token end, Referent r)
        {
            // Null tokens leave that bound at 0. The source is taken only from the begin token's
            // kit.
            if (begin != null)
            {
                this.BeginChar = begin.BeginChar;
                if (begin.Kit != null)
                    this.Sofa = begin.Kit.Sofa;
            }
            if (end != null)
                this.EndChar = end.EndChar;
            this.OccurenceOf = r;
        }

        public SourceOfAnalysis Sofa { get; set; }
        public int BeginChar { get; set; }
        /// <summary>
        /// Inclusive: GetText takes EndChar - BeginChar + 1 characters.
        /// </summary>
        public int EndChar { get; set; }
        /// <summary>
        /// Сущность, которой принадлежит вхождение
        /// </summary>
        public Referent OccurenceOf { get; set; }
        /// <summary>
        /// Вхождение существенно для сущности
        /// </summary>
        public bool EssentialForOccurence { get; set; }

        /// <summary>
        /// Текст фрагмента
        /// </summary>
        public string GetText()
        {
            // Any bound outside the text, or a reversed range, gives null. For example, 4..6 gives
            // Substring(4, 3).
            if (this.Sofa == null || this.Sofa.Text == null || this.BeginChar < 0 || this.EndChar >= this.Sofa.Text.Length || this.EndChar < this.BeginChar)
                return null;
            return this.Sofa.Text.Substring(this.BeginChar, this.EndChar - this.BeginChar + 1);
        }

        public override string ToString()
        {
            // For example, "4:6 xyz".
            return string.Format("{0}:{1} {2}", this.BeginChar, this.EndChar, this.GetText());
        }
    }
}
