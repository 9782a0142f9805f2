/*
 * A panel for a single address. _process parses the text box using parameters built from DefRegs
 * by MainForm.CreateParams, keeps the result in m_Address, and shows it in the list, with the
 * coefficient and error message in the label. The toolbar buttons process the text and then raise
 * ProcessClicked, raise GotoObj with a GAR object as sender, or add the address to the shared
 * RepControl.Rep, commit it and raise RepModified. A change to DefRegs re-parses the text only
 * after an address has already been processed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Dratalix.Address.Gui
{
    /// <summary>
    /// Обработка одного адреса: текст, результат разбора по уровням, переход к объекту ГАР, добавление в адрессарий
    /// </summary>
    public class SearchControl : UserControl
    {
        TextBox m_Text = new TextBox();
        ToolStrip m_Tools = new ToolStrip();
        Label m_Info = new Label();
        TextobjListControl m_Result = new TextobjListControl();
        /// <summary>
        /// Null until the first parse, and null again if a parse returns nothing.
        /// </summary>
        TextAddress m_Address;
        string m_DefRegs;

        /// <summary>
        /// Не запоминать текст в настройках
        /// </summary>
        public bool DontSaveText;

        public event EventHandler ProcessClicked;
        /// <summary>
        /// Перейти к объекту ГАР (sender - объект)
        /// </summary>
        public event EventHandler GotoObj;
        public event EventHandler RepModified;

        public SearchControl()
        {
            this.m_Text.Dock = DockStyle.Top;
            this.m_Text.Multiline = true;
            this.m_Text.Height = 60;
            this.m_Info.Dock = DockStyle.Top;
            this.m_Info.Height = 24;
            this.m_Result.Dock = DockStyle.Fill;
            // ProcessClicked fires after parsing, so listeners already see the new result.
            this.m_Tools.Items.Add("Обработать", null, (s, e) => { this._process(); this.ProcessClicked?.Invoke(this, e); });
            this.m_Tools.Items.Add("Перейти", null, this._gotoClick).ToolTipText = "Перейти к объекту в дереве ГАР";
            this.m_Tools.Items.Add("В адрессарий", null, this._repClick);
            this.Controls.Add(this.m_Result);
            this.Controls.Add(this.m_Info);
            this.Controls.Add(this.m_Text);
            this.Controls.Add(this.m_Tools);
        }

        /// <summary>
        /// Режим одного адреса (с колонкой объектов ГАР)
        /// </summary>
        public bool OneRegime
        {
            get { return this.m_Result.OneRegime; }
            set { this.m_Result.OneRegime = value; }
        }

        /// <summary>
        /// Регионы или город по умолчанию (как в MainForm.CreateParams)
        /// </summary>
        public string DefRegs
        {
            get { return this.m_DefRegs; }
            set
            {
                // Setting the same value does not re-parse.
                if (value == this.m_DefRegs)
                    return;
                this.m_DefRegs = value;
                // Re-parsing happens only if there is already a result to update.
                if (this.m_Address != null)
                    this._process();
            }
        }

        /// <summary>
        /// Установить текст и показать результат его разбора
        /// </summary>
        public void SetText(string txt)
        {
            this.m_Text.Text = txt ?? "";
            this._process();
        }

        void _process()
        {
            // With DontSaveText set, this instance leaves the saved LastText untouched.
            if (!this.DontSaveText)
            {
                Properties.Settings.Default.LastText = this.m_Text.Text;
                Properties.Settings.Default.Save();
            }
            this.m_Address = AddressService.ProcessSingleAddressText(this.m_Text.Text, MainForm.CreateParams(this.m_DefRegs));
            this.m_Result.Target = this.m_Address == null ? null : new List<TextAddress>() { this.m_Address };
            // The coefficient and error message come from the parse; a failed parse leaves the
            // label empty.
            this.m_Info.Text = this.m_Address == null ? "" : string.Format("Коэффициент {0} {1}", this.m_Address.Coef, this.m_Address.ErrorMessage);
        }

        void _gotoClick(object sender, EventArgs e)
        {
            // The selected row is used first; with no selection, the last item that has GAR data
            // is used.
            AddrObject it = this.m_Result.Current ?? this.m_Address?.LastItemWithGar;
            if (it != null && it.Gars.Count > 0)
                this.GotoObj?.Invoke(it.Gars[0], e);
        }

        void _repClick(object sender, EventArgs e)
        {
            if (RepControl.Rep == null)
            {
                MessageBox.Show("Адрессарий не открыт");
                return;
            }
            // Without a parsed address that has items there is nothing to add.
            if (this.m_Address == null || this.m_Address.LastItem == null)
                return;
            int added = RepControl.Rep.Add(this.m_Address);
            // Committing right away keeps the file in step with what the tree shows after
            // RepModified.
            RepControl.Rep.Commit();
            this.RepModified?.Invoke(this, e);
            MessageBox.Show(string.Format("Добавлено {0} новых объектов", added), "Добавление в Адрессарий");
        }
    }
}
