/*
 * Manages the SQLCipher-encrypted SQLite database file behind the application. It reads the path
 * and key out of a connection string, exports copies under a new key or in plain form, and takes
 * backups. Restores are handed to an external restore program, and StartRestore ends this process
 * once that program is running. It can also build an encrypted database from a plain one. Export
 * and restore show modal password dialogs and message boxes, and Export reads the live connection
 * string through ConfigurationEncryptionHelper.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics;
using DevExpress.XtraEditors;
using System.Windows;
using System.Windows.Forms;
using CircuitManager.Module.Helpers;
using Microsoft.Data.Sqlite;



namespace CircuitManager.Helpers;

public static class DatabaseHelper
{
    /// <summary>
    /// Returns the text after the first "Data Source=" up to the next semicolon, or null when that
    /// key is absent; the match is case-sensitive. For example, "XpoProvider=SQLite;Data
    /// Source=CircuitManager.dbs;Password=k" yields "CircuitManager.dbs".
    /// </summary>
    public static string GetDatabasePathFromConnectionString(string connectionString)
    {
        // Regex para encontrar o valor associado a "Data Source"
        string pattern = @"Data Source=([^;]+)";
        Match match = Regex.Match(connectionString, pattern);

        // Retorna o caminho do banco de dados, se encontrado
        return match.Success ? match.Groups[1].Value : null;
    }

    /// <summary>
    /// Uses the same pattern for "Password=": the value stops at the first semicolon, so a key
    /// containing ';' comes back cut short, and null means no password was found.
    /// </summary>
    public static string GetDatabaseKeyFromConnectionString(string connectionString)
    {
        // Regex para encontrar o valor associado a "Password"
        string pattern = @"Password=([^;]+)";
        Match match = Regex.Match(connectionString, pattern);

        // Retorna a senha do banco de dados, se encontrada
        return match.Success ? match.Groups[1].Value : null;
    }

    /// <summary>
    /// Writes an unencrypted copy beside the database with only the extension changed, so
    /// data\CircuitManager.dbs becomes data\CircuitManager.exp. The copy is unlocked with the key
    /// taken from the same connection string.
    /// </summary>
    public static void ExportInsegure(string connectionString)
    {
        var dbFile = GetDatabasePathFromConnectionString(connectionString);
        var expFile = Path.ChangeExtension(dbFile, ".exp");
        var senha = GetDatabaseKeyFromConnectionString(connectionString);
        ExportToPlainDatabase(dbFile, expFile, senha);
    }

    /// <summary>
    /// Exports the live database under a key the user chooses. The file is copied to
    /// CircuitManager.exp in the working directory, the copy is rekeyed and then placed in
    /// exportPath, so the running database keeps its own key. Nothing happens if the dialog is
    /// cancelled.
    /// </summary>
    public static void Export(string exportPath)
    {
        var entradaSenha = new Forms.InputPassword("Informe ou gere uma chave para o banco que será exportado", true);
        var expFile = "CircuitManager.exp";
        var dbFile = Util.GetDbFile();
        if (entradaSenha.ShowDialog() == DialogResult.OK)
        {
            try
            {
                var senha = entradaSenha.Senha;
                File.Copy(dbFile, expFile, true);
                // Points the connection at the copy: "XpoProvider=SQLite;Data
                // Source=CircuitManager.dbs;Password=k" becomes "Data
                // Source=CircuitManager.exp;Password=k". The XPO prefix is dropped because
                // SqliteConnection rejects unknown keywords.
                var teste = ConfigurationEncryptionHelper.GetConnectionString(false,false).Replace("XpoProvider=SQLite;", "").Replace(".dbs", ".exp");

                using (var connection = new SqliteConnection(teste))
                {
                    connection.Open(); // Lança exceção se a senha estiver errada

                    // The copy is still under the current key at this point; rekeying rewrites it
                    // under the user's key.
                    ReencryptDatabase(connection, senha);

                    connection.Close();
                }

                // Overwrites any earlier export with the same name in the target folder.
                File.Copy(expFile, Path.Combine(exportPath, expFile), true);

                XtraMessageBox.Show("Dados exportados com sucesso!", "Operação finalizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show($"Ocorreu um erro na exportação.\r\nErro: {ex.Message}", "Ocorreu um erro", MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
            finally
            {
                entradaSenha.Dispose();

                // The working copy is removed after both success and failure, and a failed delete
                // is ignored.
                if (File.Exists(expFile))
                {
                    try { File.Delete(expFile); } catch { }
                }
            }
        }
    }

    /// <summary>
    /// Exports the contents of an encrypted SQLite database to a plain (unencrypted) SQLite database using SQLCipher.
    /// </summary>
    /// <param name="encryptedDb">Path to the encrypted SQLite database file.</param>
    /// <param name="plainDb">Path to the plain SQLite database file to create.</param>
    /// <param name="password">Password to unlock the encrypted database.</param>
    public static void ExportToPlainDatabase(string encryptedDb, string plainDb, string password)
    {
        // Open the encrypted database
        using (var connection = new SqliteConnection($"Data Source={encryptedDb};Password={password};"))
        {
            connection.Open();

            using (var command = connection.CreateCommand())
            {
                // Attaching with an empty KEY makes the attached file unencrypted.
                // sqlcipher_export then copies every table and index from the opened encrypted
                // database into it, and the detach releases the new file.
                command.CommandText = "ATTACH DATABASE $plainDb AS plaintext KEY '';";
                command.Parameters.AddWithValue("$plainDb", plainDb ?? "");
                command.ExecuteNonQuery();
                command.Parameters.Clear();

                command.CommandText = "SELECT sqlcipher_export('plaintext');";
                command.ExecuteNonQuery();

                command.CommandText = "DETACH DATABASE plaintext;";
                command.ExecuteNonQuery();
            }
        }
    }

    private static void DecryptDatabase(SqliteConnection connection) //Método não está sendo utilizado.
    {
        using (var command = connection.CreateCommand())
        {
            command.CommandText = @"
PRAGMA key = '<database-key>';
ATTACH DATABASE $plainDb AS plaintext KEY '';
SELECT sqlcipher_export('plaintext');
DETACH DATABASE plaintext;
";
            command.Parameters.AddWithValue("$plainDb", $@"{Util.PathApplication()}\descriptografado.db");

            command.ExecuteNonQuery();
        }
    }

    private static void ReencryptDatabase(SqliteConnection connection, string newPassword)
    {
        using (var command = connection.CreateCommand())
        {
            // Places the key in the SQL text with each single quote doubled, so ab'c becomes
            // 'ab''c' and stays one literal; a null password yields an empty literal.
            command.CommandText = $"PRAGMA rekey = '{newPassword?.Replace("'", "''")}';";
            command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Copies the live database to a path the caller chooses, and does nothing when there is no
    /// database file. File.Copy throws if the target already exists, and that exception reaches the
    /// caller.
    /// </summary>
    public static void BackupAuto(string backupFilePath)
    {
        var arquivoBanco = Util.GetDbFile();
        if (File.Exists(arquivoBanco))
            File.Copy(arquivoBanco, backupFilePath);
    }

    public static void Backup(string backupPath)
    {
        try
        {
            // The yyyyMMddHHmmss stamp makes each backup name unique to the second and lets the
            // names sort by time.
            string backupFile = Path.Combine(backupPath, $"CircuitManager{DateTime.Now:yyyyMMddHHmmss}.dbs");
            File.Copy(Util.GetDbFile(), backupFile);

            XtraMessageBox.Show("Backup realizado com sucesso!", "Operação finalizada", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            XtraMessageBox.Show($"Não foi possível fazer o backup.\r\nErro: {ex.Message}", "Ocorreu um erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Only "export_type" is treated as an exported database, whose key must be checked first; any
    /// other value means a plain backup.
    /// </summary>
    public static void StartRestore(string backupFile, string type = "backup_type")
    {
        string? exportKey = null;
        if (type == "export_type")
        {
            var validation = ValidateExportKey(backupFile);
            if (!validation.keyOk)
            {
                return;
            }
            exportKey = validation.key;
        }

        // The program's folder; under Mono the process's main module is the runtime, not this exe.
        var currentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        var updaterPath = Path.Combine(currentDirectory!, "CircuitManagerRestore.exe");

        if (!File.Exists(updaterPath))
        {
            XtraMessageBox.Show(
                $"O utilitário de restauração não foi encontrado em \"{updaterPath}\".",
                "Ocorreu um erro",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            return;
        }

        var restoreType = type == "export_type" ? "export" : "backup";
        // For a backup the arguments read like /type=backup /source="D:\b\CircuitManager.dbs"
        // /pid=1234. The quotes keep a source path with spaces as one argument.
        var arguments = $"/type={restoreType} /source=\"{backupFile}\" /pid={Environment.ProcessId}";
        if (exportKey != null)
        {
            arguments += $" /key=\"{exportKey}\"";
        }

        var startInfo = new ProcessStartInfo
        {
            FileName = updaterPath,
            Arguments = arguments,
            WorkingDirectory = currentDirectory!,
            UseShellExecute = true
        };

        // Masks the key as *** before the arguments reach the log file.
        var logArguments = exportKey == null ? arguments : arguments.Replace(exportKey, "***");

        try
        {
            LogUpdaterLaunch($"Iniciando o updater: \"{updaterPath}\" {logArguments}");
            var process = Process.Start(startInfo);
            if (process == null)
            {
                throw new InvalidOperationException("O sistema não retornou o processo iniciado.");
            }

            try
            {
                // Waits at most 10000 ms for the restorer to settle; the exit check below then
                // catches a start that failed at once.
                process.WaitForInputIdle(10000);
            }
            catch
            {
                // O updater é executado sem message loop; basta confirmar se ele não foi encerrado por erro.
            }

            // Only a nonzero exit counts as failure; a restorer that is still running, or one that
            // ended with 0, lets this process exit.
            if (process.HasExited && process.ExitCode != 0)
            {
                throw new InvalidOperationException(
                    $"O utilitário encerrou com o código {process.ExitCode} antes de iniciar a restauração. " +
                    "Consulte o log em %APPDATA%\\CircuitManager\\CircuitManagerRestore.log.");
            }

            LogUpdaterLaunch("Updater iniciado; encerrando o Circuit Manager.");
        }
        catch (Exception ex)
        {
            LogUpdaterLaunch($"Falha ao iniciar o updater: {ex}");
            XtraMessageBox.Show(
                $"Não foi possível iniciar o utilitário de restauração.\r\nErro: {ex.Message}",
                "Ocorreu um erro",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            return;
        }

        // O utilitário externo usa um executável auxiliar para substituir o .exe atual.
        Environment.Exit(0);
    }

    /// <summary>
    /// Appends one timestamped line to CircuitManagerRestore.log in the roaming application-data
    /// folder, the file that the StartRestore error message points the user to.
    /// </summary>
    private static void LogUpdaterLaunch(string message)
    {
        try
        {
            var logDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "CircuitManager");
            Directory.CreateDirectory(logDirectory);
            File.AppendAllText(
                Path.Combine(logDirectory, "CircuitManagerRestore.log"),
                $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [CircuitManager] {message}{Environment.NewLine}");
        }
        catch
        {
            // A falha de log não deve impedir a atualização/restauração.
        }
    }

    /// <summary>
    /// Opening the file with the entered key is the test of that key. The method returns (true,
    /// key) on success, and (false, null) when the dialog is cancelled or opening fails, after the
    /// error has been shown.
    /// </summary>
    private static (bool keyOk, string? key) ValidateExportKey(string backupFile)
    {
        var entradaSenha = new Forms.InputPassword("Informe a senha do banco", false);
        if (entradaSenha.ShowDialog() == DialogResult.OK)
        {
            try
            {
                using var connection = new SqliteConnection($"Data Source={backupFile};Password={entradaSenha.Senha};");
                connection.Open();
                connection.Close();
                return (true, entradaSenha.Senha);
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show($"Ocorreu um erro na exportação.\r\nErro: {ex.Message}", "Ocorreu um erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                entradaSenha.Dispose();
            }
        }

        return (false, null);
    }

    /// <summary>
    /// Produces an encrypted copy of a plain database. The new file is created and keyed first,
    /// then the plain database attaches it with the same key and sqlcipher_export copies all
    /// content into it, leaving the original file unchanged.
    /// </summary>
    public static void StartEncryptDatabase(string originalDatabasePath, string newDatabasePath, string newPassword)
    {
        // Initializes the SQLite native provider before any connection is opened.
        SQLitePCL.Batteries.Init();

        // Cria o novo banco de dados
        using (var configConnection = new SqliteConnection($"Data Source={newDatabasePath};"))
        {
            // Opening a path that does not exist creates an empty database file there.
            configConnection.Open();

            using (var configCommand = new SqliteCommand($"PRAGMA key = '{newPassword?.Replace("'", "''")}';", configConnection))
            {
                configCommand.ExecuteNonQuery();
            }

            // Abra o banco de dados original e exporte para o novo banco com a senha
            using (var originalConnection = new SqliteConnection($"Data Source={originalDatabasePath};"))
            {
                originalConnection.Open();

                // Binds the path and key as parameters, with null passed as empty text.
                using (var command = new SqliteCommand("ATTACH DATABASE $path AS encrypted KEY $key;", originalConnection))
                {
                    command.Parameters.AddWithValue("$path", newDatabasePath ?? "");
                    command.Parameters.AddWithValue("$key", newPassword ?? "");
                    command.ExecuteNonQuery();
                }

                using (var command = new SqliteCommand($"SELECT sqlcipher_export('encrypted');", originalConnection))
                {
                    command.ExecuteNonQuery();
                }

                using (var command = new SqliteCommand($"DETACH DATABASE encrypted;", originalConnection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }
    }

}
