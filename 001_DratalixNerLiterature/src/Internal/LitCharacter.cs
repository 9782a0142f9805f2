/*
 * Models one literary character as a list of CharacterVariant records, with derived gender and
 * mention count, and converts it into a CharacterReferent. CreateReferent fills NAME, NAME1, EMO
 * and ATTR slots from the variants and picks a character type. CanBeOneCharacter scores whether
 * two characters may be the same person. MergeWith moves the variants across and points each one
 * at its new owner. CompareTo puts higher mention counts first.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Dratalix.Morph;
using Dratalix.Ner;
using Dratalix.Ner.Person;
using Dratalix.Ner.Person.Internal;
using Dratalix.Ner.Core;

namespace Dratalix.Ner.Literature.Internal
{
	class LitCharacter : IComparable<LitCharacter>
	{
		public List<CharacterVariant> Vars = new List<CharacterVariant>();
		
		public CharacterReferent Referent;
		
		/// <summary>
		/// The first defined gender in variant order wins; later conflicting genders are ignored.
		/// </summary>
		public MorphGender Gender
		{
			get
			{
				foreach (CharacterVariant v in this.Vars)
				{
					MorphGender g = v.Gender;
					if (g != MorphGender.Undefined) return g;
				}
				return MorphGender.Undefined;
			}
		}
		
		public int TotalCount
		{
			get
			{
				int cou = 0;
				foreach (CharacterVariant v in this.Vars)
				{
					cou += v.TotalCount;
				}
				return cou;
			}
		}
		
		public List<LitCharacter> Soldaten = new List<LitCharacter>();
		
		public LitCharacter General;
		
		public bool Ignore;
		
		public override String ToString()
		{
			StringBuilder tmp = new StringBuilder();
			foreach (CharacterVariant vv in this.Vars)
			{
				if (vv != this.Vars[0]) tmp.Append(" / ");
				tmp.Append(vv.ToStringEx(true, null));
			}
			if (this.General != null) 
				tmp.AppendFormat(" [General: {0}]", this.General.ToString());
			return tmp.ToString();
		}
		
		public CharacterReferent CreateReferent()
		{
			CharacterReferent res = new CharacterReferent();
			MorphGender gen = this.Gender;
			if (gen == MorphGender.Masculine)
				res.Gender = CharacterGender.Masculine;
			else if (gen == MorphGender.Feminie)
				res.Gender = CharacterGender.Feminie;
			CharacterType ty = CharacterType.Undefined;
			bool manPref = false;
			List<String> attrs = new List<String>();
			List<String> attrs0 = new List<String>();
			foreach (CharacterVariant var in this.Vars)
			{
				String nam = var.GetNormalName();
				if (nam != null) 
				{
					// A name whose first item is an attribute and that has a link variant goes to
					// NAME1; every other name goes to NAME.
					if (var.Items[0].IsAttr && var.LinkVariant != null) 
						res.AddSlot("NAME1", nam, false, 0);
					else
						res.AddSlot("NAME", nam, false, 0);
				}
				String att = var.GetNormalAttr(this.Gender);
				if (att != null) 
				{
					if (var.Items[0].IsAnimal) 
						ty = CharacterType.Animal;
					else if (var.Items[0].IsMythical) 
						ty = CharacterType.Mythic;
					if (var.Items[0].IsEmoAttr) 
						res.AddSlot("EMO", att, false, 0);
					else if (var.Items[0].IsEmptyAttr) 
					{
						// Empty attributes count only if some occurrence lies outside dialogs.
						// They wait in attrs0 as a fallback.
						if (!var.Items[0].Occures.IsAllInDialogs) 
						{
							manPref = true;
							attrs0.Add(att);
						}
					}
					else
					{
						if (!var.Items[0].IsAnimal) 
							manPref = true;
						if (var.LinkVariant == null || var.LinkVariant.Result == null) 
							attrs.Add(att);
						else
						{
							// For an animal with a linked result, the attribute is also kept as a
							// plain ATTR, and the link is named "собственность".
							if (var.Items[0].IsAnimal) 
							{
								attrs.Add(att);
								att = "собственность";
							}
							LinkReferent li = new LinkReferent() { Name = att.ToLower() };
							li.Tag = var.LinkVariant.Result;
							res.AddSlot("ATTR", li, false, 0);
						}
					}
				}
			}
			foreach (String a in attrs)
			{
				res.AddSlot("ATTR", a, false, 0);
			}
			// Fallback attributes are used only when there are no plain attributes and no NAME
			// slot.
			if (attrs.Count == 0 && res.FindSlot("NAME", null, true) == null) 
			{
				foreach (String a in attrs0)
				{
					res.AddSlot("ATTR", a, false, 0);
				}
			}
			// The type is resolved in priority order. Animal or Mythic comes first, set by the
			// last variant flagged so. Next is Man if any non-animal attribute was seen, then Man
			// if any variant speaks in a dialog. Otherwise Typ stays unset.
			if (ty == CharacterType.Undefined) 
			{
				if (manPref) 
					ty = CharacterType.Man;
			}
			if (ty == CharacterType.Undefined) 
			{
				foreach (CharacterVariant v in this.Vars)
				{
					if (v.InDialogAgentCount > 0) 
					{
						ty = CharacterType.Man;
						break;
					}
				}
			}
			if (ty != CharacterType.Undefined) 
				res.Typ = ty;
			// A hyphenated name is replaced by the part before the hyphen when the lowercase part
			// after it is already an ATTR. For example, "Иван - кузнец" with ATTR "кузнец" becomes
			// NAME "Иван".
			foreach (String n in res.Names)
			{
				int ii = n.IndexOf('-');
				if (ii >= 0) 
				{
					String attr = n.Substring(ii + 1).Trim().ToLower();
					if (res.FindSlot("ATTR", attr, true) != null) 
					{
						Slot a = res.FindSlot("NAME", n, true);
						res.Slots.Remove(a);
						res.AddSlot("NAME", n.Substring(0, ii).Trim(), false, 0);
					}
				}
			}
			return res;
		}
		
		public int CompareTo(LitCharacter other)
		{
			// Once a referent exists its occurrence count is used, otherwise the variants' total.
			// A larger count sorts first.
			int c0 = (this.Referent == null ? this.TotalCount : this.Referent.Occurrence.Count);
			int c1 = (other.Referent == null ? other.TotalCount : other.Referent.Occurrence.Count);
			if (c0 > c1) return -1;
			if (c0 < c1) return 1;
			return 0;
		}
		
		/// <summary>
		/// Returns -1 when the two genders conflict, 0 for no match, and a positive score for a
		/// likely match. The pairwise variant score skips single-attribute variants.
		/// </summary>
		public int CanBeOneCharacter(LitCharacter cha)
		{
			MorphGender genTo = this.Gender;
			MorphGender genT = cha.Gender;
			if (genTo != MorphGender.Undefined && genT != MorphGender.Undefined && genTo != genT) 
				return -1;
			int max = 0;
			foreach (CharacterVariant v in this.Vars)
			{
				if (v.Items.Count <= 1 && v.Items[0].IsAttr) continue;
				foreach (CharacterVariant vv in cha.Vars)
				{
					if (vv == v) continue;
					if (vv.Items.Count <= 1 && vv.Items[0].IsAttr) continue;
					int re = v.CanBeOneCharacter(vv);
					if (re > max) 
						max = re;
				}
			}
			// Two passes compare name items: first-name-capable items, then items that cannot be
			// first names or can be last names. Each item of this must appear in cha's set, else
			// 0; the check is one-directional. For example, max 2 with both passes satisfied
			// returns 3.
			if (max > 0) 
			{
				List<CharItem> l1 = new List<CharItem>();
				List<CharItem> l2 = new List<CharItem>();
				for (int ii = 0; ii < 2; ii++)
				{
					l1.Clear();
					foreach (CharacterVariant v in this.Vars)
					{
						foreach (CharItemVar it in v.Items)
						{
							if (!it.IsAttr) 
							{
								if ((ii == 0 && it.IsCanBeFirstName) || (ii == 1 && ((!it.IsCanBeFirstName) || it.IsCanBeLastName))) 
								{
									if (!l1.Contains(it.Item)) 
										l1.Add(it.Item);
								}
							}
						}
					}
					if (l1.Count == 0) continue;
					l2.Clear();
					foreach (CharacterVariant vv in cha.Vars)
					{
						foreach (CharItemVar it in vv.Items)
						{
							if (!it.IsAttr) 
							{
								if ((ii == 0 && it.IsCanBeFirstName) || (ii == 1 && ((!it.IsCanBeFirstName) || it.IsCanBeLastName))) 
								{
									if (!l2.Contains(it.Item)) 
										l2.Add(it.Item);
								}
							}
						}
					}
					if (l1.Count == 0 || l2.Count == 0) continue;
					foreach (CharItem li in l1)
					{
						if (!l2.Contains(li)) 
							return 0;
					}
				}
				return max + 1;
			}
			// With no name match, a lone attribute item on either side still scores 1, unless it
			// is IsCanBePersonAfter or empty.
			if (this.Vars.Count == 1 && this.Vars[0].Items.Count == 1 && this.Vars[0].Items[0].IsAttr) 
			{
				if ((!this.Vars[0].Items[0].IsCanBePersonAfter) && (!this.Vars[0].Items[0].IsEmptyAttr)) 
					return 1;
			}
			if (cha.Vars.Count == 1 && cha.Vars[0].Items.Count == 1 && cha.Vars[0].Items[0].IsAttr) 
			{
				if ((!cha.Vars[0].Items[0].IsCanBePersonAfter) && (!cha.Vars[0].Items[0].IsEmptyAttr)) 
					return 1;
			}
			return 0;
		}
		
		public void MergeWith(LitCharacter cha)
		{
			// Without this guard, the loop would add to the same list it iterates and then clear
			// it.
			if (this == cha) return;
			foreach (CharacterVariant v in cha.Vars)
			{
				v.Result = this;
				this.Vars.Add(v);
			}
			// cha is left with no variants, but its Referent and General are untouched.
			cha.Vars.Clear();
		}
	}
}
