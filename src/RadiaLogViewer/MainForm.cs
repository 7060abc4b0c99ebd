/*
 * Hosts one log viewer control that fills the window, with menus whose handlers only forward to
 * the viewer's public members. The constructor first switches drag and drop on to match the menu
 * tick. It then copies the viewer's tail interval into the menu text box and opens the first start
 * argument, if there is one, through OpenPath. The checkable items use CheckOnClick, so each
 * CheckedChanged handler pushes the new state to the viewer.
 */
using System;
using System.IO;
using System.Windows.Forms;
using MelveRio;

namespace RadiaLogViewer
{
    /// <summary>
    /// The main window: the log viewer control filling it, and menus that call its public members.
    /// </summary>
    public class MainForm : System.Windows.Forms.Form
    {
        private MenuStrip mnuMain;
        private ToolStripMenuItem mnuFile;
        private ToolStripMenuItem mnuOpenFolder;
        private ToolStripMenuItem mnuRefreshFolder;
        private ToolStripMenuItem mnuReloadFile;
        private ToolStripMenuItem mnuExit;
        private ToolStripMenuItem mnuView;
        private ToolStripMenuItem mnuShortView;
        private ToolStripMenuItem mnuFind;
        private ToolStripMenuItem mnuGoToEnd;
        private ToolStripMenuItem mnuTail;
        private ToolStripMenuItem mnuTailInterval;
        private ToolStripTextBox txtTailSeconds;
        private ToolStripMenuItem mnuDragAndDrop;
        private ToolStripMenuItem mnuHelp;
        private ToolStripMenuItem mnuAbout;
        private ControlLogViewer logViewer;

        public MainForm(string[] args)
        {
            InitializeComponent();
            // InitializeComponent sets mnuDragAndDrop checked before it attaches the item's
            // handler, so the viewer is switched on here to match the tick.
            this.logViewer.AllowDragAndDrop();
            // Setting the text raises txtTailSeconds_TextChanged, which parses it and writes the
            // same value back to TailTime.
            this.txtTailSeconds.Text = this.logViewer.TailTime.ToString();

            if (args.Length > 0)
            {
                OpenPath(args[0]);
            }
        }

        /// <summary>
        /// A file opens its folder and is selected there, the way a dropped file is; anything else
        /// is taken as a folder.
        /// </summary>
        private void OpenPath(string path)
        {
            if (File.Exists(path))
            {
                // GetFullPath comes first so that a bare file name such as "connect.log" still
                // yields its full folder, taken from the working directory.
                this.logViewer.LogDirectory = Path.GetDirectoryName(Path.GetFullPath(path));
                // Only the file name is passed, so the folder must already be set by the line
                // above.
                this.logViewer.SelectFile(Path.GetFileName(path));
            }
            else
            {
                // Anything that is not an existing file is handed over as a folder, a missing path
                // included; the tests show that a missing folder leaves the file tree empty.
                this.logViewer.LogDirectory = path;
            }
        }

