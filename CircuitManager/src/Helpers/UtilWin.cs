/*
 * Opens folders and files through the Windows shell, and shows PDFs in the app's own viewer form.
 */
using System.Diagnostics;
using System.IO;
using CircuitManager.Forms;

namespace CircuitManager.Helpers;

public static class UtilWin
{
    public static void ProcessPathStart(string path, string arguments = "")
    {
        ProcessStartInfo start;
        // A folder goes to explorer.exe, with the path quoted so that spaces survive, followed by
        // any extra arguments.
        if (Directory.Exists(path ))
        {
            start = new()
            {
                FileName = "explorer.exe",
                Arguments = "\"" + path + "\" " + arguments,
                UseShellExecute = true
            };
        } else
        {
            // Any other path goes to the shell, which opens it with its associated program.
            start = new()
            {
                FileName = path,
                Arguments = arguments,
                UseShellExecute = true
            };
        }
         
        Process.Start(start);
    }

    public static void ProcessStart(string filename, string arguments = "")
    {
        // The form is shown modelessly, so this returns at once.
        PDFViewerForm f= new(filename);
        f.Show();
    }
}
