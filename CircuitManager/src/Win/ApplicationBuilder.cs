/*
 * Builds the Windows Forms application for a connection string. It adds the program's module and
 * registers this assembly so its controllers are loaded. It sets complex security with
 * ApplicationUser and PermissionPolicyRole, and the logon goes through CircuitAuthentication.
 */
using CircuitManager.Module;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Security;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Win;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;

namespace CircuitManager.Win;

public static class ApplicationBuilder
{
    /// <summary>The application with the module, the program's own controllers and the circuit logon.</summary>
    public static WinApplication BuildApplication(string connectionString)
    {
        var application = new CircuitManagerWindowsFormsApplication { ConnectionString = connectionString };
        application.Modules.Add(new CircuitManagerModule());
        application.ControllerAssemblies.Add(typeof(ApplicationBuilder).Assembly);
        application.Security = new SecurityStrategyComplex(typeof(ApplicationUser), typeof(PermissionPolicyRole), new CircuitAuthentication());
        return application;
    }
}
