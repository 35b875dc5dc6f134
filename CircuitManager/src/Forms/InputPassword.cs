/*
 * A modal dialog asks for a key, checks that it is not blank when Ok is pressed, and exposes the
 * entered text through Senha. The constructor sets the title and switches validation to manual. It
 * then either removes the generate button and warning label, or pre-fills a new GUID that the
 * glyph button can regenerate. Cancel closes the dialog through the button's own DialogResult,
 * without any validation.
 */
using DevExpress.XtraEditors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CircuitManager.Forms
{
    public class InputPassword : DevExpress.XtraEditors.XtraForm
    {
        private System.ComponentModel.IContainer? components = null;
        private DevExpress.XtraEditors.PanelControl panelControl1 = null!;
        private DevExpress.XtraEditors.SimpleButton btnOk = null!;
        private DevExpress.XtraEditors.SimpleButton btnCancel = null!;
        private DevExpress.XtraEditors.DXErrorProvider.DXValidationProvider dxValidationProvider1 = null!;
        private DevExpress.XtraEditors.LabelControl labelTitle = null!;
        private DevExpress.XtraLayout.LayoutControl layoutControl1 = null!;
        private DevExpress.XtraLayout.LayoutControlGroup Root = null!;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem3 = null!;
        private DevExpress.XtraEditors.ButtonEdit txtSenha = null!;
        private DevExpress.XtraEditors.LabelControl labelAlert = null!;

        public InputPassword(string title = "Informe uma chave segura.", bool showButton = false)
        {
            InitializeComponent();
            this.Text = title;
            this.labelTitle.Text = title;
            // Manual mode overrides the Auto mode set in InitializeComponent, so the rule is
            // checked only when btnOk_Click calls Validate, not when focus leaves the editor.
            this.dxValidationProvider1.ValidationMode = DevExpress.XtraEditors.DXErrorProvider.ValidationMode.Manual;
            var rule = new DevExpress.XtraEditors.DXErrorProvider.ConditionValidationRule()
            {
                ConditionOperator = DevExpress.XtraEditors.DXErrorProvider.ConditionOperator.IsNotBlank,
                ErrorText = "Informe uma chave"
            };

            if (!showButton)
            {
                // This removes the only button added in InitializeComponent, so
                // txtSenha_ButtonClick cannot fire in this mode.
                txtSenha.Properties.Buttons.Clear();
                labelAlert.Visible=false;
            }
            else
            {
                txtSenha.EditValue = $"{Guid.NewGuid()}";
            }

            dxValidationProvider1.SetValidationRule(this.txtSenha, rule);
        }
        private void btnOk_Click(object sender, EventArgs e)
        {
            // If the field is blank, DialogResult stays None, so the form remains open and shows
            // the rule's error text.
            if (this.dxValidationProvider1.Validate())
            {
                this.DialogResult = DialogResult.OK;
            }
        }

        private void txtSenha_ButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
        {
            this.txtSenha.EditValue = Guid.NewGuid().ToString();
        }

        public string Senha
        {
            get
            {
                // Interpolation turns a null EditValue into an empty string rather than null.
                return $"{this.txtSenha.EditValue}";
            }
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
            components = new System.ComponentModel.Container();
            DevExpress.XtraEditors.Controls.EditorButtonImageOptions editorButtonImageOptions2 = new DevExpress.XtraEditors.Controls.EditorButtonImageOptions();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InputPassword));
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject1 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject2 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject3 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject4 = new DevExpress.Utils.SerializableAppearanceObject();
            panelControl1 = new DevExpress.XtraEditors.PanelControl();
            btnOk = new DevExpress.XtraEditors.SimpleButton();
            btnCancel = new DevExpress.XtraEditors.SimpleButton();
            dxValidationProvider1 = new DevExpress.XtraEditors.DXErrorProvider.DXValidationProvider(components);
            labelTitle = new DevExpress.XtraEditors.LabelControl();
            layoutControl1 = new DevExpress.XtraLayout.LayoutControl();
            txtSenha = new DevExpress.XtraEditors.ButtonEdit();
            Root = new DevExpress.XtraLayout.LayoutControlGroup();
            layoutControlItem3 = new DevExpress.XtraLayout.LayoutControlItem();
            labelAlert = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)panelControl1).BeginInit();
            panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dxValidationProvider1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControl1).BeginInit();
            layoutControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)txtSenha.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)Root).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem3).BeginInit();
            SuspendLayout();
            // 
            // panelControl1
            // 
            panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            panelControl1.Controls.Add(btnOk);
            panelControl1.Controls.Add(btnCancel);
            panelControl1.Location = new Point(33, 109);
            panelControl1.Name = "panelControl1";
            panelControl1.Size = new Size(416, 53);
            panelControl1.TabIndex = 3;
            // 
            // btnOk
            // 
            btnOk.Location = new Point(257, 16);
            btnOk.Name = "btnOk";
            btnOk.Size = new Size(75, 23);
            btnOk.TabIndex = 0;
            btnOk.Text = "&Ok";
            btnOk.Click += btnOk_Click;
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(338, 16);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 23);
            btnCancel.TabIndex = 0;
            btnCancel.Text = "&Cancelar";
            // 
            // dxValidationProvider1
            // 
            dxValidationProvider1.ValidationMode = DevExpress.XtraEditors.DXErrorProvider.ValidationMode.Auto;
            // 
            // labelTitle
            // 
            labelTitle.Appearance.Font = new Font("Segoe UI", 8.25F, FontStyle.Bold);
            labelTitle.Appearance.Options.UseFont = true;
            labelTitle.Appearance.Options.UseTextOptions = true;
            labelTitle.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            labelTitle.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            labelTitle.Location = new Point(35, 12);
            labelTitle.Name = "labelTitle";
            labelTitle.Size = new Size(414, 26);
            labelTitle.TabIndex = 5;
            labelTitle.Text = "Chave do banco";
            // 
            // layoutControl1
            // 
            layoutControl1.Controls.Add(txtSenha);
            layoutControl1.Location = new Point(23, 55);
            layoutControl1.Name = "layoutControl1";
            layoutControl1.Root = Root;
            layoutControl1.Size = new Size(438, 59);
            layoutControl1.TabIndex = 6;
            layoutControl1.Text = "layoutControl1";
            // 
            // txtSenha
            // 
            txtSenha.Location = new Point(58, 12);
            txtSenha.Name = "txtSenha";
            txtSenha.Properties.Appearance.Font = new Font("Segoe UI", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
            txtSenha.Properties.Appearance.ForeColor = Color.Red;
            txtSenha.Properties.Appearance.Options.UseFont = true;
            txtSenha.Properties.Appearance.Options.UseForeColor = true;
            editorButtonImageOptions2.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.False;
            editorButtonImageOptions2.EnableTransparency = false;
            editorButtonImageOptions2.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("editorButtonImageOptions2.SvgImage");
            editorButtonImageOptions2.SvgImageSize = new Size(30, 30);
            txtSenha.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] { new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph, "Gerar chave", -1, true, true, false, editorButtonImageOptions2, new DevExpress.Utils.KeyShortcut(Keys.None), serializableAppearanceObject1, serializableAppearanceObject2, serializableAppearanceObject3, serializableAppearanceObject4, "", null, null, DevExpress.Utils.ToolTipAnchor.Default) });
            txtSenha.Size = new Size(368, 30);
            txtSenha.StyleController = layoutControl1;
            txtSenha.TabIndex = 5;
            txtSenha.ButtonClick += txtSenha_ButtonClick;
            // 
            // Root
            // 
            Root.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            Root.GroupBordersVisible = false;
            Root.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] { layoutControlItem3 });
            Root.Name = "Root";
            Root.Size = new Size(438, 59);
            Root.TextVisible = false;
            // 
            // layoutControlItem3
            // 
            layoutControlItem3.Control = txtSenha;
            layoutControlItem3.Location = new Point(0, 0);
            layoutControlItem3.Name = "layoutControlItem3";
            layoutControlItem3.Size = new Size(418, 39);
            layoutControlItem3.Text = "Chave:";
            // 
            // labelAlert
            // 
            labelAlert.Appearance.ForeColor = Color.Red;
            labelAlert.Appearance.Options.UseForeColor = true;
            labelAlert.Appearance.Options.UseTextOptions = true;
            labelAlert.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            labelAlert.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            labelAlert.Location = new Point(35, 35);
            labelAlert.Name = "labelAlert";
            labelAlert.Size = new Size(414, 26);
            labelAlert.TabIndex = 5;
            labelAlert.Text = "Copie e guarde essa chave em um lugar seguro";
            // 
            // InputPassword
            // 
            Appearance.Options.UseFont = true;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(488, 173);
            Controls.Add(layoutControl1);
            Controls.Add(labelAlert);
            Controls.Add(labelTitle);
            Controls.Add(panelControl1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            IconOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("InputPassword.IconOptions.SvgImage");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "InputPassword";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Chave do banco";
            ((System.ComponentModel.ISupportInitialize)panelControl1).EndInit();
            panelControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)dxValidationProvider1).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControl1).EndInit();
            layoutControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)txtSenha.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)Root).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem3).EndInit();
            ResumeLayout(false);
        }
    }
}
