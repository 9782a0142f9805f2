/*
 * Finds organizations in a token chain in two passes. The first pass attaches every span that is
 * not a unit, registers its referent and embeds it in the kit. The second pass visits each
 * embedded organization token and tries to attach a unit written just before it. When the unit has
 * no superior yet and the ownership check allows it, the organization becomes that superior.
 * Progress is shared across both passes: the token count is doubled and the position counter is
 * not reset between them.
 */
using System;
using System.Collections.Generic;
using Dratalix.Ner.Core;
using Dratalix.Ner.Metadata;
using Dratalix.Ner.Org.Internal;

namespace Dratalix.Ner.Org
{
    /// <summary>
    /// Анализатор организаций: тип из списка, название в кавычках или с большой буквы, номер;
    /// подразделение, написанное прямо перед организацией, подчиняется ей
    /// </summary>
    public partial class OrganizationAnalyzer : Analyzer
    {
        public const string ANALYZER_NAME = "ORGANIZATION";

        public override string Name { get { return ANALYZER_NAME; } }

        public override string Caption { get { return "Организации"; } }

        public override string Description { get { return "Организации и их подразделения"; } }

        public override int ProgressWeight { get { return 5; } }

        public override ICollection<ReferentClass> TypeSystem
        {
            // A new one-element array is built on every call.
            get { return new ReferentClass[] { MetaOrganization.GlobalMeta }; }
        }

        public override Referent CreateReferent(string type)
        {
            if (type == OrganizationReferent.OBJ_TYPENAME)
                return new OrganizationReferent();
            return null;
        }

        public override Analyzer Clone()
        {
            return new OrganizationAnalyzer();
        }

        /// <summary>
        /// Способ выделения организации
        /// </summary>
        public enum AttachType
        {
            Normal
        }

        /// <summary>
        /// Зарегистрировать анализатор
        /// </summary>
        public static void Initialize()
        {
            ProcessorService.RegisterAnalyzer(new OrganizationAnalyzer());
        }

        public override void Process(AnalysisKit kit)
        {
            AnalyzerData ad = kit.GetAnalyzerData(this);
            // The token count sets the progress range. With 50 tokens, the first pass reports
            // 0..49 of 100 and the second pass continues with 50..99.
            int max = 0;
            for (Token t = kit.FirstToken; t != null; t = t.Next)
                max++;
            // 1. Организации (не подразделения)
            int pos = 0;
            for (Token t = kit.FirstToken; t != null; t = t.Next, pos++)
            {
                if (!this.OnProgress(pos, max * 2, kit))
                    return;
                ReferentToken rt = this.TryAttachOrg(t, AttachType.Normal, null, false, -1);
                // Units are skipped here; they are handled only in the second pass, once the
                // organization after them is already embedded.
                if (rt == null || (rt.Referent as OrganizationReferent).Profiles.Contains(OrgProfile.Unit))
                    continue;
                this._register(ad, rt);
                // Setting t to rt makes the next step continue from rt.Next, so tokens inside the
                // attached span are not tried again as starts.
                t = rt;
            }
            // 2. Подразделения перед организациями
            for (Token t = kit.FirstToken; t != null; t = t.Next, pos++)
            {
                if (!this.OnProgress(pos, max * 2, kit))
                    return;
                OrganizationReferent org = t.GetReferent() as OrganizationReferent;
                // Only ReferentTokens carrying an organization qualify, which in practice means
                // spans embedded earlier.
                if (org == null || !(t is ReferentToken))
                    continue;
                ReferentToken dep = this.TryAttachOrgBefore(t);
                if (dep == null)
                    continue;
                OrganizationReferent d = dep.Referent as OrganizationReferent;
                // An existing superior is kept. Higher is assigned before the overlap check below,
                // so it can be set even on a unit that is then not registered.
                if (d.Higher == null && OrgOwnershipHelper.CanBeHigher(org, d, false))
                    d.Higher = org;
                // A unit ending at or after the organization's first character would overlap it,
                // so it is not registered.
                if (dep.EndChar >= t.BeginChar)
                    continue;
                this._register(ad, dep);
            }
        }

