namespace CircuitManager.Module.Painel
{
    /// <summary>
    /// Listed from least to most severe; ordering or comparing by value depends on this sequence.
    /// </summary>
    public enum PainelSeveridade
    {
        Informacao,
        Atencao,
        Grave,
        Critico
    }

    public enum PainelAcao
    {
        AbrirObjeto,
        GerarEventos,
        Navegar
    }
}
