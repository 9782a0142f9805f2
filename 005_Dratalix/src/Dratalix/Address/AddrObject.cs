using System;
using System.Collections.Generic;

namespace Dratalix.Address
{
    /// <summary>
    /// Уровень элемента адреса (два набора имён одних и тех же значений: Level1..Level14 и смысловые)
    /// </summary>
    public enum AddrLevel
    {
        Undefined,
        Level1,
        Level2,
        Level3,
        Level4,
        Level5,
        Level6,
        Level7,
        Level8,
        Level9,
        Level10,
        Level11,
        Level12,
        Level13,
        Level14,
        Country = Level1,
        District = Level2,
        Region = Level3,
        Settlement = Level4,
        City = Level5,
        Locality = Level6,
        Territory = Level7,
        Street = Level8,
        Plot = Level9,
        Building = Level10,
        Apartment = Level11
    }

    /// <summary>
    /// Тип дополнительного параметра адреса
    /// </summary>
    public enum ParamType
    {
        Undefined,
        /// <summary>
        /// Почтовый индекс
        /// </summary>
        Zip,
        /// <summary>
        /// Координаты центроида
        /// </summary>
        GpsKladr,
        /// <summary>
        /// Текст, не ставший элементом адреса
        /// </summary>
        Freehand
    }

    /// <summary>
    /// Параметры обработки текста адреса
    /// </summary>
    public class ProcessTextParams
    {
        /// <summary>
        /// Коды регионов по умолчанию (если в тексте регион не указан)
        /// </summary>
        public List<int> DefaultRegions = new List<int>();
        /// <summary>
        /// Объект по умолчанию (город и т.п.)
        /// </summary>
        public GarObject DefaultObject;
        /// <summary>
        /// Предыдущий адрес (контекст для неполного адреса)
        /// </summary>
        public TextAddress PrevAddress { get; set; }
    }

    /// <summary>
    /// Элемент адреса (регион, город, улица, дом ...) с привязанными объектами ГАР
    /// </summary>
    public class AddrObject
    {
        public AddrLevel Level;
        /// <summary>
        /// Тип, как в тексте ("ул.", "г." ...)
        /// </summary>
        public string Typ;
        /// <summary>
        /// Наименование или номер, как в тексте
        /// </summary>
        public string Text;
        /// <summary>
        /// Объекты ГАР, которым соответствует элемент
        /// </summary>
        public List<GarObject> Gars = new List<GarObject>();
        /// <summary>
        /// Пересекающаяся улица
        /// </summary>
        public AddrObject CrossObject;

        static readonly Dictionary<AddrLevel, GarLevel[]> m_Levels = new Dictionary<AddrLevel, GarLevel[]>()
        {
            { AddrLevel.Region, new GarLevel[] { GarLevel.Region } },
            { AddrLevel.District, new GarLevel[] { GarLevel.MunicipalArea, GarLevel.District } },
            { AddrLevel.Settlement, new GarLevel[] { GarLevel.Settlement } },
            { AddrLevel.City, new GarLevel[] { GarLevel.City } },
            { AddrLevel.Locality, new GarLevel[] { GarLevel.Village, GarLevel.Settlement } },
            { AddrLevel.Territory, new GarLevel[] { GarLevel.Territory } },
            { AddrLevel.Street, new GarLevel[] { GarLevel.Street } },
            { AddrLevel.Plot, new GarLevel[] { GarLevel.Estate } },
            { AddrLevel.Building, new GarLevel[] { GarLevel.House, GarLevel.Estate } },
            { AddrLevel.Apartment, new GarLevel[] { GarLevel.Room } }
        };

        /// <summary>
        /// Может ли объект ГАР такого уровня соответствовать элементу
        /// </summary>
        public bool CanBeEqualsGLevel(GarObject g)
        {
            GarLevel[] levs;
            if (!m_Levels.TryGetValue(this.Level, out levs))
                return this.Level == AddrLevel.Undefined;
            return Array.IndexOf(levs, g.Level) >= 0;
        }

        /// <summary>
        /// Уровень элемента для объекта ГАР
        /// </summary>
        internal static AddrLevel GetLevel(GarLevel glev)
        {
            foreach (var kp in m_Levels)
                if (kp.Value[0] == glev)
                    return kp.Key;
            return glev == GarLevel.District ? AddrLevel.District : AddrLevel.Undefined;
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(this.Typ) ? this.Text : string.Format("{0} {1}", this.Typ, this.Text);
        }
    }
}
