/*
 * Sets up the program's Windows Forms application. The constructor publishes the instance and
 * updates the database whenever its version differs. It also reads the first-access flag before
 * the logon window's controllers are made, and shows the donation prompt once the main window
 * appears.
 */
using CircuitManager.Forms;
using CircuitManager.Module.Helpers;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Win;

namespace CircuitManager.Win;

public class CircuitManagerWindowsFormsApplication : WinApplication
{
    public CircuitManagerWindowsFormsApplication()
    {
        // Instance holds the most recently constructed application and is null until one is
        // created.
        Instance = this;
        ApplicationName = "CircuitManager";
        DatabaseVersionMismatch += (s, e) =>
        {
            // Handling the mismatch after running the updater lets the start-up go on with the
            // upgraded database instead of ending with the version error.
            e.Updater.Update();
            e.Handled = true;
        };
        // The logon screen asks for a new circuit and password while no user exists yet.
        CreateCustomLogonWindowControllers += (s, e) =>
        {
            using IObjectSpace objectSpace = CreateObjectSpace(typeof(object));
            // The object space is opened only to read this flag and is disposed when the handler
            // returns.
            AppInformation.FirstAccess = UpdaterUserHelper.GetFirstAccess(objectSpace);
        };
        CustomizeTemplate += (s, e) =>
        {
            // Only the main application window gets the Shown handler, so the prompt is not
            // repeated for detail or popup windows.
            if (e.Context == TemplateContext.ApplicationWindow && e.Template is Form janela)
            {
                janela.Shown += (o, a) => Donate.ExibirNaAbertura(janela);
            }
        };
    }

    public static CircuitManagerWindowsFormsApplication Instance { get; private set; }
}
