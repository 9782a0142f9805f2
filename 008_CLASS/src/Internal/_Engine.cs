/*
 * Runs a two-stage text classifier on top of the ITS engine in classify mode. Each rubric is
 * stored as an engine person whose first external identity is the rubric name. Each training text
 * is loaded as a communication from that name, and Classify turns the engine's expert search
 * results into RubricInfo rows. In the second stage, the per-rubric ranks from Classify go through
 * NeuroVect into a NeuroMatrix of counts, which AddTextSec trains and ClassifySec queries. Open
 * must come first: until then the engine is null and most methods return early or yield null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ITS;
using ITS.Load;
using ITS.Ex;


namespace CLASS.Internal
{
    /// <summary>
    /// Дополнительный интерфейс для успешной классификации
    /// </summary>
    public interface IClassificatorSec
    {
        /// <summary>
        /// Классификация текста
        /// </summary>
        /// <param name="text">Текст</param>
        /// <returns>Для каждой рубрики получится RubricInfo отсортированный по Rank (больше Rank - лучше рубрика). 
        /// Null возвращается в случае отсутствия обучающей выборки.
        /// </returns>
        List<RubricInfo> ClassifySec(string text);
        /// <summary>
        /// Очистить обучающую выборку
        /// </summary>
        void ClearSec();
        /// <summary>
        /// Добавить текст для обучения
        /// </summary>
        /// <param name="rubricName">Рубрика</param>
        /// <param name="text">Текст</param>
        void AddTextSec(string rubricName, string text);
        /// <summary>
        /// Записать на диск нейроданные
        /// </summary>
        void CommitSec();
        /// <summary>
        /// Сброс нейроданных в текстовый файл - для отладки
        /// </summary>
        /// <param name="fname"></param>
        void ExportSec(string fname);
    }

    /// <summary>
    /// Реализация классификатора
    /// </summary>
    class EngineImpl : IClassificator, IClassificatorSec
    {
        /// <summary>
        /// Null before Open and after Dispose; most public methods test it first and then do
        /// nothing or return null.
        /// </summary>
        internal Engine m_Engine;
        /// <summary>
        /// Stored as a full path, while the engine config and NeuroMatrix.Load receive the path
        /// exactly as passed to Open; Reopen, Start, ClearAll and CommitSec reuse this stored
        /// value.
        /// </summary>
        public string m_IndexPath;
        /// <summary>
        /// Открыть инедекс по пути
        /// </summary>
        /// <param name="indexPath"></param>
        public void Open( string indexPath )
        {
            try
            {
                this._open(indexPath);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        void _open( string indexPath )
        {
            this.m_IndexPath = Path.GetFullPath(indexPath);

            LogConfig lc = new LogConfig();
            lc.ClearLogFilesDays = 0;
            lc.HideConsoleOutput = true;
            ITS.Engine.LogInitialize( lc );

            // Classify mode with these loading switches: geo, mail, phone, URI and web tokens are
            // not taken as terms, and proper names are ignored.
            EngineConfig cfg = new EngineConfig() { 
                ClassifyRegim = true, 
                CurseControl = false, IndexPath = indexPath
            };
            cfg.Search.AlgoClass = false;
            cfg.Log.HideConsoleOutput = true;
            cfg.Loading.LogLoadProcessDetail = false;
            cfg.Loading.UseGeoAsTerm = false;
            cfg.Loading.UseMailAsTerm = false;
            cfg.Loading.UsePhoneAsTerm = false;
            cfg.Loading.UseUriAsTerm = false;
            cfg.Loading.UseWebAsTerm = false;
            cfg.Loading.IgnoreProperNames = true;
            cfg.Loading.NonzeroSignificAlgorithm = true;
            cfg.Search.TermsMaxCount = 0;
            cfg.Search.CoefTT = 0;
            cfg.Search.CoefTE = 0;
            cfg.Search.UseBigramsIfTotalTermsLessThan = 0;
            this.m_Engine = new Engine();
            this.m_Engine.Initialize(cfg, false);
            // The rubric list is rebuilt from the persons already in the index, in the order
            // GetPersons returns them. That order fixes each rubric's slot in NeuroVect and
            // NeuroMatrix, so the matrix loaded below is only usable if the rubric count matches
            // the one it was trained with.
            this.m_Rubrics.Clear();
            foreach (Person p in this.m_Engine.GetPersons())
                if (p.ExternIdentities.Count > 0)
                    this.m_Rubrics.Add(p.ExternIdentities[0]);
            this.m_Config = new ClassConfig(this, cfg);
            // keywords.inf acts as a one-time marker. Its presence turns UseKeywordsAsTerms on and
            // saves the config, and the marker is then deleted so the switch is not reapplied on
            // the next open.
            if (File.Exists(Path.Combine(indexPath, "keywords.inf")))
            {
                this.m_Config.UseKeywordsAsTerms = true;
                this.m_Config.Save();
                File.Delete(Path.Combine(indexPath, "keywords.inf"));
            }
            // Loads neuro.dat from the index folder; if the file is absent the table stays empty
            // and ClassifySec returns null until AddTextSec trains it.
            this.m_Matrix = new NeuroMatrix();
            this.m_Matrix.Load(indexPath);
        }

        public void Reopen()
        {
            try
            {
                // Before any Open the path is null and Reopen does nothing; Dispose keeps the
                // path, so it is still available after disposing.
                string fname = this.m_IndexPath;
                if (fname == null)
                    return;
                this.Dispose();
                this._open(fname);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private ClassConfig m_Config;

        /// <summary>
        /// Параметры
        /// </summary>
        public ClassConfig Config
        {
            get { return this.m_Config; }
        }

        /// <summary>
        /// Перезапустить
        /// </summary>
        public void Start()
        {
            // Needs an earlier Open, because it reopens the stored m_IndexPath, which is null
            // until then.
            this.Dispose();
            this.Open(this.m_IndexPath);
        }

        /// <summary>
        /// Очистить
        /// </summary>
        public void ClearAll()
        {
            // Acts only when an index is open. The engine is disposed before the folder is deleted
            // and recreated empty, so the reopen starts with no persons, no rubrics and no
            // neuro.dat.
            if (this.m_Engine != null)
            {
                this.m_Engine.Dispose();
                this.m_Engine = null;
                Directory.Delete(this.m_IndexPath, true);
                Directory.CreateDirectory(this.m_IndexPath);
                this.Open(this.m_IndexPath);
            }
        }

        /// <summary>
        /// Закрыть
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Only the engine, matrix and config are dropped; m_IndexPath and m_Rubrics
                // survive, so Reopen and Start can reopen the same folder, where _open rebuilds
                // the rubric list.
                this.m_Matrix = null;
                if (this.m_Engine != null)
                {
                    this.m_Engine.Dispose();
                    this.m_Engine = null;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            this.m_Config = null;
        }

        /// <summary>
        /// Добавить рубрику
        /// </summary>
        /// <param name="name"></param>
        public void AddRubric( string name, double minTp = 0, double minBp = 0, double lev = 0 )
        {
            try
            {
                // Returns silently when nothing is open or the name is null or empty.
                if (this.m_Engine == null || String.IsNullOrEmpty(name) || this.m_Config == null)
                    return;

                bool mod = false;
                // A new name becomes an engine person with the name as its external identity and
                // full name. It is appended to m_Rubrics, which changes the rubric count that
                // NeuroVect and NeuroMatrix are sized by.
                if (!this.m_Rubrics.Contains(name))
                {
                    this.m_Rubrics.Add(name);
                    PersonLoad pp = new PersonLoad();
                    pp.ExternIdentities.Add(name);
                    pp.AddAttr(PersonBase.AttrFullname, name);
                    this.m_Engine.LoadPerson(pp);
                    mod = true;
                }
                // Each of the three thresholds follows the same rule: a missing entry is created
                // only for a positive value, while an existing entry is overwritten by any value,
                // zero included. For example, AddRubric("x", 0.5) stores 0.5, and a later
                // AddRubric("x") sets RubMinTp["x"] to 0.
                if (!this.m_Config.RubMinTp.ContainsKey(name))
                {
                    if (minTp > 0)
                    {
                        this.m_Config.RubMinTp.Add(name, minTp);
                        mod = true;
                    }
                }
                else if (this.m_Config.RubMinTp[name] != minTp)
                {
                    this.m_Config.RubMinTp[name] = minTp;
                    mod = true;
                }

                if (!this.m_Config.RubMinBp.ContainsKey(name))
                {
                    if (minBp > 0)
                    {
                        this.m_Config.RubMinBp.Add(name, minBp);
                        mod = true;
                    }
                }
                else if (this.m_Config.RubMinBp[name] != minBp)
                {
                    this.m_Config.RubMinBp[name] = minBp;
                    mod = true;
                }

                if (!this.m_Config.RubLev.ContainsKey(name))
                {
                    if (lev > 0)
                    {
                        this.m_Config.RubLev.Add(name, lev);
                        mod = true;
                    }
                }
                else if (this.m_Config.RubLev[name] != lev)
                {
                    this.m_Config.RubLev[name] = lev;
                    mod = true;
                }

                // The config is written only if the rubric or one of its thresholds changed.
                if (mod)
                    this.m_Config.Save();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Добавить элемент
        /// </summary>
        /// <param name="rubricName"></param>
        /// <param name="text"></param>
        public void AddText( string rubricName, string text )
        {
            if (this.m_Engine == null)
                return;
            // An unknown rubric is created with zero thresholds; a known one keeps its stored
            // thresholds, because AddRubric is not called for it.
            if (!this.m_Rubrics.Contains(rubricName))
                this.AddRubric(rubricName, 0, 0, 0);
            try
            {
                string s = _corrText(text);
                // Texts under 10 characters, or longer than MaxTextLength when that limit is
                // positive, are dropped without error.
                if (s == null || s.Length < 10)
                    return;
                if ( this.m_Config.MaxTextLength > 0 && s.Length > this.m_Config.MaxTextLength )
                    return;
                // The communication's From is the rubric name, the same string stored as that
                // rubric person's external identity.
                CommunicationLoad com = new CommunicationLoad();
                com.From = rubricName;
                com.Texts = new List<string>();
                com.Texts.Add(s);
                this.m_Engine.LoadCommunication(com);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns the text unchanged, so the null, empty and length checks in callers act on the
        /// raw input.
        /// </summary>
        static string _corrText(string txt)
        {
            string res = txt;

            return res;
        }

        /// <summary>
        /// Применить изменения
        /// </summary>
        public void Commit()
        {
            try
            {
                if (this.m_Engine != null)
                    this.m_Engine.UploadIndexImm();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        // Список всех внешних имен рубрик
        List<string> m_Rubrics = new List<string>();

        /// <summary>
        /// Second-stage count table; replaced by _open, set to null by Dispose, and written to disk
        /// only by CommitSec.
        /// </summary>
        NeuroMatrix m_Matrix = null;

        // Очистить нейроданные
        public void ClearSec()
        {
            // Deletes neuro.dat and empties the table in memory; the next AddTextSec sizes the
            // table afresh.
            if (this.m_Matrix != null)
                this.m_Matrix.Clear();
        }

        // Записать на диск нейроданные
        public void CommitSec()
        {
            if (this.m_Matrix != null)
                this.m_Matrix.Save(this.m_IndexPath);
        }

        // Сбросить нейроматрицу в текстовый файл - для отладки
        public void ExportSec(string fname)
        {
            if (this.m_Matrix != null && this.m_Rubrics != null)
                this.m_Matrix.Export(fname, this.m_Rubrics);
        }

        // Добавляем в базу данных тематик
        public void AddTextSec(string rubricName, string text)
        {
            // Second-stage training needs SecIndexCoef above 1 and a loaded matrix; texts for
            // rubrics not in m_Rubrics are ignored.
            if (this.m_Config.SecIndexCoef <= 1 || this.m_Matrix == null)
                return;
            int ind = this.m_Rubrics.IndexOf(rubricName);
            if (ind < 0)
                return;
            // MaxExperts is raised to the rubric count for this one call so the primary search can
            // return a rank for every rubric. It is restored before the vector is built.
            int savemax = this.m_Engine.Config.Search.MaxExperts;
            this.m_Engine.Config.Search.MaxExperts = this.m_Rubrics.Count;
            List<RubricInfo> res = this.Classify(text, false);
            this.m_Engine.Config.Search.MaxExperts = savemax;
            if (res == null)
                return;
            // The primary ranks are quantized into a vector and counted under this rubric's index;
            // NeuroMatrix.Add drops the vector if its size does not match the table.
            NeuroVect v = NeuroVect.Create(res, this.m_Rubrics, this.m_Config.SecIndexCoef);
            if (v != null)
                this.m_Matrix.Add(ind, v);
        }

        /// <summary>
        /// Все рубрики
        /// </summary>
        /// <returns></returns>
        public List<RubricInfo> GetRubrics()
        {
            // Persons without an external identity are skipped; thresholds missing from the config
            // leave the RubricInfo defaults of 0.
            List<RubricInfo> res = new List<RubricInfo>();
            if (this.m_Engine != null)
            {
                List<Person> pp = this.m_Engine.GetPersons();
                if (pp != null)
                {
                    RubricInfo ri;
                    double temp;
                    foreach (Person p in pp)
                    {
                        if (p.ExternIdentities.Count > 0)
                        {
                            ri = new RubricInfo();
                            ri.Id = p.Id;
                            ri.Name = p.ExternIdentities[0];
                            ri.Terms = p.TermsCount;
                            ri.Bigrams = p.BigramsCount;
                            res.Add(ri);
                            if (this.m_Config.RubMinTp.TryGetValue(ri.Name, out temp))
                                ri.MinTP = temp;
                            if (this.m_Config.RubMinBp.TryGetValue(ri.Name, out temp))
                                ri.MinBP = temp;
                            if (this.m_Config.RubLev.TryGetValue(ri.Name, out temp))
                                ri.Lev = temp;
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Классифицировать
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public List<RubricInfo> Classify( string text, bool details )
        {
            // Returns null when no index is open or the text is null or empty; returns an empty
            // list if the search yields no result.
            if (this.m_Engine == null)
                return null;
            List<RubricInfo> row = null;
            try
            {
                string corr = _corrText(text);
                if (String.IsNullOrEmpty(corr))
                    return null;
                // Search settings are read from the engine on each call, so a MaxExperts value set
                // temporarily by AddTextSec is in effect here.
                SearchConfig sc = this.m_Engine.Config.Search;
                sc.LogSilent = true;
                SearchExpertsResultEx res = this.m_Engine.SearchExpertsEx(corr, sc);
                row = new List<RubricInfo>();
                RubricInfo row1;
                double temp;
                // Rows keep the order of res.Experts as returned by the engine.
                if (res != null)
                    foreach (SearchExpert se in res.Experts)
                    {
                        // InternalInfo keeps the SearchExpert so NeuroVect.Create can read its
                        // RankTP and RankBP; experts without an external identity are named "?".
                        row1 = new RubricInfo() { InternalInfo = se };
                        row1.Name = se.ExternIdentities.Count > 0 ? se.ExternIdentities[0] : "?";
                        row1.Terms = se.TermsCount;
                        row1.Bigrams = se.BigramsCount;
                        row1.Rank = se.Rank;
                        if (this.m_Config.RubMinTp.TryGetValue(row1.Name, out temp))
                            row1.MinTP = temp;
                        if (this.m_Config.RubMinBp.TryGetValue(row1.Name, out temp))
                            row1.MinBP = temp;
                        if (this.m_Config.RubLev.TryGetValue(row1.Name, out temp))
                            row1.Lev = temp;
                        // With details, Items maps each matched item's spelling to its coefficient
                        // and keeps the first coefficient when a spelling repeats. Without
                        // details, the expert's Items list is set to null, so InternalInfo carries
                        // no items.
                        if (details)
                        {
                            row1.Items = new Dictionary<string, float>();
                            foreach (SearchItemPerson si in se.Items)
                                if (!row1.Items.ContainsKey(si.Item.Spelling))
                                    row1.Items.Add(si.Item.Spelling, si.Coef);
                        }
                        else
                            se.Items = null;
                        row.Add(row1);
                    }
            }
            catch (Exception e)
            {
                throw e;
            }

            return row;
        }

        /// <summary>
        /// Классифицировать
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public List<RubricInfo> ClassifySec(string text)
        {
            // Returns null when the primary classification is null, the matrix is not loaded, or
            // NeuroMatrix.Classify finds that the vector or rubric count does not fit the trained
            // table. Otherwise it returns every rubric with its log score, best first.
            List<RubricInfo> res = this.Classify(text, false);
            if (res == null)
                return null;
            NeuroVect v = NeuroVect.Create(res, this.m_Rubrics, this.m_Config.SecIndexCoef);
            if (v == null || this.m_Matrix == null)
                return null;
            return this.m_Matrix.Classify(this.m_Rubrics, v);
        }
    }

}
