/*
 * Fills a tree with one run's catalog: the constructor hands the top-level hierarchical list to
 * AddEntries, which adds one node per entry, labelled "Name [SVCID]", and then calls itself on
 * that entry's slave services under the new node.
 */
using System.Windows.Forms;

namespace MelveRio
{
    /// <summary>
    /// Shows the catalog of one radskman run as a tree: the master services at the top, each with
    /// its slave services, and their slaves in turn, below it.
    /// </summary>
    public class CatalogDisplayHierachical : System.Windows.Forms.Form
    {
        private TreeView tvCatalog;
        private Button btnClose;

        public CatalogDisplayHierachical(LogFileSection lfs)
        {
            InitializeComponent();

            AddEntries(this.tvCatalog.Nodes, lfs.getRadiaCatalog().HierarchicalList);
        }

        private void AddEntries(TreeNodeCollection Nodes, RadiaLogCatalogList Entries)
        {
            foreach (RadiaLogCatalogEntry entry in Entries)
            {
                TreeNode tn = Nodes.Add(entry.Name + " [" + entry.SVCID + "]");
                // Recursion ends at an entry whose slave list is empty, because the loop then adds
                // nothing.
                AddEntries(tn.Nodes, entry.SlaveServices);
            }
        }

        private void InitializeComponent()
        {
            this.tvCatalog = new System.Windows.Forms.TreeView();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // tvCatalog
            // 
            this.tvCatalog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tvCatalog.Location = new System.Drawing.Point(12, 12);
            this.tvCatalog.Name = "tvCatalog";
            this.tvCatalog.Size = new System.Drawing.Size(460, 308);
            this.tvCatalog.TabIndex = 0;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(397, 326);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Close";
            // 
            // CatalogDisplayHierachical
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(484, 361);
            this.Controls.Add(this.tvCatalog);
            this.Controls.Add(this.btnClose);
            this.Name = "CatalogDisplayHierachical";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Hierachical Catalog";
            this.ResumeLayout(false);

        }
    }
}
