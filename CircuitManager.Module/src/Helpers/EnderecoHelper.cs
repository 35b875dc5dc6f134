/*
 * Builds a one-line address from an Endereco and skips blank parts: Logradouro Rua A, number 10,
 * no Bairro, Cidade Campinas and UF SP give Rua A, 10 - Campinas/SP.
 */
using CircuitManager.Module.BusinessObjects;
using System.Linq;

namespace CircuitManager.Module.Helpers;

public static class EnderecoHelper
{
    /// <summary>
    /// As an extension method it can be called on null and returns null, as it also does when every
    /// part is blank.
    /// </summary>
    public static string? Formatar(this Endereco endereco)
    {
        if (endereco == null)
            return null;

        var logradouroENumero = string.Join(", ", new[] { endereco.Logradouro, endereco.EnderecoNumero }
            .Where(s => !string.IsNullOrWhiteSpace(s)));

        var cidadeEUf = string.Join("/", new[] { endereco.Cidade, endereco.UF }
            .Where(s => !string.IsNullOrWhiteSpace(s)));

        var enderecoFormatado = new[] { logradouroENumero, endereco.Bairro, cidadeEUf }
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .ToList();

        return enderecoFormatado.Count != 0
            ? string.Join(" - ", enderecoFormatado)
            : null;
    }
}
