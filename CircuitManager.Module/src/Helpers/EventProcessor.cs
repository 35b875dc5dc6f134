/*
 * Synchronizes stored Compromisso appointments with the events of an AgendaPlanejada, matching
 * them by Key. Processar indexes the stored appointments, creates or updates one per planned event
 * through Criar and Atualizar, then deletes leftovers, using OrigensExistentes to check whether
 * their source objects still exist. All changes go through the given IObjectSpace, and nothing is
 * committed here.
 */
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.Eventos;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
using CircuitManager.Module.BusinessObjects.Escolas.EMR;
using CircuitManager.Module.BusinessObjects.ESP;
using CircuitManager.Module.BusinessObjects.RAP;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CircuitManager.Module.Helpers;

public class EventProcessor : IEventProcessor {
    private AgendaPlanejada plano;

    private IObjectSpace objectSpace;
    private const Int32 TamanhoMaximoAssunto = 250;
    private const Int32 TamanhoMaximoLocal = 100;
    private const Int32 LoteConsulta = 500;
    /// <summary>
    /// Circuits looked up by Oid in CircuitoPorOid. Lookups that find nothing are cached too, so
    /// each Oid reaches the object space at most once per instance.
    /// </summary>
    private readonly Dictionary<Guid, Circuito> circuitos;

    public EventProcessor (AgendaPlanejada plano, IObjectSpace objectSpace) {
        this.plano = plano;
        this.objectSpace = objectSpace;
        circuitos = new Dictionary<Guid, Circuito>();
        }

    public ResultadoSincronizacao Processar (DateTime agora) {
        // This is midnight of the current day. With agora at 14:30, a leftover starting at 09:00
        // that day is deleted, while one from the day before can stay.
        var desde = agora.Date;
        var Criados = 0;
        var Atualizados = 0;
        var Removidos = 0;

        var existentes = new Dictionary<String, Compromisso>();
        // When appointments share a Key, only the first one enumerated is kept, and later copies
        // are deleted and counted as removed.
        foreach (var c in objectSpace.GetObjects<Compromisso>(CriteriaOperator.Parse("Not IsNull([Key])"))) {
            if (!existentes.TryAdd(c.Key, c)) {
                objectSpace.Delete(c);
                Removidos++;
                }
            }
        var chavesPlanejadas = new HashSet<String>();
        // Where adds each key to the set during enumeration, so only the first planned event with
        // a given key is handled. Matched appointments leave existentes, so only unmatched ones
        // reach the deletion pass.
        foreach (var evento in plano.Eventos.Where(e => chavesPlanejadas.Add(e.Key))) {
            if (existentes.Remove(evento.Key, out var existente)) {
                if (Atualizar(existente, evento)) {
                    Atualizados++;
                    }
                }
            else {
                Criar(evento);
                Criados++;
                }
            }
        var origensExistentes = OrigensExistentes(
            existentes.Values.Select(c => c.ObjectOid).Where(oid => !plano.OrigensAvaliadas.Contains(oid)));
        foreach (var c in existentes.Values) {
            // A leftover survives only if all of these hold: its origin was not evaluated by the
            // plan, it still exists among TiposOrigem, it starts before today, its Subject is not
            // blank, and its year is at least 1900.
            if (plano.OrigensAvaliadas.Contains(c.ObjectOid) || !origensExistentes.Contains(c.ObjectOid) ||
                c.StartOn >= desde || String.IsNullOrWhiteSpace(c.Subject) || c.StartOn.Year < 1900) {
                objectSpace.Delete(c);
                Removidos++;
                }
            }
        return new ResultadoSincronizacao(Criados, Atualizados, Removidos);
        }

    private void Criar (RecordEvent evento) {
        var c = objectSpace.CreateObject<Compromisso>();
        c.Key = evento.Key;
        // Atualizar skips its reminder block for new objects, so the reminder is set here.
        Atualizar(c, evento);
        c.RemindIn = evento.RemindIn;
        c.AlarmTime = CalcularAlarme(evento);
        }

