/*
 * Fills a three-column details list with one run's raw catalog, one row per entry in read order,
 * holding SVCID, PID and name in column order. The Close button is also the form's cancel button,
 * so Escape closes the dialog too.
 */
using System.Windows.Forms;

namespace MelveRio
{
    /// <summary>
    /// Lists the catalog of one radskman run in the order its "New Catalog:" lines were read.
    /// </summary>
    public class CatalogDisplayRaw : System.Windows.Forms.Form
    {
        private ListView lvCatalog;
        private ColumnHeader colSVCID;
        private ColumnHeader colPID;
        private ColumnHeader colName;
        private Button btnClose;

        public CatalogDisplayRaw(LogFileSection lfs)
        {
            InitializeComponent();

            foreach (RadiaLogCatalogEntry entry in lfs.getRadiaCatalog().RawList)
            {
                this.lvCatalog.Items.Add(new ListViewItem(new string[] { entry.SVCID, entry.PID, entry.Name }));
            }
        }

        private void InitializeComponent()
        {
            this.lvCatalog = new System.Windows.Forms.ListView();
            this.colSVCID = new System.Windows.Forms.ColumnHeader();
            this.colPID = new System.Windows.Forms.ColumnHeader();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lvCatalog
            // 
            this.lvCatalog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvCatalog.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colSVCID,
            this.colPID,
            this.colName});
            this.lvCatalog.FullRowSelect = true;
            this.lvCatalog.Location = new System.Drawing.Point(12, 12);
            this.lvCatalog.Name = "lvCatalog";
            this.lvCatalog.Size = new System.Drawing.Size(560, 308);
            this.lvCatalog.TabIndex = 0;
            this.lvCatalog.View = System.Windows.Forms.View.Details;
            // 
            // colSVCID
            // 
            this.colSVCID.Text = "SVCID";
            this.colSVCID.Width = 120;
            // 
            // colPID
            // 
            this.colPID.Text = "PID";
            this.colPID.Width = 120;
            // 
            // colName
            // 
            this.colName.Text = "Name";
            this.colName.Width = 300;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(497, 326);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Close";
            // 
            // CatalogDisplayRaw
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(584, 361);
            this.Controls.Add(this.lvCatalog);
            this.Controls.Add(this.btnClose);
            this.Name = "CatalogDisplayRaw";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Raw Catalog";
            this.ResumeLayout(false);

        }
    }
}
