namespace CircuitManager.Painel;

/// <summary>O que um link do painel pede ao módulo consumidor.</summary>
public enum PainelComandoTipo
{
    Abrir,
    Navegar,
    SemanaAnterior,
    SemanaSeguinte,
    SemanaAtual,
    Atualizar,
    GerarEventos
}
