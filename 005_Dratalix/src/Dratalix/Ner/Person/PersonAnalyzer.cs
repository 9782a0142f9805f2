// Stand-in for the SDK's person analyzer: it finds only a full name written as three capitalised words, one of
// them a patronymic (Фамилия Имя Отчество or Имя Отчество Фамилия), with a lower-case word right before it (a
// post, not a verb) in its occurrence, and no name dictionary.
using System;
using System.Text;
using Dratalix.Morph;
using Dratalix.Ner.Core;

namespace Dratalix.Ner.Person
{
    /// <summary>
    /// Персона
    /// </summary>
    public class PersonReferent : Referent
    {
        /// <summary>
        /// Slot names under which the analyzer stores last name, first name and patronymic;
        /// identity is read in place of a last name.
        /// </summary>
        public const string OBJ_TYPENAME = "PERSON";
        public const string ATTR_LASTNAME = "LASTNAME";
        public const string ATTR_FIRSTNAME = "FIRSTNAME";
        public const string ATTR_MIDDLENAME = "MIDDLENAME";
        public const string ATTR_IDENTITY = "IDENTITY";

        /// <summary>
        /// Выводить фамилию первой
        /// </summary>
        public static bool ShowLastnameOnFirstPosition;

        public PersonReferent() : base(OBJ_TYPENAME)
        {
        }

        /// <summary>
        /// With no last name the text is the identity, else the first name, else "?". With last
        /// name Иванов, first name Иван and patronymic Иванович, the full form is "Иван Иванович
        /// Иванов", the short form drops the patronymic, and ShowLastnameOnFirstPosition gives
        /// "Иванов Иван Иванович".
        /// </summary>
        public override string ToStringEx(bool shortVariant, MorphLang lang = null, int lev = 0)
        {
            string sur = this.GetStringValue(ATTR_LASTNAME), nam = this.GetStringValue(ATTR_FIRSTNAME), sec = this.GetStringValue(ATTR_MIDDLENAME);
            if (sur == null)
                return this.GetStringValue(ATTR_IDENTITY) ?? nam ?? "?";
            StringBuilder res = new StringBuilder();
            if (ShowLastnameOnFirstPosition)
                res.Append(sur);
            // A space is put before the first name only when the last name has already been
            // written.
            if (nam != null)
                res.AppendFormat(res.Length > 0 ? " {0}" : "{0}", nam);
            if (sec != null && !shortVariant)
                res.AppendFormat(" {0}", sec);
            if (!ShowLastnameOnFirstPosition)
                res.AppendFormat(res.Length > 0 ? " {0}" : "{0}", sur);
            return res.ToString();
        }

        /// <summary>
        /// Одна персона: совпадают фамилии (или идентичности), а имена и отчества, где они есть у обеих,
        /// совпадают или одно из имён - инициал другого
        /// </summary>
        public override bool CanBeEquals(Referent obj, ReferentsEqualType typ = ReferentsEqualType.WithinOneText)
        {
            PersonReferent p = obj as PersonReferent;
            if (p == null)
                return false;
            if (p == this)
                return true;
            // Last names must match exactly, ignoring case, with no initials allowed; two missing
            // last names count as a match.
            if (!_eq(this.GetStringValue(ATTR_LASTNAME), p.GetStringValue(ATTR_LASTNAME), false))
                return false;
            // With no last name on either side, the identities must match instead.
            if (this.GetStringValue(ATTR_LASTNAME) == null && !_eq(this.GetStringValue(ATTR_IDENTITY), p.GetStringValue(ATTR_IDENTITY), false))
                return false;
            // An entity with neither last name nor identity equals only itself.
            if (this.GetStringValue(ATTR_LASTNAME) == null && this.GetStringValue(ATTR_IDENTITY) == null)
                return false;
            // First names and patronymics may be missing on one side or given as initials, so
            // "Иванов И. П." matches "Иванов Иван Петрович" but "Иванов Иван" does not match
            // "Иванов Пётр".
            return _eq(this.GetStringValue(ATTR_FIRSTNAME), p.GetStringValue(ATTR_FIRSTNAME), true)
                && _eq(this.GetStringValue(ATTR_MIDDLENAME), p.GetStringValue(ATTR_MIDDLENAME), true);
        }

        static bool _eq(string a, string b, bool initials)
        {
            // Two nulls are equal; one null is equal only when initials are allowed.
            if (a == null || b == null)
                return a == b || initials;
            if (string.Compare(a, b, true) == 0)
                return true;
            if (!initials)
                return false;
            // Trailing dots are dropped, then one side must be a single letter equal to the
            // other's first letter, ignoring case: "И." and "Иван" match.
            string s1 = a.TrimEnd('.'), s2 = b.TrimEnd('.');
            return (s1.Length == 1 || s2.Length == 1) && char.ToUpper(s1[0]) == char.ToUpper(s2[0]);
        }
    }

