/*
 * Shows a tutorial web page in a WebView2 control under a ribbon, kept on top of other windows,
 * and stops a local LearnServer once the page is blanked on close.
 */
using CircuitManager.Helpers;
using CircuitManager.Module.BusinessObjects;
using DevExpress.XtraBars.Ribbon;
using Microsoft.Web.WebView2.WinForms;
using Timer = System.Windows.Forms.Timer;

namespace CircuitManager.Forms;

public partial class TutorialForm : RibbonForm
{
    private LearnServer server = new LearnServer("http://localhost:8080/");

    public TutorialForm(bool tranking = false, bool escola = false)
    {
        InitializeComponent();

        // This call is not awaited, so the constructor returns before the browser core is ready.
        InitializeWebView();

        this.SizeChanged += (s, e) =>
        {
            if (WindowState == FormWindowState.Maximized)
            {
                panelControl.Top = 48;
            }
            else
            {
                panelControl.Top = 40;
            }
        };

        this.FormClosed += async (s, e) =>
        {
            // The page is unloaded and given half a second before the server stops.
            webView.Source = new Uri("about:blank");

            await Task.Delay(500);

            await server.Stop();
        };

        this.TopMost = true;
    }

    private async void InitializeWebView()
    {
        try
        {
            var env = await WebView2EnvironmentHelper.CreateAsync();

            // The core must be created with this environment before Source is set.
            await webView.EnsureCoreWebView2Async(env);

            webView.Source = new Uri("https://tutorial.example/");

            await webView.EnsureCoreWebView2Async();
        }
        catch
        {
        }
    }
}
