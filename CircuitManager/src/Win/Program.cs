/*
 * Starts the program: with --auditoria-layout among the arguments it runs the layout audit and
 * returns its result; otherwise it gets the connection string, hands it to the login preferences,
 * then builds, sets up and starts the Windows application, returning 0.
 */
using CircuitManager.Helpers;
using CircuitManager.Module.Security;
using DevExpress.ExpressApp.Win;

namespace CircuitManager.Win;

internal static class Program
{
    /// <summary>Runs Win/AuditoriaLayout instead of the program: --auditoria-layout [report file] [maximum width].</summary>
    private const string ChaveAuditoria = "--auditoria-layout";

    [STAThread]
    private static int Main(string[] args)
    {
        // Relative paths, such as the default report name, then resolve against the program's
        // folder rather than the launch folder.
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        int auditoria = Array.IndexOf(args, ChaveAuditoria);
        if (auditoria >= 0)
        {
            string relatorio = args.Length > auditoria + 1 ? args[auditoria + 1] : "AuditoriaLayout.txt";
            // A missing or non-numeric width gives 0; "--auditoria-layout out.txt 1200" gives
            // report out.txt and width 1200.
            int largura = args.Length > auditoria + 2 && int.TryParse(args[auditoria + 2], out int valor) ? valor : 0;
            return AuditoriaLayout.Executar(relatorio, largura);
        }

        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        // A fresh install (Publish still false) gets its own database key, kept protected in the config.
        string connectionString = ConfigurationEncryptionHelper.GetConnectionString(fullinstall: !ConfigurationEncryptionHelper.PublishValue());
        PreferenciasLogin.BancoAtual = () => connectionString;

        using WinApplication application = ApplicationBuilder.BuildApplication(connectionString);
        application.Setup();
        application.Start();
        return 0;
    }
}
