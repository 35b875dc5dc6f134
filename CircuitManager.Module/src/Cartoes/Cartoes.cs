using System;
using System.Collections.Generic;
using System.Linq;

namespace CircuitManager.Module.Cartoes;

/// <summary>
/// Um mês de serviço de um publicador.
/// Dados brutos: o que foi informado e como ficou gravado.
/// </summary>
public sealed record RegistroMes(
    DateTime Mes,
    bool Participou,
    int Estudos,
    TipoPioneiro Pioneiro,
    int Horas,
    string? Observacoes);

/// <summary>
/// Um publicador com seu histórico.
/// </summary>
/// <param name="Id">Código estável do publicador — o que sobrevive a renomear.</param>
/// <param name="SituacaoAtual">A situação cadastrada hoje. A do passado não fica aqui:
/// <see cref="SituacaoNoAno"/> a deduz dos meses em que relatou.</param>
public sealed record RegistroPublicador(
    string Id,
    string Nome,
    DateTime? Nascimento,
    DateTime? Batismo,
    bool Masculino,
    bool Ungido,
    bool Anciao,
    bool Servo,
    TipoPioneiro SituacaoAtual,
    DateTime? PrimeiroMes,
    IReadOnlyList<RegistroMes> Meses)
{
    /// <summary>O registro do mês informado, ou null se não houver.</summary>
    public RegistroMes? Mes(DateTime mes) => Meses.FirstOrDefault(m => m.Mes == mes);

    /// <summary>
    /// Situação do publicador em qualquer ano de serviço — a do último mês
    /// informado nele. É ela que recompõe a situação de anos fechados: o banco
    /// só guarda a situação de hoje, e a do ano vem dos meses relatados.
    /// </summary>
    public TipoPioneiro SituacaoNoAno(int anoServico)
    {
        // Months are matched by service year, so October 2023 counts toward year 2024. If two
        // records share the latest month, the stable sort keeps their list order and the later one
        // wins.
        var ultimo = Meses
            .Where(m => AnoServico.De(m.Mes) == anoServico)
            .OrderBy(m => m.Mes)
            .LastOrDefault();

        if (ultimo is not null)
        {
            // An auxiliary status in the year's last month counts as no status for the year; only
            // the other kinds carry over as the year's situation.
            return ultimo.Pioneiro == TipoPioneiro.Auxiliar
                ? TipoPioneiro.Nenhum
                : ultimo.Pioneiro;
        }

        // Ano sem mês algum, mas com relatórios em anos posteriores: já passou,
        // e o publicador não era pioneiro nele. Sem relatório posterior, vale a
        // situação de hoje.
        if (Meses.Count > 0 && AnoServico.De(Meses.Max(m => m.Mes)) > anoServico)
        {
            return TipoPioneiro.Nenhum;
        }

        // Reached for a year with no reported months and no later ones, including future years and
        // a publisher with no months at all.
        return SituacaoAtual;
    }
}

/// <summary>
/// O somatório dos relatórios de um grupo em um mês.
/// </summary>
public sealed record TotalGrupo(double Relataram, double Horas, double Estudos)
{
    /// <summary>
    /// Records are immutable, so this single instance can stand for every empty group without being
    /// copied.
    /// </summary>
    public static readonly TotalGrupo Vazio = new(0, 0, 0);
}

/// <summary>
/// Os totais de um mês de serviço, por grupo.
/// </summary>
public sealed record TotalMensal(
    DateTime Mes,
    TotalGrupo Publicadores,
    TotalGrupo Auxiliares,
    TotalGrupo Regulares,
    bool Oficial);

/// <summary>
/// Assistência às reuniões de um mês: meio e fim de semana.
/// </summary>
public sealed record AssistenciaMensal(DateTime Mes, int? MeioSemana, int? FimSemana);

/// <summary>
/// O ano de serviço, que começa em setembro.
/// </summary>
public static class AnoServico
{
    /// <summary>O ano de serviço de um mês: setembro a dezembro são o ano seguinte.</summary>
    public static int De(DateTime mes) => mes.Month >= 9 ? mes.Year + 1 : mes.Year;

    /// <summary>O primeiro mês do ano de serviço — setembro do ano anterior.</summary>
    public static DateTime Inicio(int ano) => new(ano - 1, 9, 1);

    /// <summary>Os doze meses do ano de serviço, de setembro a agosto.</summary>
    public static IEnumerable<DateTime> Meses(int ano) =>
        Enumerable.Range(0, 12).Select(i => Inicio(ano).AddMonths(i));
}
