/*
 * Holds a person record assembled from loaded data, so later messages can be matched against it
 * and its attributes grown. MergeInfo folds in another person's attributes, terms counts, expiry
 * flag and identities. It sets IsChanged whenever something new is added. CheckEqu decides in a
 * fixed order of tests whether another person is the same (1), different (-1) or undecided (0).
 * Name-based checks go through a PersonReferent built by CreateReferent. CheckEmpty reports
 * whether the record has any identifying attribute at all.
 */
using System;
using System.Collections.Generic;
using Dratalix.Ner.Person;
using Dratalix.Ner;
using ITS.Load;

namespace ITS
{
    /// <summary>
    /// Ненайденный пока персонал от имени которого грузится (или нет) в индекс.
    /// </summary>
    class PersonEx : Person
    {
        /// <summary>
        /// Использовался ли он уже для Save
        /// </summary>
        public bool IsChanged;

        /// <summary>
        /// Creates an empty record with no attributes or identities.
        /// </summary>
        public PersonEx()
        {
        }

        /// <summary>
        /// Copies a loaded person's attributes, expiry and identities. IsChanged stays false, so a
        /// copy alone does not count as a change.
        /// </summary>
        public PersonEx(ITS.Load.PersonLoad p)
        {
            Attrs.AddRange(p.Attrs);
            IsExpired = p.IsExpired;
            ExternIdentities.AddRange(p.ExternIdentities);
            DepIdentities.AddRange(p.DepIdentities);
        }

        /// <summary>
        /// Initialized before any constructor body runs, so the AddRange in the PersonLoad
        /// constructor has a list to fill.
        /// </summary>
        public List<string> DepIdentities = new List<string>();

        /// <summary>
        /// Для печати при отладке
        /// </summary>
        public override string ToString()
        {
            // Adds nothing to the base text.
            return base.ToString();
        }

        /// <summary>
        /// Поправим атрибуты текущего персонала по тому, что приходит в переписке
        /// </summary>
        /// <param name="pers">атрибуты</param>
        public void MergeInfo(PersonBase pers)
        {
            // Term and bigram counts are overwritten only when the incoming person has a positive
            // TermsCount. A zero count leaves the current values.
            if (pers is Person && (pers as Person).TermsCount > 0)
            {
                this.TermsCount = ((Person)pers).TermsCount;
                this.BigramsCount = ((Person)pers).BigramsCount;
            }
            foreach (PersonBase.PersonAttrs a in pers.Attrs)
            {
                // AddAttr's result decides whether the record is marked changed.
                if (AddAttr(a.Name, a.Value))
                    IsChanged = true;
            }
            // Expiry only moves from false to true. A later non-expired record never clears it.
            if (!this.IsExpired && pers.IsExpired)
            {
                this.IsExpired = true;
                IsChanged = true;
            }
            // External identities are merged as a set union. Only identities not yet present set
            // IsChanged.
            foreach (string s in pers.ExternIdentities)
            {
                if (!this.ExternIdentities.Contains(s))
                {
                    this.ExternIdentities.Add(s);
                    IsChanged = true;
                }
            }
            // Department identities exist only on PersonLoad, so other sources contribute none.
            if (pers is ITS.Load.PersonLoad)
            {
                foreach (string s in (pers as ITS.Load.PersonLoad).DepIdentities)
                {
                    if (!this.DepIdentities.Contains(s))
                    {
                        this.DepIdentities.Add(s);
                        IsChanged = true;
                    }
                }
            }
        }

