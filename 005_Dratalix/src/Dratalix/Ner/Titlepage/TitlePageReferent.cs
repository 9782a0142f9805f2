// Часть заменителя анализатора титульных листов: только сущность и её модель данных, сам анализатор не выделяет ничего.
using System;
using Dratalix.Ner.Metadata;

namespace Dratalix.Ner.Titlepage
{
    /// <summary>
    /// Титульный лист (название, авторы)
    /// </summary>
    public class TitlePageReferent : Referent
    {
        public const string OBJ_TYPENAME = "TITLEPAGE";

        public TitlePageReferent() : base(OBJ_TYPENAME)
        {
            this.InstanceOf = Internal.MetaTitleInfo.GlobalMeta;
        }
    }
}

namespace Dratalix.Ner.Titlepage.Internal
{
    /// <summary>
    /// Модель данных титульного листа (основа и для других описаний документов)
    /// </summary>
    public class MetaTitleInfo : ReferentClass
    {
        internal static MetaTitleInfo GlobalMeta = new MetaTitleInfo();

        public MetaTitleInfo()
        {
            this.AddFeature("NAME", "Название", 0, 0);
            this.AddFeature("AUTHOR", "Автор", 0, 0);
        }

        public override string Name { get { return TitlePageReferent.OBJ_TYPENAME; } }

        public override string Caption { get { return "Титульный лист"; } }
    }
}
