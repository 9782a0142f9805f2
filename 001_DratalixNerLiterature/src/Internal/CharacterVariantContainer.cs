/*
 * Keeps every registered CharacterVariant in All and indexes them in buckets keyed by the first
 * value of their first item's CharItem. Register reuses an existing variant that has the same item
 * count and pairwise-equal items, merging occurrences into it, and creates and indexes a new one
 * only otherwise. Find and FindOnFirst add an empty bucket when a key is missing. MergeCharItems
 * redirects items from one CharItem to another and moves that item's bucket to the new key.
 */
using System;
using System.Collections.Generic;
using Dratalix.Ner;

namespace Dratalix.Ner.Literature.Internal
{
    class CharacterVariantContainer
    {
        SortedDictionary<string, List<CharacterVariant>> m_HashByFirst = new SortedDictionary<string, List<CharacterVariant>>();
        public List<CharacterVariant> All = new List<CharacterVariant>();

        /// <summary>
        /// Every item pointing at ci2 is rewritten to ci. The ci2 bucket is re-keyed under ci's
        /// first value and appended to any existing bucket, so equal variants may then sit in one
        /// bucket twice.
        /// </summary>
        public void MergeCharItems(CharItem ci, CharItem ci2)
        {
            List<CharacterVariant> li = null;
            if (m_HashByFirst.TryGetValue(ci2.Values[0], out li))
                m_HashByFirst.Remove(ci2.Values[0]);
            foreach (CharacterVariant v in All)
            {
                for (int i = 0; i < v.Items.Count; i++)
                {
                    if (v.Items[i].Item == ci2)
                        v.Items[i].Item = ci;
                }
            }
            List<CharacterVariant> li2;
            if (li != null)
            {
                li2 = null;
                if (m_HashByFirst.TryGetValue(ci.Values[0], out li2))
                    li2.AddRange(li);
                else
                    m_HashByFirst.Add(ci.Values[0], li);
            }
        }
        /// <summary>
        /// Returns the live bucket, so callers' changes affect the index; a missing key gains an
        /// empty list.
        /// </summary>
        public List<CharacterVariant> FindOnFirst(CharItem item)
        {
            List<CharacterVariant> li = null;
            if (!m_HashByFirst.TryGetValue(item.Values[0], out li))
                m_HashByFirst.Add(item.Values[0], li = new List<CharacterVariant>());
            return li;
        }
        public CharacterVariant Find(List<CharItemVar> items)
        {
            if (items == null || items.Count == 0)
                return null;
            List<CharacterVariant> li = null;
            if (!m_HashByFirst.TryGetValue(items[0].Item.Values[0], out li))
                m_HashByFirst.Add(items[0].Item.Values[0], li = new List<CharacterVariant>());
            foreach (var v in li)
            {
                if (v.Items.Count == items.Count && CharItemVar.IsEquals(v.Items[0], items[0]))
                {
                    int i;
                    for (i = 1; i < items.Count; i++)
                    {
                        if (!CharItemVar.IsEquals(v.Items[i], items[i]))
                            break;
                    }
                    if (i >= items.Count)
                        return v;
                }
            }
            return null;
        }
        /// <summary>
        /// On a match, occurrences of each passed item are added to the stored item and the passed
        /// list is not kept. Otherwise the passed items become the new variant's items.
        /// </summary>
        public CharacterVariant Register(List<CharItemVar> items)
        {
            CharacterVariant cv = Find(items);
            if (cv != null)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    cv.Items[i].AddOccures(items[i]);
                }
                return cv;
            }
            cv = new CharacterVariant();
            cv.Items.AddRange(items);
            All.Add(cv);
            List<CharacterVariant> li = null;
            if (!m_HashByFirst.TryGetValue(items[0].Item.Values[0], out li))
                m_HashByFirst.Add(items[0].Item.Values[0], li = new List<CharacterVariant>());
            li.Add(cv);
            return cv;
        }
    }
}
