using System.ComponentModel;

namespace CircuitManager.Forms
{
    partial class ReportFastEditorForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportFastEditorForm));
            documentViewer = new DevExpress.XtraPrinting.Preview.DocumentViewer();
            panelControl1 = new DevExpress.XtraEditors.PanelControl();
            labelFile = new DevExpress.XtraEditors.LabelControl();
            btCancel = new DevExpress.XtraEditors.SimpleButton();
            btOk = new DevExpress.XtraEditors.SimpleButton();
            ((ISupportInitialize)panelControl1).BeginInit();
            panelControl1.SuspendLayout();
            SuspendLayout();
            // 
            // documentViewer
            // 
            documentViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            documentViewer.Location = new System.Drawing.Point(0, 0);
            documentViewer.Name = "documentViewer";
            documentViewer.Size = new System.Drawing.Size(1200, 700);
            documentViewer.TabIndex = 0;
            // 
            // panelControl1
            // 
            panelControl1.Controls.Add(labelFile);
            panelControl1.Controls.Add(btCancel);
            panelControl1.Controls.Add(btOk);
            panelControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
            panelControl1.Location = new System.Drawing.Point(0, 700);
            panelControl1.Name = "panelControl1";
            panelControl1.Size = new System.Drawing.Size(1200, 50);
            panelControl1.TabIndex = 1;
            // 
            // labelFile
            // 
            labelFile.Appearance.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            labelFile.Appearance.Options.UseFont = true;
            labelFile.Location = new System.Drawing.Point(12, 17);
            labelFile.Name = "labelFile";
            labelFile.Size = new System.Drawing.Size(119, 14);
            labelFile.TabIndex = 2;
            labelFile.Text = "Gerando relatório...";
            // 
            // btCancel
            // 
            btCancel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btCancel.Location = new System.Drawing.Point(1094, 12);
            btCancel.Name = "btCancel";
            btCancel.Size = new System.Drawing.Size(94, 27);
            btCancel.TabIndex = 1;
            btCancel.Text = "Cancelar";
            btCancel.Click += btCancel_Click;
            // 
            // btOk
            // 
            btOk.Anchor = System.Windows.Forms.AnchorStyles.Right;
            btOk.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            btOk.Appearance.Options.UseFont = true;
            btOk.ImageOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("btOk.ImageOptions.SvgImage");
            btOk.ImageOptions.SvgImageSize = new System.Drawing.Size(18, 18);
            btOk.Location = new System.Drawing.Point(984, 12);
            btOk.Name = "btOk";
            btOk.Size = new System.Drawing.Size(104, 27);
            btOk.TabIndex = 0;
            btOk.Text = "Gerar PDF";
            btOk.Click += btOk_Click;
            // 
            // ReportFastEditorForm
            // 
            AcceptButton = btOk;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = btCancel;
            ClientSize = new System.Drawing.Size(1200, 750);
            Controls.Add(documentViewer);
            Controls.Add(panelControl1);
            IconOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("ReportFastEditorForm.IconOptions.SvgImage");
            Name = "ReportFastEditorForm";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Visualizar e Gerar Relatório";
            WindowState = System.Windows.Forms.FormWindowState.Maximized;
            ((ISupportInitialize)panelControl1).EndInit();
            panelControl1.ResumeLayout(false);
            panelControl1.PerformLayout();
            ResumeLayout(false);
        }

        #endregion

        private DevExpress.XtraPrinting.Preview.DocumentViewer documentViewer;
        private DevExpress.XtraEditors.PanelControl panelControl1;
        private DevExpress.XtraEditors.SimpleButton btOk;
        private DevExpress.XtraEditors.SimpleButton btCancel;
        private DevExpress.XtraEditors.LabelControl labelFile;
    }
}
