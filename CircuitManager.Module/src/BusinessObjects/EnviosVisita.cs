/*
 * Describes a named, reusable sending profile for visit documents. It has a required email
 * template, boolean switches that choose which standard documents are included, and owned lists of
 * extra letters and attached files. The switches are plain stored values with no logic in this
 * class. Cartas and Anexos are aggregated, so their child rows are edited and deleted together
 * with the profile.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using FileSystemData.BusinessObjects;
using System.ComponentModel;

namespace CircuitManager.Module.BusinessObjects;

[DefaultClassOptions]
[NavigationItem("Visitas")]
[XafDisplayName("Envios Personalizados")]
[ImageName("outlook")]
[DefaultProperty("Descricao")]
[Persistent("EnviosVisitas")]
public class EnviosVisita : BaseObject
{
    bool avisoVisita;
    bool cartaAvisoCongregacao;
    bool programacaoCompleta;
    bool atividadesAcompanhante;
    bool relatorioFinalVisita;
    bool relatorioDespesas;
    bool designacaoRemocao;
    bool pautaVisita;
    ModeloEmail emailEnvio;
    string descricao;

    public EnviosVisita(Session session) : base(session) {
    }

    [XafDisplayName("Descrição"), RuleRequiredField, Size(100)]
    public string Descricao {
        get { return descricao; }
        set { SetPropertyValue(nameof(Descricao), ref descricao, value); }
    }

    /// <summary>
    /// The template list is limited to models whose DataTypeName is the Visita type, so templates
    /// built for other objects cannot be chosen. The field must be filled before saving.
    /// </summary>
    [XafDisplayName("Modelo de Email"), RuleRequiredField,
        ToolTip("Informe o modelo do email que será usado no envio dos documentos da visita"),
        DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Visita'")]
    public ModeloEmail EmailEnvio {
        get => emailEnvio;
        set => SetPropertyValue(nameof(EmailEnvio), ref emailEnvio, value);
    }

    /// <summary>
    /// Every switch starts as false, so a new profile selects no standard document until one is
    /// turned on.
    /// </summary>
    [XafDisplayName("Aviso da Visita")]
    public bool AvisoVisita {
        get { return avisoVisita; }
        set { SetPropertyValue(nameof(AvisoVisita), ref avisoVisita, value); }
    }

    [XafDisplayName("Carta Aviso à Congregação")]
    public bool CartaAvisoCongregacao {
        get { return cartaAvisoCongregacao; }
        set { SetPropertyValue(nameof(CartaAvisoCongregacao), ref cartaAvisoCongregacao, value); }
    }

    [XafDisplayName("Quadro de anúncios"), ToolTip("O Quadro de anúncios em PDF e o formulário de Informações da Visita. Com \"Usar os relatórios em PDF\" marcado na Configuração, vai a Programação Completa (quadro, atividades e anciãos).")]
    public bool ProgramacaoCompleta {
        get { return programacaoCompleta; }
        set { SetPropertyValue(nameof(ProgramacaoCompleta), ref programacaoCompleta, value); }
    }

    [XafDisplayName("Atividades do Casal Acompanhante")]
    public bool AtividadesAcompanhante {
        get { return atividadesAcompanhante; }
        set { SetPropertyValue(nameof(AtividadesAcompanhante), ref atividadesAcompanhante, value); }
    }

    [XafDisplayName("Relatório Final da Visita")]
    public bool RelatorioFinalVisita {
        get { return relatorioFinalVisita; }
        set { SetPropertyValue(nameof(RelatorioFinalVisita), ref relatorioFinalVisita, value); }
    }

    [XafDisplayName("Relatório de Despesas")]
    public bool RelatorioDespesas {
        get { return relatorioDespesas; }
        set { SetPropertyValue(nameof(RelatorioDespesas), ref relatorioDespesas, value); }
    }
    [XafDisplayName("Carta de Designação e/ou Remoção")]
    public bool DesignacaoRemocao {
        get { return designacaoRemocao; }
        set { SetPropertyValue(nameof(DesignacaoRemocao), ref designacaoRemocao, value); }
    }

    [XafDisplayName("Pauta da Visita")]
    public bool PautaVisita {
        get { return pautaVisita; }
        set { SetPropertyValue(nameof(PautaVisita), ref pautaVisita, value); }
    }

    /// <summary>
    /// Each EnviosVisitaCarta row points back through the matching EnviosVisita-Cartas association.
    /// Deleting the profile removes these rows, but not the Carta objects they reference.
    /// </summary>
    [XafDisplayName("Cartas Adicionais")]
    [Association("EnviosVisita-Cartas"), Aggregated]
    public XPCollection<EnviosVisitaCarta> Cartas => GetCollection<EnviosVisitaCarta>();
    
    /// <summary>
    /// Same ownership as Cartas: the EnviosVisitaAnexo rows go with the profile, and each one wraps
    /// a single linked file.
    /// </summary>
    [XafDisplayName("Anexos")]
    [Association("EnviosVisita-Anexos"), Aggregated]
    public XPCollection<EnviosVisitaAnexo> Anexos => GetCollection<EnviosVisitaAnexo>();
}
