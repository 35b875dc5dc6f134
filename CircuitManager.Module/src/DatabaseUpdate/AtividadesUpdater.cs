/*
 * Brings the activity groups and activities in the database in line with the built-in catalogue in
 * CatalogoAtividades, and records what it changed. Atualizar drives one run: SQL counts decide
 * whether the database file is backed up first, and soft-deleted rows still used by visits are
 * revived by SQL. The catalogue is then walked group by group through GarantirGrupo and
 * GarantirAtividade, which reuse, rename, merge or create objects and mark them as system rows.
 * Everything else is unlocked, repeated visit lines are merged and changes are committed. Only
 * after the commit are soft-deleted rows with no history purged by SQL, and the collected messages
 * are written out.
 */
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Helpers;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;

namespace CircuitManager.Module.DatabaseUpdate
{
    /// <summary>
    /// Organiza os grupos e as atividades dos cartões.
    ///
    /// O catálogo fica no código (CatalogoAtividades) e este programa garante que ele existe
    /// no banco: recria, renomeia e corrige ordem e cartão. Por isso serve tanto para as
    /// atividades já cadastradas quanto para um banco recém-criado, que começa vazio.
    ///
    /// Atividades e grupos do catálogo são marcados como "do sistema" (Bloqueado); os demais
    /// são desbloqueados. Grupos repetidos têm as atividades acomodadas no canônico e são
    /// apagados; repetições dentro do mesmo grupo são unidas às visitas por AtividadeMesclador.
    ///
    /// Faz cópia de segurança antes quando há o que corrigir e grava um resumo em
    /// "Atividades - revisão.txt" na pasta de dados do programa.
    /// </summary>
    public sealed class AtividadesUpdater
    {
        /// <summary>
        /// The summary file is appended to, so it keeps every run's text. The pending file is
        /// overwritten, so it holds only the latest run.
        /// </summary>
        public const string ArquivoResumo = "Atividades - revisão.txt";
        public const string ArquivoAvisoPendente = "Atividades - revisão.pendente";
        /// <summary>
        /// Matched by exact text, not by normalised key, in AcomodarAtividadesSemGrupo.
        /// </summary>
        private const string GrupoSemGrupo = "Outras atividades";

        private IObjectSpace objectSpace;
        /// <summary>
        /// Messages in the order the steps add them. If it is still empty at the end, GravarResumo
        /// writes nothing.
        /// </summary>
        private readonly List<string> resumo;
        /// <summary>
        /// Oids of activities revived by RestaurarExcluidosComHistorico. It must be filled before
        /// GarantirAtividade reads it.
        /// </summary>
        private readonly HashSet<Guid> restauradas = new HashSet<Guid>();

        public AtividadesUpdater(IObjectSpace objectSpace)
        {
            this.objectSpace = objectSpace;
            resumo = new List<string>();
        }

        /// <summary>
        /// Raw SQL and CollectReferencingObjects need the XPO session. The cast throws if the
        /// object space is not an XPObjectSpace.
        /// </summary>
        private Session Session => ((XPObjectSpace)objectSpace).Session;

        /// <summary>
        /// True if XPO already flags the object as deleted or its deletion is still pending in the
        /// object space, as with a duplicate group deleted earlier in this run.
        /// </summary>
        private bool Excluido(object objeto)
        {
            var xo = objeto as XPBaseObject;

            return (xo != null && xo.IsDeleted) || objectSpace.IsObjectToDelete(objeto);
        }

