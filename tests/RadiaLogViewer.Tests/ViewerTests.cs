/*
 * Drives a ControlLogViewer hosted in a shown form at the main window's viewer size. SetUp points
 * it at TestData before every test and TearDown disposes it afterwards, so each test starts from
 * the same folder listing. Call uses reflection to invoke protected handlers such as OnMouseClick
 * or OnKeyUp directly, and private fields such as _LogFiles, CopyMenu and RCToolTip are read the
 * same way. Tests that change files work on a copy made by CopyTrace, which TearDown deletes.
 * Mouse positions are computed from RowHeight, one line of 10-point Lucida Console plus one pixel.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MelveRio;
using NUnit.Framework;

namespace RadiaLogViewer.Tests
{
    /// <summary>
    /// An STA apartment is needed for Windows Forms controls and for the clipboard used by the copy
    /// test.
    /// </summary>
    [TestFixture, Apartment(System.Threading.ApartmentState.STA)]
    public class ViewerTests
    {
        private Form host;
        private ControlLogViewer viewer;
        private string copyDir;

        [SetUp]
        public void Open()
        {
            viewer = new ControlLogViewer { Dock = DockStyle.Fill };
            // Same size as the viewer area in MainForm, so visible row counts match the real
            // window.
            host = new Form { ClientSize = new Size(935, 588) };
            host.Controls.Add(viewer);
            host.Show();
            viewer.LogDirectory = LogFileTests.DataDir;
        }

        [TearDown]
        public void Close()
        {
            host.Dispose();
            // NUnit reuses one fixture instance, so copyDir is reset; otherwise a later test that
            // never called CopyTrace would try to delete the same folder again.
            if (copyDir != null)
            {
                Directory.Delete(copyDir, true);
                copyDir = null;
            }
        }

        internal static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches the whole control tree by Name and takes the first match; with no match,
            // indexing the empty array throws and the test fails.
            return (T)parent.Controls.Find(name, true)[0];
        }

        internal static object Call(object target, string method, params object[] args)
        {
            // Searches public and non-public instance methods so that protected overrides like
            // OnMouseClick can be invoked; a name with several overloads would make GetMethod
            // throw AmbiguousMatchException.
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);
        }

        private string[] Texts(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }

        [Test]
        public void FolderListsLogAndBakFilesSorted()
        {
            TreeView files = Find<TreeView>(viewer, "tvLogFiles");

            // Only .log and .bak files are listed, sorted by name, although the folder also holds
            // ignored.txt.
            Assert.That(Texts(files.Nodes), Is.EqualTo(new[] { "connect.log", "install.txt.bak" }));
            Assert.That(files.Nodes[0].ImageIndex, Is.EqualTo(1));
            Assert.That(files.Nodes[1].ImageIndex, Is.EqualTo(-1));
            // The tooltip is the file's last write time, formatted with the current culture's
            // default format.
            Assert.That(files.Nodes[0].ToolTipText, Is.EqualTo(Convert.ToString(File.GetLastWriteTime(Path.Combine(LogFileTests.DataDir, "connect.log")))));

            // A folder that does not exist empties the tree instead of throwing.
            viewer.LogDirectory = Path.Combine(LogFileTests.DataDir, "missing");
            Assert.That(files.Nodes, Is.Empty);
        }

        [Test]
        public void SelectingATraceFillsTheSectionTree()
        {
            TreeView sections = Find<TreeView>(viewer, "tvSections");

            viewer.SelectFile("connect.log");

            Assert.That(sections.Enabled, Is.True);
            // A top-level node reads "type RC:code", preceded by the run's date string when it has
            // one.
            Assert.That(Texts(sections.Nodes), Is.EqualTo(new[] { "radskman RC:859", "[Tue Dec 15 11:00:00 2026] radskman RC:0" }));
            // The bracketed Apps matches sname=Apps in this sub-run's command line; the second
            // run's sub-run shows its manager host in parentheses instead.
            Assert.That(Texts(sections.Nodes[0].Nodes), Is.EqualTo(new[] { "radconct(Catalog Resolution [Apps]) RC:0" }));
            Assert.That(Texts(sections.Nodes[1].Nodes), Is.EqualTo(new[] { "radconct(Catalog Resolution) RC:0 (mgrhost)" }));
            Assert.That(sections.Nodes[0].BackColor, Is.EqualTo(Color.Yellow));

            // A section is left selected before the switch, checking that a plain text file still
            // disables the section tree.
            sections.SelectedNode = sections.Nodes[1];
            viewer.SelectFile("install.txt.bak");
            Assert.That(sections.Enabled, Is.False);
            Assert.That(Find<LogFileViewer>(viewer, "lfvDetails").DisplayFile.Name, Is.EqualTo("install.txt.bak"));
        }

        /// <summary>
        /// Looked up on every use, so it always returns the file viewer inside the current test's
        /// control.
        /// </summary>
        private LogFileViewer Text
        {
            get { return Find<LogFileViewer>(viewer, "lfvDetails"); }
        }

        private static int RowHeight
        {
            // For example, a y of 4 * RowHeight + RowHeight / 2 hits the middle of row 4.
            get { return Convert.ToInt32(new Font("Lucida Console", 10).GetHeight() + 1); }
        }

        /// <summary>
        /// A folder of its own holding a copy of the trace, for the jobs that change files.
        /// </summary>
        private string CopyTrace()
        {
            // A random folder per call, so tests that append to or delete the copy never touch
            // TestData.
            copyDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(copyDir);
            File.Copy(Path.Combine(LogFileTests.DataDir, "connect.log"), Path.Combine(copyDir, "connect.log"));
            // Points the viewer at the copy and selects the trace there, so later rereads and tail
            // ticks read the copy.
            viewer.LogDirectory = copyDir;
            viewer.SelectFile("connect.log");
            return copyDir;
        }

        [Test]
        public void ClickMarksTheRowUnderTheMouseAndSelectsItsSection()
        {
            viewer.SelectFile("connect.log");
            int marked = -1;
            Text.SelectedLineNumberChange += n => marked = n;

            Call(Text, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 50, 4 * RowHeight + RowHeight / 2, 0));

            Assert.That(marked, Is.EqualTo(4));
            // The click also selects the innermost section that holds the clicked line.
            Assert.That(Find<TreeView>(viewer, "tvSections").SelectedNode.Text, Is.EqualTo("radconct(Catalog Resolution [Apps]) RC:0"));
        }

        [Test]
        public void SectionClickScrollsTextToItsStart()
        {
            viewer.SelectFile("connect.log");
            TreeView sections = Find<TreeView>(viewer, "tvSections");
            int top = -1;
            Text.LineNumberChange += n => top = n;

            sections.SelectedNode = sections.Nodes[1];

            Assert.That(top, Is.EqualTo(14));
            // The selection stays on the chosen node after the text has scrolled to it.
            Assert.That(sections.SelectedNode, Is.SameAs(sections.Nodes[1]));
        }

        [Test]
        public void FolderBaseDirEndsWithSeparator()
        {
            LogFileList files = (LogFileList)typeof(ControlLogViewer).GetField("_LogFiles", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(viewer);

            // The viewer's list ends with a separator, unlike GetLogFilesFromDirectory called
            // directly, whose BaseDir equals the path it was given.
            Assert.That(files.BaseDir, Is.EqualTo(LogFileTests.DataDir + Path.DirectorySeparatorChar));
        }

        [Test]
        public void SearchCountsHitLinesAndJumpsBetweenThem()
        {
            viewer.SelectFile("connect.log");
            viewer.SetSearchVisibility(true);
            GroupBox search = Text.Controls.OfType<GroupBox>().Single();
            TextBox input = search.Controls.OfType<TextBox>().Single();
            Label hits = search.Controls.OfType<Label>().Single();
            int top = -1;
            Text.LineNumberChange += n => top = n;

            // The input box must lie fully inside the group box's client area.
            Assert.That(search.ClientRectangle.Contains(input.Bounds), Is.True);
            input.Text = "ca";
            // The search runs from OnKeyUp, so the hit label is read after calling it.
            Call(input, "OnKeyUp", new KeyEventArgs(Keys.A));
            Assert.That(hits.Text, Is.Empty);

            input.Text = "CATALOG";
            Call(input, "OnKeyUp", new KeyEventArgs(Keys.G));
            // The label counts lines that hold a hit.
            Assert.That(hits.Text, Is.EqualTo("Found 5 hits."));

            Call(input, "OnKeyUp", new KeyEventArgs(Keys.Return));
            Assert.That(top, Is.EqualTo(3));
            Call(input, "OnKeyUp", new KeyEventArgs(Keys.Return));
            Assert.That(top, Is.EqualTo(8));
            search.Controls.OfType<Button>().Single(b => b.Text == "<").PerformClick();
            Assert.That(top, Is.EqualTo(3));

            Call(Text, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 50, 30 * RowHeight + RowHeight / 2, 0));
            search.Controls.OfType<Button>().Single(b => b.Text == "<").PerformClick();
            Assert.That(top, Is.EqualTo(17));
            input.Text = "BEGIN C:\\Agent\\radskman";
            search.Controls.OfType<Button>().Single(b => b.Text == "<").PerformClick();
            Assert.That(top, Is.EqualTo(0));
        }

        [Test]
        public void CopyMenuCopiesTheLineOrAnEnclosingSection()
        {
            // CopyMenu is a private ContextMenu field, read again after each click.
            FieldInfo copyMenu = typeof(LogFileViewer).GetField("CopyMenu", BindingFlags.Instance | BindingFlags.NonPublic);
            // SetUp only sets the folder, so no file is shown yet and copying must not throw.
            Call(Text, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 50, 4 * RowHeight + RowHeight / 2, 0));
            Assert.DoesNotThrow(((ContextMenu)copyMenu.GetValue(Text)).MenuItems[0].PerformClick);

            viewer.SelectFile("connect.log");

            Call(Text, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 50, 4 * RowHeight + RowHeight / 2, 0));
            ContextMenu menu = (ContextMenu)copyMenu.GetValue(Text);

            // One entry for the line, then one per enclosing section from the innermost out: row 4
            // lies in radconct (2-7) and radskman (0-13).
            Assert.That(menu.MenuItems.Cast<MenuItem>().Select(m => m.Text), Is.EqualTo(new[] { "Copy this line", "Copy section \"radconct\"", "Copy section \"radskman\"" }));
            menu.MenuItems[1].PerformClick();
            string[] lines = File.ReadAllLines(Path.Combine(LogFileTests.DataDir, "connect.log"));
            Assert.That(Clipboard.GetText(), Is.EqualTo(string.Join(Environment.NewLine, lines.Skip(2).Take(6)) + Environment.NewLine));
        }

        [Test]
        public void HoveringANonZeroReturnCodeShowsItsText()
        {
            File.AppendAllText(Path.Combine(CopyTrace(), "connect.log"),
                "NVD000010I [20261215 100000] 00000001 [RADSKMAN / 1234] --I  -------- [Pid=1234] ----- END C:\\Agent\\radskman.exe ----- rc = [859\r\n");
            // Rereads the file so the appended line is shown.
            viewer.UpdateCurrentSelectedLog();
            Button rcButton = Find<Button>(Text, "RCCodeButton");
            ToolTip tip = (ToolTip)typeof(LogFileViewer).GetField("RCToolTip", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Text);

            Call(Text, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 50, 13 * RowHeight + 2, 0));
            Assert.That(rcButton.Visible, Is.True);
            Assert.That(tip.GetToolTip(rcButton), Is.EqualTo("859 - 526 FTP errors"));

            Call(Text, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 50, 7 * RowHeight + 2, 0));
            Assert.That(rcButton.Visible, Is.False);

            Call(Text, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 50, 23 * RowHeight + 2, 0));
            Assert.That(rcButton.Visible, Is.True);
        }

        [Test]
        public void KeysAndWheelMoveTheTopLine()
        {
            viewer.SelectFile("connect.log");
            // A shorter window, so the trace no longer fits and can scroll.
            host.ClientSize = new Size(935, 200);
            Text.Refresh();
            // Whole rows shown; the End key is expected to leave exactly this many lines in view.
            int shown = (Text.Height - 17) / RowHeight;
            Assert.That(Text.Controls.OfType<HScrollBar>().Single().Bottom, Is.EqualTo(Text.Height - 1));
            int top = -1;
            Text.LineNumberChange += n => top = n;

            Call(Text, "ProcessDialogKey", Keys.End);
            // End puts the last of the 23 lines at the bottom, so the top line becomes 23 - shown.
            Assert.That(top, Is.EqualTo(23 - shown));
            Call(Text, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
            // A wheel delta of +120 moves the top line up by three.
            Assert.That(top, Is.EqualTo(20 - shown));
            Call(Text, "ProcessDialogKey", Keys.Home);
            Call(Text, "ProcessDialogKey", Keys.Down);
            Assert.That(top, Is.EqualTo(1));
        }

        [Test]
        public void TailRereadsTheFileAndRebuildsTheSections()
        {
            string dir = CopyTrace();
            viewer.TailTime = 1;
            // Zero is rejected and the previous value of 1 is kept.
            viewer.TailTime = 0;
            Assert.That(viewer.TailTime, Is.EqualTo(1));

            // Tail rereads on a timer, so the loops below pump messages until the change appears
            // or 10 seconds pass.
            viewer.Tail = true;
            File.AppendAllText(Path.Combine(dir, "connect.log"),
                "NVD000300I [20261215 120000] 00000005 [RADSKMAN / 9999] --I  Process [9999] started [RADSKMAN] on [Tue Dec 15 12:00:00 2026]\r\n" +
                "NVD000302I [20261215 120000] 00000005 [RADSKMAN / 9999] --I  RADSKMAN Exit code [0]\r\n");
            TreeView sections = Find<TreeView>(viewer, "tvSections");
            DateTime until = DateTime.Now.AddSeconds(10);
            // Waits for a third top-level node, the appended two-line run.
            while (sections.Nodes.Count < 3 && DateTime.Now < until)
            {
                Application.DoEvents();
            }
            Assert.That(sections.Nodes.Count, Is.EqualTo(3));
            // Two appended lines give 25.
            Assert.That(Text.DisplayFile.Content.Count, Is.EqualTo(25));

            // A wait that ends with no file shown keeps tail going for the next file.
            viewer.RefreshDirectory();
            // Waits longer than one tail interval, so a tick falls while no file is selected after
            // the refresh.
            until = DateTime.Now.AddSeconds(1.5);
            while (DateTime.Now < until)
            {
                Application.DoEvents();
            }
            viewer.SelectFile("connect.log");
            File.AppendAllText(Path.Combine(dir, "connect.log"), "one more line\r\n");
            until = DateTime.Now.AddSeconds(10);
            // Reaching 26 shows tail was still running after that wait.
            while (Text.DisplayFile.Content.Count < 26 && DateTime.Now < until)
            {
                Application.DoEvents();
            }
            // Turned off before the assert, so the timer stops even when the assert fails.
            viewer.Tail = false;
            Assert.That(Text.DisplayFile.Content.Count, Is.EqualTo(26));
        }

        [Test]
        public void FileMenuUpdatesAndDeletesAFile()
        {
            string dir = CopyTrace();
            TreeView files = Find<TreeView>(viewer, "tvLogFiles");
            // The selected node's Tag holds the LogFile; the menu handlers below read it from the
            // MenuItem's Tag.
            LogFile trace = (LogFile)files.SelectedNode.Tag;
            File.AppendAllText(Path.Combine(dir, "connect.log"), "one more line\r\n");

            Call(viewer, "ctxItem_Update", new MenuItem { Tag = trace }, EventArgs.Empty);
            // The update rereads the file, including the appended line: 24.
            Assert.That(Text.DisplayFile.Content.Count, Is.EqualTo(24));

            // The delete removes both the file on disk and its node in the tree.
            Call(viewer, "ctxItem_Delete", new MenuItem { Tag = trace }, EventArgs.Empty);
            Assert.That(File.Exists(Path.Combine(dir, "connect.log")), Is.False);
            Assert.That(files.Nodes, Is.Empty);
        }

        [Test]
        public void DroppedFileOpensItsFolderAndIsSelected()
        {
            string dropped = Path.Combine(LogFileTests.DataDir, "connect.log");
            DataObject data = new DataObject(DataFormats.FileDrop, new[] { dropped });
            // An empty folder first, so any change shows that the drop was handled.
            viewer.LogDirectory = "";

            viewer.DisallowDragAndDrop();
            // With dropping disallowed, the handler leaves the folder as it was.
            Call(viewer, "OnDragDrop", new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
            Assert.That(viewer.LogDirectory, Is.Empty);

            viewer.AllowDragAndDrop();
            Call(viewer, "OnDragDrop", new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
            // A dropped file opens its folder and is selected there, as MainForm.OpenPath does for
            // a file argument.
            Assert.That(viewer.LogDirectory, Is.EqualTo(LogFileTests.DataDir));
            Assert.That(Find<TreeView>(viewer, "tvLogFiles").SelectedNode.Text, Is.EqualTo("connect.log"));
        }

        [Test]
        public void HostCallsRefreshTheFolderAndReloadTheFile()
        {
            string dir = CopyTrace();
            File.AppendAllText(Path.Combine(dir, "connect.log"), "one more line\r\n");

            viewer.UpdateCurrentSelectedLog();
            // 24 once the appended line is read.
            Assert.That(Text.DisplayFile.Content.Count, Is.EqualTo(24));

            File.WriteAllText(Path.Combine(dir, "later.log"), "text\r\n");
            viewer.RefreshDirectory();
            // After a refresh the new .log file appears, sorted after connect.log.
            Assert.That(Texts(Find<TreeView>(viewer, "tvLogFiles").Nodes), Is.EqualTo(new[] { "connect.log", "later.log" }));
            Assert.DoesNotThrow(viewer.ScrollToBottom);
            Assert.That(viewer.GetVersion(), Is.EqualTo("1.0.0.0"));
        }

        [Test]
        public void StartArgumentOpensAFolderOrSelectsAFile()
        {
            // A folder argument fills the file tree without the form being shown.
            using (MainForm form = new MainForm(new[] { LogFileTests.DataDir }))
            {
                Assert.That(Texts(Find<TreeView>(form, "tvLogFiles").Nodes), Is.EqualTo(new[] { "connect.log", "install.txt.bak" }));
            }
            ToolStripItem tailBox;
            using (MainForm form = new MainForm(new[] { Path.Combine(LogFileTests.DataDir, "connect.log") }))
            {
                form.Show();
                Assert.That(Find<TreeView>(form, "tvLogFiles").SelectedNode.Text, Is.EqualTo("connect.log"));
                Assert.That(Find<TreeView>(form, "tvSections").Nodes.Count, Is.EqualTo(2));
                ToolStripMenuItem view = (ToolStripMenuItem)form.MainMenuStrip.Items["mnuView"];
                // Kept beyond the using block so the next assert can check that MainForm.Dispose
                // reached the box in the drop-down.
                tailBox = ((ToolStripMenuItem)view.DropDownItems["mnuTailInterval"]).DropDownItems["txtTailSeconds"];
            }
            Assert.That(tailBox.IsDisposed, Is.True);
        }

        [Test]
        public void RawCatalogDialogListsTheRunsEntriesInOrder()
        {
            // Section 0 is the first run, whose catalog holds three entries.
            using (CatalogDisplayRaw dialog = new CatalogDisplayRaw(LogFileTests.ReadTrace().Sections[0]))
            {
                ListView list = Find<ListView>(dialog, "lvCatalog");
                Assert.That(list.Items.Cast<ListViewItem>().Select(i => i.SubItems[0].Text + "/" + i.SubItems[1].Text + "/" + i.SubItems[2].Text),
                    Is.EqualTo(new[] { "OFFICE/000000000000/Office Suite", "FONTS/OFFICE/Office Fonts", "BROWSER/000000000000/Web Browser" }));
            }
        }

        [Test]
        public void HierachicalCatalogDialogNestsSlavesUnderMasters()
        {
            using (CatalogDisplayHierachical dialog = new CatalogDisplayHierachical(LogFileTests.ReadTrace().Sections[0]))
            {
                TreeView tree = Find<TreeView>(dialog, "tvCatalog");
                // FONTS nests under OFFICE because its PID is OFFICE; BROWSER has no slaves.
                Assert.That(Texts(tree.Nodes), Is.EqualTo(new[] { "Office Suite [OFFICE]", "Web Browser [BROWSER]" }));
                Assert.That(Texts(tree.Nodes[0].Nodes), Is.EqualTo(new[] { "Office Fonts [FONTS]" }));
                Assert.That(tree.Nodes[1].Nodes, Is.Empty);
            }
        }
    }
}
