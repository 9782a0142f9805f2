/*
 * Lists the letter words of an analysis result grouped by lemma. Setting Target walks the token
 * chain, including tokens nested in meta tokens, into a sorted dictionary, then refills a
 * four-column ListView from it. Each row carries its WordInfo in Tag, so CurrentSelection can hand
 * back that word's occurrence spans, and CurrentSelectionChanged tells listeners when the row
 * selection changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Dratalix.Ner.Test
{
    /// <summary>
    /// Морфология текста: слова по нормальным формам с их вхождениями
    /// </summary>
    public class MorphologyControl : UserControl
    {
        public MorphologyControl()
        {
            m_List = new ListView() { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
            m_List.Columns.Add("Нормальная форма", 200);
            m_List.Columns.Add("Морфология", 250);
            m_List.Columns.Add("Вхождений", 90);
            m_List.Columns.Add("Формы в тексте", 300);
            m_List.SelectedIndexChanged += (s, e) => { if (CurrentSelectionChanged != null) CurrentSelectionChanged(this, EventArgs.Empty); };
            this.Controls.Add(m_List);
        }

        ListView m_List;
        AnalysisResult m_Target;

        /// <summary>
        /// Per-lemma accumulator: Morph comes from the first occurrence only, Forms holds each
        /// distinct surface term once, and Occurrence gets one span per occurrence.
        /// </summary>
        class WordInfo
        {
            public string Morph;
            public List<string> Forms = new List<string>();
            public List<TextAnnotation> Occurrence = new List<TextAnnotation>();
        }

        /// <summary>
        /// Результат анализа
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public AnalysisResult Target
        {
            get { return m_Target; }
            set
            {
                m_Target = value;
                // The SortedDictionary keeps rows ordered by lemma with the default string
                // comparer. A null result leaves it empty, so the list is simply cleared.
                SortedDictionary<string, WordInfo> words = new SortedDictionary<string, WordInfo>();
                if (value != null)
                    Collect(value.FirstToken, null, words);
                m_List.BeginUpdate();
                m_List.Items.Clear();
                foreach (KeyValuePair<string, WordInfo> kp in words)
                    m_List.Items.Add(new ListViewItem(new string[] { kp.Key, kp.Value.Morph, kp.Value.Occurrence.Count.ToString(), string.Join(", ", kp.Value.Forms) }) { Tag = kp.Value });
                m_List.EndUpdate();
            }
        }

        /// <summary>
        /// Слова цепочки (и внутри метатокенов) по нормальным формам
        /// </summary>
        static void Collect(Token t, Token end, SortedDictionary<string, WordInfo> words)
        {
            // For a MetaToken, the inner chain from its BeginToken to its EndToken is walked
            // recursively, and then the outer walk continues with t.Next. The end check stops an
            // inner walk after its last token, while the top-level call (end null) runs to the end
            // of the chain.
            for (; t != null; t = t.Next)
            {
                MetaToken mt = t as MetaToken;
                if (mt != null)
                    Collect(mt.BeginToken, mt.EndToken, words);
                TextToken tt = t as TextToken;
                if (tt != null && tt.Chars != null && tt.Chars.IsLetter)
                {
                    string key = tt.GetLemma();
                    WordInfo wi;
                    if (!words.TryGetValue(key, out wi))
                        words.Add(key, wi = new WordInfo() { Morph = tt.Morph == null ? "" : tt.Morph.ToString() });
                    if (!wi.Forms.Contains(tt.Term))
                        wi.Forms.Add(tt.Term);
                    // Each annotation stores only the character range; a word that occurs three
                    // times shows 3 in the Вхождений column.
                    wi.Occurrence.Add(new TextAnnotation(null, null, null) { BeginChar = tt.BeginChar, EndChar = tt.EndChar });
                }
                if (t == end)
                    break;
            }
        }

        /// <summary>
        /// Вхождения выбранного слова
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<TextAnnotation> CurrentSelection
        {
            // Returns the live Occurrence list of the selected word, or null when no row is
            // selected.
            get { return m_List.SelectedItems.Count == 1 ? (m_List.SelectedItems[0].Tag as WordInfo).Occurrence : null; }
        }

        public event EventHandler CurrentSelectionChanged;
    }
}
