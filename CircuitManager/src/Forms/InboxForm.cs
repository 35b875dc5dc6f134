/*
 * Shows an inbox web page in an embedded WebView2 next to a list of email drafts, and sends those
 * drafts through an InboxService built on that browser. The constructor builds the layout, starts
 * the browser setup without waiting for it, and wires the list's HTML click handler. SetDrafts
 * fills the shared _drafts collection, which the list displays and both send paths pass to
 * InboxService.CreateDrafts. After a send, the list's visibility follows how many drafts remain,
 * and the service can also toggle the list through its ProgressPanelHandler event. A progress
 * overlay covers the form while a single draft is sent.
 */
using CircuitManager.Controllers.Email;
using CircuitManager.Helpers;
using DevExpress.Xpo;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout.Utils;
using DevExpress.XtraPdfViewer;
using DevExpress.XtraSplashScreen;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Drawing.Printing;
using System.Threading.Tasks;

namespace CircuitManager.Forms
{
    public class InboxForm : RibbonForm
    {
        /// <summary>
        /// Holds the overlay handle from the latest click so that the handler's finally block can
        /// close it.
        /// </summary>
        private IOverlaySplashScreenHandle handle = null!;
        /// <summary>
        /// One instance for the form's whole life, used both as the list's DataSource and as the
        /// argument to CreateDrafts.
        /// </summary>
        ObservableCollection<EmailDraft> _drafts = new ObservableCollection<EmailDraft>();
        
        /// <summary>
        /// It stays null until InitializeWebView finishes both awaits, so a send that runs earlier
        /// finds no service.
        /// </summary>
        private InboxService inboxService = null!;

        private System.ComponentModel.IContainer? components = null;
        private DevExpress.XtraEditors.DirectXFormContainerControl directxFormContainerControl1 = null!;
        private DevExpress.XtraBars.BarButtonItem barButtonItem1 = null!;
        private DevExpress.XtraBars.Ribbon.RibbonControl ribbonControl1 = null!;
        private DevExpress.XtraBars.Ribbon.RibbonPage ribbonPage2 = null!;
        private Microsoft.Web.WebView2.WinForms.WebView2 webView = null!;
        private DevExpress.XtraEditors.PanelControl panelControl1 = null!;
        private DevExpress.XtraEditors.ListBoxControl listBoxControl1 = null!;
        private DevExpress.Utils.Html.HtmlTemplate htmlTemplate1 = null!;

        public InboxForm()
        {
            InitializeComponent();
            InitializeWebView();
            // The list starts hidden and appears only once drafts or the service's event make it
            // visible.
            listBoxControl1.Visible = false;
            WindowState = FormWindowState.Maximized;
            // SizeChanged also fires on maximize and restore, which is the change the handler
            // tests for.
            this.SizeChanged += InboxForm_ResizeEnd;

            // Only the "btnExecute" element creates a draft, though any click shows and closes the
            // overlay. That draft is sent alone, then removed, and the list hides once empty.
            listBoxControl1.HtmlElementMouseClick += async (s, e) =>
            {
                try
                {
                    handle = ShowProgressPanel();
                    if (e.ElementId == "btnExecute")
                    {
                        var draft = e.Item as EmailDraft;
                        await inboxService.CreateDrafts(new ObservableCollection<EmailDraft>() { draft });
                        // Removal runs only after CreateDrafts completes. If it throws, the draft
                        // stays listed and finally still closes the overlay.
                        _drafts.Remove(draft);
                        listBoxControl1.Visible = _drafts.Count > 0;
                    }
                }
                finally
                {
                    CloseProgressPanel(handle);
                }
                
            };
        }

        IOverlaySplashScreenHandle ShowProgressPanel()
        {
            // The overlay is drawn over this form only and blocks its content until the handle is
            // closed.
            return SplashScreenManager.ShowOverlayForm(this); 
        }

        /// <summary>
        /// Closing waits one second after the work ends, so the overlay stays up at least that
        /// long. Callers do not wait for this, and a null handle is skipped.
        /// </summary>
        async void CloseProgressPanel(IOverlaySplashScreenHandle handle)
        {
            await Task.Delay(1000);
            if(handle != null) SplashScreenManager.CloseOverlayForm(handle);
        }

