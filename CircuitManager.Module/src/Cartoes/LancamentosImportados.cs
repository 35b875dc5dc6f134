using System;
using System.Collections.Generic;

namespace CircuitManager.Module.Cartoes
{
    /// <summary>
    /// O que o leitor de planilhas devolve para a transferência: os totais dos
    /// publicadores e os de assistência, já agrupados por mês. Cada planilha traz
    /// todos os meses, de modo que este é sempre o conjunto completo — nesse ponto
    /// a importação difere da transferência, que só soma por cima.
    /// </summary>
    public sealed record LancamentosImportados(
        IReadOnlyList<DateTime> Meses,
        IReadOnlyList<TotalMensal> Totais,
        IReadOnlyList<AssistenciaMensal> Assistencia,
        IReadOnlyList<TotalMensal> SomaCartoes = null);
}