        public void Atualizar()
        {
            // The check reads the untouched database, so the backup copy is taken before any
            // change.
            if (PrecisaCorrigir())
            {
                FazerBackup();
            }

            // Deleted rows still used by visits are revived by raw SQL before any objects are
            // loaded, so the lists below include them. They come back inactive (Ativo = 0), so
            // they stay out of new use but keep visit history readable; a catalogue activity among
            // them is made active again by GarantirAtividade.
            RestaurarExcluidosComHistorico();

            var mesclador = new AtividadeMesclador(objectSpace);

            // The lists are loaded once and then grow as objects are created, so later steps see
            // groups and activities added during this run.
            var grupos = objectSpace.GetObjects<TipoAtividade>().ToList();
            var atividades = objectSpace.GetObjects<Atividade>().ToList();

            // Compared by object reference. Anything missing from this set at the end is treated
            // as user data and unlocked.
            HashSet<object> doSistema = new HashSet<object>();

            foreach (var catalogo in CatalogoAtividades.Grupos)
            {
                var grupo = GarantirGrupo(catalogo, grupos, atividades);
                doSistema.Add(grupo);

                foreach (var atividadeCatalogo in catalogo.Atividades)
                {
                    doSistema.Add(GarantirAtividade(grupo, atividadeCatalogo, atividades, mesclador));
                }
            }

            // GarantirAtividade only matches activities inside their own group, so activities with
            // no group are never claimed by the catalogue and are handled here.
            AcomodarAtividadesSemGrupo(grupos, atividades);

            // Deleted or pending-delete objects are skipped so nothing queued for deletion is
            // modified.
            foreach (var grupo in grupos.Where(g => !doSistema.Contains(g) && !Excluido(g)))
            {
                grupo.Bloqueado = false;
            }

            foreach (var atividade in atividades.Where(a => !doSistema.Contains(a) && !Excluido(a)))
            {
                atividade.Bloqueado = false;
            }

            // A zero count for either value adds no line to the summary.
            var (unidas, conflitos) = mesclador.UnirLinhasRepetidas();

            if (unidas > 0)
            {
                resumo.Add($"Linhas repetidas da mesma atividade numa visita unidas: {unidas}.");
            }

            if (conflitos > 0)
            {
                resumo.Add($"Linhas repetidas com valores diferentes mantidas para revisão: {conflitos}.");
            }

            // The commit comes first so that the purge SQL below works on the saved state,
            // including deletions made in this run.
            objectSpace.CommitChanges();
            RemoverExcluidosSemHistorico();

            GravarResumo();
        }

        /// <summary>
        /// Garante o grupo do catálogo: usa o já cadastrado (unindo as atividades dos grupos
        /// repetidos a ele) ou cria um novo.
        /// </summary>
        private TipoAtividade GarantirGrupo(CatalogoAtividades.GrupoSistema catalogo, List<TipoAtividade> grupos, List<Atividade> atividades)
        {
            // Groups whose names differ only in what Normalizar removes share this key. The exact
            // text is still compared later to decide on renaming.
            var chave = CatalogoAtividades.Normalizar(catalogo.Descricao);
            var duplicados = grupos.Where(g => CatalogoAtividades.Normalizar(g.Descricao) == chave).ToList();

            TipoAtividade grupo;

            if (duplicados.Count == 0)
            {
                grupo = objectSpace.CreateObject<TipoAtividade>();
                grupo.Descricao = catalogo.Descricao;
                grupo.Ordem = catalogo.Ordem;
                grupos.Add(grupo);
            }
            else
            {
                // A group already spelled exactly as in the catalogue wins, and ties go to the one
                // holding more activities. With catalogue "Visitas", a group "Visitas" with 2
                // activities beats "visitas" with 5.
                grupo = duplicados
                    .OrderByDescending(g => g.Descricao == catalogo.Descricao)
                    .ThenByDescending(g => atividades.Count(a => a.Tipo == g))
                    .First();

                foreach (var duplicado in duplicados.Where(g => g != grupo))
                {
                    // A duplicate already deactivated on an earlier run, with no activities left and
                    // still referenced elsewhere, has nothing left to change.
                    if (!duplicado.Ativo && !atividades.Any(a => a.Tipo == duplicado)
                        && Session.CollectReferencingObjects(duplicado).Cast<object>().Any(o => !(o is Atividade)))
                    {
                        continue;
                    }

                    // Moves every activity of the duplicate onto the canonical group, before the
                    // reference check below.
                    foreach (var atividade in atividades.Where(a => a.Tipo == duplicado))
                    {
                        atividade.Tipo = grupo;
                    }

                    // References from activities are ignored because they were just moved. Any
                    // other referencing object keeps the row, which is only deactivated.
                    if (Session.CollectReferencingObjects(duplicado).Cast<object>().Any(o => !(o is Atividade)))
                    {
                        duplicado.Ativo = false;
                    }
                    else
                    {
                        objectSpace.Delete(duplicado);
                    }

                    // Logged whether the duplicate was deactivated or deleted.
                    resumo.Add($"Grupo '{duplicado.Descricao}' unido a '{catalogo.Descricao}'.");
                }

                if (grupo.Descricao != catalogo.Descricao)
                {
                    resumo.Add($"Grupo '{grupo.Descricao}' renomeado para '{catalogo.Descricao}'.");
                    grupo.Descricao = catalogo.Descricao;
                }
            }

            // Overwritten on every run so catalogue changes reach existing groups. Setting Ativo
            // to true also reactivates a group the SQL step restored as inactive.
            grupo.Cartao = catalogo.Cartao;
            grupo.InformaHora = catalogo.InformaHora;
            grupo.Ativo = true;
            grupo.Bloqueado = true;

            return grupo;
        }

