using System.Drawing;
using System.Windows.Forms;

namespace CLASS.GUI
{
    /// <summary>
    /// Окно ожидания длительной операции (без индикатора)
    /// </summary>
    public class WaitForm : Form
    {
        static WaitForm m_Form;
        protected Label m_Label = new Label { Dock = DockStyle.Top, Height = 48, TextAlign = ContentAlignment.MiddleCenter };

        protected WaitForm()
        {
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ControlBox = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Size = new Size(440, 90);
            this.Text = GuiHelper.ProgramName;
            this.Controls.Add(this.m_Label);
        }

        /// <summary>
        /// Показать окно с сообщением
        /// </summary>
        public static void WaitBegin(string msg, bool useProgress)
        {
            WaitEnd();
            m_Form = new WaitForm();
            m_Form.m_Label.Text = msg;
            m_Form.Show();
            Application.UseWaitCursor = true;
            Application.DoEvents();
        }

        /// <summary>
        /// Закрыть окно
        /// </summary>
        public static void WaitEnd()
        {
            Application.UseWaitCursor = false;
            if (m_Form != null)
                m_Form.Dispose();
            m_Form = null;
        }
    }

    /// <summary>
    /// Окно длительной операции с процентами и кнопкой прерывания
    /// </summary>
    public class ProgressForm : WaitForm
    {
        static ProgressForm m_Form;
        ProgressBar m_Bar = new ProgressBar { Dock = DockStyle.Top, Height = 20 };
        string m_Title;
        bool m_Cancelled;

        ProgressForm()
        {
            this.Size = new Size(440, 150);
            Button cancel = new Button { Text = "Прервать", Location = new Point(170, 74) };
            cancel.Click += (s, e) => this.m_Cancelled = true;
            this.Controls.Add(this.m_Bar);
            this.Controls.Add(cancel);
            this.m_Label.SendToBack();
        }

        /// <summary>
        /// Показать окно с сообщением
        /// </summary>
        public static void WaitBegin(string msg)
        {
            WaitEnd();
            m_Form = new ProgressForm { m_Title = msg };
            m_Form.m_Label.Text = msg;
            m_Form.Show();
            Application.DoEvents();
        }

        /// <summary>
        /// Показать процент выполнения (и сообщение, если задано). false - пользователь прервал операцию.
        /// </summary>
        public static bool WaitPercent(int percent, string msg)
        {
            if (m_Form == null)
                return true;
            m_Form.m_Bar.Value = percent < 0 ? 0 : (percent > 100 ? 100 : percent);
            m_Form.m_Label.Text = msg == null ? m_Form.m_Title : m_Form.m_Title + "\r\n" + msg;
            Application.DoEvents();
            return !m_Form.m_Cancelled;
        }

        /// <summary>
        /// Закрыть окно
        /// </summary>
        public static new void WaitEnd()
        {
            if (m_Form != null)
                m_Form.Dispose();
            m_Form = null;
        }
    }
}
