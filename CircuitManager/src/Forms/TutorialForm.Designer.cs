using DevExpress.Persistent.Validation;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.Utils.Svg;
using DevExpress.XtraBars;
using DevExpress.XtraBars.ToolbarForm;
using DevExpress.XtraBars.Utils;

namespace CircuitManager.Forms;

partial class TutorialForm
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HubForm));
			webView = new Microsoft.Web.WebView2.WinForms.WebView2();
			ribbonControl1 = new DevExpress.XtraBars.Ribbon.RibbonControl();
			panelControl = new DevExpress.XtraEditors.PanelControl();
			((System.ComponentModel.ISupportInitialize)webView).BeginInit();
			((System.ComponentModel.ISupportInitialize)ribbonControl1).BeginInit();
			((System.ComponentModel.ISupportInitialize)panelControl).BeginInit();
			panelControl.SuspendLayout();
			SuspendLayout();
			// 
			// webView
			// 
			webView.AllowExternalDrop = true;
			webView.CreationProperties = null;
			webView.DefaultBackgroundColor = System.Drawing.Color.Empty;
			webView.Dock = System.Windows.Forms.DockStyle.Fill;
			webView.Location = new System.Drawing.Point(0, 0);
			webView.Name = "webView";
			webView.Size = new System.Drawing.Size(906, 526);
			webView.TabIndex = 10;
			webView.ZoomFactor = 1D;
			// 
			// ribbonControl1
			// 
			ribbonControl1.ExpandCollapseItem.Id = 0;
			ribbonControl1.Items.AddRange(new DevExpress.XtraBars.BarItem[] { ribbonControl1.ExpandCollapseItem });
			ribbonControl1.Location = new System.Drawing.Point(0, 0);
			ribbonControl1.MaxItemId = 1;
			ribbonControl1.Name = "ribbonControl1";
			ribbonControl1.ShowApplicationButton = DefaultBoolean.True;
			ribbonControl1.ShowDisplayOptionsMenuButton = DefaultBoolean.True;
			ribbonControl1.ShowExpandCollapseButton = DefaultBoolean.True;
			ribbonControl1.ShowMoreCommandsButton = DefaultBoolean.True;
			ribbonControl1.ShowPageHeadersInFormCaption = DefaultBoolean.True;
			ribbonControl1.ShowPageHeadersMode = DevExpress.XtraBars.Ribbon.ShowPageHeadersMode.ShowOnMultiplePages;
			ribbonControl1.ShowPageKeyTipsMode = DevExpress.XtraBars.Ribbon.ShowPageKeyTipsMode.ShowOnMultiplePages;
			ribbonControl1.ShowQatLocationSelector = false;
			ribbonControl1.ShowToolbarCustomizeItem = false;
			ribbonControl1.Size = new System.Drawing.Size(906, 69);
			ribbonControl1.Toolbar.ShowCustomizeItem = false;
			// 
			// panelControl
			// 
			panelControl.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right;
			panelControl.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			panelControl.Controls.Add(webView);
			panelControl.Location = new System.Drawing.Point(0, 40);
			panelControl.Name = "panelControl";
			panelControl.Size = new System.Drawing.Size(906, 526);
			panelControl.TabIndex = 12;
			// 
			// HubForm
			// 
			Appearance.BackColor = System.Drawing.Color.FromArgb(55, 52, 51);
			Appearance.Options.UseBackColor = true;
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(906, 565);
			Controls.Add(panelControl);
			Controls.Add(ribbonControl1);
			IconOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("HubForm.IconOptions.SvgImage");
			MdiChildrenMinimizedAnchorBottom = false;
			Name = "HubForm";
			Ribbon = ribbonControl1;
			Text = "JW HUB";
			WindowState = FormWindowState.Maximized;
			((System.ComponentModel.ISupportInitialize)webView).EndInit();
			((System.ComponentModel.ISupportInitialize)ribbonControl1).EndInit();
			((System.ComponentModel.ISupportInitialize)panelControl).EndInit();
			panelControl.ResumeLayout(false);
			ResumeLayout(false);
			PerformLayout();
	}

	#endregion

	private Microsoft.Web.WebView2.WinForms.WebView2 webView;
	private DevExpress.XtraBars.Ribbon.RibbonControl ribbonControl1;
	private DevExpress.XtraEditors.PanelControl panelControl;
}
