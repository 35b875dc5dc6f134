/*
 * Builds the planner's list of events from the circuit records that are still current or upcoming,
 * plus the recurring agendas stored in the configuration. GerarEventos reads the single
 * configuration and loads its labels, statuses and agendas into fields, then walks visits,
 * assemblies, pioneer meetings and schools, congresses and ministry-school classes. Each record
 * goes to a Gerar* method that adds its main event, any rehearsal or preparation events and its
 * agenda events, all through Adicionar. The Oid of every record processed is collected so the
 * result can report which sources were covered, even where a record added no event.
 */
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.ESP;
using CircuitManager.Module.BusinessObjects.Eventos;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
using CircuitManager.Module.BusinessObjects.Escolas.EMR;
using CircuitManager.Module.BusinessObjects.RAP;
using DevExpress.ExpressApp;
using DevExpress.Persistent.BaseImpl;
using System;
using System.Collections.Generic;
using System.Linq;
using EventType = CircuitManager.Module.BusinessObjects.EventType;

namespace CircuitManager.Module.Helpers;

/// <summary>
/// Produz os eventos do planejador a partir dos registros do circuito e das agendas configuradas.
/// </summary>
public class EventGenerator : IEventGenerator {

    /// <summary>
    /// Reminder lead times passed to events: one day for secondary events and tasks, five days for
    /// most main events.
    /// </summary>
    private static readonly TimeSpan UmDia = TimeSpan.FromDays(1), CincoDias = TimeSpan.FromDays(5);

    /// <summary>
    /// Working state rebuilt at the start of each GerarEventos call and read by every Gerar* and
    /// Adicionar* helper, so those helpers only work after GerarEventos has filled these fields.
    /// </summary>
    private Configuracao config;
    private List<SchedulerLabel> legendas;
    private List<SchedulerStatus> status;
    private List<Agenda> agendas;
    private List<RecordEvent> eventos;
    private HashSet<Guid> origens;

    /// <summary>Gera todos os eventos planejados a partir da data do dia.</summary>
    public AgendaPlanejada GerarEventos(IObjectSpace objectSpace, DateTime agora) {
        // Only the first configuration object is used; without one there is nothing to resolve
        // labels or agendas from, so no plan is produced and null is returned.
        config = objectSpace.GetObjects<Configuracao>().FirstOrDefault();
        if (config == null) {
            return null;
        }

        var hoje = agora.Date;
        // Labels and statuses are copied to lists because events store their position in these
        // lists, not the objects themselves.
        legendas = config.Labels.ToList();
        status = config.Status.ToList();
        agendas = config.Agendas.ToList();
        eventos = new List<RecordEvent>();
        origens = new HashSet<Guid>();

        // The database filter keeps visits starting up to six days back, and the in-memory filter
        // then drops those already finished. For example, today the 10th: a visit from the 5th to
        // the 11th is kept, and one from the 4th to the 9th is dropped.
        foreach (Visita visita in objectSpace.GetObjects<Visita>(
            DevExpress.Data.Filtering.CriteriaOperator.Parse("Concluida = False And Data >= ?", hoje.AddDays(-6))).Where(v => v.DataFinal >= hoje)) {
            GerarVisita(visita);
        }
        foreach (AssembleiaParte parte in objectSpace.GetObjects<AssembleiaParte>(
            DevExpress.Data.Filtering.CriteriaOperator.Parse("Data >= ?", hoje))) {
            GerarAssembleia(parte);
        }
        foreach (ReuniaoAnualParte parte in objectSpace.GetObjects<ReuniaoAnualParte>(
            DevExpress.Data.Filtering.CriteriaOperator.Parse("Data >= ?", hoje))) {
            GerarReuniaoPioneiros(parte);
        }
        foreach (Turma turma in objectSpace.GetObjects<Turma>(
            DevExpress.Data.Filtering.CriteriaOperator.Parse("Data >= ?", hoje.AddDays(-6))).Where(t => t.DataFinal >= hoje)) {
            GerarEscolaPioneiros(turma);
        }
        // A congress is included if either its end date or its start date is today or later.
        foreach (Congresso congresso in objectSpace.GetObjects<Congresso>(
            DevExpress.Data.Filtering.CriteriaOperator.Parse("EendDate >= ? Or StartDate >= ?", hoje, hoje))) {
            GerarCongresso(congresso);
        }
        foreach (EscolaMinisterioReinoTurma turma in objectSpace.GetObjects<EscolaMinisterioReinoTurma>(
            DevExpress.Data.Filtering.CriteriaOperator.Parse("Data >= ?", hoje))) {
            GerarEscolaMinisterio(turma);
        }

        // The collected Oids are handed back wrapped in a read-only set next to the events.
        return new AgendaPlanejada(eventos, new ReadOnlyHashSet<Guid>(origens));
    }

