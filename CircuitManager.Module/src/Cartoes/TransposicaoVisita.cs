using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using DevExpress.ExpressApp;

namespace CircuitManager.Module.Cartoes;

/// <summary>
/// Calcula as atividades (e horas) de uma visita a partir dos cartões que ela tem e das assistências.
/// As médias de assistência são sempre as do Assistencias; num grupo que informa hora, as horas ganham uma linha de média.
/// O atributo 'Total de estudos bíblicos' guarda o Nº de Estudos do cartão.
/// </summary>
public static class TransposicaoVisita
{
    private static readonly string[] Grupos = ["Totais dos Publicadores", "Totais dos P. Auxiliares", "Totais dos P.Regulares"];

    /// <summary>
    /// Passa as etiquetas de publicadores (Geral) da planilha para a visita. A linha que a visita ainda não tem é criada
    /// (só se a atividade existir no catálogo de sistema do grupo 'Geral'); as que não puderem ser criadas são ignoradas.
    /// Não apaga as linhas da visita que não estão no arquivo.
    /// </summary>
    public static void AplicarEtiquetas(IObjectSpace objectSpace, Visita visita, IEnumerable<Etiqueta> etiquetas, bool gerenciarSurdos)
    {
        TipoAtividade? geral = objectSpace.FirstOrDefault<TipoAtividade>(t => t.Descricao == "Geral");

        foreach (Etiqueta etiqueta in etiquetas)
        {
            // An existing row is reused. A new one is created only through CriarLinhaGeral, which
            // may return null.
            VisitaAtividade? linha = CatalogoAtividades.Linha(visita, "Geral", etiqueta.Descricao)
                ?? CriarLinhaGeral(objectSpace, geral, visita, etiqueta.Descricao);

            if (linha is null)
            {
                continue;
            }

            if (gerenciarSurdos)
            {
                // When deaf members are handled separately, both counts come from the publisher
                // list, and etiqueta.Total is not used.
                linha.Valor = etiqueta.Publicadores.Count(c => !c.Surdo);
                linha.ValorSurdo = etiqueta.Publicadores.Count(c => c.Surdo);
            }
            else
            {
                // ValorSurdo is left unchanged here, so a split from an earlier run stays on the
                // row.
                linha.Valor = etiqueta.Total;
            }
        }
    }

    /// <summary>Linha de Geral que a visita não tem: a ordem vem do catálogo de sistema; a descrição do arquivo mantém a caixa/acentos
    /// originais.</summary>
    private static VisitaAtividade? CriarLinhaGeral(IObjectSpace objectSpace, TipoAtividade? geral, Visita visita, string nome)
    {
        if (geral is null)
        {
            return null;
        }

        // An activity already in the database is reused as is. Its order and lock come from the
        // catalogue only when it is created here.
        Atividade? atividade = objectSpace.FirstOrDefault<Atividade>(a => a.Descricao == nome && a.Tipo.Oid == geral.Oid);

        if (atividade is null)
        {
            // First throws if the system catalogue has no "Geral" group.
            CatalogoAtividades.AtividadeSistema? def = CatalogoAtividades.Grupos.First(g => g.Descricao == "Geral").Atividades.FirstOrDefault(a => a.Descricao == nome);
            if (def is null)
            {
                return null;
            }

            atividade = objectSpace.CreateObject<Atividade>();
            atividade.Descricao = nome;
            atividade.Tipo = geral;
            atividade.Ordem = def.Ordem;
            atividade.Bloqueado = true;
        }

        VisitaAtividade linha = objectSpace.CreateObject<VisitaAtividade>();
        linha.Atividade = atividade;
        visita.Atividades.Add(linha);
        return linha;
    }

