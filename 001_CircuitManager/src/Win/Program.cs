namespace CircuitManager.Win;

internal static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        // The start (connection, database update, logon and main window) is not joined yet.
        Console.Error.WriteLine("CircuitManager: a inicialização do programa ainda não está ligada nesta versão.");
        return 1;
    }
}