    private void GerarVisita(Visita visita) {
        // The Oid is recorded before any early return, so a parallel visit without a congregation
        // still counts as a processed source.
        origens.Add(visita.Oid);
        var (legenda, situacao) = LegendaVisita(visita);
        var tipo = visita.Tipo?.Descricao ?? "Visita";

        if (visita.Paralelo) {
            if (visita.Congregacao == null) {
                return;
            }
            // Falls back to the full name when there is no short name. With no substitute at all,
            // both are null and the subject ends with empty parentheses.
            var superintendente = visita.SupSubstitutoParalelo?.NomeReduzido ?? visita.SupSubstitutoParalelo?.Nome;
            // Parallel visits get only this event: the method returns right after it, so they have
            // no preparation tasks and no agenda events.
            Adicionar($"vt-{visita.Oid}", visita, Guid.Empty, $"Visita paralela - {visita.Congregacao.Nome} ({superintendente})",
                      visita.DataCompleta, EnderecoHelper.Formatar(visita.Congregacao.Endereco),
                      visita.Data.AddHours(14), visita.DataFinal.AddHours(22), true, legenda, situacao, UmDia);
            return;
        }

        var assunto = visita.Congregacao == null ? tipo : tipo + " - " + visita.Congregacao.Nome;
        var descricao = string.IsNullOrEmpty(visita.Esquema) ? visita.DataCompleta : visita.DataCompleta + "\r\n" + visita.Esquema;
        // The visit spans from 14:00 on its first day to 22:00 on its last day, flagged as
        // all-day.
        Adicionar($"vt-{visita.Oid}", visita, Guid.Empty, assunto, descricao, visita.Congregacao == null ? null : EnderecoHelper.Formatar(visita.Congregacao.Endereco),
                  visita.Data.AddHours(14), visita.DataFinal.AddHours(22), true, legenda, situacao, UmDia);

        // Tarefas de preparação apenas para as visitas às congregações.
        if (visita.Congregacao != null && visita.Tipo != null && visita.Tipo.Oid == config.TipoVisita?.Oid) {
            AdicionarTarefa(!visita.AvisoEnviadoBetel, $"ibtl-{visita.Oid}", visita, "Informar Betel - " + assunto,
                            visita.DataCompleta, visita.Data, config.InformarBetel, legenda, situacao);
            AdicionarTarefa(!visita.AvisoEnviadoCongregacao, $"eavt-{visita.Oid}", visita, "Enviar aviso da visita - " + assunto,
                            visita.DataCompleta, visita.Data, config.EnviarAviso > 0 ? config.EnviarAviso : config.InformarBetel, legenda, situacao);
            AdicionarTarefa(!visita.FormulariosEnviados, $"efvt-{visita.Oid}", visita, "Enviar formulários da visita - " + assunto,
                            visita.DataCompleta, visita.Data, config.EnviarFormularios > 0 ? config.EnviarFormularios : config.InformarBetel,
                            legenda, situacao);
        }

        // Agendas with no visit type apply to every visit; the others apply only when their type
        // matches this visit's type.
        AdicionarAgendas(EventType.Visita, "agvt", visita, visita.Data, legenda, situacao,
            agenda => agenda.TipoVisita == null || agenda.TipoVisita.Oid == visita.Tipo?.Oid);
    }

