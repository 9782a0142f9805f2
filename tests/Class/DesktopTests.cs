/*
 * Runs the classifier desktop window over an index trained in a fresh temporary folder, driving
 * two of its screens through private fields and handlers. The constructor trains and disposes a
 * classifier before the form opens the same folder. Dispose disposes the form, disposes the static
 * Program.Engine if it is set and clears it, and deletes the folder, so the next test starts
 * without an engine.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CLASS;
using Xunit;

namespace Dratalix.Tests.Class
{
    /// <summary>
    /// The desktop program (011) over a small trained index: its screens' handlers as the main window joins them.
    /// </summary>
    public class DesktopTests : IDisposable
    {
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "classgui_" + Guid.NewGuid().ToString("N"));
        MainForm m_Form;

        public DesktopTests()
        {
            // The training classifier is disposed before the form opens the index.
            ClassifierTests.Train(m_Dir).Dispose();
            m_Form = new MainForm(m_Dir);
            m_Form.Show();
        }

        public void Dispose()
        {
            m_Form.Dispose();
            if (Program.Engine != null)
                Program.Engine.Dispose();
            Program.Engine = null;
            try { Directory.Delete(m_Dir, true); } catch { }
        }

        /// <summary>
        /// The type argument reads a private field declared on a base class, which GetField on the
        /// derived type doesn't return.
        /// </summary>
        static T Get<T>(object o, string name, Type type = null)
        {
            return (T)(type ?? o.GetType()).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }

        [Fact]
        public void IndexScreenShowsRubricTermsAndKeepsAnEditedSignificance()
        {
            IndexControl ic = Get<IndexControl>(m_Form, "m_IndexControl");
            ListView rubrics = Get<ListView>(Get<object>(ic, "rubricListControl1"), "m_List");
            Assert.Equal(new[] { "Спорт", "Экономика" }, rubrics.Items.Cast<ListViewItem>().Select(i => i.Text));
            // Selecting the first rubric fills the term list, where terms appear in upper case.
            rubrics.Items[0].Selected = true;
            ListView terms = Get<ListView>(Get<object>(ic, "itemListControl1"), "m_List");
            Assert.Contains("МАТЧ", terms.Items.Cast<ListViewItem>().Select(i => i.Text));

            // the Terms tab loads the engine's terms; an edited significance goes to the index's config
            Get<TabControl>(ic, "tabControl1").SelectedTab = Get<TabPage>(ic, "tabPageTerms");
            global::ITS.TermsControl tc = Get<global::ITS.TermsControl>(ic, "termsControl1");
            DataGridView grid = Get<DataGridView>(tc, "dataGridView1", typeof(global::ITS.TermListControl));
            DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().First(r => ((global::ITS.Term)r.Tag).Spelling == "МАТЧ");
            int col = Get<DataGridViewColumn>(tc, "columnSign", typeof(global::ITS.TermListControl)).Index;
            // The cell gets a string, and the end-edit handler is invoked directly as a finished
            // edit would; the significance is then expected in config.xml as a term element with
            // coef 2.5.
            row.Cells[col].Value = "2.5";
            typeof(global::ITS.TermListControl).GetMethod("dataGridView1_CellEndEdit", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(tc, new object[] { grid, new DataGridViewCellEventArgs(col, row.Index) });
            Assert.Contains(string.Format("<term id=\"{0}\" coef=\"2.5\" />", ((global::ITS.Term)row.Tag).Id), File.ReadAllText(Path.Combine(m_Dir, "config.xml")));
        }

        [Fact]
        public void BatchTestDrawsTheErrorGraph()
        {
            object many = Get<object>(m_Form, "m_ClassMany");
            var list = Get<System.Collections.IList>(many, "m_List");
            // ten sport texts marked as economy: all of them go to the other rubric
            for (int i = 0; i < 10; i++)
                list.Add(ClassManyControl.TextWrapper.Create(ClassifierTests.Sport[i % 3] + " " + i, "Экономика", 200, false));
            list.Add(ClassManyControl.TextWrapper.Create(ClassifierTests.Economy[0], "Экономика", 200, false));
            Call(many, "_drawResult");
            var graph = Get<Microsoft.Glee.GraphViewerGdi.GViewer>(many, "gViewer").Graph;
            // Edges is a private field of the graph, so it is read by reflection.
            var edges = (System.Collections.IEnumerable)graph.GetType().GetField("Edges", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(graph);
            Microsoft.Glee.Drawing.Edge edge = edges.Cast<Microsoft.Glee.Drawing.Edge>().Single();
            Assert.Equal("90%", edge.EdgeAttr.Label);
        }
    }
}