    private Circuito? CircuitoPorOid (Guid oid) {
        if (oid == Guid.Empty) return null;
        if (!circuitos.TryGetValue(oid, out var circuito))
            circuitos[oid] = circuito = objectSpace.GetObjectByKey<Circuito>(oid);
        return circuito;
        }

    private Boolean Atualizar (Compromisso compromisso, RecordEvent evento) {
        var mudou = false;
        // Assigns only when the values differ under default equality. Each assignment records the
        // change, so the result tells whether anything was written.
        void ats<T> (T atual, T novo, Action<T> atribuir) {
            if (EqualityComparer<T>.Default.Equals(atual, novo)) return;
            atribuir(novo);
            mudou = true;
            }
        // Read before StartOn is overwritten, because afterwards the two would be equal.
        var horaMudou = compromisso.StartOn != evento.Inicio;
        ats(compromisso.ObjectOid, evento.ObjectOid, v => compromisso.ObjectOid = v);
        ats(compromisso.ObjectTypeName, evento.ObjectType.FullName!, v => compromisso.ObjectTypeName = v);
        ats(compromisso.AgendaOid, evento.AgendaOid, v => compromisso.AgendaOid = v);
        if (CircuitoPorOid(evento.CircuitoOid) is { } circ)
            ats(compromisso.Circuito, circ, v => compromisso.Circuito = v);
        // Text is truncated before comparing. A 300-character subject becomes its first 250
        // characters and is not reported as changed on every run.
        ats(compromisso.Subject, Limitar(evento.Subject, TamanhoMaximoAssunto), v => compromisso.Subject = v);
        ats(compromisso.Description, evento.Description, v => compromisso.Description = v);
        ats(compromisso.Location, Limitar(evento.Location, TamanhoMaximoLocal), v => compromisso.Location = v);
        ats(compromisso.StartOn, evento.Inicio, v => compromisso.StartOn = v);
        ats(compromisso.EndOn, evento.Fim, v => compromisso.EndOn = v);
        ats(compromisso.AllDay, evento.AllDays, v => compromisso.AllDay = v);
        ats(compromisso.Label, evento.Label, v => compromisso.Label = v);
        ats(compromisso.Status, evento.Status, v => compromisso.Status = v);
        // When a stored appointment moves, its reminder is rebuilt and postponement cleared. The
        // StartOn change has already set mudou.
        if (horaMudou && !compromisso.Session.IsNewObject(compromisso)) {
            compromisso.RemindIn = evento.RemindIn;
            compromisso.AlarmTime = CalcularAlarme(evento);
            compromisso.IsPostponed = false;
            }
        return mudou;
        }

    /// <summary>
    /// With Inicio at 10:00 and RemindIn of 15 minutes, the alarm is 09:45. Without RemindIn, there
    /// is no alarm.
    /// </summary>
    private static DateTime? CalcularAlarme (RecordEvent evento) => evento.RemindIn is { } antecedencia ? evento.Inicio - antecedencia : null;

    private static String? Limitar (String? texto, Int32 tamanho) => texto is not null && texto.Length > tamanho ? texto[..tamanho] : texto;

    private static readonly Type[] TiposOrigem = [
        typeof (Visita), typeof (AssembleiaParte), typeof (ReuniaoAnualParte),
        typeof (Turma), typeof (Congresso), typeof (Ensaio),
        typeof (EscolaMinisterioReinoTurma)];

    /// <summary>
    /// Duplicates are dropped and the rest is queried in batches of LoteConsulta. For example, 1200
    /// Oids make three batches, each run against all seven types, so 21 queries.
    /// </summary>
    private HashSet<Guid> OrigensExistentes (IEnumerable<Guid> oids) {
        var existentes = new HashSet<Guid>();
        var todos = oids.Distinct().ToList();
        for (var i = 0; i < todos.Count; i += LoteConsulta) {
            var operador = new InOperator("Oid", todos.Skip(i).Take(LoteConsulta).ToList());
            foreach (var tipo in TiposOrigem)
                foreach (var origem in objectSpace.GetObjects(tipo, operador))
                    existentes.Add((Guid)objectSpace.GetKeyValue(origem));
            }
        return existentes;
        }
    }
