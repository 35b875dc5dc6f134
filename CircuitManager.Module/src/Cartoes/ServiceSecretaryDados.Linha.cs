namespace CircuitManager.Module.Cartoes;

public sealed partial class ServiceSecretaryDados
{
    private sealed partial class Linha
    {
        /// <summary>Número inteiro de uma coluna (arredondado), ou nulo se vazia ou não numérica.</summary>
        public int? Inteiro(string coluna) => Numero(Texto(coluna));
    }
}
