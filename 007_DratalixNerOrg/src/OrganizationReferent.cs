using System;
using System.Collections.Generic;
using System.Text;
using Dratalix.Morph;
using Dratalix.Ner.Core;
using Dratalix.Ner.Metadata;

namespace Dratalix.Ner.Org
{
    /// <summary>
    /// Профиль организации
    /// </summary>
    public enum OrgProfile
    {
        Undefined,
        /// <summary>
        /// Подразделение (отдел, управление, направление ...)
        /// </summary>
        Unit,
        /// <summary>
        /// Предприятие, компания
        /// </summary>
        Enterprise,
        /// <summary>
        /// Учебное или научное учреждение
        /// </summary>
        Education,
        /// <summary>
        /// Орган власти
        /// </summary>
        State,
        /// <summary>
        /// Финансовая организация
        /// </summary>
        Finance
    }

    /// <summary>
    /// Организация или её подразделение
    /// </summary>
    public class OrganizationReferent : Referent
    {
        public const string OBJ_TYPENAME = "ORGANIZATION";
        public const string ATTR_NAME = "NAME";
        public const string ATTR_TYPE = "TYPE";
        public const string ATTR_NUMBER = "NUMBER";
        public const string ATTR_HIGHER = "HIGHER";
        public const string ATTR_PROFILE = "PROFILE";

        public OrganizationReferent() : base(OBJ_TYPENAME)
        {
            this.InstanceOf = Internal.MetaOrganization.GlobalMeta;
        }

        /// <summary>
        /// Названия
        /// </summary>
        public List<string> Names { get { return this.GetStringValues(ATTR_NAME); } }
        /// <summary>
        /// Типы ("отдел", "ооо" ...)
        /// </summary>
        public List<string> Types { get { return this.GetStringValues(ATTR_TYPE); } }

        /// <summary>
        /// Номер
        /// </summary>
        public string Number
        {
            get { return this.GetStringValue(ATTR_NUMBER); }
            set { this.AddSlot(ATTR_NUMBER, value, true, 0); }
        }

        /// <summary>
        /// Вышестоящая организация
        /// </summary>
        public OrganizationReferent Higher
        {
            get { return this.GetValue(ATTR_HIGHER) as OrganizationReferent; }
            set { this.AddSlot(ATTR_HIGHER, value, true, 0); }
        }

        public override Referent ParentReferent { get { return this.Higher; } }

        /// <summary>
        /// Профили
        /// </summary>
        public List<OrgProfile> Profiles
        {
            get
            {
                List<OrgProfile> res = new List<OrgProfile>();
                OrgProfile p;
                foreach (string s in this.GetStringValues(ATTR_PROFILE))
                    if (Enum.TryParse(s, out p))
                        res.Add(p);
                return res;
            }
        }

        public void AddProfile(OrgProfile prof)
        {
            this.AddSlot(ATTR_PROFILE, prof.ToString(), false, 0);
        }

        public void AddTypeStr(string typ)
        {
            if (!string.IsNullOrEmpty(typ))
                this.AddSlot(ATTR_TYPE, typ.ToLower(), false, 0);
        }

        public void AddName(string name)
        {
            if (!string.IsNullOrEmpty(name))
                this.AddSlot(ATTR_NAME, name.ToUpper(), false, 0);
        }

        public override string ToStringEx(bool shortVariant, MorphLang lang = null, int lev = 0)
        {
            StringBuilder res = new StringBuilder();
            List<string> types = this.Types;
            if (types.Count > 0)
                res.Append(types[0]);
            List<string> names = this.Names;
            if (names.Count > 0)
                res.AppendFormat(res.Length > 0 ? " \"{0}\"" : "\"{0}\"", MiscHelper.ConvertFirstCharUpperAndOtherLower(names[0]));
            if (this.Number != null)
                res.AppendFormat(" №{0}", this.Number);
            if (!shortVariant && this.Higher != null && lev < 5)
                res.AppendFormat("; {0}", this.Higher.ToStringEx(true, lang, lev + 1));
            return res.ToString().Trim();
        }

        /// <summary>
        /// Одна организация: совпадает одно из названий (или, без названий, тип), номера не различаются,
        /// вышестоящие, если есть у обеих, тоже одна организация
        /// </summary>
        public override bool CanBeEquals(Referent obj, ReferentsEqualType typ = ReferentsEqualType.WithinOneText)
        {
            OrganizationReferent o = obj as OrganizationReferent;
            if (o == null)
                return false;
            if (o == this)
                return true;
            if (this.Number != o.Number)
                return false;
            List<string> n1 = this.Names, n2 = o.Names;
            if (n1.Count > 0 || n2.Count > 0)
            {
                if (!n1.Exists(n => n2.Contains(n)))
                    return false;
            }
            else if (this.Number == null || !this.Types.Exists(t => o.Types.Contains(t)))
                return false;
            if (this.Higher != null && o.Higher != null && !this.Higher.CanBeEquals(o.Higher, typ))
                return false;
            return true;
        }
    }
}
