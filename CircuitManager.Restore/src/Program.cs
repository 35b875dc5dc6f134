using System.Diagnostics;
using CircuitManager.Helpers;
using Microsoft.Data.Sqlite;

namespace CircuitManager.Restore;

/// <summary>
/// Espera o Circuit Manager fechar e restaura no banco dele (CircuitManager.dbs, na mesma pasta) um
/// backup (/type=backup: a cópia do banco, já com a chave do programa) ou uma exportação
/// (/type=export: um banco com a sua própria chave, /key, que passa a usar a chave do programa).
/// Tudo o que faz fica em %APPDATA%\CircuitManager\CircuitManagerRestore.log.
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        var argumentos = args.Where(a => a.StartsWith("/") && a.Contains('='))
            .ToDictionary(a => a.Substring(1, a.IndexOf('=') - 1).ToLowerInvariant(), a => a.Substring(a.IndexOf('=') + 1).Trim('"'));
        argumentos.TryGetValue("type", out string tipo);
        argumentos.TryGetValue("source", out string origem);
        try
        {
            Registrar($"Restauração pedida: tipo {tipo}, origem \"{origem}\".");
            if (tipo is not ("backup" or "export") || string.IsNullOrEmpty(origem) || !File.Exists(origem))
            {
                throw new ArgumentException("Informe /type=backup|export e um /source existente.");
            }
            if (argumentos.TryGetValue("pid", out string pid) && int.TryParse(pid, out int id))
            {
                Esperar(id);
            }
            string pasta = AppDomain.CurrentDomain.BaseDirectory;
            string banco = Path.Combine(pasta, "CircuitManager.dbs");
            if (File.Exists(banco))
            {
                File.Copy(banco, banco + ".antes-da-restauracao", true);
            }
            if (tipo == "backup")
            {
                File.Copy(origem, banco, true);
            }
            else
            {
                string temporario = Path.Combine(pasta, "CircuitManager.restauracao");
                File.Copy(origem, temporario, true);
                SQLitePCL.Batteries.Init();
                using (var conexao = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = temporario, Password = argumentos["key"], Pooling = false }.ToString()))
                {
                    conexao.Open();
                    using var comando = conexao.CreateCommand();
                    comando.CommandText = "PRAGMA rekey = '" + ChaveDoPrograma(pasta).Replace("'", "''") + "';";
                    comando.ExecuteNonQuery();
                }
                File.Copy(temporario, banco, true);
                File.Delete(temporario);
            }
            Registrar("Restauração concluída. Abra o Circuit Manager de novo.");
            return 0;
        }
        catch (Exception erro)
        {
            Registrar("Falha na restauração: " + erro);
            return 1;
        }
    }

    private static void Esperar(int id)
    {
        try
        {
            using Process processo = Process.GetProcessById(id);
            Registrar($"Esperando o Circuit Manager (processo {id}) fechar.");
            processo.WaitForExit(120000);
        }
        catch (ArgumentException)
        {
            // Already gone.
        }
    }

    /// <summary>A chave do banco do programa, lida da configuração dele (CircuitManager.exe.config) pelo próprio programa.</summary>
    private static string ChaveDoPrograma(string pasta)
    {
        var dominio = AppDomain.CreateDomain("CircuitManager", null, new AppDomainSetup
        {
            ApplicationBase = pasta,
            ConfigurationFile = Path.Combine(pasta, "CircuitManager.exe.config"),
        });
        try
        {
            var leitor = (LeitorChave)dominio.CreateInstanceAndUnwrap(typeof(LeitorChave).Assembly.FullName, typeof(LeitorChave).FullName);
            return leitor.Chave();
        }
        finally
        {
            AppDomain.Unload(dominio);
        }
    }

    private static void Registrar(string mensagem)
    {
        string pasta = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CircuitManager");
        Directory.CreateDirectory(pasta);
        File.AppendAllText(Path.Combine(pasta, "CircuitManagerRestore.log"), $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [Restore] {mensagem}{Environment.NewLine}");
    }
}

public sealed class LeitorChave : MarshalByRefObject
{
    public string Chave() => DatabaseHelper.GetDatabaseKeyFromConnectionString(ConfigurationEncryptionHelper.GetConnectionString());
}
