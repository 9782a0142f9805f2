/*
 * Command-line host that builds an EngineConfig from the arguments, creates an engine and acts on
 * each recognized option in argument order, printing results to the console. One pass over args
 * handles everything: an option reads its values ahead by position, and the loop still visits
 * those values afterwards, where they match nothing unless they look like an option. The engine is
 * disposed in a finally block, and the helper methods only read from the engine and format output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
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
            // With fewer than two arguments the usage text is printed and 1 is returned, before
            // any engine is created.
            if (args.Length < 2)
            {
                Console.WriteLine("ItsExample -index DIR [-uploadindexhours H] [-load FILE]... [-mail FROM TO TEXT FILE|-] [-doc AUTHOR FILE]");
                Console.WriteLine("  [-call FROM TO SECONDS] [-ad] [-upload] [-wait SECONDS] [-search TEXT] [-searchfile FILE] [-textitems TEXT] [-info]");
                Console.WriteLine("  [-person VALUE] [-term SPELLING] [-contacts] [-exports] [-log]");
                return 1;
            }
            EngineConfig cfg = new EngineConfig();
            // These three assignments come after Initialize, so they win over any values given in
            // args.
            cfg.Initialize(null, "", args);
            cfg.Loading.NonzeroSignificAlgorithm = true;
            cfg.Search.LogSilent = true;
            // Log console output is shown only when "-log" appears anywhere in args.
            cfg.Log.HideConsoleOutput = Array.IndexOf(args, "-log") < 0;
            Engine engine = LogicFactory.GlobalInstance.CreateEngine();
            try
            {
                engine.Initialize(cfg, false);
                for (int i = 0; i < args.Length; i++)
                {
                    // On the last argument next is null, so options that need one value are
                    // ignored there.
                    string next = i + 1 < args.Length ? args[i + 1] : null;
                    if (args[i] == "-load" && next != null)
                        engine.LoadFile(System.IO.Path.GetFullPath(next), null);
                    else if (args[i] == "-upload")
                        engine.UploadIndexImm();
                    else if (args[i] == "-search" && next != null)
                        _search(engine, next);
                    else if (args[i] == "-info")
                        _info(engine);
                    else if (args[i] == "-mail" && i + 4 < args.Length)
                    {
                        // A "-" in the fourth position means no attachment; otherwise that file is
                        // read whole and passed as a one-item name list and a one-item content
                        // list.
                        bool att = args[i + 4] != "-";
                        Console.WriteLine("Mail loaded: {0}", engine.LoadMail(args[i + 1], args[i + 2], DateTime.Now, args[i + 3],
                            att ? new List<string>() { args[i + 4] } : null, att ? new List<byte[]>() { File.ReadAllBytes(args[i + 4]) } : null));
                    }
                    else if (args[i] == "-doc" && i + 2 < args.Length)
                        Console.WriteLine("Document loaded: {0}", engine.LoadDocument(args[i + 1], DateTime.Now, args[i + 2], File.ReadAllBytes(args[i + 2])));
                    else if (args[i] == "-call" && i + 3 < args.Length)
                        Console.WriteLine("Call loaded: {0}", engine.LoadCall(args[i + 1], args[i + 2], DateTime.Now, int.Parse(args[i + 3])));
                    else if (args[i] == "-ad")
                    {
                        engine.LoadPersonsFromActiveDirectory();
                        // Only recent log lines containing "domain" are printed, joined by spaces.
                        Console.WriteLine("Active Directory: {0}", string.Join(" ", Engine.LogGetLastLines().FindAll(l => l.Contains("domain"))));
                    }
                    else if (args[i] == "-wait" && next != null)
                        Thread.Sleep(int.Parse(next) * 1000);
                    else if (args[i] == "-searchfile" && next != null)
                        _print((engine.SearchFileExperts(next, File.ReadAllBytes(next)) ?? new List<Person>()).ConvertAll(x => string.Format("{0:0.###} {1}", x.Rank, x.Spelling)));
                    else if (args[i] == "-person" && next != null)
                        _person(engine, engine.FindPerson(next));
                    else if (args[i] == "-term" && next != null)
                        _term(engine, next);
                    else if (args[i] == "-textitems" && next != null)
                        _print(engine.GetTextItems(next, null, null, 10));
                    else if (args[i] == "-contacts")
                        _print(engine.GetContacts(new GetContactsParameters()));
                    else if (args[i] == "-exports")
                        Console.WriteLine("Exports: terms-persons {0}, bigrams-persons {1}, terms-persons-persons {2}, terms-terms {3}, terms-text-persons {4}",
                            _count(engine.GetTermsPersonsInfo(1, 0)), _count(engine.GetBigramsPersonsInfo(1, 0)), _count(engine.GetTermsPersonsPersonsInfo(1, 0)),
                            _count(engine.GetTermsTermsInfo(1, 0)), _count(engine.GetTermsTextPersonsInfo(1, 0)));
                }
            }
            finally
            {
                // Runs even when an option throws, for example int.Parse on a non-number or a
                // missing file; the exception still propagates and 0 is not returned.
                engine.Dispose();
            }
            return 0;
        }

        static void _search(Engine engine, string text)
        {
            Console.WriteLine("Search: {0}", text);
            SearchExpertsResultEx res = engine.SearchExpertsEx(text, null);
            // A null result and an empty expert list both print "no experts".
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
                // Rank is printed with up to three decimals, each item's coefficient with up to
                // two.
                Console.WriteLine("  {0:0.###} {1} [{2}]", ex.Rank, ex.Spelling, string.Join("; ", items));
            }
        }

        static int _count<T>(List<T> list)
        {
            // Null counts as 0, so the exports line prints even when a getter returns null.
            return list == null ? 0 : list.Count;
        }

        static void _print<T>(IEnumerable<T> list)
        {
            // A null list prints nothing, and each item is printed through its ToString with a
            // two-space indent.
            if (list != null)
                foreach (T x in list)
                    Console.WriteLine("  {0}", x);
        }

        static void _person(Engine engine, Person p)
        {
            // FindPerson may return null, which prints "Person not found".
            if (p == null)
            {
                Console.WriteLine("Person not found");
                return;
            }
            Console.WriteLine("Person {0}: {1}", p.Id, p.ToStringFull());
            // The department is found by scanning all departments for a matching Id; with no match
            // the name prints empty.
            Department dep = engine.GetDepartments().Find(d => d.Id == p.DepartmentId);
            byte[] photo = engine.GetPersonPhoto(p.Id, true);
            // A null photo is reported as 0 bytes.
            Console.WriteLine("  department: {0}, thumbnail: {1} bytes", dep == null ? null : dep.Name, photo == null ? 0 : photo.Length);
            Console.WriteLine("  significant items:");
            _print(engine.GetPersonSignificItems(p.Id, 0, 10));
            Console.WriteLine("  links:");
            _print(engine.GetPersonLinks(p.Id));
        }

        static void _term(Engine engine, string spelling)
        {
            // The substring filter narrows the candidates, then an exact, case-sensitive spelling
            // match picks one: for "net" with terms "net" and "network", "net" is chosen.
            Term t = (engine.GetTerms(new GetItemsParameters() { Substring = spelling }) ?? new List<Term>()).Find(x => x.Spelling == spelling);
            if (t == null)
            {
                Console.WriteLine("Term {0} not found", spelling);
                return;
            }
            Console.WriteLine("Term {0} ({1}): persons", t.Spelling, t.Id);
            _print((engine.GetTermPersons(t.Id) ?? new List<Person>()).ConvertAll(x => string.Format("{0} {1:0.##}", x.Spelling, x.Rank)));
            Console.WriteLine("  near terms:");
            _print((engine.GetTermTerms(t.Id) ?? new List<Term>()).ConvertAll(x => string.Format("{0} {1:0.##}", x.Spelling, x.Coef)));
        }

        static void _info(Engine engine)
        {
            Console.WriteLine("Info: {0}", engine.GetInfo());
            foreach (Person p in engine.GetPersons())
                Console.WriteLine("  person {0}: {1} (terms {2}, bigrams {3})", p.Id, p.Spelling, p.TermsCount, p.BigramsCount);
            // Only terms with significance of at least the 0.0001 filter are requested, and a null
            // list ends the output after the persons.
            List<Term> terms = engine.GetTerms(new GetItemsParameters() { MinSignific = 0.0001f });
            if (terms == null)
                return;
            // Sorting b against a gives descending significance, so the most significant terms are
            // printed first.
            terms.Sort((a, b) => b.Signific.CompareTo(a.Signific));
            Console.WriteLine("  terms with significance: {0}", terms.Count);
            // At most ten terms are printed: with 3 terms, 3 lines; with 50, only the top 10.
            for (int i = 0; i < terms.Count && i < 10; i++)
                Console.WriteLine("    {0} {1:0.###} (total {2}, persons {3})", terms[i].Spelling, terms[i].Signific, terms[i].TotalCount, terms[i].PersonsCount);
        }
    }
}