    /// <summary>
    /// The visit type's own label and status take precedence over the configuration defaults.
    /// Indice turns each one into its position in the loaded list.
    /// </summary>
    private (int legenda, int situacao) LegendaVisita(Visita visita) =>
        (Indice(legendas, visita.Tipo?.EventLegenda ?? config.EventLegendaVisita),
         Indice(status, visita.Tipo?.EventStatus ?? config.EventStatusVisita));

    /// <summary>
    /// Non-visit events all share the assembly label and status from the configuration; this is
    /// re-read on each access.
    /// </summary>
    private (int legenda, int situacao) LegendaEvento =>
        (Indice(legendas, config.EventLegendaAssembleia), Indice(status, config.EventStatusAssembleia));

    private void GerarAssembleia(AssembleiaParte parte) {
        origens.Add(parte.Oid);
        var (legenda, situacao) = LegendaEvento;
        var assembleia = parte.Assembleia;
        // A missing assembly leaves the theme empty, giving "Assembleia - " followed only by the
        // part suffix.
        var assunto = "Assembleia" + (assembleia?.Representante == true ? " com Representante" : string.Empty) +
                      " - " + assembleia?.Tema + Parte(parte.Parte);
        var descricao = "SA: " + parte.SupAssembleia?.NomeReduzido + " SAA: " + parte.Ajudante?.NomeReduzido;

        AdicionarNaData($"as-{parte.Oid}", parte, assunto, descricao, parte.Local, parte.Data, 22, legenda, situacao, CincoDias);
        // Rehearsals carry a 30-day reminder. Their description lists the designated speakers,
        // built by Oradores.
        if (TemData(parte.DataEnsaio)) {
            AdicionarNaData($"asas-{parte.Oid}", parte, "Ensaio da assembleia" + Parte(parte.Parte),
                            Oradores("ORADORES ASSEMBLEIA", parte.Parte, parte.Designacoes.Select(d => ((IMeetingTimerPrograma)d.Programa, d.Designado))),
                            parte.LocalEnsaio, parte.DataEnsaio, 2, legenda, situacao, TimeSpan.FromDays(30));
        }
        // Pre-assembly events are added only when the part holds a pre-assembly and the date is
        // set.
        if (parte.RealizaPre && TemData(parte.DataPreAssembleia)) {
            AdicionarNaData($"aspr-{parte.Oid}", parte, "Pré-assembleia - " + assembleia?.TemaPreAssembleia + Parte(parte.Parte),
                            descricao, parte.LocalPreAssembleia, parte.DataPreAssembleia, 4, legenda, situacao, UmDia);
        }
        if (parte.RealizaPre && TemData(parte.DataEnsaioPreAssembleia)) {
            AdicionarNaData($"aspe-{parte.Oid}", parte, "Ensaio da pré-assembleia" + Parte(parte.Parte),
                            Oradores("ORADORES PRÉ-ASSEMBLEIA", parte.Parte, parte.PreDesignacoes.Select(d => ((IMeetingTimerPrograma)d.Designacao, d.Designado))),
                            parte.LocalPreAssembleia, parte.DataEnsaioPreAssembleia, 2, legenda, situacao, UmDia);
        }
        if (TemData(parte.ReuniaoDepartamentos)) {
            AdicionarNaData($"asrd-{parte.Oid}", parte, "Reunião dos departamentos da assembleia" + Parte(parte.Parte), string.Empty,
                            parte.LocalReuniaoDepartamentos, parte.ReuniaoDepartamentos, 2, legenda, situacao, UmDia);
        }
        if (TemData(parte.DataMontagem)) {
            AdicionarNaData($"asmo-{parte.Oid}", parte, "Montagem da assembleia" + Parte(parte.Parte), string.Empty,
                            parte.Local, parte.DataMontagem, 4, legenda, situacao, UmDia);
        }
        // Notice and reminder tasks are created only while the matching sent flag is false and the
        // configured lead days are positive.
        AdicionarTarefa(!parte.AvisoEnviado, $"eaas-{parte.Oid}", parte, "Enviar aviso da Assembleia - " + assunto, string.Empty,
                        parte.Data, config.EnviarAvisoAssembleia, legenda, situacao);
        AdicionarTarefa(!parte.LembreteEnviado, $"elas-{parte.Oid}", parte, "Enviar lembrete da Assembleia - " + assunto, string.Empty,
                        parte.Data, config.EnviarLembreteAssembleia, legenda, situacao);
        AdicionarAgendas(EventType.Assembleia, "agas", parte, parte.Data, legenda, situacao);
    }

