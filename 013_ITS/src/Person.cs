using System.Collections.Generic;
using Dratalix.Util;
using Dratalix.Unitext;
using ITS.Internal;

namespace ITS
{
    /// <summary>
    /// Определитель персоны
    /// </summary>
    public class Person : PersonBase
    {
        /// <summary>
        /// Внутренний идентификатор
        /// </summary>
        public int Id;

        /// <summary>
        /// Значение ФИО или иное текстовое идентификации
        /// </summary>
        public string Spelling;

        /// <summary>
        /// Подразделение (внутренний номер)
        /// </summary>
        public int DepartmentId;

        /// <summary>
        /// Количество терминов
        /// </summary>
        public int TermsCount;

        /// <summary>
        /// Количество биграмм
        /// </summary>
        public int BigramsCount;

        /// <summary>
        /// Количество источников значимости 
        /// </summary>
        public int SignificItemsCount;

        /// <summary>
        /// Ранг эксперта (для поиска)
        /// </summary>
        public float Rank;

        /// <summary>
        /// Временная метка для любых целей
        /// </summary>
        public object Tag;

        /// <summary>
        /// Скопировать себя в другой объект
        /// </summary>
        /// <param name="p">Другой объект</param>
        public void CopyTo(Person p)
        {
            // Rank and Tag are not copied; the target keeps its own search score and marker.
            p.Id = this.Id;
            p.IsExpired = this.IsExpired;
            // Identities and attributes are appended to the target's lists, so copying into a
            // non-empty object accumulates entries. Attributes are copied as new objects, so
            // editing them later does not touch the source.
            p.ExternIdentities.AddRange(this.ExternIdentities);
            foreach (PersonAttrs a in this.Attrs)
            {
                p.Attrs.Add(new PersonAttrs() { Name = a.Name, Value = a.Value });
            }
            p.DepartmentId = this.DepartmentId;
            p.TermsCount = this.TermsCount;
            p.SignificItemsCount = this.SignificItemsCount;
            p.BigramsCount = this.BigramsCount;
            // A null Spelling is filled from ToString, so the copy always carries some display
            // text.
            p.Spelling = this.Spelling ?? this.ToString();
        }

        /// <summary>
        /// Преобразование в строку
        /// </summary>
        /// <returns>Строка</returns>
        public override string ToString()
        {
            return base.ToString();
        }

    }


}
