/*
 * Looks backward from an organization token for words in front of it that form a larger or
 * subordinate organization together with it. A first backward pass checks each start position for
 * numbers, type words and a numbered unit form built on two fixed keywords. It then calls the
 * general organization attacher and keeps a result only if that result ends inside the span of t.
 * An organization found just before t may instead get t's organization set as its higher unit,
 * which changes that referent. A second pass picks a type phrase ending in the same span and, when
 * it is a department type, passes it to the department attacher.
 */
using System;
using Dratalix.Ner.Core;
using Dratalix.Ner.Core.Internal;
using Dratalix.Ner.Org.Internal;
using Dratalix.Ner.Geo.Internal;
using Dratalix.Ner.Geo;
using Dratalix.Ner.Person;
using Dratalix.Ner.Person.Internal;
using Dratalix.Ner.Mail;
using Dratalix.Ner.Decree;

namespace Dratalix.Ner.Org
{
    /// <summary>
    /// Анализатор организаций
    /// </summary>
    public partial class OrganizationAnalyzer : Analyzer
    {
        /// <summary>
        /// Returns a token that begins before t, or null. The only path that changes an existing
        /// referent is the Higher assignment further down.
        /// </summary>
        private ReferentToken TryAttachOrgBefore(Token t)
        { 
            // An entity other than an organization directly before t blocks the search. An
            // organization there is allowed and is stepped over below.
            if (t == null || t.Previous == null || ((t.Previous is ReferentToken) && !(t.Previous.GetReferent() is OrganizationReferent))) 
                return null;
            OrganizationReferent v0 = t.GetReferent() as OrganizationReferent;
            // Results must end between lev and rev. For example, if the previous token ends at
            // char 40 and t ends at 70, a match ending at 35 or at 75 is rejected.
            int lev = t.Previous.EndChar;
            int rev = t.EndChar;
            // бывает ДЕПАРТАМЕНТ ОСВІТИ І НАУКИ, МОЛОДІ ТА СПОРТУ
            Token tt = t.Previous;
            // For a pattern such as two organizations joined in a row, the window moves back one
            // token so that the earlier organization can be absorbed too.
            if ((tt is ReferentToken) && (tt.GetReferent() is OrganizationReferent) && tt.Previous != null) 
            {
                lev = tt.Previous.EndChar;
                tt = tt.Previous;
            }
            ReferentToken res = null;
            for (; tt != null; tt = tt.Previous) 
            {
                // A gap of more than one whitespace character after a token stops the search. The
                // second pass uses the same test.
                if (tt.WhitespacesAfterCount > 1) 
                    break;
                int cou = 0;
                Token tt0 = tt;
                string num = null;
                Token numBeg = null;
                // The inner scan goes back from tt over plain words. It records at most one
                // number, and tt0 marks the token just before that number.
                for (Token tt1 = tt; tt1 != null; tt1 = tt1.Previous) 
                {
                    if (tt1.WhitespacesAfterCount > 1 || (tt1 is ReferentToken)) 
                        break;
                    if (tt1.IsHiphen || tt1.IsChar('.')) 
                    {
                    }
                    else if (tt1 is NumberToken) 
                    {
                        if (num != null) 
                            break;
                        num = (tt1 as NumberToken).Value.ToString();
                        numBeg = tt1;
                        tt0 = tt1.Previous;
                    }
                    else 
                    {
                        Internal.OrgItemNumberToken nt = Internal.OrgItemNumberToken.TryAttach(tt1, false, null);
                        if (nt != null) 
                        {
                            num = nt.Number;
                            numBeg = nt.EndToken;
                            tt0 = tt1.Previous;
                        }
                        else 
                        {
                            // More than ten plain words means nothing nearby can start an
                            // organization.
                            if ((++cou) > 10) 
                                break;
                            if (tt1.IsValue("НАПРАВЛЕНИЕ", "НАПРЯМОК")) 
                            {
                                // The unit form needs a number. It can come after the keyword,
                                // already recorded by this scan, or directly before it within
                                // three whitespace characters. The returned token then reaches to
                                // the end of the number, or starts at the preceding number.
                                if (num != null || ((tt1.Previous is NumberToken) && tt1.WhitespacesBeforeCount < 3)) 
                                {
                                    OrganizationReferent dir0 = new OrganizationReferent();
                                    dir0.AddProfile(OrgProfile.Unit);
                                    dir0.AddTypeStr((tt1.Morph.Language.IsUa ? "НАПРЯМОК" : "НАПРАВЛЕНИЕ").ToLower());
                                    ReferentToken rt = new ReferentToken(dir0, tt1, tt1);
                                    if (numBeg != null && num != null) 
                                    {
                                        dir0.AddSlot("NUMBER", num, false, 0);
                                        rt.EndToken = numBeg;
                                        return rt;
                                    }
                                    else if ((tt1.Previous is NumberToken)) 
                                    {
                                        rt.BeginToken = tt1.Previous;
                                        dir0.AddSlot("NUMBER", (tt1.Previous as NumberToken).Value.ToString(), false, 0);
                                        return rt;
                                    }
                                }
                            }
                            Dratalix.Morph.MorphClass mc = tt1.GetMorphClassInDictionary();
                            if (mc.IsVerb && !mc.IsPreposition) 
                                break;
                            Internal.OrgItemTypeToken ot = Internal.OrgItemTypeToken.TryAttach(tt1, true);
                            // If the first word scanned is not a type start, the scan stops. Later
                            // words without a type are skipped.
                            if (ot == null || ot.BeginToken != tt1) 
                            {
                                if (cou != 1) 
                                    continue;
                                break;
                            }
                            // A type phrase ending right before the recorded number moves the
                            // outer start position back to the type's first token.
                            if (ot.EndToken == tt0) 
                                tt = tt1;
                        }
                    }
                }
                if (tt.GetReferent() is OrganizationReferent) 
                {
                    if (v0 != null) 
                    {
                        OrganizationReferent ddd = tt.GetReferent() as OrganizationReferent;
                        // The earlier organization is linked under t's organization only when it
                        // has no higher unit yet and the ownership check allows it. The returned
                        // token spans from tt through t.
                        if (ddd.Higher == null && Internal.OrgOwnershipHelper.CanBeHigher(v0, ddd, false)) 
                        {
                            ddd.Higher = v0;
                            return new ReferentToken(ddd, tt, t);
                        }
                    }
                }
                if (tt is ReferentToken) 
                    break;
                // A match must begin exactly at tt. A match starting later ends the whole search
                // with null, and one ending outside the window ends the first pass.
                ReferentToken r0 = TryAttachOrg(tt, AttachType.Normal, null, false, -1);
                if (r0 != null) 
                {
                    if (r0.BeginToken != tt) 
                        return null;
                    if (r0.EndChar < lev || r0.EndChar > rev) 
                        break;
                    OrganizationReferent o0 = r0.Referent as OrganizationReferent;
                    // A match ending in an organization that is its own direct higher unit, with a
                    // further higher level above it, is returned at once.
                    if (o0.Higher != null && o0.Higher.Higher != null && o0.Higher == r0.EndToken.GetReferent()) 
                        return r0;
                    if (r0.BeginChar < t.BeginChar) 
                        return r0;
                    res = r0;
                }
                else if ((tt is TextToken)) 
                {
                    // Brackets are stepped over. Any other non-letter, or a verb, adverb or
                    // conjunction, ends the first pass.
                    if (!tt.Chars.IsLetter) 
                    {
                        if (true == Dratalix.Ner.Core.BracketHelper.IsBracket(tt, false)) 
                            continue;
                        break;
                    }
                    Dratalix.Morph.MorphClass mc = tt.GetMorphClassInDictionary();
                    if (mc.IsVerb && !mc.IsPreposition) 
                        break;
                    if (mc.IsAdverb || mc.IsConjunction) 
                        break;
                }
                else
                    break;
            }
            // If res is still set here, the method returns null.
            if (res != null) 
                return null;
            OrgItemTypeToken dt = null;
            // The second pass skips numbers, periods and hyphens, and stops at the first token
            // that is not a letter word.
            for (tt = t.Previous; tt != null; tt = tt.Previous) 
            {
                if (tt.WhitespacesAfterCount > 1) 
                    break;
                else if (!(tt is NumberToken) && !tt.IsChar('.') && !tt.IsHiphen) 
                {
                    if (!(tt is TextToken) || !tt.Chars.IsLetter) 
                        break;
                    Internal.OrgItemTypeToken ot = Internal.OrgItemTypeToken.TryAttach(tt, true);
                    if (ot != null) 
                    {
                        // A number right after the type phrase becomes part of it. A plain number
                        // counts only when fewer than two whitespace characters separate it from
                        // the type.
                        Internal.OrgItemNumberToken nu = Internal.OrgItemNumberToken.TryAttach(ot.EndToken.Next, true, ot);
                        if (nu != null) 
                        {
                            ot.EndToken = nu.EndToken;
                            ot.Number = nu.Number;
                        }
                        else if ((ot.EndToken.Next is NumberToken) && ot.WhitespacesAfterCount < 2) 
                        {
                            ot.EndToken = ot.EndToken.Next;
                            ot.Number = (ot.EndToken as NumberToken).Value.ToString();
                        }
                        // A type that starts after one already chosen ends the scan. The type must
                        // also end inside the window.
                        if (dt != null && ot.BeginChar > dt.BeginChar) 
                            break;
                        if (ot.EndChar < lev || ot.EndChar > rev) 
                            break;
                        dt = ot;
                    }
                }
            }
            // Only a department type leads to a result. Any other type leaves res null.
            if (dt != null && dt.IsDep) 
                res = TryAttachDepBeforeOrg(dt, null);
            return res;
        }
    }
}
