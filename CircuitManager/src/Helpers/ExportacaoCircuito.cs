using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.ESP;
using CircuitManager.Module.Helpers;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Security;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpo.Metadata.Helpers;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CircuitManager.Helpers;

/// <summary>
/// Copia o banco deixando só os dados de um circuito: apaga o que é de outro circuito ou de nenhum
/// e descarta o que referencia o que sumiu.
/// Os usuários são trocados por um administrador de nome e senha escolhidos na exportação.
/// Roda sobre uma cópia.
/// </summary>
public static class ExportacaoCircuito
{
    private const string TabelaApagar = "_ExportacaoApagar";

    /// <summary>Tabelas que só existem para quem as referencia: o que ninguém mais aponta é apagado no fim.</summary>
    private static readonly string[] Dependentes = ["Contatos", "Enderecos", "Anexos", "FileData"];

    public sealed record Resultado(int Congregacoes, int Pessoas, int Visitas);

    public static Resultado Exportar(
        string bancoOrigem, string senhaOrigem, Guid circuito,
        string usuario, string senhaUsuario,
        string arquivoDestino, string senhaDestino, XPDictionary dicionario)
    {
        var temp = Path.Combine(Path.GetTempPath(), $"CircuitManager-circuito-{Guid.NewGuid():N}.exp");
        File.Copy(bancoOrigem, temp);

        // An empty source password means an unencrypted file, so no Password key is added.
        var connection = string.IsNullOrEmpty(senhaOrigem) ? "" : $"Password={senhaOrigem};";

        try
        {
            Resultado resultado;

            using (var dataLayer = XpoDefault.GetDataLayer(
                $"XpoProvider=SQLite;Data Source={temp};{connection}Pooling=False",
                dicionario, AutoCreateOption.None, out var disposables))
            using (var session = new Session(dataLayer, Array.Empty<IDisposable>()))
            {
                try
                {
                    // Users are removed before filtering, so their rows and links cannot keep
                    // other records alive or get caught by the reference cleanup. The new
                    // administrator is created only after filtering, so the filter never removes
                    // it.
                    var papel = ApagarUsuarios(session);
                    resultado = Filtrar(session, dicionario, circuito);
                    CriarUsuario(session, papel, usuario, senhaUsuario);
                }
                finally
                {
                    // These are the objects the data layer opened. They must close before the
                    // SQLite connection below opens the same file.
                    foreach (var disposable in disposables)
                        disposable.Dispose();
                }
            }
            // Depois de fechada: o `VACUUM` não roda dentro de uma transação.
            using (var conexao = new SqliteConnection($"Data Source={temp};{connection}Pooling=False"))
            {
                conexao.Open();

                using var cmd = conexao.CreateCommand();
                // Compacta: o banco ficava do tamanho de quando tinha tudo.
                cmd.CommandText = "VACUUM;";
                cmd.ExecuteNonQuery();

                // O rekey regrava o arquivo com a senha do destino.
                cmd.CommandText = "PRAGMA rekey = '" + senhaDestino.Replace("'", "''") + "';";
                cmd.ExecuteNonQuery();
            }

            // The destination changes only after the whole export has succeeded. A failure leaves
            // any existing file untouched.
            File.Copy(temp, arquivoDestino, overwrite: true);
            return resultado;
        }
        finally
        {
            // Removing the temp copy must not hide the original exception or the result, so a
            // failure to delete is ignored.
            try { File.Delete(temp); } catch { }
        }
    }

    /// <summary>
    /// Apaga os usuários da origem e devolve o papel administrativo do usuário que os substitui.
    /// </summary>
    private static Guid ApagarUsuarios(Session session)
    {
        var usuarios = new XPCollection<ApplicationUser>(session).ToList();

        // Aproveita um papel administrativo que já existe; só cria um se não houver.
        var papel =
            usuarios.SelectMany(u => u.Roles).OfType<PermissionPolicyRole>().FirstOrDefault(r => r.IsAdministrative)
            ?? new XPCollection<PermissionPolicyRole>(session).FirstOrDefault(r => r.IsAdministrative)
            ?? new PermissionPolicyRole(session) { Name = "Viajante", IsAdministrative = true };

        // The role is saved before the users are deleted, so it keeps existing without them.
        session.Save(papel);
        session.Delete(usuarios);

        return papel.Oid;
    }

