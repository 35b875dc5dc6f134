// Stand-in for the Windows shell's explorer.exe, which the program starts to show a folder ("explorer.exe <folder>")
// or a saved file ("explorer.exe /select,<file>"). There is no Windows shell here: the folder goes to the desktop's
// opener (xdg-open) when there is one, and otherwise nothing is shown.
using System.Diagnostics;
using System.IO;

static class Program
{
    static int Main(string[] args)
    {
        string alvo = string.Join(" ", args).Trim();
        if (alvo.StartsWith("/select,"))
        {
            alvo = Path.GetDirectoryName(alvo.Substring("/select,".Length).Trim('"'));
        }
        alvo = alvo.Trim('"');
        try
        {
            Process.Start(new ProcessStartInfo("xdg-open", "\"" + alvo + "\"") { UseShellExecute = false })?.Dispose();
        }
        catch (System.ComponentModel.Win32Exception)
        {
            // No desktop opener on this machine.
        }
        return 0;
    }
}
