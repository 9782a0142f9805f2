using System.Collections.Generic;

namespace ITS
{
    /// <summary>
    /// Базовое описание подразделения
    /// </summary>
    public class DepartmentBase
    {
        /// <summary>
        /// Название
        /// </summary>
        public string Name;
        /// <summary>
        /// Внешние идентификаторы
        /// </summary>
        public List<string> ExternIdentities = new List<string>();

        public override string ToString()
        {
            return this.Name ?? (this.ExternIdentities.Count > 0 ? this.ExternIdentities[0] : "?");
        }
    }

    /// <summary>
    /// Подразделение в индексе
    /// </summary>
    public class Department : DepartmentBase
    {
        /// <summary>
        /// Внутренний идентификатор
        /// </summary>
        public int Id;
        /// <summary>
        /// Вышестоящее подразделение (0 - нет)
        /// </summary>
        public int ParentId;
    }
}