        private void mnuOpenFolder_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                // The browser starts at the current folder.
                dlg.SelectedPath = this.logViewer.LogDirectory;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    this.logViewer.LogDirectory = dlg.SelectedPath;
                }
            }
        }

        private void mnuRefreshFolder_Click(object sender, EventArgs e)
        {
            this.logViewer.RefreshDirectory();
        }

        private void mnuReloadFile_Click(object sender, EventArgs e)
        {
            this.logViewer.UpdateCurrentSelectedLog();
        }

        private void mnuExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void mnuShortView_CheckedChanged(object sender, EventArgs e)
        {
            this.logViewer.ShortView = this.mnuShortView.Checked;
        }

        private void mnuFind_Click(object sender, EventArgs e)
        {
            this.logViewer.SetSearchVisibility(true);
        }

        private void mnuGoToEnd_Click(object sender, EventArgs e)
        {
            this.logViewer.ScrollToBottom();
        }

        private void mnuTail_CheckedChanged(object sender, EventArgs e)
        {
            this.logViewer.Tail = this.mnuTail.Checked;
        }

        private void txtTailSeconds_TextChanged(object sender, EventArgs e)
        {
            int seconds;
            // Text that is not a whole number, such as an empty box while typing, leaves TailTime
            // unchanged. The tests show that the viewer itself rejects 0 and keeps its previous
            // value.
            if (int.TryParse(this.txtTailSeconds.Text, out seconds))
            {
                this.logViewer.TailTime = seconds;
            }
        }

        private void mnuDragAndDrop_CheckedChanged(object sender, EventArgs e)
        {
            // The checked state after the click decides which call is made, so the viewer's drag
            // and drop always follows the menu tick.
            if (this.mnuDragAndDrop.Checked)
            {
                this.logViewer.AllowDragAndDrop();
            }
            else
            {
                this.logViewer.DisallowDragAndDrop();
            }
        }

        private void mnuAbout_Click(object sender, EventArgs e)
        {
            MessageBox.Show(this, "Log viewer for agent trace logs\nVersion " + this.logViewer.GetVersion(), "About");
        }

        /// <summary>
        /// Disposing the form does not reach the tail box in its drop-down, and a box left to the
        /// finalizer measures itself with a font that is already gone, so it is disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                this.txtTailSeconds.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.mnuMain = new System.Windows.Forms.MenuStrip();
            this.mnuFile = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuOpenFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRefreshFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuReloadFile = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuExit = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuView = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuShortView = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFind = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuGoToEnd = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTail = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTailInterval = new System.Windows.Forms.ToolStripMenuItem();
            this.txtTailSeconds = new System.Windows.Forms.ToolStripTextBox();
            this.mnuDragAndDrop = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.logViewer = new MelveRio.ControlLogViewer();
            this.mnuMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // mnuMain
            // 
            this.mnuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFile,
            this.mnuView,
            this.mnuHelp});
            this.mnuMain.Location = new System.Drawing.Point(0, 0);
            this.mnuMain.Name = "mnuMain";
            this.mnuMain.Size = new System.Drawing.Size(935, 24);
            this.mnuMain.TabIndex = 0;
            // 
            // mnuFile
            // 
            this.mnuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuOpenFolder,
            this.mnuRefreshFolder,
            this.mnuReloadFile,
            this.mnuExit});
            this.mnuFile.Name = "mnuFile";
            this.mnuFile.Text = "&File";
            // 
            // mnuOpenFolder
            // 
            this.mnuOpenFolder.Name = "mnuOpenFolder";
            this.mnuOpenFolder.Text = "&Open Folder...";
            this.mnuOpenFolder.Click += new System.EventHandler(this.mnuOpenFolder_Click);
            // 
            // mnuRefreshFolder
            // 
            this.mnuRefreshFolder.Name = "mnuRefreshFolder";
            this.mnuRefreshFolder.Text = "&Refresh Folder";
            this.mnuRefreshFolder.Click += new System.EventHandler(this.mnuRefreshFolder_Click);
            // 
            // mnuReloadFile
            // 
            this.mnuReloadFile.Name = "mnuReloadFile";
            this.mnuReloadFile.Text = "Re&load File";
            this.mnuReloadFile.Click += new System.EventHandler(this.mnuReloadFile_Click);
            // 
            // mnuExit
            // 
            this.mnuExit.Name = "mnuExit";
            this.mnuExit.Text = "E&xit";
            this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
            // 
            // mnuView
            // 
            this.mnuView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuShortView,
            this.mnuFind,
            this.mnuGoToEnd,
            this.mnuTail,
            this.mnuTailInterval,
            this.mnuDragAndDrop});
            this.mnuView.Name = "mnuView";
            this.mnuView.Text = "&View";
            // 
            // mnuShortView
            // 
            this.mnuShortView.CheckOnClick = true;
            this.mnuShortView.Name = "mnuShortView";
            this.mnuShortView.Text = "&Short View";
            this.mnuShortView.CheckedChanged += new System.EventHandler(this.mnuShortView_CheckedChanged);
            // 
            // mnuFind
            // 
            this.mnuFind.Name = "mnuFind";
            this.mnuFind.ShortcutKeyDisplayString = "Ctrl+F";
            this.mnuFind.Text = "&Find";
            this.mnuFind.Click += new System.EventHandler(this.mnuFind_Click);
            // 
            // mnuGoToEnd
            // 
            this.mnuGoToEnd.Name = "mnuGoToEnd";
            this.mnuGoToEnd.Text = "&Go to End";
            this.mnuGoToEnd.Click += new System.EventHandler(this.mnuGoToEnd_Click);
            // 
            // mnuTail
            // 
            this.mnuTail.CheckOnClick = true;
            this.mnuTail.Name = "mnuTail";
            this.mnuTail.Text = "&Tail";
            this.mnuTail.CheckedChanged += new System.EventHandler(this.mnuTail_CheckedChanged);
            // 
            // mnuTailInterval
            // 
            this.mnuTailInterval.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.txtTailSeconds});
            this.mnuTailInterval.Name = "mnuTailInterval";
            this.mnuTailInterval.Text = "Tail &Interval (seconds)";
            // 
            // txtTailSeconds
            // 
            this.txtTailSeconds.Name = "txtTailSeconds";
            this.txtTailSeconds.ToolTipText = "Tail interval in seconds";
            this.txtTailSeconds.TextChanged += new System.EventHandler(this.txtTailSeconds_TextChanged);
            // 
            // mnuDragAndDrop
            // 
            this.mnuDragAndDrop.Checked = true;
            this.mnuDragAndDrop.CheckOnClick = true;
            this.mnuDragAndDrop.Name = "mnuDragAndDrop";
            this.mnuDragAndDrop.Text = "Allow &Drag and Drop";
            this.mnuDragAndDrop.CheckedChanged += new System.EventHandler(this.mnuDragAndDrop_CheckedChanged);
            // 
            // mnuHelp
            // 
            this.mnuHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuAbout});
            this.mnuHelp.Name = "mnuHelp";
            this.mnuHelp.Text = "&Help";
            // 
            // mnuAbout
            // 
            this.mnuAbout.Name = "mnuAbout";
            this.mnuAbout.Text = "&About";
            this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
            // 
            // logViewer
            // 
            this.logViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.logViewer.Location = new System.Drawing.Point(0, 24);
            this.logViewer.Name = "logViewer";
            this.logViewer.Size = new System.Drawing.Size(935, 588);
            this.logViewer.TabIndex = 1;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(935, 612);
            this.Controls.Add(this.logViewer);
            this.Controls.Add(this.mnuMain);
            this.MainMenuStrip = this.mnuMain;
            this.Name = "MainForm";
            this.Text = "Log Viewer";
            this.mnuMain.ResumeLayout(false);
            this.mnuMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
