/*
 * Edits one test in stacked boxes and shows the result of its last run read-only. TargetTest first
 * writes any pending edits back to the previous test through AcceptChanges, then fills the boxes.
 * User typing raises ContentChanged, and the counter m_Ignore stops programmatic filling from
 * raising it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Dratalix.Ner.Testing;

namespace Dratalix.Ner.Test
{
    /// <summary>
    /// Редактор теста: название, текст, ожидаемые сущности; результат последнего выполнения
    /// </summary>
    public class TestControl : UserControl
    {
        public TestControl()
        {
            TableLayoutPanel tab = new TableLayoutPanel() { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 8 };
            m_Name = new TextBox() { Dock = DockStyle.Fill };
            m_Text = new TextBox() { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical };
            m_Expected = new TextBox() { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false };
            m_Result = new TextBox() { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, ReadOnly = true };
            Control[] rows = new Control[] { new Label() { Text = "Название", AutoSize = true }, m_Name,
                new Label() { Text = "Текст", AutoSize = true }, m_Text,
                new Label() { Text = "Ожидаемые сущности (по одной в строке)", AutoSize = true }, m_Expected,
                new Label() { Text = "Результат выполнения", AutoSize = true }, m_Result };
            foreach (Control c in rows)
            {
                // Labels and the name box size to their content; the three multiline boxes each
                // take 33 percent of the rest.
                tab.RowStyles.Add(c is Label || c == m_Name ? new RowStyle(SizeType.AutoSize) : new RowStyle(SizeType.Percent, 33));
                tab.Controls.Add(c);
            }
            // No event is raised without a bound test, or while the setter is filling the boxes.
            foreach (TextBox tb in new TextBox[] { m_Name, m_Text, m_Expected })
                tb.TextChanged += (s, e) => { if (m_Ignore == 0 && m_Test != null && ContentChanged != null) ContentChanged(this, EventArgs.Empty); };
            this.Controls.Add(tab);
            this.Enabled = false;
        }

        TextBox m_Name, m_Text, m_Expected, m_Result;
        Testing.Test m_Test;
        int m_Ignore;

        /// <summary>
        /// Содержимое теста изменено пользователем
        /// </summary>
        public event EventHandler ContentChanged;

        /// <summary>
        /// Редактируемый тест (прежние правки переносятся в прежний тест)
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Testing.Test TargetTest
        {
            set
            {
                this.AcceptChanges();
                m_Test = value;
                m_Ignore++;
                m_Name.Text = value == null ? "" : value.Name;
                // Line breaks are normalized to \r\n for the TextBox; for example, "a\nb\r\nc"
                // becomes "a\r\nb\r\nc".
                m_Text.Text = value == null ? "" : (value.Text ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n");
                m_Expected.Text = value == null ? "" : string.Join("\r\n", value.Expected);
                // A test not yet run shows only that fact. Otherwise the verdict is followed by
                // its errors and the entities found.
                m_Result.Text = value == null ? "" : (value.State == TestState.NotRun ? "Не выполнялся" :
                    (value.State == TestState.Passed ? "Пройден" : "НЕ ПРОЙДЕН") + "\r\n" + string.Join("\r\n", value.Errors) +
                    "\r\n\r\nНайдено:\r\n" + string.Join("\r\n", value.Found));
                m_Ignore--;
                // With no test the editor is disabled, so nothing can be typed into an unbound
                // box.
                this.Enabled = value != null;
            }
        }

        /// <summary>
        /// Перенести правки из редактора в тест
        /// </summary>
        public void AcceptChanges()
        {
            if (m_Test == null)
                return;
            // Blank names become null and other names are trimmed. The text is stored as shown,
            // with \r\n breaks.
            m_Test.Name = string.IsNullOrWhiteSpace(m_Name.Text) ? null : m_Name.Text.Trim();
            m_Test.Text = m_Text.Text;
            // Expected is rebuilt from the trimmed non-blank lines; for example, the lines " A ",
            // "" and "  " give just "A".
            m_Test.Expected.Clear();
            foreach (string line in m_Expected.Lines)
            {
                if (line.Trim().Length > 0)
                    m_Test.Expected.Add(line.Trim());
            }
        }
    }
}
