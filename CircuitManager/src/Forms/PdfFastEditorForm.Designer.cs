namespace CircuitManager.Forms
{
    partial class PdfFastEditorForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PdfFastEditorForm));
            pdfFastViewer = new DevExpress.XtraPdfViewer.PdfViewer();
            panelControl1 = new DevExpress.XtraEditors.PanelControl();
            btCansel = new DevExpress.XtraEditors.SimpleButton();
            btOk = new DevExpress.XtraEditors.SimpleButton();
            panelControl2 = new DevExpress.XtraEditors.PanelControl();
            labelFile = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)panelControl1).BeginInit();
            panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)panelControl2).BeginInit();
            panelControl2.SuspendLayout();
            SuspendLayout();
            // 
            // pdfFastViewer
            // 
            pdfFastViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            pdfFastViewer.Location = new System.Drawing.Point(0, 33);
            pdfFastViewer.Name = "pdfFastViewer";
            pdfFastViewer.NavigationPaneInitialVisibility = DevExpress.XtraPdfViewer.PdfNavigationPaneVisibility.Hidden;
            pdfFastViewer.NavigationPanePageVisibility = DevExpress.XtraPdfViewer.PdfNavigationPanePageVisibility.None;
            pdfFastViewer.Size = new System.Drawing.Size(858, 493);
            pdfFastViewer.TabIndex = 0;
            // 
            // panelControl1
            // 
            panelControl1.Appearance.BackColor = System.Drawing.Color.FromArgb(95, 54, 132);
            panelControl1.Appearance.Options.UseBackColor = true;
            panelControl1.Controls.Add(btCansel);
            panelControl1.Controls.Add(btOk);
            panelControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
            panelControl1.Location = new System.Drawing.Point(0, 526);
            panelControl1.Name = "panelControl1";
            panelControl1.Size = new System.Drawing.Size(858, 33);
            panelControl1.TabIndex = 1;
            // 
            // btCansel
            // 
            btCansel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            btCansel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btCansel.Location = new System.Drawing.Point(761, 6);
            btCansel.Margin = new System.Windows.Forms.Padding(20);
            btCansel.Name = "btCansel";
            btCansel.Size = new System.Drawing.Size(87, 24);
            btCansel.TabIndex = 3;
            btCansel.Text = "&Cancelar";
            // 
            // btOk
            // 
            btOk.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            btOk.ImageOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("btOk.ImageOptions.SvgImage");
            btOk.ImageOptions.SvgImageSize = new System.Drawing.Size(24, 24);
            btOk.Location = new System.Drawing.Point(650, 6);
            btOk.Name = "btOk";
            btOk.Size = new System.Drawing.Size(96, 24);
            btOk.TabIndex = 1;
            btOk.Text = "&Salvar";
            btOk.Click += btOk_Click;
            // 
            // panelControl2
            // 
            panelControl2.Appearance.BackColor = System.Drawing.Color.FromArgb(95, 54, 132);
            panelControl2.Appearance.Options.UseBackColor = true;
            panelControl2.Controls.Add(labelFile);
            panelControl2.Dock = System.Windows.Forms.DockStyle.Top;
            panelControl2.Location = new System.Drawing.Point(0, 0);
            panelControl2.Name = "panelControl2";
            panelControl2.Size = new System.Drawing.Size(858, 33);
            panelControl2.TabIndex = 2;
            // 
            // labelFile
            // 
            labelFile.Appearance.Font = new System.Drawing.Font("Segoe UI", 12.25F);
            labelFile.Appearance.Options.UseFont = true;
            labelFile.Appearance.Options.UseTextOptions = true;
            labelFile.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            labelFile.AutoEllipsis = true;
            labelFile.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            labelFile.Dock = System.Windows.Forms.DockStyle.Fill;
            labelFile.Location = new System.Drawing.Point(2, 2);
            labelFile.Name = "labelFile";
            labelFile.Size = new System.Drawing.Size(854, 29);
            labelFile.TabIndex = 0;
            labelFile.Text = "...";
            // 
            // PdfFastEditorForm
            // 
            Appearance.Options.UseFont = true;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(858, 559);
            Controls.Add(pdfFastViewer);
            Controls.Add(panelControl2);
            Controls.Add(panelControl1);
            FormBorderEffect = DevExpress.XtraEditors.FormBorderEffect.Shadow;
            IconOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("PdfFastEditorForm.IconOptions.SvgImage");
            MinimizeBox = false;
            Name = "PdfFastEditorForm";
            WindowState = System.Windows.Forms.FormWindowState.Maximized;
            ((System.ComponentModel.ISupportInitialize)panelControl1).EndInit();
            panelControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)panelControl2).EndInit();
            panelControl2.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

        private DevExpress.XtraPdfViewer.PdfViewer pdfFastViewer;
        private DevExpress.XtraEditors.PanelControl panelControl1;
        private DevExpress.XtraEditors.SimpleButton btCansel;
        private DevExpress.XtraEditors.SimpleButton btOk;
        private DevExpress.XtraEditors.PanelControl panelControl2;
        private DevExpress.XtraEditors.LabelControl labelFile;
    }
}
