using System;
using CircuitManager.Module.Painel;

namespace CircuitManager.Painel;

/// <summary>Contrato dos controles do painel inicial.</summary>
public interface IPainelControl
{
    void Exibir(PainelSemana dados, PainelContexto contexto);

    event EventHandler<PainelComandoEventArgs> ComandoSolicitado;
}