    /// <summary>
    /// Свойство персоны (должность и т.п.)
    /// </summary>
    public class PersonPropertyReferent : Referent
    {
        public const string OBJ_TYPENAME = "PERSONPROPERTY";

        public PersonPropertyReferent() : base(OBJ_TYPENAME)
        {
        }
    }

    /// <summary>
    /// Анализатор персон (заглушка)
    /// </summary>
    public class PersonAnalyzer : Analyzer
    {
        public const string ANALYZER_NAME = "PERSON";

        public override string Name { get { return ANALYZER_NAME; } }

        public override string Caption { get { return "Персоны"; } }

        public static void Initialize()
        {
            ProcessorService.RegisterAnalyzer(new PersonAnalyzer());
        }

        public override Referent CreateReferent(string type)
        {
            if (type == PersonReferent.OBJ_TYPENAME)
                return new PersonReferent();
            return type == PersonPropertyReferent.OBJ_TYPENAME ? new PersonPropertyReferent() : null;
        }

        public override void Process(AnalysisKit kit)
        {
            // Entities are registered in this analyzer's data for the kit, which may hand back a
            // different instance than the one passed in.
            AnalyzerData ad = kit.GetAnalyzerData(this);
            for (Token t = kit.FirstToken; t != null; t = t.Next)
            {
                // Each start position looks at a window of three consecutive tokens.
                Token t2 = t.Next, t3 = t2 == null ? null : t2.Next;
                // All three must be Cyrillic words of two or more letters in mixed case, which
                // rules out initials, abbreviations and lower-case words.
                if (!_isName(t) || !_isName(t2) || !_isName(t3))
                    continue;
                PersonReferent r = new PersonReferent();
                // за отчеством ещё имя с заглавной: это Имя Отчество Фамилия со следующего слова
                if (_isSecname(t3) && !_isName(t3.Next))
                {
                    // Third word a patronymic: "Иванов Иван Петрович" gives last name Иванов,
                    // first name Иван, patronymic Петрович.
                    r.AddSlot(PersonReferent.ATTR_LASTNAME, (t as TextToken).Term, false);
                    r.AddSlot(PersonReferent.ATTR_FIRSTNAME, (t2 as TextToken).Term, false);
                    r.AddSlot(PersonReferent.ATTR_MIDDLENAME, (t3 as TextToken).Term, false);
                }
                else if (_isSecname(t2))
                {
                    // Middle word a patronymic: "Иван Петрович Иванов" gives first name Иван,
                    // patronymic Петрович, last name Иванов.
                    r.AddSlot(PersonReferent.ATTR_LASTNAME, (t3 as TextToken).Term, false);
                    r.AddSlot(PersonReferent.ATTR_FIRSTNAME, (t as TextToken).Term, false);
                    r.AddSlot(PersonReferent.ATTR_MIDDLENAME, (t2 as TextToken).Term, false);
                }
                else
                    continue;
                // The returned referent, not the new one, is the one that gets the occurrence
                // below.
                r = ad.RegisterReferent(r) as PersonReferent;
                // стоящее прямо перед именем слово в нижнем регистре (должность, "сотрудник"), но не глагол, входит в вхождение
                TextToken prev = t.Previous as TextToken;
                // In "директор Иванов Иван Петрович" the occurrence starts at "директор"; a verb,
                // a non-Cyrillic word or a word with capitals is left outside.
                Token begin = prev != null && prev.Chars.IsLetter && prev.Chars.IsAllLower && LanguageHelper.IsCyrillic(prev.Term) && !prev.Morph.Class.IsVerb ? prev : t;
                ReferentToken rt = new ReferentToken(r, begin, t3, kit);
                r.AddOccurenceOfRefTok(rt);
                kit.EmbedToken(rt);
                // The loop goes on from the token after the embedded one, so the three name words
                // are not scanned again.
                t = rt;
            }
        }

        static bool _isName(Token t)
        {
            TextToken tt = t as TextToken;
            return tt != null && tt.Term.Length > 1 && tt.Chars.IsLetter && !tt.Chars.IsAllUpper && !tt.Chars.IsAllLower
                && LanguageHelper.IsCyrillic(tt.Term);
        }

        static bool _isSecname(Token t)
        {
            // No null check: it is only called on tokens that have passed _isName. The endings are
            // upper case and compared case-sensitively, so "ПЕТРОВИЧ" or "ПЕТРОВНА" match while
            // "Петрович" would not.
            string s = (t as TextToken).Term;
            return s.EndsWith("ИЧ") || s.EndsWith("ВНА") || s.EndsWith("ИЧНА");
        }
    }
}