    private void GerarReuniaoPioneiros(ReuniaoAnualParte parte) {
        origens.Add(parte.Oid);
        var (legenda, situacao) = LegendaEvento;
        AdicionarNaData($"ra-{parte.Oid}", parte, "Reunião Especial com os Pioneiros" + Parte(parte.Parte), "Tema: " + parte.Evento?.Tema,
                        parte.Local, parte.Data, 22, legenda, situacao, CincoDias);
        if (TemData(parte.DataEnsaio)) {
            AdicionarNaData($"asra-{parte.Oid}", parte, "Ensaio da Reunião Especial com os Pioneiros" + Parte(parte.Parte),
                            Oradores("ORADORES", parte.Parte, parte.Designacoes.Select(d => ((IMeetingTimerPrograma)d.Programa, d.Designado))),
                            parte.LocalEnsaio, parte.DataEnsaio, 2, legenda, situacao, TimeSpan.FromDays(30));
        }
        AdicionarAgendas(EventType.ReuniaoPioneiros, "agra", parte, parte.Data, legenda, situacao);
    }

    private void GerarEscolaPioneiros(Turma turma) {
        origens.Add(turma.Oid);
        var (legenda, situacao) = LegendaEvento;
        var assunto = $"Escola do Serviço de Pioneiro - Turma {turma.Numero}";
        var descricao = "Instrutor A: " + turma.InstrutorA?.Nome + "\r\nInstrutor B: " + turma.InstrutorB?.Nome;
        // The class runs from its start value to 22:00 on its final day.
        Adicionar($"ep-{turma.Oid}", turma, Guid.Empty, assunto, descricao, turma.Congregacao?.Nome,
                  turma.Data, turma.DataFinal.AddHours(22), true, legenda, situacao, CincoDias);
        if (TemData(turma.DataConfirmacao)) {
            AdicionarNaData($"epcf-{turma.Oid}", turma, "Confirmar alunos - " + assunto, turma.DataCompleta, null,
                            turma.DataConfirmacao, 22, legenda, situacao, UmDia);
        }
        AdicionarAgendas(EventType.EscolaPioneiros, "agep", turma, turma.Data, legenda, situacao);
    }

