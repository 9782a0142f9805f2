/*
 * Console tool that turns spreadsheet-like files into semicolon-separated UTF-8 CSV. Main parses
 * -field, -max and an input path, then runs _processFile on that file or on each *.xls* file in a
 * folder. _processFile loads the document through UnitextService, keeps its tables with more than
 * one row, and writes one CSV, or one per sheet when there are several; with no such table it
 * writes the root's plain-text children one per line. When -field is given for a .csv input, it
 * instead pulls that column's non-empty values through CsvWrapper and splits them into res_N.txt
 * files of about max lines each.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;

using Dratalix.Unitext;
using Dratalix.Util;

namespace File2Csv
{
    class Program
    {
        /// <summary>
        /// Arguments may come in any order: the first one that is not an option pair becomes the
        /// input, and later extras are ignored. A trailing -field or -max with no value after it is
        /// taken as the input path if none is set yet. max defaults to 20000 lines per output
        /// chunk.
        /// </summary>
        static void Main(string[] args)
        {
            string input = null;
            string field = null;
            int max = 20000;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-field" && (i + 1) < args.Length) field = args[i + 1];
                else if (args[i] == "-max" && (i + 1) < args.Length) max = int.Parse(args[i + 1]);
                else if (input == null) input = args[i];
            }
            if (input == null)
            {
                Console.WriteLine("Usage: File2csv.exe inputFileOrPath");
                return;
            }
            // A path naming an existing file takes precedence over the directory check.
            if (File.Exists(input))
            {
                _processFile(input, field, max);
                return;
            }
            if (Directory.Exists(input))
            {
                // The *.xls* pattern picks .xls, .xlsx and similar extensions, so in folder mode
                // the .csv field extraction never runs.
                foreach (string infPath in Directory.GetFiles(input, "*.xls*"))
                {
                    _processFile(infPath,field, max);
                }
                return;
            }
            Console.WriteLine("Input '{0}' not directory or xls filename", input);
        }

        /// <summary>
        /// Output goes next to the input with the extension replaced by .csv, except in field mode,
        /// where res_N.txt files are written to the current directory. Exceptions are caught and
        /// printed, so a folder run continues with the next file.
        /// </summary>
        static void _processFile(string input, string field, int max)
        {
            if (!File.Exists(input))
            {
                Console.WriteLine("File '{0}' not exists", input);
                return;
            }
            string newfile = Path.ChangeExtension(input, ".csv");
            Console.Write("File '{0}' ... ", input);
            // Field mode requires the extension to be exactly ".csv" in this letter case, because
            // string equality is ordinal.
            if (field != null && Path.GetExtension(input) == ".csv")
            {
                // выборка из CSV поля field на max строк
                try
                {
                    List<string> addrs = new List<string>();
                    // Open consumes the header line. The do-while reads Record before each
                    // ReadNext, so its first pass sees the still empty Record and its last pass
                    // handles the final row read.
                    using (var csvr = new Dratalix.Address.Internal.CsvWrapper())
                    {
                        csvr.Open(input);
                        // A missing column aborts with a message before any output file is
                        // created.
                        if (!csvr.Fields.Contains(field))
                        {
                            Console.WriteLine("ERROR: file '{0}' not contains field '{1}'", input, field);
                            return;
                        }
                        else
                        {
                            do
                            {
                                string val = null;
                                csvr.Record.TryGetValue(field, out val);
                                if (!string.IsNullOrEmpty(val))
                                    addrs.Add(val);
                            } while (csvr.ReadNext());
                        }
                    }
                    Console.Write("{0} addrs ", addrs.Count);
                    FileStream outp = null;
                    int cou = 0;
                    // Values are written one per line into res_1.txt, res_2.txt and so on, each
                    // file starting with the UTF-8 byte order mark; k numbers the next file.
                    for (int i = 0, k = 1; i < addrs.Count; i++)
                    {
                        if (outp == null)
                        {
                            string newf = string.Format("res_{0}.txt", k);
                            k++;
                            outp = new FileStream(newf, FileMode.Create, FileAccess.Write);
                            outp.Write(Encoding.UTF8.GetPreamble(), 0, 3);
                            cou = 0;
                        }
                        string ad = addrs[i];
                        // Line breaks inside a value become spaces so each value stays on one
                        // output line.
                        if (ad.IndexOf('\r') >= 0) ad = ad.Replace('\r', ' ');
                        if (ad.IndexOf('\n') >= 0) ad = ad.Replace('\n', ' ');
                        byte[] dat = Encoding.UTF8.GetBytes(ad + "\r\n");
                        outp.Write(dat, 0, dat.Length);
                        cou++;
                        // A file is closed after max lines only if at least a quarter of that
                        // count, including the current value, still remains; otherwise the tail
                        // joins the current file. With max 20000 and 23000 values, 3001 < 5000, so
                        // res_1.txt gets all 23000; with 30000 values, 10001 >= 5000, so res_2.txt
                        // gets the last 10000.
                        if (cou >= max && (addrs.Count - i) >= (cou / 4))
                        {
                            Console.Write("\r\n{0} addrs -> {1}", cou, outp.Name);
                            outp.Close();
                            outp = null;
                        }
                    }
                    // Closes the last file still open; when there were no values at all, none was
                    // created.
                    if (outp != null)
                    {
                        Console.Write("\r\n{0} addrs -> {1}", cou, outp.Name);
                        outp.Close();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("ERROR: {0}", ex.Message);
                }
                return;
            }
            try
            {
                // GetAllItems fills all with the document's items, from which only tables with
                // more than one row are kept.
                UnitextDocument doc = UnitextService.CreateDocument(input, null, null);
                Console.Write("format={0} ", doc.SourceFormat);
                UnitextTable tab = null;
                UnitextContainer con = doc.Content as UnitextContainer;
                List<UnitextItem> all = new List<UnitextItem>();
                doc.GetAllItems(all, 0);
                List<UnitextTable> tabs = new List<UnitextTable>();
                foreach (UnitextItem it in all)
                {
                    if ((tab = it as UnitextTable) != null && (tab.RowsCount > 1))
                        tabs.Add(tab);
                }
                // With no qualifying table, the root container's plain-text children are used
                // instead; a document whose content is not a container raises "No table found".
                if (tabs.Count == 0)
                {
                    // возможно, таблицы отдельных строк
                    if (con == null) throw new Exception("No table found");
                    // This count only feeds the console message; the rows themselves are written
                    // in the plain-text branch further down.
                    int cou = 0;
                    foreach (var ch in con.Children)
                    {
                        if (ch is UnitextPlaintext) cou++;
                    }
                    Console.Write("table=1x{0} saving {0} rows ...", cou);
                }
                else if (tabs.Count == 1)
                    Console.Write("table={0}x{1} saving {1} rows ...", tabs[0].ColsCount, tabs[0].RowsCount);
                else
                {
                    Console.Write("{0} tables: ", tabs.Count);
                    foreach (var t in tabs)
                    {
                        Console.Write("{0}x{1} ", t.ColsCount, t.RowsCount);
                    }
                    Console.WriteLine("...");
                }
                // tab is null only in the plain-text fallback.
                tab = (tabs.Count > 0 ? tabs[0] : null);
                // With several tables, each goes to its own file named from the input plus the
                // sheet name, which comes from a SourceInfo prefixed "XLS_SHEET:" or else is
                // sheetN.
                if (tabs.Count > 1)
                {
                    for (int ti = 0; ti < tabs.Count; ti++)
                    {
                        tab = tabs[ti];
                        string shname = null;
                        if (tab.SourceInfo != null && tab.SourceInfo.StartsWith("XLS_SHEET:"))
                            shname = tab.SourceInfo.Substring(10);
                        if (shname == null) shname = string.Format("sheet{0}", ti + 1);
                        shname = shname.Trim();
                        StringBuilder tmp = new StringBuilder();
                        // Characters other than letters, digits, ',' and '-' become '_', so sheet
                        // "Q 1/2" of book.xlsx gives book_Q_1_2.csv.
                        foreach (char ch in shname)
                        {
                            if (!char.IsLetterOrDigit(ch) && ch != ',' && ch != '-')
                                tmp.Append('_');
                            else
                                tmp.Append(ch);
                        }
                        // Cuts the extension from newfile; a dot at index 0 is left in place.
                        int i = newfile.LastIndexOf('.');
                        string newf = newfile;
                        if (i > 0)
                            newf = newf.Substring(0, i);
                        newf = string.Format("{0}_{1}.csv", newf, tmp.ToString());
                        using (FileStream outp = new FileStream(newf, FileMode.Create, FileAccess.Write))
                        {
                            outp.Write(Encoding.UTF8.GetPreamble(), 0, 3);
                            tmp.Length = 0;
                            // Every row is written with each cell followed by ';', so rows end in
                            // ';' before CRLF; missing cells or cells without content become empty
                            // strings.
                            for (i = 0; i < tab.RowsCount; i++)
                            {
                                tmp.Length = 0;
                                for (int j = 0; j < tab.ColsCount; j++)
                                {
                                    var c = tab.GetCell(i, j);
                                    string txt = null;
                                    if (c != null && c.Content != null)
                                    {
                                        txt = c.Content.GetPlaintextString();
                                    }
                                    txt = MiscHelper.CorrectCsvValue(txt, true) ?? "";
                                    tmp.AppendFormat("{0};", txt.Trim());
                                }
                                tmp.Append("\r\n");
                                byte[] dat = Encoding.UTF8.GetBytes(tmp.ToString());
                                outp.Write(dat, 0, dat.Length);
                            }
                        }
                        Console.WriteLine("{0} - {1} rows", Path.GetFileName(newf), tab.RowsCount);
                    }
                }
                else
                {
                    // With one table or none, output goes to newfile, the input path with a .csv
                    // extension.
                    using (FileStream outp = new FileStream(newfile, FileMode.Create, FileAccess.Write))
                    {
                        outp.Write(Encoding.UTF8.GetPreamble(), 0, 3);
                        StringBuilder tmp = new StringBuilder();
                        if (tab != null)
                        {
                            for (int i = 0; i < tab.RowsCount; i++)
                            {
                                tmp.Length = 0;
                                for (int j = 0; j < tab.ColsCount; j++)
                                {
                                    var c = tab.GetCell(i, j);
                                    string txt = null;
                                    if (c != null && c.Content != null)
                                    {
                                        txt = c.Content.GetPlaintextString();
                                    }
                                    txt = MiscHelper.CorrectCsvValue(txt, true) ?? "";
                                    tmp.AppendFormat("{0};", txt.Trim());
                                }
                                tmp.Append("\r\n");
                                byte[] dat = Encoding.UTF8.GetBytes(tmp.ToString());
                                outp.Write(dat, 0, dat.Length);
                            }
                        }
                        else
                        {
                            // In the plain-text fallback, each text child becomes one line with no
                            // delimiter added.
                            for (int i = 0; i < con.Children.Count; i++)
                            {
                                if (con.Children[i] is UnitextPlaintext)
                                {
                                    string txt = (con.Children[i] as UnitextPlaintext).Text;
                                    txt = MiscHelper.CorrectCsvValue(txt, true) ?? "";
                                    byte[] dat = Encoding.UTF8.GetBytes(txt + "\r\n");
                                    outp.Write(dat, 0, dat.Length);
                                }
                            }
                        }
                    }
                }
                // OK is printed only after every output file for this input has been written.
                Console.WriteLine("OK");
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: {0}", ex.Message);
            }
        }
    }
}
