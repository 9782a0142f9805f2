/*
 * Counts, for each rubric, how often each quantized TP and BP value occurs at each vector
 * position, and uses those counts to rank rubrics for a new vector. Add fixes the table shape on
 * first use, then fills it. Classify sums log-smoothed frequencies. Load and Save keep the table
 * in neuro.dat, and Export writes it as semicolon-separated text.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Text;

namespace CLASS.Internal
{
  internal class NeuroMatrix
  {
    /// <summary>
    /// One row per (TP/BP half, value, position); cell 0 holds the row total and cell r+1 the count
    /// for rubric r.
    /// </summary>
    List<int[]> m_Arr;
    int m_Rubrics;
    string m_FileName;

    public void Load(string path)
    {
      m_FileName = Path.Combine(path, "neuro.dat");
      m_Arr = null;
      if (!File.Exists(m_FileName)) return;

      byte[] buf = new byte[10];
      using (FileStream fs = new FileStream(m_FileName, FileMode.Open, FileAccess.Read))
      {
        // neuro.dat holds an int32 rubric count, an int32 row count, then each row as rubric count
        // + 1 int32s, in BitConverter's native byte order.
        fs.Read(buf, 0, 4); m_Rubrics = BitConverter.ToInt32(buf, 0);
        fs.Read(buf, 0, 4); int count = BitConverter.ToInt32(buf, 0);
        m_Arr = new List<int[]>(count);
        buf = new byte[4 * (m_Rubrics + 1)];

        for (int i = 0; i < count; i++)
        {
          int[] item = new int[m_Rubrics + 1];
          m_Arr.Add(item);
          fs.Read(buf, 0, buf.Length);
          for (int r = 0; r <= m_Rubrics; r++)
            item[r] = BitConverter.ToInt32(buf, r << 2);
        }
      }
    }
    public void Save(string path)
    {
      m_FileName = Path.Combine(path, "neuro.dat");
      if (File.Exists(m_FileName))
        File.Delete(m_FileName);

      // An empty table leaves no file, which Load reads back as a null table.
      if (m_Arr == null || m_Arr.Count == 0)
        return;

      using (FileStream fs = new FileStream(m_FileName, FileMode.OpenOrCreate, FileAccess.Write))
      {
        fs.Write(BitConverter.GetBytes(m_Rubrics), 0, 4);
        fs.Write(BitConverter.GetBytes(m_Arr.Count), 0, 4);
        for (int i = 0; i < m_Arr.Count; i++)
          for (int r = 0; r <= m_Rubrics; r++)
            fs.Write(BitConverter.GetBytes(m_Arr[i][r]), 0, 4);
      }
    }
    public void Export(string fname, List<string> rubrics)
    {
      if (File.Exists(fname)) File.Delete(fname);
      if (m_Arr == null || m_Arr.Count == 0) return;

      using (FileStream fs = new FileStream(fname, FileMode.OpenOrCreate, FileAccess.Write))
      {
        fs.Write(Encoding.UTF8.GetPreamble(), 0, Encoding.UTF8.GetPreamble().Length);

        StringBuilder sb = new StringBuilder();
        sb.Append("Рубрика;Тип;Значение;Кол-во;");
        foreach (string s in rubrics) sb.AppendFormat("{0};", s.Length>20? s.Substring(0,20) : s);

        sb.AppendFormat("\r\n");

        byte[] buf = Encoding.UTF8.GetBytes(sb.ToString());
        fs.Write(buf, 0, buf.Length);
        for (int rub = 0; rub < rubrics.Count && rub < m_Rubrics; rub++)
        {
          // Rows per half divided by positions gives the number of distinct values, MaxVal + 1.
          int count = m_Arr.Count / (2 * m_Rubrics);
          for (int tb = 0; tb < 2; tb++)
          {
            for (int val = 0; val < count; val++)
            {
              int index = _getIndex(rub, val, tb == 1);
              int[] item = m_Arr[index];
              sb.Length = 0;
              sb.AppendFormat("{0};{1};{2};{3};",
                              rubrics[rub].Length > 20 ? rubrics[rub].Substring(0, 20) : rubrics[rub],
                              tb == 0 ? "TP" : "BP",
                              val,
                              item[0]);
              // Each share is smoothed by 0.01 per cell: total 10, 4 rubrics, cell 3 gives 3.01 /
              // 10.04 ≈ 0.3.
              double t = item[0];
              t += 0.01 * (double)m_Rubrics;
              for (int i = 0; i < m_Rubrics; i++)
              {
                double v = item[i + 1];
                v += 0.01;
                v /= t;
                sb.AppendFormat("{0};", Math.Round(v, 3));
              }
              sb.Append("\r\n");
              buf = Encoding.UTF8.GetBytes(sb.ToString());
              fs.Write(buf, 0, buf.Length);
            }
          }
        }
      }
    }

    public void Clear()
    {
      if (m_FileName != null && File.Exists(m_FileName)) File.Delete(m_FileName);
      m_Arr = null;
    }
    public void Add(int r, NeuroVect v)
    {
      // Rows = (MaxVal + 1) × 2 × positions, e.g. MaxVal 4 and 3 rubrics give 30; a later vector
      // of another MaxVal or length yields another count and is ignored.
      int max = (v.MaxVal + 1) * 2 * v.TPs.Count;
      if (m_Arr == null)
      {
        m_Arr = new List<int[]>(max);
        for (int i=0; i < max; i++) m_Arr.Add(new int[v.TPs.Count + 1]);
        m_Rubrics = v.TPs.Count;
      }
      else 
      {
        if (m_Arr.Count != max) return;
        if (m_Rubrics != v.TPs.Count) return;
      }

      // An out-of-range rubric counts nothing, though the first call has already allocated the
      // table.
      if (r < 0 || r >= m_Rubrics) return;

      for (int i = 0; i < v.TPs.Count; i++)
      {
        // Position i's quantized value picks the row, and the sample's own rubric r is counted in
        // it.
        int tindex = _getIndex(i, v.TPs[i], false);
        int[] titem = m_Arr[tindex];
        titem[0]++;
        titem[r + 1]++;
      }
      for (int i = 0; i < v.BPs.Count; i++)
      {
        int bindex = _getIndex(i, v.BPs[i], true);
        int[] bitem = m_Arr[bindex];
        bitem[0]++;
        bitem[r + 1]++;
      }
    }
    /// <summary>
    /// TP rows fill the first half, BP rows the second: with 30 rows and 3 rubrics, BP value 2 at
    /// position 1 is 15 + 6 + 1 = 22.
    /// </summary>
    private int _getIndex(int rubric, int val, bool bp)
    {
      int pos = 0;
      if (bp) pos += m_Arr.Count >> 1;
      pos += val * m_Rubrics;
      pos += rubric;
      return pos;
    }

    public List<RubricInfo> Classify(List<string> rubrics, NeuroVect v)
    {
      // Null means untrained, or a rubric list or vector shape that differs from the table.
      if (m_Arr == null || rubrics.Count != m_Rubrics) return null;
      int max = (v.MaxVal + 1) * 2 * v.TPs.Count;
      if (m_Arr.Count != max || m_Rubrics != v.TPs.Count) return null;

      List<RubricInfo> ri = new List<RubricInfo>(rubrics.Count);
      for (int i = 0; i < rubrics.Count; i++)
        ri.Add(new RubricInfo() { Name = rubrics[i], Rank = 0 });

      for (int tp = 0; tp < 2; tp++)
      {
        for (int rub = 0; rub < m_Rubrics; rub++)
        {
          int index = _getIndex(rub, tp == 0 ? v.TPs[rub] : v.BPs[rub], tp == 1);
          int[] item = m_Arr[index];
          // Rows never seen in training are skipped, so they add nothing to any rank.
          if (item[0] == 0) continue;
          double c = item[0];
          c += 0.01 * m_Rubrics;
          for (int r = 0; r < m_Rubrics; r++)
          {
            double d = item[r + 1];
            d += 0.01;
            d /= c;
            if (d <= 0d) continue;
            // Summing logs of smoothed shares makes every rank zero or negative; total 10, 2
            // rubrics, cell 8 adds ln(8.01 / 10.02) ≈ -0.224.
            d = Math.Log(d);
            ri[r].Rank += (float)d;
          }
        }
      }

      // Highest rank first; List.Sort is not stable, so equal ranks may come in any order.
      ri.Sort(new RubricInfoComp());
      return ri;
    }

    private class RubricInfoComp : IComparer<RubricInfo>
    {
      public int Compare(RubricInfo x, RubricInfo y)
      {
        if (x.Rank > y.Rank) return -1;
        if (x.Rank < y.Rank) return 1;
        return 0;
      }
    }
  }
}
