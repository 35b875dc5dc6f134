using DevExpress.XtraWaitForm;

namespace CircuitManager.Forms
{
    partial class ProgressForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private DevExpress.XtraEditors.SvgImageBox svgImageBox1;
        private DevExpress.XtraEditors.SvgImageBox svgImageBox2;
        private DevExpress.XtraEditors.ProgressBarControl progressBarControl1;
        private DevExpress.XtraEditors.MarqueeProgressBarControl marqueeProgressBarControl1;
        private ProgressPanel progressPanel1;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressForm));
            svgImageBox1 = new DevExpress.XtraEditors.SvgImageBox();
            svgImageBox2 = new DevExpress.XtraEditors.SvgImageBox();
            marqueeProgressBarControl1 = new DevExpress.XtraEditors.MarqueeProgressBarControl();
            progressPanel1 = new ProgressPanel();
            ((System.ComponentModel.ISupportInitialize)svgImageBox1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)svgImageBox2).BeginInit();
            ((System.ComponentModel.ISupportInitialize)marqueeProgressBarControl1.Properties).BeginInit();
            SuspendLayout();
            // 
            // svgImageBox1
            // 
            svgImageBox1.Dock = System.Windows.Forms.DockStyle.Left;
            svgImageBox1.Location = new System.Drawing.Point(17, 17);
            svgImageBox1.Name = "svgImageBox1";
            svgImageBox1.Size = new System.Drawing.Size(69, 84);
            svgImageBox1.SizeMode = DevExpress.XtraEditors.SvgImageSizeMode.Squeeze;
            svgImageBox1.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("svgImageBox1.SvgImage");
            svgImageBox1.TabIndex = 0;
            svgImageBox1.Text = "svgImageBox1";
            // 
            // svgImageBox2
            // 
            svgImageBox2.Dock = System.Windows.Forms.DockStyle.Right;
            svgImageBox2.Location = new System.Drawing.Point(363, 17);
            svgImageBox2.Name = "svgImageBox2";
            svgImageBox2.Size = new System.Drawing.Size(69, 84);
            svgImageBox2.SizeMode = DevExpress.XtraEditors.SvgImageSizeMode.Squeeze;
            svgImageBox2.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("svgImageBox2.SvgImage");
            svgImageBox2.TabIndex = 2;
            svgImageBox2.Text = "svgImageBox2";
            // 
            // marqueeProgressBarControl1
            // 
            marqueeProgressBarControl1.Dock = System.Windows.Forms.DockStyle.Top;
            marqueeProgressBarControl1.EditValue = 50;
            marqueeProgressBarControl1.Location = new System.Drawing.Point(86, 74);
            marqueeProgressBarControl1.Name = "marqueeProgressBarControl1";
            marqueeProgressBarControl1.Properties.Appearance.BorderColor = System.Drawing.Color.Transparent;
            marqueeProgressBarControl1.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.Transparent;
            marqueeProgressBarControl1.Properties.AppearanceFocused.BorderColor = System.Drawing.Color.Transparent;
            marqueeProgressBarControl1.Properties.AppearanceReadOnly.BorderColor = System.Drawing.Color.Transparent;
            marqueeProgressBarControl1.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            marqueeProgressBarControl1.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Default;
            marqueeProgressBarControl1.Properties.MarqueeAnimationSpeed = 10;
            marqueeProgressBarControl1.Properties.ProgressAnimationMode = DevExpress.Utils.Drawing.ProgressAnimationMode.Cycle;
            marqueeProgressBarControl1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            marqueeProgressBarControl1.Size = new System.Drawing.Size(277, 3);
            marqueeProgressBarControl1.TabIndex = 4;
            // 
            // progressPanel1
            // 
            progressPanel1.Appearance.BackColor = System.Drawing.Color.Transparent;
            progressPanel1.Appearance.Options.UseBackColor = true;
            progressPanel1.Caption = "Por favor aguarde";
            progressPanel1.ContentAlignment = System.Drawing.ContentAlignment.TopCenter;
            progressPanel1.Description = "Baixando atualização...";
            progressPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            progressPanel1.Location = new System.Drawing.Point(86, 17);
            progressPanel1.Name = "progressPanel1";
            progressPanel1.Size = new System.Drawing.Size(277, 57);
            progressPanel1.TabIndex = 5;
            progressPanel1.Text = "progressPanel1";
            progressPanel1.WaitAnimationType = DevExpress.Utils.Animation.WaitingAnimatorType.Progress;
            // 
            // ProgressForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(449, 118);
            ControlBox = false;
            Controls.Add(marqueeProgressBarControl1);
            Controls.Add(progressPanel1);
            Controls.Add(svgImageBox2);
            Controls.Add(svgImageBox1);
            Font = new System.Drawing.Font("Segoe UI", 8.25F);
            FormBorderEffect = DevExpress.XtraEditors.FormBorderEffect.Shadow;
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            Name = "ProgressForm";
            Padding = new System.Windows.Forms.Padding(17);
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Baixando atualização";
            TopMost = true;
            ((System.ComponentModel.ISupportInitialize)svgImageBox1).EndInit();
            ((System.ComponentModel.ISupportInitialize)svgImageBox2).EndInit();
            ((System.ComponentModel.ISupportInitialize)marqueeProgressBarControl1.Properties).EndInit();
            ResumeLayout(false);

        }

        #endregion
    }
}
