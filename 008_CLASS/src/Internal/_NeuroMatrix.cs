/*
 * Keeps a table of counts that links the quantized primary ranks in a NeuroVect to the rubric a
 * training text belonged to, and scores new vectors against it. Add fills the table, and Classify
 * sums smoothed log frequencies per rubric. Load, Save and Clear handle neuro.dat, and Export
 * writes a semicolon-separated text dump. The first vector added fixes the table's size, and Add
 * and Classify ignore any vector whose rubric count or MaxVal implies a different size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;


namespace CLASS.Internal
{
    /// <summary>
    /// Матрица для неройклассификации
    /// </summary>
    class NeuroMatrix
    {
        /// <summary>
        /// Rows of R+1 ints for R rubrics: element 0 counts every training vector that hit the row,
        /// and element r+1 counts those trained for rubric r. The first half of the rows holds TP
        /// values and the second half BP values, located by _getIndex.
        /// </summary>
        List<int[]> m_Arr;
        /// <summary>
        /// Rubric count R the table was built for; it also sets the row length.
        /// </summary>
        int m_Rubrics;
        /// <summary>
        /// Path of the last loaded or saved neuro.dat; Clear deletes this file.
        /// </summary>
        string m_FileName;

        public void Load( string path )
        {
            // A missing file leaves the table null and m_Rubrics unchanged, so the next Add
            // creates a fresh table.
            m_FileName = Path.Combine(path, "neuro.dat");
            m_Arr = null;
            if (!File.Exists(m_FileName))
                return;

            using (FileStream fs = new FileStream(m_FileName, FileMode.Open, FileAccess.Read))
            {
                byte[] bts = new byte[10];
                // Format: int32 rubric count, int32 row count, then each row as R+1 int32 values,
                // in BitConverter's byte order on this machine.
                fs.Read(bts, 0, 4);
                m_Rubrics = BitConverter.ToInt32(bts, 0);
                fs.Read(bts, 0, 4);
                int count = BitConverter.ToInt32(bts, 0);
                m_Arr = new List<int[]>(count);

                bts = new byte[4 * (m_Rubrics + 1)];
                for (int i = 0; i < count; i++)
                {
                    int[] vals = new int[m_Rubrics + 1];
                    m_Arr.Add(vals);
                    fs.Read(bts, 0, bts.Length);
                    for ( int j = 0; j <= m_Rubrics; j++ )
                        vals[j] = BitConverter.ToInt32(bts, j << 2);
                }
            }
        }

        public void Save( string path )
        {
            m_FileName = Path.Combine(path, "neuro.dat");
            // The old file is deleted first, so an empty table leaves no neuro.dat and the next
            // Load yields a null table.
            if (File.Exists(m_FileName))
                File.Delete(m_FileName);
            if (m_Arr == null || m_Arr.Count == 0)
                return;

            using (FileStream fs = new FileStream(m_FileName, FileMode.OpenOrCreate, FileAccess.Write))
            {
                byte[] bts = BitConverter.GetBytes(m_Rubrics);
                fs.Write(bts, 0, 4);
                int count = m_Arr.Count;
                bts = BitConverter.GetBytes(count);
                fs.Write(bts, 0, 4);

                for (int i = 0; i < count; i++)
                {
                    int[] vals = m_Arr[i];
                    for (int j = 0; j <= m_Rubrics; j++)
                    {
                        bts = BitConverter.GetBytes(vals[j]);
                        fs.Write(bts, 0, 4);
                    }
                }
            }
        }

        public void Export(string fname, List<string> rubrics)
        {
            if (File.Exists(fname))
                File.Delete(fname);
            if (m_Arr == null || m_Arr.Count == 0)
                return;

            using (FileStream fs = new FileStream(fname, FileMode.OpenOrCreate, FileAccess.Write))
            {
                // Writes a UTF-8 BOM, then a header of four fixed columns followed by the rubric
                // names cut to 20 characters.
                fs.Write(Encoding.UTF8.GetPreamble(), 0, Encoding.UTF8.GetPreamble().Length);
                StringBuilder sb = new StringBuilder();
                sb.Append("Рубрика;Тип;Значение;Кол-во;");
                foreach (string rubric in rubrics)
                    sb.AppendFormat("{0};", rubric.Length > 20 ? rubric.Substring(0, 20) : rubric);
                sb.AppendFormat("\r\n");
                byte[] bts = Encoding.UTF8.GetBytes(sb.ToString());
                fs.Write(bts, 0, bts.Length);

                for ( int i = 0; i < rubrics.Count && i < m_Rubrics; i++)
                {
                    // count is the number of quantized values per kind, MaxVal+1. Each line covers
                    // one rubric's TP or BP value x. It shows the total hits, then for each
                    // trained rubric the same smoothed ratio that Classify takes the log of.
                    int count = m_Arr.Count / (2 * m_Rubrics);
                    for (int bp = 0; bp < 2; bp++)
                        for (int x = 0; x < count; x++)
                        {
                            int index = this._getIndex(i, x, bp == 1);
                            int[] vals = m_Arr[index];
                            sb.Length = 0;
                            sb.AppendFormat( "{0};{1};{2};{3};", rubrics[i].Length > 20 ? rubrics[i].Substring(0, 20) : rubrics[i], bp == 0 ? "TP" : "BP", x, vals[0] );
                            double d1 = vals[0];
                            d1 += 0.01 * m_Rubrics;
                            for (int j = 0; j < m_Rubrics; j++)
                            {
                                double temp = vals[j + 1];
                                temp += 0.01;
                                temp /= d1;
                                sb.AppendFormat("{0};", Math.Round(temp, 3));
                            }
                            sb.Append("\r\n");
                            bts = Encoding.UTF8.GetBytes(sb.ToString());
                            fs.Write(bts, 0, bts.Length);
                        }

                }
            }
        }

        public void Clear()
        {
            // Deletes the file from the last Load or Save and drops the table, so the next Add
            // resizes it from its vector.
            if (m_FileName != null && File.Exists(m_FileName))
                File.Delete(m_FileName);
            m_Arr = null;
        }

        public void Add( int r, NeuroVect v)
        {
            // The table has (MaxVal+1)*2*R rows; for example, coef 10 and 3 rubrics give MaxVal 10
            // and 66 rows, 33 per kind. The first vector sets this size. A later vector with a
            // different size or rubric count, or an out-of-range r, is dropped without error. An
            // all-zero vector (MaxVal 0) added first would therefore fix the table at 2*R rows.
            int count = (v.MaxVal + 1) * 2 * v.TPs.Count;
            if (m_Arr == null)
            {
                m_Arr = new List<int[]>(count);
                for (int i = 0; i < count; i++)
                    m_Arr.Add( new int[v.TPs.Count + 1]);
                m_Rubrics = v.TPs.Count;
            }
            else
            {
                if (m_Arr.Count != count)
                    return;
                if (m_Rubrics != v.TPs.Count)
                    return;
            }

            if (r < 0 || r >= m_Rubrics)
                return;

            // Every position counts, zero values included: for each position i, the row for i and
            // its value gets its total and its column for r incremented.
            for (int i = 0; i < v.TPs.Count; i++)
            {
                int index = this._getIndex(i, v.TPs[i], false);
                int[] vals = m_Arr[index];
                vals[0]++;
                vals[r + 1]++;
            }

            for (int i = 0; i < v.BPs.Count; i++)
            {
                int index = this._getIndex(i, v.BPs[i], true);
                int[] vals = m_Arr[index];
                vals[0]++;
                vals[r + 1]++;
            }
        }

        int _getIndex( int rubric, int val, bool bp )
        {
            // Row = BP half offset + val*R + rubric. With 66 rows and R = 3, rubric 1 with TP
            // value 4 is row 4*3+1 = 13, and with BP value 4 it is row 33+13 = 46. val must not
            // exceed the MaxVal the table was sized for.
            int res = 0;
            if (bp)
                res += m_Arr.Count / 2;
            res += val * m_Rubrics;
            res += rubric;

            return res;
        }

        class RubricInfoComp : IComparer<RubricInfo>
        {
            #region IComparer<RubricInfo> Members

            /// <summary>
            /// Orders by Rank, highest first; List.Sort is not stable, so equal ranks come back in
            /// no fixed order.
            /// </summary>
            public int Compare(RubricInfo x, RubricInfo y)
            {
                if (x.Rank > y.Rank)
                    return -1;
                if (x.Rank < y.Rank)
                    return 1;
                return 0;
            }

            #endregion
        }

        public List<RubricInfo> Classify(List<string> rubrics, NeuroVect v)
        {
            // Returns null when there is no table, or when the rubric list, vector size or rubric
            // count differ from the table.
            if (m_Arr == null || rubrics.Count != m_Rubrics)
                return null;

            int count = (v.MaxVal + 1) * 2 * v.TPs.Count;
            if (m_Arr.Count != count)
                return null;
            if (m_Rubrics != v.TPs.Count)
                return null;

            List<RubricInfo> res = new List<RubricInfo>(rubrics.Count);
            for (int i = 0; i < rubrics.Count; i++)
                res.Add(new RubricInfo() { Name = rubrics[i], Rank = 0f });

            // For each of the 2*R features, the row picked by the vector's value adds
            // log((count_j+0.01)/(total+0.01*R)) to every candidate rubric j; rows with no
            // training hits are skipped. For example, total 4, count_j 3 and R 2 give
            // log(3.01/4.02), about -0.289. Ranks are therefore at most 0, and the highest is the
            // best.
            for (int bp = 0; bp < 2; bp++)
                for (int i = 0; i < m_Rubrics; i++)
                {
                    int index = this._getIndex(i, bp == 0 ? v.TPs[i] : v.BPs[i], bp == 1);
                    int[] vals = m_Arr[index];
                    if (vals[0] != 0)
                    {
                        double d1 = vals[0];
                        d1 += 0.01 * m_Rubrics;
                        for (int j = 0; j < m_Rubrics; j++)
                        {
                            double temp = vals[j + 1];
                            temp += 0.01;
                            temp /= d1;
                            if (temp <= 0)
                                continue;
                            temp = Math.Log(temp);
                            res[j].Rank += (float)temp;
                        }
                    }
                }

            res.Sort(new RubricInfoComp());

            return res;
        }
    }

    /// <summary>
    /// Векторное описание документа
    /// </summary>
    class NeuroVect
    {
        /// <summary>
        /// Значения соответственных компонентов векторов ключевых слов для тем
        /// </summary>
        public List<int> TPs = new List<int>();
        /// <summary>
        /// Значения соответственных компонентов векторов биграм для тем
        /// </summary>
        public List<int> BPs = new List<int>();
        /// <summary>
        /// Largest component of either kind; it equals coef whenever any rank is positive, because
        /// the maximum maps to coef exactly, and it sizes the NeuroMatrix table.
        /// </summary>
        public int MaxVal;

        /// <summary>
        /// Needs RubricInfo items with InternalInfo set, as EngineImpl.Classify produces; the
        /// vector has one TP slot and one BP slot per name in rubrics, in that list's order.
        /// </summary>
        public static NeuroVect Create( List<RubricInfo> ri, List<string> rubrics, int coef )
        {
            NeuroVect v = new NeuroVect();

            int count = rubrics.Count;
            for (int i = 0; i < count; i++)
            {
                v.TPs.Add(0);
                v.BPs.Add(0);
            }

            double maxTP = 0;
            double maxBP = 0;
            foreach (RubricInfo rr in ri)
            {
                if (rr.InternalInfo.RankTP > maxTP)
                    maxTP = rr.InternalInfo.RankTP;
                if (rr.InternalInfo.RankBP > maxBP)
                    maxBP = rr.InternalInfo.RankBP;
            }

            foreach (RubricInfo rr in ri)
            {
                int ind = rubrics.IndexOf(rr.Name);
                if (ind < 0)
                    continue;
                // Each rank is scaled by the largest of its kind and rounded to an int from 0 to
                // coef, with Math.Round taking halves to even. For example, coef 10, maxTP 8 and
                // RankTP 3 give 3.75, which becomes 4. Names not in rubrics and ranks not above 0
                // leave 0.
                double rank = rr.InternalInfo.RankTP;
                if (rank > 0 && maxTP > 0)
                {
                    v.TPs[ind] = (int)Math.Round(coef * (rank / maxTP));
                    if (v.TPs[ind] > v.MaxVal)
                        v.MaxVal = v.TPs[ind];
                }
                rank = rr.InternalInfo.RankBP;
                if (rank > 0 && maxBP > 0)
                {
                    v.BPs[ind] = (int)Math.Round(coef * (rank / maxBP));
                    if (v.BPs[ind] > v.MaxVal)
                        v.MaxVal = v.BPs[ind];
                }
            }

            return v;
        }
    }
}