    private void GerarCongresso(Congresso congresso) {
        origens.Add(congresso.Oid);
        var (legenda, situacao) = LegendaEvento;
        var assunto = "Congresso Regional - " + (string.IsNullOrWhiteSpace(congresso.Tema) ? congresso.Name : congresso.Tema);
        // The end date is used only when it is set and not earlier than the start; otherwise the
        // congress is a single day, from 00:00 to 22:00 on the start date.
        var fim = TemData(congresso.EendDate) && congresso.EendDate >= congresso.StartDate ? congresso.EendDate : congresso.StartDate;
        Adicionar($"co-{congresso.Oid}", congresso, Guid.Empty, assunto, congresso.Name, congresso.Local,
                  congresso.StartDate.Date, fim.Date.AddHours(22), true, legenda, situacao, CincoDias);
        foreach (Ensaio ensaio in congresso.Ensaios.Where(e => TemData(e.DataHora))) {
            // Each timed rehearsal is also reported as a source of its own, and the congress
            // subject becomes its description.
            origens.Add(ensaio.Oid);
            var ensaioAssunto = string.IsNullOrWhiteSpace(ensaio.Descricao) ? "Ensaio do congresso" : "Ensaio do congresso - " + ensaio.Descricao;
            AdicionarNaData($"coen-{ensaio.Oid}", ensaio, ensaioAssunto, assunto, ensaio.Local, ensaio.DataHora, 2, legenda, situacao, UmDia);
        }
        AdicionarAgendas(EventType.Congresso, "agco", congresso, congresso.StartDate, legenda, situacao);
    }

    private void GerarEscolaMinisterio(EscolaMinisterioReinoTurma turma) {
        origens.Add(turma.Oid);
        var (legenda, situacao) = LegendaEvento;
        AdicionarNaData($"emr-{turma.Oid}", turma, (turma.Escola?.Descricao ?? "Escola do Ministério do Reino") + $" - Turma {turma.Numero}",
                        turma.DataCompleta, turma.Local, turma.Data, 22, legenda, situacao, CincoDias);
        AdicionarAgendas(EventType.EscolaMinisterio, "agem", turma, turma.Data, legenda, situacao);
    }

    /// <summary>
    /// Yields " (description)" for a named part and an empty string otherwise, so it can be
    /// appended to any subject.
    /// </summary>
    private static string Parte(Parte parte) =>
        string.IsNullOrWhiteSpace(parte?.Descricao) ? string.Empty : " (" + parte.Descricao + ")";

    /// <summary>
    /// Produces the title, the part description and a blank line, then one line per designation.
    /// Designations without a programme or participation, or whose participation abbreviation is
    /// "O" or "P", are left out.
    /// </summary>
    private static string Oradores(string titulo, Parte parte, IEnumerable<(IMeetingTimerPrograma Programa, Irmao Designado)> designacoes) =>
        titulo + "\r\n" + parte?.Descricao + "\r\n\r\n" + string.Join("\r\n", designacoes
            .Where(d => d.Programa?.Participacao != null && d.Programa.Participacao.Abreviatura != "O" && d.Programa.Participacao.Abreviatura != "P")
            .Select(d => $"📄 Discurso {d.Programa.Numero} - {d.Programa.Tema} ({d.Programa.Duracao}min) - 🧑🏽\u200D💼 {d.Designado?.Nome} (🎤 {d.Programa.Participacao?.Descricao})"));

    /// <summary>Registra um evento vinculado ao circuito do registro de origem.</summary>
    private void Adicionar(string chave, BaseObject origem, Guid agenda, string assunto, string descricao, string local,
                           DateTime inicio, DateTime fim, bool diaInteiro, int legenda, int situacao, TimeSpan? lembrete) {
        // The event is tied to the source record's circuit, or to Guid.Empty when none is found; a
        // null description is stored as an empty string.
        eventos.Add(new RecordEvent(chave, origem.Oid, origem.GetType(),
            CircuitoScopeHelper.CircuitoDe(origem)?.Oid ?? Guid.Empty, agenda, assunto, descricao ?? string.Empty,
            local, inicio, fim, diaInteiro, legenda, situacao, lembrete));
    }

    private void AdicionarNaData(string chave, BaseObject origem, string assunto, string descricao, string local, DateTime data,
                                 double horas, int legenda, int situacao, TimeSpan? lembrete) {
        // A date at midnight is treated as having no time: the event becomes all-day and lasts 22
        // hours whatever is passed in horas. Example: a rehearsal at 19:00 with horas 2 runs from
        // 19:00 to 21:00, while the same rehearsal at 00:00 runs from 00:00 to 22:00.
        var diaInteiro = data.TimeOfDay == TimeSpan.Zero;
        Adicionar(chave, origem, Guid.Empty, assunto, descricao, local, data, data.AddHours(diaInteiro ? 22 : horas), diaInteiro,
                  legenda, situacao, lembrete);
    }

