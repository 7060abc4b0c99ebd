/*
 * A custom-drawn Windows Forms control that paints the lines of a LogFile one row at a time, with
 * its own scroll bars, a search strip, a right-click copy menu, a return-code button shown on
 * hover, and timed re-reading of the file for tailing. Nearly every handler works on shared state:
 * `_LogLineList` is the loaded content (null means no file), `vScroll.Value` is the index of the
 * top visible line, `MarkedLine` is the highlighted line, and `ShownLines` is the row count that
 * `OnPaint` last fitted. Set `DisplayFile` first, then switch `Tail` on. Each tail cycle waits on
 * a worker thread, then refreshes, resizes the bars and scrolls to the bottom.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RadiaLogViewer;

namespace MelveRio
{
    /// <summary>
    /// An inclusive range of line indexes carried in a context-menu item's Tag. `CopyToClipboard`
    /// copies from Start through End, so equal values copy a single line.
    /// </summary>
    internal class CopyArgs
    {
        /// <summary>
        /// Index into the viewer's line list where copying begins; `CopyToClipboard` does not clamp
        /// it.
        /// </summary>
        public int Start;
        public int End;

        /// <summary>
        /// Both bounds zero selects only the first line.
        /// </summary>
        public CopyArgs()
        {
            Start = 0;
            End = 0;
        }

        public CopyArgs(int cStart, int cEnd)
        {
            Start = cStart;
            End = cEnd;
        }
    }

    /// <summary>
    /// Paints and scrolls the lines itself rather than hosting a text box. Scroll positions are
    /// line indexes vertically and pixels horizontally.
    /// </summary>
    internal class LogFileViewer : Control
    {
        #region "Variable declarations"

        #region "Constants"

        private const int GWL_STYLE = -16;
        private const int WS_VSCROLL = 0x200000;
        private const int WS_HSCROLL = 0x100000;

        #endregion

        #region "Private variables"

        /// <summary>
        /// Source of the lines and sections. Tailing calls `RefreshLogFile` on it and then reads
        /// `Content` again.
        /// </summary>
        private LogFile _LogFile;
        /// <summary>
        /// The content of `_LogFile`, or null when no file is set. Most handlers return early or
        /// hide the search strip while this is null.
        /// </summary>
        private List<LogLine> _LogLineList;
        private bool _TailSupport;
        /// <summary>
        /// Stored inverted from `ShortView`. `OnPaint` passes `!_LongView` to `GetLogLineByType` to
        /// pick the text shown for each line.
        /// </summary>
        private bool _LongView;
        private Font CurrentDrawingFont;
        /// <summary>
        /// Seconds each tail cycle sleeps before refreshing; default 2.
        /// </summary>
        private int _TailSeconds = 2;
        /// <summary>
        /// Absolute index of the highlighted line, or -1 for none. A click below the last line can
        /// set it past the end of the list.
        /// </summary>
        private int MarkedLine = -1;
        private HScrollBar hScroll;
        /// <summary>
        /// Number of rows that fit, rewritten on every paint. Page keys, End, the wheel clamp and
        /// the scroll bar's LargeChange all use it, so it is 0 until the first paint.
        /// </summary>
        private int ShownLines;
        private VScrollBar vScroll;
        private TextBox txtSearch;
        private Button btnNext;
        private Button btnPrev;
        private GroupBox grpSearch;
        /// <summary>
        /// Kept equal to `grpSearch.Visible`. It also shrinks the drawing area in `GetDrawSpace`
        /// and turns on match highlighting in `OnPaint`.
        /// </summary>
        private bool SearchVisible;
        /// <summary>
        /// Node whose chain of ancestors supplies the "Copy section" entries when the copy menu is
        /// built.
        /// </summary>
        private TreeNode _SelectedNode;
        private Label lblSearchHits;
        private Point MousePos = new Point(0, 0);
        private ToolTip RCToolTip;
        /// <summary>
        /// Rebuilt on every click, so its entries always reflect the current mark and selected
        /// node.
        /// </summary>
        private ContextMenu CopyMenu;
        private System.Windows.Forms.ImageList QuickViewList;
        /// <summary>
        /// Does nothing but sleep off the UI thread. The refresh runs in its completion handler,
        /// which BackgroundWorker raises through the synchronization context captured when the work
        /// started.
        /// </summary>
        private BackgroundWorker TailWaiter;

        #endregion

        #endregion

        #region "Private methods"

        /// <summary>
        /// Counts the descendants reachable through expanded nodes, not counting the node itself.
        /// For example, an expanded node with two children, one of them expanded with three
        /// children, gives 2 + 3 = 5. A collapsed or null node gives 0.
        /// </summary>
        private int GetNodesVisible(TreeNode SearchNode)
        {
            var NumberOfNodes = 0;
            if (SearchNode == null)
            {
                return 0;
            }
            if (SearchNode.IsExpanded)
            {
                NumberOfNodes = SearchNode.Nodes.Count;
                foreach (TreeNode tn in SearchNode.Nodes)
                {
                    NumberOfNodes = NumberOfNodes + GetNodesVisible(tn);
                }
            }
            return NumberOfNodes;
        }

        /// <summary>
        /// Recomputes both scroll bar ranges from the loaded lines and the current size. It runs on
        /// resize, when a file is set, and after each tail refresh.
        /// </summary>
        private void UpdateScrollBarSizes()
        {
            using (var g = Graphics.FromHwnd(Handle))
            {
                // `maxWidth` is in characters, `maxWidthPx` in pixels. MeasureString runs only
                // when a longer line is found, so the pixel width is that of the first line with
                // the greatest LineLength.
                var maxWidth = 0;
                var maxWidthPx = 0;
                SizeF LineSize;
                int LineLen = 0;

                // Mono does not anchor hidden controls, so the bars are put on the edges here, as
                // the constructor places them.
                hScroll.SetBounds(1, Height - 18, Width - 16, 17);
                vScroll.SetBounds(Width - 18, 1, 17, Height - 16);

                // Vertical scrollbar settings
                if (_LogLineList != null)
                {
                    vScroll.Minimum = 0;
                    // The maximum equals the line count, so key scrolling can move the top index
                    // as far as one past the last line.
                    vScroll.Maximum = _LogLineList.Count;

                    // Visibility is judged against the rows fitted at the last paint. With 40
                    // lines and 30 rows the bar shows; with 20 lines it hides.
                    if (vScroll.Maximum < ShownLines) // Nothing to scroll
                    {
                        if (vScroll.Visible) vScroll.Visible = false;
                    }
                    else // Enough to scroll
                    {
                        if (!vScroll.Visible) vScroll.Visible = true;
                    }
                    vScroll.LargeChange = ShownLines;
                    vScroll.SmallChange = 1;

                    // Compute maximum loglines width

                    foreach (var Line in _LogLineList)
                    {
                        LineLen = Line.LineLength;
                        if (LineLen > maxWidth)
                        {
                            maxWidth = LineLen;
                            LineSize = g.MeasureString(Line.LogString, CurrentDrawingFont);
                            maxWidthPx = Convert.ToInt32(LineSize.Width);
                        }
                    }

                    // Horizontal scrollbar settings
                    hScroll.Minimum = 0;
                    hScroll.Maximum = maxWidthPx;
                    hScroll.SmallChange = 10;
                    // One page of horizontal scrolling is a quarter of the control width; for
                    // example, 400 px wide gives a 100 px step.
                    hScroll.LargeChange = Width / 4;
                    // Whenever a file is loaded the horizontal bar is shown, even if every line
                    // fits.
                    if (!hScroll.Visible) hScroll.Visible = true;
                }
                else // No data - no scrollbars
                {
                    vScroll.Minimum = 0;
                    vScroll.Maximum = 0;

                    hScroll.Maximum = 0;
                    hScroll.Minimum = 0;

                    hScroll.Visible = false;
                    vScroll.Visible = false;

                }
                // Called here because the strip's vertical position depends on whether the
                // horizontal bar is visible.
                UpdateSearchPosition();
            }
        }

        /// <summary>
        /// Places the search strip as a 30 px band along the bottom, raised above the horizontal
        /// bar and narrowed by the vertical bar when they are visible. For example, with Height 300
        /// and a 17 px bar, Y is 300 - 2 - 30 - 17 = 251. It does nothing while the strip is
        /// hidden, so callers show the strip before calling it.
        /// </summary>
        private void UpdateSearchPosition()
        {
            var SearchPnt = new Point();
            var SearchSize = new Size();
            if (SearchVisible)
            {
                SearchSize.Height = 30;
                SearchSize.Width = Size.Width - 4;

                SearchPnt.X = 2;
                SearchPnt.Y = Height - 2 - SearchSize.Height;

                if (hScroll.Visible)
                {
                    SearchPnt.Y = SearchPnt.Y - hScroll.Height;
                }
                if (vScroll.Visible)
                {
                    SearchSize.Width = SearchSize.Width - vScroll.Width;
                }
                grpSearch.Size = SearchSize;
                grpSearch.Location = SearchPnt;
            }
        }

        /// <summary>
        /// Case-insensitive forward search, comparing lower-cased copies of each line and the term.
        /// It begins one line after the mark, or after the top line when no mark above 0 exists. A
        /// hit becomes both the mark and the top row. With no hit before the end nothing changes,
        /// and the search does not wrap.
        /// </summary>
        private void JumpForward(string searchMe)
        {
            int StartLine;

            if (MarkedLine > 0)
                StartLine = MarkedLine;
            else
                StartLine = vScroll.Value;

            StartLine++;

            // `vScroll.Maximum` equals the line count, so the loop stops at the last line.
            for (var i = StartLine; i < vScroll.Maximum; i++)
            {
                if (_LogLineList[i].LogString.ToLower().Contains(searchMe.ToLower()))
                {
                    MarkedLine = vScroll.Value = i;
                    Invalidate();
                    return;
                }
            }
        }

        private void JumpBackward(string searchMe)
        {
            int StartLine;

            if (MarkedLine > 0)
                StartLine = MarkedLine;
            else
                StartLine = vScroll.Value;

            StartLine--;
            // A mark below the last line starts the search at the last line.
            if (StartLine >= _LogLineList.Count)
                StartLine = _LogLineList.Count - 1;

            // Starting at -1, which happens when the top line is 0 and nothing is marked, skips
            // the loop entirely.
            for (var i = StartLine; i >= 0; i--)
            {
                if (_LogLineList[i].LogString.ToLower().Contains(searchMe.ToLower()))
                {
                    MarkedLine = vScroll.Value = i;
                    Invalidate();
                    return;
                }
            }
        }

        /// <summary>
        /// Counts matching lines, not occurrences, so a line containing the term three times adds
        /// one. The comparison is ordinal and ignores case.
        /// </summary>
        private int GetSearchHits(string searchMe)
        {
            var hits = 0;

            foreach (var ll in _LogLineList)
            {
                if (ll.LogString.IndexOf(searchMe, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    hits++;
                }
            }
            return hits;
        }

        private TreeNode GetTreeNodeByLine(TreeNode StartNode, int LineNumber)
        {
            LogFileSection Section = null;
            TreeNode LocalNode = null;

            if (StartNode.Tag == null)
                return null;

            Section = (LogFileSection)StartNode.Tag;
            if (Section.Start <= LineNumber && Section.End >= LineNumber)
            {
                foreach (TreeNode ChildNode in StartNode.Nodes)
                {
                    LocalNode = GetTreeNodeByLine(ChildNode, LineNumber);
                    if (LocalNode != null)
                    {
                        break;
                    }
                }
                if (LocalNode == null)
                    LocalNode = StartNode;

                return LocalNode;
            }

            return null;
        }

        /// <summary>
        /// Whole rows available for text after subtracting the horizontal bar and the search strip,
        /// using integer division. For example, Height 300, a 17 px bar and 14 px rows give 283 /
        /// 14 = 20. The vertical bar takes width, not height, so it is ignored.
        /// </summary>
        private int GetDrawSpace(int fntHeight)
        {
            if (hScroll.Visible)
            {
                if (!SearchVisible)
                {
                    return (Height - hScroll.Height) / fntHeight;
                }
                else
                {
                    return (Height - hScroll.Height - grpSearch.Height) / fntHeight;
                }
            }
            else
            {
                if (!SearchVisible)
                {
                    return Height / fntHeight;
                }
                else
                {
                    return (Height - grpSearch.Size.Height) / fntHeight;
                }
            }
        }

        /// <summary>
        /// Builds the right-click menu: first a "Copy this line" entry for the mark, then one entry
        /// per tagged ancestor of `_SelectedNode`, innermost first. The sections come from the
        /// externally set tree node, not from the clicked line.
        /// </summary>
        private void UpdateContextMenu()
        {
            MenuItem TempMenuItem = null;
            TreeNode ParentTreeNode = null;
            LogFileSection ParentSection;

            // The previous menu is disposed so repeated clicks do not pile up menus.
            if (CopyMenu != null)
                CopyMenu.Dispose();
            CopyMenu = new ContextMenu();
            TempMenuItem = new MenuItem("Copy this line");
            TempMenuItem.Tag = new CopyArgs(MarkedLine, MarkedLine);
            TempMenuItem.Click += SingleItem_Click;
            CopyMenu.MenuItems.Add(TempMenuItem);

            ParentTreeNode = _SelectedNode;
            // Untagged nodes add no entry, but the walk continues upward to the root.
            while (ParentTreeNode != null)
            {
                if (ParentTreeNode.Tag != null)
                {
                    ParentSection = (LogFileSection)ParentTreeNode.Tag;
                    TempMenuItem = new MenuItem("Copy section \"" + ParentSection.Type + "\"");
                    TempMenuItem.Tag = new CopyArgs(ParentSection.Start, ParentSection.End);
                    TempMenuItem.Click += SingleItem_Click;
                    CopyMenu.MenuItems.Add(TempMenuItem);
                }
                ParentTreeNode = ParentTreeNode.Parent;
            }
        }

        /// <summary>
        /// Copies lines Start through End inclusive, each followed by a newline. End is clamped to
        /// the last line but Start is not. If Start is past the end, for example a mark at 50 with
        /// 40 lines, the loop is skipped and an empty string is placed on the clipboard.
        /// </summary>
        private void CopyToClipboard(int Start, int End)
        {
            var MySB = new System.Text.StringBuilder();

            // With no file loaded there is nothing to copy.
            if (_LogLineList == null)
            {
                return;
            }
            if (End >= _LogLineList.Count)
            {
                End = _LogLineList.Count - 1;
            }

            for (var i = Start; i <= End; i++)
            {
                MySB.AppendLine(_LogLineList[i].LogString);
            }

            Clipboard.Clear();
            Clipboard.SetData(DataFormats.Text, MySB.ToString());
        }

        private void CopyToClipboard(CopyArgs Args)
        {
            CopyToClipboard(Args.Start, Args.End);
        }

        /// <summary>
        /// The scroll bars are resized before `ScrollToBottom` so that `vScroll.Maximum` already
        /// covers the new line count. A ScrollBar throws when Value is set above Maximum.
        /// </summary>
        private void DoTail()
        {
            _LogFile.RefreshLogFile();
            _LogLineList = _LogFile.Content;
            UpdateScrollBarSizes();
            ScrollToBottom();
        }

        /// <summary>
        /// Returns the row within the view; X is ignored. Callers add `vScroll.Value` to get the
        /// absolute line. For example, with 14 px rows, Y = 45 gives row 3.
        /// </summary>
        private int GetLineNumberByPosition(int MouseX, int MouseY)
        {
            // The same row height as OnPaint draws with.
            var lh = Convert.ToInt32(CurrentDrawingFont.GetHeight() + 1);
            return MouseY / lh;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// `InitializeComponent` runs first because it creates `RCCodeButton` and the image list
        /// used at the end, and it sets the 50×50 size the scroll bars are first laid out from.
        /// </summary>
        public LogFileViewer()
        {
            InitializeComponent();

            hScroll = new HScrollBar();
            hScroll.Size = new Size(Size.Width - 16, 17);
            hScroll.Location = new Point(1, Size.Height - 18);
            hScroll.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            hScroll.Visible = true;
            hScroll.ValueChanged += hScroll_ValueChanged;
            Controls.Add(hScroll);

            vScroll = new VScrollBar();
            vScroll.Size = new Size(17, Size.Height - 16);
            vScroll.Location = new Point(Size.Width - 18, 1);
            vScroll.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            vScroll.Visible = true;
            vScroll.ValueChanged += vScroll_ValueChanged;
            Controls.Add(vScroll);
            CurrentDrawingFont = new Font("Lucida Console", 10);

            Resize += LogFileViewer_Resize;
            MouseWheel += LogFileViewer_MouseWheel;
            MouseClick += LogFileViewer_MouseClick;
            MouseMove += LogFileViewer_MouseMove;

            BackColor = Color.White;

            // Search-grp stuff
            grpSearch = new GroupBox();
            grpSearch.Text = "Search";
            grpSearch.Size = new Size(400, 30);
            // Starts just below the visible area; `UpdateSearchPosition` moves it when shown.
            grpSearch.Location = new Point(2, Height - 2);
            grpSearch.KeyUp += grpSearch_KeyUp;

            // Button 1
            btnNext = new Button();
            btnNext.Text = ">";
            btnNext.Size = new Size(20, 20);
            // The search controls are laid out right to left. In the 400 px group, btnNext sits at
            // X 378, the text box at 178, btnPrev at 158, and the hit label fills the 153 px to
            // their left.
            btnNext.Location = new Point(grpSearch.Width - 2 - btnNext.Size.Width, 8);
            btnNext.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnNext.Click += btnNext_Click;
            btnNext.KeyUp += btnNext_KeyUp;
            grpSearch.Controls.Add(btnNext);

            // SearchTextBox
            txtSearch = new TextBox();
            txtSearch.Text = "";
            txtSearch.Size = new Size(200, 20);
            txtSearch.Location = new Point(btnNext.Location.X - txtSearch.Size.Width, btnNext.Location.Y);
            txtSearch.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            txtSearch.TextChanged += txtSearch_TextChanged;
            txtSearch.KeyUp += txtSearch_KeyUp;
            grpSearch.Controls.Add(txtSearch);

            // Button 2
            btnPrev = new Button();
            btnPrev.Text = "<";
            btnPrev.Size = new Size(20, 20);
            btnPrev.Location = new Point(txtSearch.Location.X - btnPrev.Size.Width, txtSearch.Location.Y);
            btnPrev.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnPrev.Click += btnPrev_Click;
            // Shares btnNext's key handler so Ctrl+F toggles the strip from either button.
            btnPrev.KeyUp += btnNext_KeyUp;
            grpSearch.Controls.Add(btnPrev);

            // SearchHits
            lblSearchHits = new Label();
            lblSearchHits.TextAlign = ContentAlignment.MiddleRight;
            lblSearchHits.Text = "";
            lblSearchHits.Size = new Size(btnPrev.Location.X - 5, 20);
            lblSearchHits.Location = new Point(1, btnNext.Location.Y);
            lblSearchHits.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            grpSearch.Controls.Add(lblSearchHits);

            // Add Search-Panel to Control
            Controls.Add(grpSearch);

            // TailWaiter
            TailWaiter = new BackgroundWorker();
            // No cancellation: tailing stops only when the completion handler finds `_TailSupport`
            // false after a wait.
            TailWaiter.WorkerSupportsCancellation = false;
            TailWaiter.WorkerReportsProgress = false;
            TailWaiter.DoWork += TailWaiter_DoWork;
            TailWaiter.RunWorkerCompleted += TailWaiter_RunWorkerCompleted;

            // Postprocessing
            grpSearch.Visible = false;
            SearchVisible = false;
            RCCodeButton.Location = new Point(1, 1);
            RCCodeButton.Visible = false;
            Controls.Add(RCCodeButton);
            RCToolTip = new ToolTip();
        }
        /// <summary>
        /// Setting a file updates the bar ranges before zeroing both positions, so the values are
        /// always in range. It leaves `MarkedLine` and tailing untouched.
        /// </summary>
        public LogFile DisplayFile
        {
            set
            {
                _LogFile = value;
                if (_LogFile == null)
                {
                    _LogLineList = null;
                }
                else
                {
                    _LogLineList = _LogFile.Content;
                }

                UpdateScrollBarSizes();

                hScroll.Value = 0;
                vScroll.Value = 0;

                Invalidate();
            }
            get
            {
                return _LogFile;
            }
        }

        /// <summary>
        /// True shows the short form of each line; it is stored as the inverse in `_LongView`.
        /// </summary>
        public bool ShortView
        {
            set
            {
                _LongView = !value;
                Invalidate();
            }
            get
            {
                return !_LongView;
            }
        }

        /// <summary>
        /// Only stored; it is read the next time a click builds the copy menu.
        /// </summary>
        public TreeNode SelectedTreeNode
        {
            set
            {
                _SelectedNode = value;
            }
            get
            {
                return _SelectedNode;
            }
        }

        /// <summary>
        /// Read at the start of each wait, so a change applies from the next cycle.
        /// </summary>
        public int TailSeconds
        {
            set
            {
                _TailSeconds = value;
            }
            get
            {
                return _TailSeconds;
            }
        }

        #endregion

        #region "Public methods"

        /// <summary>
        /// The line must lie within the vertical bar's range, or the ScrollBar throws.
        /// </summary>
        public void ScrollTo(int LineNumber)
        {
            vScroll.Value = LineNumber;
            Invalidate();
        }

        /// <summary>
        /// The worker starts only on a false-to-true change while idle and with a file set.
        /// Switching it on with no file does nothing, and a later `DisplayFile` does not start it,
        /// so it must be set off and on again. Switching off lets the current wait finish, and then
        /// the completion handler does not restart it.
        /// </summary>
        public bool Tail
        {
            get
            {
                return _TailSupport;
            }
            set
            {
                var wasTailing = _TailSupport;
                _TailSupport = value;

                if (wasTailing == false && value && !TailWaiter.IsBusy && DisplayFile != null)
                {
                    TailWaiter.RunWorkerAsync();
                }
            }
        }

        public void ScrollToBottom()
        {
            var fH = CurrentDrawingFont.Height + 1;
            var drawSpace = GetDrawSpace(fH);

            // With no file loaded there is nothing to scroll.
            if (_LogLineList == null)
            {
                return;
            }
            if (_LogLineList.Count - drawSpace > 0)
            {
                vScroll.Value = _LogLineList.Count - drawSpace;
            }
            else
            {
                vScroll.Value = 0;
            }
            Invalidate();
        }

        /// <summary>
        /// Refuses to show the strip while no file is loaded.
        /// </summary>
        public void SetSearchVisibility(bool Vis)
        {
            if (_LogLineList != null)
            {
                SearchVisible = Vis;
                grpSearch.Visible = SearchVisible;
                UpdateSearchPosition();
                txtSearch.Focus();
            }
            else
            {
                SearchVisible = false;
                grpSearch.Visible = SearchVisible;
            }
        }

        #endregion

        #region "Events"

        /// <summary>
        /// Ctrl+F toggles the strip. On hiding, focus returns to the viewer so keys reach
        /// `ProcessDialogKey` again.
        /// </summary>
        private void btnNext_KeyUp(object sender, KeyEventArgs e)
        {
            if (e != null)
            {
                if (e.Control && e.KeyCode == Keys.F)
                {
                    if (_LogLineList != null)
                    {
                        SearchVisible = !SearchVisible;
                        grpSearch.Visible = SearchVisible;
                        UpdateSearchPosition();
                        if (SearchVisible)
                            txtSearch.Focus();
                        else
                            Focus();
                    }
                    else
                    {
                        SearchVisible = false;
                        grpSearch.Visible = SearchVisible;
                    }
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Same Ctrl+F toggle, but focus always goes to the text box.
        /// </summary>
        private void grpSearch_KeyUp(object sender, KeyEventArgs e)
        {
            if (e != null)
            {
                if (e.Control && e.KeyCode == Keys.F)
                {
                    if (_LogLineList != null)
                    {
                        SearchVisible = !SearchVisible;
                        grpSearch.Visible = SearchVisible;
                        UpdateSearchPosition();
                        txtSearch.Focus();
                    }
                    else
                    {
                        SearchVisible = false;
                        grpSearch.Visible = SearchVisible;
                    }
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Handles navigation keys before the default dialog handling and returns true, so they are
        /// consumed even when no move happens. Down may go up to Maximum, the line count. PageDown
        /// moves only if a whole page fits: with Maximum 100, ShownLines 20 and Value 85, it stays
        /// put. End puts Maximum minus ShownLines at the top.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Up)
            {
                if (vScroll.Value - 1 >= vScroll.Minimum)
                {
                    vScroll.Value--;
                    Invalidate();
                }
                return true;
            }
            if (keyData == Keys.Down)
            {
                if (vScroll.Value + 1 <= vScroll.Maximum)
                {
                    vScroll.Value++;
                    Invalidate();
                }
                return true;
            }
            if (keyData == Keys.PageUp)
            {
                if (vScroll.Value - ShownLines >= vScroll.Minimum)
                {
                    vScroll.Value = vScroll.Value - ShownLines;
                    Invalidate();
                }
                return true;
            }
            if (keyData == Keys.PageDown)
            {
                if (vScroll.Value + ShownLines <= vScroll.Maximum)
                {
                    vScroll.Value = vScroll.Value + ShownLines;
                    Invalidate();
                }
                return true;
            }
            if (keyData == Keys.Home)
            {
                vScroll.Value = vScroll.Minimum;
                Invalidate();
                return true;
            }
            if (keyData == Keys.End)
            {
                if (vScroll.Maximum - ShownLines >= vScroll.Minimum)
                {
                    vScroll.Value = vScroll.Maximum - ShownLines;
                    Invalidate();
                }
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            if (txtSearch.Text.Length > 0)
            {
                JumpForward(txtSearch.Text);
            }
        }

        private void btnPrev_Click(object sender, EventArgs e)
        {
            if (txtSearch.Text.Length > 0)
            {
                JumpBackward(txtSearch.Text);
            }
        }

        /// <summary>
        /// Repaints because each row is drawn shifted left by the horizontal value.
        /// </summary>
        private void hScroll_ValueChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        private void LogFileViewer_KeyUp(object sender, KeyEventArgs e)
        {
            if (e != null)
            {
                if (e.Control && e.KeyCode == Keys.F)
                {
                    if (_LogLineList != null)
                    {
                        SearchVisible = !SearchVisible;
                        grpSearch.Visible = SearchVisible;
                        UpdateSearchPosition();
                        txtSearch.Focus();
                    }
                    else
                    {
                        SearchVisible = false;
                        grpSearch.Visible = SearchVisible;
                    }
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Any button marks the line under the pointer and reports it. Only the right button also
        /// opens the copy menu, which is rebuilt on every click. The reported index can lie past
        /// the last line.
        /// </summary>
        private void LogFileViewer_MouseClick(object sender, MouseEventArgs e)
        {
            Focus();
            if (e != null)
            {
                MarkedLine = vScroll.Value + GetLineNumberByPosition(e.X, e.Y);
                if (SelectedLineNumberChange != null)
                {
                    SelectedLineNumberChange(MarkedLine);
                }
                Invalidate();

                var MenuPos = new Point(e.X, e.Y);

                UpdateContextMenu();
                if (CopyMenu != null)
                {
                    if (e.Button == MouseButtons.Right)
                    {
                        CopyMenu.Show(this, MenuPos);
                    }
                }
            }
        }

        /// <summary>
        /// Shows `RCCodeButton` with a tooltip while the pointer is over a section-header line that
        /// carries a nonzero return code in one of two bracketed forms. Rows past the end, and a
        /// missing file, leave the button as it is.
        /// </summary>
        private void LogFileViewer_MouseMove(object sender, MouseEventArgs e)
        {
            int HoveredLine;
            LogLine HoveredLog;

            if (e == null)
            {
                return;
            }

            var rcCode = "0";
            var rc = 0;

            MousePos.X = e.X;
            MousePos.Y = e.Y;

            HoveredLine = vScroll.Value + GetLineNumberByPosition(e.X, e.Y);

            if (_LogLineList == null)
            {
                return;
            }

            if (HoveredLine >= _LogLineList.Count)
            {
                return;
            }

            HoveredLog = _LogLineList[HoveredLine];

            // RC-Code extractor
            if (HoveredLog.SectionHeader && HoveredLog.LogString.Contains("- rc = ["))
            {
                // 8 is the length of "- rc = [", so the text starts right after the bracket and is
                // cut at the next "]", if any. For example, "- rc = [12]" gives "12".
                rcCode = HoveredLog.LogString.Substring(HoveredLog.LogString.IndexOf("- rc = [") + 8);
                if (rcCode.Contains("]"))
                    rcCode = rcCode.Substring(0, rcCode.IndexOf("]"));
            }
            else if (HoveredLog.SectionHeader && HoveredLog.LogString.Contains("RADSKMAN Exit code ["))
            {
                // 20 is the length of "RADSKMAN Exit code [", so the text is taken from just after
                // the bracket and cut at the next "]".
                rcCode = HoveredLog.LogString.Substring(HoveredLog.LogString.IndexOf("RADSKMAN Exit code [") + 20);
                if (rcCode.Contains("]"))
                    rcCode = rcCode.Substring(0, rcCode.IndexOf("]"));
            }

            // Any text that is not a whole number, such as an empty or partial bracket, becomes 0,
            // which hides the button.
            try
            {
                rc = Convert.ToInt32(rcCode);
            }
            catch
            {
                rc = 0;
            }

            if (rc != 0)
            {
                // The button is only placed while hidden, so it stays where it first appeared
                // until the pointer reaches a line without a code.
                if (!RCCodeButton.Visible)
                {
                    String rcMessage;

                    try
                    {
                        // The message is looked up by "RC" plus the trimmed code, for example
                        // "RC12". A missing resource makes GetString return null, which leaves the
                        // tooltip as just "12 - ".
                        rcMessage = RadiaLogViewer.Properties.Resources.ResourceManager.GetString("RC" + rcCode.Trim());
                    }
                    catch
                    {
                        rcMessage = "";
                    }
                    RCToolTip.SetToolTip(RCCodeButton, rc + " - " + rcMessage);

                    // Show Button
                    var row = GetLineNumberByPosition(e.X, e.Y);
                    var charH = Convert.ToInt32(CurrentDrawingFont.GetHeight() + 1);

                    // The button is placed 24 px, its own width, left of the pointer on the
                    // hovered row, and clamped at the left edge.
                    var pos = new Point(e.X - 24, (row * charH));
                    if (pos.X < 0)
                    {
                        pos.X = 0;
                    }

                    RCCodeButton.Location = pos;

                    RCCodeButton.Visible = true;
                }
            }
            else
            {
                if (RCCodeButton.Visible)
                {
                    RCCodeButton.Visible = false;
                }
            }
        }

        private void LogFileViewer_Resize(object sender, EventArgs e)
        {
            UpdateScrollBarSizes();
        }

        /// <summary>
        /// Each 120-unit wheel notch moves three lines, away from the user for positive Delta. The
        /// result is clamped to 0 through Maximum minus ShownLines. For example, Value 10 and Delta
        /// -240 give 10 + 6 = 16. Integer division means deltas under 120 move nothing.
        /// </summary>
        private void LogFileViewer_MouseWheel(object sender, MouseEventArgs e)
        {
            if (e == null)
                return;

            int NewPos;
            int drawSpace;

            NewPos = vScroll.Value - (e.Delta / 120) * 3;

            drawSpace = vScroll.Maximum - ShownLines;

            if (drawSpace < 0)
                drawSpace = 0;

            if ((0 <= NewPos) && (NewPos <= drawSpace))
                vScroll.Value = NewPos;
            else
            {
                if (NewPos <= vScroll.Minimum)
                    vScroll.Value = vScroll.Minimum;
                else
                {
                    if (NewPos > drawSpace)
                        vScroll.Value = drawSpace;
                }
            }
        }

        /// <summary>
        /// The Tag is always a CopyArgs set by `UpdateContextMenu`.
        /// </summary>
        private void SingleItem_Click(object sender, EventArgs e)
        {
            MenuItem ClickedItem = null;

            if (e == null)
            {
                return;
            }

            if (sender == null)
            {
                return;
            }

            ClickedItem = (MenuItem)sender;
            if (ClickedItem.Tag != null)
            {
                CopyToClipboard((CopyArgs)ClickedItem.Tag);
            }
        }

        /// <summary>
        /// Besides the Ctrl+F toggle, every key release recounts hits once the term has three or
        /// more characters and clears the label below that. Enter is checked separately and jumps
        /// to the next match.
        /// </summary>
        private void txtSearch_KeyUp(object sender, KeyEventArgs e)
        {
            int hits;
            if (e != null)
            {
                if (e.Control && e.KeyCode == Keys.F)
                {
                    if (_LogLineList != null)
                    {
                        SearchVisible = !SearchVisible;
                        grpSearch.Visible = SearchVisible;
                        UpdateSearchPosition();
                        if (SearchVisible)
                            txtSearch.Focus();
                        else
                            Focus();
                    }
                    else
                    {
                        SearchVisible = false;
                        grpSearch.Visible = SearchVisible;
                    }
                    e.Handled = true;
                }
                else if (txtSearch.Text.Length >= 3)
                {
                    hits = GetSearchHits(txtSearch.Text);
                    lblSearchHits.Text = "Found " + hits.ToString() + " hits.";
                }
                else
                {
                    lblSearchHits.Text = "";
                }

                if (e.KeyCode == Keys.Return)
                {
                    if (txtSearch.Text.Length > 0)
                    {
                        JumpForward(txtSearch.Text);
                    }
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Repaints so the match highlighting follows the typed term.
        /// </summary>
        private void txtSearch_TextChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// Reports the new top line index to listeners, then repaints.
        /// </summary>
        private void vScroll_ValueChanged(object sender, EventArgs e)
        {
            if (LineNumberChange != null)
            {
                LineNumberChange(vScroll.Value);
            }
            Invalidate();
        }

        /// <summary>
        /// Draws rows 0 through drawSpace inclusive, one more than fit, so a partial last row
        /// appears. Each row gets its background, any search highlights, then its text. The marked
        /// line is drawn white on slate blue; other lines use their own colours. `ShownLines` is
        /// refreshed here for the key and wheel handlers.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            if (pe == null)
            {
                return;
            }
            SolidBrush PaintColor = null;
            SolidBrush BackColor = null;
            Pen BorderPen = null;
            Graphics g = null;
            var f = CurrentDrawingFont;
            int FontHeight;
            int drawSpace;
            RectangleF mfRect;
            RectangleF backGround;
            var lineString = "";

            g = pe.Graphics;
            // The surface is cleared to white whatever the control's BackColor property holds.
            g.Clear(Color.White);
            base.OnPaint(pe);

            BorderPen = new Pen(Color.FromArgb(127, 157, 185));

            FontHeight = Convert.ToInt32(f.GetHeight() + 1);

            drawSpace = GetDrawSpace(FontHeight);

            ShownLines = drawSpace;

            if (_LogLineList != null)
            {
                for (var i = 0; i <= drawSpace; i++)
                {
                    if (vScroll.Value + i < _LogLineList.Count)
                    {
                        // Rows are shifted left by the horizontal scroll amount in pixels.
                        var Pos_X = -hScroll.Value;
                        var Pos_Y = FontHeight * i;
                        // Searching and highlighting work on this displayed text, so matches
                        // depend on the short or long view.
                        lineString = _LogLineList[vScroll.Value + i].GetLogLineByType(!_LongView);
                        if (vScroll.Value + i == MarkedLine)
                        {
                            // Selection-FG-Colour
                            PaintColor = new SolidBrush(Color.White);
                            // Selection-BG-Colour
                            BackColor = new SolidBrush(Color.SlateBlue);
                        }
                        else
                        {
                            PaintColor = new SolidBrush(_LogLineList[vScroll.Value + i].ForeColor);
                            BackColor = new SolidBrush(_LogLineList[vScroll.Value + i].BackColor);
                        }
                        // Draw Background
                        g.FillRectangle(BackColor, 0, Pos_Y, Width, f.Height);

                        // search-string mark
                        if (SearchVisible && txtSearch.Text.Length > 2)
                        {
                            // Highlighting needs the strip shown and at least three characters,
                            // matching the hit-count threshold.
                            if (lineString.IndexOf(txtSearch.Text, StringComparison.OrdinalIgnoreCase) != -1)
                            {
                                // Each pass restarts one character after the previous match, so
                                // overlapping matches are all found. For example, "aa" in "aaa" is
                                // marked at 0 and at 1.
                                for (var fndPos = 0; lineString.IndexOf(txtSearch.Text, fndPos, StringComparison.OrdinalIgnoreCase) != -1;
                                    fndPos = lineString.IndexOf(txtSearch.Text, fndPos, StringComparison.OrdinalIgnoreCase) + 1)
                                {
                                    var leftString = lineString.Substring(0, lineString.IndexOf(txtSearch.Text, fndPos, StringComparison.OrdinalIgnoreCase));
                                    var cutString = lineString.Substring(0, lineString.IndexOf(txtSearch.Text, fndPos, StringComparison.OrdinalIgnoreCase) + txtSearch.Text.Length);
                                    var leftStringSize = g.MeasureString(leftString, CurrentDrawingFont);
                                    var cutStringSize = g.MeasureString(cutString, CurrentDrawingFont);

                                    // The highlight's left edge is the pixel width of the text
                                    // before the match, and its width is the difference from the
                                    // width through the end of the match.
                                    var srcRect = new Rectangle(Convert.ToInt32(Pos_X + leftStringSize.Width - 1), Pos_Y,
                                        Convert.ToInt32(cutStringSize.Width - leftStringSize.Width), f.Height);

                                    var markForeColour = new SolidBrush(Color.Green);
                                    g.FillRectangle(markForeColour, srcRect);
                                    markForeColour.Dispose();
                                }
                            }
                        }

                        mfRect = new RectangleF(Pos_X, Pos_Y, Width, f.Height);
                        g.DrawString(lineString, f, PaintColor, mfRect.Location);
                        PaintColor.Dispose();
                        BackColor.Dispose();
                    }
                }
            }
            // Whites out the corner square where the two scroll bars meet.
            backGround = new RectangleF(Width - 15, Height - 15, 15, 15);
            g.FillRectangle(Brushes.White, backGround);
            var border = new Rectangle(0, 0, Size.Width - 1, Size.Height - 1);
            g.DrawRectangle(BorderPen, border);
            BorderPen.Dispose();
        }
        #endregion
        
        #region "Custom delegates"

        /// <summary>
        /// Raised with the new top line whenever the vertical scroll position changes.
        /// </summary>
        public event DisplayedLineNumberChanged LineNumberChange;
        /// <summary>
        /// Raised on every click with the absolute index of the clicked line.
        /// </summary>
        public event SelectedLineNumberChanged SelectedLineNumberChange;
        /// <summary>
        /// Raised after a tail refresh when the number of sections changes.
        /// </summary>
        public event SectionCountChanged SectionCountChange;

        #endregion

        #region "Background workers"

        /// <summary>
        /// Runs on a thread-pool thread, so the UI stays responsive during the wait.
        /// </summary>
        private void TailWaiter_DoWork(object sender, DoWorkEventArgs e)
        {
            System.Threading.Thread.Sleep(_TailSeconds * 1000);
        }

        private void TailWaiter_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // With no file shown nothing is refreshed, but the wait goes on, so a file shown
            // later is tailed.
            if (_LogFile != null)
            {
                // The section count is taken before the refresh so growth from tailing can be
                // detected.
                var numSections = _LogFile.Sections.Count;

                DoTail();

                if (numSections != _LogFile.Sections.Count)
                {
                    if (SectionCountChange != null)
                    {
                        SectionCountChange();
                    }
                }
            }

            // Each cycle restarts itself while tailing is on, so there is at most one wait in
            // flight.
            if (_TailSupport)
            {
                TailWaiter.RunWorkerAsync();
            }
        }
        #endregion
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button RCCodeButton;

        /// <summary>
        /// `components` owns the image list created in `InitializeComponent`.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Loads the icon strip from the resource stream and assigns keys by index. `RCCodeButton`
        /// shows the "RCCodeIcon.ico" entry. The viewer's KeyUp handler is wired here as well.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(
                typeof(LogFileViewer));
            this.QuickViewList = new System.Windows.Forms.ImageList(this.components);
            this.RCCodeButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // QuickViewList
            // 
            this.QuickViewList.ImageStream =
                ((System.Windows.Forms.ImageListStreamer)resources.GetObject("QuickViewList.ImageStream"));
            this.QuickViewList.TransparentColor = System.Drawing.Color.Transparent;
            this.QuickViewList.Images.SetKeyName(0, "Pbmonitr_3002.ico");
            this.QuickViewList.Images.SetKeyName(1, "Radskman_101.ico");
            this.QuickViewList.Images.SetKeyName(2, "Radpinit_101.ico");
            this.QuickViewList.Images.SetKeyName(3, "Radconct_101.ico");
            this.QuickViewList.Images.SetKeyName(4, "radpnlwr_101.ico");
            this.QuickViewList.Images.SetKeyName(5, "radgetproxy_101.ico");
            this.QuickViewList.Images.SetKeyName(6, "RADTIMEQ_101.ico");
            this.QuickViewList.Images.SetKeyName(7, "Radiamsi_101.ico");
            this.QuickViewList.Images.SetKeyName(8, "radstgrq_101.ico");
            this.QuickViewList.Images.SetKeyName(9, "radrexxw_RADREXXW.ico");
            this.QuickViewList.Images.SetKeyName(10, "RCCodeIcon.ico");
            // 
            // RCCodeButton
            // 
            this.RCCodeButton.ImageKey = "RCCodeIcon.ico";
            this.RCCodeButton.ImageList = this.QuickViewList;
            this.RCCodeButton.Location = new System.Drawing.Point(0, 0);
            this.RCCodeButton.Name = "RCCodeButton";
            this.RCCodeButton.Size = new System.Drawing.Size(24, 24);
            this.RCCodeButton.TabIndex = 0;
            this.RCCodeButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.RCCodeButton.UseVisualStyleBackColor = true;
            // 
            // LogFileViewer
            // 
            this.Size = new System.Drawing.Size(50, 50);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.LogFileViewer_KeyUp);
            this.ResumeLayout(false);

        }
    }

    #region "Delegates of the LogFileViewer events"

    /// <summary>
    /// Signature of `LineNumberChange`, which passes the top visible line index.
    /// </summary>
    public delegate void DisplayedLineNumberChanged(int LineNumber);
    /// <summary>
    /// Signature of `SelectedLineNumberChange`, which passes the absolute clicked line index.
    /// </summary>
    public delegate void SelectedLineNumberChanged(int LineNumber);
    public delegate void SectionCountChanged();

    #endregion
    #region LogFileNotExistingException

    /// <summary>
    /// Carries no message or data beyond the exception type.
    /// </summary>
    public class LogFileNotExistingException : Exception
    {
        public LogFileNotExistingException()
        {
        }
    }

    #endregion
    #region LogFileNotConnectedException

    public class LogFileNotConnectedException : Exception
    {
        public LogFileNotConnectedException()
        {
        }
    }

    #endregion
}
