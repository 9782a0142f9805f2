/*
 * Keeps at most one wait window in a static field. WaitBegin closes any existing window and shows
 * a new one. WaitPercent updates the optional progress bar and pumps messages so the window
 * repaints and its abort button responds. WaitEnd closes and disposes the window. Like all Windows
 * Forms code, these calls must run on the thread that created the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Dratalix.Ner
{
    /// <summary>
    /// Окно ожидания длительного процесса (с индикатором и кнопкой прерывания)
    /// </summary>
    public class WaitForm : Form
    {
        Label m_Label;
        ProgressBar m_Progress;
        /// <summary>
        /// Set by the abort button and reported only through WaitPercent's return value. It is
        /// never cleared for this window.
        /// </summary>
        bool m_Breaked;
        static WaitForm m_Instance;

        WaitForm(string msg, bool useProgress)
        {
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ControlBox = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.Text = GuiHelper.ProgramName;
            // 110 pixels high with the progress row, 70 without.
            this.ClientSize = new Size(400, useProgress ? 110 : 70);
            m_Label = new Label() { Text = msg, Location = new Point(12, 12), Size = new Size(376, 40) };
            this.Controls.Add(m_Label);
            if (useProgress)
            {
                m_Progress = new ProgressBar() { Location = new Point(12, 52), Size = new Size(280, 22) };
                Button b = new Button() { Text = "Прервать", Location = new Point(300, 50), Size = new Size(88, 26) };
                b.Click += (s, e) => m_Breaked = true;
                this.Controls.Add(m_Progress);
                this.Controls.Add(b);
            }
            GuiHelper.SetWinForm(this);
        }

        /// <summary>
        /// Показать окно ожидания
        /// </summary>
        public static void WaitBegin(string msg, bool useProgress)
        {
            WaitEnd();
            m_Instance = new WaitForm(msg, useProgress);
            m_Instance.Show();
            // Lets the new window paint before the caller's long work blocks the thread.
            Application.DoEvents();
        }

        /// <summary>
        /// Установить процент (больше 100 - только индикация); true - пользователь прервал
        /// </summary>
        public static bool WaitPercent(int percent)
        {
            if (m_Instance == null)
                return false;
            // Without a progress bar the percent is ignored, and since there is no abort button
            // the result stays false.
            if (m_Instance.m_Progress != null)
            {
                // 150 switches to marquee. -5 shows 0, and 40 shows 40.
                if (percent > 100)
                    m_Instance.m_Progress.Style = ProgressBarStyle.Marquee;
                else
                {
                    m_Instance.m_Progress.Style = ProgressBarStyle.Continuous;
                    m_Instance.m_Progress.Value = Math.Max(0, percent);
                }
            }
            Application.DoEvents();
            // Checked for null again because handlers run during DoEvents may have called WaitEnd.
            return m_Instance != null && m_Instance.m_Breaked;
        }

        /// <summary>
        /// Закрыть окно ожидания
        /// </summary>
        public static void WaitEnd()
        {
            if (m_Instance == null)
                return;
            m_Instance.Close();
            m_Instance.Dispose();
            // Clearing the field makes a repeated WaitEnd a no-op.
            m_Instance = null;
        }
    }
}
