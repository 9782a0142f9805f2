using System.Windows.Forms;

namespace EP.Gui
{
    /// <summary>
    /// Перевод строк интерфейса. Ключ - русский текст; словаря других языков у программы нет,
    /// поэтому интерфейс остаётся русским.
    /// </summary>
    public static class MultilangGuiService
    {
        /// <summary>
        /// Строка интерфейса на текущем языке
        /// </summary>
        /// <param name="text">Русский текст</param>
        public static string GetString(string text)
        {
            return text;
        }

        /// <summary>
        /// Перевести надписи элемента и всех вложенных в него
        /// </summary>
        public static void Translate(Control ctrl)
        {
            ctrl.Text = GetString(ctrl.Text);
            ToolStrip ts = ctrl as ToolStrip;
            if (ts != null)
                foreach (ToolStripItem it in ts.Items)
                    it.Text = GetString(it.Text);
            foreach (Control c in ctrl.Controls)
                Translate(c);
        }
    }
}
