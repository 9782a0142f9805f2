/*
 * Drives the address program's main window on the sample index without user input: private fields
 * are read and event handlers are invoked by reflection, and assertions then read the controls'
 * state. Open builds and shows the form, points the address service at the sample index and
 * refreshes the object tree, so each test starts from a loaded index. The first test walks the
 * errors screen and then the object tree. The second feeds three addresses to the processing
 * screen, checks counts, parsed objects and results, and then checks that the temporary file
 * behind its stream is gone once the form closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Dratalix.Address;
using Dratalix.Address.Gui;
using Dratalix.Address.Gui.Gui;
using Xunit;

namespace Dratalix.Tests.Address
{
    /// <summary>
    /// The screens of the address program on the sample index, driven through their handlers
    /// </summary>
    [Collection("Address")]
    public class AddressGuiTests
    {
        /// <summary>
        /// Reads a private instance field by name. A wrong name makes GetField return null and the
        /// call throw NullReferenceException, so renaming a designer field breaks these tests only
        /// at run time.
        /// </summary>
        static T Get<T>(object o, string field)
        {
            return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>
        /// Invokes a private handler with a null sender and EventArgs.Empty, as if its control had
        /// raised it; only handlers of the (object, EventArgs) shape fit, and their exceptions
        /// arrive wrapped in TargetInvocationException.
        /// </summary>
        static void Click(object o, string handler)
        {
            o.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, new object[] { null, EventArgs.Empty });
        }

        static MainForm Open()
        {
            // A static setting, assigned before the form exists so that its screens see it from
            // construction on.
            ProcessControl.TempPath = Path.GetTempPath();
            MainForm frm = new MainForm();
            frm.Show();
            // The index path is set after Show, and the assertion stops the test at once if the
            // sample folder beside the test binaries can't be loaded.
            Assert.True(AddressService.SetGarIndexPath(AddressTests.Sample));
            // The tree is refreshed explicitly after the path change so that it reads the sample
            // index.
            Get<GarControl>(frm, "m_Gar").RefreshAll();
            return frm;
        }

        [Fact]
        public void ErrorsAreLoadedFilteredRecalculatedAndShownInTheTree()
        {
            using (MainForm frm = Open())
            {
                ErrorsControl errs = Get<ErrorsControl>(frm, "m_Errors");
                ErrorListControl list = Get<ErrorListControl>(errs, "errorListControl1");
                // Loads one group of error entries; the test expects exactly four objects, in this
                // order.
                Click(errs, "городаТерриторииУлицыToolStripMenuItem_Click");
                Assert.Equal(new[] { "a8", "a9", "a10", "a12" }, list.Target.ConvertAll(g => g.Id).ToArray());
                // Each combo change refilters the list at once, as the assertion after it expects:
                // level 4 with type 2 leaves nothing, and type 3 leaves two entries.
                Get<ToolStripComboBox>(errs, "tsbLevel").SelectedIndex = 4;
                Get<ToolStripComboBox>(errs, "tsbTyps").SelectedIndex = 2;
                Assert.Empty(list.Target);
                Get<ToolStripComboBox>(errs, "tsbTyps").SelectedIndex = 3;
                Assert.Equal(2, list.Target.Count);
                Click(errs, "tsbProcess_Click");
                // The expected label text is exact, so any change to the label's format breaks
                // this assertion.
                Assert.Equal("0 (0%, -1) errors, 0 (0%, -1) warns, 2 ok2 in 2 objects", Get<ToolStripLabel>(errs, "tsbMsg").Text);
                // Both filters return to index 0 before the next group loads, so its warning and
                // error come through unfiltered; level 5 then hides both, and level 6 shows both
                // again.
                Get<ToolStripComboBox>(errs, "tsbTyps").SelectedIndex = 0;
                Get<ToolStripComboBox>(errs, "tsbLevel").SelectedIndex = 0;
                Click(errs, "домаИУчасткиToolStripMenuItem_Click");
                Assert.Equal(new[] { GarStatus.Warn, GarStatus.Error }, list.Target.ConvertAll(g => g.Status).ToArray());
                Get<ToolStripComboBox>(errs, "tsbLevel").SelectedIndex = 5;
                Assert.Empty(list.Target);
                Get<ToolStripComboBox>(errs, "tsbLevel").SelectedIndex = 6;
                Assert.Equal(2, list.Target.Count);

                // go to an object: the tree opens down to it and its info shows both hierarchies
                GarControl gar = Get<GarControl>(frm, "m_Gar");
                // GotoObject expands the tree down to a7 and selects it; its first child node and
                // the info box are checked against the sample data.
                gar.GotoObject(AddressService.GetObject("a7"));
                TreeView tree = Get<TreeView>(gar, "treeView1");
                Assert.Equal("a7", ((GarObject)tree.SelectedNode.Tag).Id);
                Assert.Equal("д. 3", tree.SelectedNode.Nodes[0].Text);
                string info = Get<RichTextBox>(gar, "richTextBox1").Text;
                Assert.Contains("Альтернативная иерархия", info);
                Assert.Contains("мкр. Заречье", info);
            }
        }

        [Fact]
        public void ProcessScreenCountsShowsAndReprocessesItems()
        {
            // Declared outside the using block so that the file can be checked after the form is
            // disposed.
            string tmp;
            using (MainForm frm = Open())
            {
                Get<TabControl>(frm, "m_Tabs").SelectedIndex = 1;
                ProcessControl proc = Get<ProcessControl>(frm, "m_Process");
                // The screen's private stream is shared by every ProcessItem below; its file name
                // is kept for the check after closing.
                FileStream str = Get<FileStream>(proc, "m_Stream");
                tmp = str.Name;
                ProcitemListControl list = Get<ProcitemListControl>(proc, "procitemListControl1");
                list.Target = new List<ProcessItem>() { new ProcessItem(str) { AddressText = "Энск Садовая 1" }, new ProcessItem(str) { AddressText = "г. Москва" },
                    new ProcessItem(str) { AddressText = "Энск, ул. Советская 7" } };
                Click(proc, "tsbProcess_Click");
                // With three items each one counts as 33%: one scores 100, the third scores 90
                // (asserted below), and 'г. Москва' falls under 80.
                Assert.StartsWith("1(33%) =100, 1(33%) >=90, 0(0%) >=80 1(33%) <80", Get<ToolStripLabel>(proc, "tsbMsg").Text);
                // Setting Current shows that item's parse in the search control, whose first text
                // object has the street as its second item.
                list.Current = list.Target[2];
                TextobjListControl parsed = Get<TextobjListControl>(Get<SearchControl>(proc, "searchControl1"), "m_Result");
                Assert.Equal("ул. Ленина", parsed.Target[0].Items[1].Gars[0].ToString());
                Assert.Equal(90, list.Target[2].GetResult().Coef);
                // The default region text is set before the unfound item is reprocessed; the item
                // still stays unfound with its message, and the first item keeps house h6.
                Get<ToolStripTextBox>(proc, "tsbDefRegs").Text = "Энск";
                list.Current = list.Target[1];
                Click(proc, "searchControl1_ProcessClicked");
                Assert.Equal("Не найден объект 'г. Москва'", list.Target[1].GetResult().ErrorMessage);
                Assert.Equal("h6", list.Target[0].GetResult().LastItem.Gars[0].Id);
                // After Close the temporary file named by the stream must no longer exist.
                frm.Close();
            }
            Assert.False(File.Exists(tmp));
        }
    }
}
