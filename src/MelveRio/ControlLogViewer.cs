/*
 * Lists the .log and .bak files of one directory in a tree, shows the chosen file in an embedded
 * LogFileViewer, and shows that file's section hierarchy in a second tree. Choosing a file reads
 * it and rebuilds the section tree. Choosing a section scrolls the viewer to it. When the viewer
 * reports a line change, the matching section is selected, and JumpAllowed stops that selection
 * from scrolling the viewer again. Setting LogDirectory or dropping a path rescans the directory.
 * Context menus refresh, reveal or delete a file, or open catalog dialogs for radskman sections,
 * and _LogFiles and _LogSections hold the data behind the two trees.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Reflection;


namespace MelveRio
{
    public class ControlLogViewer : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// When false, tvSections_AfterSelect only passes the node to the viewer and does not
        /// scroll. It is cleared only while a viewer line change is being mirrored into the section
        /// tree, so that selection does not jump the viewer back to the section start.
        /// </summary>
        bool JumpAllowed = true;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.SplitContainer spltMain;
        private System.Windows.Forms.ImageList ImageListFileTreeview;
        private System.Windows.Forms.TreeView tvSections;
        private System.Windows.Forms.ImageList QuickViewList;
        private LogFileViewer lfvDetails;
        private SplitContainer splitLeft;
        private Label lblLogFiles;
        private TreeView tvLogFiles;
        private Label lblSections;
        /// <summary>
        /// Files of the current directory; created in the constructor and only cleared and refilled
        /// afterwards, so the tree code can enumerate it without waiting for a directory.
        /// </summary>
        private LogFileList _LogFiles;
        /// <summary>
        /// Sections of the file on display; null or empty disables the section label and tree in
        /// UpdateSections.
        /// </summary>
        private LogFileSectionList _LogSections;
        private string _logDirectory = string.Empty;

        public ControlLogViewer()
        {
            _LogFiles = new LogFileList();
            InitializeComponent();            
            // Must come after InitializeComponent, because lfvDetails is created there and is null
            // before it.
            lfvDetails.SectionCountChange += new SectionCountChanged(lfvDetails_SectionCountChange);            
        }

        public bool ShortView
        {
            get { return this.lfvDetails.ShortView; }
            set { this.lfvDetails.ShortView = value; }
        }

        public bool Tail
        {
            get { return lfvDetails.Tail; }
            set { lfvDetails.Tail = value; }
        }

        /// <summary>
        /// Assigning any value, even the current one, rescans the directory and rebuilds the file
        /// tree, which also clears the viewer and the section tree.
        /// </summary>
        public string LogDirectory
        {
            get { return _logDirectory; }

            //
            //  Everytime we set the directory, update our file list  of the directory
            //
            set
            {
                _logDirectory = value;
                UpdateLogFileDirectory();
            }
        }

        public int TailTime
        {
            get { return this.lfvDetails.TailSeconds; }
            set 
            {
                // Zero or negative values are ignored, so the viewer keeps its previous interval,
                // which starts at 2 as set in InitializeComponent.
                if (value > 0)
                {                
                    this.lfvDetails.TailSeconds = value;
                }
            }
        }

        /// <summary>
        /// Returns the executing assembly's version in four-part Major.Minor.Build.Revision form.
        /// </summary>
        public string GetVersion()
        {
            Assembly thisExe;
            thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            AssemblyName name = thisExe.GetName();
            return name.Version.ToString();
        }

        /// <summary>
        ///  Update the collection holding our log files
        /// </summary>
        private void UpdateLogFileDirectory()
        {
            string[] allowedLogfiles = { "*.log", "*.bak" };

            //  Clear the entire collection and tree
            _LogFiles.Clear();            

            // A missing or empty path leaves the list empty, and the tree is still rebuilt below,
            // so the trees end up empty rather than stale.
            if (Directory.Exists(_logDirectory))
            {
                DirectoryInfo dir = new DirectoryInfo(_logDirectory);
                // Normalises BaseDir to end in exactly one separator: "D:\logs" and "D:\logs\"
                // both give "D:\logs\". ctxItem_Explorer depends on this when it joins BaseDir and
                // the file name.
                _LogFiles.BaseDir = dir.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // Files are collected pattern by pattern and only in the top directory; their
                // order does not matter because UpdateLogFileTree sorts the nodes.
                foreach (string supportedType in allowedLogfiles)
                {
                    foreach (FileInfo file in dir.GetFiles(supportedType, System.IO.SearchOption.TopDirectoryOnly))
                    {
                        //
                        //  Create a new LogFile and append it to our Collection
                        //
                        LogFile lf = new LogFile(file.FullName);
                        _LogFiles.Add(lf);
                    }                    
                }
            }

            //  Update the TreeNodeCollection
            UpdateLogFileTree();
        }

        /// <summary>
        /// Compares each top-level node's text, which is the file name, with a case-sensitive exact
        /// match. No match leaves the selection unchanged; a match fires tvLogFiles_AfterSelect,
        /// which loads the file.
        /// </summary>
        public void SelectFile(string FileName)
        {
            foreach (TreeNode tn in tvLogFiles.Nodes)
            {
                if (tn.Text.Equals(FileName))
                {
                    this.tvLogFiles.SelectedNode = tn;
                    return;
                }
            }
        }

        public void SetSearchVisibility(bool vis)
        {
            this.lfvDetails.SetSearchVisibility(vis);
        }

        public void UpdateCurrentSelectedLog()
        {
            LogFile lf = null;

            // With nothing selected there is nothing to refresh, and the call does nothing.
            if (this.tvLogFiles.SelectedNode != null)
            {
                lf = (LogFile) this.tvLogFiles.SelectedNode.Tag;
                this.UpdateSingleFile(lf);
            }
        }

        public void ScrollToBottom()
        {
            this.lfvDetails.ScrollToBottom();
        }


        /// <summary>
        /// Rescans the directory, so the current selection and the displayed file are dropped even
        /// if the file still exists.
        /// </summary>
        public void RefreshDirectory()
        {
            UpdateLogFileDirectory();
        }

        private void UpdateSingleFile(LogFile UpdateMe)
        {
            // The refresh runs before the file goes to the viewer and before its sections are
            // read, so both show the content just taken from disk.
            UpdateMe.RefreshLogFile();
            this.lfvDetails.DisplayFile = UpdateMe;
            this._LogSections = UpdateMe.Sections;
            UpdateSections();
        }

        private void UpdateLogFileTree()
        {
            // Lets the method be called from a worker thread: it re-runs itself synchronously on
            // the UI thread and the calling thread returns.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate ()
                {
                    UpdateLogFileTree();
                }));
                return;
            }
            
            TreeNode tn = null;

            // Section tree and text are cleared on every rebuild, so neither keeps showing a file
            // that may have left the list. Mono selects a remaining node while a tree is cleared
            // and fires AfterSelect for it, so the selection is dropped first.
            this.tvLogFiles.SelectedNode = null;
            this.tvLogFiles.Nodes.Clear();

            this.tvSections.Nodes.Clear();
            this.lfvDetails.DisplayFile = null;

            if (_LogFiles == null)
            {
                return;
            }

            foreach (LogFile lf in _LogFiles)
            {
                tn = new TreeNode(lf.Name);
                tn.Tag = lf;

                // LF_RADCLNT files get image 1 of ImageListFileTreeview; all others keep the
                // tree's default image 0.
                if (lf.Type == LogType.LF_RADCLNT)
                {
                    tn.SelectedImageIndex = 1;
                    tn.ImageIndex = 1;
                }

                tn.ToolTipText = lf.LogFileModifyDateString;
                this.tvLogFiles.Nodes.Add(tn);
            }

            // Sorts nodes alphabetically by their text, so the display order does not follow the
            // order of the scan.
            this.tvLogFiles.Sort();       
        }
        /// <summary>
        /// Builds one section node. The label follows the first matching case: an intention with an
        /// "sname=" command line (except Bootstrap and Refresh Catalog), an intention with a
        /// ZMGRHOST value, a bare intention, a date, or just type and RC. The tooltip holds the
        /// command line, and the RC sets the background colour.
        /// </summary>
        private TreeNode GetNewNode(LogFileSection lfs)
        {
            TreeNode tn = null;

            tn = new TreeNode();

            if (lfs.Intention.Length > 0)
            {
                if (lfs.CmdLine.Length > 0 && lfs.CmdLine.Contains("sname=") && !lfs.Intention.Contains("Bootstrap") && !lfs.Intention.Contains("Refresh Catalog"))
                {
                    // Cuts the command line from the first "sname"; index 6 skips the six
                    // characters of "sname=". For "a sname=ABC,b" the cut gives "sname=ABC,b",
                    // commaPos is 9, and Substring(6, 3) gives "ABC". With no comma, IndexOf
                    // returns -1 and the rest of the string is taken.
                    string sName = lfs.CmdLine.Substring(lfs.CmdLine.IndexOf("sname"));
                    int commaPos = sName.IndexOf(",");
                    sName = commaPos >= 6 ? sName.Substring(6, commaPos - 6) : sName.Substring(6);
                    tn.Text = lfs.Type + "(" + lfs.Intention + " [" + sName + "]) RC:" + lfs.RC;
                }
                else if (lfs.ZMGRHOST.Length > 0)
                {
                    tn.Text = lfs.Type + "(" + lfs.Intention + ") RC:" + lfs.RC + " (" + lfs.ZMGRHOST + ")";
                } else {
                    tn.Text = lfs.Type + "(" + lfs.Intention + ") RC:" + lfs.RC;                           
                }
            } else if (lfs.DateString.Length > 0)
            {
                tn.Text = lfs.DateString + " " + lfs.Type + " RC:" + lfs.RC;
            } else {
                tn.Text = lfs.Type + " RC:" + lfs.RC;
            }

            tn.ToolTipText = lfs.CmdLine;
            tn.Tag = lfs;

            // Image index is chosen by substring match on the section type, so it must match the
            // order of QuickViewList.
            tn.ImageIndex = GetQVImageIndex(lfs.Type);
            tn.SelectedImageIndex = GetQVImageIndex(lfs.Type);

            try
            {
                // Convert.ToInt32 allows surrounding whitespace once trimmed: " 4 " gives yellow,
                // "12" gives red, 0 keeps the normal colour. A non-numeric or empty RC throws, and
                // the catch below leaves the normal colour.
                switch (Convert.ToInt32(lfs.RC.Trim()))
                {
                    case 0: break; //success
                    case 4: tn.BackColor = Color.Yellow; break;
                    case 810: tn.BackColor = Color.Yellow; break; //no sync required
                    case 811: tn.BackColor = Color.Yellow; break; //no proxy flush required w/ no session disconnect
                    case 859: tn.BackColor = Color.Yellow; break; //526 FTP errors
                    case 7004: tn.BackColor = Color.Yellow; break; //proxy handler failed 
                    default: tn.BackColor = System.Drawing.Color.Red; break;
                }
            }
            catch (Exception)
            {
                //Don't do anything, keep the normal backcolor of the treenode in case some error occurs
            }
            return tn;
        }

        /// <summary>
        /// Adds a node for each sub-section of CheckNode's section and recurses, so the tree depth
        /// equals the nesting depth of SubSections. CheckNode.Tag must hold a LogFileSection.
        /// </summary>
        private void UpdateTreeNodes(TreeNode CheckNode)
        {
            TreeNode tn = null;

            if (CheckNode.Tag != null)
            {
                foreach (LogFileSection lfs in ((LogFileSection)CheckNode.Tag).SubSections)
                {
                    tn = GetNewNode(lfs);
                    CheckNode.Nodes.Add(tn);

                    if (lfs.SubSections.Count > 0)
                    {
                        this.UpdateTreeNodes(tn);
                    }
                }
            }
        }

        private void UpdateSections()
        {
            TreeNode tn = null;

            // As in UpdateLogFileTree, the selection is dropped before Clear so no AfterSelect
            // fires for a node that is about to be removed.
            this.tvSections.SelectedNode = null;
            this.tvSections.Nodes.Clear();

            if (_LogSections == null)
            {
                this.lblSections.Enabled = false;
                this.tvSections.Enabled = false;
                return;
            }

            if (_LogSections.Count == 0)
            {
                this.lblSections.Enabled = false;
                this.tvSections.Enabled = false;
                return;
            }

            this.lblSections.Enabled = true;
            this.tvSections.Enabled = true;
            // All root nodes are added first; the second loop then fills each root's children from
            // the section stored in its Tag.
            foreach (LogFileSection lfs in _LogSections)
            {
                tn = GetNewNode(lfs);                
                this.tvSections.Nodes.Add(tn);
            }

            //  Assemble all child nodes
            foreach (TreeNode tn1 in tvSections.Nodes)
            {
                this.UpdateTreeNodes(tn1);                
            }
        }

        /// <summary>
        /// Picks a QuickViewList index from the tool name, ignoring case; the first test that
        /// matches wins. For "radskman.exe" the result is 1, and a name matching none stays at 0.
        /// </summary>
        private int GetQVImageIndex(string ToolName)
        {
            int QVImageIndex = 0;
            string ToolNameUp = ToolName.ToUpper();

            if (ToolNameUp.Contains("RADSKMAN"))
            {
                QVImageIndex = 1;
            }
            else
            if (ToolNameUp.Contains("RADPINIT"))
            {
                QVImageIndex = 2;
            }
            else
            if (ToolNameUp.Contains("RADCONCT"))
            {
                QVImageIndex = 3;
            }
            else
            if (ToolNameUp.Contains("RADPNLWR"))
            {
                QVImageIndex = 4;
            }
            else
            if (ToolNameUp.Contains("RADGETPROXY") || ToolNameUp.Contains("RADSTATE") || ToolNameUp.Contains("HIDE") || ToolNameUp.Contains("UPGRDMAINT"))
            {
                QVImageIndex = 5;
            }
            else
            if (ToolNameUp.Contains("RADTIMEQ"))
            {
                QVImageIndex = 6;
            }
            else
            if (ToolNameUp.Contains("RADIAMSI"))
            {
                QVImageIndex = 7;
            }
            else
            if (ToolNameUp.Contains("RADSTGRQ"))
            {
                QVImageIndex = 8;
            }
            else
            if (ToolNameUp.Contains(".REX"))
            {
                QVImageIndex = 9;
            }
            else
            if (ToolNameUp.Contains("RADNTFYC"))
            {
                QVImageIndex = 10;
            }
            return QVImageIndex;
        }

        /// <summary>
        ///  Returns a TreeNode which tells us info about the LineNumber given. Iterates recursivley through entire nodelist
        /// </summary>
        private TreeNode GetTreenodeByLineNumber(TreeNode SourceNode, int Line)
        {
            LogFileSection lfs = null;
            TreeNode tn = null;

            if (SourceNode == null)
            {
                return null;
            }

            if (SourceNode.Tag == null)
            {
                return null;
            }

            lfs = (LogFileSection)SourceNode.Tag;

            if ((lfs.Start <= Line) && (lfs.End >= Line))
            {
                foreach (TreeNode tn1 in SourceNode.Nodes)
                {
                    tn = this.GetTreenodeByLineNumber(tn1, Line);
                    if (tn != null)
                    {
                        break;
                    }
                }

                if (tn != null)
                {
                    return tn;
                }
                return SourceNode;
            }
            return null;
        }

        /// <summary>
        /// Only the first root whose range contains the line is used. When none contains it, the
        /// selection in both the tree and the viewer is cleared.
        /// </summary>
        private void ChangeQuickViewSectionByLine(int LineNum)
        {
            TreeNode tn = null;

            foreach (TreeNode tn1 in tvSections.Nodes)
            {
                tn = GetTreenodeByLineNumber(tn1, LineNum);     
                if (tn != null)
                {
                    break;
                }

            }

            if (tn != null)
            {
                // Setting SelectedNode fires tvSections_AfterSelect; the callers have cleared
                // JumpAllowed, so that handler does not scroll.
                tvSections.SelectedNode = tn;
                lfvDetails.SelectedTreeNode = tn;
            }
            else
            {
                tvSections.SelectedNode = null;
                lfvDetails.SelectedTreeNode = null;
            }
        }

        private void tvLogFiles_AfterSelect(object sender, TreeViewEventArgs e)
        {
            LogFile lf = null;

            if (e == null)
            {
                return;
            }

            lf = (LogFile)e.Node.Tag;

            //  Refresh the file
            lf.ReadContent();                    
            lfvDetails.DisplayFile = lf;
            _LogSections = lf.Sections;
            UpdateSections();
        }

        private void tvSections_AfterSelect(object sender, TreeViewEventArgs e)
        {
            LogFileSection lfs = null;

            if (e == null)
            {
                return;
            }

            if (e.Node == null)
            {
                return;
            }

            lfs = (LogFileSection)e.Node.Tag;

            // Only a user selection scrolls the viewer; selections made by
            // ChangeQuickViewSectionByLine arrive with JumpAllowed false.
            if (JumpAllowed == true)
            {
                this.lfvDetails.ScrollTo(lfs.Start);
            }           

            
            this.lfvDetails.SelectedTreeNode = this.tvSections.SelectedNode;            
        }

        private void lfvDetails_LineNumberChange(int LineNumber)
        {
            // JumpAllowed is lowered only around the sync and restored right after, so later
            // clicks in the section tree scroll again.
            this.JumpAllowed = false;            
            this.ChangeQuickViewSectionByLine(LineNumber);
            this.JumpAllowed = true;
        }

        /// <summary>
        /// Same handling as lfvDetails_LineNumberChange, for a selected line rather than a
        /// displayed one.
        /// </summary>
        private void lfvDetails_SelectedLineNumberChange(int LineNumber)
        {
            this.JumpAllowed = false;
            this.ChangeQuickViewSectionByLine(LineNumber);
            this.JumpAllowed = true;
        }

        private void tvLogFiles_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            MenuItem mi = null;

            if (e.Node != null)
            {
                if (e.Node.Tag != null)
                {
                    if (e.Button == System.Windows.Forms.MouseButtons.Right)
                    {
                        // Right-clicking selects the node first, which fires
                        // tvLogFiles_AfterSelect and loads that file before the menu opens.
                        this.tvLogFiles.SelectedNode = e.Node;                      

                        ContextMenu ctx = new ContextMenu();

                        mi = new MenuItem("Update from Disk");
                        mi.Click += new EventHandler(ctxItem_Update);
                        // Each item carries its LogFile in Tag, so the handlers act on the clicked
                        // file even if the selection changes later.
                        mi.Tag = e.Node.Tag;
                        ctx.MenuItems.Add(mi);

                        mi = new MenuItem("Show in Explorer");
                        mi.Click += new EventHandler(ctxItem_Explorer);
                        mi.Tag = e.Node.Tag;
                        ctx.MenuItems.Add(mi);

                        mi = new MenuItem("Delete from Disk");
                        mi.Click += new EventHandler(ctxItem_Delete);
                        mi.Tag = e.Node.Tag;
                        ctx.MenuItems.Add(mi);

                        // The menu opens under the node's bounds rather than at the mouse
                        // position.
                        ctx.Show(this.tvLogFiles, new Point(e.Node.Bounds.Left, e.Node.Bounds.Bottom));                        
                    }
                }
            }
        }

        private void ctxItem_Update(object sender, System.EventArgs e)
        {
            LogFile lf = null;

            // Any failure, in the cast or in the refresh, gives the same generic message.
            try
            {
                lf = (LogFile)((MenuItem)sender).Tag;
                this.UpdateSingleFile(lf);                
            }
            catch (Exception)
            {
                MessageBox.Show("Error updating file", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ctxItem_Explorer(object sender, System.EventArgs e)
        {
            string BaseDir = "";
            string FileName = "";
            string Params = "";

            FileName = ((LogFile)((MenuItem)sender).Tag).Name;
            BaseDir = _LogFiles.BaseDir;
            // With BaseDir "D:\logs\" and file "a.log" this gives
            // "/root,D:\logs\,/select,D:\logs\a.log", which opens the folder in Explorer with the
            // file highlighted.
            Params = "/root," + BaseDir + ",/select," + BaseDir + FileName;

            try
            {
                var info = new System.Diagnostics.ProcessStartInfo("explorer.exe", Params)
                {
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal,
                };

                System.Diagnostics.Process.Start(info);               
            }
            catch (Exception)
            {
                MessageBox.Show("Error starting explorer", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        } 

        private void ctxItem_Delete(object sender, System.EventArgs e)
        {
            LogFile lf = null;

            try
            {
                lf = (LogFile) ((MenuItem)sender).Tag;

                // A file already gone from disk leads to no message, and its entry stays in the
                // tree until the next rescan.
                if (File.Exists(lf.Fullname))
                {
                    try
                    {                                                                                  
                        File.Delete(lf.Fullname);
                        // The list entry is removed only after File.Delete succeeds. The rebuild
                        // that follows also clears the viewer and the section tree.
                        this._LogFiles.Remove(lf);
                        this.UpdateLogFileTree();
                    }
                    catch (Exception ex2)
                    {
                        // The inner catch covers delete failures such as a locked file; the outer
                        // one covers the cast of the sender or its tag.
                        MessageBox.Show("Failed to delete File, maybe it is locked: " + ex2.Message, "Warning");
                    }
                }
            }catch (Exception ex1)
            {
                MessageBox.Show("Failed to delete log file: "+ex1.Message ,"ERROR",MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void lfvDetails_SectionCountChange()
        {
            // Rebuilds the section tree from the file the viewer holds, which resets any section
            // selection.
            _LogSections = lfvDetails.DisplayFile.Sections;
            UpdateSections();
        }

        //#########################  DRAG&DROP METHODS  #############################################

        public void AllowDragAndDrop()
        {
            // Has no effect if drag and drop is already enabled.
            this.EnableDragAndDrop();
        }

        public void DisallowDragAndDrop()
        {
            // Has no effect if drag and drop is already disabled.
            this.DisableDragAndDrop();
        }

        private void EnableDragAndDrop()
        {
            // The AllowDrop check keeps repeated calls from subscribing the handlers twice, which
            // would run each drop twice.
            if (this.AllowDrop == false)
            {
                this.AllowDrop = true;
                this.DragEnter += new System.Windows.Forms.DragEventHandler(ControlLogViewer_DragEnter);
                this.DragDrop += new System.Windows.Forms.DragEventHandler(ControlLogViewer_DragDrop);                
            }            
        }

        private void DisableDragAndDrop()
        {
            if (this.AllowDrop == true)
            {
                this.AllowDrop = false;
                // A new delegate with the same target and method counts as equal, so this removes
                // the handlers added in EnableDragAndDrop.
                this.DragEnter -= new System.Windows.Forms.DragEventHandler(ControlLogViewer_DragEnter);
                this.DragDrop -= new System.Windows.Forms.DragEventHandler(ControlLogViewer_DragDrop);
            }            
        }

        private void ControlLogViewer_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            string[] files = null;
            try
            {                
                // Only the first dropped path is used. A file switches to its directory and
                // selects it; a folder becomes the new LogDirectory.
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {                    
                    files = (string[])e.Data.GetData(DataFormats.FileDrop);

                    //  Empty file list    
                    if (files.Length == 0)
                    {
                        MessageBox.Show("No files dropped, cannot do anything", "Error",System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        return;
                    }

                    if (files.Length > 1)
                    {
                        //  Multiple dropped files, lets do a little bit of stupid handling...                        
                        MessageBox.Show("You dropped multiple files. I will change to the directory of the first file in list",
                                        "A little bit confused");                        
                    }

                    //  Single file OR accept only the first entry of a lot files dropped on this control
                    if (!File.GetAttributes(files[0]).HasFlag(FileAttributes.Directory))
                    {
                        //  File was selected, we need to switch to its directory and select the item in treeview                        
                        string dir = Path.GetDirectoryName(files[0]);
                        string fname = Path.GetFileName(files[0]);

                        // Setting LogDirectory rescans synchronously, so the node exists by the
                        // time SelectFile looks for it. A dropped file that is neither .log nor
                        // .bak has no node, and nothing is selected.
                        this.LogDirectory = dir;
                        this.SelectFile(fname);
                    }
                    else
                    {
                        //  We got a single folder, just change to it
                        this.LogDirectory = files[0];
                    }                    
                }
                else
                {
                    MessageBox.Show("Dropped wrong data, will only except files", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }catch (Exception ex) {
                // A path that does not exist makes File.GetAttributes throw, and the error ends up
                // here.
                MessageBox.Show("Something went wrong while checking your dropped content: " + ex.Message, "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        private void ControlLogViewer_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Only file drops show the copy cursor; any other data shows the no-drop cursor.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = System.Windows.Forms.DragDropEffects.Copy;
            }
            else
            {
                e.Effect = System.Windows.Forms.DragDropEffects.None;
            }
        }

        /// <summary>
        /// Shows a context menu to display the available catalog objects in the selected radskman section
        /// </summary>
        private void tvSections_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            MenuItem mi = null;

            // Nodes without a Tag, such as any not made by GetNewNode, get no menu.
            if (e.Node == null || e.Node.Tag == null)
            {
                return;
            }

            // Uses an exact type check, so only LogFileSection tags qualify. The type test below
            // is an exact case-insensitive "radskman", unlike the substring match in
            // GetQVImageIndex.
            if (e.Button == System.Windows.Forms.MouseButtons.Right && e.Node.Tag.GetType().Equals(typeof(LogFileSection)))
            {
                this.tvSections.SelectedNode = e.Node;             

                LogFileSection lfs = (LogFileSection)e.Node.Tag;

                if (lfs.Type.ToLower() == "radskman")
                {
                    ContextMenu ctx = new ContextMenu();

                    mi = new MenuItem("Show Raw Catalog");
                    mi.Tag = lfs;
                    mi.Click += CtxItem_Click_Raw;
                    ctx.MenuItems.Add(mi);

                    mi = new MenuItem("Show Hierachical Catalog");
                    mi.Tag = lfs;
                    mi.Click += CtxItem_Click_Hierachical;
                    ctx.MenuItems.Add(mi);

                    ctx.Show(this.tvSections, new Point(e.Node.Bounds.Left, e.Node.Bounds.Bottom));
                }
            }          
        }

        private void CtxItem_Click_Raw(object sender, EventArgs e)
        {
            if (!sender.GetType().Equals(typeof(System.Windows.Forms.MenuItem)))
            {
                return;
            }
            MenuItem mi = (MenuItem)sender;

            // Guards against a sender or tag of another type, since the handler only works with
            // MenuItem tags set in tvSections_NodeMouseClick.
            if (mi.Tag == null || !mi.Tag.GetType().Equals(typeof(LogFileSection)))
            {
                return;
            }

            LogFileSection lfs = (LogFileSection)mi.Tag;

            // Exit status "812" on the first "Catalog Resolution" sub-section means no catalog is
            // available, so the message is shown instead of the dialog. Without that sub-section
            // the dialog opens anyway.
            LogFileSection catalogResolution = lfs.SubSections.getFirstSectionByIntention("Catalog Resolution");
            if (catalogResolution != null)
            {
                if (catalogResolution.ExitStatus.Equals("812"))
                {                    
                    MessageBox.Show("Catalog Refresh returned 812 (No Config Change). There will be no catalog in this connect", "Nothing To Show");
                    return;
                }
            }

            CatalogDisplayRaw cdr = new CatalogDisplayRaw(lfs);            
            // Opens as a modal dialog owned by this control, blocking the viewer until it is
            // closed.
            cdr.ShowDialog(this);
        }

        private void CtxItem_Click_Hierachical(object sender, EventArgs e)
        {
            if (!sender.GetType().Equals(typeof(System.Windows.Forms.MenuItem)))
            {
                return;
            }
            MenuItem mi = (MenuItem)sender;

            if (mi.Tag == null || !mi.Tag.GetType().Equals(typeof(LogFileSection)))
            {
                return;
            }

            LogFileSection lfs = (LogFileSection)mi.Tag;

            // Same 812 check as CtxItem_Click_Raw before the hierarchical view opens.
            LogFileSection catalogResolution = lfs.SubSections.getFirstSectionByIntention("Catalog Resolution");
            if (catalogResolution != null)
            {
                if (catalogResolution.ExitStatus.Equals("812"))
                {
                    MessageBox.Show("Catalog Refresh returned 812 (No Config Change). There will be no catalog in this connect", "Nothing To Show");
                    return;
                }
            }

            CatalogDisplayHierachical cdh = new CatalogDisplayHierachical(lfs);            
            cdh.ShowDialog(this);
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null) 
                {
                    // The container owns both ImageLists, which were created with it; child
                    // controls are disposed by base.Dispose.
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Builds the layout: spltMain holds the two trees on the left and the viewer on the right,
        /// and splitLeft stacks the file tree above the section tree. The QuickViewList image order
        /// must match the indices returned by GetQVImageIndex, and ImageListFileTreeview index 1 is
        /// the LF_RADCLNT image. Tree events and the viewer's two line-number events are wired
        /// here; SectionCountChange is wired in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ControlLogViewer));
            this.spltMain = new System.Windows.Forms.SplitContainer();
            this.splitLeft = new System.Windows.Forms.SplitContainer();
            this.lblLogFiles = new System.Windows.Forms.Label();
            this.tvLogFiles = new System.Windows.Forms.TreeView();
            this.ImageListFileTreeview = new System.Windows.Forms.ImageList(this.components);
            this.tvSections = new System.Windows.Forms.TreeView();
            this.QuickViewList = new System.Windows.Forms.ImageList(this.components);
            this.lblSections = new System.Windows.Forms.Label();
            this.lfvDetails = new MelveRio.LogFileViewer();
            ((System.ComponentModel.ISupportInitialize)(this.spltMain)).BeginInit();
            this.spltMain.Panel1.SuspendLayout();
            this.spltMain.Panel2.SuspendLayout();
            this.spltMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitLeft)).BeginInit();
            this.splitLeft.Panel1.SuspendLayout();
            this.splitLeft.Panel2.SuspendLayout();
            this.splitLeft.SuspendLayout();
            this.SuspendLayout();
            // 
            // spltMain
            // 
            this.spltMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spltMain.Location = new System.Drawing.Point(0, 0);
            this.spltMain.Name = "spltMain";
            // 
            // spltMain.Panel1
            // 
            this.spltMain.Panel1.Controls.Add(this.splitLeft);
            // 
            // spltMain.Panel2
            // 
            this.spltMain.Panel2.Controls.Add(this.lfvDetails);
            this.spltMain.Size = new System.Drawing.Size(935, 588);
            this.spltMain.SplitterDistance = 187;
            this.spltMain.TabIndex = 0;
            // 
            // splitLeft
            // 
            this.splitLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitLeft.Location = new System.Drawing.Point(0, 0);
            this.splitLeft.Name = "splitLeft";
            this.splitLeft.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitLeft.Panel1
            // 
            this.splitLeft.Panel1.Controls.Add(this.lblLogFiles);
            this.splitLeft.Panel1.Controls.Add(this.tvLogFiles);
            // 
            // splitLeft.Panel2
            // 
            this.splitLeft.Panel2.Controls.Add(this.tvSections);
            this.splitLeft.Panel2.Controls.Add(this.lblSections);
            this.splitLeft.Size = new System.Drawing.Size(187, 588);
            this.splitLeft.SplitterDistance = 292;
            this.splitLeft.TabIndex = 4;
            // 
            // lblLogFiles
            // 
            this.lblLogFiles.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblLogFiles.AutoSize = true;
            this.lblLogFiles.Location = new System.Drawing.Point(3, 0);
            this.lblLogFiles.Name = "lblLogFiles";
            this.lblLogFiles.Size = new System.Drawing.Size(52, 13);
            this.lblLogFiles.TabIndex = 3;
            this.lblLogFiles.Text = "Log Files:";
            // 
            // tvLogFiles
            // 
            this.tvLogFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tvLogFiles.HideSelection = false;
            this.tvLogFiles.ImageIndex = 0;
            this.tvLogFiles.ImageList = this.ImageListFileTreeview;
            this.tvLogFiles.Location = new System.Drawing.Point(6, 16);
            this.tvLogFiles.Name = "tvLogFiles";
            this.tvLogFiles.SelectedImageIndex = 0;
            this.tvLogFiles.ShowNodeToolTips = true;
            this.tvLogFiles.ShowRootLines = false;
            this.tvLogFiles.Size = new System.Drawing.Size(178, 273);
            this.tvLogFiles.TabIndex = 2;
            this.tvLogFiles.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvLogFiles_AfterSelect);
            this.tvLogFiles.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvLogFiles_NodeMouseClick);
            // 
            // ImageListFileTreeview
            // 
            this.ImageListFileTreeview.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ImageListFileTreeview.ImageStream")));
            this.ImageListFileTreeview.TransparentColor = System.Drawing.Color.Transparent;
            this.ImageListFileTreeview.Images.SetKeyName(0, "gnome-mime-text.png");
            this.ImageListFileTreeview.Images.SetKeyName(1, "sentient.ico");
            // 
            // tvSections
            // 
            this.tvSections.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tvSections.HideSelection = false;
            this.tvSections.ImageIndex = 0;
            this.tvSections.ImageList = this.QuickViewList;
            this.tvSections.Location = new System.Drawing.Point(6, 18);
            this.tvSections.Name = "tvSections";
            this.tvSections.SelectedImageIndex = 0;
            this.tvSections.ShowNodeToolTips = true;
            this.tvSections.Size = new System.Drawing.Size(178, 271);
            this.tvSections.TabIndex = 6;
            this.tvSections.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvSections_AfterSelect);
            this.tvSections.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvSections_NodeMouseClick);
            // 
            // QuickViewList
            // 
            this.QuickViewList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("QuickViewList.ImageStream")));
            this.QuickViewList.TransparentColor = System.Drawing.Color.Transparent;
            this.QuickViewList.Images.SetKeyName(0, "Pbmonitr_3002.ico");
            this.QuickViewList.Images.SetKeyName(1, "Radskman_101.ico");
            this.QuickViewList.Images.SetKeyName(2, "sentient.ico");
            this.QuickViewList.Images.SetKeyName(3, "Radconct_101.ico");
            this.QuickViewList.Images.SetKeyName(4, "radpnlwr_101.ico");
            this.QuickViewList.Images.SetKeyName(5, "sentient.ico");
            this.QuickViewList.Images.SetKeyName(6, "RADTIMEQ_101.ico");
            this.QuickViewList.Images.SetKeyName(7, "Radiamsi_101.ico");
            this.QuickViewList.Images.SetKeyName(8, "radstgrq_101.ico");
            this.QuickViewList.Images.SetKeyName(9, "radrexxw_RADREXXW.ico");
            this.QuickViewList.Images.SetKeyName(10, "radntfyc_101.ico");
            // 
            // lblSections
            // 
            this.lblSections.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblSections.AutoSize = true;
            this.lblSections.Location = new System.Drawing.Point(3, 2);
            this.lblSections.Name = "lblSections";
            this.lblSections.Size = new System.Drawing.Size(90, 13);
            this.lblSections.TabIndex = 4;
            this.lblSections.Text = "LogFile Structure:";
            // 
            // lfvDetails
            // 
            this.lfvDetails.BackColor = System.Drawing.Color.White;
            this.lfvDetails.DisplayFile = null;
            this.lfvDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lfvDetails.Location = new System.Drawing.Point(0, 0);
            this.lfvDetails.Name = "lfvDetails";
            this.lfvDetails.SelectedTreeNode = null;
            this.lfvDetails.ShortView = false;
            this.lfvDetails.Size = new System.Drawing.Size(744, 588);
            this.lfvDetails.TabIndex = 1;
            this.lfvDetails.Tail = false;
            this.lfvDetails.TailSeconds = 2;
            this.lfvDetails.Text = "logFileViewer1";
            this.lfvDetails.LineNumberChange += new MelveRio.DisplayedLineNumberChanged(this.lfvDetails_LineNumberChange);
            this.lfvDetails.SelectedLineNumberChange += new MelveRio.SelectedLineNumberChanged(this.lfvDetails_SelectedLineNumberChange);
            // 
            // ControlLogViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.spltMain);
            this.Name = "ControlLogViewer";
            this.Size = new System.Drawing.Size(935, 588);
            this.spltMain.Panel1.ResumeLayout(false);
            this.spltMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spltMain)).EndInit();
            this.spltMain.ResumeLayout(false);
            this.splitLeft.Panel1.ResumeLayout(false);
            this.splitLeft.Panel1.PerformLayout();
            this.splitLeft.Panel2.ResumeLayout(false);
            this.splitLeft.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitLeft)).EndInit();
            this.splitLeft.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
