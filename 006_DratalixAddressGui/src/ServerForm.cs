/*
 * A modal dialog for connecting to an address server. Process fills it from settings, and on OK
 * passes the trimmed text to AddressService.SetServerUri. If that succeeds, the address is saved
 * and true is returned. If it fails, a message is shown and the dialog opens again until it
 * succeeds or is cancelled. The constructor is private, so the only way to use the form is through
 * Process.
 */
using System;
using System.Windows.Forms;

namespace Dratalix.Address.Gui
{
    /// <summary>
    /// Подключение к серверу адресов вместо локального индекса
    /// </summary>
    public class ServerForm : Form
    {
        TextBox m_Uri = new TextBox();

        ServerForm()
        {
            this.Text = "Сервер адресов";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new System.Drawing.Size(420, 90);
            Label lab = new Label() { Text = "Адрес сервера (пусто - локальный индекс):", Left = 10, Top = 8, Width = 400 };
            this.m_Uri.SetBounds(10, 30, 400, 24);
            Button ok = new Button() { Text = "OK", DialogResult = DialogResult.OK, Left = 250, Top = 58 };
            Button cancel = new Button() { Text = "Отмена", DialogResult = DialogResult.Cancel, Left = 335, Top = 58 };
            this.Controls.AddRange(new Control[] { lab, this.m_Uri, ok, cancel });
            this.AcceptButton = ok;
            this.CancelButton = cancel;
        }

        /// <summary>
        /// Диалог подключения; true - источник изменён (подключён сервер или возврат к локальному индексу)
        /// </summary>
        public static bool Process()
        {
            using (ServerForm frm = new ServerForm())
            {
                frm.m_Uri.Text = Properties.Settings.Default.ServerUri ?? "";
                // The loop reopens the dialog after a failure and keeps the text the user typed.
                while (frm.ShowDialog() == DialogResult.OK)
                {
                    string uri = frm.m_Uri.Text.Trim();
                    // As the label says, an empty text means the local index; the result of
                    // SetServerUri decides whether the change is accepted.
                    if (AddressService.SetServerUri(uri))
                    {
                        Properties.Settings.Default.ServerUri = uri;
                        Properties.Settings.Default.Save();
                        return true;
                    }
                    MessageBox.Show(string.Format("Сервер {0} не отвечает", uri));
                }
                // Cancel returns false and leaves the saved address unchanged.
                return false;
            }
        }
    }
}