    /// <summary>
    /// Cria o administrador do banco exportado, com login por senha.
    /// </summary>
    private static void CriarUsuario(Session session, Guid papel, string nome, string senha)
    {
        var usuario = new ApplicationUser(session)
        {
            UserName = nome,
            ChangePasswordOnFirstLogon = false,
            IsActive = true,
        };
        usuario.SetPassword(senha);
        usuario.Roles.Add(session.GetObjectByKey<PermissionPolicyRole>(papel));
        session.Save(usuario);

        // Without this login record, password sign-in cannot find the user. The provider key is
        // the user's Oid.
        var login = ((ISecurityUserWithLoginInfo)usuario).CreateUserLoginInfo(SecurityDefaults.PasswordAuthentication, usuario.Oid.ToString());
        session.Save(login);
    }

    /// <summary>
    /// Uma tabela vai ou porque tem o escopo na própria, ou porque depende de uma que foi
    /// apagada — e aí o que depende dela também vai junto.
    /// </summary>
    private static Resultado Filtrar(Session session, XPDictionary dicionario, Guid circuito)
    {
        var colunas = Colunas(session);

        // Só o que existe neste banco: tabela e coluna de cada lado.
        var heranca = Heranca(dicionario).Where(h => Existe(colunas, h.tabela, h.chave) && Existe(colunas, h.tabelaBase, h.chaveBase)).ToList();
        var referencias = Referencias(dicionario).Where(r => Existe(colunas, r.Tabela, r.Coluna) && Existe(colunas, r.TabelaAlvo, r.ChaveAlvo)).ToList();

        // Rows already soft-deleted (GCRecord set) go first, so they never count as parents that
        // keep other rows alive.
        foreach (var tabela in colunas.Where(t => t.Value.Contains("GCRecord")).Select(t => t.Key))
            session.ExecuteNonQuery($"DELETE FROM [{tabela}] WHERE [GCRecord] IS NOT NULL");

        // Filhas de herança cuja linha na tabela base sumiu.
        ApagarSemBase(session, heranca);

        // Os Oids a apagar vão para uma tabela auxiliar, que cada DELETE consulta.
        session.ExecuteNonQuery($"DROP TABLE IF EXISTS [{TabelaApagar}]");
        session.ExecuteNonQuery($"CREATE TABLE [{TabelaApagar}] ([Oid] char(36) PRIMARY KEY)");

        // Cada classe com escopo marca o que é de outro circuito ou de nenhum.
        foreach (var classe in dicionario.Classes.Cast<XPClassInfo>().Where(c => c.IsPersistent && c.ClassType != null && Existe(colunas, c.Table?.Name, c.KeyProperty?.MappingField)))
        {
            if (CriterioDeOutroCircuito(classe.ClassType) is not { } criterio)
                continue;

            var view = new XPView(session, classe.ClassType)
            {
                Criteria = CriteriaOperator.Parse(criterio, circuito),
            };
            view.AddProperty(classe.KeyProperty.Name);

            // Oids are inserted in batches of 500 rows per INSERT, so one statement never carries
            // every row of a large table. INSERT OR IGNORE keeps an Oid already marked by another
            // class from breaking the primary key.
            foreach (var lote in view.Cast<ViewRecord>().Select(r => r[0]).OfType<Guid>().Select(g => g.ToString()).ToList().Chunk(500))
            {
                session.ExecuteNonQuery($"INSERT OR IGNORE INTO [{TabelaApagar}] VALUES " + string.Join(",", lote.Select(o => $"('{o}')")));
            }
        }

        // O que não tem escopo próprio vai junto com o que referencia, até não sobrar nada a acrescentar.
        var semEscopo = referencias.Where(r => r.SemEscopo && r.ChaveTabela == "Oid").ToList();
        var apagado = 0;
        // Each pass marks rows with no scope of their own that point at something already marked;
        // the loop stops on the first pass that adds nothing new, so chains of any depth are
        // followed.
        do
        {
            apagado = 0;
            foreach (var referencia in semEscopo)
                apagado += session.ExecuteNonQuery($"INSERT OR IGNORE INTO [{TabelaApagar}] SELECT [Oid] FROM [{referencia.Tabela}] WHERE [{referencia.Coluna}] IN (SELECT [Oid] FROM [{TabelaApagar}])");
        }
        while (apagado > 0);

        // Apaga o marcado em toda tabela que tenha Oid.
        foreach (var dependente in colunas.Where(t => t.Value.Contains("Oid") && t.Key != TabelaApagar).Select(t => t.Key))
            session.ExecuteNonQuery($"DELETE FROM [{dependente}] WHERE [Oid] IN (SELECT [Oid] FROM [{TabelaApagar}])");
        session.ExecuteNonQuery($"DROP TABLE [{TabelaApagar}]");

        // De novo: o que a base perdeu agora.
        ApagarSemBase(session, heranca);

        // Referência ao que sumiu: a linha de uma tabela de ligação é apagada, nas demais o campo fica nulo.
        foreach (var referencia in referencias)
        {
            // NULL columns are left out, because they already reference nothing. The subquery
            // reads the target table after the deletions above.
            var nulo = $"[{referencia.Coluna}] IS NOT NULL AND [{referencia.Coluna}] NOT IN (SELECT [{referencia.ChaveAlvo}] FROM [{referencia.TabelaAlvo}])";
            session.ExecuteNonQuery(referencia.Ligacao
                ? $"DELETE FROM [{referencia.Tabela}] WHERE " + nulo
                : $"UPDATE [{referencia.Tabela}] SET [{referencia.Coluna}] = NULL WHERE {nulo}");
        }

        // Varre até não cair mais nada.
        bool apagou;
        do
        {
            apagou = false;
            foreach (var dependente in Dependentes.Where(t => colunas.ContainsKey(t) && colunas[t].Contains("Oid")))
            {
                var ancestrais = referencias.Where(r => r.TabelaAlvo == dependente && r.ChaveAlvo == "Oid").Select(r => $"SELECT [{r.Coluna}] FROM [{r.Tabela}] WHERE [{r.Coluna}] IS NOT NULL").ToList();
                // With no known reference to this table, the NOT IN would match every row, so the
                // table is left alone.
                if (ancestrais.Count == 0)
                    continue;

                // A dependent row survives only if some reference still points at it. Deleting one
                // can orphan another dependent it held, so the outer loop repeats while anything
                // was removed.
                var mantidos = session.ExecuteNonQuery($"DELETE FROM [{dependente}] WHERE [Oid] NOT IN ({string.Join(" UNION ", ancestrais)})");
                apagou = apagou || mantidos > 0;
            }
        }
        while (apagou);

        // O circuito exportado fica ativo.
        var modulo = dicionario.GetClassInfo(typeof(Circuito));
        // The only circuit left is the exported one, so marking every row active touches just that
        // one.
        session.ExecuteNonQuery($"UPDATE [{modulo.Table.Name}] SET [{modulo.FindMember("Ativo").MappingField}] = 1");

        // A senha do painel não vai para o outro banco.
        var cfg = dicionario.GetClassInfo(typeof(Configuracao));
        var senhaPainel = cfg.FindMember("SenhaPainel");
        // The column is checked first, because a file without the password column would make the
        // UPDATE fail.
        if (Existe(colunas, senhaPainel.GetMappingClass(cfg).Table.Name, senhaPainel.MappingField))
            session.ExecuteNonQuery($"UPDATE [{senhaPainel.GetMappingClass(cfg).Table.Name}] SET [{senhaPainel.MappingField}] = NULL");

        int Contagem(Type tipo) => Convert.ToInt32(session.ExecuteScalar($"SELECT COUNT(*) FROM [{dicionario.GetClassInfo(tipo).Table.Name}]"));

        return new Resultado(Contagem(typeof(Congregacao)), Contagem(typeof(Irmao)), Contagem(typeof(Visita)));
    }

