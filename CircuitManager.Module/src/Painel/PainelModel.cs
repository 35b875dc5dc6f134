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

    /// <summary>
    /// Situação de uma visita no itinerário; o nome do membro vira a classe CSS (v-Nome).
    /// </summary>
    public enum PainelSituacaoVisita
    {
        Andamento,
        Concluida,
        SemCongregacao,
        Regular,
        Pastoreio,
        Paralela,
        Acompanhada,
        Planejada
    }
}