        /// <summary>
        /// Garante uma atividade do catálogo no grupo: usa a já cadastrada (sob qualquer
        /// apelido) ou cria uma nova. As repetidas são acomodadas na canônica.
        /// </summary>
        private Atividade GarantirAtividade(TipoAtividade grupo, CatalogoAtividades.AtividadeSistema catalogo, List<Atividade> atividades, AtividadeMesclador mesclador)
        {
            // The keys are the catalogue description plus every alias, all normalised. Matching is
            // limited to the given group, so a same-named activity in another group is left alone.
            var chaves = catalogo.Apelidos.Append(catalogo.Descricao).Select(CatalogoAtividades.Normalizar).ToHashSet();

            var duplicados = atividades
                .Where(a => a.Tipo == grupo && !Excluido(a) && chaves.Contains(CatalogoAtividades.Normalizar(a.Descricao)))
                .ToList();

            if (duplicados.Count == 0)
            {
                var nova = objectSpace.CreateObject<Atividade>();
                nova.Tipo = grupo;
                nova.Descricao = catalogo.Descricao;
                nova.Ordem = catalogo.Ordem;
                nova.Bloqueado = true;
                atividades.Add(nova);

                return nova;
            }

            // History wins over spelling: "caminhada" with 10 visit lines is kept over "Caminhada"
            // with 3, and is then renamed to the catalogue text.
            var atividade = duplicados
                .OrderByDescending(mesclador.QuantidadeDeLinhas)
                .ThenByDescending(a => a.Descricao == catalogo.Descricao)
                .First();

            var chaveCatalogo = CatalogoAtividades.Normalizar(catalogo.Descricao);

            if (atividade.Descricao != catalogo.Descricao)
            {
                // Equal normalised keys mean only the spelling differed. Otherwise the activity
                // was found through an alias and is reported as renamed.
                resumo.Add(
                    CatalogoAtividades.Normalizar(atividade.Descricao) == chaveCatalogo
                        ? $"Grafia de '{atividade.Descricao}' ({grupo.Descricao}) ajustada para '{catalogo.Descricao}'."
                        : $"Atividade '{atividade.Descricao}' ({grupo.Descricao}) passou a se chamar '{catalogo.Descricao}'.");

                atividade.Descricao = catalogo.Descricao;
            }

            atividade.Bloqueado = true;

            // A catalogue activity revived inactive from a deletion is the system's one again, so
            // it comes back into use.
            if (restauradas.Contains(atividade.Oid))
            {
                atividade.Ativo = true;
            }

            foreach (var duplicado in duplicados.Where(a => a != atividade))
            {
                // Saved before the merge so the message uses the name the duplicate had before
                // merging.
                var sobrevivente = duplicado.Descricao;
                var resultado = mesclador.Mesclar(duplicado, atividade);
                // Lines moved and lines combined are both reported as visits carried over to the
                // canonical activity.
                var movidas = resultado.Movidas + resultado.Combinadas;

                var origem = CatalogoAtividades.Normalizar(sobrevivente) == chaveCatalogo
                    ? $"'{catalogo.Descricao}' estava repetida em {grupo.Descricao}: a cópia '{sobrevivente}' foi unida à principal ({movidas} visita(s))"
                    : $"'{sobrevivente}' unida a '{catalogo.Descricao}' ({grupo.Descricao}): {movidas} visita(s)";

                resumo.Add(resultado.Conflitos == 0
                    ? origem + "."
                    : origem + $"; {resultado.Conflitos} visita(s) com valores diferentes ficaram em '{sobrevivente}' (desativada) para revisão.");
            }

            return atividade;
        }

