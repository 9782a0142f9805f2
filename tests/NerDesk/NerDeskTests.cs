/*
 * Drives the desktop tools in-process: the one-text analysis screen in a shown form, the analysis
 * server over a local HttpListener, the test tree model with save and reload, and the tests
 * screen. Private fields and click handlers are reached by reflection through Field and Call, and
 * highlighting is read from the text control's m_Highlighted list, so renaming any of those
 * private members breaks these tests. The static constructor initializes the desk program once for
 * the class before any test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Dratalix.Ner;
using Dratalix.Ner.Org;
using Dratalix.Ner.Test;
using Dratalix.Ner.Testing;
using Xunit;

namespace Dratalix.Tests.NerDesk
{
    public class NerDeskTests
    {
        /// <summary>
        /// Same text as the analyzer tests but with \r\n, and the expected highlight offsets count
        /// both characters: the first organization name starts at 16, the second line at 69 and its
        /// organization name at 78.
        /// </summary>
        const string Text = "Вчера отдел № 5 ООО «Ромашка» подписал договор с компанией «Лютик».\r\nДиректор ООО «Ромашка» доволен.";

        static NerDeskTests()
        {
            Dratalix.Ner.Test.Program.Initialize();
        }

        /// <summary>
        /// Finds an instance field, public or not, by its exact name; a wrong name gives a null
        /// FieldInfo and so a NullReferenceException, and a wrong T gives an InvalidCastException.
        /// </summary>
        static T Field<T>(object obj, string name)
        {
            return (T)obj.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(obj);
        }

        static void Call(object obj, string name)
        {
            // Only non-public instance methods are found; the object itself is passed as sender
            // and EventArgs.Empty as the args, matching an EventHandler signature.
            obj.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(obj, new object[] { obj, EventArgs.Empty });
        }

        static List<TextAnnotation> Highlighted(TextControl1 tc)
        {
            return Field<List<TextAnnotation>>(tc, "m_Highlighted");
        }

        [Fact]
        public void OneTextRunFillsTabsAndSelectionHighlightsText()
        {
            OneTextControl otc = new OneTextControl() { Dock = DockStyle.Fill };
            using (Form form = new Form())
            {
                form.Controls.Add(otc);
                form.Show();
                TextControl1 text = Field<TextControl1>(otc, "textControl1");
                text.Text = Text;
                // Result is read right after the click, so the run must finish inside the handler;
                // three entities are expected, as in the analyzer tests.
                Call(otc, "bRun_Click");
                Assert.Equal(3, otc.Result.Entities.Count);
                Referent dep = otc.Result.Entities.Single(r => r.ParentReferent != null);

                // the list tab (part-whole tree): the department is a child of its organization
                TreeView tree = Field<SemObjectListControl>(otc, "semObjectListControl1").Controls.OfType<SplitContainer>().Single().Panel1.Controls.OfType<TreeView>().Single();
                TreeNode group = tree.Nodes.Cast<TreeNode>().Single();
                // The tree has a single top group node; the department sits two levels below it,
                // under its organization's node, and its Tag is the referent itself.
                TreeNode depNode = group.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).Single();
                Assert.Same(dep, depNode.Tag);
                // Setting SelectedNode alone must move the highlight to the department's text; the
                // test raises no click.
                tree.SelectedNode = depNode;
                Assert.Equal("отдел № 5", Highlighted(text).Single().GetText());

                // the graph tab: selecting the organization's box highlights both its occurrences in the text
                Field<TabControl>(otc, "tabControl1").SelectedIndex = 1;
                GraphViewControl graph = Field<SemObjectsGraphControl>(otc, "semObjectsGraphControl1").Controls.OfType<GraphViewControl>().Single();
                // Making the organization the current element highlights both of its occurrences,
                // at 16 and 78 in the \r\n text.
                graph.CurrentElement = dep.ParentReferent;
                Assert.Equal(new[] { 16, 78 }, Highlighted(text).Select(a => a.BeginChar));

                // the tokens tab: a token's span, counted in the text with its "\r\n"
                Field<TabControl>(otc, "tabControl1").SelectedIndex = 3;
                ListView tokens = Field<Dratalix.Ner.GUI.TokensControl>(otc, "tokensControl1").Controls.OfType<ListView>().Single();
                // SubItems[2] holds the token text; the token that starts the second line begins
                // at 69, after the 67 characters of the first line and the two line-break
                // characters.
                tokens.Items.Cast<ListViewItem>().Single(i => i.SubItems[2].Text == "Директор").Selected = true;
                Assert.Equal(69, Highlighted(text).Single().BeginChar);

                // the history tab: an entity's line highlights its occurrence
                Field<TabControl>(otc, "tabControl1").SelectedIndex = 4;
                ListBox history = Field<HistoryControl>(otc, "historyControl1").Controls.OfType<ListBox>().Single();
                history.SelectedItem = dep;
                Assert.Equal("отдел № 5", Highlighted(text).Single().GetText());
                form.Close();
            }
        }

        [Fact]
        public void ServerGivesTheSameEntitiesAsLocalProcessing()
        {
            // The port is drawn from 20000 to 39999; the answering thread loops until Stop makes
            // GetContext throw, which ends the loop, and as a background thread it cannot keep the
            // test process alive.
            int port = 20000 + new Random().Next(20000);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            listener.Start();
            Thread th = new Thread(() => { try { while (true) NerServer.Program.Answer(listener.GetContext()); } catch (Exception) { } }) { IsBackground = true };
            th.Start();
            try
            {
                string url = "http://localhost:" + port;
                // The server must report the same version as the local processor service before
                // any comparison means anything.
                Assert.Equal(ProcessorService.Version, ServerService.GetServerVersion(url));
                // the general analyzers on a text with a phone and an e-mail, and the literature analyzer that the text type "Литература" adds
                foreach (string spec in new[] { null, Dratalix.Ner.Literature.LiteratureAnalyzer.ANALYZER_NAME })
                    using (Processor proc = ProcessorService.CreateSpecificProcessor(spec))
                    {
                        // The default processor gets the shared text plus a phone number and an
                        // e-mail address, and the literature processor gets the story text from
                        // the literature analyzer tests.
                        string text = spec == null ? Text + " Тел. 8 (812) 765-43-21, a.kuznetsova@gpn.ru" : Dratalix.Tests.Ner.LiteratureAnalyzerTests.Story;
                        // Entities are compared as type name, ToString and occurrence count, so
                        // the server must return them in the same order and with the same number
                        // of occurrences.
                        Func<Referent, string> show = r => r.GetType().Name + ": " + r + " " + r.Occurrence.Count;
                        List<string> local = proc.Process(new SourceOfAnalysis(text), null, null).Entities.Select(show).ToList();
                        AnalysisResult remote = ServerService.ProcessOnServer(url, proc, text, null);
                        Assert.Equal(local, remote.Entities.Select(show));
                        // Subset takes the local set as the superset, so each listed entity string
                        // must appear among the locally found ones.
                        Assert.Subset(new HashSet<string>(local), new HashSet<string>(spec == null ? new[] { "PhoneReferent: 8127654321 1", "UriReferent: a.kuznetsova@gpn.ru 1" }
                            : new[] { "TextPeaceReferent: Глава 1 1", "CharacterReferent: Анна (жен.) 8" }));
                        // Parent links must survive the trip: the department's parent has to be
                        // found in the remote entity list itself.
                        if (spec == null)
                            Assert.Contains(remote.Entities.Single(r => r.ParentReferent != null).ParentReferent, remote.Entities);
                    }
                // Nothing listens on the next port, and GetServerVersion is expected to return
                // null there rather than throw.
                Assert.Null(ServerService.GetServerVersion("http://localhost:" + (port + 1)));
            }
            finally
            {
                // Stopping the listener in finally also ends the answering thread's loop.
                listener.Stop();
            }
        }

        [Fact]
        public void TestsRunAgainstExpectedEntitiesAndSurviveSaving()
        {
            // Builds a root with a named parent test that holds the full text and a child that
            // holds only the second line.
            RootTest root = new RootTest();
            Dratalix.Ner.Testing.Test parent = new Dratalix.Ner.Testing.Test() { Name = "a", Text = Text };
            Dratalix.Ner.Testing.Test child = new Dratalix.Ner.Testing.Test() { Text = "Директор ООО «Ромашка» доволен." };
            root.AddChild(parent);
            parent.AddChild(child);
            Assert.True(root.IsChanged);
            // Expected entries use a lower-case type word and the name in straight quotes, the
            // same form that the error messages quote back.
            child.Expected.Add("ооо \"Ромашка\"");
            child.Expected.Add("компания \"Лютик\"");
            // The child's text has no second organization, so its second expected entity is
            // reported as not found.
            child.Run(true, false);
            parent.Run(false, false);
            // The parent's expectations are seeded from what its first run found, so its second
            // run can fail only through its child.
            parent.Expected.AddRange(parent.Found);
            parent.Run(true, false);
            Assert.Equal(TestState.Failed, child.State);
            Assert.Equal(new[] { "Не найдено: компания \"Лютик\"" }, child.Errors);
            // the parent's own entities match, but its failed child fails it
            Assert.Equal(new[] { "Не пройден вложенный тест: Директор ООО «Ромашка» доволен." }, parent.Errors);

            string fn = Path.GetTempFileName();
            // Saving clears IsChanged, and the reloaded parent must keep its text and expected
            // list and pass when run with both flags false.
            root.Save(fn);
            Assert.False(root.IsChanged);
            RootTest copy = new RootTest();
            copy.OpenFromFile(fn);
            File.Delete(fn);
            Dratalix.Ner.Testing.Test p2 = copy.Children.Single();
            Assert.Equal(Text, p2.Text);
            Assert.Equal(parent.Expected, p2.Expected);
            p2.Run(false, false);
            Assert.Equal(TestState.Passed, p2.State);
            // Marking the reloaded parent's child as changed must show up as a change on the root.
            p2.Children.Single().IsChanged = true;
            Assert.True(copy.IsChanged);
        }

        [Fact]
        public void TestsScreenAddsRunsAndMovesTests()
        {
            MainTestsControl mtc = new MainTestsControl() { Dock = DockStyle.Fill };
            using (Form form = new Form())
            {
                form.Controls.Add(mtc);
                form.Show();
                // New creates one root; the first add puts a test under it and makes it current,
                // and the second add goes under that current test, so the root's single child
                // holds the second test.
                Call(mtc, "bNew_Click");
                Call(mtc, "bAddTest_Click");
                Call(mtc, "bAddTest_Click");
                TestTreeControl tree = Field<TestTreeControl>(mtc, "testTreeControl1");
                Dratalix.Ner.Testing.Test second = tree.CurrentTest;
                RootTest root = Field<List<RootTest>>(mtc, "AllTests").Single();
                Assert.Equal(new[] { second }, root.Children.Single().Children);
                Assert.True(root.IsChanged);

                // the editor writes the text back before the current subtree runs
                TextBox text = Field<TestControl>(mtc, "testControl1").Controls[0].Controls.OfType<TextBox>().ElementAt(1);
                text.Text = "ООО «Ромашка»";
                Call(mtc, "bRunCurrent_Click");
                Assert.Equal(TestState.Failed, second.State);
                Assert.Equal(new[] { "Лишнее: ооо \"Ромашка\"" }, second.Errors);

                // dropping a test onto a collection's test moves it under that test; a collection itself can't be moved
                TreeView tv = tree.Controls.OfType<TreeView>().Single();
                // m_Drag is a private drag helper; its dragged and target nodes are set by
                // reflection and the tree's Dragged and Dropped handlers are invoked directly,
                // with no mouse simulation.
                object drag = Field<object>(tree, "m_Drag");
                Dratalix.Ner.Testing.Test first = root.Children.Single();
                Dratalix.Ner.Testing.Test third = new Dratalix.Ner.Testing.Test();
                root.AddChild(third);
                // TargetList is set again so the tree shows the root with the newly added third
                // test.
                tree.TargetList = new List<RootTest>() { root };
                PropertyInfo dragged = drag.GetType().GetProperty("DraggedItem"), dragTo = drag.GetType().GetProperty("DragToItem");
                // Finds a test's node by Tag among the root node's children and grandchildren
                // only; deeper nodes are not searched.
                Func<Dratalix.Ner.Testing.Test, TreeNode> node = t => tv.Nodes[0].Nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(n.Nodes.Cast<TreeNode>())).Single(n => n.Tag == t);
                dragged.SetValue(drag, node(third));
                dragTo.SetValue(drag, node(second));
                System.ComponentModel.CancelEventArgs veto = new System.ComponentModel.CancelEventArgs();
                // Dragged may set Cancel on the CancelEventArgs to refuse the move; dropping a
                // test onto another test must be allowed.
                tree.GetType().GetMethod("m_Drag_Dragged", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tree, new object[] { drag, veto });
                Assert.False(veto.Cancel);
                tree.GetType().GetMethod("m_Drag_Dropped", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tree, new object[] { drag, EventArgs.Empty });
                Assert.Equal(new[] { first }, root.Children);
                Assert.Same(second, third.Parent);
                // The top node stands for the collection itself, and dragging it must be vetoed.
                dragged.SetValue(drag, tv.Nodes[0]);
                tree.GetType().GetMethod("m_Drag_Dragged", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tree, new object[] { drag, veto });
                Assert.True(veto.Cancel);
                // Pending changes are cleared first, and MainFormClosing is then expected to allow
                // closing.
                root.IsChanged = false;
                Assert.True(mtc.MainFormClosing());
                form.Close();
            }
        }
    }
}
