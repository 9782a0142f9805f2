using System;
using System.Collections.Generic;
using ITS.Ex;

namespace ITS.Example
{
    /// <summary>
    /// Пример хоста ITS: открыть индекс, загрузить файлы, проиндексировать, искать экспертов
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("ItsExample -index DIR [-load FILE]... [-upload] [-search TEXT]... [-info] [-log]");
                return 1;
            }
            EngineConfig cfg = new EngineConfig();
            cfg.Initialize(null, "", args);
            cfg.Loading.NonzeroSignificAlgorithm = true;
            cfg.Search.LogSilent = true;
            cfg.Log.HideConsoleOutput = Array.IndexOf(args, "-log") < 0;
            Engine engine = LogicFactory.GlobalInstance.CreateEngine();
            try
            {
                engine.Initialize(cfg, false);
                for (int i = 0; i < args.Length; i++)
                {
                    string next = i + 1 < args.Length ? args[i + 1] : null;
                    if (args[i] == "-load" && next != null)
                        engine.LoadFile(System.IO.Path.GetFullPath(next), null);
                    else if (args[i] == "-upload")
                        engine.UploadIndexImm();
                    else if (args[i] == "-search" && next != null)
                        _search(engine, next);
                    else if (args[i] == "-info")
                        _info(engine);
                }
            }
            finally
            {
                engine.Dispose();
            }
            return 0;
        }

        static void _search(Engine engine, string text)
        {
            Console.WriteLine("Search: {0}", text);
            SearchExpertsResultEx res = engine.SearchExpertsEx(text, null);
            if (res == null || res.Experts.Count == 0)
            {
                Console.WriteLine("  no experts");
                return;
            }
            foreach (SearchExpert ex in res.Experts)
            {
                List<string> items = new List<string>();
                foreach (SearchItemPerson it in ex.Items)
                    items.Add(string.Format("{0} {1:0.##}", it.Item.Spelling, it.Coef));
                Console.WriteLine("  {0:0.###} {1} [{2}]", ex.Rank, ex.Spelling, string.Join("; ", items));
            }
        }

        static void _info(Engine engine)
        {
            Console.WriteLine("Info: {0}", engine.GetInfo());
            foreach (Person p in engine.GetPersons())
                Console.WriteLine("  person {0}: {1} (terms {2}, bigrams {3})", p.Id, p.Spelling, p.TermsCount, p.BigramsCount);
            List<Term> terms = engine.GetTerms(new GetItemsParameters() { MinSignific = 0.0001f });
            if (terms == null)
                return;
            terms.Sort((a, b) => b.Signific.CompareTo(a.Signific));
            Console.WriteLine("  terms with significance: {0}", terms.Count);
            for (int i = 0; i < terms.Count && i < 10; i++)
                Console.WriteLine("    {0} {1:0.###} (total {2}, persons {3})", terms[i].Spelling, terms[i].Signific, terms[i].TotalCount, terms[i].PersonsCount);
        }
    }
}
