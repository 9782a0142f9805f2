/*
 * The main window holds four tabs: the GAR tree, batch processing, GAR errors and the address
 * repository. It also wires the tabs together. Navigation requests from the processing and error
 * tabs switch to the GAR tab and open the object there, repository changes refresh the repository
 * tab, and database changes update the title. When the window loads, it tries to open the GAR
 * index at the path saved in settings. The static DefObject and CreateParams are shared, and other
 * controls use them to build parsing parameters.
 */
using System;
using System.Windows.Forms;

namespace Dratalix.Address.Gui
{
    /// <summary>
    /// Главное окно: ГАР, массовая обработка, ошибки ГАР, адрессарий
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Объект по умолчанию (задаётся в дереве ГАР)
        /// </summary>
        public static GarObject DefObject;

        /// <summary>
        /// Параметры обработки: номера регионов через пробел или имя города по умолчанию
        /// </summary>
        public static new ProcessTextParams CreateParams(string defRegs)
        {
            // Starts from the current default object, which a name in defRegs may replace below.
            ProcessTextParams res = new ProcessTextParams() { DefaultObject = DefObject };
            string name = null;
            // Example: "50, Нижний Новгород" gives region 50 and the name "Нижний Новгород",
            // because non-numeric parts are joined with single spaces.
            foreach (string s in (defRegs ?? "").Split(new char[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int reg;
                if (int.TryParse(s, out reg))
                    res.DefaultRegions.Add(reg);
                else
                    name = name == null ? s : name + " " + s;
            }
            // The name is parsed as an address, and the first GAR object of its last matched item
            // becomes the default; if nothing matches, DefObject stays.
            if (name != null)
            {
                TextAddress ta = AddressService.ProcessSingleAddressText(name, null);
                if (ta != null && ta.LastItemWithGar != null)
                    res.DefaultObject = ta.LastItemWithGar.Gars[0];
            }
            return res;
        }

        TabControl m_Tabs = new TabControl();
        GarControl m_Gar = new GarControl();
        ProcessControl m_Process = new ProcessControl();
        ErrorsControl m_Errors = new ErrorsControl();
        RepControl m_Rep = new RepControl();

        public MainForm()
        {
            this.Text = "Адреса";
            this.Size = new System.Drawing.Size(1200, 800);
            this.m_Tabs.Dock = DockStyle.Fill;
            this._addTab("ГАР", this.m_Gar);
            this._addTab("Обработка", this.m_Process);
            this._addTab("Ошибки ГАР", this.m_Errors);
            this._addTab("Адрессарий", this.m_Rep);
            this.Controls.Add(this.m_Tabs);
            // Keeps the title in step with the data source after it changes in the GAR tab.
            this.m_Gar.DbChanged += (s, e) => this._showSource();
            this.m_Process.GotoObj += this._gotoObj;
            this.m_Errors.GotoObj += this._gotoObj;
            this.m_Process.RepModified += (s, e) => this.m_Rep.RefreshList();
            // Gives the processing tab a chance to finish its work before the window closes.
            this.FormClosing += (s, e) => this.m_Process.BeforeClosing();
            this.Load += (s, e) =>
            {
                // The tree is refreshed only if the index opens, but the title is updated in
                // either case.
                if (AddressService.SetGarIndexPath(Properties.Settings.Default.GarPath))
                    this.m_Gar.RefreshAll();
                this._showSource();
            };
        }

        void _addTab(string title, Control ctrl)
        {
            TabPage page = new TabPage(title);
            ctrl.Dock = DockStyle.Fill;
            page.Controls.Add(ctrl);
            this.m_Tabs.TabPages.Add(page);
        }

        void _showSource()
        {
            // A server address takes precedence over the local index path.
            string src = AddressService.GetServerUri() ?? AddressService.GetGarIndexPath() ?? "индекс ГАР не открыт";
            this.Text = string.Format("Адреса - {0}{1}", src, DefObject == null ? "" : " - по умолчанию: " + DefObject.ToString());
        }

        void _gotoObj(object sender, EventArgs e)
        {
            // Navigation events carry the target object as sender, not the control that raised
            // them.
            GarObject go = sender as GarObject;
            if (go == null)
                return;
            // Index 0 is the GAR tab because it is added first.
            this.m_Tabs.SelectedIndex = 0;
            this.m_Gar.GotoObject(go);
        }
    }
}