    private static void ApagarSemBase(Session session, List<(string tabela, string chave, string tabelaBase, string chaveBase)> heranca)
    {
        bool apagou;
        do
        {
            apagou = false;
            foreach (var (tabela, chave, tabelaBase, chaveBase) in heranca)
                apagou |= session.ExecuteNonQuery($"DELETE FROM [{tabela}] WHERE [{chave}] NOT IN (SELECT [{chaveBase}] FROM [{tabelaBase}])") > 0;
        } while (apagou);
    }

    /// <summary>
    /// O critério do que é de outro circuito ou de nenhum, pelo caminho de escopo da classe
    /// (`CircuitoScopeHelper.TryGetScopePath`); null para o que não tem escopo.
    /// </summary>
    private static string CriterioDeOutroCircuito(Type tipo)
    {
        // The circuit itself is kept by its own key. Every other circuit counts as "other".
        if (tipo == typeof(Circuito))
            return "[Oid] <> ?";

        // O pioneiro vai pelo circuito da pessoa.
        if (tipo == typeof(Pioneiro))
            return "IsNull([Pessoa.Circuito.Oid]) Or [Pessoa.Circuito.Oid] <> ?";

        if (!CircuitoScopeHelper.TryGetScopePath(tipo, out var escopo))
            return null;

        // The scope path ends at a member of the circuit. Swapping its last segment for Oid
        // compares keys, e.g. "Congregacao.Circuito.Nome" becomes "Congregacao.Circuito.Oid".
        var caminho = escopo[..escopo.LastIndexOf('.')] + ".Oid";
        return $"IsNull([{caminho}]) Or [{caminho}] <> ?";
    }

