/*
 * Fills in missing Circuito references during database update. It first picks a default circuit
 * and does nothing if none can be chosen. Appointments, brothers, series and pioneer schools
 * without a circuit then take one from related records, falling back to the default. Last, every
 * concrete persistent type whose scope path is "Circuito.Ativo" gets the default wherever its
 * Circuito is still null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.ESP;
using CircuitManager.Module.Helpers;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.Data.Filtering;

namespace CircuitManager.Module.DatabaseUpdate;

public static class PreenchimentoCircuito
{
    public static void Preencher(IObjectSpace objectSpace)
    {
        // Regra de inicialização: sem circuito ativo definido, preenchimento fica neutro.
        var circuitos = objectSpace.GetObjects<Circuito>().ToList();
        // With exactly one circuit it is used even if inactive; with several, the first active one
        // wins, so three inactive circuits give null.
        var circuitoPadrao = circuitos.Count == 1
            ? circuitos[0]
            : circuitos.FirstOrDefault(c => c.Ativo);

        if (circuitoPadrao == null)
            return;

        // Preenche circuito com base em relacionamentos existentes (origem -> congregação -> padrão).
        foreach (var compromisso in SemCircuito<Compromisso>(objectSpace))
        {
            // Precedence is the circuit of the record the appointment points to, then its
            // congregation's circuit, then the default.
            compromisso.Circuito = CircuitoDaOrigem(objectSpace, compromisso)
                ?? compromisso.Congregacao?.Circuito
                ?? circuitoPadrao;
        }

        foreach (var irmao in SemCircuito<Irmao>(objectSpace))
        {
            irmao.Circuito = irmao.Congregacao?.Circuito ?? circuitoPadrao;
        }

        foreach (var serie in SemCircuito<Serie>(objectSpace))
        {
            // Visits without a congregation or circuit are skipped; the first one that yields a
            // circuit decides.
            serie.Circuito = serie.Visitas
                .Select(v => v.Congregacao?.Circuito)
                .FirstOrDefault(c => c != null)
                ?? circuitoPadrao;
        }

        foreach (var escola in SemCircuito<EscolaPioneiro>(objectSpace))
        {
            escola.Circuito = escola.Turmas
                .Select(t => t.Congregacao?.Circuito)
                .FirstOrDefault(c => c != null)
                ?? circuitoPadrao;
        }

        // Reconcilia quaisquer tipos operacionais com escopo persistente Circuito.Ativo
        // e propriedade Circuito que ainda estejam nulos.
        var circuitoPersistentNames = XafTypesInfo.Instance.PersistentTypes
            .Select(t => t.Type)
            .Where(t => t != null && !t.IsAbstract
                && CircuitoScopeHelper.TryGetScopePath(t, out var path) && path == "Circuito.Ativo")
            .ToList();

        foreach (var type in circuitoPersistentNames)
        {
            var circuitoProp = type.GetProperty("Circuito");
            // Types without a writable public Circuito property are skipped.
            if (circuitoProp == null || !circuitoProp.CanWrite)
                continue;

            var objects = objectSpace.GetObjects(type, CriteriaOperator.Parse("Circuito Is Null"));
            foreach (var obj in objects)
            {
                // Only null values are overwritten, so a circuit already present on the object is
                // kept.
                if (circuitoProp.GetValue(obj) == null)
                    circuitoProp.SetValue(obj, circuitoPadrao);
            }
        }
    }

    private static IList<T> SemCircuito<T>(IObjectSpace objectSpace)
    {
        return objectSpace.GetObjects<T>(CriteriaOperator.Parse("Circuito Is Null"));
    }

    private static Circuito CircuitoDaOrigem(IObjectSpace objectSpace, Compromisso compromisso)
    {
        // Returning null here lets the caller fall back to the congregation or the default.
        if (compromisso.ObjectOid == Guid.Empty || string.IsNullOrEmpty(compromisso.ObjectTypeName))
            return null;

        var type = XafTypesInfo.Instance.FindTypeInfo(compromisso.ObjectTypeName)?.Type;
        if (type == null)
            return null;

        var origem = objectSpace.GetObjectByKey(type, compromisso.ObjectOid);
        return CircuitoScopeHelper.CircuitoDe(origem);
    }
}
