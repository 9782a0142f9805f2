/*
 * Describes the DOCUMENT referent class. It has one CHILD feature, and every object gets the same
 * image id.
 */
using System;

using Dratalix.Ner;
using Dratalix.Ner.Titlepage.Internal;
namespace Dratalix.Ner.Old.Internal
{
	// Meta-информация о документе
	class MetaDocument : MetaTitleInfo
	{
		public static String DocImageId = "doc";
		
		/// <summary>
		/// This is a shared instance built at type initialization, so the CHILD feature is
		/// registered before first use.
		/// </summary>
		internal static MetaDocument GlobalMeta = new MetaDocument();
		
		public MetaDocument()
		{
			this.AddFeature("CHILD", "Внутренний блок", 0, 0);
		}
		
		public override String Name { get { return "DOCUMENT"; } }
		
		public override String Caption { get { return "Документ"; } }
		
		public override String GetImageId(Referent obj = null) { return MetaDocument.DocImageId; }
	}
}
