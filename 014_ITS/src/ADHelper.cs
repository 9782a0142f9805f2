/*
 * Builds normalized person records from directory user entries, which are read either live over
 * LDAP or from an XML export; both readers produce one flat attribute list per user, tagged with
 * an "ad_user" marker. CreatePerson accepts an entry only if one split of its name attributes can
 * be joined into its login, then takes the surname, given name and patronymic from the display
 * name or description. It tries the shared person analyzer first, then a morphology-based token
 * pattern match, then the plain sn/givenname fields. The analyzer is built once in the static
 * constructor and reused by every call.
 */
using System;
using System.Collections.Generic;

using Dratalix.Morph;
using Dratalix.Ner;
using Dratalix.Ner.Person;

namespace ITS
{
    static class ADHelper
    {
        static char[] m_Delims;
        static Processor m_Proc;
        /// <summary>
        /// Splits only on spaces and dots, and builds a processor holding just the person analyzer,
        /// so person entities are the only kind it can return.
        /// </summary>
        static ADHelper()
        {
            m_Delims = new char[] {' ', '.'};
            m_Proc = Dratalix.Ner.ProcessorService.CreateEmptyProcessor();
            m_Proc.AddAnalyzer(new PersonAnalyzer());
        }
        public static ITS.Load.PersonLoad CreatePerson(ITS.Load.PersonLoad source)
        {
            if (source == null)
                return null;
            // Both attributes are required; without either the entry is rejected before any name
            // parsing.
            string s_samaccount = source.FindAttr("samaccountname", false);
            string s_userprinc = source.FindAttr("userprincipalname", false);
            if (s_samaccount == null || s_userprinc == null) 
                return null;
            s_samaccount = s_samaccount.ToUpper();
            int i = s_userprinc.IndexOf('@');
            // The login must be exactly the part before '@' in the principal name: for "IPETROV"
            // the '@' must sit at index 7 and the principal name must start with the login,
            // ignoring case. A principal name with no '@' gives -1 and is always rejected.
            if (s_samaccount.Length != i || !s_userprinc.StartsWith(s_samaccount, StringComparison.OrdinalIgnoreCase)) 
                return null;

            // All four lists come back uppercased with Ё folded to Е, which is what lets
            // CanBeLogin compare them against the uppercased login.
            List<string> cns = GetParts(source.FindAttr("cn", false));
            List<string> names = GetParts(source.FindAttr("name", false));
            List<string> surs = GetParts(source.FindAttr("sn", false));
            List<string> givs = GetParts(source.FindAttr("givenname", false));
            bool good = false;
            string sn = null, ng = null, oi = null;
            // The separate sn/givenname fields win when they are single words that form the login.
            if (surs.Count == 1 && givs.Count == 1 && CanBeLogin(s_samaccount, surs[0], givs[0]))
            {
                good = true;
                sn = surs[0];
                ng = givs[0];
            }
            // Pass 0 tries cn and pass 1 tries name; the first split that matches the login sets
            // good, and later passes are skipped.
            for (i = 0; i < 2; i++)
            {
                List<string> li = (i == 0 ? cns : names);
                // Two words may be "surname given" or "given surname"; both orders are tried
                // against the login.
                if (!good && li.Count == 2)
                {
                    if (CanBeLogin(s_samaccount, li[0], li[1]))
                    {
                        good = true;
                        sn = li[0];
                        ng = li[1];
                    }
                    else if (CanBeLogin(s_samaccount, li[1], li[0]))
                    {
                        good = true;
                        sn = li[1];
                        ng = li[0];
                    }
                }
                // Three words are read as "surname given patronymic" or, failing that, as "given
                // patronymic surname".
                if (!good && li.Count == 3)
                {
                    if (CanBeLogin(s_samaccount, li[0], li[1]))
                    {
                        good = true;
                        sn = li[0];
                        ng = li[1];
                        oi = li[2];
                    }
                    else if (CanBeLogin(s_samaccount, li[2], li[0]))
                    {
                        good = true;
                        sn = li[2];
                        ng = li[0];
                        oi = li[1];
                    }
                }
            }
            if (!good)
                return null;
            ITS.Load.PersonLoad res = new ITS.Load.PersonLoad();
            string fam = null; string nam = null; string otch = null;
            // Pass 0 reads displayname and pass 1 reads description; once a surname is found the
            // loop stops. Only displayname is stored as the full name.
            for (i = 0; i < 2; i++)
            {
                if (fam != null)
                    break;
                string ss = source.FindAttr(i == 0 ? "displayname" : "description", false);
                if (string.IsNullOrEmpty(ss))
                    continue;
                if (i == 0)
                    res.AddAttr(PersonBase.AttrFullname, ss);
                List<string> prts = GetParts(ss);
                // Only strings of two to four words whose first two words are Cyrillic get parsed;
                // others leave the surname unset for this pass.
                if (prts.Count < 2 || prts.Count > 4 || !IsRus(prts[0]) || !IsRus(prts[1]))
                    continue;
                // The prefix word puts the name into a context where the analyzer expects a
                // person. The result is used only when that text yields exactly one person entity,
                // occurring once, whose span runs from character 0 to the last character of the
                // prefixed string.
                string ss0 = "сотрудник " + ss;
                AnalysisResult ar = m_Proc.Process(new SourceOfAnalysis(ss0), null, null);
                if (ar != null && ar.Entities.Count == 1 && ar.Entities[0] is PersonReferent)
                {
                    if (ar.Entities[0].Occurrence.Count == 1 && ar.Entities[0].Occurrence[0].BeginChar == 0 && ar.Entities[0].Occurrence[0].EndChar == ss0.Length - 1)
                    {
                        fam = ar.Entities[0].GetStringValue("LASTNAME");
                        nam = ar.Entities[0].GetStringValue("FIRSTNAME");
                        otch = ar.Entities[0].GetStringValue("MIDDLENAME");
                    }
                }
                if (fam == null)
                {
                    // Fallback when the analyzer gives no surname: morphology tokens of the raw
                    // string are matched against fixed name patterns.
                    List<Dratalix.Morph.MorphToken> mts = Dratalix.Morph.Morphology.Process(ss, null, null);
                    // ищем ФИО
                    if (mts != null && mts.Count >= 2)
                    {
                        // A dictionary given name in second place means the order "surname given
                        // [patronymic]".
                        if (IsName(mts[1], true))
                        {
                            fam = mts[0].Term;
                            nam = mts[1].Term;
                            if (mts.Count == 3)
                                otch = mts[2].Term;
                        }
                        else if (IsName(mts[0], true))
                        {
                            if (mts.Count == 2)
                            {
                                fam = mts[1].Term;
                                nam = mts[0].Term;
                            }
                            else if (mts.Count == 3 && IsSecname(mts[1]))
                            {
                                fam = mts[2].Term;
                                nam = mts[0].Term;
                                otch = mts[1].Term;
                            }
                            else if (mts.Count == 4 && mts[2].Term == ".")
                            {
                                fam = mts[3].Term;
                                nam = mts[0].Term;
                            }
                        }
                        if (fam == null)
                        {
                            if (mts.Count == 3)
                            {
                                // With three tokens, either a nominative surname first or a
                                // patronymic last is enough to read "surname given patronymic".
                                // The continue goes on to the next pass, where the set surname
                                // ends the loop.
                                if (IsSurname(mts[0]) || IsSecname(mts[2]))
                                {
                                    fam = mts[0].Term;
                                    nam = mts[1].Term;
                                    otch = mts[2].Term;
                                    continue;
                                }
                            }
                            if (IsSurname(mts[0]) && mts.Count == 2)
                            {
                                fam = mts[0].Term;
                                nam = mts[1].Term;
                            }
                        }
                    }
                }
            }
            // Last resort: the sn/givenname fields, but only when both are Cyrillic.
            if (fam == null && surs.Count == 1 && IsRus(surs[0]))
            {
                if (givs.Count == 1 && IsRus(givs[0]))
                {
                    fam = surs[0];
                    nam = givs[0];
                }
            }
            // The parsed name parts go in first, then the parts taken from the login match. The
            // username is stored in lower case.
            res.AddAttr(PersonBase.AttrSurname, fam);
            res.AddAttr(PersonBase.AttrName, nam);
            res.AddAttr(PersonBase.AttrSecname, otch);
            res.AddAttr(PersonBase.AttrUsername, s_samaccount.ToLower());
            res.AddAttr(PersonBase.AttrSurname, sn);
            res.AddAttr(PersonBase.AttrName, ng);
            res.AddAttr(PersonBase.AttrSecname, oi);
            // Phones, mail, title and lotusaddress are copied directly. A mailnickname builds an
            // extra address from the nickname plus everything from '@' onward in mail.
            foreach (var kp in source.Attrs)
            {
                if (kp.Name == "mobile" || kp.Name == "telephonenumber")
                    res.AddAttr(PersonBase.AttrPhone, kp.Value);
                else if (kp.Name == "mail")
                    res.AddAttr(PersonBase.AttrEmail, kp.Value);
                else if (kp.Name == "title")
                    res.AddAttr(PersonBase.AttrPost, kp.Value);
                else if (kp.Name == "lotusaddress")
                    res.AddAttr(PersonBase.AttrLotus, kp.Value);
                else if (kp.Name == "mailnickname")
                {
                    string ss2 = source.FindAttr("mail", false);
                    if (ss2 != null)
                    {
                        // Requires at least one character before '@'; i is reused here as the '@'
                        // position.
                        if ((i = ss2.IndexOf('@')) > 0)
                        {
                            ss2 = kp.Value + ss2.Substring(i);
                            res.AddAttr(PersonBase.AttrEmail, ss2);
                        }
                    }
                }
            }
            return res;
        }
        static bool IsSurname(Dratalix.Morph.MorphToken mt, bool inDict = false)
        {
            // One-letter terms, such as initials, are never treated as surnames.
            if (mt.Term.Length < 2)
                return false;
            // True if any word form is a nominative proper surname; with inDict set, that form
            // must also be a dictionary form.
            foreach (MorphWordForm wf in mt.WordForms)
            {
                if (wf.Class.IsProperSurname && wf.Case.IsNominative)
                {
                    if (!inDict || wf.IsInDictionary)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Same test as IsSurname, but for given names. There is no length limit, and callers must
        /// state whether a dictionary form is required.
        /// </summary>
        static bool IsName(Dratalix.Morph.MorphToken mt, bool inDict)
        {
            foreach (MorphWordForm wf in mt.WordForms)
            {
                if (wf.Class.IsProperName && wf.Case.IsNominative)
                {
                    if (!inDict || wf.IsInDictionary)
                        return true;
                }
            }
            return false;
        }
        static bool IsSecname(Dratalix.Morph.MorphToken mt, bool inDict = false)
        {
            foreach (MorphWordForm wf in mt.WordForms)
            {
                if (wf.Class.IsProperSecname && wf.Case.IsNominative)
                {
                    if (!inDict || wf.IsInDictionary)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Splits on the shared delimiters and drops empty pieces, so "Ivan..Petrov" gives two
        /// parts. A null input gives an empty list, never null.
        /// </summary>
        static List<string> GetParts(string str)
        {
            List<string> res = new List<string>();
            if (str != null)
            {
                string[] prts = str.Split(m_Delims);
                foreach (string pp in prts)
                {
                    if (string.IsNullOrEmpty(pp))
                        continue;
                    string ps = pp.ToUpper();
                    if (ps.IndexOf('Ё') >= 0)
                        ps = ps.Replace('Ё', 'Е');
                    res.Add(ps);
                }
            }
            return res;
        }
        /// <summary>
        /// Checks four login shapes built from the given name nam and surname sur: initial+surname,
        /// initial.surname, name+surname and name.surname. For example, with sur "PETROV" and nam
        /// "IVAN", "IPETROV" and "I.PETROV" both match. Parts from GetParts are never empty, so
        /// nam[0] always exists.
        /// </summary>
        static bool CanBeLogin(string samaccount, string sur, string nam)
        {
            if (sur.Length < 2)
                return false;
            if (samaccount == string.Format("{0}{1}", nam[0], sur))
                return true;
            if (samaccount == string.Format("{0}.{1}", nam[0], sur))
                return true;
            if (samaccount == string.Format("{0}{1}", nam, sur))
                return true;
            if (samaccount == string.Format("{0}.{1}", nam, sur))
                return true;
            return false;
        }
        static bool IsRus(string s)
        {
            return Dratalix.Morph.LanguageHelper.IsCyrillic(s);
        }
        static bool IsLat(string s)
        {
            return Dratalix.Morph.LanguageHelper.IsLatin(s);
        }
        public static List<ITS.Internal.ILoadObject> LoadUsersFromXml(string fname)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // With no resolver, external entities and DTDs referenced by the file are not fetched.
            doc.XmlResolver = null;
            using (System.IO.FileStream fs = new System.IO.FileStream(fname, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                doc.Load(fs);
            }
            return LoadUsersFromXml(doc.DocumentElement);
        }
        /// <summary>
        /// Each child element named "user" becomes one record. Its child element names become
        /// attribute names and their inner text becomes the values; other elements are skipped.
        /// </summary>
        public static List<ITS.Internal.ILoadObject> LoadUsersFromXml(System.Xml.XmlNode xml)
        {
            List<ITS.Internal.ILoadObject> list = new List<ITS.Internal.ILoadObject>();
            foreach (System.Xml.XmlNode x in xml)
            {
                if (x.Name != "user")
                    continue;
                ITS.Load.PersonLoad pers = new ITS.Load.PersonLoad();
                pers.AddAttr("ad_user", "true");
                foreach (System.Xml.XmlNode xx in x.ChildNodes)
                    pers.AddAttr(xx.Name, xx.InnerText);
                list.Add(pers);
            }
            return list;
        }
        public static bool IsInDomain
        {
            get
            {
                // On a machine outside a domain, the user's domain name is the local machine name,
                // so the two match ignoring case.
                string mas = System.Environment.MachineName;
                string udom = System.Environment.UserDomainName;
                if (string.Compare(mas, udom, true) == 0)
                    return false;
                return true;
            }
        }
        /// <summary>
        /// Выгружает всех пользователей из домена
        /// </summary>
        public static List<ITS.Internal.ILoadObject> LoadUsersFromAd(string domain = null, bool allFields = false)
        {
            List<ITS.Internal.ILoadObject> li = new List<ITS.Internal.ILoadObject>();
            // Same test as IsInDomain. When it fails, the result is null rather than an empty
            // list.
            if (string.Compare(System.Environment.MachineName, System.Environment.UserDomainName, true) == 0)
            {
                Dratalix.Util.ConsoleHelper.Write("\r\nWe are not in domain");
                return null;
            }
            using (System.DirectoryServices.DirectoryEntry de = new System.DirectoryServices.DirectoryEntry(
                "LDAP://" + (domain ?? System.Environment.UserDomainName)))
            {
                using (System.DirectoryServices.DirectorySearcher ds = new System.DirectoryServices.DirectorySearcher(de))
                {
                    ds.Filter = "(objectClass=user)";
                    // A nonzero page size turns on paged searching, so the result is not cut at
                    // the server's single-response limit.
                    ds.PageSize = 100000;
                    // Unless allFields is set, only the listed attributes are fetched, which
                    // covers those read by CreatePerson.
                    if (!allFields)
                    {
                        foreach (string f in new string[]{ 
                            "samaccountname", "userprincipalname", 
                            "name", "cn", 
                            "displayname", "sn", 
                            "givenname", "initials", 
                            "mail", "mailnickname", "telephonenumber", "mobile", 
                            "department", "title", "comment", "description" })
                            ds.PropertiesToLoad.Add(f);
                    }

                    using (System.DirectoryServices.SearchResultCollection results = ds.FindAll())
                    {
                        foreach (System.DirectoryServices.SearchResult sr in results)
                        { 
                            ITS.Load.PersonLoad pers = new ITS.Load.PersonLoad();
                            pers.AddAttr("ad_user", "true");
                            System.DirectoryServices.ResultPropertyCollection fields = sr.Properties;
                            foreach (object name in fields.PropertyNames)
                            {
                                string nameStr = name.ToString();
                                try
                                {
                                    System.DirectoryServices.ResultPropertyValueCollection vals = fields[nameStr];
                                    if (vals == null) 
                                        continue;
                                    // Attributes with several values add one entry per value. Only
                                    // string values are kept, and a value is dropped if it
                                    // contains any character below space, such as a control
                                    // character.
                                    foreach (object va in vals)
                                    {
                                        if (va is string)
                                        { 
                                            string str = va.ToString();
                                            int i = 0;
                                            for (; i < str.Length; i++)
                                            {
                                                if (str[i] < ' ')
                                                    break;
                                            }
                                            if (i >= str.Length)
                                                pers.AddAttr(nameStr, str);
                                        }
                                    }
                                }
                                catch (Exception) { }
                            }
                            li.Add(pers);
                        }
                    }
                }
            }
            return li;
        }

    }
}
