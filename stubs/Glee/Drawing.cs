// Stand-in for Microsoft GLEE's graph model (Microsoft.Glee.Drawing), which no package registry serves.
// It holds only the members that the CLASS desktop program (011) and the NER test desk (002) call;
// GViewer.cs lays the graph out with the AutomaticGraphLayout package and draws it.
using System.Collections.Generic;

namespace Microsoft.Glee.Drawing
{
    public enum Orientation { Portrait, Landscape }

    /// <summary>Direction in which the layers of the graph follow each other</summary>
    public enum LayerDirection { TB, LR, BT, RL }

    public enum Shape { Box, Ellipse, Diamond, House }

    public enum ArrowStyle { NonSpecified, None, Normal, Diamond }

    /// <summary>Colour of a node or an edge</summary>
    public struct Color
    {
        internal readonly System.Drawing.Color Value;

        Color(System.Drawing.Color c)
        {
            this.Value = c;
        }

        public static Color Red { get { return new Color(System.Drawing.Color.Red); } }
        public static Color Blue { get { return new Color(System.Drawing.Color.Blue); } }
        public static Color Green { get { return new Color(System.Drawing.Color.Green); } }
        public static Color Yellow { get { return new Color(System.Drawing.Color.Yellow); } }
        public static Color Fuchsia { get { return new Color(System.Drawing.Color.Fuchsia); } }
        public static Color Violet { get { return new Color(System.Drawing.Color.Violet); } }
        public static Color Aquamarine { get { return new Color(System.Drawing.Color.Aquamarine); } }
        public static Color LightGray { get { return new Color(System.Drawing.Color.LightGray); } }
        public static Color LightPink { get { return new Color(System.Drawing.Color.LightPink); } }
        public static Color LightGreen { get { return new Color(System.Drawing.Color.LightGreen); } }
        public static Color LightBlue { get { return new Color(System.Drawing.Color.LightBlue); } }
        public static Color LightYellow { get { return new Color(System.Drawing.Color.LightYellow); } }
    }

    public class GraphAttr
    {
        public Orientation Orientation;
        public LayerDirection LayerDirection = LayerDirection.TB;
    }

    public class NodeAttr
    {
        public string Label;
        public Shape Shape = Shape.Box;
        public Color? Fillcolor;
    }

    public class EdgeAttr
    {
        public string Label;
        public int LineWidth = 1;
        public Color? Color;
        public ArrowStyle ArrowHeadAtSource = ArrowStyle.NonSpecified;
    }

    public class Node
    {
        public Node(string id)
        {
            this.Id = id;
            this.Attr.Label = id;
        }
        public string Id { get; private set; }
        public NodeAttr Attr = new NodeAttr();
        public object UserData;
    }

    public class Edge
    {
        public Edge(string source, string target)
        {
            this.Source = source;
            this.Target = target;
        }
        public string Source { get; private set; }
        public string Target { get; private set; }
        public EdgeAttr EdgeAttr = new EdgeAttr();
        public EdgeAttr Attr { get { return this.EdgeAttr; } }
        public object UserData;
    }

    public class Graph
    {
        public Graph(string id)
        {
            this.Id = id;
        }
        public string Id { get; private set; }
        public GraphAttr GraphAttr = new GraphAttr();
        internal Dictionary<string, Node> Nodes = new Dictionary<string, Node>();
        internal List<Edge> Edges = new List<Edge>();

        /// <summary>The node with this id, made when it is not there yet</summary>
        public Node AddNode(string id)
        {
            Node n;
            if (!this.Nodes.TryGetValue(id, out n))
                this.Nodes.Add(id, n = new Node(id));
            return n;
        }

        /// <summary>Adds an edge; missing end nodes are made</summary>
        public Edge AddEdge(string source, string target)
        {
            this.AddNode(source);
            this.AddNode(target);
            Edge e = new Edge(source, target);
            this.Edges.Add(e);
            return e;
        }
    }
}
