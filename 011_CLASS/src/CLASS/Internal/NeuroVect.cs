/*
 * Turns a rubric ranking into the integer vector NeuroMatrix learns from: each listed rubric's TP
 * and BP ranks are scaled to 0..coef against the largest positive rank and rounded, with MaxVal
 * the biggest result. Rubrics absent from the list are skipped; unranked positions stay 0.
 */
using System;
using System.Collections.Generic;

namespace CLASS.Internal
{
  class NeuroVect
  {
    public int MaxVal;
    public List<int> TPs = new List<int>();
    public List<int> BPs = new List<int>();

    public static NeuroVect Create(List<RubricInfo> ri, List<string> rubrics, int coef)
    {
      NeuroVect v = new NeuroVect();
      for (int i = 0; i < rubrics.Count; i++)
      {
        v.TPs.Add(0);
        v.BPs.Add(0);
      }

      double maxrTP = 0d, maxrBP = 0d;
      foreach (RubricInfo r in ri)
      {
        if (r.InternalInfo.RankTP > maxrTP) maxrTP = r.InternalInfo.RankTP;
        if (r.InternalInfo.RankBP > maxrBP) maxrBP = r.InternalInfo.RankBP;
      }

      foreach (RubricInfo r in ri)
      {
        int rb = rubrics.IndexOf(r.Name);
        if (rb < 0) continue;

        double v1 = r.InternalInfo.RankTP;
        if (v1 > 0 && maxrTP > 0)
        {
          // Math.Round rounds halves to even: coef 5 and half the top rank give 2.5, stored as 2.
          v.TPs[rb] = (int)Math.Round(coef * (v1 / maxrTP));
          if (v.TPs[rb] > v.MaxVal) v.MaxVal = v.TPs[rb];
        }

        v1 = r.InternalInfo.RankBP;
        if (v1 > 0 && maxrBP > 0)
        {
          v.BPs[rb] = (int)Math.Round(coef * (v1 / maxrBP));
          if (v.BPs[rb] > v.MaxVal) v.MaxVal = v.BPs[rb];
        }
      }

      return v;
    }
  }
}