    private sealed record Referencia(
        string Tabela,
        string ChaveTabela,
        string Coluna,
        string TabelaAlvo,
        string ChaveAlvo,
        bool Ligacao,
        bool SemEscopo);

    private static IEnumerable<Referencia> Referencias(XPDictionary dicionario) =>
        dicionario.Classes.Cast<XPClassInfo>()
            .Where(c => c.IsPersistent && (object)c.Table != null)
            .SelectMany(c => c.PersistentProperties.Cast<XPMemberInfo>()
                .Where(m => m.ReferenceType != null && m.MappingField != null && m.ReferenceType.KeyProperty?.MappingField != null)
                .Select(m => new Referencia(
                    m.GetMappingClass(c).Table.Name,
                    c.KeyProperty?.MappingField,
                    m.MappingField,
                    m.ReferenceType.KeyProperty.GetMappingClass(m.ReferenceType).Table.Name,
                    m.ReferenceType.KeyProperty.MappingField,
                    Ligacao: c is IntermediateClassInfo,
                    SemEscopo: c is not IntermediateClassInfo && !Global(c.ClassType) && !CircuitoScopeHelper.IsScoped(c.ClassType))))
            .Distinct();

    /// <summary>
    /// Types outside the program's own namespace count as global, like types marked with
    /// CircuitoGlobal, and are never followed through references.
    /// </summary>
    private static bool Global(Type tipo) =>
        tipo == null || tipo.Namespace?.StartsWith(nameof(CircuitManager)) != true || tipo.GetCustomAttribute<CircuitoGlobalAttribute>(inherit: true) != null;

    private static IEnumerable<(string tabela, string chave, string tabelaBase, string chaveBase)> Heranca(XPDictionary dicionario)
    {
        foreach (var classe in dicionario.Classes.Cast<XPClassInfo>().Where(c => c.IsPersistent && (object)c.Table != null && c.KeyProperty != null))
        {
            var pai = classe.BaseClass;
            // Non-persistent classes and classes without a table are skipped in the chain, so a
            // child table pairs with the nearest ancestor that really has a table.
            while (pai != null && (!pai.IsPersistent || (object)pai.Table == null))
                pai = pai.BaseClass;

            // A class that shares its ancestor's table has no separate base row to check.
            if (pai?.KeyProperty != null && pai.Table.Name != classe.Table.Name)
                yield return (classe.Table.Name, classe.KeyProperty.MappingField, pai.Table.Name, pai.KeyProperty.MappingField);
        }
    }

    /// <summary>
    /// As colunas de cada tabela do banco, sem distinguir maiúsculas.
    /// </summary>
    private static Dictionary<string, HashSet<string>> Colunas(Session session) =>
        session.ExecuteQuery("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'")
            .ResultSet[0].Rows
            .Select(r => (string)((object[])r.Values)[0])
            .ToList()
            .ToDictionary(
                t => t,
                t => session.ExecuteQuery("SELECT name FROM pragma_table_info('" + t.Replace("'", "''") + "')")
                    .ResultSet[0].Rows
                    .Select(r => (string)((object[])r.Values)[0])
                    .ToHashSet(StringComparer.OrdinalIgnoreCase),
                StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// A null table counts as absent. Lookups ignore case, like SQLite names.
    /// </summary>
    private static bool Existe(Dictionary<string, HashSet<string>> colunas, string tabela, string coluna) =>
        tabela != null && colunas.TryGetValue(tabela, out var c) && c.Contains(coluna);
}
