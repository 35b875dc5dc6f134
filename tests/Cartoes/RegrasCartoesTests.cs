/*
 * Checks the monthly card rules on in-memory reports with no database. It covers three rules:
 * classifying a publisher by the six months ending at a given month, summing reports into
 * per-month totals by category, and mapping dates to service years. Each test builds plain model
 * objects and compares the whole result with one expected value.
 */
using CircuitManager.Module.Cartoes;
using CircuitManager.Module.Models;
using Xunit;
namespace CircuitManager.Tests.Cartoes;
public class RegrasCartoesTests
{
    // Cada caractere é um mês, de dezembro/2023 (fora da janela) a junho/2024: 1 participou, 0 não, . sem relatório.
    [Theory]
    [InlineData("01.1111", true, false, false)]  // ativo: o mês fora da janela e o mês sem relatório não contam
    [InlineData(".1.0111", true, true, false)]   // irregular
    [InlineData("1000000", false, false, true)]  // inativo: seis meses sem participar
    [InlineData(".00.000", false, true, false)]  // janela incompleta, sem participar
    [InlineData("1......", false, false, false)] // nenhum relatório na janela
    public void ClassificaPelosSeisMesesAteOFim(string meses, bool ativo, bool irregular, bool inativo)
    {
        var fim = new DateTime(2024, 6, 1);
        // Index i becomes fim.AddMonths(i - 6). So in "1000000" the only participation falls in
        // December 2023, outside the window, which leaves six months without one. A dot produces
        // no report at all.
        var relatorios = meses.Select((c, i) => (c, i)).Where(x => x.c != '.')
            .Select(x => new Relatorio { Mes = fim.AddMonths(x.i - 6), Participou = x.c == '1' }).ToList();
        // The three flags are compared as one tuple, so a case passes only when all of them match.
        Assert.Equal((ativo, irregular, inativo), SituacaoPublicador.Classificar(relatorios, fim));
    }

    [Fact]
    public void SomaOsRelatoriosPorCategoriaDoMes()
    {
        DateTime jun = new(2024, 6, 1), jul = new(2024, 7, 1), ago = new(2024, 8, 1);
        Relatorio R(DateTime mes, int horas, int estudos, bool participou = true) =>
            new() { Mes = mes, Horas = horas, Estudos = estudos, Participou = participou };
        var regular = new Publicador { Pioneiro = true };
        regular.Relatorios.Add(R(jun, 50, 2));
        var antes = R(jul, 10, 1); antes.Categoria = TipoPioneiro.Nenhum; // a categoria gravada vence a atual
        regular.Relatorios.Add(antes);
        var auxiliar = new Publicador();
        var aux = R(jun, 30, 1); aux.PioneiroAuxiliar = true;
        auxiliar.Relatorios.Add(aux);
        // A report with Participou false adds nothing. July therefore keeps only the regular
        // pioneer's older report, which counts as a publisher because of its stored category.
        auxiliar.Relatorios.Add(R(jul, 0, 4, participou: false));
        var publicador = new Publicador();
        publicador.Relatorios.Add(R(jun, 7, 3));
        var arquivado = new Publicador { Removido = true };
        arquivado.Relatorios.Add(R(jun, 9, 9));
        var especial = new Publicador { PioneiroEspecial = true };
        especial.Relatorios.Add(R(jun, 70, 5));

        var totais = TotalizacaoCartoes.Somar(new[] { regular, auxiliar, publicador, arquivado, especial }, new[] { jun, jul, ago });

        // Publisher groups count people and studies but show 0 hours: June's publisher reported 7
        // hours yet appears as (1, 0, 3). Nothing from the removed publisher or the special
        // pioneer appears. August, with no reports, gets no entry at all.
        Assert.Equal(new[]
        {
            new TotalMensal(jun, new TotalGrupo(1, 0, 3), new TotalGrupo(1, 30, 1), new TotalGrupo(1, 50, 2), false),
            new TotalMensal(jul, new TotalGrupo(1, 0, 1), TotalGrupo.Vazio, TotalGrupo.Vazio, false),
        }, totais);
    }

    [Fact]
    public void AnoDeServicoComecaEmSetembro()
    {
        Assert.Equal(2024, AnoServico.De(new DateTime(2024, 8, 31)));
        Assert.Equal(2025, AnoServico.De(new DateTime(2024, 9, 1)));
        // Meses(2025) yields twelve first-of-month dates in order, from September 2024 through
        // August 2025.
        Assert.Equal(Enumerable.Range(0, 12).Select(i => new DateTime(2024, 9, 1).AddMonths(i)), AnoServico.Meses(2025));
    }
}
