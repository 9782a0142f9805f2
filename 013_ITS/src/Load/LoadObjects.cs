/*
 * Defines the records taken in as source data: calls between two parties, departments,
 * communications carrying texts and named attributes, and posts that link a person to a
 * department. Each type names its root tag in XML_NAME, which DataArchive.CreateObject matches to
 * choose the type. Each writes itself with Serialize, reads back with Deserialize, and reports
 * through GetDatFileName a name made of a prefix and a yyyyMMdd date. Deserialize reads child
 * elements one at a time and ignores names it does not know. Several types accept extra tag names
 * that Serialize never writes, so a read followed by a write stores those values under Serialize's
 * names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ITS.Internal;
using Dratalix.Util;

namespace ITS.Load
{
    /// <summary>
    /// Загруженный объект "посланность информации"
    /// </summary>
    public class CallLoad : ILoadObject
    {
        /// <summary>
        /// Тэг
        /// </summary>
        public static string XML_NAME = "call";
        /// <summary>
        /// Персона отправитель
        /// </summary>
        public string From;
        /// <summary>
        /// Персона получатель
        /// </summary>
        public string To;
        /// <summary>
        /// Дата
        /// </summary>
        public DateTime Date;
        /// <summary>
        /// Длительность посланности
        /// </summary>
        public int Duration;

        /// <summary>
        /// Конвертация в строку
        /// </summary>
        /// <returns>Строка</returns>
        public override string ToString()
        {
            // Prints From, To, Date and Duration as they are; a null party appears as an empty
            // string.
            return string.Format("{0} -> {1} ({2}, {3})", From, To, Date, Duration);
        }

        /// <summary>
        /// Получить имя файла на основе даты 
        /// </summary>
        /// <returns>Имя файла</returns>
        public string GetDatFileName()
        {
            // Uses the call's own Date, padded to four, two and two digits, so the name is "call_"
            // followed by eight digits.
            return string.Format("call_{0}{1}{2}", Date.Year.ToString("D04"), Date.Month.ToString("D02"), Date.Day.ToString("D02"));
        }

        /// <summary>
        /// Сериализация в Xml документ
        /// </summary>
        /// <param name="xml">Xml документ</param>
        public void Serialize(System.Xml.XmlWriter xml)
        {
            xml.WriteStartElement(CallLoad.XML_NAME);
            // From and To are written only when not null. Date and dur are always written, so a
            // default DateTime and a zero duration still appear in the output.
            if (this.From != null)
                xml.WriteElementString("from", this.From);
            if (this.To != null)
                xml.WriteElementString("to", this.To);
            xml.WriteElementString("date", UtilsHelper.DateToString(Date));
            xml.WriteElementString("dur", Duration.ToString());
            xml.WriteEndElement();
        }
        /// <summary>
        /// Десериализация из Xml представия
        /// </summary>
        /// <param name="xml">Xml объект</param>
        public void Deserialize(System.Xml.XmlNode xml)
        {
            // A date or dur that fails to parse leaves the field as it was. Among repeated
            // elements, the last parsable one wins.
            foreach (System.Xml.XmlNode xa in xml.ChildNodes)
            {
                if (xa.Name == "from")
                    this.From = xa.InnerText;
                else if (xa.Name == "to")
                    this.To = xa.InnerText;
                else if (xa.Name == "date")
                {
                    DateTime? dat = UtilsHelper.StringToDate(xa.InnerText);
                    if (dat != null)
                        this.Date = dat.Value;
                }
                else if (xa.Name == "dur")
                {
                    int dur;
                    if (int.TryParse(xa.InnerText, out dur))
                        this.Duration = dur;
                }
            }
        }
    }

    /// <summary>
    /// Загруженный объект "подразделение"
    /// </summary>
    public class DepartmentLoad : DepartmentBase, ILoadObject
    {
        /// <summary>
        /// Имена внешних идентификаторов
        /// </summary>
        public List<string> ParentIdentities = new List<string>();
        /// <summary>
        /// Тэг объекта
        /// </summary>
        public static string XML_NAME = "department";

        /// <summary>
        /// Конвертация в строку
        /// </summary>
        /// <returns>Строка</returns>
        public override string ToString()
        {
            return base.ToString();
        }

        /// <summary>
        /// Получить имя файла
        /// </summary>
        /// <returns>Имя файла</returns>
        public string GetDatFileName()
        {
            // Staff file names take the current day rather than anything stored in the object, so
            // the same department gets a different name on another day.
            return string.Format("{0}_{1}", "staff", DataArchive.ToStringDate(DateTime.Now));
        }
        /// <summary>
        /// Сериализовать в Xml
        /// </summary>
        /// <param name="xml">Xml документ</param>
        public void Serialize(System.Xml.XmlWriter xml)
        {
            xml.WriteStartElement(DepartmentLoad.XML_NAME);
            // Name is always written. ExternIdentities and ParentIdentities each produce one
            // element per entry, in list order.
            xml.WriteElementString("name", this.Name);
            foreach (string e in this.ExternIdentities)
                xml.WriteElementString("extid", e);
            foreach (string e in this.ParentIdentities)
                xml.WriteElementString("parextid", e);
            xml.WriteEndElement();
        }
        /// <summary>
        /// Десериализовать из Xml
        /// </summary>
        /// <param name="xml">Xml документ</param>
        public void Deserialize(System.Xml.XmlNode xml)
        {
            foreach (System.Xml.XmlNode xa in xml.ChildNodes)
            {
                // Three tag names feed ExternIdentities and three others feed ParentIdentities.
                // Entries are appended, so repeats are kept, and Serialize writes them back only
                // as extid and parextid.
                if (xa.Name == "name")
                    this.Name = xa.InnerText;
                else if (xa.Name == "sourceid" || xa.Name == "notesid" || xa.Name == "extid")
                    this.ExternIdentities.Add(xa.InnerText);
                else if (xa.Name == "parentnotesid" || xa.Name == "parentsourceid" || xa.Name == "parextid")
                    this.ParentIdentities.Add(xa.InnerText);
            }
        }

    }

    /// <summary>
    /// Загруженный объект "коммуникация"
    /// </summary>
    public class CommunicationLoad : ILoadObject
    {
        /// <summary>
        /// Доп. атрибуты коммуникации
        /// </summary>
        public class CommunicationAttrs
        {
            /// <summary>
            /// Имя атрибута
            /// </summary>
            public string Name;
            /// <summary>
            /// Значение
            /// </summary>
            public string Value;
            /// <summary>
            /// Конвертация в строку
            /// </summary>
            /// <returns>Строка</returns>
            public override string ToString()
            {
                return string.Format("{0}: {1}", this.Name, this.Value);
            }
        }
        /// <summary>
        /// Тэг объекта
        /// </summary>
        public static string XML_NAME = "communication";
        /// <summary>
        /// Персона отправитель
        /// </summary>
        public string From;
        /// <summary>
        /// Персона получатель
        /// </summary>
        public string To;
        /// <summary>
        /// Дата 
        /// </summary>
        public DateTime? Date;
        /// <summary>
        /// Тексты
        /// </summary>
        public List<string> Texts = new List<string>();
        /// <summary>
        /// Атрибуты
        /// </summary>
        public List<CommunicationAttrs> Attrs = new List<CommunicationAttrs>();
        /// <summary>
        /// Добавить атрибут
        /// </summary>
        /// <param name="nam">Имя атрибута</param>
        /// <param name="val">Значение атрибута</param>
        /// <param name="clearOldVal">Если ли атрибут с таким именем, то заменить на новое значение</param>
        /// <returns>true - добавлен</returns>
        public bool AddAttr(string nam, string val, bool clearOldVal = false)
        {
            // A null or empty value is never stored. A pair with the same name and a value equal
            // apart from letter case is also refused; both cases return false.
            if (string.IsNullOrEmpty(val))
                return false;
            if (this.ContainsAttr(nam, val))
                return false;
            // With clearOldVal, the first attribute of that name takes the new value and nothing
            // is added. Otherwise, or when no attribute has that name, a new entry is appended, so
            // one name can hold several values. For example, with tag=A stored: AddAttr("tag","a")
            // returns false, AddAttr("tag","B") appends, and AddAttr("tag","C",true) turns A into
            // C.
            if (clearOldVal)
            {
                foreach (CommunicationAttrs a in this.Attrs)
                {
                    if (a.Name == nam)
                    {
                        a.Value = val;
                        return true;
                    }
                }
            }
            this.Attrs.Add(new CommunicationAttrs() { Name = nam, Value = val });
            return true;
        }
        /// <summary>
        /// Найти атрибут
        /// </summary>
        /// <param name="nam">Имя атрибута</param>
        /// <returns>Значение атрибуты (если найден)</returns>
        public string FindAttr(string nam) 
        {
            // The name must match exactly and the first match wins. Null means no attribute has
            // that name.
            foreach (CommunicationAttrs a in this.Attrs)
            {
                if (a.Name == nam)
                    return a.Value;
            }
            return null;
        }
        /// <summary>
        /// Атрибут присутствует
        /// </summary>
        /// <param name="nam">Имя атрибута</param>
        /// <param name="val">Значения атрибута</param>
        /// <returns>true/false</returns>
        public bool ContainsAttr(string nam, string val)
        {
            foreach (CommunicationAttrs a in this.Attrs)
            {
                // The name is compared case-sensitively but the value ignoring case, so
                // ContainsAttr("log", "TRUE") matches a stored "true".
                if (a.Name == nam && string.Compare(a.Value, val, true) == 0)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Конвертация в строку
        /// </summary>
        /// <returns>Строка</returns>
        public override string ToString()
        {
            // Each present part gets a leading space and the result is trimmed. Texts appear only
            // as their total length; for example, texts of 3 and 4 chars give "Text: 7 chars".
            StringBuilder sb = new StringBuilder();
            if (this.Date != null)
                sb.AppendFormat(" {0}", this.Date.Value);
            if (!string.IsNullOrEmpty(this.From))
                sb.AppendFormat(" {0}", this.From);
            if (!string.IsNullOrEmpty(this.To))
                sb.AppendFormat(" -> {0}", this.To);
            if(this.Texts.Count > 0)
            {
                int len = 0;
                foreach (string s in this.Texts)
                    len += s.Length;
                sb.AppendFormat(" Text: {0} chars", len);
            }
            return sb.ToString().Trim();
        }
        /// <summary>
        /// Получить имя файла 
        /// </summary>
        /// <returns>Имя файла</returns>
        public string GetDatFileName()
        {
            // A "log" attribute equal to "true" in any letter case sends the communication to a
            // "log_" file; all others go to "msg_". Without a Date, the current day is used.
            bool islog = this.ContainsAttr("log", "true");
            return string.Format("{0}_{1}", islog ? "log" : "msg", DataArchive.ToStringDate(this.Date == null ? DateTime.Now : this.Date.Value));
        }
        /// <summary>
        /// Сериализовать в Xml документ
        /// </summary>
        /// <param name="xml">Xml документ</param>
        public void Serialize(System.Xml.XmlWriter xml)
        {
            xml.WriteStartElement(CommunicationLoad.XML_NAME);
            // From, To and Date are left out when empty or missing. Attributes become "attr"
            // elements with name and val attributes, the form Deserialize reads back.
            if (!string.IsNullOrEmpty(this.From))
                xml.WriteElementString("from", this.From);
            if (!string.IsNullOrEmpty(this.To))
                xml.WriteElementString("to", this.To);
            if (this.Date != null)
                xml.WriteElementString("date", UtilsHelper.DateToString(Date.Value));
            foreach (CommunicationAttrs a in this.Attrs)
            {
                xml.WriteStartElement("attr");
                xml.WriteAttributeString("name", a.Name);
                xml.WriteAttributeString("val", a.Value);
                xml.WriteEndElement();
            }
            if (this.Texts != null)
            {
                foreach (string s in this.Texts)
                {
                    string s2 = s;
                    foreach (char ch in s)
                    {
                        if (ch < 0x20 && ch != '\n' && ch != '\r' && ch != '\t')
                        {
                            StringBuilder sb = new StringBuilder(s);
                            for (int i = 0; i < sb.Length; i++)
                            {
                                char ch1 = sb[i];
                                if (ch1 < 0x20 && ch1 != '\n' && ch1 != '\r' && ch1 != '\t')
                                    sb[i] = ' ';
                            }
                            s2 = sb.ToString();
                            break;
                        }
                    }
                    xml.WriteElementString("text", s2);
                }
            }
            xml.WriteEndElement();
        }
        /// <summary>
        /// Десериализовать из Xml документа
        /// </summary>
        /// <param name="xml">Xml документ</param>
        public void Deserialize(System.Xml.XmlNode xml)
        {
            // Element names here are compared ignoring case, unlike in the other load types.
            foreach (System.Xml.XmlNode xa in xml.ChildNodes)
            {
                if (string.Compare(xa.Name, "from", true) == 0)
                {
                    // Repeated from or to elements are joined with ';', so two "to" elements a and
                    // b give "a;b". An empty first value still starts the chain and gives ";b".
                    if (this.From == null)
                        this.From = xa.InnerText;
                    else
                        this.From = string.Format("{0};{1}", this.From, xa.InnerText);
                }
                else if (string.Compare(xa.Name, "to", true) == 0)
                {
                    if (this.To == null)
                        this.To = xa.InnerText;
                    else
                        this.To = string.Format("{0};{1}", this.To, xa.InnerText);
                }
                else if (string.Compare(xa.Name, "date", true) == 0)
                {
                    // The last parsable date wins; one that fails to parse leaves Date unchanged.
                    // Date stays null if none parses.
                    DateTime? dat = UtilsHelper.StringToDate(xa.InnerText);
                    if (dat != null)
                        this.Date = dat.Value;
                }
                else if (string.Compare(xa.Name, "attr", true) == 0)
                {
                    // An "attr" element that lacks the name or val attribute throws here, because
                    // the indexer then yields null. Entries are added directly, so AddAttr's
                    // empty-value and duplicate checks do not apply.
                    this.Attrs.Add(new CommunicationAttrs()
                    {
                        Name = xa.Attributes["name"].Value,
                        Value = xa.Attributes["val"].Value
                    });
                }
                else if (string.Compare(xa.Name, "attrs", true) == 0)
                {
                    // A second form nests "communicationattrs" elements under "attrs", each
                    // holding Name and Value child elements matched in any case. An entry missing
                    // either one is skipped.
                    foreach (System.Xml.XmlNode xa1 in xa.ChildNodes)
                    {
                        if (string.Compare(xa1.Name, "communicationattrs", true) == 0)
                        {
                            string nam = null;
                            string val = null;
                            foreach (System.Xml.XmlNode xa2 in xa1.ChildNodes)
                            {
                                if (string.Compare(xa2.Name, "Name", true) == 0)
                                    nam = xa2.InnerText;
                                else if (string.Compare(xa2.Name, "Value", true) == 0)
                                    val = xa2.InnerText;
                            }
                            if (nam != null && val != null)
                                this.Attrs.Add(new CommunicationAttrs() { Name = nam, Value = val });
                        }
                    }
                }
                else if (string.Compare(xa.Name, "text", true) == 0)
                {
                    // Empty texts are dropped, whether they come as single "text" elements or as
                    // children of "texts". Inside "texts", a child of any name is accepted.
                    if(!string.IsNullOrEmpty(xa.InnerText))
                        this.Texts.Add(xa.InnerText);
                }
                else if (string.Compare(xa.Name, "texts", true) == 0)
                {
                    foreach (System.Xml.XmlNode t in xa.ChildNodes)
                    {
                        if (!string.IsNullOrEmpty(t.InnerText))
                            this.Texts.Add(t.InnerText);
                    }
                }

            }
        }

    }
    /// <summary>
    /// Загруженный объект "идентификация персоны в подразделении"
    /// </summary>
    public class PersonPostLoad : ILoadObject
    {
        /// <summary>
        /// Тэг
        /// </summary>
        public static string XML_NAME = "post";
        /// <summary>
        /// Имена внешних идентификаторов для персоны
        /// </summary>
        public List<string> PersonIdentities = new List<string>();
        /// <summary>
        /// Имена внешних идентификаторов для подразделения
        /// </summary>
        public List<string> DepartmentIdentities = new List<string>();
        /// <summary>
        /// Название
        /// </summary>
        public string Name;

        /// <summary>
        /// Конвертация в строку
        /// </summary>
        /// <returns>Строка</returns>
        public override string ToString()
        {
            // Shows the name and only the first person identity and first department identity;
            // absent parts are left out.
            StringBuilder sb = new StringBuilder();
            if (this.Name != null)
                sb.AppendFormat("{0} ", this.Name);
            if (this.PersonIdentities.Count > 0)
                sb.AppendFormat("Person {0} ", this.PersonIdentities[0]);
            if (this.DepartmentIdentities.Count > 0)
                sb.AppendFormat("Department {0} ", this.DepartmentIdentities[0]);
            return sb.ToString().Trim();
        }
        /// <summary>
        /// Получить имя файла
        /// </summary>
        /// <returns>Имя файла</returns>
        public string GetDatFileName()
        {
            // As with departments, the file name depends only on the current day.
            return string.Format("{0}_{1}", "staff", DataArchive.ToStringDate(DateTime.Now));
        }
        /// <summary>
        /// Сериализовать в Xml
        /// </summary>
        /// <param name="xml">Xml документ</param>
        public void Serialize(System.Xml.XmlWriter xml)
        {
            xml.WriteStartElement(PersonPostLoad.XML_NAME);
            // Name is optional here. Each identity list is written in order as "person" and "dep"
            // elements.
            if (this.Name != null)
                xml.WriteElementString("name", this.Name);
            foreach (string e in this.PersonIdentities)
                xml.WriteElementString("person", e);
            foreach (string e in this.DepartmentIdentities)
                xml.WriteElementString("dep", e);
            xml.WriteEndElement();
        }
        /// <summary>
        /// Десериализовать из Xml
        /// </summary>
        /// <param name="xml">Xml документ</param>
        public void Deserialize(System.Xml.XmlNode xml)
        {
            foreach (System.Xml.XmlNode xa in xml.ChildNodes)
            {
                // Three tag names feed each identity list, appended in document order. Serialize
                // writes them back only as "person" and "dep".
                if (xa.Name == "name")
                    this.Name = xa.InnerText;
                else if (xa.Name == "sourceid" || xa.Name == "notesid" || xa.Name == "person")
                    this.PersonIdentities.Add(xa.InnerText);
                else if (xa.Name == "depsourceid" || xa.Name == "depnotesid" || xa.Name == "dep")
                    this.DepartmentIdentities.Add(xa.InnerText);
            }
        }

    }
}
