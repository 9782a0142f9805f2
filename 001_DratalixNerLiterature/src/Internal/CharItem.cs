/*
 * Groups name and attribute tokens into CharItem records. A dictionary maps normalised key strings
 * to items, so later spellings of the same person resolve to an existing item. TryParse takes the
 * tokens parsed at a position and builds lookup keys for each one. It then either extends the
 * first matching item or creates a new item. Each token adds a CharItemVar to the caller's list.
 * Name tokens with full values also get a FullVariant item, which is resolved through the same
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Dratalix.Ner;
using Dratalix.Ner.Core;
using Dratalix.Ner.Core.Internal;
using Dratalix.Morph;

namespace Dratalix.Ner.Literature.Internal
{
	/// <summary>
	/// Кто-то: имя/фамилия/отчество/просто атрибут.
	/// </summary>
	class CharItem
	{
		// Возможные имена, фамилии и отчества одного и того же
		public List<String> Values = new List<String>();
		
		// Где встречается
		public OccuresContainer Occures = new OccuresContainer();
		
		public CharItem FullVariant = null;

        #region Debug
        public override string ToString()
        {
            StringBuilder tmp = new StringBuilder();
            foreach (String v in this.Values)
            {
                // Values are compared by string value, so a later value equal to the first gets no
                // slash before it.
                if (v != this.Values[0]) tmp.Append("/");
                tmp.Append(v);
            }
            if (this.FullVariant != null) 
                tmp.AppendFormat(" FULL: {0}", this.FullVariant.Values[0]);
            return tmp.ToString();
        }
        #endregion
	}
	
	class CharItemContainer
	{
		public List<CharItem> Items = new List<CharItem>();
		
		SortedDictionary<String, CharItem> m_Dic = new SortedDictionary<String, CharItem>();
		
		public CharItem CreateFirstPersonItem(MorphGender gender)
		{
			CharItem ch;
			// The first-person item is keyed by the literal "Я" and is created once per container.
			if (m_Dic.TryGetValue("Я", out ch)) 
				return ch;
			ch = new CharItem();
			ch.Values.Add("Я");
			m_Dic.Add(ch.Values[0], ch);
			Items.Add(ch);
			return ch;
		}
		
		/// <summary>
		/// Normalises each name so that spelling variants share a key. Runs of equal letters
		/// collapse to one; the index steps back, so "ННН" gives "Н". Ъ and Ь are dropped, Э/А/О
		/// become Е, and Ы becomes И. For example, "ИВАННА" becomes "ИВАНА" and then "ИВЕНЕ".
		/// </summary>
		static void _createKeyStrings(List<String> names, List<String> res)
		{
			StringBuilder ki = new StringBuilder();
			foreach (String v in names)
			{
				ki.Length = 0;
				ki.Append(v);
				int i;
				for (i = 0; i < ki.Length - 1; i++) 
				{
					if (ki[i] == ki[i + 1]) 
					{
						ki.Remove(i, 1);
						i--;
					}
				}
				for (i = 0; i < ki.Length; i++) 
				{
					if (ki[i] == 'Ъ' || ki[i] == 'Ь') 
					{
						ki.Remove(i, 1);
						i--;
					}
					else if (ki[i] == 'Э' || ki[i] == 'А' || ki[i] == 'О') 
						ki[i] = 'Е';
					else if (ki[i] == 'Ы') 
						ki[i] = 'И';
				}
				// Trailing vowels are cut, but the loop stops at index 3, so a key never becomes
				// shorter than three characters.
				for (i = ki.Length - 1; i >= 3; i--) 
				{
					if (!LanguageHelper.IsCyrillicVowel(ki[i])) break;
					ki.Length -= 1;
				}
				// The result is empty only when the name had nothing but Ъ/Ь; the raw name is used
				// then. Duplicate keys are skipped.
				String res0 = ki.Length == 0 ? v : ki.ToString();
				if (!res.Contains(res0)) 
					res.Add(res0);
			}
		}
		
		/// <summary>
		/// Распарсить имена и привязать к существующим
		/// </summary>
		/// <param name="t">где начинается</param>
		/// <param name="res">результат</param>
		/// <returns>декларированная ссылка на метатокен либо null</returns>
		public MetaToken TryParse(Token t, List<CharItemVar> res, CharacterVariantContainer cvCnt)
		{
			List<CharItemToken> items = CharItemToken.TryParseList(t);
			if (items == null) 
				return null;
			List<String> keys = new List<String>();
			List<CharItem> find;
			CharItem ch;
			foreach (CharItemToken it in items)
			{
				keys.Clear();
				if (it.Typ == CharItemType.Attr) 
				{
					// Attribute tokens are looked up by their raw values, without normalisation.
					keys.AddRange(it.Values);
				}
				else
					_createKeyStrings(it.Values, keys);
				// find gathers the distinct items hit by any key; only find[0] is used below.
				find = null;
				foreach (String v in keys)
				{
					if (m_Dic.TryGetValue(v, out ch)) 
					{
						if (find == null) 
							find = new List<CharItem>();
						if (!find.Contains(ch)) 
							find.Add(ch);
					}
				}
				if (find == null) 
				{
					// An unmatched token containing "Я" ends the call with null. Entries already
					// added to res for earlier tokens stay there.
					if (it.Values.Contains("Я")) 
						return null;
					CharItem newItem = new CharItem();
					newItem.Values.AddRange(it.Values);
					newItem.Occures.AddOccur(it);
					Items.Add(newItem);
					foreach (String v in keys)
					{
						// Every key missed the lookup and the keys list has no duplicates, so Add
						// cannot hit an existing key here.
						m_Dic.Add(v, newItem);
					}
					res.Add(new CharItemVar(newItem, it));
					// Full values resolve like the short ones. The first match is reused;
					// otherwise a new item is made, which records no occurrence.
					if (it.FullValues.Count > 0) 
					{
						keys.Clear();
						_createKeyStrings(it.FullValues, keys);
						find = null;
						foreach (String v in keys)
						{
							if (m_Dic.TryGetValue(v, out ch)) 
							{
								if (find == null) 
									find = new List<CharItem>();
								if (!find.Contains(ch)) 
									find.Add(ch);
							}
						}
						if (find == null) 
						{
							CharItem newFull = new CharItem();
							newFull.Values.AddRange(it.FullValues);
							Items.Add(newFull);
							foreach (String v in keys)
							{
								m_Dic.Add(v, newFull);
							}
							newItem.FullVariant = newFull;
                        }
						else
							newItem.FullVariant = find[0];
					}
				}
				else if (find.Count >= 1) 
				{
					// Unknown keys become aliases of the matched item, so the next lookup of that
					// spelling hits directly.
					foreach (String v in keys)
					{
						if (!m_Dic.ContainsKey(v)) 
							m_Dic.Add(v, find[0]);
					}
					find[0].Occures.AddOccur(it);
					res.Add(new CharItemVar(find[0], it));
				}
			}
			// The span runs from the first token's begin to the last token's end, and the morph is
			// taken from the first token.
			MetaToken res0 = new MetaToken(items[0].BeginToken, items[items.Count - 1].EndToken);
			res0.Morph = items[0].Morph;
			return res0;
		}
	}
}
