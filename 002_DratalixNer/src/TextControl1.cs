/*
 * Shows text in a RichTextBox, with annotated fragments in AnnForeColor and highlighted ones in
 * HighForeColor. SetText builds the whole coloured document as one RTF string. It also builds
 * m_Shift, which maps positions in the text to positions in the box, and Mark and the highlighting
 * methods select ranges through that table. m_Busy marks programmatic changes so that Text keeps
 * returning the original string until the user edits. Highlighting does nothing until text has
 * been set, either by SetText or by the Text setter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Dratalix.Morph;

namespace Dratalix.Ner
{
    /// <summary>
    /// Текст с разметкой найденных фрагментов и подсветкой выбранных
    /// </summary>
    public class TextControl1 : UserControl
    {
        public TextControl1()
        {
            m_Rich = new RichTextBox() { Dock = DockStyle.Fill, HideSelection = false, DetectUrls = false };
            // Only changes made while m_Busy is zero count as user edits.
            m_Rich.TextChanged += (s, e) => { if (m_Busy == 0) m_Edited = true; };
            this.Controls.Add(m_Rich);
        }

        RichTextBox m_Rich;
        string m_Text;
        int[] m_Shift;
        int m_Busy;
        bool m_Edited;
        // кириллица пишется в RTF байтами 1251: после \u цвет фрагментов сбивается (Mono)
        static readonly Encoding m_1251 = Encoding.GetEncoding(1251);
        List<TextAnnotation> m_Anns = new List<TextAnnotation>();
        List<TextAnnotation> m_Highlighted = new List<TextAnnotation>();

        // цвет размеченных и подсвеченных фрагментов (цвет фона Mono не отображает)
        static readonly Color AnnForeColor = Color.Blue;
        static readonly Color HighForeColor = Color.Red;

        /// <summary>
        /// Текст (в том виде, в каком его позиции отсчитывают аннотации)
        /// </summary>
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get
            {
                if (m_Text != null && !m_Edited)
                    return m_Text;
                // After an edit, the box text is normalised so that every line break becomes
                // "\r\n".
                return m_Rich.Text.Replace("\r\n", "\n").Replace("\n", "\r\n");
            }
            set
            {
                this.SetText(value, null, null);
            }
        }

        /// <summary>
        /// Установить текст и разметить фрагменты (аннотации)
        /// </summary>
        /// <param name="text">текст</param>
        /// <param name="anns">фрагменты для разметки (может быть null)</param>
        /// <param name="lang">язык текста</param>
        public void SetText(string text, List<TextAnnotation> anns, MorphLang lang)
        {
            m_Text = text ?? "";
            // the box keeps "\n" for "\r\n": positions are shifted by the count of dropped "\r"
            m_Shift = new int[m_Text.Length + 1];
            for (int i = 0; i < m_Text.Length; i++)
                m_Shift[i + 1] = m_Shift[i] + (m_Text[i] == '\r' && i + 1 < m_Text.Length && m_Text[i + 1] == '\n' ? 1 : 0);
            // A null list is replaced by an empty one, so the later loops need no null checks.
            m_Anns = anns ?? new List<TextAnnotation>();
            m_Highlighted.Clear();
            // the marked text is set at once as RTF: selecting and colouring each fragment is slow on long texts
            bool[] marked = new bool[m_Text.Length + 1];
            foreach (TextAnnotation a in m_Anns)
            {
                // Annotation ranges are inclusive. A negative BeginChar is clipped to 0, and ends
                // past the text are ignored.
                for (int i = Math.Max(0, a.BeginChar); i <= a.EndChar && i < m_Text.Length; i++)
                    marked[i] = true;
            }
            StringBuilder rtf = new StringBuilder();
            // Colour 1 in the table is AnnForeColor and \cf0 is the default colour. \fs takes
            // half-points, so a 10 pt font gives \fs20. Doubled braces are format escapes for
            // literal braces.
            rtf.AppendFormat(@"{{\rtf1\ansi\ansicpg1251\deff0{{\fonttbl{{\f0\fcharset204 {0};}}}}{{\colortbl;\red{1}\green{2}\blue{3};}}\f0\fs{4} ",
                this.Font.Name, AnnForeColor.R, AnnForeColor.G, AnnForeColor.B, (int)(this.Font.SizeInPoints * 2));
            for (int i = 0; i < m_Text.Length; i++)
            {
                // The colour switch is emitted only where a marked run starts or ends. The check
                // comes before the '\r' skip, so a boundary at the '\r' of a pair is not lost.
                if (marked[i] != (i > 0 && marked[i - 1]))
                    rtf.Append(marked[i] ? @"\cf1 " : @"\cf0 ");
                char ch = m_Text[i];
                // A "\r\n" pair yields one \par, at its '\n'. A lone '\r' or '\n' each yield one.
                if (ch == '\r' && i + 1 < m_Text.Length && m_Text[i + 1] == '\n')
                    continue;
                if (ch == '\n' || ch == '\r')
                    rtf.Append("\\par\n");
                else if (ch == '\\' || ch == '{' || ch == '}')
                    rtf.Append('\\').Append(ch);
                else if (ch > 127)
                {
                    byte[] code = m_1251.GetBytes(new char[] { ch });
                    if (m_1251.GetString(code)[0] == ch)
                        rtf.AppendFormat("\\'{0:x2}", code[0]);
                    else
                        rtf.AppendFormat("\\u{0}?", (short)ch);
                }
                else
                    rtf.Append(ch);
            }
            rtf.Append('}');
            // Setting Rtf raises TextChanged, which m_Busy keeps from counting as an edit.
            // m_Edited is then reset explicitly.
            m_Busy++;
            m_Rich.Rtf = rtf.ToString();
            m_Edited = false;
            // When the box kept as many characters as the text, positions coincide and all shifts
            // become zero.
            if (m_Rich.TextLength == m_Text.Length)
                Array.Clear(m_Shift, 0, m_Shift.Length);
            m_Rich.Select(0, 0);
            m_Busy--;
        }

        void Mark(TextAnnotation a, Color color)
        {
            // b is clamped to [0, length] and e to [b, length], with e exclusive. For 'b' at 3..3
            // in "a\r\nb", b = 3 and e = 4, which selects (2, 1) in the box.
            int b = Math.Max(0, Math.Min(a.BeginChar, m_Text.Length));
            int e = Math.Max(b, Math.Min(a.EndChar + 1, m_Text.Length));
            m_Busy++;
            m_Rich.Select(b - m_Shift[b], (e - m_Shift[e]) - (b - m_Shift[b]));
            m_Rich.SelectionColor = color;
            m_Busy--;
        }

        /// <summary>
        /// Подсветить фрагменты (прежняя подсветка снимается) и прокрутить к первому
        /// </summary>
        public void HighlightTextFragments(List<TextAnnotation> anns)
        {
            if (m_Text == null || anns == null)
                return;
            // The previous highlight is reset to the default colour. Every annotation that
            // overlaps it (inclusive ranges) is then recoloured, because the reset would have
            // erased their colour.
            foreach (TextAnnotation a in m_Highlighted)
            {
                this.Mark(a, m_Rich.ForeColor);
                foreach (TextAnnotation aa in m_Anns)
                {
                    if (aa.BeginChar <= a.EndChar && a.BeginChar <= aa.EndChar)
                        this.Mark(aa, AnnForeColor);
                }
            }
            // A copy, so later changes to the caller's list do not affect what is unmarked next
            // time.
            m_Highlighted = new List<TextAnnotation>(anns);
            foreach (TextAnnotation a in m_Highlighted)
                this.Mark(a, HighForeColor);
            if (m_Highlighted.Count > 0)
            {
                // An empty list only removes the old highlight. Otherwise the caret moves to the
                // start of the first fragment and the box scrolls there.
                int b = Math.Max(0, Math.Min(m_Highlighted[0].BeginChar, m_Text.Length));
                m_Rich.Select(b - m_Shift[b], 0);
                m_Rich.ScrollToCaret();
            }
        }

        /// <summary>
        /// Подсветить один фрагмент
        /// </summary>
        public void HighlightTextFragments(TextAnnotation ann)
        {
            this.HighlightTextFragments(new List<TextAnnotation>() { ann });
        }
    }
}