        /// <summary>
        /// Сравнивает с другим персоналом
        /// </summary>
        /// <param name="p">другой персонал</param>
        /// <returns>-1 разные, 0 не уверены, 1 проверка успешна</returns>
        public int CheckEqu(PersonBase p)
        {
            // если куски Lotus не совпали
            string li = FindAttr(Person.AttrLotus, false);
            // A matching AttrLotus value settles equality at once. If p has a different AttrLotus
            // value, the persons are treated as different.
            if (li != null)
            {
                if (p.ContainsAttr(Person.AttrLotus, li))
                    return 1;
                if (p.FindAttr(Person.AttrLotus, false) != null)
                    return -1;
            }

            // When both sides have external identities, the answer is final here. A shared
            // identity gives 1, and so does an equal Russian full name if this record has a second
            // name. Anything else gives -1.
            if (this.ExternIdentities.Count > 0 && p.ExternIdentities.Count > 0)
            {
                foreach (string s in this.ExternIdentities)
                {
                    if (p.ExternIdentities.Contains(s))
                        return 1;
                }
                if (FindAttr(Person.AttrSecname, false) != null)
                {
                    if (GetRusFio(true) == p.GetRusFio(true))
                        return 1;
                }
                return -1;
            }

            // если пока все добаляется, то возможно, что есть пересечение по атрибутам?
            bool allAdded = true;
            // If every attribute of p is already present here, they are taken as equal. A p with
            // no attributes therefore also yields 1.
            foreach (Person.PersonAttrs pa in p.Attrs)
            {
                if (!ContainsAttr(pa.Name, pa.Value))
                {
                    allAdded = false;
                    break;
                }
            }
            if (allAdded)
                return 1;

            // если имя уже (в этой переписке и тому подобное), то сравниваем как ФИО
            if (FindAttr(Person.AttrName, false) != null || FindAttr(Person.AttrFullname, false) != null)
            {
                if (p.FindAttr(Person.AttrName, false) != null || p.FindAttr(Person.AttrFullname, false) != null)
                {
                    PersonReferent r1 = CreateReferent(this);
                    PersonReferent r2 = CreateReferent(p);
                    // With at least two name slots on each side, a referent match gives 1 if both
                    // have a second name. It also gives 1 if an e-mail, phone or username is
                    // shared, and 0 otherwise. A referent mismatch gives -1.
                    if (r1.Slots.Count >= 2 && r2.Slots.Count >= 2)
                    {
                        if (r1.CanBeEquals(r2, Dratalix.Ner.Core.ReferentsEqualType.WithinOneText))
                        {
                            if (FindAttr(Person.AttrSecname, false) != null && p.FindAttr(Person.AttrSecname, false) != null)
                                return 1;
                            foreach (Person.PersonAttrs a in this.Attrs)
                            {
                                if (a.Name == Person.AttrEmail || a.Name == Person.AttrPhone || a.Name == Person.AttrUsername)
                                {
                                    if (p.ContainsAttr(a.Name, a.Value))
                                        return 1;
                                }
                            }
                            return 0;
                        }
                        return -1;
                    }
                    // With sparser names, a referent mismatch is still -1. An identical full name
                    // gives 1, and everything else falls through to 0.
                    if (!r1.CanBeEquals(r2, Dratalix.Ner.Core.ReferentsEqualType.WithinOneText))
                        return -1;
                    string fio = FindAttr(Person.AttrFullname, false);
                    if (fio != null)
                    {
                        if (p.ContainsAttr(Person.AttrFullname, fio))
                            return 1;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Создать референт персоналии
        /// </summary>
        /// <param name="p">атрибуты персоналии</param>
        /// <returns>созданный референт</returns>
        public static PersonReferent CreateReferent(PersonBase p)
        {
            // Maps surname, name, second name and full name to upper-cased referent slots, so
            // comparison ignores letter case. Attributes other than these four add no slot.
            PersonReferent re = new PersonReferent() ;
            foreach (PersonBase.PersonAttrs a in p.Attrs)
            {
                if (a.Name == Person.AttrSurname)
                    re.AddSlot("LASTNAME", a.Value.ToUpper(), false, 0);
                else if (a.Name == Person.AttrName)
                    re.AddSlot("FIRSTNAME", a.Value.ToUpper(), false, 0);
                else if (a.Name == Person.AttrSecname)
                    re.AddSlot("MIDDLENAME", a.Value.ToUpper(), false, 0);
                else if (a.Name == Person.AttrFullname)
                    re.AddSlot("IDENTITY", a.Value.ToUpper(), false, 0);
            }
            return re;
        }

        /// <summary>
        /// Проверить, что из атрибутов даже имени нет
        /// </summary>
        public bool CheckEmpty()
        {
            // A record counts as empty only if it has no e-mail, AttrLotus, username, external
            // identity, name or full name. A surname alone still leaves it empty.
            if (FindAttr(Person.AttrEmail, false) != null || FindAttr(Person.AttrLotus, false) != null || FindAttr(Person.AttrUsername, false)!=null)
                return false;
            if (ExternIdentities.Count > 0)
                return false;
            if (FindAttr(Person.AttrName, false) != null || FindAttr(Person.AttrFullname, false) != null)
                return false;
            return true;
        }
    }
}
