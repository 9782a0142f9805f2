/*
 * Loads a CSV of address strings, groups equal addresses, normalizes them either one by one or in
 * batches through a remote service, and writes the results back to CSV or to the address
 * repository. tsbOpen_Click fills m_Fields and m_Items, and either the column selector or direct
 * assignment builds the distinct list shown in procitemListControl1. Processing, saving and adding
 * to the repository all work from that distinct list (Target), not from m_Items. Long loops call
 * Application.DoEvents so the stop button can set m_Stop, which each loop polls. All items share
 * one temporary FileStream.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Dratalix.Address;
using Dratalix.Address.Internal;

namespace Dratalix.Address.Gui
{
    public partial class ProcessControl : UserControl
    {
        /// <summary>
        /// Directory for the temporary processing file; it must be set before the control is
        /// constructed, and when null the application base directory is used.
        /// </summary>
        public static string TempPath;

        public ProcessControl()
        {
            InitializeComponent();
            if(DesignMode)
            {
                return;
            }
            this.tsbStop.Visible = false;
            this.tsbProgress.Visible = false;
            // A second name, proc1.tmp, is tried if proc.tmp cannot be created, for example when
            // another instance holds it; if both fail m_Stream stays null and tsbOpen_Click
            // refuses to load.
            string path = System.IO.Path.Combine(ProcessControl.TempPath ?? AppDomain.CurrentDomain.BaseDirectory, "proc.tmp");
            try
            {
                // FileMode.Create truncates any leftover file from an earlier run, so each control
                // starts with an empty stream.
                this.m_Stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
            }
            catch(Exception ex)
            {
                path = System.IO.Path.Combine(ProcessControl.TempPath ?? AppDomain.CurrentDomain.BaseDirectory, "proc1.tmp");
                try
                {
                    this.m_Stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
                }
                catch(Exception ex1)
                {
                    MessageBox.Show(string.Format("Can't create temp file '{0}': {1}", path, ex1.Message));
                }
            }
            // The search pane is switched to the modes this control needs, because its text is
            // driven by the current list item rather than typed by the user.
            this.searchControl1.DontSaveText = true;
            this.searchControl1.OneRegime = true;
        }

        /// <summary>
        /// Shared temporary stream passed to every ProcessItem; tsbProcess_Click truncates it
        /// before each run and BeforeClosing deletes it.
        /// </summary>
        FileStream m_Stream;

        /// <summary>
        /// Must be called by the owner before closing: it empties, closes and deletes the temporary
        /// file, and ignores any error so closing can go on.
        /// </summary>
        public void BeforeClosing()
        {
            try
            {
                if(this.m_Stream != null)
                {
                    // The stream is truncated before Close so the data is gone even if File.Delete
                    // later fails.
                    this.m_Stream.SetLength(0);
                    string fnam = this.m_Stream.Name;
                    this.m_Stream.Close();
                    this.m_Stream = null;
                    File.Delete(fnam);
                }
            }
            catch(Exception ex)
            {
            }
        }

        /// <summary>
        /// True when CsvWrapper recognized a special file type; in that mode the address text comes
        /// from the wrapper and the column selector is left empty.
        /// </summary>
        public bool IsSpecRegime = false;

        /// <summary>
        /// True only for the OSM type; tsbProcess_Click then passes each good result as context to
        /// the next address.
        /// </summary>
        public bool UsePrevAddress = false;

        /// <summary>
        /// Column names of the loaded CSV; index i here matches index i in every
        /// ProcessItem.SourceFields, which the column selector and tsbSave_Click depend on.
        /// </summary>
        List<string> m_Fields = new List<string>();

        /// <summary>
        /// Every loaded row, duplicates included; the list control shows only one representative
        /// per distinct address text.
        /// </summary>
        List<ProcessItem> m_Items = new List<ProcessItem>();

        /// <summary>
        /// Stop flag set by tsbStop and polled by the load, process, save and add loops.
        /// </summary>
        bool m_Stop;

        private void tsbOpen_Click(object sender, EventArgs e)
        {
            if(this.m_Stream == null)
            {
                MessageBox.Show("Не могу запусить обработку - временный файл не удалось создать");
                return;
            }
            // The last opened file, if it still exists, becomes the dialog's start folder and
            // name; otherwise the dialog starts in the application folder.
            if(!File.Exists(Dratalix.Address.Gui.Properties.Settings.Default.LastProcessFile ?? ""))
                this.openFileDialog1.InitialDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
            else
            {
                this.openFileDialog1.InitialDirectory = Path.GetDirectoryName(Dratalix.Address.Gui.Properties.Settings.Default.LastProcessFile);
                this.openFileDialog1.FileName = Dratalix.Address.Gui.Properties.Settings.Default.LastProcessFile;
            }
            if(this.openFileDialog1.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            Dratalix.Address.Gui.Properties.Settings.Default.LastProcessFile = this.openFileDialog1.FileName;
            Dratalix.Address.Gui.Properties.Settings.Default.Save();
            this.tsbProgress.Visible = true;
            this.tsbStop.Visible = true;
            this.m_Stop = false;
            this.tsbProgress.Value = 0;
            this.tsbProgress.Maximum = 100;
            this.m_Items.Clear();
            int max = 0;
            // A missing or non-numeric limit parses to 0, which means no limit on the number of
            // items read.
            int.TryParse(this.tsbMax.Text ?? "", out max);
            this.m_Fields.Clear();
            // Total characters per column over all rows, used later to guess the address column
            // when no column name matches.
            List<long> fill_len = new List<long>();
            // Address texts already taken, so special CSV types yield each distinct address once
            // across the whole file.
            Dictionary<string, bool> addrs = new Dictionary<string, bool>();
            this.IsSpecRegime = false;
            this.UsePrevAddress = false;
            try
            {
                using(CsvWrapper csv = new CsvWrapper())
                {
                    csv.Open(this.openFileDialog1.FileName);
                    // The regime flags are reset before the try block, so a failed open leaves
                    // them false.
                    this.IsSpecRegime = csv.Typ != CsvType.Undefined;
                    this.UsePrevAddress = csv.Typ == CsvType.OSM;
                    this.m_Fields.AddRange(csv.Fields);
                    foreach(string f in this.m_Fields)
                    {
                        fill_len.Add(0);
                    }
                    StringBuilder tmp = new StringBuilder();
                    while(csv.ReadNext())
                    {
                        if(this.m_Stop)
                            break;
                        ProcessItem pit = new ProcessItem(this.m_Stream);
                        // OSM rows without an address are skipped; the GPS, AGPS and address
                        // values become three source fields, which is why m_Fields is replaced
                        // with three matching names after the loop.
                        if(csv.Typ == CsvType.OSM)
                        {
                            if(csv.OsmAddress == null)
                                continue;
                            pit.AddressText = csv.OsmAddress;
                            pit.SourceFields.Add(csv.OsmGps ?? "");
                            pit.SourceFields.Add(csv.OsmAGps ?? "");
                            pit.SourceFields.Add(pit.AddressText);
                        }
                        else if(csv.Typ == CsvType.A_multi)
                        {
                            // A multi-address row can hold several addresses; each unseen one
                            // becomes its own item, and the row's own pit is dropped by the
                            // continue.
                            List<string> addr = csv.GetSpecValues();
                            if(addr == null)
                                continue;
                            foreach(string a in addr)
                            {
                                if(addrs.ContainsKey(a))
                                    continue;
                                pit = new ProcessItem(this.m_Stream);
                                pit.AddressText = a;
                                this.m_Items.Add(pit);
                                addrs.Add(a, true);
                            }
                            continue;
                        }
                        else if(csv.Typ != CsvType.Undefined)
                        {
                            // The other special types give one address per row; a null or repeated
                            // one skips the row.
                            string a = csv.GetSpecValue();
                            if(a == null || addrs.ContainsKey(a))
                                continue;
                            pit.AddressText = a;
                            addrs.Add(a, true);
                        }
                        else if(this.m_Fields.Count == 0)
                            pit.AddressText = csv.Line;
                        else
                        {
                            // Values are kept per column in header order, null when the record
                            // lacks the column, so SourceFields lines up with m_Fields.
                            for(int i = 0; i < this.m_Fields.Count; i++)
                            {
                                string val = null;
                                csv.Record.TryGetValue(this.m_Fields[i], out val);
                                pit.SourceFields.Add(val);
                                if(!string.IsNullOrEmpty(val))
                                    fill_len[i] += val.Length;
                            }
                        }
                        this.m_Items.Add(pit);
                        // The limit counts items, so in A_multi mode, which adds items without
                        // reaching this check, the limit is not applied.
                        if(max > 0 && this.m_Items.Count >= max)
                            break;
                        // Progress and message handling run every 256 items: the mask is zero at
                        // 256, 512, 768 and so on.
                        if((this.m_Items.Count & 0xFF) == 0)
                        {
                            this.tsbProgress.Value = csv.Percent;
                            System.Windows.Forms.Application.DoEvents();
                        }
                    }
                    if(csv.Typ == CsvType.OSM)
                    {
                        this.m_Fields.Clear();
                        this.m_Fields.Add("GPS");
                        this.m_Fields.Add("AGPS");
                        this.m_Fields.Add("ADDRESS");
                    }
                }
            }
            catch(Exception ex)
            {
                // Any read error is shown, and the rows read before it are kept and displayed.
                MessageBox.Show(ex.ToString());
            }
            this.tsbProgress.Visible = false;
            this.tsbStop.Visible = false;
            this.Cursor = Cursors.WaitCursor;
            this.tsbMsg.Text = string.Format("Отображение {0} адресов...", this.m_Items.Count);
            Application.DoEvents();
            // Suppresses tsbAddressField_SelectedIndexChanged while the combo is cleared and
            // filled, so grouping runs once, explicitly, after a column is chosen.
            this.m_Ignore = 1;
            this.tsbAddressField.SelectedIndex = -1;
            this.tsbAddressField.Items.Clear();
            if(this.IsSpecRegime)
            {
                // Special regimes skip grouping: the list shows m_Items directly, so repeats among
                // the non-OSM special types were already removed while reading.
                this.procitemListControl1.Target = this.m_Items;
            }
            else
            {
                foreach(string f in this.m_Fields)
                {
                    this.tsbAddressField.Items.Add(f);
                    if(this.tsbAddressField.SelectedIndex < 0)
                    {
                        // The first column whose upper-cased name contains the Russian or English
                        // word for address is chosen, or the only column when there is one.
                        if(f.ToUpper().Contains("АДРЕС") || f.ToUpper().Contains("ADDRESS") || this.m_Fields.Count == 1)
                            this.tsbAddressField.SelectedIndex = this.tsbAddressField.Items.Count - 1;
                    }
                }
                // Without a name match, the column with the largest total text wins; for fill_len
                // of 10, 40, 40 the index becomes 1, because a tie does not replace the earlier
                // column.
                if(this.tsbAddressField.SelectedIndex < 0 && this.tsbAddressField.Items.Count > 0)
                {
                    this.tsbAddressField.SelectedIndex = 0;
                    if(fill_len.Count > 1)
                    {
                        long max2 = fill_len[0];
                        for(int i = 1; i < fill_len.Count; i++)
                        {
                            if(fill_len[i] > max2)
                            {
                                max2 = fill_len[i];
                                this.tsbAddressField.SelectedIndex = i;
                            }
                        }
                    }
                }
                this.m_Ignore = 0;
                if(this.tsbAddressField.Items.Count >= 0 || this.m_Fields.Count == 0)
                    this.tsbAddressField_SelectedIndexChanged(this, null);
                else
                    this.procitemListControl1.Target = this.m_Items;
            }
            this.Cursor = Cursors.Default;
            // Shows the number of distinct addresses against the number of rows read.
            this.tsbMsg.Text = string.Format("Загружено {0} разных адресов из {1}", this.procitemListControl1.Target.Count, this.m_Items.Count);
        }

        private void procitemListControl1_CurrentChanged(object sender, EventArgs e)
        {
            this._refreshCur();
        }

        /// <summary>
        /// Loads the current item's address into the search pane together with the default regions
        /// text, then repaints the list so updated results and coefficients show.
        /// </summary>
        void _refreshCur()
        {
            ProcessItem pit = this.procitemListControl1.Current;
            if(pit != null)
            {
                this.searchControl1.SetText(pit.AddressText);
                this.searchControl1.DefRegs = this.tsbDefRegs.Text;
            }
            this.procitemListControl1.Repaint();
        }

        private void searchControl1_ProcessClicked(object sender, EventArgs e)
        {
            ProcessItem proc = this.procitemListControl1.Current;
            if(proc != null)
            {
                // Runs only the current item with parameters built fresh from the default regions
                // text; the cached m_Params is not used here.
                proc.Process(null, MainForm.CreateParams(this.tsbDefRegs.Text));
                this._refreshCur();
            }
        }

        public event EventHandler GotoObj;

        /// <summary>
        /// Relays the search pane's event outward unchanged, keeping its original sender.
        /// </summary>
        private void searchControl1_GotoObj(object sender, EventArgs e)
        {
            if(this.GotoObj != null)
                this.GotoObj(sender, e);
        }

        /// <summary>
        /// Non-zero while the column selector is changed by code, so its handler returns at once.
        /// </summary>
        int m_Ignore = 0;

        /// <summary>
        /// Rebuilds the distinct list: when a column is selected, each item's address text is taken
        /// from that column, then items are grouped by exact text. The first item with a given text
        /// becomes the representative and the later ones go into its EqualItems. Items with an
        /// empty text appear nowhere.
        /// </summary>
        private void tsbAddressField_SelectedIndexChanged(object sender, EventArgs e)
        {
            if(this.m_Ignore > 0)
                return;
            Dictionary<string, ProcessItem> all = new Dictionary<string, ProcessItem>();
            foreach(ProcessItem pit in this.m_Items)
            {
                // EqualItems is cleared for every item first, so picking another column does not
                // keep groups from the previous choice.
                pit.EqualItems.Clear();
                if(this.tsbAddressField.SelectedIndex >= 0)
                    pit.AddressText = this._correctAddress(pit.SourceFields[this.tsbAddressField.SelectedIndex]);
                if(!string.IsNullOrEmpty(pit.AddressText))
                {
                    ProcessItem pit0;
                    if(!all.TryGetValue(pit.AddressText, out pit0))
                    {
                        pit0 = pit;
                        all.Add(pit.AddressText, pit);
                    }
                    else
                        pit0.EqualItems.Add(pit);
                }
            }
            this.procitemListControl1.Target = new List<ProcessItem>(all.Values);
            this.tsbMsg.Text = string.Format("Загружено {0} разных адресов из {1}", this.procitemListControl1.Target.Count, this.m_Items.Count);
        }

        /// <summary>
        /// Cuts off everything before the first letter, so a leading postcode or number goes away:
        /// "123456, Moscow" becomes "Moscow". A string with no letter at all gives null, and that
        /// row drops out of the list.
        /// </summary>
        string _correctAddress(string str)
        {
            if(str == null)
                return null;
            for(int j = 0; j < str.Length; j++)
            {
                if(char.IsLetter(str[j]))
                {
                    if(j == 0)
                        return str;
                    return str.Substring(j);
                }
            }
            return null;
        }

        private void tsbStop_Click(object sender, EventArgs e)
        {
            this.m_Stop = true;
        }

        private void tsbProcess_Click(object sender, EventArgs e)
        {
            // Only the distinct list is processed; equal items receive the representative's result
            // when saving.
            List<ProcessItem> used = this.procitemListControl1.Target;
            if(used.Count == 0)
                return;
            this.tsbProgress.Visible = true;
            this.tsbStop.Visible = true;
            // Clears the filter flag, so a later save writes the full normalization columns again.
            this.m_Filter = false;
            this.tsbProgress.Value = 0;
            this.tsbProgress.Maximum = used.Count;
            this.m_Stop = false;
            int good = 0;
            int ge90 = 0;
            int lt80 = 0;
            int lt90 = 0;
            this.tsbMsg.Text = "";
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int prc = 0;
            // The shared temporary stream is emptied before items are processed again.
            this.m_Stream.Position = 0;
            this.m_Stream.SetLength(0);
            // Parameters are built once from the default regions text and reused until that text
            // changes (tsbDefRegs_TextChanged resets them); with empty text they stay null.
            if(this.m_Params == null && !string.IsNullOrEmpty(this.tsbDefRegs.Text))
                this.m_Params = MainForm.CreateParams(this.tsbDefRegs.Text);
            // With no server address configured, addresses are normalized locally one by one;
            // otherwise they are sent to the service in batches.
            if(AddressService.GetServerUri() == null)
            {
                // For OSM input the previous-address context starts empty on each run, and
                // m_Params is created if needed so it can carry the context.
                if(this.UsePrevAddress)
                {
                    if(this.m_Params == null)
                        this.m_Params = new ProcessTextParams();
                    this.m_Params.PrevAddress = null;
                }
                for(int i = 0; i < used.Count; i++)
                {
                    if(this.m_Stop)
                        break;
                    this.tsbProgress.Value = i;
                    // Statistics and message handling run every 64 items, since the mask is zero
                    // at 0, 64, 128 and so on.
                    if((i & 0x3F) == 0)
                    {
                        int pas = (int)sw.Elapsed.TotalSeconds;
                        // Percentages use integer division, so the four parts can add up to less
                        // than 100; the rate divides by at least one second.
                        if(good + ge90 + lt90 + lt80 > 0)
                            this.tsbMsg.Text = string.Format("{0}({1}%) =100, {2}({3}%) >=90, {4}({5}%) >=80 {6}({7}%) <80 by {8} sec ({9}/sec)", good, (good * 100) / (good + ge90 + lt90 + lt80), ge90, (ge90 * 100) / (good + ge90 + lt90 + lt80), lt90, (lt90 * 100) / (good + ge90 + lt90 + lt80), lt80, (lt80 * 100) / (good + ge90 + lt90 + lt80), pas, prc / (pas == 0 ? 1 : pas));
                        System.Windows.Forms.Application.DoEvents();
                    }
                    ProcessItem pit = used[i];
                    Address.TextAddress ad = pit.Process(null, this.m_Params);
                    // A result with a coefficient of 80 or more becomes the context for the next
                    // OSM address; weaker results leave the earlier context in place.
                    if(this.UsePrevAddress && ad.Coef >= 80)
                        this.m_Params.PrevAddress = ad;
                    prc++;
                    // Buckets are below 80, 80 to 89, 90 to 99 and exactly 100; lt90 holds the 80
                    // to 89 band and ge90 the 90 to 99 band.
                    if(pit.Coef < 80)
                        lt80++;
                    else if(pit.Coef < 90)
                        lt90++;
                    else if(pit.Coef < 100)
                        ge90++;
                    else
                        good++;
                }
            }
            else
            {
                for(int i = 0; i < used.Count; i++)
                {
                    if(this.m_Stop)
                        break;
                    this.tsbProgress.Value = i;
                    int pas = (int)sw.Elapsed.TotalSeconds;
                    if(good + ge90 + lt90 + lt80 > 0)
                        this.tsbMsg.Text = string.Format("{0}({1}%) =100, {2}({3}%) >=90, {4}({5}%) >=80 {6}({7}%) <80 by {8} sec ({9}/sec)", good, (good * 100) / (good + ge90 + lt90 + lt80), ge90, (ge90 * 100) / (good + ge90 + lt90 + lt80), lt90, (lt90 * 100) / (good + ge90 + lt90 + lt80), lt80, (lt80 * 100) / (good + ge90 + lt90 + lt80), pas, prc / (pas == 0 ? 1 : pas));
                    System.Windows.Forms.Application.DoEvents();
                    List<string> addrs = new List<string>();
                    // A batch holds up to 100 addresses from the current index, fewer at the end
                    // of the list.
                    for(int j = 0; j < 100 && i + j < used.Count; j++)
                    {
                        addrs.Add(used[i + j].AddressText);
                    }
                    // Results are matched to items by position, so the service must return one
                    // result per address in the same order; a null list stops processing with a
                    // message.
                    List<Address.TextAddress> tas = AddressService.ProcessSingleAddressTexts(addrs, this.m_Params);
                    if(tas == null)
                    {
                        MessageBox.Show("Ошибка обработки на сервере");
                        break;
                    }
                    for(int j = 0; j < addrs.Count; j++)
                    {
                        ProcessItem pit = used[i + j];
                        pit.Process(tas[j], this.m_Params);
                        prc++;
                        if(pit.Coef < 80)
                            lt80++;
                        else if(pit.Coef < 90)
                            lt90++;
                        else if(pit.Coef < 100)
                            ge90++;
                        else
                            good++;
                    }
                    // Skips over the batch just handled; with the loop's own increment, 250 items
                    // are sent as batches starting at 0, 100 and 200, the last holding 50.
                    i += addrs.Count - 1;
                }
            }
            // Re-enables the column selector handler, which a special-regime load leaves
            // suppressed.
            this.m_Ignore = 0;
            sw.Stop();
            this.tsbProgress.Visible = false;
            this.tsbStop.Visible = false;
            int pa = (int)sw.Elapsed.TotalSeconds;
            if(good + ge90 + lt90 + lt80 > 0)
                this.tsbMsg.Text = string.Format("{0}({1}%) =100, {2}({3}%) >=90, {4}({5}%) >=80 {6}({7}%) <80 by {8} sec ({9}/sec)", good, (good * 100) / (good + ge90 + lt90 + lt80), ge90, (ge90 * 100) / (good + ge90 + lt90 + lt80), lt90, (lt90 * 100) / (good + ge90 + lt90 + lt80), lt80, (lt80 * 100) / (good + ge90 + lt90 + lt80), pa, prc / (pa == 0 ? 1 : pa));
            else
                this.tsbMsg.Text = "";
            this._refreshCur();
        }

        /// <summary>
        /// Writes one row per distinct item, then a copy for each of its equal items, with the
        /// source columns followed by the normalization columns. The file starts with the 3-byte
        /// UTF-8 preamble and uses semicolons as separators.
        /// </summary>
        private void tsbSave_Click(object sender, EventArgs e)
        {
            if(this.procitemListControl1.Target.Count == 0)
                return;
            // The last save path, if that file still exists, becomes the dialog's start folder and
            // name.
            if(File.Exists(Dratalix.Address.Gui.Properties.Settings.Default.LastSaveProcess ?? ""))
            {
                this.saveFileDialog1.InitialDirectory = Path.GetDirectoryName(Dratalix.Address.Gui.Properties.Settings.Default.LastSaveProcess);
                this.saveFileDialog1.FileName = Dratalix.Address.Gui.Properties.Settings.Default.LastSaveProcess;
            }
            if(this.saveFileDialog1.ShowDialog() != DialogResult.OK)
                return;
            Dratalix.Address.Gui.Properties.Settings.Default.LastSaveProcess = this.saveFileDialog1.FileName;
            Dratalix.Address.Gui.Properties.Settings.Default.Save();
            List<ProcessItem> used = this.procitemListControl1.Target;
            this.tsbProgress.Visible = true;
            this.tsbStop.Visible = true;
            this.tsbProgress.Value = 0;
            this.tsbProgress.Maximum = used.Count;
            this.m_Stop = false;
            int cou = 0;
            try
            {
                using(FileStream wrt = new FileStream(this.saveFileDialog1.FileName, FileMode.Create, FileAccess.Write))
                {
                    wrt.Write(Encoding.UTF8.GetPreamble(), 0, 3);
                    StringBuilder res = new StringBuilder();
                    foreach(string s in this.m_Fields)
                    {
                        res.AppendFormat("{0};", s);
                    }
                    // Files without a header get one column holding the address text instead of
                    // the source fields.
                    if(this.m_Fields.Count == 0)
                        res.Append("Адрес;");
                    if(!this.m_Filter)
                    {
                        // The header lists 22 level columns, a name and a GUID for each of the 11
                        // levels in levs, with Alpha2 in the GUID slot for the country; the level
                        // order below must match it.
                        res.Append("Нормализация;Коэффициент;Сообщение;");
                        res.Append("Страна;Alpha2;Регион;GUID региона;Район;GUID района;Поселение;GUID поселения;Город;GUID города;");
                        res.Append("Населенный пункт;GUID населенного пункта;Территория;GUID территории;Улица;GUID улицы;Участок;GUID участка;Дом;GUID дома;Помещение;GUID помещения;Разное");
                    }
                    res.Append("\r\n");
                    byte[] bytes0 = Encoding.UTF8.GetBytes(res.ToString());
                    wrt.Write(bytes0, 0, bytes0.Length);
                    for(int i = 0; i < used.Count; i++)
                    {
                        ProcessItem pit = used[i];
                        if(this.m_Stop)
                            break;
                        this.tsbProgress.Value = i;
                        if((i & 0xFF) == 0)
                        {
                            Application.DoEvents();
                        }
                        res.Length = 0;
                        if(this.m_Fields.Count == 0)
                            res.AppendFormat("{0};", CsvWrapper.CorrectCsvValue(pit.AddressText));
                        else
                        {
                            foreach(String ss in pit.SourceFields)
                            {
                                res.AppendFormat("{0};", CsvWrapper.CorrectCsvValue(ss));
                            }
                        }
                        TextAddress ta = null;
                        if(!this.m_Filter)
                        {
                            ta = pit.GetResult();
                            // An item with no result is not written at all, and neither are its
                            // equal items.
                            if(ta == null)
                                continue;
                            res.AppendFormat("{0};", CsvWrapper.CorrectCsvValue(ta.GetFullPath(", ")));
                            res.AppendFormat("{0};{1};", ta.Coef, CsvWrapper.CorrectCsvValue(ta.ErrorMessage));
                            // Each level adds two cells: empty pair when absent; for the country,
                            // name and Alpha2; otherwise the first matched entry's text and GUID;
                            // if there is no entry, the object's own text and an empty GUID.
                            AddrLevel[] levs = new AddrLevel[] { AddrLevel.Country, AddrLevel.Region, AddrLevel.District, AddrLevel.Settlement, AddrLevel.City, AddrLevel.Locality, AddrLevel.Territory, AddrLevel.Street, AddrLevel.Plot, AddrLevel.Building, AddrLevel.Apartment };
                            for(int k = 0; k < levs.Length; k++)
                            {
                                AddrObject o = ta.FindItemByLevel(levs[k]);
                                if(o == null)
                                    res.Append(";;");
                                else if(o.Level == AddrLevel.Country)
                                    res.AppendFormat("{0};{1};", CsvWrapper.CorrectCsvValue(o.ToString()), ta.Alpha2 ?? "");
                                else if(o.Gars.Count > 0)
                                    res.AppendFormat("{0};{1};", CsvWrapper.CorrectCsvValue(o.Gars[0].ToString()), o.Gars[0].Guid);
                                else
                                    res.AppendFormat("{0};;", CsvWrapper.CorrectCsvValue(o.ToString()));
                            }
                            // The last column holds the extra parameters and has no trailing
                            // separator, matching the header's last column.
                            this._outMiscs(res, ta);
                        }
                        res.Append("\r\n");
                        byte[] bytes = Encoding.UTF8.GetBytes(res.ToString());
                        wrt.Write(bytes, 0, bytes.Length);
                        cou++;
                        // Equal items repeat the representative's normalization next to their own
                        // source fields; this happens only when the file had columns and full
                        // output is on.
                        if(!this.m_Filter && ta != null && this.m_Fields.Count != 0)
                        {
                            foreach(ProcessItem eq in pit.EqualItems)
                            {
                                res.Length = 0;
                                foreach(String ss in eq.SourceFields)
                                {
                                    res.AppendFormat("{0};", CsvWrapper.CorrectCsvValue(ss));
                                }
                                res.AppendFormat("{0};", CsvWrapper.CorrectCsvValue(ta.GetFullPath(", ")));
                                res.AppendFormat("{0};{1};", ta.Coef, CsvWrapper.CorrectCsvValue(ta.ErrorMessage));
                                AddrLevel[] levs = new AddrLevel[] { AddrLevel.Country, AddrLevel.Region, AddrLevel.District, AddrLevel.Settlement, AddrLevel.City, AddrLevel.Locality, AddrLevel.Territory, AddrLevel.Street, AddrLevel.Plot, AddrLevel.Building, AddrLevel.Apartment };
                                for(int k = 0; k < levs.Length; k++)
                                {
                                    AddrObject o = ta.FindItemByLevel(levs[k]);
                                    if(o == null)
                                        res.Append(";;");
                                    else if(o.Level == AddrLevel.Country)
                                        res.AppendFormat("{0};{1};", CsvWrapper.CorrectCsvValue(o.ToString()), ta.Alpha2 ?? "");
                                    else if(o.Gars.Count > 0)
                                        res.AppendFormat("{0};{1};", CsvWrapper.CorrectCsvValue(o.Gars[0].ToString()), o.Gars[0].Guid);
                                    else
                                        res.AppendFormat("{0};;", CsvWrapper.CorrectCsvValue(o.ToString()));
                                }
                                this._outMiscs(res, ta);
                                res.Append("\r\n");
                                bytes = Encoding.UTF8.GetBytes(res.ToString());
                                wrt.Write(bytes, 0, bytes.Length);
                                cou++;
                            }
                        }
                    }
                }
                this.tsbProgress.Visible = false;
                this.tsbStop.Visible = false;
                // Reports all rows written against the number of distinct items.
                MessageBox.Show(string.Format("{0} адресов ({1} уникальных) сохранено в файле\r\n{2}", cou, used.Count, this.saveFileDialog1.FileName), "Сохранено");
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.ToString());
                this.tsbProgress.Visible = false;
                this.tsbStop.Visible = false;
            }
        }

        /// <summary>
        /// Appends all parameters of the result except the GpsKladr centroid as one CSV value, each
        /// part starting with ", " and, except for Freehand text, prefixed by the parameter type's
        /// display name; nothing is written when no part remains.
        /// </summary>
        void _outMiscs(StringBuilder res, Address.TextAddress a)
        {
            if(a.Params.Count == 0)
                return;
            StringBuilder tmp = new StringBuilder();
            foreach(var kp in a.Params)
            {
                // только центроид опускаем
                if(kp.Key == ParamType.GpsKladr)
                    continue;
                tmp.Append(", ");
                if(kp.Key != ParamType.Freehand)
                    tmp.AppendFormat("{0} ", AddressHelper.GetParamTypeString(kp.Key));
                tmp.Append(kp.Value ?? "");
            }
            if(tmp.Length == 0)
                return;
            res.Append(CsvWrapper.CorrectCsvValue(tmp.ToString()));
        }

        /// <summary>
        /// The menu entries all go to _saveAddrs and differ only in which filter flag they set.
        /// </summary>
        private void всеАдресаToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this._saveAddrs(false, false, false);
        }

        private void толькоОшибкиToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this._saveAddrs(true, false, false);
        }

        private void толькоИностранныеToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this._saveAddrs(false, true, false);
        }

        private void наЛатиницеToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this._saveAddrs(false, false, true);
        }

        /// <summary>
        /// Writes just the address text of distinct items, one per line, to a UTF-8 file with
        /// preamble, skipping empty texts. onlyErrors leaves out items with coefficient 100,
        /// onlyForeign keeps items whose Alpha2 is set and is neither RU nor UA, and onlyLat keeps
        /// items marked Latin.
        /// </summary>
        void _saveAddrs(bool onlyErrors, bool onlyForeign = false, bool onlyLat = false)
        {
            if(File.Exists(Dratalix.Address.Gui.Properties.Settings.Default.LastSaveProcess ?? ""))
            {
                this.saveFileDialog1.InitialDirectory = Path.GetDirectoryName(Dratalix.Address.Gui.Properties.Settings.Default.LastSaveProcess);
                this.saveFileDialog1.FileName = Dratalix.Address.Gui.Properties.Settings.Default.LastSaveProcess;
            }
            if(this.saveFileDialog1.ShowDialog() != DialogResult.OK)
                return;
            Dratalix.Address.Gui.Properties.Settings.Default.LastSaveProcess = this.saveFileDialog1.FileName;
            Dratalix.Address.Gui.Properties.Settings.Default.Save();
            List<ProcessItem> used = this.procitemListControl1.Target;
            this.tsbProgress.Visible = true;
            this.tsbStop.Visible = true;
            this.tsbProgress.Value = 0;
            this.tsbProgress.Maximum = used.Count;
            this.m_Stop = false;
            int cou = 0;
            // For more than 500000 unfiltered items the user may split the output; No falls
            // through to the single-file path, and Cancel aborts.
            if(!onlyErrors && !onlyLat && !onlyForeign && used.Count > 500000)
            {
                DialogResult dr = MessageBox.Show(string.Format("Разбить исходные {0} адресов на несколько файлов по 200000?", used.Count), "Разбиение", MessageBoxButtons.YesNoCancel);
                if(dr == DialogResult.Cancel)
                    return;
                if(dr == DialogResult.Yes)
                {
                    FileStream wrt = null;
                    int num = 1;
                    StringBuilder tmp = new StringBuilder();
                    int curr = 0;
                    for(int i = 0; i < used.Count; i++)
                    {
                        ProcessItem pit = used[i];
                        if(this.m_Stop)
                            break;
                        this.tsbProgress.Value = i;
                        if((i & 0xFF) == 0)
                        {
                            Application.DoEvents();
                        }
                        if(string.IsNullOrEmpty(pit.AddressText))
                            continue;
                        if(onlyErrors && pit.Coef == 100)
                            continue;
                        // A new file starts after 200000 lines only while more than 100000 items
                        // remain, so a short tail joins the last file: 650000 items give three
                        // files, the third holding 250000.
                        if(curr >= 200000 && (used.Count - i) > 100000)
                        {
                            if(wrt != null)
                                wrt.Close();
                            wrt = null;
                            num++;
                            curr = 0;
                        }
                        if(wrt == null)
                        {
                            // Parts are named after the chosen file with a suffix, name_1.csv,
                            // name_2.csv and so on, in the same folder; the chosen file itself is
                            // not written.
                            string fil = string.Format("{0}_{1}.csv", Path.Combine(Path.GetDirectoryName(this.saveFileDialog1.FileName), Path.GetFileNameWithoutExtension(this.saveFileDialog1.FileName)), num);
                            wrt = new FileStream(fil, FileMode.Create, FileAccess.Write);
                            wrt.Write(Encoding.UTF8.GetPreamble(), 0, 3);
                        }
                        tmp.Length = 0;
                        tmp.Append(pit.AddressText);
                        tmp.Append("\r\n");
                        byte[] bytes = Encoding.UTF8.GetBytes(tmp.ToString());
                        wrt.Write(bytes, 0, bytes.Length);
                        cou++;
                        curr++;
                    }
                    if(wrt != null)
                        wrt.Close();
                    this.tsbProgress.Visible = false;
                    this.tsbStop.Visible = false;
                    MessageBox.Show(string.Format("{0} адресов сохранено в файле\r\n{1}", cou, this.saveFileDialog1.FileName), "Сохранено");
                    return;
                }
            }
            try
            {
                using(FileStream wrt = new FileStream(this.saveFileDialog1.FileName, FileMode.Create, FileAccess.Write))
                {
                    wrt.Write(Encoding.UTF8.GetPreamble(), 0, 3);
                    StringBuilder tmp = new StringBuilder();
                    for(int i = 0; i < used.Count; i++)
                    {
                        ProcessItem pit = used[i];
                        if(this.m_Stop)
                            break;
                        this.tsbProgress.Value = i;
                        if((i & 0xFF) == 0)
                        {
                            Application.DoEvents();
                        }
                        if(string.IsNullOrEmpty(pit.AddressText))
                            continue;
                        if(onlyErrors && pit.Coef == 100)
                            continue;
                        if(onlyForeign && (pit.Alpha2 == null || pit.Alpha2 == "RU" || pit.Alpha2 == "UA"))
                        { }
                        else if(onlyLat && !pit.Latin)
                        { }
                        else
                        {
                            tmp.Length = 0;
                            tmp.Append(pit.AddressText);
                            tmp.Append("\r\n");
                            byte[] bytes = Encoding.UTF8.GetBytes(tmp.ToString());
                            wrt.Write(bytes, 0, bytes.Length);
                            cou++;
                        }
                    }
                }
                this.tsbProgress.Visible = false;
                this.tsbStop.Visible = false;
                MessageBox.Show(string.Format("{0} адресов сохранено в файле\r\n{1}", cou, this.saveFileDialog1.FileName), "Сохранено");
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.ToString());
                this.tsbProgress.Visible = false;
                this.tsbStop.Visible = false;
            }
        }

        /// <summary>
        /// Adds results to the open repository: only items with a result that has a last item and a
        /// coefficient of at least 80 are added. Commit runs after the loop even when it was
        /// stopped early, and RepModified tells listeners that the repository changed.
        /// </summary>
        private void tsbAddToRep_Click(object sender, EventArgs e)
        {
            List<ProcessItem> used = this.procitemListControl1.Target;
            if(this.m_Fields.Count == 0 || used.Count == 0)
                return;
            if(RepControl.Rep == null)
            {
                MessageBox.Show("Адрессарий не открыт");
                return;
            }
            // The count shown is the number of distinct items, not the number that will pass the
            // coefficient check.
            if(MessageBox.Show(string.Format("Добавить примерно {0} адресов в Адрессарий?", used.Count), "?", MessageBoxButtons.YesNoCancel) != DialogResult.Yes)
                return;
            try
            {
                int added = 0;
                this.tsbProgress.Visible = true;
                this.tsbProgress.Value = 0;
                this.tsbProgress.Maximum = used.Count;
                this.m_Stop = false;
                this.tsbStop.Visible = true;
                for(int i = 0; i < used.Count; i++)
                {
                    this.tsbProgress.Value = i;
                    if((i & 0xFF) == 0)
                        Application.DoEvents();
                    if(this.m_Stop)
                        break;
                    ProcessItem pit = used[i];
                    Address.TextAddress ta = pit.GetResult();
                    if(ta != null && ta.LastItem != null && ta.Coef >= 80)
                        added += RepControl.Rep.Add(ta);
                }
                RepControl.Rep.Commit();
                if(this.RepModified != null)
                    this.RepModified(this, e);
                if(added > 0)
                    MessageBox.Show(string.Format("Добавлено {0} новых объектов", added), "Добавление в Адрессарий");
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            this.tsbProgress.Visible = false;
            this.tsbStop.Visible = false;
        }

        public event EventHandler RepModified;

        /// <summary>
        /// Relays the search pane's repository change with this control as sender.
        /// </summary>
        private void searchControl1_RepModified(object sender, EventArgs e)
        {
            if(this.RepModified != null)
                this.RepModified(this, e);
        }

        private void tsbHideOK_Click(object sender, EventArgs e)
        {
            List<ProcessItem> used = this.procitemListControl1.Target;
            if(used.Count == 0)
                return;
            List<ProcessItem> ll = new List<ProcessItem>();
            foreach(ProcessItem pit in used)
            {
                if(pit.Coef < 100)
                    ll.Add(pit);
            }
            if(used.Count > ll.Count)
            {
                this.procitemListControl1.Target = ll;
                this.m_Filter = true;
            }
        }

        bool m_Filter;

        ProcessTextParams m_Params;

        /// <summary>
        /// Any edit of the default regions drops the cached parameters, so the next processing run
        /// rebuilds them from the new text.
        /// </summary>
        private void tsbDefRegs_TextChanged(object sender, EventArgs e)
        {
            this.m_Params = null;
        }
    }
}