    /// <summary>Tarefa de preparação N dias antes do evento, das 14h às 22h.</summary>
    private void AdicionarTarefa(bool pendente, string chave, BaseObject origem, string assunto, string descricao,
                                 DateTime dataEvento, int diasAntes, int legenda, int situacao) {
        // Nothing is added once the task is done, or when no positive lead time is configured.
        if (!pendente || diasAntes <= 0) {
            return;
        }
        // Example: an event on the 20th with diasAntes 5 gives a task on the 15th, from 14:00 to
        // 22:00.
        var data = dataEvento.Date.AddDays(-diasAntes);
        Adicionar(chave, origem, Guid.Empty, assunto, descricao, null, data.AddHours(14), data.AddHours(22), true, legenda, situacao, UmDia);
    }

    /// <summary>
    /// Expande as agendas do tipo indicado a partir do dia da semana configurado, antes ou
    /// depois da data do evento, com a duração e o intervalo definidos na agenda.
    /// </summary>
    private void AdicionarAgendas(EventType tipo, string prefixo, BaseObject origem, DateTime dataEvento, int legenda, int situacao,
                                  Func<Agenda, bool> filtro = null) {
        foreach (var agenda in agendas.Where(a => a.Tipo == tipo && (filtro == null || filtro(a)))) {
            // The start is the matching weekday nearest the event date in the chosen direction,
            // plus the agenda's start time.
            var inicio = GetDataInicio(dataEvento.Date, (DayOfWeek)agenda.Dia, agenda.Apos).Add(agenda.Inicio);
            // The end lies Intervalo days after the start, plus the difference between end and
            // start times. Example: start 19:00, end 21:00, Intervalo 2 gives an end two days
            // later at 21:00.
            var fim = inicio.AddDays(agenda.Intervalo).Add(agenda.Fim - agenda.Inicio);
            // The key joins the record Oid and the agenda Oid, so each record-and-agenda pair
            // produces one distinct event. The agenda's own label and status, when set, replace
            // the event's.
            Adicionar($"{prefixo}-{origem.Oid}-{agenda.Oid}", origem, agenda.Oid, agenda.Assunto, string.Empty, null,
                      inicio, fim, false,
                      agenda.EventLabel == null ? legenda : Indice(legendas, agenda.EventLabel),
                      agenda.EventStatus == null ? situacao : Indice(status, agenda.EventStatus), agenda.RemindIn);
        }
    }

    /// <summary>
    /// Returns -1 for a null item, and also when the item is not in the list, since IndexOf returns
    /// -1 then.
    /// </summary>
    private static int Indice<T>(List<T> lista, T item) where T : class => item == null ? -1 : lista.IndexOf(item);

    /// <summary>
    /// Dates in 1900 or earlier, including the default DateTime value, are treated as not set.
    /// </summary>
    private static bool TemData(DateTime data) => data.Year > 1900;

    /// <summary>Primeiro dia da semana = dia informado, começando da data informada, anterior ou posterior, a depender de duranteOuApos.</summary>
    private static DateTime GetDataInicio(DateTime data, DayOfWeek dia, bool duranteOuApos) {
        // Steps one day at a time forward when duranteOuApos is true and backward when it is
        // false. The starting day is returned unchanged if it already falls on that weekday.
        // Example: from a Wednesday looking for Monday, it lands two days back, or five days
        // ahead.
        var soma = duranteOuApos ? 1 : -1;
        while (data.DayOfWeek != dia) {
            data = data.AddDays(soma);
        }
        return data;
    }
}
