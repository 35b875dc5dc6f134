using System;
using System.Collections.Generic;

namespace CircuitManager.Module.Cartoes
{
    /// <summary>
    /// O que sai da leitura de <em>uma</em> planilha de cartões (JW.ORG ou SDA).
    /// Voluntariamente sem nada de Xpo nem de persistência: o leitor não abre nem
    /// alimenta transação — isso é papel do importador. Assim o leitor testa em
    /// conjunto de memória, como TrasferenciaLeitorTestes, e roda em qualquer camada.
    /// </summary>
    public sealed record ImportacaoCartoes(
        string Sistema,
        string Congregacao,
        int? NumeroCongregacao,
        IReadOnlyList<RegistroPublicador> Publicadores,
        IReadOnlyList<TotalMensal> Totais,
        IReadOnlyList<AssistenciaMensal> Assistencia,
        DateTime? PrimeiroMes,
        DateTime? UltimoMesFechado,
        IReadOnlyList<string> Avisos)
    {
        /// <summary>
        /// "SDA — Jardim", quando se sabe a congregação. É a mesma forma da
        /// Origem do relatório do circuito (RelatorioCircuito): assim o que o
        /// relatório dos cartões mostra por grupo concorda com o da transferência
        /// na grade de conferência, em vez de cada um inventar a sua etiqueta.
        /// </summary>
        public string Origem => string.IsNullOrWhiteSpace(Congregacao)
            ? Sistema
            : Sistema + " — " + Congregacao;
    }
}
