/*
 * Wraps the Dratalix morphology and entity analysers for term extraction. Initialize starts the
 * processor service and each analyser once, and it must run before the other methods. The two
 * GetLemma overloads turn a word token or a recognised entity into a normalised term string or
 * null. GetTextTokens and GetReferentTokens flatten nested meta tokens into their word or entity
 * tokens. GetPhones, GetEmails and IsPureEmail parse raw strings with single-analyser processors
 * that are created on first use and kept in static fields, while the two transliteration helpers
 * swap look-alike capital letters between the Latin and Cyrillic alphabets.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;

using Dratalix.Morph;
using Dratalix.Ner;
using Dratalix.Ner.Core;
using Dratalix.Ner.Uri;
using Dratalix.Ner.Phone;
using Dratalix.Ner.Date;
using Dratalix.Ner.Geo;
using Dratalix.Ner.Org;
using Dratalix.Ner.Person;
using Dratalix.Ner.Keyword;
using Dratalix.Ner.Address;
using Dratalix.Ner.Money;

using Dratalix.Util;

namespace ITS
{
    /// <summary>
    /// Низкоуровневый слой семантики
    /// </summary>
    public static class SemanticHelper
    {
        static bool m_Initialized;

        /// <summary>
        /// Инициализация семантики
        /// </summary>
        public static void Initialize()
        {
            if (m_Initialized) return;
            // Set before the analysers start, so a failed start is reported once and later calls
            // do not retry it.
            m_Initialized = true;
            ConsoleHelper.Write("\r\nInitializing Semantic ... ");
            try
            {
                ProcessorService.Initialize();
                Dratalix.Ner.Money.MoneyAnalyzer.Initialize();
                Dratalix.Ner.Denomination.DenominationAnalyzer.Initialize();
                Dratalix.Ner.Uri.UriAnalyzer.Initialize();
                Dratalix.Ner.Phone.PhoneAnalyzer.Initialize();
                Dratalix.Ner.Date.DateAnalyzer.Initialize();
                Dratalix.Ner.Bank.BankAnalyzer.Initialize();
                Dratalix.Ner.Geo.GeoAnalyzer.Initialize();
                Dratalix.Ner.Address.AddressAnalyzer.Initialize();
                Dratalix.Ner.Org.OrganizationAnalyzer.Initialize();
                Dratalix.Ner.Person.PersonAnalyzer.Initialize();
                Dratalix.Ner.Keyword.KeywordAnalyzer.Initialize();
                ConsoleHelper.Write(" OK ");
            }
            catch (Exception ex)
            {
                ConsoleHelper.Write(ex.ToString());
            }
            // Applied whether or not start-up succeeded.
            PersonReferent.ShowLastnameOnFirstPosition = true;
        }

        /// <summary>
        /// Подготовка процессоров
        /// </summary>
        /// <param name="keywords"></param>
        /// <returns></returns>
        public static Processor PrepareProcessor(bool keywords = false)
        {
            // The processor is requested for DENOMINATION alone, or for KEYWORD and DENOMINATION
            // when keywords is true.
            if (!keywords) return ProcessorService.CreateSpecificProcessor("DENOMINATION");
            return ProcessorService.CreateSpecificProcessor("KEYWORD;DENOMINATION");
        }

        /// <summary>
        /// Получить лемму
        /// </summary>
        /// <param name="t"></param>
        /// <param name="ignorePropers"></param>
        /// <param name="useDerivates"></param>
        /// <param name="ignoreNondictWords"></param>
        /// <returns></returns>
        public static string GetLemma(TextToken t, bool ignorePropers, bool useDerivates, bool ignoreNondictWords)
        {
            if (t == null) return null;

            string norm = t.GetLemma();
            // Keeps lemmas of 2 to 20 characters that start with a letter and that the language
            // helper classes as Latin or Cyrillic.
            if (norm.Length < 2) return null;
            if (norm.Length > 20) return null;
            
            if (!Char.IsLetter(norm[0])) return null;
            if (!LanguageHelper.IsLatin(norm) && !LanguageHelper.IsCyrillic(norm)) return null;
            
            // Two-letter lemmas are kept only for all-capital tokens and only when non-dictionary
            // words are allowed; e.g. a lowercase two-letter token yields null.
            if (norm.Length == 2)
            {
                if (!t.Chars.IsAllUpper) return null;
                if (ignoreNondictWords) return null;
                return norm;
            }

            MorphClass mc = new MorphClass();
            bool hasProper = false;
            // Merges the word classes of every reading into mc, skipping readings outside the
            // dictionary when ignoreNondictWords is set, and notes whether any reading is a proper
            // name.
            foreach (MorphBaseInfo f in t.Morph.Items)
            {
                if (ignoreNondictWords && !(f as MorphWordForm).IsInDictionary) continue;
                mc |= f.Class;
                if (f.Class.IsProper) hasProper = true;
            }

            if (ignorePropers)
            {
                // A possible proper name is dropped unless the token is written wholly in lower
                // case.
                if (hasProper && !t.Chars.IsAllLower) return null;
            }
            // If no dictionary reading remains, the word is treated as unknown and dropped.
            if (ignoreNondictWords && mc.IsUndefined) return null;

            if (!hasProper)
            {
                // Misc, pronoun and preposition classes are dropped. The only exception checked is
                // ДАННЫЙ, which is kept unless a noun phrase parsed from it has adjectives.
                if (mc.IsMisc || mc.IsPronoun || mc.IsPreposition)
                {
                    if (t.IsValue("ДАННЫЙ"))
                    {
                        NounPhraseToken npt = Dratalix.Ner.Core.NounPhraseHelper.TryParse(t);
                        if (npt != null && npt.Adjectives.Count > 0) return null;
                    }
                    else return null;
                }
            }

            if (useDerivates && t.Morph.Language.IsCyrillic)
            {
                // For Cyrillic tokens, replaces the lemma with the first word of the first
                // derivative group found.
                List<DerivateGroup> res = Explanatory.FindDerivates(norm, true, t.Morph.Language);
                if (res != null)
                {
                    foreach (DerivateGroup gg in res)
                    {
                        norm = gg.Words[0].Spelling;
                        break;
                    }
                }
            }
            return norm;
        }

        /// <summary>
        /// Получить лемму для референта
        /// </summary>
        /// <param name="r"></param>
        /// <param name="t"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        public static string GetLemma(Referent r, Token t, LoadConfig config)
        {
            string res = null;

            // When UsePhoneAsTerm is on, a phone number becomes "phone:" followed by the referent
            // text.
            if(r is PhoneReferent && config.UsePhoneAsTerm)
            {
                return string.Format("phone:{0}", r.ToString());
            }

            if(r is UriReferent)
            {
                UriReferent uri = r as UriReferent;
                // lotus and ftp links never become terms.
                if (uri.Scheme == "lotus" || uri.Scheme == "ftp") return null;

                if(uri.Scheme == "http" || uri.Scheme == "https")
                {
                    if (config.UseWebAsTerm)
                    {
                        res = uri.Value.ToLower();
                        if (res.Length > 5)
                        {
                            // Cuts the lowercased value at the first slash, or else backslash,
                            // found from index 4 on, keeping the host part; e.g. "site.ru/page"
                            // becomes "site.ru" and then "http:site.ru" below.
                            int i = res.IndexOf('/',4);
                            if (i < 0) i = res.IndexOf('\\', 4);
                            if (i > 0) res = res.Substring(0, i);
                        }
                    }
                }
                else if(config.UseUriAsTerm)
                    res = uri.Value.ToLower();

                // Prefixes the scheme, so the same value under different schemes gives different
                // terms.
                if (res != null)
                    res = string.Format("{0}:{1}", uri.Scheme, res);
            }
            else if(r is GeoReferent && config.UseGeoAsTerm)
            {
                // For entities whose text starts with Latin letters, picks the longest NAME slot
                // whose first character is ASCII.
                if (t is ReferentToken && (t as ReferentToken).BeginToken.Chars.IsLatinLetter)
                {
                    foreach (Slot s in r.Slots)
                    {
                        if (s.TypeName == "NAME")
                        {
                            string name = s.Value.ToString();
                            if (!string.IsNullOrEmpty(name) && name[0] < 128)
                            {
                                if (res == null || res.Length < name.Length)
                                    res = name;
                            }
                        }
                    }
                }
                if (res == null)
                    res = r.ToStringEx(true, MorphLang.Unknown, 0);
                res = res.ToUpper();
            }

            // Other entity types, and options that are turned off, give null.
            return res;
        }

        /// <summary>
        /// Получить все текстовые метатокены
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static List<TextToken> GetTextTokens(Token t, LoadConfig config)
        {
            List<TextToken> res = new List<TextToken>();
            _GetTextTokens(t, res, config);
            return res;
        }

        static void _GetTextTokens(Token t, List<TextToken> res, LoadConfig config)
        {
            if(t is TextToken)
            {
                res.Add(t as TextToken);
                return;
            }
            if(t is MetaToken)
            {
                Referent r = t.GetReferent();
                // Dates, URIs, phones and denominations are not broken into words, and neither are
                // geo entities when geo entities are used as terms.
                if (r is DateReferent || r is UriReferent || r is PhoneReferent || r is Dratalix.Ner.Denomination.DenominationReferent) return;
                if (r is GeoReferent && config.UseGeoAsTerm) return;

                MetaToken mt = t as MetaToken;
                // Skips meta tokens whose span is inverted or whose first child ends after the
                // last child begins.
                if (mt.BeginChar > mt.EndChar) return;
                if (mt.BeginToken != mt.EndToken)
                {
                    if (mt.BeginToken.EndChar > mt.EndToken.BeginChar) return;
                }
                int loopProtect = 0;
                for (Token tt = mt.BeginToken; tt != null; tt = tt.Next)
                {
                    _GetTextTokens(tt, res, config);
                    if (tt == mt.EndToken) break;
                    // Visits at most 51 children of one meta token, which also stops the walk if
                    // EndToken is never reached.
                    if (++loopProtect > 50) break;
                }
            }
        }

        /// <summary>
        /// Только слова или референты
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static List<ReferentToken> GetReferentTokens(Token t)
        {
            List<ReferentToken> res = new List<ReferentToken>();
            _GetRefTokens(t, res);
            return res;
        }

        static void _GetRefTokens(Token t, List<ReferentToken> res)
        {
            // A referent token is collected and then also searched below for nested referent
            // tokens.
            if(t is ReferentToken)
                res.Add(t as ReferentToken);
            if (t is MetaToken)
            {
                Referent r = t.GetReferent();
                // URIs and phones are collected but not searched inside.
                if (r is UriReferent || r is PhoneReferent) return;
                MetaToken mt = t as MetaToken;
                if (mt.BeginChar > mt.EndChar) return;
                if (mt.BeginToken.EndChar > mt.EndToken.BeginChar) return;
                int loopProtect = 0;
                for (Token tt = mt.BeginToken; tt != null; tt = tt.Next)
                {
                    _GetRefTokens(tt, res);
                    if (tt == mt.EndToken) break;
                    // Same cap of 51 children per meta token as in _GetTextTokens.
                    if (++loopProtect > 50) break;
                }
            }
        }

        static Processor m_ProcForPhone;
        /// <summary>
        /// Получить телефоны
        /// </summary>
        /// <param name="phone"></param>
        /// <returns></returns>
        public static List<string> GetPhones(string phone)
        {
            if (string.IsNullOrEmpty(phone)) return null;
            // Created on first use and reused afterwards; it holds only the phone analyser.
            if(m_ProcForPhone == null)
            {
                m_ProcForPhone = ProcessorService.CreateEmptyProcessor();
                m_ProcForPhone.AddAnalyzer(new Dratalix.Ner.Phone.PhoneAnalyzer());
            }

            List<string> res = new List<string>();

            phone = phone.Trim();

            // Three or four digits are returned as typed; any non-digit character gives null.
            if(phone.Length == 4 || phone.Length == 3)
            {
                for(int i = 0; i < phone.Length; i++)
                    if(!char.IsDigit(phone[i])) return null;
                res.Add(phone);
                return res;
            }

            AnalysisResult ar;
            try
            {
                // The text is analysed with "phone: " placed in front of it.
                ar = m_ProcForPhone.Process(new SourceOfAnalysis("phone: " + phone));
                if (ar == null) return null;
                foreach (Referent r in ar.Entities)
                {
                    if (r is PhoneReferent)
                    {
                        PhoneReferent pr = r as PhoneReferent;
                        StringBuilder tmp = new StringBuilder();
                        // Adds "+CC " only for country codes other than 7, then the number, then
                        // "*" and the extension if there is one; e.g. code 49, number 301234 and
                        // extension 12 give "+49 301234*12".
                        if (pr.CountryCode != null && pr.CountryCode != "7") tmp.AppendFormat("+{0} ", pr.CountryCode);
                        tmp.Append(pr.Number);
                        if (pr.AddNumber != null) tmp.AppendFormat("*{0}", pr.AddNumber);
                        res.Add(tmp.ToString());
                    }
                }
                if (res.Count > 0) return res;
            }
            catch (Exception ex)
            {
                ConsoleHelper.Write(string.Format("Analize phone '{0}': {1}", phone, ex.ToString()));
            }

            // When nothing was found or the analysis failed, each comma-separated part is tried on
            // its own and the results are joined.
            if (phone.Contains(","))
            {
                string[] ps = phone.Split(',');
                if (ps != null)
                {
                    foreach (string p in ps)
                    {
                        List<string> tmp = GetPhones(p);
                        if (tmp != null) res.AddRange(tmp);
                    }
                }
            }
            // Returns null rather than an empty list when nothing is found.
            return res.Count > 0 ? res : null;
        }

        static Processor m_ProcForMails;
        /// <summary>
        /// Поучить почтовые адрсеа
        /// </summary>
        /// <param name="addr"></param>
        /// <returns></returns>
        public static List<string> GetEmails(string addr)
        {
            // Created on first use and reused afterwards; it holds only the URI analyser and is
            // shared with IsPureEmail.
            if (m_ProcForMails == null)
            {
                m_ProcForMails = ProcessorService.CreateEmptyProcessor();
                m_ProcForMails.AddAnalyzer(new Dratalix.Ner.Uri.UriAnalyzer());
            }

            List<string> res = new List<string>();

            try
            {
                AnalysisResult ar = m_ProcForMails.Process(new SourceOfAnalysis(addr));
                if (ar != null)
                {
                    foreach (Referent r in ar.Entities)
                    {
                        if (r is UriReferent) 
                        {
                            UriReferent u = r as UriReferent;
                            // Only mailto entities count; other URIs are ignored.
                            if (u.Scheme == "mailto")
                                res.Add(u.Value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ConsoleHelper.Write(string.Format("Analize address '{0}': {1}", addr, ex.ToString()));
            }
            // Returns an empty list, not null, when no addresses are found or the analysis fails.
            return res;
        }

        /// <summary>
        /// Есть ли только адрес
        /// </summary>
        /// <param name="addr"></param>
        /// <returns></returns>
        public static bool IsPureEmail(string addr)
        {
            // GetEmails is called only to create the shared processor, and its result is
            // discarded.
            if (m_ProcForMails == null) GetEmails(addr);
            try
            {
                AnalysisResult ar = m_ProcForMails.Process(new SourceOfAnalysis(addr));
                if (ar == null) return false;
                bool has = false;
                for (Token t = ar.FirstToken; t != null; t = t.Next)
                {
                    // Any number token, or any text token containing letters, means the string
                    // holds more than an address. A true result also needs at least one mailto
                    // entity, so text made only of punctuation gives false.
                    if (t is NumberToken) return false;
                    if (t is TextToken && t.Chars.IsLetter) return false;
                    if(t.GetReferent() is UriReferent && (t.GetReferent() as UriReferent).Scheme == "mailto")
                        has = true;
                }
                return has;
            }
            catch (Exception ex)
            {
                ConsoleHelper.Write(string.Format("Analize address '{0}': {1}", addr, ex.ToString()));
                return false;
            }
        }

        /// <summary>
        /// The two strings are paired by index: each Cyrillic capital looks like the Latin capital
        /// at the same position in m_LatChars.
        /// </summary>
        static string m_RusChars = "АВЕКМНОРСТУХ";
        static string m_LatChars = "ABEKMHOPCTYX";

        /// <summary>
        /// Коррекция транслита
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string CorrectLatinTransliteralToRussian(string text)
        {
            bool hasRus = false;
            foreach (char ch in text)
            {
                // A Latin letter outside the look-alike set leaves the text unchanged. Lowercase
                // Latin letters count as outside, because the lists hold capitals only.
                if (Char.IsLetter(ch) && LanguageHelper.IsLatinChar(ch))
                {
                    if (m_LatChars.IndexOf(ch) >= 0) hasRus = true;
                    else return text;
                }
            }

            // Converts only when at least one look-alike Latin letter was seen; e.g. "MOCKBA"
            // becomes fully Cyrillic, while "MOSCOW" stays as it is because S has no pair.
            if (!hasRus) return text;
            StringBuilder res = new StringBuilder();
            foreach (char ch in text)
            {
                int i = m_LatChars.IndexOf(ch);
                if (i >= 0) res.Append(m_RusChars[i]);
                else res.Append(ch);
            }
            return res.ToString();
        }

        /// <summary>
        /// Коррекция транслита
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string CorrectRussianTransliteralToLatin(string text)
        {
            bool hasRus = false;
            foreach (char ch in text)
            {
                // Mirrors the method above: any Cyrillic letter without a Latin look-alike,
                // including any lowercase one, leaves the text unchanged.
                if (Char.IsLetter(ch) && LanguageHelper.IsCyrillicChar(ch))
                {
                    if (m_RusChars.IndexOf(ch) >= 0) hasRus = true;
                    else return text;
                }
            }

            if (!hasRus) return text;
            StringBuilder res = new StringBuilder();
            foreach (char ch in text)
            {
                int i = m_RusChars.IndexOf(ch);
                // Each Cyrillic look-alike is swapped for its Latin pair, and every other
                // character is copied unchanged.
                if (i >= 0) res.Append(m_LatChars[i]);
                else res.Append(ch);
            }
            return res.ToString();
        }
    }
}
