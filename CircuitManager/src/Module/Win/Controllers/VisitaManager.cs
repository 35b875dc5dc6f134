/*
 * Prepares visit records. It fills in missing activity lines, links the previous visit of the same
 * congregation, copies that visit's values as the "Anterior" baseline, and creates blank
 * attendance and card entries, all through one object space. CompletarAtividades runs the full
 * LoadData pass, while AtualizarAtividades only resynchronizes activities and recomputes
 * baselines. Both skip visits that have no congregation or are concluded and return true for them.
 * Otherwise they return the shared result flag, which GerarCartao clears when it cannot find a
 * card's activity type by description.
 */
using System;
using System.Linq;
using CircuitManager.Module;
using CircuitManager.Module.BusinessObjects;
using DevExpress.ExpressApp;

namespace CircuitManager.Module.Win.Controllers {
    public class VisitaManager {
        private readonly IObjectSpace ObjectSpace;
        /// <summary>
        /// Starts true; only GerarCartao changes it, and only to false.
        /// </summary>
        private bool result = true;
        public VisitaManager(IObjectSpace objectSpace) {
            ObjectSpace = objectSpace;
        }

        public bool CompletarAtividades(Visita visita) {
            if (visita?.Congregacao != null && !visita.Concluida) {
                LoadData(visita);
                return result;
            }
            return true;
        }

        public bool AtualizarAtividades(Visita visita) {
            if (visita?.Congregacao != null && !visita.Concluida) {
                SincronizarAtividades(visita, true);
                return result;
            }
            return true;
        }

        public bool SincronizarAtividades(Visita visita, bool recalcularAnterior) {
            // Oids of activities already on the visit, so that only missing ones are added.
            var existentes = visita.Atividades
                .Where(l => l.Atividade != null)
                .Select(l => l.Atividade.Oid).ToHashSet();

            // Only active activities of active types are candidates, ordered by type Ordem and
            // then activity Ordem, so new lines are appended in that order.
            var faltantes = ObjectSpace.GetObjects<Atividade>(
                    DevExpress.Data.Filtering.CriteriaOperator.Parse("Ativo = True And Tipo.Ativo = True"))
                .Where(a => !existentes.Contains(a.Oid))
                .OrderBy(a => a.Tipo.Ordem).ThenBy(a => a.Ordem)
                .ToList();
            foreach (var atividade in faltantes) {
                var linha = ObjectSpace.CreateObject<VisitaAtividade>();
                linha.Atividade = atividade;
                visita.Atividades.Add(linha);
            }

            // Example: if the previous visit has activity X with Valor 12, the current line for X
            // gets Anterior 12; with no previous visit or no X line, Anterior becomes 0. When one
            // activity has duplicate lines, the first one is kept.
            var anteriores = visita.VisitaAnterior?.Atividades
                .Where(l => l.Atividade != null)
                .GroupBy(l => l.Atividade.Oid)
                .ToDictionary(g => g.Key, g => g.First());
            bool surdos = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault()?.GerenciarSurdos == true;
            // With recalcularAnterior false, only lines not yet saved are updated, so baselines
            // already stored on existing lines are kept.
            foreach (var linha in visita.Atividades.Where(l => l.Atividade != null && (recalcularAnterior || ObjectSpace.IsNewObject(l)))) {
                VisitaAtividade base1 = null;
                anteriores?.TryGetValue(linha.Atividade.Oid, out base1);
                linha.Anterior = base1?.Valor ?? 0;
                if (surdos) linha.AnteriorSurdo = base1?.ValorSurdo ?? 0;
            }
            // True when at least one line was added; LoadData treats this as a change that needs a
            // commit.
            return faltantes.Count > 0;
        }

        public void LoadData(Visita visita) {
            bool modificado = false;
            if (string.IsNullOrEmpty(visita.TemaDiscursoFinal) && visita.TemaDiscursoFinal != visita.Serie.TemaDiscursoFinalSerie) {
                visita.TemaDiscursoFinal = visita.Serie.TemaDiscursoFinalSerie;
                modificado = true;
            }
            if (visita.VisitaAnterior == null && visita.Congregacao != null) {
                // The previous visit is the latest visit of the same congregation dated strictly
                // before this one, excluding the visit itself; the filter runs in memory over
                // every Visita returned.
                visita.VisitaAnterior = ObjectSpace.GetObjects<Visita>().Where(w => w.Congregacao?.Oid == visita.Congregacao.Oid && w.Oid != visita.Oid && w.Data < visita.Data).OrderByDescending(o => o.Data).FirstOrDefault();
                if (visita.VisitaAnterior != null) modificado = true;
            }
            if (visita.Congregacao != null && SincronizarAtividades(visita, false)) modificado = true;
            if (visita.Assistencias.Count == 0) {
                visita.Assistencias.AddRange(GerarAssistencias(visita, visita.Data));
                modificado = true;
            }
            if (visita.Cartoes.Count == 0 && GerarCartoes(visita)) modificado = true;
            if (!visita.Concluida && Cartoes.LancamentosVisita.RotularMeses(visita)) modificado = true;
            // A single commit at the end saves all created objects; nothing is committed when no
            // step changed the visit.
            if (modificado) ObjectSpace.CommitChanges();
        }

        public bool GerarCartoes(Visita visita) {
            // Card types are matched by exact Descricao text; a missing type yields no card and
            // clears result.
            var cartaoFixo = GerarCartao(ObjectSpace.GetObjects<TipoAtividade>().FirstOrDefault(f => f.Descricao == "Totais dos Publicadores"), visita.Data);
            var cartaoFixoAux = GerarCartao(ObjectSpace.GetObjects<TipoAtividade>().FirstOrDefault(f => f.Descricao == "Totais dos P. Auxiliares"), visita.Data);
            var cartaoFixoReg = GerarCartao(ObjectSpace.GetObjects<TipoAtividade>().FirstOrDefault(f => f.Descricao == "Totais dos P.Regulares"), visita.Data);
            var lancamentos = new[] { cartaoFixo, cartaoFixoAux, cartaoFixoReg }
                .Where(c => c != null).ToList();
            visita.Cartoes.AddRange(lancamentos);
            return lancamentos.Count > 0;
        }

        private bool VerificarConstante(object item, string value, bool atividade = true, bool showMessage = true) {
            if (item == null) {
                return false;
            }
            return true;
        }

        private System.Collections.Generic.IEnumerable<Assistencia> GerarAssistencias(Visita visita, DateTime atual) {
            var lancamentos = new System.Collections.Generic.List<Assistencia>();
            for (int i = 0; i < 6; i++) {
                var item = ObjectSpace.CreateObject<Assistencia>();
                lancamentos.Add(item);
            }
            return lancamentos;
        }

        private Cartao GerarCartao(TipoAtividade tipo, DateTime atual) {
            if (tipo == null) {
                result = false;
                return null;
            }
            var lancamento = ObjectSpace.CreateObject<Cartao>();
            lancamento.Tipo = tipo;
            // Each card gets six empty CartaoLancamento lines, the same count that
            // GerarAssistencias creates.
            for (int i = 0; i < 6; i++) {
              var item = ObjectSpace.CreateObject<CartaoLancamento>();
              lancamento.Lancamentos.Add(item);
            }
            return lancamento;
        }
    }
}
