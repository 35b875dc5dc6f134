/*
 * Records that a congress person holds a given Responsabilidade at a congress, linking the three
 * through plain properties. Congresso is the child end of the Congresso-Responsabilidades
 * association, and its lookup lists only congresses of the active circuit. Nothing here prevents
 * the same person and responsibility from appearing twice.
 */
using CircuitManager.Module.Helpers;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using System.ComponentModel;

namespace CircuitManager.Module.BusinessObjects.Eventos.Congressos
{

    [VisibleInReports]
    [VisibleInDashboards]
    [ImageName("BO_Position")]
    [XafDisplayName("Responsabilidades")]
    [DefaultProperty("Descricao")]
    [Persistent("CongressoResponsabilidades")]
    [CircuitoScope("Congresso.Circuito.Ativo")]

    public class CongressoResponsabilidade : BaseObject
    {
        private Congresso congresso;
        private CongressoPessoa pessoa;
        private Responsabilidade responsabilidade;

        public CongressoResponsabilidade(Session session) : base(session) { }



        [HideInUI]
        [Association("Congresso-Responsabilidades")]
        [DataSourceCriteria("Circuito.Ativo = True")]
        public Congresso Congresso
        {
            get => congresso;
            set => SetPropertyValue(nameof(Congresso), ref congresso, value);
        }

        public Responsabilidade Responsabilidade
        {
            get => responsabilidade;
            set => SetPropertyValue(nameof(Responsabilidade), ref responsabilidade, value);
        }

        /// <summary>
        /// Unlike CongressoPrograma.Designado, this property has no DataSourceProperty, so no
        /// attribute here limits the choices to this congress's people.
        /// </summary>
        public CongressoPessoa Pessoa
        {
            get => pessoa;
            set => SetPropertyValue(nameof(Pessoa), ref pessoa, value);
        }
    }
}