    /// <summary>
    /// Retorna as mensagens de aviso (o que não foi possível calcular); lista vazia se tudo correu certo.
    /// Não salva — quem chamou salva.
    /// </summary>
    public static IReadOnlyList<string> Calcular(IObjectSpace objectSpace, Visita visita)
    {
        List<string> avisos = [];

        TipoAtividade? assistencia = objectSpace.FirstOrDefault<TipoAtividade>(t => t.Descricao == "Assistência");
        if (assistencia is null)
        {
            avisos.Add("O grupo de atividades 'Assistência' não foi encontrado.");
        }
        else
        {
            Definir(objectSpace, assistencia, visita, "Média reunião no meio da semana", Media(visita.Assistencias.Select(a => a.MeioSemana)));
            // Only the weekend row carries a deaf average. If that average is null, the row's
            // previous ValorSurdo is kept.
            Definir(objectSpace, assistencia, visita, "Média reunião no fim de semana", Media(visita.Assistencias.Select(a => a.FinalSemana)),
                Media(visita.Assistencias.Select(a => a.FinalSemanaSurdos)));
        }

        foreach (string grupo in Grupos)
        {
            // Only the first card whose type matches the group name is used.
            Cartao? cartao = visita.Cartoes.FirstOrDefault(c => c.Tipo?.Descricao == grupo);
            if (cartao is null)
            {
                avisos.Add($"O cartão '{grupo}' não foi encontrado na visita.");
                continue;
            }

            // Relataram is summed across every entry on the card, and it is the divisor for hours
            // and studies. Example: 10 and 12 reporters with 30 and 36 studies give 66 / 22 = 3.
            double relataram = cartao.Lancamentos.Sum(l => l.Relataram);
            // A zero or negative sum would make the division meaningless, so the group is skipped
            // with a warning and its old values stay as they were.
            if (relataram <= 0)
            {
                avisos.Add($"O cartão '{grupo}' não tem 'Nº Relataram' lançado: as médias dele não foram calculadas.");
                continue;
            }

            double estudos = cartao.Lancamentos.Sum(l => l.Estudos);

            // Hours are written only for groups whose type reports hours.
            if (cartao.Tipo.InformaHora)
            {
                Definir(objectSpace, cartao.Tipo, visita, "Horas", cartao.Lancamentos.Sum(l => l.Horas) / relataram);
            }

            // 'Estudos bíblicos' é o total de estudos do grupo sobre o Nº Relataram; o nº total de estudos
            // ('Total de estudos bíblicos') fica num atributo à parte.
            Definir(objectSpace, cartao.Tipo, visita, "Estudos bíblicos", estudos / relataram);
            // Only the total gets its activity created when the catalogue lacks it. The averages
            // are written only if the activity already exists.
            Definir(objectSpace, cartao.Tipo, visita, "Total de estudos bíblicos", estudos, garantirCatalogo: true);
        }

        return avisos;
    }

    /// <summary>Média dos valores informados (ignora os zeros); null se ninguém informou.</summary>
    private static double? Media(IEnumerable<int> valores)
    {
        // Zero means "not reported", not zero attendance, so zeros are dropped before averaging.
        // Example: 40, 0 and 50 give 45, not 30. All zeros give null, and Definir then leaves the
        // existing row untouched.
        List<int> informados = [.. valores.Where(v => v != 0)];
        return informados.Count == 0 ? null : informados.Average();
    }

    /// <summary>
    /// Reescreve a linha da atividade (cria se ela não tiver nesta visita) — grava mesmo zero.
    /// Sem valor (null, ex.: nenhuma assistência a informar) não mexe.
    /// </summary>
    private static void Definir(IObjectSpace objectSpace, TipoAtividade tipo, Visita visita, string nome, double? valor, double? valorSurdo = null, bool garantirCatalogo = false)
    {
        if (valor is null)
        {
            return;
        }

        // A row is matched by both activity name and type, so the same name in another group is a
        // separate row.
        VisitaAtividade? linha = visita.Atividades.FirstOrDefault(l => l.Atividade?.Descricao == nome && l.Atividade.Tipo?.Oid == tipo.Oid);

        if (linha is null)
        {
            Atividade? atividade = objectSpace.FirstOrDefault<Atividade>(a => a.Descricao == nome && a.Tipo.Oid == tipo.Oid);
            if (atividade is null && garantirCatalogo)
            {
                // a atividade não está no catálogo: é criada aqui (ativa, bloqueada)
                atividade = objectSpace.CreateObject<Atividade>();
                atividade.Descricao = nome;
                atividade.Tipo = tipo;
                // The order is fixed at 6 for every activity created here, whatever the group.
                atividade.Ordem = 6;
                atividade.Ativo = true;
                atividade.Bloqueado = true;
            }

            if (atividade is null)
            {
                return;
            }

            linha = objectSpace.CreateObject<VisitaAtividade>();
            linha.Atividade = atividade;
            visita.Atividades.Add(linha);
        }

        // A zero is written like any other value. Only null skips the write.
        linha.Valor = valor.Value;
        if (valorSurdo.HasValue)
        {
            linha.ValorSurdo = valorSurdo.Value;
        }
    }
}
