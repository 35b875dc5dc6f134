using System.ComponentModel;
using DevExpress.XtraBars.Navigation;
using DevExpress.XtraEditors;

namespace CircuitManager.Forms
{
    partial class QuickInfoForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(QuickInfoForm));
            InfoText = new DevExpress.XtraEditors.MemoEdit();
            ((ISupportInitialize)InfoText.Properties).BeginInit();
            SuspendLayout();
            // 
            // InfoText
            // 
            InfoText.Dock = System.Windows.Forms.DockStyle.Fill;
            InfoText.Location = new System.Drawing.Point(0, 0);
            InfoText.Name = "InfoText";
            InfoText.Size = new System.Drawing.Size(440, 590);
            InfoText.TabIndex = 0;
            // 
            // QuickInfoForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(440, 590);
            Controls.Add(InfoText);
            IconOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("QuickInfoForm.IconOptions.SvgImage");
            Name = "QuickInfoForm";
            Text = "Informações Rápidas";
            ((ISupportInitialize)InfoText.Properties).EndInit();
            ResumeLayout(false);
        }

        #endregion

        private MemoEdit InfoText;
    }
}
