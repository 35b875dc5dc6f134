/*
 * Creates a WebView2 environment with the default runtime, user data folder and options.
 */
using Microsoft.Web.WebView2.Core;
using System.Threading.Tasks;

namespace CircuitManager.Helpers;

public static class WebView2EnvironmentHelper
{
    public static Task<CoreWebView2Environment> CreateAsync() 
    {
        // Ambiente padrão do Windows
        return CoreWebView2Environment.CreateAsync();
    }
}
