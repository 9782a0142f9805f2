/*
 * Keeps counted pairs of characters and merges duplicate characters in a list. Add records an
 * unordered pair and raises its count when it repeats. Del drops every pair that touches a
 * character, and GetOthers lists each distinct partner of one character. MergeDublicates works on
 * the list in place: it first merges fully equivalent entries, then repeatedly folds into each
 * character the others that can merge with it and with one another, and finally removes entries
 * whose Real is set.
 */
using System;
using System.Collections.Generic;

using Dratalix.Ner;
using Dratalix.Ner.Core;

namespace Dratalix.Ner.Literature.Internal
{
    class MergeContainer
    {
        public List<CharacterPair> Pairs = new List<CharacterPair>();
        
        /// <summary>
        /// Pairs are unordered, so (a,b) and (b,a) share one entry, and a character paired with
        /// itself is ignored. Example: Add(a,b) then Add(b,a) leaves one pair with Count 2.
        /// </summary>
        public void Add(CharacterEx ch1, CharacterEx ch2)
        {
            if (ch1 == ch2) 
                return;
            foreach (CharacterPair p in this.Pairs) 
            {
                if ((p.Char1 == ch1 && p.Char2 == ch2) || (p.Char2 == ch1 && p.Char1 == ch2)) 
                {
                    p.Count++;
                    return;
                }
            }
            this.Pairs.Add(new CharacterPair() { Char1=ch1, Char2=ch2, Count=1 });
        }
        
        public void Del(CharacterEx ch)
        {
            // Walks backwards so RemoveAt does not shift entries that are still to be checked.
            for (int i = this.Pairs.Count - 1; i >= 0; i--) 
            {
                if (this.Pairs[i].Char1 == ch || this.Pairs[i].Char2 == ch) 
                    this.Pairs.RemoveAt(i);
            }
        }
        
        public List<CharacterEx> GetOthers(CharacterEx ch)
        {
            // Stays null, not empty, when ch is in no pair, so callers must check for null.
            List<CharacterEx> res = null;
            foreach (CharacterPair p in this.Pairs) 
            {
                if (p.Char1 == ch) 
                {
                    if (res == null) 
                        res = new List<CharacterEx>();
                    if (!res.Contains(p.Char2)) 
                        res.Add(p.Char2);
                }
                else if (p.Char2 == ch) 
                {
                    if (res == null) 
                        res = new List<CharacterEx>();
                    if (!res.Contains(p.Char1)) 
                        res.Add(p.Char1);
                }
            }
            return res;
        }
        
        public class CharacterPair 
        {
            public CharacterEx Char1;
            public CharacterEx Char2;
            public int Count;
            
            public override string ToString()
            {
                return string.Format("{0}: {1} + {2}", this.Count, this.Char1.ToStringEx(true, null, 0), this.Char2.ToStringEx(true, null, 0));
            }
        }

        public static void MergeDublicates(List<CharacterEx> chars)
        {
            List<CharacterEx> eqs = new List<CharacterEx>();
            // Entries with a non-null Real are skipped on both sides of the comparison.
            for (int i = 0; i < chars.Count - 1; i++) 
            {
                if (chars[i].Real != null)
                    continue;
                for (int j = i + 1; j < chars.Count; j++) 
                {
                    if (chars[j].Real != null)
                        continue;
                    if (chars[j].IsFullEquivalentWith(chars[i])) 
                    {
                        chars[i].MergeWith(chars[j]);
                        chars.RemoveAt(j);
                        // Steps back so the entry that slid into slot j after the removal is still
                        // compared.
                        j--;
                    }
                }
            }
            foreach (CharacterEx ch in chars) 
            {
                if (ch.Real != null)
                    continue;
                // Each round gathers every other character with a null Real that can merge with
                // ch. It merges them only if every pair among them can also merge, so a single
                // conflicting pair stops merging into ch.
                while (true) 
                {
                    eqs.Clear();
                    foreach (CharacterEx cc in chars) 
                    {
                        if (cc != ch && cc.Real == null && cc.CanBeMergedByResult(ch) && !cc.CanNotBeEqual(ch)) 
                            eqs.Add(cc);
                    }
                    if (eqs.Count < 1) 
                        break;
                    bool can = true;
                    for (int i = 0; i < eqs.Count - 1; i++) 
                    {
                        for (int j = i + 1; j < eqs.Count; j++) 
                        {
                            if (can) 
                            {
                                if (!eqs[i].CanBeMergedByResult(eqs[j])) 
                                    can = false;
                                else if (eqs[i].CanNotBeEqual(eqs[j])) 
                                    can = false;
                            }
                        }
                    }
                    if (!can) 
                        break;
                    foreach (CharacterEx ee in eqs) 
                    {
                        ch.MergeWith(ee);
                    }
                }
            }
            // Walks backwards and removes every entry left with a non-null Real.
            for (int i = chars.Count - 1; i >= 0; i--) 
            {
                if (chars[i].Real != null)
                    chars.RemoveAt(i);
            }
        }
    }
}
