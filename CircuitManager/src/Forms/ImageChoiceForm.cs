/*
 * Shows a fixed table of six rows as large tiles in a WinExplorer grid and lets the user toggle
 * each row's Favorites flag from a context button. Tiles are grouped by an unbound column that
 * reads "Favorites" for favorite rows and the row's Name otherwise. Toggling therefore moves a
 * tile between its own group and the shared Favorites group. The button caption is switched per
 * tile to match the current flag.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Svg;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.WinExplorer;

namespace CircuitManager.Forms
{
    public class ImageChoiceForm : XtraForm
    {
        private DataTable masterTable;

        private IContainer components = null;
        private GridControl gridControl1;
        private WinExplorerView winExplorerView;
        private SvgImageCollection svgImageCollection2;

        public ImageChoiceForm()
        {
            InitializeComponent();
            winExplorerView.OptionsView.Style = WinExplorerViewStyle.Large;
            winExplorerView.OptionsViewStyles.Large.ItemWidth = 360;
            winExplorerView.CustomUnboundColumnData += WinExplorerView_CustomUnboundColumnData;
            // This unbound column is filled by WinExplorerView_CustomUnboundColumnData, and making
            // it the group column is what gathers favorites together.
            var col = winExplorerView.Columns.AddVisible("NameOrFavorite");
            col.UnboundType = UnboundColumnType.String;
            winExplorerView.ColumnSet.GroupColumn = col;
            winExplorerView.ContextButtonCustomize += WinExplorerView_ContextButtonCustomize;
            ContextButton btn = new ContextButton();
            btn.Caption = "Add to Favorites";
            btn.ImageOptionsCollection.ItemNormal.SvgImage = svgImageCollection2[0];
            btn.Width = 250;
            btn.AlignmentOptions.Panel = ContextItemPanel.Bottom;
            // DataItem is cast to a row handle and the flag is inverted. RefreshData then
            // re-evaluates the unbound group column so the tile changes group.
            winExplorerView.ContextButtonClick += (o, ee) => {
                if(ee.DataItem == null) return;
                var row = (int)ee.DataItem;
                var favorites = (bool)winExplorerView.GetRowCellValue(row, "Favorites");
                winExplorerView.SetRowCellValue(row, "Favorites", !favorites);
                winExplorerView.RefreshData();
            };
            winExplorerView.ContextButtons.Add(btn);
            gridControl1.DataSource = CreateDataTable();
        }

        /// <summary>
        /// Rebuilds masterTable with six sample rows. For example, row 3 gets Id 3, Favorites false
        /// because 3 is odd, OrderCount 30, a date three days from now and SvgImageIndex 3.
        /// </summary>
        public DataTable CreateDataTable()
        {
            masterTable = new DataTable();
            masterTable.Columns.Add("Id", typeof(int));
            masterTable.Columns.Add("Name");
            masterTable.Columns.Add("Favorites", typeof(bool));
            masterTable.Columns.Add("OrderCount", typeof(int));
            masterTable.Columns.Add("RegistrationDate", typeof(DateTime));
            masterTable.Columns.Add("SvgImageIndex", typeof(int));
            for(int i = 0; i < 6; i++)
                masterTable.Rows.Add(new object[] { i, "Items group " + i.ToString(), i % 2 == 0, i * 10, DateTime.Now.AddDays(i), i });
            return masterTable;
        }

        private void WinExplorerView_ContextButtonCustomize(object sender, WinExplorerViewContextButtonCustomizeEventArgs e) {
            WinExplorerView view = sender as WinExplorerView;
            // Group rows and invalid handles have no Favorites cell to read, so the handler
            // returns before casting one.
            if(!view.IsValidRowHandle(e.RowHandle) || view.IsGroupRow(e.RowHandle)) return;
            // Only the favorite case changes the caption, and other tiles keep "Add to Favorites"
            // from the shared button.
            if((bool)winExplorerView.GetRowCellValue(e.RowHandle, "Favorites")) {
                (e.Item as ContextButton).Caption = "Remove from Favorites";
            }
        }

        private void WinExplorerView_CustomUnboundColumnData(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnDataEventArgs e) {
            WinExplorerView view = sender as WinExplorerView;
            // A row with Favorites true gets the group value "Favorites"; row 1, where the flag is
            // false, gets "Items group 1".
            var favorites = (bool)view.GetListSourceRowCellValue(e.ListSourceRowIndex, "Favorites");
            if(e.IsGetData)
                e.Value = favorites ? "Favorites" : view.GetListSourceRowCellValue(e.ListSourceRowIndex, "Name");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ImageChoiceForm));
            this.gridControl1 = new GridControl();
            this.winExplorerView = new WinExplorerView();
            this.svgImageCollection2 = new SvgImageCollection(this.components);
            ((ISupportInitialize)(this.gridControl1)).BeginInit();
            ((ISupportInitialize)(this.winExplorerView)).BeginInit();
            ((ISupportInitialize)(this.svgImageCollection2)).BeginInit();
            this.SuspendLayout();
            // 
            // gridControl1
            // 
            this.gridControl1.Location = new Point(0, 0);
            this.gridControl1.MainView = this.winExplorerView;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new Size(400, 200);
            this.gridControl1.TabIndex = 0;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.winExplorerView});
            // 
            // winExplorerView
            // 
            this.winExplorerView.GridControl = this.gridControl1;
            this.winExplorerView.Name = "winExplorerView";
            // 
            // svgImageCollection2
            // 
            this.svgImageCollection2.Add("text", ((SvgImage)(resources.GetObject("svgImageCollection2.text"))));
            this.svgImageCollection2.Add("airplane", ((SvgImage)(resources.GetObject("svgImageCollection2.airplane"))));
            // 
            // ImageChoiceForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(745, 397);
            this.Controls.Add(this.gridControl1);
            this.Name = "ImageChoiceForm";
            this.Text = "ImageChoiceForm";
            ((ISupportInitialize)(this.gridControl1)).EndInit();
            ((ISupportInitialize)(this.winExplorerView)).EndInit();
            ((ISupportInitialize)(this.svgImageCollection2)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
