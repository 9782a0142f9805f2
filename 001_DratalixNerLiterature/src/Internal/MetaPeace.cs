/*
 * Defines the TEXTPEACE referent class for text fragments. It has a required KIND feature with
 * four TextPeaceKind values, an optional TYPE with seven TextPeaceType values, and NAME and
 * NUMBER. Initialize must run before GlobalMeta, KindFi or TypeFi are read, because GlobalMeta is
 * null until then.
 */
using System;

using Dratalix.Ner.Core.Internal;

namespace Dratalix.Ner.Literature.Internal
{
	class MetaPeace : Dratalix.Ner.Metadata.ReferentClass
	{
		public static String ImageId = "textpeace";
		
		public static MetaPeace GlobalMeta;
		
		public static void Initialize()
		{
			GlobalMeta = new MetaPeace();
			
			GlobalMeta.KindFi = GlobalMeta.AddFeature("KIND", "Класс", 1, 1);
			// Value keys are enum member names from ToString, so stored slot values must use the
			// same spelling.
			GlobalMeta.KindFi.AddValue(((TextPeaceKind.Text).ToString()), "Текст", null, null);
			GlobalMeta.KindFi.AddValue(((TextPeaceKind.Title).ToString()), "Заголовок", null, null);
			GlobalMeta.KindFi.AddValue(((TextPeaceKind.Head).ToString()), "Титул", null, null);
			GlobalMeta.KindFi.AddValue(((TextPeaceKind.Tail).ToString()), "Хвост", null, null);
			GlobalMeta.TypeFi = GlobalMeta.AddFeature("TYPE", "Тип", 0, 1);
			GlobalMeta.TypeFi.AddValue(((TextPeaceType.Book).ToString()), "Книга", null, null);
			GlobalMeta.TypeFi.AddValue(((TextPeaceType.Volume).ToString()), "Том", null, null);
			GlobalMeta.TypeFi.AddValue(((TextPeaceType.Part).ToString()), "Часть", null, null);
			GlobalMeta.TypeFi.AddValue(((TextPeaceType.Chapter).ToString()), "Глава", null, null);
			GlobalMeta.TypeFi.AddValue(((TextPeaceType.Intro).ToString()), "Введение", null, null);
			GlobalMeta.TypeFi.AddValue(((TextPeaceType.Conclusion).ToString()), "Заключение", null, null);
			GlobalMeta.TypeFi.AddValue(((TextPeaceType.Remarks).ToString()), "Примечания", null, null);
			GlobalMeta.AddFeature("NAME", "Наименование", 0, 1);
			GlobalMeta.AddFeature("NUMBER", "Атрибут", 0, 1);
		}
		
		public override String Name { get { return "TEXTPEACE"; } }
		
		public override String Caption { get { return "Фрагмент текста"; } }
		
		public Dratalix.Ner.Metadata.Feature KindFi;
		
		public Dratalix.Ner.Metadata.Feature TypeFi;
		
		/// <summary>
		/// Every object, including null, gets the same image id.
		/// </summary>
		public override String GetImageId(Referent obj = null)
		{
			TextPeaceReferent tpr = obj as TextPeaceReferent;
			return MetaPeace.ImageId;
		}
	}
}
