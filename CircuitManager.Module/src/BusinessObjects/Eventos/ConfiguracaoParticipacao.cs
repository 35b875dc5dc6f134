/*
 * Defines one persistent configuration entry that ties a Participacao to a parent Configuracao.
 * Each entry also picks four report layouts (ReportDataV2), one for each kind of designation. Each
 * layout lookup is filtered by DataSourceCriteria to reports whose DataTypeName matches one
 * designation class. Validation refuses to save the entry until the participation and all four
 * layouts are set.
 */
using CircuitManager.Module.BusinessObjects.Escolas.EMR;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using System.ComponentModel;

namespace CircuitManager.Module.BusinessObjects.Eventos {
    [DefaultClassOptions]
    [ImageName("Action_Chart_Options")]
    [XafDisplayName("Configuração das Participações")]
    [DefaultProperty("Participações")]
    [Persistent("ConfiguracaoParticipacoes")]
    public class ConfiguracaoParticipacao : BaseObject {
        public ConfiguracaoParticipacao(Session session)
            : base(session) {
        }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
        /// <summary>
        /// XPO pairs the two ends of a relation by association name, so the collection on
        /// Configuracao must carry the same "Configuracao-Participacoes" name.
        /// </summary>
        [Association("Configuracao-Participacoes")]
        public Configuracao Configuracao {
            get => configuracao;
            set => SetPropertyValue(nameof(Configuracao), ref configuracao, value);
        }
        /// <summary>
        /// RuleRequiredField makes XAF validation reject the save while this reference is null.
        /// </summary>
        [RuleRequiredField]
        [XafDisplayName("Participação")]
        public Participacao Participacao {
            get => participacao;
            set => SetPropertyValue(nameof(Participacao), ref participacao, value);
        }
        /// <summary>
        /// The type name in this criteria is a literal string, not a nameof. If the designation
        /// class is renamed or moved, the lookup matches no reports and the required rule can no
        /// longer be met.
        /// </summary>
        [XafDisplayName("Designação Reunião Especial")]
        [DataSourceCriteria(nameof(ReportDataV2.DataTypeName) + " = 'CircuitManager.Module.BusinessObjects.RAP.ReuniaoAnualParteProgramaDesignacao'")]
        [RuleRequiredField]
        public ReportDataV2 PreDesignacao {
            get => preDesignacao;
            set => SetPropertyValue(nameof(PreDesignacao), ref preDesignacao, value);
        }
        /// <summary>
        /// Only reports built on ParteProgramaDesignacao are offered here, which is the assembly
        /// program assignment class declared with the other Eventos designations.
        /// </summary>
        [XafDisplayName("Designação Assembleia")]
        [DataSourceCriteria(nameof(ReportDataV2.DataTypeName) + " = 'CircuitManager.Module.BusinessObjects.Eventos.ParteProgramaDesignacao'")]
        [RuleRequiredField]
        public ReportDataV2 Designacao {
            get => designacao;
            set => SetPropertyValue(nameof(Designacao), ref designacao, value);
        }
        /// <summary>
        /// The same filtering pattern as the other layout fields, narrowed to reports whose data
        /// type is the congress program class.
        /// </summary>
        [XafDisplayName("Designação Congresso")]
        [DataSourceCriteria(nameof(ReportDataV2.DataTypeName) + " = 'CircuitManager.Module.BusinessObjects.Eventos.Congressos.CongressoPrograma'")]
        [RuleRequiredField]
        public ReportDataV2 DesignacaoCongresso {
            get => designacaoCongresso;
            set => SetPropertyValue(nameof(DesignacaoCongresso), ref designacaoCongresso, value);
        }
        /// <summary>
        /// The criteria names the designation class from the Escolas.EMR namespace, which is the
        /// namespace this file imports.
        /// </summary>
        [XafDisplayName("Designação EMR")]
        [DataSourceCriteria(nameof(ReportDataV2.DataTypeName) + " = 'CircuitManager.Module.BusinessObjects.Escolas.EMR.EscolaMinisterioReinoProgramaDesignacao'")]
        [RuleRequiredField]
        public ReportDataV2 DesignacaoEscolaMinisteriorReino {
            get => designacaoEscolaMinisteriorReino;
            set => SetPropertyValue(nameof(DesignacaoEscolaMinisteriorReino), ref designacaoEscolaMinisteriorReino, value);
        }
        private ReportDataV2 designacaoEscolaMinisteriorReino;
        private ReportDataV2 designacaoCongresso;
        private ReportDataV2 designacao;
        private ReportDataV2 preDesignacao;
        private Participacao participacao;
        private Configuracao configuracao;
    }
}
