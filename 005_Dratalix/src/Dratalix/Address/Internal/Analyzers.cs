using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Dratalix.Address.Internal
{
    /// <summary>
    /// Проверка наименования и типа адресного объекта
    /// </summary>
    internal class NameAnalyzer
    {
        /// <summary>
        /// Результат проверки
        /// </summary>
        public GarStatus Status { get; set; }

        static readonly Regex m_Good = new Regex(@"^[А-ЯЁ0-9][А-ЯЁа-яё0-9 \-\.\(\)""№]*$");

        /// <summary>
        /// Проверить адресный объект (для домов и помещений - исключение)
        /// </summary>
        public void ProcessEx(GarObject obj)
        {
            AreaAttributes aa = obj.Attrs as AreaAttributes;
            if (aa == null)
                throw new ArgumentException("Не адресный объект: " + obj.Id);
            string name = aa.Names.Count > 0 ? aa.Names[0] : "";
            if (!m_Good.IsMatch(name))
                this.Status = GarStatus.Error;
            else if (aa.Types.Count == 0 || AddressParser.FindKeyword(aa.Types[0]) == null)
                this.Status = GarStatus.Warn;
            else
                this.Status = NumberAnalyzer.StateStatus(obj);
        }
    }

    /// <summary>
    /// Проверка номеров домов, участков и помещений
    /// </summary>
    internal static class NumberAnalyzer
    {
        static readonly Regex m_Good = new Regex(@"^\d+[А-ЯЁа-яё]?(/\d+[А-ЯЁа-яё]?)?$");

        /// <summary>
        /// Вычислить статус номера: Error - не начинается с цифры, Warn - необычный вид, Ok2 - двойник у того же родителя
        /// </summary>
        public static GarStatus RecalcStatus(GarObject obj)
        {
            string num = obj.Name ?? "";
            if (num.Length == 0 || !char.IsDigit(num[0]))
                return GarStatus.Error;
            if (!m_Good.IsMatch(num))
                return GarStatus.Warn;
            return StateStatus(obj);
        }

        /// <summary>
        /// Статус объекта без замечаний к написанию: Ok2 - двойник у того же родителя, затоплен или снесён - как был
        /// </summary>
        internal static GarStatus StateStatus(GarObject obj)
        {
            if (HasTwin(obj))
                return GarStatus.Ok2;
            if (obj.Status == GarStatus.Submerged || obj.Status == GarStatus.Demolished)
                return obj.Status;
            return GarStatus.Unknoun;
        }

        /// <summary>
        /// Есть ли у того же родителя другой действующий объект того же уровня с тем же типом и наименованием
        /// </summary>
        internal static bool HasTwin(GarObject obj)
        {
            if (obj.ParentIds.Count == 0 || obj.Expired)
                return false;
            foreach (GarObject o in AddressService.GetChildrenObjects(obj.ParentIds[0], false))
            {
                if (o.Id != obj.Id && !o.Expired && o.Level == obj.Level && o.Typ == obj.Typ
                    && GarIndex.NormalizeName(o.Name) == GarIndex.NormalizeName(obj.Name))
                    return true;
            }
            return false;
        }
    }
}
