using CircuitManager.Module.Models;

namespace CircuitManager.Module.Cartoes;

/// <summary>
/// As marcações à mão de um publicador – anotações, potencial, surdez, EBCC/EER, desassociado,
/// revisão, remoção, novo publicador, novo batizado, recomendações e família –, que ficam no cartão e
/// não vêm na importação. Substituir o cartão por um novo zeraria esses campos.
/// </summary>
public static class MarcacoesPublicador
{
    /// <summary>
    /// Copia as marcações do cartão anterior para os publicadores do cartão novo. O nome, sem
    /// considerar maiúsculas/minúsculas, e a data de nascimento identificam o publicador entre um
    /// cartão e outro.
    /// </summary>
    public static void Copiar(IEnumerable<Publicador> anteriores, IEnumerable<Publicador> novos)
    {
        // Names match ignoring case and outer spaces; a missing name or birth date becomes empty
        // and still matches other empty ones.
        static (string, string) Chave(Publicador p) =>
            ((p.Nome ?? "").Trim().ToUpperInvariant(), (p.DataNascimento ?? "").Trim());

        static void CopiarDe(Publicador d, Publicador c)
        {
            c.Anotacoes = d.Anotacoes;
            c.Potencial = d.Potencial;
            c.Surdo = d.Surdo;
            c.FormadoEBCC = d.FormadoEBCC;
            c.FormadoEER = d.FormadoEER;
            c.Desassociado = d.Desassociado;
            c.Revisado = d.Revisado;
            c.Removido = d.Removido;
            // The new-publisher and new-baptized flags are OR-ed, so a mark set on the new card is
            // never cleared by the old one.
            c.NovoPublicador |= d.NovoPublicador;
            c.NovoBatizado |= d.NovoBatizado;
            c.RecomendadoAnciao = d.RecomendadoAnciao;
            c.RecomendadoServo = d.RecomendadoServo;
            c.Familia = d.Familia;
        }

        // Cards removed per the second card take no part on either side; among duplicate keys the
        // first earlier card wins.
        var anteriorPorNome = anteriores.Where(p => !p.RemovidoSegundoCartao)
            .GroupBy(Chave)
            .ToDictionary(g => g.Key, g => g.First());

        foreach (var publicador in novos.Where(p => !p.RemovidoSegundoCartao))
        {
            // New publishers without a match keep their own markings unchanged.
            if (anteriorPorNome.TryGetValue(Chave(publicador), out var achado))
            {
                CopiarDe(achado, publicador);
            }
        }
    }
}