        /// <summary>
        /// This runs on every SizeChanged, not only at resize end. Top is 48 when maximized and 40
        /// otherwise, matching the designer value.
        /// </summary>
        private void InboxForm_ResizeEnd(object? sender, EventArgs e)
        {
            if(this.WindowState == FormWindowState.Maximized)
            {
                panelControl1.Top = 48;
            }
            else
            {
                panelControl1.Top = 40;
            }
            
            
        }

        /// <summary>
        /// This refills the existing collection rather than replacing it, so the binding and the
        /// click handler keep working on the same instance.
        /// </summary>
        public void SetDrafts(List<EmailDraft> drafts)
        {
            _drafts.Clear();
            foreach (var draft in drafts) 
            {
                _drafts.Add(draft);
            }
            listBoxControl1.Visible = _drafts.Count > 0;
            // Binding the collection lets later removals in the click handler update the list
            // without rebinding.
            listBoxControl1.DataSource = _drafts;
            listBoxControl1.Visible = false;
        }


        /// <summary>
        /// The environment and core must exist before Source is set. inboxService is assigned only
        /// after both awaits finish.
        /// </summary>
        private async void InitializeWebView()
        {
            var env = await WebView2EnvironmentHelper.CreateAsync();
            await webView.EnsureCoreWebView2Async(env);
            // If the InboxUrl key is missing from the app settings, the Uri constructor gets null
            // and throws.
            webView.Source = new Uri(ConfigurationManager.AppSettings["InboxUrl"]);

            inboxService = new InboxService(webView);
            // From here on the service decides when the draft list is shown or hidden.
            inboxService.ProgressPanelHandler += (s, visible) =>
            {
                listBoxControl1.Visible = visible;
            };
        }

        private void draftButton_Click(object sender, EventArgs e)
        {
            CreateDraft();
        }

        /// <summary>
        /// All listed drafts go out in one call, and the list stays visible only if some remain.
        /// </summary>
        private async void CreateDraft()
        {
            await inboxService.CreateDrafts(_drafts);
            listBoxControl1.Visible = _drafts.Count > 0;
        }

