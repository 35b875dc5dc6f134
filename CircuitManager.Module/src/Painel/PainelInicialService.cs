/*
 * Builds the data for the weekly home dashboard from the object space. For a reference date it
 * finds the week start and loads that week's visits. It picks a focus visit, falling back to the
 * next congregation visit in the following 180 days, and gathers series progress, appointments,
 * pending tasks, the next six weeks and events for the next 60 days into one PainelSemana. Every
 * query except the configuration and circuit lookups goes through Buscar, which adds the
 * active-circuit filter. The object space is the only shared state, and no particular call order
 * is required.
 */
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Xpo;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.Eventos;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
using CircuitManager.Module.BusinessObjects.ESP;
using CircuitManager.Module.BusinessObjects.RAP;
using CircuitManager.Module.Helpers;

namespace CircuitManager.Module.Painel;

/// <summary>
/// Stateless apart from the injected object space, so each public call runs fresh queries and
/// reflects the current stored data.
/// </summary>
public class PainelInicialService
    {
        /// <summary>
        /// Number of 7-day slots built by CarregarProximasSemanas, starting at the end of the
        /// displayed week; 6 weeks means 42 days.
        /// </summary>
        private const int SemanasItinerario = 6;
        /// <summary>
        /// Length in days of the event window, counted from the displayed week's start rather than
        /// from today.
        /// </summary>
        private const int DiasProximosEventos = 60;
        /// <summary>
        /// Overdue unconcluded visits beyond this count are folded into one summary pending item
        /// instead of being listed.
        /// </summary>
        private const int MaxVisitasPendentes = 5;

        /// <summary>
        /// Used by every query; when it is an XPObjectSpace, PreCarregar can also batch-load
        /// collections through its session.
        /// </summary>
        private readonly IObjectSpace objectSpace;

        public PainelInicialService(IObjectSpace objectSpace)
        {
            this.objectSpace = objectSpace;
        }

        /// <summary>
        /// The reference date only chooses the week shown. The agora value supplies today for
        /// pending deadlines, the greeting and the current-week flag, so browsing another week
        /// still shows today's pending items.
        /// </summary>
        public PainelSemana Carregar(DateTime referencia, DateTime agora)
        {
            // Time of day is dropped so deadline and date comparisons work on whole days.
            var hoje = agora.Date;
            var inicioSemana = PainelRegras.InicioSemana(referencia);
            // Exclusive upper bound for the week queries; the day before it is the last day shown.
            var fimSemana = inicioSemana.AddDays(7);
            // Null when no configuration exists; the helpers that receive it fall back to zero
            // lead times and empty labels.
            var config = objectSpace.GetObjects<Configuracao>().FirstOrDefault();
            // The active circuit is looked up directly rather than through Buscar; when none
            // exists the name fields stay null and PossuiCircuitoAtivo is false.
            var circuito = objectSpace.FindObject<Circuito>(CriteriaOperator.Parse("Ativo = True"));

            // Non-parallel visits sort before parallel ones (false orders before true), and each
            // group is ordered by date.
            var visitas = Buscar<Visita>(CriteriaOperator.Parse("Data >= ? And Data < ?", inicioSemana, fimSemana))
                .OrderBy(v => v.Paralelo).ThenBy(v => v.Data).ToList();

            // Prefers a non-parallel congregation visit and otherwise takes any congregation
            // visit. Visits without a congregation are never chosen, which CarregarFoco relies on.
            var visitaFoco = visitas.FirstOrDefault(v => EhVisitaCongregacao(v) && !v.Paralelo) ?? visitas.FirstOrDefault(EhVisitaCongregacao);
            // Captured before the fallback below, so the panel can tell a focus visit from this
            // week apart from one borrowed from later weeks.
            var focoEhDaSemana = visitaFoco != null;

            if (visitaFoco == null)
            {
                // Fallback focus: the earliest congregation visit within 180 days after the week,
                // skipping visits that have a parallel substitute.
                visitaFoco = Buscar<Visita>(CriteriaOperator.Parse(
                        "Data >= ? And Data < ? And Congregacao Is Not Null And SupSubstitutoParalelo Is Null",
                        fimSemana, fimSemana.AddDays(180)))
                    .OrderBy(v => v.Data).FirstOrDefault();
            }

            // FimSemana is shown as the inclusive last day, one day before the exclusive bound.
            // SemanaAtual is true when the reference date and today fall in the same week.
            var painel = new PainelSemana
            {
                Agora = agora,
                InicioSemana = inicioSemana,
                FimSemana = fimSemana.AddDays(-1),
                SemanaAtual = inicioSemana == PainelRegras.InicioSemana(hoje),
                Saudacao = PainelRegras.Saudacao(agora),
                NomeSupervisor = circuito?.NomeReduzido,
                Circuito = circuito?.Descricao,
                PossuiCircuitoAtivo = circuito != null,
                Serie = CarregarSerie(inicioSemana),
                ItinerarioSemana = visitas.Select(CriarItinerario).ToList(),
                Foco = visitaFoco == null ? null : CarregarFoco(visitaFoco),
                FocoEhDaSemana = focoEhDaSemana,
                Compromissos = CarregarCompromissos(inicioSemana, config),
                Pendencias = CarregarPendencias(hoje, config),
                ProximasSemanas = CarregarProximasSemanas(fimSemana),
                ProximosEventos = CarregarProximosEventos(inicioSemana)
            };

            return painel;
        }

        /// <summary>
        /// Loads the focus block for any chosen visit. The visit must have a congregation, because
        /// CarregarFoco reads its Oid without a null check.
        /// </summary>
        public VisitaFoco CarregarVisita(Visita visita)
        {
            return CarregarFoco(visita);
        }

        /// <summary>
        /// Reuses the private two-week query and keeps items overlapping the range: starting before
        /// fim and ending on or after inicio. Items more than 14 days after inicio are never
        /// returned, because the underlying query does not reach them.
        /// </summary>
        public IReadOnlyList<CompromissoItem> CarregarCompromissos(DateTime inicio, DateTime fim)
        {
            var config = objectSpace.GetObjects<Configuracao>().FirstOrDefault();
            return CarregarCompromissos(inicio, config).Where(c => c.Inicio < fim && c.Fim >= inicio).ToList();
        }

        /// <summary>
        /// The caller's criteria are ANDed with the active-circuit criteria for type T, so results
        /// stay within the active circuit as that helper defines it.
        /// </summary>
        private IList<T> Buscar<T>(CriteriaOperator criteria)
        {
            return objectSpace.GetObjects<T>(CriteriaOperator.And(criteria, CircuitoScopeHelper.GetActiveCircuitoCriteria(typeof(T))));
        }

        private static bool EhVisitaCongregacao(Visita visita)
        {
            return visita.Congregacao != null;
        }

        /// <summary>
        /// A visit counts as entered when any activity value is non-zero; a visit with no
        /// activities or only zeros counts as not entered.
        /// </summary>
        private static bool Lancada(Visita visita)
        {
            return visita.Atividades.Any(va => va.Valor != 0);
        }

        /// <summary>
        /// Loads the named collections for all objects in one batch. It only does this for an XPO
        /// object space with a non-empty list; otherwise it does nothing and the collections load
        /// lazily.
        /// </summary>
        private void PreCarregar<T>(IList<T> objetos, params string[] colecoes) where T : class
        {
            if (objetos.Count > 0 && objectSpace is XPObjectSpace xpObjectSpace)
            {
                xpObjectSpace.Session.PreFetch(objetos, colecoes);
            }
        }

        /// <summary>
        /// Turns a persistent object into a navigation target made of its runtime type and Oid;
        /// null stays null.
        /// </summary>
        private static PainelAlvo Alvo(DevExpress.Persistent.BaseImpl.BaseObject obj)
        {
            return obj == null ? null : new PainelAlvo(obj.GetType(), obj.Oid);
        }

        /// <summary>
        /// Takes the earliest series overlapping the week, meaning it starts by the week's last day
        /// and ends on or after its start. Returns null when there is none.
        /// </summary>
        private SerieProgresso CarregarSerie(DateTime inicio)
        {
            var serie = Buscar<Serie>(CriteriaOperator.Parse("Inicio <= ? And Fim >= ?", inicio.AddDays(7 - 1), inicio))
                .OrderBy(s => s.Inicio).FirstOrDefault();
            if (serie == null)
            {
                return null;
            }

            var inicioSerie = PainelRegras.InicioSemana(serie.Inicio);
            // Counts the weeks between the start weeks of the series' first and last days,
            // inclusive. For example, start weeks 21 days apart give 21/7+1 = 4. Math.Max keeps
            // the total at least 1.
            var total = Math.Max(1, (PainelRegras.InicioSemana(serie.Fim) - inicioSerie).Days / 7 + 1);
            // 1-based position of the displayed week in the series, clamped into 1..total. For
            // example, a week 14 days after the series' first week gives 3.
            var atual = Math.Clamp((inicio - inicioSerie).Days / 7 + 1, 1, total);
            // Only congregation visits count toward the concluded/total figures.
            var visitas = serie.Visitas.Where(EhVisitaCongregacao).ToList();

            return new SerieProgresso(
                PainelRegras.Periodo(serie.Inicio, serie.Fim),
                atual,
                total,
                visitas.Count(v => v.Concluida),
                visitas.Count,
                Alvo(serie));
        }

        /// <summary>
        /// Maps a visit to one itinerary row. A missing type gives a null description and a false
        /// Visita flag, and any non-empty Pastoreio text marks the flag as true.
        /// </summary>
        private static SemanaItinerario CriarItinerario(Visita visita)
        {
            return new SemanaItinerario(
                visita.Data,
                visita.DataFinal,
                visita.Tipo?.Descricao,
                visita.Congregacao?.Nome,
                EhVisitaCongregacao(visita),
                visita.Paralelo,
                visita.Esquema,
                visita.Tipo?.Visita ?? false,
                !string.IsNullOrEmpty(visita.Pastoreio),
                visita.Acompanhado,
                visita.AvisoEnviadoBetel,
                visita.AvisoEnviadoCongregacao,
                visita.FormulariosEnviados,
                visita.Concluida,
                Alvo(visita));
        }

        /// <summary>
        /// Assembles the focus block. It compares the visit's activity values with the latest
        /// earlier visit that has values, and adds attendance, the congregation's elders, servants
        /// and pioneers, and parallel visits in the same week.
        /// </summary>
        private VisitaFoco CarregarFoco(Visita visita)
        {
            var congregacao = visita.Congregacao;

            // Histórico: visitas desta congregação anteriores a esta.
            var historico = Buscar<Visita>(CriteriaOperator.Parse(
                    "Congregacao.Oid = ? And Data < ?", congregacao.Oid, visita.Data))
                .OrderByDescending(v => v.Data).ToList();

            // Batch-loads activities for the history and the visit itself, since Lancada and the
            // dictionaries below iterate every one of them.
            PreCarregar(historico.Append(visita).ToList(), "Atividades");

            // The linked previous visit is used when it has entered values; otherwise the code
            // takes the most recent earlier visit with values, because historico is ordered newest
            // first. Null when neither exists.
            var anterior = visita.VisitaAnterior is { } finalizada && Lancada(finalizada)
                ? finalizada
                : historico.FirstOrDefault(Lancada);

            // Keyed by activity Oid; entries without an activity are skipped, and duplicates keep
            // the first entry.
            var atuais = visita.Atividades
                .Where(va => va.Atividade != null)
                .GroupBy(va => va.Atividade.Oid)
                .ToDictionary(g => g.Key, g => g.First());

            // Same keying for the previous visit's values; an empty dictionary when there is no
            // previous visit.
            var valoresAnteriores = anterior == null
                ? new Dictionary<Guid, double>()
                : anterior.Atividades
                    .Where(va => va.Atividade != null)
                    .GroupBy(va => va.Atividade.Oid)
                    .ToDictionary(g => g.Key, g => g.First().Valor);

            var lancado = Lancada(visita);
            // Union of activities from both visits, de-duplicated by Oid. They are ordered by type
            // order, with untyped activities last through int.MaxValue, then by activity order.
            var atividades = atuais.Values.Select(va => va.Atividade)
                .Concat(anterior?.Atividades.Where(va => va.Atividade != null).Select(va => va.Atividade) ?? [])
                .GroupBy(a => a.Oid)
                .Select(g => g.First())
                .OrderBy(a => a.Tipo?.Ordem ?? int.MaxValue).ThenBy(a => a.Ordem)
                .ToList();

            // A non-zero Anterior stored on the current entry wins; otherwise the previous visit's
            // value is used, or null. For example, a stored 0 with a previous value of 42 yields
            // 42.
            double? Anterior(Atividade atividade)
            {
                if (atuais.TryGetValue(atividade.Oid, out var va) && va.Anterior != 0)
                {
                    return va.Anterior;
                }
                return valoresAnteriores.TryGetValue(atividade.Oid, out var valor) ? valor : null;
            }

            // Null for every activity until the visit has any non-zero value, so an unentered
            // visit shows blanks rather than zeros.
            double? Atual(Atividade atividade)
            {
                return lancado && atuais.TryGetValue(atividade.Oid, out var va) ? va.Valor : null;
            }

            // One KPI per Destaques entry, in that order. Each is matched by activity description
            // and type description; when no activity matches, both values are null.
            var kpis = Destaques
                .Select(d =>
                {
                    var atividade = atividades.FirstOrDefault(a => a.Descricao == d.Atividade && a.Tipo?.Descricao == d.Tipo);
                    return atividade == null
                        ? new IndicadorKpi(d.Rotulo, null, null)
                        : new IndicadorKpi(d.Rotulo, Atual(atividade), Anterior(atividade));
                }).ToList();

            // Untyped activities are grouped under "Outros" and sorted last.
            var comparativo = atividades.Select(a => new IndicadorComparativo(
                a.Tipo?.Descricao ?? "Outros",
                a.Tipo?.Ordem ?? int.MaxValue,
                a.Descricao,
                a.Ordem,
                Anterior(a),
                Atual(a))).ToList();

            // Attendance comes from this visit when entered, else from the previous visit; the
            // source text says which one.
            var (assistencia, fonte) = CarregarAssistencia(visita, anterior);

            // A person flagged in more than one role appears in each matching list below.
            var pessoas = Buscar<Irmao>(CriteriaOperator.Parse(
                    "Congregacao.Oid = ? And (Anciao = True Or Servo = True Or Pioneiro = True)",
                    congregacao.Oid))
                .OrderBy(i => i.Nome).ToList();

            // Loads both collections for all listed people in one batch before Pessoa reads
            // Assuntos for each person.
            PreCarregar(pessoas, "Privilegios", "Assuntos");

            // Visitas paralelas na mesma semana.
            var inicioSemana = PainelRegras.InicioSemana(visita.Data);
            // Other visits in the same week that have a parallel substitute, excluding this visit.
            // The substitute's short name falls back to the full name.
            var paralelas = Buscar<Visita>(CriteriaOperator.Parse(
                    "Data >= ? And Data < ? And SupSubstitutoParalelo Is Not Null And Oid <> ?",
                    inicioSemana, inicioSemana.AddDays(7), visita.Oid))
                .Where(v => v.Congregacao != null)
                .Select(v => new VisitaParalelaItem(
                    v.Congregacao.Nome,
                    v.SupSubstitutoParalelo?.NomeReduzido ?? v.SupSubstitutoParalelo?.Nome,
                    Alvo(v)))
                .ToList();

            // The visit's own final talk theme overrides the series theme unless it is blank.
            // Evolucao covers this visit plus up to five earlier ones, newest first, and
            // CarregarEvolucao reorders them by date.
            var foco = new VisitaFoco
            {
                Visita = Alvo(visita),
                Congregacao = Alvo(congregacao),
                Tipo = visita.Tipo?.Descricao,
                CongregacaoNome = congregacao.Nome,
                CongregacaoNumero = congregacao.Numero,
                Data = visita.Data,
                DataFinal = visita.DataFinal,
                Periodo = visita.DataCompleta,
                Esquema = visita.Esquema,
                Endereco = EnderecoHelper.Formatar(congregacao.Endereco),
                Coordenador = Contato(congregacao.Coordenador),
                Secretario = Contato(congregacao.Secretario),
                DiscursoServico = visita.Serie?.TemaDiscursoServico,
                DiscursoPublico = visita.Serie?.TemaDiscursoPublico,
                DiscursoFinal = string.IsNullOrWhiteSpace(visita.TemaDiscursoFinal)
                    ? visita.Serie?.TemaDiscursoFinalSerie
                    : visita.TemaDiscursoFinal,
                TemaAnciaosServos = visita.Serie?.TemaEsbocoACSM,
                Observacoes = PainelRegras.TextoSimples(congregacao.Observacoes),
                AvisoBetel = visita.AvisoEnviadoBetel,
                AvisoCongregacao = visita.AvisoEnviadoCongregacao,
                Formularios = visita.FormulariosEnviados,
                Concluida = visita.Concluida,
                DesignacaoAnciaos = PainelRegras.Linhas(visita.DesignacaoAnciaos),
                DesignacaoServos = PainelRegras.Linhas(visita.DesignacaoServos),
                Remocoes = PainelRegras.Linhas(visita.RemocaoAnciaosServos),
                Despesas = visita.Despesas.ToString(),
                PossuiDespesas = visita.PossuiDespesas,
                DataAnterior = anterior?.Data,
                AtualLancado = lancado,
                Kpis = kpis,
                Comparativo = comparativo,
                Anciaos = pessoas.Where(p => p.Anciao).Select(p => Pessoa(p, congregacao)).ToList(),
                Servos = pessoas.Where(p => p.Servo).Select(p => Pessoa(p, congregacao)).ToList(),
                Pioneiros = pessoas.Where(p => p.Pioneiro).Select(p => Pessoa(p, congregacao)).ToList(),
                Assistencia = assistencia,
                AssistenciaFonte = fonte,
                Evolucao = CarregarEvolucao(historico.Take(5).Prepend(visita)),
                Paralelas = paralelas
            };
            return foco;
        }

        /// <summary>
        /// Returns the first point list containing any non-zero value, checking the current visit
        /// and then the previous one. When neither has one, it returns an empty list with a null
        /// source.
        /// </summary>
        private static (IReadOnlyList<AssistenciaPonto> Pontos, string Fonte) CarregarAssistencia(Visita visita, Visita anterior)
        {
            // The label is the month formatted with the current culture. When the month is
            // missing, it falls back to a 1-based position, such as "Mês 3" for index 2.
            AssistenciaPonto Ponto(Assistencia a, int i)
            {
                return new AssistenciaPonto(
                    a.Mes?.ToString("MMM/yy") ?? $"Mês {i + 1}",
                    a.MeioSemana,
                    a.FinalSemana);
            }

            // A null visit gives an empty list, and points without a month sort last.
            List<AssistenciaPonto> Pontos(Visita v)
            {
                return v?.Assistencias
                    .OrderBy(a => a.Mes ?? DateTime.MaxValue)
                    .Select(Ponto)
                    .ToList() ?? new List<AssistenciaPonto>();
            }

            var atual = Pontos(visita);
            if (atual.Any(p => p.MeioSemana != 0 || p.FimSemana != 0))
            {
                return (atual, "Lançada nesta visita");
            }

            var doAnterior = Pontos(anterior);
            if (doAnterior.Any(p => p.MeioSemana != 0 || p.FimSemana != 0))
            {
                // Here anterior cannot be null, because Pontos(null) returns an empty list and
                // would fail the check above.
                return (doAnterior, $"Da visita anterior ({anterior!.Data:dd/MM/yyyy}) — ainda não lançada nesta visita");
            }

            return (Array.Empty<AssistenciaPonto>(), null);
        }

        /// <summary>
        /// One point per visit in ascending date order, with active publishers and weekend meeting
        /// average as the series.
        /// </summary>
        private static IReadOnlyList<EvolucaoPonto> CarregarEvolucao(IEnumerable<Visita> visitas)
        {
            return visitas.OrderBy(v => v.Data)
                .Select(v => new EvolucaoPonto(
                    v.Data,
                    Valor(v, "Geral", "Ativos"),
                    Valor(v, "Assistência", "Média reunião no fim de semana")))
                .ToList();

            static double? Valor(Visita visita, string tipo, string atividade)
            {
                // Uses the first entry whose activity and type descriptions both match.
                var item = visita.Atividades.FirstOrDefault(a => a.Atividade?.Descricao == atividade && a.Atividade.Tipo?.Descricao == tipo);
                // Zero is turned into null, so a missing or unentered value shows as a gap instead
                // of a drop to zero.
                return item != null && item.Valor != 0 ? item.Valor : null;
            }
        }

        /// <summary>
        /// Null input gives a null contact; a missing contact record gives null phone and email and
        /// false for WhatsApp.
        /// </summary>
        private static PessoaContato Contato(Irmao irmao)
        {
            return irmao == null ? null : new PessoaContato(
                irmao.NomeReduzido ?? irmao.Nome,
                irmao.Contato?.Telefone1,
                irmao.Contato?.WhatsApp ?? false,
                Alvo(irmao))
            {
                Email = irmao.Contato?.Email,
                ArquivoFoto = irmao.ArquivoFoto
            };
        }

        /// <summary>
        /// The coordinator check runs first, so a person who is both coordinator and secretary is
        /// marked "Coordenador".
        /// </summary>
        private static PessoaResumo Pessoa(Irmao irmao, Congregacao congregacao)
        {
            var destaque = irmao.Oid == congregacao.Coordenador?.Oid
                ? "Coordenador"
                : irmao.Oid == congregacao.Secretario?.Oid ? "Secretário" : null;

            return new PessoaResumo(
                Alvo(irmao),
                irmao.Nome,
                destaque,
                irmao.PrivilegiosAtuais,
                irmao.Contato?.Telefone1,
                irmao.Contato?.WhatsApp ?? false,
                irmao.Avaliacao,
                irmao.PotencialComentario,
                irmao.Comentarios,
                irmao.Assuntos.Select(a => a.Descricao).ToList())
            {
                Email = irmao.Contato?.Email,
                ArquivoFoto = irmao.ArquivoFoto
            };
        }

        /// <summary>
        /// Appointments overlapping the 14 days from inicio, ordered by start. The numeric Label
        /// indexes into the configured label list.
        /// </summary>
        private IReadOnlyList<CompromissoItem> CarregarCompromissos(DateTime inicio, Configuracao config)
        {
            var legendas = config?.Labels.ToList() ?? new List<SchedulerLabel>();

            return Buscar<Compromisso>(CriteriaOperator.Parse("StartOn < ? And EndOn >= ?", inicio.AddDays(14), inicio))
                .OrderBy(c => c.StartOn)
                .Select(c =>
                {
                    // An index that is negative or past the list, or any index when there is no
                    // configuration, yields no color or description.
                    var label = c.Label >= 0 && c.Label < legendas.Count ? legendas[c.Label] : null;
                    return new CompromissoItem(
                        Alvo(c),
                        c.Subject,
                        c.Location,
                        c.StartOn,
                        c.EndOn,
                        c.AllDay,
                        label?.Cor,
                        label?.Descricao);
                })
                .ToList();
        }

        /// <summary>
        /// Collects pending items from several sources: send deadlines, overdue visits,
        /// reimbursements, assembly notices, the calendar and backup. It then orders them for
        /// display.
        /// </summary>
        private IReadOnlyList<PendenciaItem> CarregarPendencias(DateTime hoje, Configuracao config)
        {
            var pendencias = new List<PendenciaItem>();
            // Notice and form lead times fall back to the Betel lead time when not positive. For
            // example, InformarBetel 30, EnviarAviso 0 and EnviarFormularios 15 give 30, 30 and
            // 15.
            var infoBetel = config?.InformarBetel ?? 0;
            var antecedenciaAviso = config?.EnviarAviso > 0 ? config.EnviarAviso : infoBetel;
            var antecedenciaFormularios = config?.EnviarFormularios > 0 ? config.EnviarFormularios : infoBetel;

            // Uma única consulta para visitas em aberto (não concluídas, que começam até a
            // janela de antecedência mais 7 dias); o particionamento por prazo, a ordenação
            // e a exclusão das paralelas são feitos em memória, e o resultado é
            // compartilhado com as pendências de visita não concluída mais abaixo.
            var limiteJanela = hoje.AddDays(Math.Max(infoBetel, Math.Max(antecedenciaAviso, antecedenciaFormularios)) + 7);
            // With those numbers the window ends at today + max(30, 30, 15) + 7 = 37 days. Since
            // no lower date bound is set, long-overdue unconcluded visits are included too.
            var emAberto = Buscar<Visita>(CriteriaOperator.Parse("Concluida = False And Data <= ?", limiteJanela))
                .Where(EhVisitaCongregacao)
                .ToList();

            // Visits still running or upcoming, non-parallel, and of the configured visit type
            // when one is set, in date order.
            foreach (var v in emAberto
                         .Where(v => v.DataFinal >= hoje && !v.Paralelo && (config?.TipoVisita == null || v.Tipo?.Oid == config.TipoVisita.Oid))
                         .OrderBy(v => v.Data))
            {
                // Each of the three checks adds an item only when not yet sent and when
                // SeveridadePrazo returns a severity for its deadline.
                AdicionarEnvio(pendencias, hoje, v, v.AvisoEnviadoBetel, "Informar Betel", infoBetel);
                AdicionarEnvio(pendencias, hoje, v, v.AvisoEnviadoCongregacao, "Enviar aviso à congregação", antecedenciaAviso);
                AdicionarEnvio(pendencias, hoje, v, v.FormulariosEnviados, "Enviar formulários", antecedenciaFormularios);
            }

            // Ended before today and not concluded, newest first. Unlike the loop above, parallel
            // visits and other visit types are kept here.
            var naoConcluidas = emAberto.Where(v => v.DataFinal < hoje).OrderByDescending(v => v.Data).ToList();
            pendencias.AddRange(naoConcluidas.Take(MaxVisitasPendentes).Select(v => new PendenciaItem(
                PainelSeveridade.Grave,
                "Visita não concluída",
                $"{v.Congregacao.Nome} · {v.DataCompleta}",
                v.DataFinal,
                PainelAcao.AbrirObjeto,
                Alvo(v))));
            // For example, 8 overdue visits give 5 listed items plus "Mais 3 visitas não
            // concluídas", which opens the visit list.
            if (naoConcluidas.Count > MaxVisitasPendentes)
            {
                pendencias.Add(new PendenciaItem(
                    PainelSeveridade.Grave,
                    $"Mais {naoConcluidas.Count - MaxVisitasPendentes} visitas não concluídas",
                    "Abra a lista de visitas para revisar",
                    null,
                    PainelAcao.Navegar,
                    null,
                    ItemNavegacao: nameof(Visita) + "_ListView"));
            }

            // Every visit in the active circuit with a requested reimbursement, whatever its date.
            pendencias.AddRange(
                Buscar<Visita>(CriteriaOperator.Parse("Despesas = ?", Reembolso.Solicitado))
                    .Where(v => v.Congregacao != null)
                    .OrderBy(v => v.Data)
                    .Select(v => new PendenciaItem(
                        PainelSeveridade.Atencao,
                        "Reembolso aguardando",
                        $"{v.Congregacao.Nome} · {v.DataCompleta}",
                        null,
                        PainelAcao.AbrirObjeto,
                        Alvo(v))));

            // Without configuration the lead time is 0, so only parts from today through 7 days
            // ahead are checked.
            var antecedenciaAssembleia = config?.EnviarAvisoAssembleia ?? 0;
            foreach (var evento in Buscar<AssembleiaParte>(CriteriaOperator.Parse(
                         "AvisoEnviado = False And Data >= ? And Data <= ?",
                         hoje, hoje.AddDays(antecedenciaAssembleia + 7))))
            {
                var prazo = evento.Data.Date.AddDays(-antecedenciaAssembleia);
                var severidade = PainelRegras.SeveridadePrazo(prazo, hoje);
                if (severidade != null)
                {
                    pendencias.Add(new PendenciaItem(
                        severidade.Value,
                        "Enviar aviso da assembleia",
                        $"{evento.Assembleia?.Tema} · {evento.Data:dd/MM}",
                        prazo,
                        PainelAcao.AbrirObjeto,
                        Alvo(evento.Assembleia)));
                }
            }

            // Visitas/assembleias dos próximos 14 dias sem compromisso correspondente na agenda.
            var semEventos = ContarSemEventos(hoje);
            // Added only when at least one expected visit or assembly part lacks a calendar entry;
            // its action asks the UI to generate the entries.
            if (semEventos > 0)
            {
                pendencias.Add(new PendenciaItem(
                    PainelSeveridade.Atencao,
                    "Agenda desatualizada",
                    $"{semEventos} visita(s)/assembleia(s) dos próximos 14 dias sem eventos na agenda. Clique para gerar.",
                    null,
                    PainelAcao.GerarEventos,
                    null));
            }

            // MinValue means no backup has been recorded, so no item is raised; otherwise a backup
            // older than 7 days raises one.
            if (config != null && config.LastBackup > DateTime.MinValue && config.LastBackup < hoje.AddDays(-7))
            {
                pendencias.Add(new PendenciaItem(
                    PainelSeveridade.Atencao,
                    "Backup automático não executado",
                    $"Último backup em {config.LastBackup:dd/MM/yyyy}",
                    null,
                    PainelAcao.Navegar,
                    null,
                    ItemNavegacao: nameof(Configuracao) + "_ListView"));
            }

            // Severity descending in enum order, then earliest deadline, with items without a
            // deadline last. OrderBy is stable, so ties keep the order in which they were added.
            return pendencias
                .OrderByDescending(p => p.Severidade)
                .ThenBy(p => p.Prazo ?? DateTime.MaxValue)
                .ToList();
        }

        /// <summary>
        /// Deadline is the visit's start date minus the lead days. For example, a visit 20 days
        /// away with 30 lead days had its deadline 10 days ago, and SeveridadePrazo decides whether
        /// and how strongly to flag it.
        /// </summary>
        private static void AdicionarEnvio(List<PendenciaItem> pendencias, DateTime hoje, Visita visita, bool enviado, string titulo, int diasAntes)
        {
            if (enviado)
            {
                return;
            }

            var prazo = visita.Data.Date.AddDays(-diasAntes);
            var severidade = PainelRegras.SeveridadePrazo(prazo, hoje);
            if (severidade != null)
            {
                pendencias.Add(new PendenciaItem(
                    severidade.Value,
                    titulo,
                    $"{visita.Congregacao.Nome} · visita em {visita.Data:dd/MM}",
                    prazo,
                    PainelAcao.AbrirObjeto,
                    new PainelAlvo(typeof(Visita), visita.Oid)));
            }
        }

        /// <summary>
        /// Builds the expected calendar keys, "vt-" plus the Oid for visits and "as-" plus the Oid
        /// for assembly parts. It counts those that have no appointment with a matching Key.
        /// </summary>
        private int ContarSemEventos(DateTime hoje)
        {
            var limite = hoje.AddDays(14);
            // Starting 6 days back, together with DataFinal after today, keeps a visit already
            // under way. Concluded visits and visits with a parallel substitute are excluded.
            var esperadas = Buscar<Visita>(CriteriaOperator.Parse(
                    "Concluida = False And Data <= ? And Data >= ? And SupSubstitutoParalelo Is Null",
                    limite, hoje.AddDays(-6)))
                .Where(v => v.DataFinal > hoje)
                .Select(v => $"vt-{v.Oid}")
                .Concat(Buscar<AssembleiaParte>(CriteriaOperator.Parse("Data > ? And Data <= ?", hoje, limite))
                    .Select(a => $"as-{a.Oid}"))
                .ToList();

            // Returns early so an empty IN query is never issued.
            if (esperadas.Count == 0)
            {
                return 0;
            }

            var existentes = Buscar<Compromisso>(new InOperator("Key", esperadas))
                .Select(c => c.Key)
                .ToHashSet();

            return esperadas.Count(k => !existentes.Contains(k));
        }

        /// <summary>
        /// Six consecutive 7-day slots starting at inicio. A slot is produced even when it has no
        /// visits, and within a slot visits are ordered by date, non-parallel first.
        /// </summary>
        private IReadOnlyList<SemanaSlot> CarregarProximasSemanas(DateTime inicio)
        {
            var fim = inicio.AddDays(SemanasItinerario * 7);
            var visitas = Buscar<Visita>(CriteriaOperator.Parse("Data >= ? And Data < ?", inicio, fim))
                .OrderBy(v => v.Data).ThenBy(v => v.Paralelo)
                .ToList();

            return Enumerable.Range(0, SemanasItinerario)
                .Select(i => inicio.AddDays(7 * i))
                .Select(semana => new SemanaSlot(
                    semana,
                    visitas.Where(v => v.Data >= semana && v.Data < semana.AddDays(7))
                        .Select(CriarItinerario)
                        .ToList()))
                .ToList();
        }

        /// <summary>
        /// Merges assembly parts, regional conventions, pioneer meetings, pioneer school classes
        /// and Kingdom Ministry School classes that fall within DiasProximosEventos days of inicio.
        /// Sources with a single Data share one criteria object.
        /// </summary>
        private IReadOnlyList<EventoItem> CarregarProximosEventos(DateTime inicio)
        {
            var fim = inicio.AddDays(DiasProximosEventos);
            var criteria = CriteriaOperator.Parse("Data >= ? And Data < ?", inicio, fim);
            var eventos = new List<EventoItem>();

            // The title depends on the representative flag, and a non-blank part description is
            // appended after " · ".
            eventos.AddRange(Buscar<AssembleiaParte>(criteria).Select(p => new EventoItem(
                (p.Assembleia?.Representante ?? false ? "Assembleia com Rep. de Betel" : "Assembleia de Circuito")
                + (string.IsNullOrWhiteSpace(p.Parte?.Descricao) ? string.Empty : " · " + p.Parte.Descricao),
                p.Assembleia?.Tema,
                p.Data,
                null,
                p.Local,
                Alvo(p.Assembleia))));

            // A convention is included when it starts before the window end and either starts or
            // ends on or after the window start, so one already under way still appears.
            eventos.AddRange(Buscar<Congresso>(CriteriaOperator.Parse(
                    "StartDate < ? And (StartDate >= ? Or EendDate >= ?)", fim, inicio, inicio))
                .Select(c => new EventoItem("Congresso Regional", c.Tema ?? c.Name, c.StartDate, c.EendDate, c.Local, Alvo(c))));

            eventos.AddRange(Buscar<ReuniaoAnualParte>(criteria).Select(p => new EventoItem(
                "Reunião com os Pioneiros", p.Evento?.Tema, p.Data, null, p.Local, Alvo(p.Evento))));

            eventos.AddRange(Buscar<Turma>(criteria).Select(t => new EventoItem(
                "Escola de Pioneiros", $"Turma {t.Numero}", t.Data, t.DataFinal, t.Congregacao?.Nome, Alvo(t.Escola))));

            eventos.AddRange(Buscar<BusinessObjects.Escolas.EMR.EscolaMinisterioReinoTurma>(criteria).Select(t =>
            {
                var nome = "Escola do Ministério do Reino";
                return new EventoItem(nome, $"{t.Escola?.Descricao} · Turma {t.Numero}", t.Data, null, t.Local, Alvo(t.Escola));
            }));

            // Events without a target, such as a part with no assembly, are dropped, and the rest
            // are ordered by start.
            return eventos.Where(e => e.Alvo != null).OrderBy(e => e.Inicio).ToList();
        }

        // ---------------------------------------------------------------------
        // Indicadores da visita em foco
        // ---------------------------------------------------------------------

        private static readonly (string Rotulo, string Tipo, string Atividade)[] Destaques =
        {
            ("Publicadores ativos", "Geral", "Ativos"),
            ("Média de publicadores", "Geral", "Média de publicadores"),
            ("Assistência média (FS)", "Assistência", "Média reunião no fim de semana"),
            ("Pioneiros regulares", "Geral", "Total de pioneiros regulares"),
            ("Anciãos", "Geral", "Total de anciãos"),
            ("Servos ministeriais", "Geral", "Total de servos")
        };
    }
