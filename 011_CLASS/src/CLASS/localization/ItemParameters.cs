/*
 * Exposes five GetItemsParameters settings under readable display names and defaults for
 * System.ComponentModel consumers, storing every value in the base members.
 */
using System.ComponentModel;

using ITS;
using ITS.Ex;
using Dratalix;

using Dratalix.Morph;

namespace CLASS.localization
{
	public class ItemParameters : GetItemsParameters
	{
		/// <summary>
		/// The new properties apply only through an ItemParameters reference, but both paths share
		/// the base values.
		/// </summary>
		[DisplayName("Maximum elements")]
		[DefaultValue(0)]
		public new int MaxCount
		{
			get { return base.MaxCount; }
			set { 
				base.MaxCount = value;
				base.MaxCount = value; 
			}
		}
		[DisplayName("Substring")]
		[DefaultValue(null)]
		public new string Substring
		{
			get { return base.Substring; }
			set { base.Substring = value; }
		}
		[DisplayName("Minimum total count")]
		[DefaultValue(0)]
		public new int MinTotalCount
		{
			get { return base.MinTotalCount; }
			set { base.MinTotalCount = value; }
		}
		[DisplayName("Minimum persons count")]
		[DefaultValue(0)]
		public new int MinPersonsCount
		{
			get { return base.MinPersonsCount; }
			set { base.MinPersonsCount = value; }
		}
		[DefaultValue(0)]
		[DisplayName("Minimum significance")]
		public new float MinSignific
		{
			get { return base.MinSignific; }
			set { base.MinSignific = value; }
		}
		/// <summary>
		/// These are fields, so TypeDescriptor-based tools such as property grids do not list them.
		/// </summary>
		public bool LoadSamples = true;
		public int FirstIndex = 1;
	}
}