        /// <summary>
        /// Leva as atividades ainda sem grupo para o grupo "Outras atividades".
        /// </summary>
        private void AcomodarAtividadesSemGrupo(List<TipoAtividade> grupos, List<Atividade> atividades)
        {
            var semGrupo = atividades.Where(a => a.Tipo == null && !Excluido(a)).ToList();

            if (semGrupo.Count == 0)
            {
                return;
            }

            // Looked up by exact description, so a differently spelled group of the same name is
            // not reused.
            var grupo = grupos.FirstOrDefault(g => g.Descricao == GrupoSemGrupo);

            if (grupo == null)
            {
                grupo = objectSpace.CreateObject<TipoAtividade>();
                grupo.Descricao = GrupoSemGrupo;
                // The new group goes after the highest order, e.g. orders 1, 2 and 5 give 6. An
                // empty list gives 1.
                grupo.Ordem = grupos.Count == 0 ? 1 : grupos.Max(g => g.Ordem) + 1;
                grupos.Add(grupo);
            }

            foreach (var atividade in semGrupo)
            {
                atividade.Tipo = grupo;
            }

            resumo.Add($"{semGrupo.Count} atividade(s) sem grupo movida(s) para '{GrupoSemGrupo}'.");
        }

        private void RestaurarExcluidosComHistorico()
        {
            // The ids are read with the same condition as the UPDATE below, and beforehand,
            // because once GCRecord is cleared the revived rows can no longer be told apart. Each
            // Guid is parsed from the value's string form.
            restauradas.UnionWith(Session.ExecuteQuery("SELECT Oid FROM Atividades WHERE GCRecord IS NOT NULL AND Oid IN (SELECT Atividade FROM VisitaAtividades WHERE GCRecord IS NULL AND Atividade IS NOT NULL)")
                .ResultSet[0].Rows.Select(r => new Guid(Convert.ToString(((object[])r.Values)[0]))));
            int atividades = Session.ExecuteNonQuery("UPDATE Atividades SET GCRecord = NULL, Ativo = 0 WHERE GCRecord IS NOT NULL AND Oid IN (SELECT Atividade FROM VisitaAtividades WHERE GCRecord IS NULL AND Atividade IS NOT NULL)");
            // Runs after the activity update, so a group used only by an activity revived one line
            // earlier is also revived.
            int grupos = Session.ExecuteNonQuery("UPDATE TipoAtividades SET GCRecord = NULL, Ativo = 0 WHERE GCRecord IS NOT NULL AND (Oid IN (SELECT Tipo FROM Atividades WHERE GCRecord IS NULL AND Tipo IS NOT NULL) OR Oid IN (SELECT Tipo FROM Cartoes WHERE GCRecord IS NULL AND Tipo IS NOT NULL))");

            if (atividades > 0)
            {
                resumo.Add($"{atividades} atividade(s) excluída(s) que tinham valores nas visitas foram restauradas como inativas.");
            }

            if (grupos > 0)
            {
                resumo.Add($"{grupos} grupo(s) excluído(s) ainda em uso foram restaurados como inativos.");
            }
        }

        private void RemoverExcluidosSemHistorico()
        {
            // The order matters. First deleted visit lines go, then lines whose activity row no
            // longer exists, then deleted activities with no lines left, then deleted groups used
            // by no activity or card. In those last subqueries, references from soft-deleted rows
            // still count.
            string[] sqlExcluir =
            {
                "DELETE FROM VisitaAtividades WHERE GCRecord IS NOT NULL",
                "DELETE FROM VisitaAtividades WHERE Atividade IS NULL OR Atividade NOT IN (SELECT Oid FROM Atividades)",
                "DELETE FROM Atividades WHERE GCRecord IS NOT NULL AND Oid NOT IN (SELECT Atividade FROM VisitaAtividades WHERE Atividade IS NOT NULL)",
                "DELETE FROM TipoAtividades WHERE GCRecord IS NOT NULL " +
                    "AND Oid NOT IN (SELECT Tipo FROM Atividades WHERE Tipo IS NOT NULL) " +
                    "AND Oid NOT IN (SELECT Tipo FROM Cartoes WHERE Tipo IS NOT NULL)"
            };

            foreach (var sql in sqlExcluir)
            {
                Session.ExecuteNonQuery(sql);
            }
        }