        /// <summary>
        /// Gives code outside the form access to the embedded browser.
        /// </summary>
        public WebView2 WebViewControl => webView;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The ribbon sits at the top, and the panel below it at y 40 holds the web view filling
        /// the space and the draft list docked right at 226 pixels wide. The form is TopMost, and
        /// the list item layout comes from the resource HTML template.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InboxForm));
            directxFormContainerControl1 = new DevExpress.XtraEditors.DirectXFormContainerControl();
            barButtonItem1 = new DevExpress.XtraBars.BarButtonItem();
            ribbonControl1 = new DevExpress.XtraBars.Ribbon.RibbonControl();
            ribbonPage2 = new DevExpress.XtraBars.Ribbon.RibbonPage();
            webView = new Microsoft.Web.WebView2.WinForms.WebView2();
            panelControl1 = new DevExpress.XtraEditors.PanelControl();
            listBoxControl1 = new DevExpress.XtraEditors.ListBoxControl();
            htmlTemplate1 = new DevExpress.Utils.Html.HtmlTemplate();
            ((System.ComponentModel.ISupportInitialize)ribbonControl1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)webView).BeginInit();
            ((System.ComponentModel.ISupportInitialize)panelControl1).BeginInit();
            panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)listBoxControl1).BeginInit();
            SuspendLayout();
            // 
            // directxFormContainerControl1
            // 
            directxFormContainerControl1.Location = new Point(1, 31);
            directxFormContainerControl1.Name = "directxFormContainerControl1";
            directxFormContainerControl1.Size = new Size(689, 441);
            directxFormContainerControl1.TabIndex = 0;
            // 
            // barButtonItem1
            // 
            barButtonItem1.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Right;
            barButtonItem1.Caption = "barButtonItem1";
            barButtonItem1.Id = 0;
            barButtonItem1.Name = "barButtonItem1";
            // 
            // ribbonControl1
            // 
            ribbonControl1.ExpandCollapseItem.Id = 0;
            ribbonControl1.Items.AddRange(new DevExpress.XtraBars.BarItem[] { ribbonControl1.ExpandCollapseItem });
            ribbonControl1.Location = new Point(0, 0);
            ribbonControl1.MaxItemId = 2;
            ribbonControl1.Name = "ribbonControl1";
            ribbonControl1.OptionsAnimation.PageCategoryShowAnimation = DevExpress.Utils.DefaultBoolean.False;
            ribbonControl1.OptionsPageCategories.ShowCaptions = false;
            ribbonControl1.ShowDisplayOptionsMenuButton = DevExpress.Utils.DefaultBoolean.False;
            ribbonControl1.ShowExpandCollapseButton = DevExpress.Utils.DefaultBoolean.False;
            ribbonControl1.ShowMoreCommandsButton = DevExpress.Utils.DefaultBoolean.False;
            ribbonControl1.ShowPageHeadersInFormCaption = DevExpress.Utils.DefaultBoolean.False;
            ribbonControl1.ShowPageHeadersMode = DevExpress.XtraBars.Ribbon.ShowPageHeadersMode.Show;
            ribbonControl1.ShowPageKeyTipsMode = DevExpress.XtraBars.Ribbon.ShowPageKeyTipsMode.Show;
            ribbonControl1.ShowQatLocationSelector = false;
            ribbonControl1.ShowToolbarCustomizeItem = false;
            ribbonControl1.Size = new Size(1055, 98);
            ribbonControl1.Toolbar.ShowCustomizeItem = false;
            ribbonControl1.ToolbarLocation = DevExpress.XtraBars.Ribbon.RibbonQuickAccessToolbarLocation.Below;
            // 
            // ribbonPage2
            // 
            ribbonPage2.Name = "ribbonPage2";
            ribbonPage2.Text = "ribbonPage2";
            // 
            // webView
            // 
            webView.AllowExternalDrop = true;
            webView.CreationProperties = null;
            webView.DefaultBackgroundColor = Color.Empty;
            webView.Dock = DockStyle.Fill;
            webView.Location = new Point(0, 0);
            webView.Name = "webView";
            webView.Size = new Size(829, 435);
            webView.TabIndex = 9;
            webView.ZoomFactor = 1D;
            // 
            // panelControl1
            // 
            panelControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            panelControl1.Controls.Add(webView);
            panelControl1.Controls.Add(listBoxControl1);
            panelControl1.Location = new Point(0, 40);
            panelControl1.Name = "panelControl1";
            panelControl1.Size = new Size(1055, 435);
            panelControl1.TabIndex = 11;
            // 
            // listBoxControl1
            // 
            listBoxControl1.Cursor = Cursors.Hand;
            listBoxControl1.Dock = DockStyle.Right;
            listBoxControl1.HtmlTemplates.AddRange(new DevExpress.Utils.Html.HtmlTemplate[] { htmlTemplate1 });
            listBoxControl1.ItemAutoHeight = true;
            listBoxControl1.Location = new Point(829, 0);
            listBoxControl1.Name = "listBoxControl1";
            listBoxControl1.Size = new Size(226, 435);
            listBoxControl1.TabIndex = 13;
            // 
            // htmlTemplate1
            // 
            htmlTemplate1.Name = "htmlTemplate1";
            htmlTemplate1.Styles = resources.GetString("htmlTemplate1.Styles");
            htmlTemplate1.Template = resources.GetString("htmlTemplate1.Template");
            // 
            // InboxForm
            // 
            Appearance.Options.UseFont = true;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1055, 473);
            Controls.Add(panelControl1);
            Controls.Add(ribbonControl1);
            Font = new Font("Segoe UI", 8.25F);
            FormBorderEffect = DevExpress.XtraEditors.FormBorderEffect.Default;
            IconOptions.SvgImage = CircuitManager.Properties.Resources.outlook;
            IconOptions.SvgImageColorizationMode = DevExpress.Utils.SvgImageColorizationMode.Full;
            Name = "InboxForm";
            Ribbon = ribbonControl1;
            Text = "Caixa de Entrada";
            TopMost = true;
            ((System.ComponentModel.ISupportInitialize)ribbonControl1).EndInit();
            ((System.ComponentModel.ISupportInitialize)webView).EndInit();
            ((System.ComponentModel.ISupportInitialize)panelControl1).EndInit();
            panelControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)listBoxControl1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }

}
