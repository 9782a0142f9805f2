/*
 * A search panel for GAR objects. The text box and the button both feed Search, which first tries
 * the trimmed text as an object identifier and, if nothing is found, parses it as an address and
 * takes the objects matched at its last item with GAR data. Results go into an ErrorListControl,
 * and its selection changes are re-raised as this control's CurrentChanged, so callers read
 * Current here. Init must be called after the data source changes: it clears the results, enables
 * the panel only when statistics are available, and restores the last search text saved in
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Dratalix.Address.Gui.Gui
{
    /// <summary>
    /// Поиск объектов ГАР по тексту адреса или идентификатору
    /// </summary>
    public class GarSearchControl : UserControl
    {
        TextBox m_Text = new TextBox();
        Button m_Search = new Button();
        ErrorListControl m_Found = new ErrorListControl();

        public event EventHandler CurrentChanged;

        public GarSearchControl()
        {
            this.m_Text.Dock = DockStyle.Top;
            this.m_Search.Dock = DockStyle.Top;
            this.m_Search.Text = "Найти";
            this.m_Search.Height = 30;
            this.m_Found.Dock = DockStyle.Fill;
            this.Controls.Add(this.m_Found);
            this.Controls.Add(this.m_Search);
            this.Controls.Add(this.m_Text);
            // The button and the Enter key both run the same search on the current text.
            this.m_Search.Click += (s, e) => this.Search(this.m_Text.Text);
            this.m_Text.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) this.Search(this.m_Text.Text); };
            // The event is re-raised with this control as sender so that handlers can read Current
            // from it.
            this.m_Found.CurrentChanged += (s, e) => this.CurrentChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Подготовить к поиску в новом источнике (индексе или сервере)
        /// </summary>
        public void Init()
        {
            // Clearing first keeps objects from the previous source from staying on screen.
            this.m_Found.Target = null;
            // The panel is usable only when GetGarStatistic returns something, so it is disabled
            // when no source is open.
            this.Enabled = AddressService.GetGarStatistic() != null;
            this.m_Text.Text = Properties.Settings.Default.SearchArea ?? "";
        }

        /// <summary>
        /// Найти объекты: по идентификатору (a12, h3, r1) или по тексту адреса
        /// </summary>
        public void Search(string text)
        {
            // The text is written back so that a search started from code shows its query in the
            // box, and it is saved so that Init can restore it.
            this.m_Text.Text = text;
            Properties.Settings.Default.SearchArea = text;
            Properties.Settings.Default.Save();
            List<GarObject> res = new List<GarObject>();
            // Only this identifier lookup uses the trimmed text; the address parse below receives
            // the text as typed.
            GarObject go = AddressService.GetObject(text.Trim());
            if (go != null)
                res.Add(go);
            else
            {
                TextAddress ta = AddressService.ProcessSingleAddressText(text, null);
                if (ta != null && ta.LastItemWithGar != null)
                    res.AddRange(ta.LastItemWithGar.Gars);
            }
            // Setting Target clears the old selection and raises CurrentChanged even when the
            // result is empty.
            this.m_Found.Target = res;
            // A single hit is selected automatically, so Current returns it without a click; with
            // several hits nothing is selected.
            if (res.Count == 1)
                this.m_Found.Current = res[0];
        }

        /// <summary>
        /// Выбранный найденный объект
        /// </summary>
        public GarObject Current
        {
            get { return this.m_Found.Current; }
        }
    }
}
