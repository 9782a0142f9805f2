using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Dratalix.Address
{
    /// <summary>
    /// Уровень объекта ГАР
    /// </summary>
    public enum GarLevel
    {
        Undefined,
        Region,
        MunicipalArea,
        District,
        Settlement,
        City,
        Village,
        Territory,
        Street,
        /// <summary>
        /// Земельный участок
        /// </summary>
        Estate,
        House,
        Room
    }

    /// <summary>
    /// Статус объекта ГАР (результат проверки качества или состояние объекта)
    /// </summary>
    public enum GarStatus
    {
        /// <summary>
        /// Замечаний нет
        /// </summary>
        Unknoun,
        Warn,
        Error,
        /// <summary>
        /// Есть двойник у того же родителя
        /// </summary>
        Ok2,
        /// <summary>
        /// Затоплен
        /// </summary>
        Submerged,
        /// <summary>
        /// Снесён
        /// </summary>
        Demolished
    }

    /// <summary>
    /// Параметры объекта ГАР
    /// </summary>
    public enum GarParam
    {
        Undefined,
        Aoguid
    }

    /// <summary>
    /// Атрибуты адресного объекта (регион, район, город, улица...)
    /// </summary>
    public class AreaAttributes
    {
        /// <summary>
        /// Наименования: [0] - текущее, далее - прежние
        /// </summary>
        public List<string> Names = new List<string>();
        /// <summary>
        /// Типы: [0] - текущий, далее - прежние
        /// </summary>
        public List<string> Types = new List<string>();
    }

    /// <summary>
    /// Атрибуты дома или участка
    /// </summary>
    public class HouseAttributes
    {
        public string Number;
        public string Typ;
    }

    /// <summary>
    /// Атрибуты помещения
    /// </summary>
    public class RoomAttributes
    {
        public string Number;
        public string Typ;
    }

    /// <summary>
    /// Статистика индекса ГАР
    /// </summary>
    public class GarStatistic
    {
        public int AreaCount;
        public int HouseCount;
        public int RoomCount;
    }

    /// <summary>
    /// Объект ГАР: адресный объект (a{n}), дом или участок (h{n}), помещение (r{n})
    /// </summary>
    public class GarObject
    {
        public string Id;
        public string Guid;
        /// <summary>
        /// Родители: [0] - основная иерархия, остальные - альтернативные
        /// </summary>
        public List<string> ParentIds = new List<string>();
        /// <summary>
        /// AreaAttributes, HouseAttributes или RoomAttributes
        /// </summary>
        public object Attrs;
        public int ChildrenCount;
        public GarLevel Level;
        public GarStatus Status { get; set; }
        public bool Expired;
        /// <summary>
        /// Код региона (только у регионов)
        /// </summary>
        public int RegionCode;

        public string GetParamValue(GarParam par)
        {
            return par == GarParam.Aoguid ? this.Guid : null;
        }

        /// <summary>
        /// Текущее наименование или номер
        /// </summary>
        public string Name
        {
            get
            {
                AreaAttributes aa = this.Attrs as AreaAttributes;
                if (aa != null)
                    return aa.Names.Count > 0 ? aa.Names[0] : "";
                if (this.Attrs is HouseAttributes)
                    return (this.Attrs as HouseAttributes).Number;
                return (this.Attrs as RoomAttributes)?.Number ?? "";
            }
        }

        /// <summary>
        /// Текущий тип ("ул.", "д.", "кв." ...)
        /// </summary>
        public string Typ
        {
            get
            {
                AreaAttributes aa = this.Attrs as AreaAttributes;
                if (aa != null)
                    return aa.Types.Count > 0 ? aa.Types[0] : null;
                if (this.Attrs is HouseAttributes)
                    return (this.Attrs as HouseAttributes).Typ;
                return (this.Attrs as RoomAttributes)?.Typ;
            }
        }

        public override string ToString()
        {
            string typ = this.Typ;
            return string.IsNullOrEmpty(typ) ? this.Name : string.Format("{0} {1}", typ, this.Name);
        }

        /// <summary>
        /// Полный путь от корня до объекта
        /// </summary>
        /// <param name="delim">разделитель элементов</param>
        /// <param name="forText">только текст адреса (без пометок о сносе и неактуальности)</param>
        /// <param name="ctx">адрес, по объектам которого выбирается родитель при нескольких родителях (может быть null)</param>
        public string GetFullPath(string delim, bool forText, TextAddress ctx)
        {
            List<string> path = new List<string>();
            for (GarObject o = this; o != null && path.Count < 20; o = AddressService.GetObject(o._selectParent(ctx)))
            {
                string str = o.ToString();
                if (!forText && o.Status == GarStatus.Demolished)
                    str += " [снесён]";
                if (!forText && o.Expired)
                    str += " [неакт.]";
                path.Insert(0, str);
            }
            return string.Join(delim, path.ToArray());
        }

        string _selectParent(TextAddress ctx)
        {
            if (this.ParentIds.Count == 0)
                return null;
            if (ctx != null && this.ParentIds.Count > 1)
            {
                foreach (AddrObject it in ctx.Items)
                    foreach (GarObject g in it.Gars)
                        if (this.ParentIds.Contains(g.Id))
                            return g.Id;
            }
            return this.ParentIds[0];
        }

        /// <summary>
        /// Вывести информацию об объекте
        /// </summary>
        /// <param name="full">с идентификаторами родителей и прежними наименованиями</param>
        public void OutInfo(StringBuilder sb, bool full)
        {
            sb.AppendFormat("{0}\n", this.ToString());
            AreaAttributes aa = this.Attrs as AreaAttributes;
            if (full && aa != null)
            {
                for (int i = 1; i < aa.Names.Count; i++)
                    sb.AppendFormat("Ранее: {0}\n", aa.Names[i]);
                for (int i = 1; i < aa.Types.Count; i++)
                    sb.AppendFormat("Ранее тип: {0}\n", aa.Types[i]);
            }
            sb.AppendFormat("Уровень: {0}\nGUID: {1}\nId: {2}\n", AddressHelper.GetGarLevelString(this.Level), this.Guid, this.Id);
            if (this.RegionCode > 0)
                sb.AppendFormat("Код региона: {0}\n", this.RegionCode);
            if (this.Status != GarStatus.Unknoun)
                sb.AppendFormat("Статус: {0}\n", this.Status);
            if (this.Expired)
                sb.Append("Неактуален\n");
            if (this.ChildrenCount > 0)
                sb.AppendFormat("Дочерних объектов: {0}\n", this.ChildrenCount);
            if (full && this.ParentIds.Count > 0)
                sb.AppendFormat("Родители: {0}\n", string.Join(", ", this.ParentIds.ToArray()));
        }

        /// <summary>
        /// Строка индекса: id, guid, уровень, родители, наименования, типы, статус, неактуальность, код региона
        /// (через табуляцию, списки через '|')
        /// </summary>
        internal string ToLine()
        {
            AreaAttributes aa = this.Attrs as AreaAttributes;
            return string.Join("\t", new string[] { this.Id, this.Guid, this.Level.ToString(), string.Join("|", this.ParentIds.ToArray()),
                aa != null ? string.Join("|", aa.Names.ToArray()) : this.Name, aa != null ? string.Join("|", aa.Types.ToArray()) : this.Typ,
                this.Status.ToString(), this.Expired ? "1" : "0", this.RegionCode.ToString() });
        }

        internal static GarObject FromLine(string line)
        {
            string[] cols = line.TrimEnd('\r').Split('\t');
            if (cols.Length < 8)
                return null;
            GarObject res = new GarObject() { Id = cols[0], Guid = cols[1] };
            res.Level = (GarLevel)Enum.Parse(typeof(GarLevel), cols[2]);
            if (cols[3].Length > 0)
                res.ParentIds.AddRange(cols[3].Split('|'));
            if (res.Id.StartsWith("a"))
            {
                AreaAttributes aa = new AreaAttributes();
                aa.Names.AddRange(cols[4].Split('|'));
                if (cols[5].Length > 0)
                    aa.Types.AddRange(cols[5].Split('|'));
                res.Attrs = aa;
            }
            else if (res.Id.StartsWith("h"))
                res.Attrs = new HouseAttributes() { Number = cols[4], Typ = cols[5] };
            else
                res.Attrs = new RoomAttributes() { Number = cols[4], Typ = cols[5] };
            res.Status = (GarStatus)Enum.Parse(typeof(GarStatus), cols[6]);
            res.Expired = cols[7] == "1";
            if (cols.Length > 8)
                int.TryParse(cols[8], out res.RegionCode);
            return res;
        }

        public void Serialize(XmlWriter xml)
        {
            xml.WriteStartElement("gar");
            xml.WriteAttributeString("ch", this.ChildrenCount.ToString());
            xml.WriteString(this.ToLine());
            xml.WriteEndElement();
        }

        public static GarObject Deserialize(XmlElement xml)
        {
            GarObject res = FromLine(xml.InnerText);
            if (res != null)
                int.TryParse(xml.GetAttribute("ch"), out res.ChildrenCount);
            return res;
        }
    }
}
