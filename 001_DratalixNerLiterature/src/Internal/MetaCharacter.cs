/*
 * Describes two kinds of referent, characters and character links: the features they carry, their
 * captions and the image key shown for an object. Each class keeps one shared instance in
 * GlobalMeta. Constructors register every feature through AddFeature, and the gender and type
 * features also receive fixed value lists. For a character, GetImageId checks the type first and
 * the gender second; for a link, the key never depends on the object.
 */
using System;
using Dratalix.Ner.Metadata;

namespace Dratalix.Ner.Literature.Internal
{
    /// <summary>
    /// Модель данных персонажа
    /// </summary>
    class MetaCharacter : ReferentClass
    {
        /// <summary>
        /// These keys are what GetImageId returns. They are public static and not readonly, so
        /// assigning one changes the result for every character.
        /// </summary>
        public static string ImageId = "character";
        public static string ImageManId = "man";
        public static string ImageWomanId = "women";
        public static string ImageManUndefId = "man_undef";
        public static string ImageAnimalId = "animal";
        public static string ImageMythicalId = "mythical";

        /// <summary>
        /// Created in the static initializer, so the constructor's registrations run once, the
        /// first time the type is used.
        /// </summary>
        public static MetaCharacter GlobalMeta = new MetaCharacter();

        public MetaCharacter()
        {
            this.AddFeature(CharacterReferent.ATTR_NAME, "Имя", 0, 0);
            this.AddFeature("FIRSTNAME", "Личное имя", 0, 0);
            this.AddFeature("MIDDLENAME", "Отчество", 0, 1);
            this.AddFeature("LASTNAME", "Фамилия", 0, 0);
            this.AddFeature("ATTR", "Атрибут", 0, 0);
            this.AddFeature("EMO", "Эмоциональное обращение", 0, 0);
            this.AddFeature("MISC", "Разное", 0, 0);
            // Each AddValue stores the enum name as the value and is followed by its Russian,
            // Ukrainian and English captions.
            Feature f = this.AddFeature(CharacterReferent.ATTR_GENDER, "Пол", 0, 1);
            f.AddValue(CharacterGender.Masculine.ToString(), "мужской", "чоловіча", "male");
            f.AddValue(CharacterGender.Feminie.ToString(), "женский", "жіноча", "female");
            f = this.AddFeature(CharacterReferent.ATTR_TYPE, "Тип", 0, 1);
            f.AddValue(CharacterType.Man.ToString(), "человек", "людина", "man");
            f.AddValue(CharacterType.Animal.ToString(), "животное", "тварина", "animal");
            f.AddValue(CharacterType.Mythic.ToString(), "мифическое существо", "міфічна істота", "mythic");
        }

        public override string Name { get { return CharacterReferent.OBJ_TYPENAME; } }

        public override string Caption { get { return "Персонаж"; } }

        /// <summary>
        /// Type takes priority over gender. For a null object or a non-character, and for an
        /// Undefined type, the result is the generic key. Animal and Mythic return their own keys
        /// whatever the gender is. For any other type, Masculine gives "man", Feminie gives "women"
        /// and any other gender gives "man_undef". For example, Typ = Man with an unset gender
        /// yields "man_undef".
        /// </summary>
        public override string GetImageId(Referent obj = null)
        {
            CharacterReferent ch = obj as CharacterReferent;
            if (ch == null)
                return ImageId;
            if (ch.Typ == CharacterType.Animal)
                return ImageAnimalId;
            if (ch.Typ == CharacterType.Mythic)
                return ImageMythicalId;
            if (ch.Typ == CharacterType.Undefined)
                return ImageId;
            if (ch.Gender == CharacterGender.Masculine)
                return ImageManId;
            if (ch.Gender == CharacterGender.Feminie)
                return ImageWomanId;
            return ImageManUndefId;
        }
    }

    /// <summary>
    /// Модель данных связи персонажа
    /// </summary>
    class MetaLink : ReferentClass
    {
        public static string ImageId = "link";

        public static MetaLink GlobalMeta = new MetaLink();

        public MetaLink()
        {
            this.AddFeature("NAME", "Название", 1, 1);
            this.AddFeature("SHORTNAME", "Краткое название", 0, 1);
            this.AddFeature("CHAR", "Персонаж", 0, 1);
        }

        public override string Name { get { return LinkReferent.OBJ_TYPENAME; } }

        public override string Caption { get { return "Связь персонажа"; } }

        public override string GetImageId(Referent obj = null)
        {
            // Unlike characters, every link gets the same key.
            return ImageId;
        }
    }
}
