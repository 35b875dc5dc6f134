/*
 * Hosts a WebView2 inside a ribbon form and passes it, with the four constructor flags, to a
 * HubService that drives it. The form relays the service's object updates to its own subscribers
 * and exposes the congregation and persons roots the service holds.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Svg;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;
using Microsoft.Web.WebView2.WinForms;
using CircuitManager.Models.Imports;

namespace CircuitManager.Forms
{
    public class HubForm : RibbonForm, IHubForm
    {
        public delegate void ObjectUpdate(object obj);

        private Controllers.Email.HubService hubService = null;

        private IContainer components = null;
        private WebView2 webView;
        private RibbonControl ribbonControl1;
        private PanelControl panelControl;

        public event ObjectUpdate OnObjectUpdate;

        public HubForm(bool tranking = false, bool escola = false, bool congresso = false, bool detalhes = false)
        {
         
            InitializeComponent();

            // The service is created after InitializeComponent because webView is null until then.
            hubService = new Controllers.Email.HubService(this, webView, tranking, escola, congresso, detalhes);

            // Keeps the web panel below the caption and ribbon: 48 pixels from the top when
            // maximized, otherwise the 40 set in InitializeComponent.
            SizeChanged += (s, e) => {
                if (WindowState == FormWindowState.Maximized)
                {
                    panelControl.Top = 48;
                } else
                {
                    panelControl.Top = 40;
                }
            };

            hubService.OnObjectUpdate += HandleObjectUpdate;
        }

        /// <summary>
        /// Re-raises each service update to this form's subscribers, and does nothing when none are
        /// attached.
        /// </summary>
        private void HandleObjectUpdate(object obj)
        {
            OnObjectUpdate?.Invoke(obj);
        }

        public CongregationImportRoot CongregationsImportRoot
        {
            get
            {
                return hubService.CongregationRoot;
            }
        }

        public PersonsImportRoot PersonsRoot
        {
            get
            {
                return hubService.PersonsRoot;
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(HubForm));
            this.webView = new WebView2();
            this.ribbonControl1 = new RibbonControl();
            this.panelControl = new PanelControl();
            ((ISupportInitialize)(this.webView)).BeginInit();
            ((ISupportInitialize)(this.ribbonControl1)).BeginInit();
            ((ISupportInitialize)(this.panelControl)).BeginInit();
            this.panelControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // webView
            // 
            this.webView.AllowExternalDrop = true;
            this.webView.CreationProperties = null;
            this.webView.DefaultBackgroundColor = Color.Empty;
            this.webView.Dock = DockStyle.Fill;
            this.webView.Location = new Point(0, 0);
            this.webView.Name = "webView";
            this.webView.Size = new Size(906, 526);
            this.webView.TabIndex = 10;
            this.webView.ZoomFactor = 1D;
            // 
            // ribbonControl1
            // 
            this.ribbonControl1.ExpandCollapseItem.Id = 0;
            this.ribbonControl1.Items.AddRange(new BarItem[] {
            this.ribbonControl1.ExpandCollapseItem});
            this.ribbonControl1.Location = new Point(0, 0);
            this.ribbonControl1.MaxItemId = 1;
            this.ribbonControl1.Name = "ribbonControl1";
            this.ribbonControl1.ShowApplicationButton = DefaultBoolean.False;
            this.ribbonControl1.ShowDisplayOptionsMenuButton = DefaultBoolean.False;
            this.ribbonControl1.ShowExpandCollapseButton = DefaultBoolean.False;
            this.ribbonControl1.ShowMoreCommandsButton = DefaultBoolean.False;
            this.ribbonControl1.ShowPageHeadersInFormCaption = DefaultBoolean.False;
            this.ribbonControl1.ShowPageHeadersMode = ShowPageHeadersMode.Hide;
            this.ribbonControl1.ShowPageKeyTipsMode = ShowPageKeyTipsMode.Hide;
            this.ribbonControl1.ShowQatLocationSelector = false;
            this.ribbonControl1.ShowToolbarCustomizeItem = false;
            this.ribbonControl1.Size = new Size(906, 69);
            this.ribbonControl1.Toolbar.ShowCustomizeItem = false;
            // 
            // panelControl
            // 
            this.panelControl.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.panelControl.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl.Controls.Add(this.webView);
            this.panelControl.Location = new Point(0, 40);
            this.panelControl.Name = "panelControl";
            this.panelControl.Size = new Size(906, 526);
            this.panelControl.TabIndex = 12;
            // 
            // HubForm
            // 
            this.Appearance.BackColor = Color.FromArgb(55, 52, 51);
            this.Appearance.Options.UseBackColor = true;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(906, 565);
            this.Controls.Add(this.panelControl);
            this.Controls.Add(this.ribbonControl1);
            this.IconOptions.SvgImage = ((SvgImage)(resources.GetObject("HubForm.IconOptions.SvgImage")));
            this.MdiChildrenMinimizedAnchorBottom = false;
            this.Name = "HubForm";
            this.Ribbon = this.ribbonControl1;
            this.Text = "JW HUB";
            this.WindowState = FormWindowState.Maximized;
            ((ISupportInitialize)(this.webView)).EndInit();
            ((ISupportInitialize)(this.ribbonControl1)).EndInit();
            ((ISupportInitialize)(this.panelControl)).EndInit();
            this.panelControl.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #region IHubForm implementation

        /// <summary>
        /// Explicit interface member that forwards to the form's own DialogResult.
        /// </summary>
        DialogResult IHubForm.DialogResult
        {
            get { return this.DialogResult; }
            set { this.DialogResult = value; }
        }

        #endregion
    }
}
