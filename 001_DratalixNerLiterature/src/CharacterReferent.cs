/*
 * Defines the referents the literature analyzer produces: characters, links from a character to
 * another referent, and text fragments such as titles, headings and chapter bodies. Each class
 * keeps its data in named slots and exposes typed properties that turn enums into slot strings and
 * back, so Undefined is passed as null and reads back as Undefined. Fragments form a tree through
 * the OWNER slot, which is also their ParentReferent. Characters and fragments compare by identity
 * in CanBeEquals, so two separate instances never count as equal, even when their slots match.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Dratalix.Morph;
using Dratalix.Ner.Core;
using Dratalix.Ner.Literature.Internal;

namespace Dratalix.Ner.Literature
{
    /// <summary>
    /// Пол персонажа
    /// </summary>
    public enum CharacterGender
    {
        Undefined,
        Masculine,
        Feminie
    }

    /// <summary>
    /// Тип персонажа
    /// </summary>
    public enum CharacterType
    {
        Undefined,
        /// <summary>
        /// Человек
        /// </summary>
        Man,
        /// <summary>
        /// Животное
        /// </summary>
        Animal,
        /// <summary>
        /// Мифическое существо
        /// </summary>
        Mythic
    }

    /// <summary>
    /// Литературный персонаж
    /// </summary>
    public class CharacterReferent : Referent
    {
        public const string OBJ_TYPENAME = "CHARACTER";
        public const string ATTR_NAME = "NAME";
        public const string ATTR_GENDER = "GENDER";
        public const string ATTR_TYPE = "TYPE";

        public CharacterReferent() : base(OBJ_TYPENAME)
        {
            this.InstanceOf = MetaCharacter.GlobalMeta;
        }

        /// <summary>
        /// Пол
        /// </summary>
        public CharacterGender Gender
        {
            // The slot holds the enum name as text. A missing slot gives a null string, TryParse
            // fails, and the getter returns Undefined.
            get { CharacterGender g; return Enum.TryParse(this.GetStringValue(ATTR_GENDER), out g) ? g : CharacterGender.Undefined; }
            // Undefined is passed as null rather than as the string "Undefined".
            set { this.AddSlot(ATTR_GENDER, value == CharacterGender.Undefined ? null : value.ToString(), true, 0); }
        }

        /// <summary>
        /// Тип
        /// </summary>
        public CharacterType Typ
        {
            // Same conversion as Gender: a missing or unparsable TYPE slot reads as Undefined.
            get { CharacterType t; return Enum.TryParse(this.GetStringValue(ATTR_TYPE), out t) ? t : CharacterType.Undefined; }
            set { this.AddSlot(ATTR_TYPE, value == CharacterType.Undefined ? null : value.ToString(), true, 0); }
        }

        /// <summary>
        /// Имена (копия: слоты можно менять, перебирая их)
        /// </summary>
        public List<string> Names { get { return this.GetStringValues(ATTR_NAME); } }

        public override string ToStringEx(bool shortVariant, MorphLang lang = null, int lev = 0)
        {
            StringBuilder res = new StringBuilder();
            // Picks the NAME slot with the largest Count, starting from -1 so any slot qualifies.
            // The comparison is strict, so on a tie the earliest slot wins. Example: ИВАН with
            // Count 3 then ВАНЯ with Count 3 gives ИВАН, but ВАНЯ with Count 4 would replace it.
            string best = null;
            int max = -1;
            foreach (Slot s in this.Slots)
                if (s.TypeName == ATTR_NAME && s.Count > max)
                {
                    best = s.Value as string;
                    max = s.Count;
                }
            // With no NAME slot, the first ATTR value is shown instead, and "?" when there is
            // neither.
            if (best != null)
                res.Append(MiscHelper.ConvertFirstCharUpperAndOtherLower(best));
            else
                res.Append(this.GetStringValue("ATTR") ?? "?");
            // The long form adds a gender mark and then every ATTR value, each after a comma.
            if (!shortVariant)
            {
                if (this.Gender != CharacterGender.Undefined)
                    res.Append(this.Gender == CharacterGender.Feminie ? " (жен.)" : " (муж.)");
                foreach (string a in this.GetStringValues("ATTR"))
                    res.AppendFormat(", {0}", a);
            }
            return res.ToString();
        }

        /// <summary>
        /// Каждый персонаж - отдельная сущность: равен только сам себе
        /// </summary>
        public override bool CanBeEquals(Referent obj, ReferentsEqualType typ = ReferentsEqualType.WithinOneText)
        {
            return obj == this;
        }
    }

    /// <summary>
    /// Связь персонажа (атрибут, указывающий на другого персонажа или свойство)
    /// </summary>
    public class LinkReferent : Referent
    {
        public const string OBJ_TYPENAME = "CHARLINK";

        public LinkReferent() : base(OBJ_TYPENAME)
        {
            this.InstanceOf = MetaLink.GlobalMeta;
        }

        /// <summary>
        /// Название связи
        /// </summary>
        public string Name
        {
            get { return this.GetStringValue("NAME"); }
            set { this.AddSlot("NAME", value, true, 0); }
        }

        /// <summary>
        /// Краткое название
        /// </summary>
        public string ShortName
        {
            get { return this.GetStringValue("SHORTNAME"); }
            set { this.AddSlot("SHORTNAME", value, true, 0); }
        }

        public override string ToStringEx(bool shortVariant, MorphLang lang = null, int lev = 0)
        {
            // The CHAR slot points at the linked referent. Without one, only the link name is
            // shown, and an empty string when the name is missing too.
            Referent ch = this.GetValue("CHAR") as Referent;
            // lev counts nested calls. The linked referent is printed in short form with lev + 1,
            // and once lev exceeds 2 only the name is returned, so a chain of links pointing at
            // links stops at lev 3.
            if (ch == null || lev > 2)
                return this.Name ?? "";
            return string.Format("{0} {1}", this.Name, ch.ToStringEx(true, lang, lev + 1));
        }
    }

    /// <summary>
    /// Класс фрагмента текста
    /// </summary>
    public enum TextPeaceKind
    {
        Text,
        Title,
        Head,
        Tail
    }

    /// <summary>
    /// Тип фрагмента (заголовка)
    /// </summary>
    public enum TextPeaceType
    {
        Undefined,
        Book,
        Volume,
        Part,
        Chapter,
        Night,
        Intro,
        Conclusion,
        Remarks
    }

    /// <summary>
    /// Фрагмент текста книги: титул, заголовок, текст главы
    /// </summary>
    public class TextPeaceReferent : Referent
    {
        public const string OBJ_TYPENAME = "TEXTPEACE";

        public TextPeaceReferent() : base(OBJ_TYPENAME)
        {
            this.InstanceOf = MetaPeace.GlobalMeta;
        }

        public TextPeaceKind Kind
        {
            // A missing or unparsable KIND leaves k at its default, TextPeaceKind.Text, so a
            // fragment without a kind reads as plain text.
            get { TextPeaceKind k; Enum.TryParse(this.GetStringValue("KIND"), out k); return k; }
            set { this.AddSlot("KIND", value.ToString(), true, 0); }
        }

        public TextPeaceType Typ
        {
            // On failure t keeps its default Undefined, which matches the setter passing Undefined
            // as null.
            get { TextPeaceType t; Enum.TryParse(this.GetStringValue("TYPE"), out t); return t; }
            set { this.AddSlot("TYPE", value == TextPeaceType.Undefined ? null : value.ToString(), true, 0); }
        }

        public string Number
        {
            get { return this.GetStringValue("NUMBER"); }
            set { this.AddSlot("NUMBER", value, true, 0); }
        }

        public string Name
        {
            get { return this.GetStringValue("NAME"); }
            set { this.AddSlot("NAME", value, true, 0); }
        }

        /// <summary>
        /// Объемлющий фрагмент
        /// </summary>
        public TextPeaceReferent Owner
        {
            get { return this.GetValue("OWNER") as TextPeaceReferent; }
            set { this.AddSlot("OWNER", value, true, 0); }
        }

        /// <summary>
        /// Exposes the OWNER chain as the referent hierarchy.
        /// </summary>
        public override Referent ParentReferent { get { return this.Owner; } }

        public override string ToStringEx(bool shortVariant, MorphLang lang = null, int lev = 0)
        {
            StringBuilder res = new StringBuilder();
            // A title with a known type is labeled by its TYPE slot. Everything else, including a
            // title of Undefined type, is labeled by its KIND slot.
            Slot s = this.FindSlot(this.Kind == TextPeaceKind.Title && this.Typ != TextPeaceType.Undefined ? "TYPE" : "KIND");
            if (s != null)
                res.Append(s.ToStringEx(lang));
            // After the label come the number, the name in quotes and each AUTHOR after a comma.
            // Example: NUMBER 3 and NAME Встреча add  3 "Встреча" after the label.
            if (this.Number != null)
                res.AppendFormat(" {0}", this.Number);
            if (this.Name != null)
                res.AppendFormat(" \"{0}\"", this.Name);
            foreach (string a in this.GetStringValues("AUTHOR"))
                res.AppendFormat(", {0}", a);
            return res.ToString();
        }

        /// <summary>
        /// Фрагменты - разные места текста: равен только сам себе
        /// </summary>
        public override bool CanBeEquals(Referent obj, ReferentsEqualType typ = ReferentsEqualType.WithinOneText)
        {
            return obj == this;
        }
    }
}