        /// <summary>
        /// Precisa corrigir se houver algo fora do padrão. O backup só é feito quando há
        /// correção de verdade, não a cada abertura do programa.
        /// </summary>
        private bool PrecisaCorrigir()
        {
            // Used by the three quick checks below. Any one of them being positive is enough to
            // force a correction.
            int Contar(string sql) => Convert.ToInt32(Session.ExecuteScalar(sql));

            // atividades excluídas ainda usadas, atividades sem grupo válido e linhas repetidas nas visitas
            if (Contar("SELECT COUNT(*) FROM Atividades WHERE GCRecord IS NOT NULL AND Oid IN (SELECT Atividade FROM VisitaAtividades WHERE GCRecord IS NULL)") > 0
                || Contar("SELECT COUNT(*) FROM Atividades a WHERE a.GCRecord IS NULL AND (a.Tipo IS NULL OR a.Tipo NOT IN (SELECT Oid FROM TipoAtividades WHERE GCRecord IS NULL))") > 0
                || Contar("SELECT COUNT(*) FROM (SELECT 1 FROM VisitaAtividades WHERE GCRecord IS NULL GROUP BY Visita, Atividade HAVING COUNT(*) > 1)") > 0)
            {
                return true;
            }

            // The left join keeps activities whose group row is missing, so they are still
            // compared by name.
            var nomes = Session.ExecuteQuery("SELECT t.Descricao, a.Descricao FROM Atividades a LEFT JOIN TipoAtividades t ON t.Oid = a.Tipo WHERE a.GCRecord IS NULL")
                .ResultSet[0]
                .Rows
                .Select(r => 
                    {
                        return new
                        {
                            Grupo = CatalogoAtividades.Normalizar(((object[])r.Values)[0] as string),
                            Atividade = CatalogoAtividades.Normalizar(((object[])r.Values)[1] as string)
                        };
                    })
                .ToList();

            var apelidos = CatalogoAtividades.Grupos
                .SelectMany(g => g.Atividades)
                .SelectMany(a => a.Apelidos)
                .Select(CatalogoAtividades.Normalizar)
                .ToHashSet();

            // The anonymous type compares by value, so rows repeat only when both the normalised
            // group and the normalised activity match. Any live activity still named by an alias
            // also needs correcting.
            var duplicadas = nomes.GroupBy(n => n).Any(g => g.Count() > 1)
                || nomes.Any(n => apelidos.Contains(n.Atividade));

            if (duplicadas)
            {
                return true;
            }

            // grupos repetidos (mesmo nome normalizado)
            int quantidade = Convert.ToInt32(Session.ExecuteScalar("SELECT COUNT(*) FROM TipoAtividades WHERE GCRecord IS NULL AND (Ativo IS NULL OR Ativo <> 0)"));
            int distintos = Session.ExecuteQuery("SELECT Descricao FROM TipoAtividades WHERE GCRecord IS NULL AND (Ativo IS NULL OR Ativo <> 0)")
                .ResultSet[0]
                .Rows
                .Select(r => CatalogoAtividades.Normalizar(((object[])r.Values)[0] as string))
                .Distinct()
                .Count();

            return quantidade > distintos;
        }

        private void FazerBackup()
        {
            try
            {
                // The connection's data source is used when it names an existing file. Otherwise
                // Util.GetDbFile supplies the path.
                var origem = (Session.Connection as DbConnection)?.DataSource;

                if (string.IsNullOrWhiteSpace(origem) || !File.Exists(origem))
                {
                    origem = Util.GetDbFile();
                }

                // With no file to copy, the update goes on without a backup and logs nothing.
                if (!File.Exists(origem))
                {
                    return;
                }

                var destino = Path.Combine(Util.AppData(), "Backup");
                Directory.CreateDirectory(destino);

                // The timestamp in the name, down to the second, keeps backups from separate runs
                // apart.
                var arquivo = Path.Combine(destino, $"Antes da revisão das atividades {DateTime.Now:yyyyMMdd-HHmmss}.bak");
                File.Copy(origem, arquivo);

                resumo.Add("Cópia de segurança feita antes das correções: " + arquivo);
            }
            catch (Exception e)
            {
                // A failed backup is only logged and does not stop the update.
                Tracing.Tracer.LogError(e);
            }
        }

        private void GravarResumo()
        {
            // A run with nothing to report leaves both files untouched.
            if (resumo.Count == 0)
            {
                return;
            }

            try
            {
                var texto =
                    $"Revisão das atividades em {DateTime.Now:dd/MM/yyyy HH:mm}" + Environment.NewLine
                    + string.Join(Environment.NewLine, resumo.Select(r => " • " + r))
                    + Environment.NewLine + Environment.NewLine;

                var pasta = Util.AppData();

                File.AppendAllText(Path.Combine(pasta, ArquivoResumo), texto);
                // Same text as the appended summary, but holding only this run.
                File.WriteAllText(Path.Combine(pasta, ArquivoAvisoPendente), texto);

                Tracing.Tracer.LogText(texto);
            }
            catch (Exception e)
            {
                Tracing.Tracer.LogError(e);
            }
        }
    }
}
