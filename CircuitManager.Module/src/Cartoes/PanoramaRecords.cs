/*
 * Immutable records with value equality; a Panorama groups read-only lists of text indicators,
 * per-month group totals and alerts, each alert carrying a priority number.
 */
using System;
using System.Collections.Generic;

namespace CircuitManager.Module.Cartoes;

public sealed record IndicadorPanorama(string Titulo, string Valor, string Detalhe);
/// <summary>
/// MeioSemana and FimSemana are nullable, so a month may have no value for either.
/// </summary>
public sealed record MesPanorama(
    DateTime Mes,
    TotalGrupo Publicadores,
    TotalGrupo Auxiliares,
    TotalGrupo Regulares,
    int? MeioSemana,
    int? FimSemana);
/// <summary>
/// Pessoa ties the alert to a Publicador instance.
/// </summary>
public sealed record AlertaPanorama(int Prioridade, string Tipo, string Nome, string Detalhe, CircuitManager.Module.Models.Publicador Pessoa);
public sealed record Panorama(
    IReadOnlyList<IndicadorPanorama> Indicadores,
    IReadOnlyList<MesPanorama> Meses,
    IReadOnlyList<AlertaPanorama> Alertas);
