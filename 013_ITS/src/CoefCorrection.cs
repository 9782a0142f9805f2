/*
 * Holds correction factors for the significance coefficients of terms and of bigrams (term pairs),
 * each either general or tied to a numeric class, and reads and writes them as XML child elements.
 * Load fills the four nested sorted maps from "term" and "bigr" elements. Save writes those maps
 * back with the same attribute names, so Save's output can be given to Load again. Bigram maps are
 * keyed first by the first term id and then by the second; the per-class maps add the class as the
 * innermost key.
 */
using System;
using System.Collections.Generic;
using Dratalix.Util;
using Dratalix.Unitext;
using ITS.Internal;

namespace ITS
{
    /// <summary>
    /// Массив коррекций коэффициентов значимости
    /// </summary>
    public class CoefCorrection
    {
        /// <summary>
        /// Коррекции коэффициента значимости термина
        /// </summary>
        public SortedDictionary<int, float> TermsCoef = new SortedDictionary<int,float>();
        /// <summary>
        /// Коррекции коэффициента значимости термина по категориям
        /// </summary>
        public SortedDictionary<int, SortedDictionary<int, float>> TermsPersCoef = new SortedDictionary<int,SortedDictionary<int,float>>();
        /// <summary>
        /// Коррекции коэффициента значимости биграммы
        /// </summary>
        public SortedDictionary<int, SortedDictionary<int, float>> BigrsCoef = new SortedDictionary<int,SortedDictionary<int,float>>();
        /// <summary>
        /// Коррекции коэффициента значимости биграммы по категориям
        /// </summary>
        public SortedDictionary<int, SortedDictionary<int, SortedDictionary<int, float>>> BigrsPersCoef = new SortedDictionary<int, SortedDictionary<int, SortedDictionary<int, float>>>();
        /// <summary>
        /// Загрузка из Xml узла
        /// </summary>
        /// <param name="xml">Xml узел</param>
        public void Load(System.Xml.XmlNode xml)
        {
            // Only "term" and "bigr" children are read; every other child node, including text and
            // comment nodes, is skipped.
            foreach (System.Xml.XmlNode x in xml.ChildNodes)
            {
                if (x.LocalName == "term")
                {
                    // A missing attribute keeps its default. A term without a class goes to the
                    // general map, and a missing coef reads as 0.
                    int termId = 0;
                    int persClass = 0;
                    float coef = 0;
                    // Any exception inside, such as int.Parse failing on a non-numeric id or
                    // class, discards only this element, and the loop goes on to the next one.
                    try
                    {
                        foreach (System.Xml.XmlAttribute a in x.Attributes)
                        {
                            if (a.LocalName == "id")
                                termId = int.Parse(a.Value);
                            else if (a.LocalName == "class")
                                persClass = int.Parse(a.Value);
                            else if (a.LocalName == "coef")
                                MiscHelper.TryParseFloat(a.Value, ref coef);
                        }
                        // Class 0 means a general correction. Dictionary.Add throws on a repeated
                        // term id, so the catch drops the later duplicate and the first value read
                        // stays. The per-class branch does the same for a repeated id and class
                        // pair.
                        if (persClass == 0)
                            this.TermsCoef.Add(termId, coef);
                        else
                        {
                            SortedDictionary<int, float> tp;
                            if (!this.TermsPersCoef.TryGetValue(termId, out tp))
                                this.TermsPersCoef.Add(termId, tp = new SortedDictionary<int, float>());
                            tp.Add(persClass, coef);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (x.LocalName == "bigr")
                {
                    int bigrId1 = 0;
                    int bigrId2 = 0;
                    int persClass = 0;
                    float coef = 0;
                    try
                    {
                        foreach (System.Xml.XmlAttribute a in x.Attributes)
                        {
                            if (a.LocalName == "id1")
                                bigrId1 = int.Parse(a.Value);
                            else if (a.LocalName == "id2")
                                bigrId2 = int.Parse(a.Value);
                            else if (a.LocalName == "class")
                                persClass = int.Parse(a.Value);
                            else if (a.LocalName == "coef")
                                MiscHelper.TryParseFloat(a.Value, ref coef);
                        }
                        // Unlike terms, a bigram with either id missing or zero is dropped. The
                        // continue leaves the try and moves on to the next child node.
                        if (bigrId1 == 0 || bigrId2 == 0)
                            continue;
                        if (persClass == 0)
                        {
                            SortedDictionary<int, float> tt;
                            if (!this.BigrsCoef.TryGetValue(bigrId1, out tt))
                                this.BigrsCoef.Add(bigrId1, tt = new SortedDictionary<int, float>());
                            // For bigrams a repeated id pair overwrites, so the last value read
                            // wins. For example, two elements id1=5 id2=7 with coef 1 and then 2
                            // leave 2.
                            if (!tt.ContainsKey(bigrId2))
                                tt.Add(bigrId2, coef);
                            else
                                tt[bigrId2] = coef;
                       }
                        else
                        {
                            // Per-class bigram corrections are three levels deep: first term id,
                            // second term id, then class. Each level is created on first use, and
                            // a repeated triple keeps the last coef.
                            SortedDictionary<int, SortedDictionary<int, float>> tt;
                            if (!this.BigrsPersCoef.TryGetValue(bigrId1, out tt))
                                this.BigrsPersCoef.Add(bigrId1, tt = new SortedDictionary<int, SortedDictionary<int, float>>());
                            SortedDictionary<int, float> tt2;
                            if (!tt.TryGetValue(bigrId2, out tt2))
                                tt.Add(bigrId2, tt2 = new SortedDictionary<int, float>());
                            if (!tt2.ContainsKey(persClass))
                                tt2.Add(persClass, coef);
                            else
                                tt2[persClass] = coef;
                        }

                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Сохранение в Xml
        /// </summary>
        /// <param name="xml">объект Xml</param>
        /// <param name="tagName">Имя тэга</param>
        public void Save(System.Xml.XmlWriter xml, string tagName)
        {
            // All corrections go under one element named by tagName, whose children are the
            // elements Load reads.
            xml.WriteStartElement(tagName);
            // SortedDictionary enumerates in ascending key order, so output is ordered by id
            // within each of the four groups: general terms, per-class terms, general bigrams,
            // per-class bigrams.
            foreach (KeyValuePair<int, float> p in this.TermsCoef)
            {
                xml.WriteStartElement("term");
                xml.WriteAttributeString("id", p.Key.ToString());
                xml.WriteAttributeString("coef", MiscHelper.OutDouble(p.Value));
                xml.WriteEndElement();
            }
            // Each class entry becomes its own "term" element that repeats the term id. A class
            // key of 0 placed directly into this map would be written as class="0", and Load would
            // read it back into the general map.
            foreach (KeyValuePair<int, SortedDictionary<int, float>> p in this.TermsPersCoef)
            {
                foreach (KeyValuePair<int, float> p1 in p.Value)
                {
                    xml.WriteStartElement("term");
                    xml.WriteAttributeString("id", p.Key.ToString());
                    xml.WriteAttributeString("class", p1.Key.ToString());
                    xml.WriteAttributeString("coef", MiscHelper.OutDouble(p1.Value));
                    xml.WriteEndElement();
                }
            }
            // Each id1 and id2 pair of the nested map is flattened into one "bigr" element without
            // a class attribute.
            foreach (KeyValuePair<int, SortedDictionary<int, float>> p in this.BigrsCoef)
            {
                foreach (KeyValuePair<int, float> p1 in p.Value)
                {
                    xml.WriteStartElement("bigr");
                    xml.WriteAttributeString("id1", p.Key.ToString());
                    xml.WriteAttributeString("id2", p1.Key.ToString());
                    xml.WriteAttributeString("coef", MiscHelper.OutDouble(p1.Value));
                    xml.WriteEndElement();
                }
            }
            // Three nested loops emit one element per id1, id2 and class triple. The class
            // attribute routes it back into the per-class map on Load.
            foreach (KeyValuePair<int, SortedDictionary<int, SortedDictionary<int, float>>> p in this.BigrsPersCoef)
            {
                foreach (KeyValuePair<int, SortedDictionary<int, float>> p1 in p.Value)
                {
                    foreach (KeyValuePair<int, float> p2 in p1.Value)
                    {
                        xml.WriteStartElement("bigr");
                        xml.WriteAttributeString("id1", p.Key.ToString());
                        xml.WriteAttributeString("id2", p1.Key.ToString());
                        xml.WriteAttributeString("class", p2.Key.ToString());
                        xml.WriteAttributeString("coef", MiscHelper.OutDouble(p2.Value));
                        xml.WriteEndElement();
                    }
                }
            }
            xml.WriteEndElement();
        }
    }
}
