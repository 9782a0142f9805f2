/*
 * Supplies Russian display names for GAR levels, address levels and parameter types for the
 * interface. It also supplies a list of placeholder images, one per GarLevel except Undefined.
 * Every image shares the bytes of one blank 16x16 PNG and is keyed by the name from
 * GetGarLevelImageName.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Dratalix.Address
{
    /// <summary>
    /// Названия уровней и картинки для интерфейса
    /// </summary>
    public static class AddressHelper
    {
        static List<ImageWrapper> m_Images;

        /// <summary>
        /// Картинки уровней ГАР (пустые заготовки 16x16)
        /// </summary>
        public static List<ImageWrapper> Images
        {
            get
            {
                // Built on the first read and cached, so later reads return the same list
                // instance.
                if (m_Images == null)
                {
                    byte[] blank;
                    using (Bitmap bmp = new Bitmap(16, 16))
                    using (MemoryStream ms = new MemoryStream())
                    {
                        bmp.Save(ms, ImageFormat.Png);
                        blank = ms.ToArray();
                    }
                    m_Images = new List<ImageWrapper>();
                    foreach (GarLevel lev in Enum.GetValues(typeof(GarLevel)))
                        if (lev != GarLevel.Undefined)
                            m_Images.Add(new ImageWrapper() { Id = GetGarLevelImageName(lev), Content = blank });
                }
                return m_Images;
            }
        }

        public static string GetGarLevelImageName(GarLevel lev)
        {
            // The name is the lower-cased enum name, for example MunicipalArea gives
            // "municipalarea.png".
            return lev == GarLevel.Undefined ? null : lev.ToString().ToLower() + ".png";
        }

        /// <summary>
        /// Indexed by the GarLevel value, so the order must match the enum: twelve names for
        /// Undefined through Room.
        /// </summary>
        static readonly string[] m_GarLevelNames = new string[] { "?", "Регион", "Муниципальный район", "Район", "Поселение", "Город",
            "Населенный пункт", "Территория", "Улица", "Участок", "Дом", "Помещение" };

        public static string GetGarLevelString(GarLevel lev)
        {
            return m_GarLevelNames[(int)lev];
        }

        /// <summary>
        /// Indexed by the AddrLevel value from 0 to 14. Semantic aliases share an index with their
        /// LevelN twin, for example Street equals Level8 and gives "Улица".
        /// </summary>
        static readonly string[] m_AddrLevelNames = new string[] { "Прочее", "Страна", "Район", "Регион", "Поселение", "Город",
            "Населенный пункт", "Территория", "Улица", "Участок", "Дом", "Помещение", "Уровень 12", "Уровень 13", "Уровень 14" };

        public static string GetAddrLevelString(AddrLevel lev)
        {
            return m_AddrLevelNames[(int)lev];
        }

        public static string GetParamTypeString(ParamType typ)
        {
            switch (typ)
            {
                case ParamType.Zip: return "индекс";
                case ParamType.GpsKladr: return "центроид";
                case ParamType.Freehand: return "текст";
            }
            // Any other value, such as Undefined, falls back to the enum name.
            return typ.ToString();
        }
    }
}
