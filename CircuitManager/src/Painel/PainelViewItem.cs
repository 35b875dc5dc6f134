/*
 * Creates one of seven panel controls from the Tipo read out of the model node when the view item
 * is asked for its control.
 */
using System;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;

namespace CircuitManager.Painel
{
    // ViewItem do painel: cria o controle conforme o Tipo indicado no Model.
    [ViewItem(typeof(IModelPainelItem))]
    public class PainelViewItem : ViewItem
    {
        public PainelViewItem(IModelPainelItem model, Type objectType)
            : base(objectType, model.Id)
        {
            Tipo = model.Tipo;
        }

        public PainelTipo Tipo { get; }

        /// <summary>
        /// Null until the control is created, or when the control does not implement
        /// IPainelControl; callers check for it.
        /// </summary>
        public IPainelControl? Painel => Control as IPainelControl;

        protected override object CreateControlCore()
        {
            // A Tipo without a case here throws instead of producing an empty item.
            return Tipo switch
            {
                PainelTipo.Cabecalho => new CabecalhoPainelControl(),
                PainelTipo.Semana => new SemanaFocoControl(),
                PainelTipo.Agenda => new AgendaPainelControl(),
                PainelTipo.Pendencias => new PendenciasPainelControl(),
                PainelTipo.ProximasSemanas => new ProximasSemanasControl(),
                PainelTipo.ProximosEventos => new ProximosEventosControl(),
                PainelTipo.Atalhos => new AtalhosPainelControl(),
                _ => throw new ArgumentOutOfRangeException(nameof(Tipo), Tipo, null)
            };
        }
    }
}
