namespace CircuitManager.Module.Cartoes
{
    /// <summary>
    /// Uma linha da alteração da transferência, comparada ao que já estava lançado.
    /// </summary>
    public sealed record AlteracaoPrevista(
        string Grupo,
        string Item,
        double Atual,
        double Novo,
        string Origem);
}
