using System.Collections.Generic;
using System.Text;

namespace ITS
{
    /// <summary>
    /// Базовое описание персоны: атрибуты и внешние идентификаторы
    /// </summary>
    public class PersonBase
    {
        /// <summary>
        /// Атрибут персоны
        /// </summary>
        public class PersonAttrs
        {
            public string Name;
            public string Value;

            public override string ToString()
            {
                return string.Format("{0}: {1}", this.Name, this.Value);
            }
        }

        // Имена атрибутов хранятся в индексе: их значения менять нельзя
        public const string AttrEmail = "email";
        public const string AttrFullname = "fullname";
        public const string AttrLotus = "lotus";
        public const string AttrName = "firstname";
        public const string AttrSecname = "secname";
        public const string AttrSurname = "surname";
        public const string AttrUsername = "username";
        public const string AttrPhone = "phone";
        public const string AttrOrg = "org";
        public const string AttrPost = "post";
        public const string AttrPhoto = "photo";
        public const string AttrPhotoMin = "photomin";

        /// <summary>
        /// Атрибуты
        /// </summary>
        public List<PersonAttrs> Attrs = new List<PersonAttrs>();
        /// <summary>
        /// Внешние идентификаторы
        /// </summary>
        public List<string> ExternIdentities = new List<string>();
        /// <summary>
        /// Уволен (недействителен)
        /// </summary>
        public bool IsExpired;

        /// <summary>
        /// Значение первого атрибута с таким именем или null
        /// </summary>
        public string FindAttr(string name, bool ignoreCase)
        {
            foreach (PersonAttrs a in this.Attrs)
                if (string.Compare(a.Name, name, ignoreCase) == 0)
                    return a.Value;
            return null;
        }

        /// <summary>
        /// Есть ли атрибут с таким именем и значением (значение без учёта регистра)
        /// </summary>
        public bool ContainsAttr(string name, string value)
        {
            foreach (PersonAttrs a in this.Attrs)
                if (a.Name == name && string.Compare(a.Value, value, true) == 0)
                    return true;
            return false;
        }

        /// <summary>
        /// Добавить атрибут (пустые значения и повторы не добавляются)
        /// </summary>
        /// <param name="clearOld">Заменить значение первого атрибута с таким именем</param>
        /// <returns>true - что-то изменилось</returns>
        public bool AddAttr(string name, string value, bool clearOld = false)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(value)) return false;
            value = value.Trim();
            if (value.Length == 0 || this.ContainsAttr(name, value)) return false;
            if (clearOld)
            {
                foreach (PersonAttrs a in this.Attrs)
                    if (a.Name == name)
                    {
                        a.Value = value;
                        return true;
                    }
            }
            this.Attrs.Add(new PersonAttrs() { Name = name, Value = value });
            return true;
        }

        /// <summary>
        /// Удалить все атрибуты с таким именем
        /// </summary>
        public void RemoveAttr(string name)
        {
            this.Attrs.RemoveAll(a => a.Name == name);
        }

        /// <summary>
        /// Фамилия, имя и отчество через пробел (null, если нет фамилии)
        /// </summary>
        /// <param name="normal">В верхнем регистре</param>
        public string GetRusFio(bool normal)
        {
            string sur = this.FindAttr(AttrSurname, false);
            if (sur == null) return null;
            StringBuilder res = new StringBuilder(sur);
            string nam = this.FindAttr(AttrName, false);
            if (nam != null)
            {
                res.AppendFormat(" {0}", nam);
                string sec = this.FindAttr(AttrSecname, false);
                if (sec != null) res.AppendFormat(" {0}", sec);
            }
            return normal ? res.ToString().ToUpper() : res.ToString();
        }

        /// <summary>
        /// Все атрибуты и идентификаторы
        /// </summary>
        public string ToStringFull()
        {
            StringBuilder res = new StringBuilder(this.ToString());
            foreach (PersonAttrs a in this.Attrs)
                res.AppendFormat("; {0}={1}", a.Name, a.Value);
            foreach (string id in this.ExternIdentities)
                res.AppendFormat("; id={0}", id);
            if (this.IsExpired) res.Append("; expired");
            return res.ToString();
        }

        /// <summary>
        /// Отображаемое имя: ФИО, полное имя, e-mail, логин или внешний идентификатор
        /// </summary>
        public override string ToString()
        {
            return this.GetRusFio(false) ?? this.FindAttr(AttrFullname, false) ?? this.FindAttr(AttrEmail, false)
                ?? this.FindAttr(AttrUsername, false) ?? this.FindAttr(AttrLotus, false)
                ?? (this.ExternIdentities.Count > 0 ? this.ExternIdentities[0] : "?");
        }
    }
}
