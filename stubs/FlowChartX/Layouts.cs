// Stand-in for MindFusion FlowChartX (the vendor library is not served by any registry): the layouts
// GraphViewControl asks for. They place the boxes that do not ignore layout; attached boxes follow.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace MindFusion.FlowChartX.LayoutSystem
{
    public delegate void LayoutProgress(int current, int total);

    public enum Direction { TopToBottom, LeftToRight }

    /// <summary>Общая часть раскладок: узлы и рёбра диаграммы</summary>
    public abstract class LayoutBase
    {
        public event LayoutProgress Progress;

        protected List<Box> Nodes;
        protected List<int>[] Adj;
        protected List<KeyValuePair<int, int>> Edges;

        protected void OnProgress(int cur, int total)
        {
            if (Progress != null)
                Progress(cur, total);
        }

        protected void Collect(FlowChart chart)
        {
            Nodes = chart.m_Boxes.FindAll(b => !b.IgnoreLayout);
            Dictionary<Box, int> ind = new Dictionary<Box, int>();
            for (int i = 0; i < Nodes.Count; i++)
                ind[Nodes[i]] = i;
            Adj = new List<int>[Nodes.Count];
            for (int i = 0; i < Nodes.Count; i++)
                Adj[i] = new List<int>();
            Edges = new List<KeyValuePair<int, int>>();
            foreach (Arrow a in chart.m_Arrows)
            {
                int i0, i1;
                if (!ind.TryGetValue(a.Origin, out i0) || !ind.TryGetValue(a.Destination, out i1) || i0 == i1)
                    continue;
                Edges.Add(new KeyValuePair<int, int>(i0, i1));
                Adj[i0].Add(i1);
                Adj[i1].Add(i0);
            }
        }

        protected void MoveTo(int i, float x, float y)
        {
            RectangleF r = Nodes[i].BoundingRect;
            Nodes[i].BoundingRect = new RectangleF(x, y, r.Width, r.Height);
        }

        /// <summary>Порядок обхода в ширину: связанные узлы оказываются рядом</summary>
        protected List<int> BfsOrder()
        {
            List<int> res = new List<int>();
            bool[] seen = new bool[Nodes.Count];
            for (int s = 0; s < Nodes.Count; s++)
            {
                if (seen[s])
                    continue;
                seen[s] = true;
                res.Add(s);
                for (int q = res.Count - 1; q < res.Count; q++)
                {
                    foreach (int j in Adj[res[q]])
                    {
                        if (!seen[j])
                        {
                            seen[j] = true;
                            res.Add(j);
                        }
                    }
                }
            }
            return res;
        }
    }

    /// <summary>Послойная раскладка: слой узла - длина самого длинного пути к нему</summary>
    public class LayeredLayout : LayoutBase
    {
        public Direction Direction { get; set; }
        public float LayerDistance { get; set; } = 40;
        public float NodeDistance { get; set; } = 30;
        public float XGap { get; set; }
        public float YGap { get; set; }
        /// <summary>
        /// TimeLimit is stored but never read, so the layered arrangement always runs to the end;
        /// the library's layered layout uses it to cap the time spent arranging.
        /// </summary>
        public long TimeLimit { get; set; }

        public void Arrange(FlowChart chart)
        {
            Collect(chart);
            int n = Nodes.Count;
            int[] layer = new int[n];
            // longest path by relaxation; n rounds at most, so cycles end too
            for (int round = 0; round < n; round++)
            {
                bool changed = false;
                foreach (KeyValuePair<int, int> e in Edges)
                {
                    if (layer[e.Value] < layer[e.Key] + 1 && layer[e.Key] + 1 < n)
                    {
                        layer[e.Value] = layer[e.Key] + 1;
                        changed = true;
                    }
                }
                OnProgress(round, n);
                if (!changed)
                    break;
            }
            int maxLayer = 0;
            foreach (int l in layer)
                maxLayer = Math.Max(maxLayer, l);
            List<int>[] layers = new List<int>[maxLayer + 1];
            for (int l = 0; l <= maxLayer; l++)
                layers[l] = new List<int>();
            foreach (int i in BfsOrder())
                layers[layer[i]].Add(i);
            // one barycentre pass orders each layer by the positions of its neighbours in the previous one
            float[] pos = new float[n];
            for (int l = 0; l <= maxLayer; l++)
            {
                for (int k = 0; k < layers[l].Count; k++)
                {
                    int i = layers[l][k];
                    float sum = 0;
                    int cnt = 0;
                    foreach (int j in Adj[i])
                    {
                        if (layer[j] < l) { sum += pos[j]; cnt++; }
                    }
                    pos[i] = cnt > 0 ? sum / cnt : k;
                }
                layers[l].Sort((a, b) => pos[a].CompareTo(pos[b]));
                for (int k = 0; k < layers[l].Count; k++)
                    pos[layers[l][k]] = k;
            }
            for (int l = 0; l <= maxLayer; l++)
            {
                for (int k = 0; k < layers[l].Count; k++)
                {
                    RectangleF r = Nodes[layers[l][k]].BoundingRect;
                    float along = XGap + l * (Direction == Direction.LeftToRight ? r.Width + LayerDistance : r.Height + LayerDistance);
                    float across = YGap + k * ((Direction == Direction.LeftToRight ? r.Height : r.Width) + NodeDistance);
                    if (Direction == Direction.LeftToRight)
                        MoveTo(layers[l][k], along, across);
                    else
                        MoveTo(layers[l][k], across, along);
                }
            }
            OnProgress(n, n);
        }
    }

    /// <summary>Раскладка по сетке в порядке обхода связей</summary>
    public class GridLayout : LayoutBase
    {
        public float GridSize { get; set; } = 40;
        /// <summary>
        /// Iterations is stored but never read here, because the grid comes from one pass over the
        /// link order; in the library it sets how many improvement passes the grid layout runs.
        /// </summary>
        public int Iterations { get; set; }

        public void Arrange(FlowChart chart)
        {
            Collect(chart);
            List<int> order = BfsOrder();
            int cols = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(order.Count)));
            for (int k = 0; k < order.Count; k++)
            {
                MoveTo(order[k], (k % cols) * GridSize, (k / cols) * GridSize);
                OnProgress(k, order.Count);
            }
        }
    }

    /// <summary>Пружинная раскладка: связи притягивают, все узлы отталкиваются</summary>
    public class SpringLayout : LayoutBase
    {
        /// <summary>
        /// EnableClusters is stored but never read, so this stub applies no clustering and every
        /// node gets the same forces.
        /// </summary>
        public bool EnableClusters { get; set; }
        /// <summary>
        /// MinimizeCrossings is stored but never read, so no step here reduces link crossings; the
        /// library's spring layout uses it to turn on crossing reduction.
        /// </summary>
        public bool MinimizeCrossings { get; set; }
        public float NodeDistance { get; set; } = 40;
        public int IterationCount { get; set; } = 30;

        public void Arrange(FlowChart chart)
        {
            Collect(chart);
            int n = Nodes.Count;
            if (n == 0)
                return;
            double[] x = new double[n], y = new double[n];
            List<int> order = BfsOrder();
            // start on a circle in link order
            for (int k = 0; k < n; k++)
            {
                double a = 2 * Math.PI * k / n, rad = NodeDistance * Math.Sqrt(n);
                x[order[k]] = rad * Math.Cos(a);
                y[order[k]] = rad * Math.Sin(a);
            }
            double kd = NodeDistance, temp = NodeDistance * 2;
            for (int it = 0; it < IterationCount; it++)
            {
                double[] dx = new double[n], dy = new double[n];
                for (int i = 0; i < n; i++)
                {
                    for (int j = i + 1; j < n; j++)
                    {
                        double ddx = x[i] - x[j], ddy = y[i] - y[j], d2 = Math.Max(ddx * ddx + ddy * ddy, 0.01);
                        double f = kd * kd / d2;
                        dx[i] += ddx * f; dy[i] += ddy * f;
                        dx[j] -= ddx * f; dy[j] -= ddy * f;
                    }
                }
                foreach (KeyValuePair<int, int> e in Edges)
                {
                    double ddx = x[e.Key] - x[e.Value], ddy = y[e.Key] - y[e.Value], d = Math.Sqrt(ddx * ddx + ddy * ddy);
                    double f = d / kd;
                    dx[e.Key] -= ddx * f; dy[e.Key] -= ddy * f;
                    dx[e.Value] += ddx * f; dy[e.Value] += ddy * f;
                }
                for (int i = 0; i < n; i++)
                {
                    // a pull to the centre keeps unlinked parts from drifting apart
                    dx[i] -= x[i] / 2;
                    dy[i] -= y[i] / 2;
                    double d = Math.Sqrt(dx[i] * dx[i] + dy[i] * dy[i]);
                    if (d < 0.001)
                        continue;
                    x[i] += dx[i] / d * Math.Min(d, temp);
                    y[i] += dy[i] / d * Math.Min(d, temp);
                }
                temp *= 0.9;
                OnProgress(it, IterationCount);
            }
            for (int i = 0; i < n; i++)
                MoveTo(i, (float)x[i], (float)y[i]);
        }
    }
}
