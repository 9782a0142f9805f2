using System.Windows.Forms;
using CLASS.localization;
using ITS.Ex;

namespace ITS.GUI
{
    /// <summary>
    /// Окно параметров отбора термов
    /// </summary>
    public class GetTermsParametersForm : Form
    {
        /// <summary>
        /// Дать пользователю изменить параметры. false - отказ (параметры не изменены).
        /// </summary>
        public static bool Process(GetItemsParameters pars)
        {
            ItemParameters p = new ItemParameters { MaxCount = pars.MaxCount, Substring = pars.Substring, MinTotalCount = pars.MinTotalCount,
                MinPersonsCount = pars.MinPersonsCount, MinSignific = pars.MinSignific };
            using (GetTermsParametersForm frm = new GetTermsParametersForm())
            {
                PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = p, ToolbarVisible = false };
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
                Button cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                buttons.Controls.AddRange(new Control[] { cancel, ok });
                frm.Controls.Add(grid);
                frm.Controls.Add(buttons);
                frm.Text = "Параметры отбора термов";
                frm.Size = new System.Drawing.Size(420, 320);
                frm.AcceptButton = ok;
                frm.CancelButton = cancel;
                frm.StartPosition = FormStartPosition.CenterScreen;
                if (frm.ShowDialog() != DialogResult.OK)
                    return false;
            }
            pars.MaxCount = p.MaxCount;
            pars.Substring = p.Substring;
            pars.MinTotalCount = p.MinTotalCount;
            pars.MinPersonsCount = p.MinPersonsCount;
            pars.MinSignific = p.MinSignific;
            return true;
        }
    }
}
