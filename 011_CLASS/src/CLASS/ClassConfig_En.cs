/*
 * Holds the classifier settings for one index, stored in config.xml in the index folder and shown
 * in a property grid through the ComponentModel attributes on its properties. The internal
 * constructor reads that file and sets each recognized element both on this object and on the
 * passed EngineConfig. If no file exists, it writes a fresh one from defaults. Save writes the
 * file back and pushes the loading and search options into the live engine config, so edits reach
 * the engine only through Save. CopyFrom and CopyTo move every setting between two ClassConfig
 * objects, rebuilding the per-rubric minimum tables.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.ComponentModel;

using Dratalix.Util;
using ITS;


namespace CLASS
{
  /// <summary>
  /// Описывает конфигурацию классификатора
  /// </summary>
  [Serializable]
  public class ClassConfig_En : ClassConfig
  {
    private string m_FileName;
    /// <summary>
    /// Set only by the internal constructor, together with m_FileName; Save needs both to find the
    /// file and the engine config.
    /// </summary>
    CLASS.Internal.EngineImpl m_Engine;
    private bool m_UseKeywordsAsTerms;
    private bool m_IgnoreNondictionaryWords;
    private int m_MaxTextLength;
    private int m_SecIndexCoef;
    private string m_SpecTermsList;
    private float m_PercentFirstSecond;
    private float m_DeltaFirstSecond;
    private string STRING = EP.Gui.MultilangGuiService.GetString("Loading");

    private bool m_SignNotZero = true;
    private float m_CoefTP = 0.4f;
    private float m_CoefBP = 1f;

    /// <summary>
    /// Per-rubric minimums keyed by rubric name, read from MinTp and MinBp elements; on load the
    /// first entry for a rubric wins and later duplicates are skipped.
    /// </summary>
    internal Dictionary<string, double> RubMinTp = new Dictionary<string, double>();
    internal Dictionary<string, double> RubMinBp = new Dictionary<string, double>();
    public CoefCorrection Correction = new CoefCorrection();

    /// <summary>
    /// Leaves file name and engine unset and every setting at its field initializer (SignNotZero
    /// true, CoefTP 0.4, CoefBP 1); usable as a CopyFrom or CopyTo partner, while Save needs an
    /// instance from the internal constructor.
    /// </summary>
    public ClassConfig_En() { }
    internal ClassConfig_En(CLASS.Internal.EngineImpl eng, EngineConfig cfg)
    {
      m_Engine = eng;
      m_FileName = Path.Combine(eng.m_IndexPath, "config.xml");
            if (File.Exists(m_FileName))
      {
        XmlDocument doc = new XmlDocument();
        doc.Load(m_FileName);

        // One scratch value shared by every numeric element; a failed parse skips the assignment,
        // so the setting keeps its earlier value.
        float x = 0;
        // Elements are matched by local name and unknown ones are ignored; a repeated flag or
        // number element is applied again, so the last one wins.
        foreach (XmlNode node in doc.DocumentElement.ChildNodes)
        {
          if (node.LocalName == "UseKeywordsAsTerms")
            cfg.Loading.UseKeywordsAsTerms = this.UseKeywordsAsTerms = (node.InnerText == "true");
          else if (node.LocalName == "IgnoreNondictionaryWords")
            cfg.Loading.IgnoreNondictionaryWords = this.IgnoreNondictionaryWords = (node.InnerText == "true");
          else if (node.LocalName == "SignNotZero")
            cfg.Loading.NonzeroSignificAlgorithm = this.SignNotZero = (node.InnerText == "true");
          else if (node.LocalName == "AlgoClass")
            cfg.Search.AlgoClass = this.AlgoClass = (node.InnerText == "true");
          else if (node.LocalName == "SpecTerms")
            cfg.Loading.UserTerms = m_SpecTermsList = node.InnerText;
          else if (node.LocalName == "MaxTextLength")
          {
            // The parsed float is truncated toward zero, so "12.7" gives 12.
            if (MiscHelper.TryParseFloat(node.InnerText, ref x)) this.MaxTextLength = (int)x;
          }
          else if (node.LocalName == "SecIndexCoef")
          {
            if (MiscHelper.TryParseFloat(node.InnerText, ref x)) this.SecIndexCoef = (int)x;
          }
          else if (node.LocalName == "CoefTP")
          {
            // The coefficients go to both this object and the engine's search config, while
            // MaxTextLength, SecIndexCoef, PercentFirstSecond and DeltaFirstSecond stay on this
            // object only.
            if (MiscHelper.TryParseFloat(node.InnerText, ref x)) cfg.Search.CoefTP = this.CoefTP = x;
          }
          else if (node.LocalName == "CoefBP")
          {
            if (MiscHelper.TryParseFloat(node.InnerText, ref x)) cfg.Search.CoefBP = this.CoefBP = x;
          }
          else if (node.LocalName == "PercentFirstSecond")
          {
            if (MiscHelper.TryParseFloat(node.InnerText, ref x)) this.PercentFirstSecond = x;
          }
          else if (node.LocalName == "DeltaFirstSecond")
          {
            if (MiscHelper.TryParseFloat(node.InnerText, ref x)) this.DeltaFirstSecond = x;
          }
          else if (node.LocalName == "Correction")
          {
            // Correction reads its own content from the node, and the same object is then handed
            // to the search config.
            this.Correction.Load(node);
            cfg.Search.Correction = this.Correction;
          }
          else if (node.LocalName == "MinTp")
          {
            // A missing rubric or val attribute makes .Value throw on a null attribute, and the
            // empty catch swallows it; a non-numeric val skips through continue, so either way one
            // bad entry is dropped without stopping the load.
            try
            {
              string rubric = node.Attributes["rubric"].Value;
              double val = 0d;
              if (!MiscHelper.TryParseDouble(node.Attributes["val"].Value, out val)) continue;
              if (!this.RubMinTp.ContainsKey(rubric)) this.RubMinTp.Add(rubric, val);
            }
            catch (Exception) { }
          }
          else if (node.LocalName == "MinBp")
          {
            try
            {
              string rubric = node.Attributes["rubric"].Value;
              double val = 0d;
              if (!MiscHelper.TryParseDouble(node.Attributes["val"].Value, out val)) continue;
              if (!this.RubMinBp.ContainsKey(rubric)) this.RubMinBp.Add(rubric, val);
            }
            catch (Exception) { }
          }
        }
      }
      else
      {
        // No file yet: both flags are forced off, AlgoClass and the two coefficients are taken
        // from the engine config, and Save writes config.xml so the next load takes the first
        // branch.
        cfg.Loading.UseKeywordsAsTerms = this.UseKeywordsAsTerms = false;
        cfg.Loading.IgnoreNondictionaryWords = this.IgnoreNondictionaryWords = false;
        cfg.Search.AlgoClass = this.AlgoClass = cfg.Search.AlgoClass;
        this.CoefBP = cfg.Search.CoefBP;
        this.CoefTP = cfg.Search.CoefTP;
        Save();
      }
    }

    /// <summary>
    /// Scalar settings are assigned directly; each per-rubric table is cleared first, so Add cannot
    /// throw on keys already present, then refilled entry by entry, leaving this object and cfg
    /// with separate dictionaries of equal content.
    /// </summary>
    public void CopyFrom(ClassConfig cfg)
    {
      this.UseKeywordsAsTerms = cfg.UseKeywordsAsTerms;
      this.IgnoreNondictionaryWords = cfg.IgnoreNondictionaryWords;
      this.AlgoClass = cfg.AlgoClass;
      this.CoefTP = cfg.CoefTP;
      this.CoefBP = cfg.CoefBP;
      this.Correction = cfg.Correction;

      this.SignNotZero = cfg.SignNotZero;
      this.MaxTextLength = cfg.MaxTextLength;
      this.SecIndexCoef = cfg.SecIndexCoef;
      this.SpecTermsList = cfg.SpecTermsList;
      this.PercentFirstSecond = cfg.PercentFirstSecond;
      this.DeltaFirstSecond = cfg.DeltaFirstSecond;

      this.RubMinTp.Clear();
      foreach (var kvp in cfg.RubMinTp)
        this.RubMinTp.Add(kvp.Key, kvp.Value);
      this.RubMinBp.Clear();
      foreach (var kvp in cfg.RubMinBp)
        this.RubMinBp.Add(kvp.Key, kvp.Value);
    }

    /// <summary>
    /// Копирует все свойства к целевой конфигурации
    /// </summary>
    public ClassConfig CopyTo(ClassConfig cfg)
    {
      // Same set of settings as CopyFrom in the other direction; returns cfg itself so the call
      // can be used inline.
      cfg.UseKeywordsAsTerms = this.UseKeywordsAsTerms;
      cfg.IgnoreNondictionaryWords = this.IgnoreNondictionaryWords;
      cfg.AlgoClass = this.AlgoClass;
      cfg.CoefTP = this.CoefTP;
      cfg.CoefBP =this.CoefBP;
      cfg.Correction = this.Correction;

      cfg.SignNotZero = this.SignNotZero;
      cfg.MaxTextLength = this.MaxTextLength;
      cfg.SecIndexCoef = this.SecIndexCoef;
      cfg.SpecTermsList = this.SpecTermsList;
      cfg.PercentFirstSecond = this.PercentFirstSecond;
      cfg.DeltaFirstSecond = this.DeltaFirstSecond;

      cfg.RubMinTp.Clear();
      foreach (var kvp in this.RubMinTp)
        cfg.RubMinTp.Add(kvp.Key, kvp.Value);
      cfg.RubMinBp.Clear();
      foreach (var kvp in this.RubMinBp)
        cfg.RubMinBp.Add(kvp.Key, kvp.Value);

      return cfg;
    }

    /// <summary>
    /// DefaultValue only tells the property grid which value counts as unchanged; the actual
    /// starting values come from the field initializers.
    /// </summary>
    [
    Category("Loading"),
    DisplayName("Terms - a named groups"),
    Description("If true, a named groups  are used as the terms, otherwise - words"),
    DefaultValue(false)
    ]
    public bool UseKeywordsAsTerms { get { return m_UseKeywordsAsTerms; } set { m_UseKeywordsAsTerms = value; } }

    [
    Category("Loading"),
    DisplayName("Ignore non-dictionary terms"),
    Description("If true non-dictionary terms are ignored"),
    DefaultValue(false)
    ]
    public bool IgnoreNondictionaryWords { get { return m_IgnoreNondictionaryWords; } set { m_IgnoreNondictionaryWords = value; } }

    [
    Category("Loading"),
    DisplayName("A new significance algorithm"),
    Description("If true all elements are non-zero significances"),
    DefaultValue(true)
    ]
    public bool SignNotZero { get { return this.m_SignNotZero; } set { this.m_SignNotZero = value; } }

    [
    Category("Loading"),
    DisplayName("Maximum text length"),
    Description("Texts longer than a specified number of characters are ignored when training, if 0 - no limitations"),
    DefaultValue(0)
    ]
    public int MaxTextLength { get { return m_MaxTextLength; } set { this.m_MaxTextLength = value; } }

    [
    Category("Loading"),
    DisplayName("Secondary index coef."),
    Description("If the number > 0, there will be a secondary index for a neural network with the division of statistics into this numbers of intervals"),
    DefaultValue(0)
    ]
    public int SecIndexCoef { get { return this.m_SecIndexCoef; } set { m_SecIndexCoef = value; } }

    [
    Category("Loading"),
    DisplayName("Special terms"),
    Description("Special terms list devided by spaces"),
    DefaultValue(null)
    ]
    public string SpecTermsList { get { return this.m_SpecTermsList; } set { m_SpecTermsList = value; } }

    #region Пои-TC
    /// <summary>
    /// No backing field, so it starts false; when config.xml is missing it is copied from the
    /// engine's search config.
    /// </summary>
    [
    Category("Search"),
    DisplayName("New algorithm"),
    DefaultValue(false),
    Description("If true a new algorithm for computing the coefficients of the classification are used")
    ]
    public bool AlgoClass { get; set; }

    [
    Category("Search"),
    DisplayName("Term-Class coef."),
    DefaultValue((float)0.40)
    ]
    public float CoefTP { get { return this.m_CoefTP; } set { this.m_CoefTP = value; } }

    [
    Category("Search"),
    DisplayName("Bigram-Class coef."),
    DefaultValue((float)1.00)
    ]
    public float CoefBP { get { return this.m_CoefBP; } set { this.m_CoefBP = value; } }

    [
    Category("Search"),
    DisplayName("1st rubric percentage of advance"),
    Description("If the rank of the second rubric more than a specified percentage of the rank of the first rubric, then the classification is uncertain (for manual processing)"),
    DefaultValue(0)
    ]
    public float PercentFirstSecond { get { return m_PercentFirstSecond; } set { m_PercentFirstSecond = value; } }

    [
    Category("Search"),
    DisplayName("Gap between 1 and 2nd grades"),
    Description("If the difference (absolute. Val.) between the grades of first and second rubrics is less than this threshold, then the classification is uncertain (for manual processing)"),
    DefaultValue(0)
    ]
    public float DeltaFirstSecond { get { return this.m_DeltaFirstSecond; } set { this.m_DeltaFirstSecond = value; } }
    #endregion


    /// <summary>
    /// Сохраняет конфигурацию
    /// </summary>
    public void Save()
    {
      XmlWriterSettings st = new XmlWriterSettings();
      st.Indent = true;
      st.IndentChars = " ";
      st.Encoding = Encoding.UTF8;

      // XmlWriter.Create replaces any existing config.xml with the full current state.
      XmlWriter xml = XmlWriter.Create(m_FileName, st);
      xml.WriteStartDocument();
      xml.WriteStartElement("ClassConfig");
      // The version attribute is written, but the constructor reads only child elements and never
      // checks it.
      xml.WriteAttributeString("version", EngineService.Version.ToString());

      xml.WriteElementString("UseKeywordsAsTerms", this.UseKeywordsAsTerms ? "true" : "false");
      xml.WriteElementString("IgnoreNondictionaryWords", this.IgnoreNondictionaryWords ? "true" : "false");
      // Zero is omitted, and a missing element leaves the field at its default 0 on load, so zero
      // survives the round trip.
      if (this.MaxTextLength > 0) xml.WriteElementString("MaxTextLength", this.MaxTextLength.ToString());
      if (this.SecIndexCoef > 0) xml.WriteElementString("SecIndexCoef", this.SecIndexCoef.ToString());

      xml.WriteElementString("SignNotZero", this.SignNotZero ? "true" : "false");
      xml.WriteElementString("AlgoClass", this.AlgoClass ? "true" : "false");
      // Floats are widened to double and rounded to four places: 0.4f widens to 0.40000000596 and
      // is written as 0.4, and 0.123456 becomes 0.1235.
      xml.WriteElementString("CoefTP", MiscHelper.OutDouble(Math.Round((double)CoefTP, 4)));
      xml.WriteElementString("CoefBP", MiscHelper.OutDouble(Math.Round((double)CoefBP, 4)));
      xml.WriteElementString("PercentFirstSecond", MiscHelper.OutDouble(Math.Round((double)this.PercentFirstSecond, 4)));
      xml.WriteElementString("DeltaFirstSecond", MiscHelper.OutDouble(Math.Round((double)this.DeltaFirstSecond, 4)));
      // A null or empty list writes nothing, so after reload m_SpecTermsList stays null.
      if (!String.IsNullOrEmpty(this.m_SpecTermsList)) xml.WriteElementString("SpecTerms", MiscHelper.CorrectXmlValue(this.m_SpecTermsList));
      this.Correction.Save(xml, "Correction");

      foreach (var kvp in this.RubMinTp)
      {
        // Only positive minimums are written, so an entry set to 0 or below disappears after save
        // and reload.
        if (kvp.Value > 0d)
        {
          xml.WriteStartElement("MinTp");
          xml.WriteAttributeString("rubric", kvp.Key);
          xml.WriteAttributeString("val", MiscHelper.OutDouble(kvp.Value));
          xml.WriteEndElement();
        }
      }
      foreach (var kvp in this.RubMinBp)
      {
        if (kvp.Value > 0d)
        {
          xml.WriteStartElement("MinBp");
          xml.WriteAttributeString("rubric", kvp.Key);
          xml.WriteAttributeString("val", MiscHelper.OutDouble(kvp.Value));
          xml.WriteEndElement();
        }
      }
      xml.WriteEndElement();
      xml.WriteEndDocument();
      xml.Close();

      // MaxTextLength, SecIndexCoef, PercentFirstSecond, DeltaFirstSecond and the per-rubric
      // tables go only to the file; the options below reach the live engine config.
      var cfg = m_Engine.m_Engine.Config;
      cfg.Loading.UseKeywordsAsTerms = this.UseKeywordsAsTerms;
      cfg.Loading.IgnoreNondictionaryWords = this.IgnoreNondictionaryWords;
      cfg.Loading.NonzeroSignificAlgorithm = this.SignNotZero;
      cfg.Loading.UserTerms = this.SpecTermsList;

      cfg.Search.AlgoClass = this.AlgoClass;
      cfg.Search.CoefBP = this.CoefBP;
      cfg.Search.CoefTP = this.CoefTP;
      cfg.Search.Correction = this.Correction;
    }
  }
}