        void _register(AnalyzerData ad, ReferentToken rt)
        {
            // The registered referent can differ from the one passed in. The token is rebound to
            // it before its occurrence is recorded and the token is embedded.
            rt.Referent = ad.RegisterReferent(rt.Referent);
            rt.Referent.AddOccurenceOfRefTok(rt);
            rt.Kit.EmbedToken(rt);
        }

        /// <summary>
        /// Выделить организацию (или подразделение), начинающуюся с t: тип, номер, название в кавычках
        /// или словами с большой буквы
        /// </summary>
        /// <param name="t">начальный токен</param>
        /// <param name="attachTyp">способ выделения</param>
        /// <param name="ext">организация, к которой добавляются атрибуты (null - новая)</param>
        /// <param name="isAdditionalAttach">повторное выделение</param>
        /// <param name="step">шаг анализа (-1 - любой)</param>
        ReferentToken TryAttachOrg(Token t, AttachType attachTyp, OrganizationReferent ext = null, bool isAdditionalAttach = false, int step = -1)
        {
            OrgItemTypeToken typ = OrgItemTypeToken.TryAttach(t, true);
            if (typ == null)
                return null;
            // With ext, the type, number and name are added to an existing organization instead of
            // a new one.
            OrganizationReferent org = ext ?? new OrganizationReferent();
            org.AddTypeStr(typ.Typ);
            org.AddProfile(typ.Profile);
            Token end = typ.EndToken;
            OrgItemNumberToken num = OrgItemNumberToken.TryAttach(end.Next, false, typ);
            if (num != null)
            {
                org.Number = num.Number;
                end = num.EndToken;
            }
            string name = null;
            Token tt = end.Next;
            // A quoted name counts only if its opening bracket is on the same line as the type.
            if (tt != null && !tt.IsNewlineBefore && BracketHelper.CanBeStartOfSequence(tt, true, false))
            {
                BracketSequenceToken br = BracketHelper.TryParse(tt, BracketParseAttr.NearCloseBracket, 20);
                // A closing bracket right after the opening one means empty quotes, which give no
                // name.
                if (br != null && br.EndToken.Previous != tt)
                {
                    name = MiscHelper.GetTextValue(tt.Next, br.EndToken.Previous, GetTextAttr.No);
                    end = br.EndToken;
                }
            }
            else if (!typ.IsDep)
            {
                // название без кавычек - слова с большой буквы на той же строке
                Token last = null;
                // Takes at most four capitalized words. It stops at a newline, a non-text or
                // non-letter token, a lowercase word, a preposition, or a word that itself starts
                // another organization type.
                for (int i = 0; tt != null && i < 4; tt = tt.Next, i++)
                {
                    if (tt.IsNewlineBefore || !(tt is TextToken) || !tt.Chars.IsLetter || tt.Chars.IsAllLower)
                        break;
                    if (tt.GetMorphClassInDictionary().IsPreposition || OrgItemTypeToken.TryAttach(tt, false) != null)
                        break;
                    last = tt;
                }
                if (last != null)
                {
                    name = MiscHelper.GetTextValue(end.Next, last, GetTextAttr.No);
                    end = last;
                }
            }
            // A type alone is not enough; at least a name or a number is required. AddName can
            // therefore receive null when only a number was found.
            if (name == null && org.Number == null)
                return null;
            org.AddName(name);
            return new ReferentToken(org, t, end);
        }

        /// <summary>
        /// Подразделение по типу (с номером), стоящему перед организацией
        /// </summary>
        /// <param name="typ">тип подразделения</param>
        /// <param name="higher">вышестоящая организация (может быть null)</param>
        ReferentToken TryAttachDepBeforeOrg(OrgItemTypeToken typ, OrganizationReferent higher)
        {
            // Returns null for types that are not departments; otherwise the resulting span covers
            // exactly the type tokens.
            if (typ == null || !typ.IsDep)
                return null;
            OrganizationReferent dep = new OrganizationReferent();
            dep.AddTypeStr(typ.Typ);
            dep.AddProfile(OrgProfile.Unit);
            if (typ.Number != null)
                dep.Number = typ.Number;
            if (higher != null && OrgOwnershipHelper.CanBeHigher(higher, dep, false))
                dep.Higher = higher;
            return new ReferentToken(dep, typ.BeginToken, typ.EndToken);
        }
    }
}
