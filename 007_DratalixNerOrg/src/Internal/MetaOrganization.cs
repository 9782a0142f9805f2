/*
 * Describes the organization referent to the metadata layer: its attribute features with captions,
 * and a profile feature whose five values carry Russian, Ukrainian and English captions.
 * GetImageId returns the department image for objects with the Unit profile and the organization
 * image for everything else. A single shared instance is kept in GlobalMeta.
 */
using System;
using Dratalix.Ner.Metadata;

namespace Dratalix.Ner.Org.Internal
{
    /// <summary>
    /// Модель данных организации
    /// </summary>
    class MetaOrganization : ReferentClass
    {
        public static MetaOrganization GlobalMeta = new MetaOrganization();

        public MetaOrganization()
        {
            this.AddFeature(OrganizationReferent.ATTR_NAME, "Название", 0, 0);
            this.AddFeature(OrganizationReferent.ATTR_TYPE, "Тип", 0, 0);
            this.AddFeature(OrganizationReferent.ATTR_NUMBER, "Номер", 0, 1);
            this.AddFeature(OrganizationReferent.ATTR_HIGHER, "Вышестоящая организация", 0, 1);
            Feature f = this.AddFeature(OrganizationReferent.ATTR_PROFILE, "Профиль", 0, 0);
            // Profile values are stored as the enum names, so they must match OrgProfile.ToString.
            f.AddValue(OrgProfile.Unit.ToString(), "Подразделение", "Підрозділ", "Unit");
            f.AddValue(OrgProfile.Enterprise.ToString(), "Предприятие", "Підприємство", "Enterprise");
            f.AddValue(OrgProfile.Education.ToString(), "Учебное учреждение", "Навчальний заклад", "Education");
            f.AddValue(OrgProfile.State.ToString(), "Орган власти", "Орган влади", "State");
            f.AddValue(OrgProfile.Finance.ToString(), "Финансы", "Фінанси", "Finance");
        }

        public override string Name { get { return OrganizationReferent.OBJ_TYPENAME; } }

        public override string Caption { get { return "Организация"; } }

        public const string OrgImageId = "org";
        public const string DepImageId = "dep";

        public override string GetImageId(Referent obj = null)
        {
            OrganizationReferent o = obj as OrganizationReferent;
            // Null or a non-organization object falls through to the organization image.
            if (o != null && o.Profiles.Contains(OrgProfile.Unit))
                return DepImageId;
            return OrgImageId;
        }
    }
}
