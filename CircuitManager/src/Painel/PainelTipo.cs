using DevExpress.ExpressApp.Model;

namespace CircuitManager.Painel;

/// <summary>O controle que um item do painel mostra.</summary>
public enum PainelTipo
{
    Cabecalho,
    Semana,
    Agenda,
    Pendencias,
    ProximasSemanas,
    ProximosEventos,
    Atalhos
}

/// <summary>Nó do Model para <see cref="PainelViewItem"/>.</summary>
public interface IModelPainelItem : IModelViewItem
{
    PainelTipo Tipo { get; set; }
}
