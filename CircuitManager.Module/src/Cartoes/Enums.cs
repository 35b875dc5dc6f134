/*
 * Two enums without display captions, both numbered from zero, so TipoPioneiro.Nenhum is the
 * default.
 */
namespace CircuitManager.Module.Cartoes
{
    public enum CategoriaTotal
    {
        Publicadores,
        Auxiliares,
        Regulares
    }

    public enum TipoPioneiro
    {
        Nenhum,
        Auxiliar,
        Regular,
        Especial,
        Missionario
    }
}
