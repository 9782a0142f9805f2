/*
 * Holds the options for loading and term analysis, each with a default set by its field
 * initializer. Initialize overwrites some of them, first from application settings and then from
 * command-line arguments, and then passes the same inputs on to the nested format options. Options
 * that Initialize never reads keep their initializer value unless something else assigns them.
 */
namespace ITS
{
  using System;
  using Dratalix.Ner;
  using System.Configuration;
  using ITS.Ex;
      public class LoadConfig
    {
        public string IgnoredAddresses;

        public bool UseKeywordsAsTerms;

        /// <summary>
        /// Если установлен, то выполняется лемматизация ключевых слов
        /// </summary>
        public bool UseDerivateNormalization = false;
        public bool IgnoreNondictionaryWords = false;

        public bool IgnoreExpiredPersons = false;


        public string UploadIndexHours;
        public string UploadAdUsersHours;

        /// <summary>
        /// Какие термы использовать в анализе
        /// </summary>
        public string UserTerms;

        /// <summary>
        /// Использовать ли нестандартный алгоритм введения весов семантических связей
        /// </summary>
        public bool NonzeroSignificAlgorithm = false;

        public enum BigramManageType { No, MorphControl, Any }

        #region Load

        public LoadFormatsConfig Formats = new LoadFormatsConfig();

        /// <summary>
        /// Setting names are matched as prefix plus the option name, ignoring case. For example,
        /// with prefix "Load" a property named "loadignoredaddresses" sets IgnoredAddresses. The
        /// casts require each setting to already hold the matching type (string, bool or int), or
        /// an InvalidCastException is thrown.
        /// </summary>
        public virtual void Initialize(ApplicationSettingsBase settings, string prefix="", string[] args = null)
        {
          if(settings!=null)foreach(SettingsProperty prop in settings.Properties)
          {
            if(string.Compare(prop.Name,prefix+"IgnoredAddresses",true)==0)
              IgnoredAddresses=(string)settings[prop.Name];
            else if(string.Compare(prop.Name,prefix+"UploadIndexHours",true)==0)
              this.UploadIndexHours=(string)settings[prop.Name];
            else if(string.Compare(prop.Name,prefix+"UploadAdUsersHours",true)==0)
              this.UploadAdUsersHours=(string)settings[prop.Name];
            else if(string.Compare(prop.Name,prefix+"LogLoadDetail",true)==0 || string.Compare(prop.Name,prefix+"LogLoadProcessDetail",true)==0)
              this.LogLoadProcessDetail=((bool)settings[prop.Name]);
            else if(string.Compare(prop.Name,prefix+"MaxCommunicationToCount",true)==0)
              this.MaxCommunicationToCount=((int)settings[prop.Name]);
            else if(prop.Name==prefix+"BigramTyp")
            {
              // A value that is not an enum member name is ignored, and BigramTyp keeps its
              // previous value (MorphControl by default).
              try
              {
                  this.BigramTyp = (BigramManageType)Enum.Parse(typeof(BigramManageType),(string)settings[prop.Name]);
              }catch {}
            }
            else if(string.Compare(prop.Name,prefix+"IgnoreExpiredPersons",true)==0)
            {
                this.IgnoreExpiredPersons = (bool)settings[prop.Name];
            }
            else if(string.Compare(prop.Name,prefix+"UseMailAsTerm",true)==0)
            {
                this.UseMailAsTerm = (bool)settings[prop.Name];
            }
            else if(string.Compare(prop.Name,prefix+"UsePhoneAsTerm",true)==0)
            {
                this.UsePhoneAsTerm = (bool)settings[prop.Name];
            }
            else if(string.Compare(prop.Name,prefix+"UseWebAsTerm",true)==0)
            {
                this.UseWebAsTerm = (bool)settings[prop.Name];
            }
            else if(string.Compare(prop.Name,prefix+"UseUriAsTerm",true)==0)
            {
                this.UseUriAsTerm = (bool)settings[prop.Name];
            }
            else if(string.Compare(prop.Name,prefix+"UseGeoAsTerm",true)==0)
            {
                this.UseGeoAsTerm = (bool)settings[prop.Name];
            }
            else if(string.Compare(prop.Name,prefix+"PersonsTermsDist",true)==0)
            {
              this.PersonsTermsDist = (int)settings[prop.Name];
            }
            else if(string.Compare(prop.Name,prefix+"TermsTermsDist",true)==0)
            {
              this.TermsTermsDist = (int)settings[prop.Name];
            }
            else if(string.Compare(prop.Name,prefix+"TermsTermsMaxCount",true)==0)
            {
              this.TermsTermsMaxCount = (int)settings[prop.Name];
            }
          }
          // The loop stops one short of the end so that every flag has a following value.
          // Arguments run after the settings, so they override them.
          if(args!=null)for(int i=0;i<args.Length-1;i++)
          {
            if(string.Compare(args[i],"-uploadindexhours",true)==0)
              this.UploadIndexHours=args[i+1];
            else if(string.Compare(args[i],"-uploadadusershours",true)==0)
              this.UploadAdUsersHours=args[i+1];
            else if(string.Compare(args[i],"-LogLoadDetail",true)==0)
              this.LogLoadProcessDetail=(args[i+1]=="true");
          }

          // Runs last, with the same settings, prefix and args, so the format options follow the
          // same sources.
          this.Formats.Initialize(settings, prefix, args);
        }

        #endregion

        /// <summary>
        /// Использовать ли терминологический анализ для индексации адресов почта в сообщениях и письмах
        /// </summary>
        public bool UseMailAsTerm = true;
        /// <summary>
        /// Использовать ли терминологический анализ для индексации телефонных номеров в сообщениях и письмах
        /// </summary>
        public bool UsePhoneAsTerm = true;
        /// <summary>
        /// Использовать ли терминологический анализ для индексации веб-адресов в сообщениях и письмах
        /// </summary>
        public bool UseWebAsTerm = true;
        /// <summary>
        /// Использовать ли терминологический анализ для индексации прочие URI в сообщениях и письмах
        /// </summary>
        public bool UseUriAsTerm = true;
        /// <summary>
        /// Использовать ли терминологический анализ для индексации геообъектов в сообщениях и письмах
        /// </summary>
        public bool UseGeoAsTerm = true;

        /// <summary>
        /// Не использовать собственные имена
        /// </summary>
        public bool IgnoreProperNames=true;
        /// <summary>
        /// These three distances and limits change only through their matching settings; there are
        /// no argument flags for them.
        /// </summary>
        public int TermsTermsDist=10;
        public int TermsTermsMaxCount=500;
        public int PersonsTermsDist=20;

        /// <summary>
        /// Максимальное количество связей для термов
        /// </summary>
        public int MaxCommunicationToCount=20;
        /// <summary>
        /// Initialize never reads this field, so it stays 2 unless assigned elsewhere.
        /// </summary>
        public float PersonSemanticSignificSigmaLevel=(float)2;

        public bool LogLoadProcessDetail=true;

        public BigramManageType BigramTyp = BigramManageType.MorphControl;
  }
}
