/*
 * Defines the stored records for one school. EscolaMinisterioReino holds the year, whether the
 * school is for elders or ministerial servants, its circuit and a linked list of instructors. It
 * also owns the school's classes and program parts. The active Circuito is looked up when a school
 * is created, and again on save if the school still has none, so a school normally ends up tied to
 * whichever circuit is active. EscolaMinisterioReinoPrograma is one part of that program, joined
 * to its school through the Programas association, and carries timing, theme and display flags.
 */
using CircuitManager.Module.BusinessObjects.Eventos;
using CircuitManager.Module.BusinessObjects.RAP;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using System;
using System.ComponentModel;
using System.Linq;

namespace CircuitManager.Module.BusinessObjects.Escolas.EMR;
[DefaultClassOptions]
[NavigationItem("Escolas/Escola do Ministério do Reino")]
[ImageName("emr")]
[XafDisplayName("Escola do Ministério do Reino"), Persistent("EscolaMinisterioReino")]
[CircuitoScope("Circuito.Ativo")]
[DefaultProperty(nameof(Descricao))]
public class EscolaMinisterioReino : BaseObject {
    public EscolaMinisterioReino(Session session) : base(session) {
    }

    /// <summary>
    /// FindObject returns one Circuito with Ativo set. If no circuit is active, this leaves
    /// Circuito null and OnSaving tries again.
    /// </summary>
    public override void AfterConstruction() {
        base.AfterConstruction();

        Circuito = Session.FindObject<Circuito>(CriteriaOperator.Parse("Ativo = true"));
    }

    protected override void OnSaving() {
        // Covers a school created while no circuit was active. If there is still none at save
        // time, the school is stored without a circuit.
        if (Circuito == null) {
            Circuito = Session.FindObject<Circuito>(CriteriaOperator.Parse("Ativo = true"));
        }
        base.OnSaving();
    }

    /// <summary>
    /// Computed on each read from Ano and the para field, so it is never stored. For example, Ano
    /// 2024 with Para true gives "Escola do Ministério do Reino de 2024 para Anciãos", and with
    /// Para false the text ends in "Servos Ministeriais".
    /// </summary>
    [XafDisplayName("Descrição")]
    public string Descricao => $"Escola do Ministério do Reino de {Ano} para {(para ? "Anciãos" : "Servos Ministeriais")}";

    /// <summary>
    /// Hidden from every view, so it is set only by AfterConstruction, OnSaving or other code. The
    /// criteria limits any picker to active circuits.
    /// </summary>
    [DataSourceCriteria("Ativo = True")]
    [HideInUI(HideInUI.All)]
    public Circuito Circuito {
        get => circuito;
        set => SetPropertyValue(nameof(Circuito), ref circuito, value);
    }

    public int Ano {
        get => ano;
        set => SetPropertyValue(nameof(Ano), ref ano, value);
    }

    public bool Para {
        get => para;
        set => SetPropertyValue(nameof(Para), ref para, value);
    }

    /// <summary>
    /// Aggregated, so the classes belong to the school and are deleted with it.
    /// </summary>
    [Association("EscolaMinisterioReino-Turmas")]
    [Aggregated]
    public XPCollection<EscolaMinisterioReinoTurma> Turmas => GetCollection<EscolaMinisterioReinoTurma>(nameof(Turmas));

    /// <summary>
    /// Only brothers who are elders in an active circuit, or who are travelling, can be picked.
    /// They are linked, not owned: deleting the school unlinks them and the brothers stay.
    /// </summary>
    [Association("EscolaMinisterioReino-Instrutores")]
    [DataSourceCriteria("Irma = False And (Anciao = True And Congregacao.Circuito.Ativo = True Or Origem = ##Enum#CircuitManager.Module.BusinessObjects.OrigemPessoa,Viajante#)")]
    public XPCollection<Irmao> Instrutores => GetCollection<Irmao>(nameof(Instrutores));

    /// <summary>
    /// Owned like Turmas. The other end is EscolaMinisterioReinoPrograma.Escola, so setting a
    /// part's Escola also adds the part here.
    /// </summary>
    [Association("EscolaMinisterioReino-Programas")]
    [Aggregated]
    public XPCollection<EscolaMinisterioReinoPrograma> Programas => GetCollection<EscolaMinisterioReinoPrograma>(nameof(Programas));

    Circuito circuito;
    /// <summary>
    /// Defaults for new schools: aimed at elders and set to the current year. Values read from the
    /// database replace them on load.
    /// </summary>
    bool para = true;
    int ano = DateTime.Now.Year;
}

[NavigationItem("Escolas/Escola do Ministério do Reino")]

[Persistent("EscolaMinisterioReinoProgramas"), XafDisplayName("Designação da Escola do Ministério do Reino")]
[DefaultProperty(nameof(Tema))]
[VisibleInReports]
[VisibleInDashboards]
[CircuitoScope("Escola.Circuito.Ativo")]
[ImageName("GroupFooter")]
public class EscolaMinisterioReinoPrograma : BaseObject, IEditorInLoco, INoSort, IMeetingTimerPrograma {
    public EscolaMinisterioReinoPrograma(Session session) : base(session) { }
    /// <summary>
    /// New parts start shown, with the hour visible, Inicio at zero and Duracao 0. Destacar and
    /// ExibirDetalhes stay false until set.
    /// </summary>
    public override void AfterConstruction() {
        base.AfterConstruction();
        Exibir = true;
        Inicio = new TimeSpan(0);
        Duracao = 0;
        ExibirHora = true;
    }

    /// <summary>
    /// Setting this puts the part into the chosen school's Programas. Because that side is
    /// aggregated, deleting the school deletes the part.
    /// </summary>
    [Association("EscolaMinisterioReino-Programas")]
    public EscolaMinisterioReino Escola {
        get => escola;
        set => SetPropertyValue(nameof(Escola), ref escola, value);
    }

    [XafDisplayName("Número")]
    public int Numero {
        get => numero;
        set => SetPropertyValue(nameof(Numero), ref numero, value);
    }

    [XafDisplayName("Início")]
    public TimeSpan Inicio {
        get => inicio;
        set => SetPropertyValue(nameof(Inicio), ref inicio, value);
    }

    [XafDisplayName("Duração")]
    public int Duracao {
        get => duracao;
        set => SetPropertyValue(nameof(Duracao), ref duracao, value);
    }

    /// <summary>
    /// Validation refuses to save a part with an empty Tema, and the column holds at most 100
    /// characters.
    /// </summary>
    [RuleRequiredField]
    [Size(100)]
    public string Tema {
        get => tema;
        set => SetPropertyValue(nameof(Tema), ref tema, value);
    }

    [ToolTip("Informe se essa parte tem participação, como uma demonstração, entrevista ou monólogo...")]
    [XafDisplayName("Participação")]
    public Participacao Participacao {
        get => participacao;
        set => SetPropertyValue(nameof(Participacao), ref participacao, value);
    }

    [ToolTip("Marque essa parte se ela deve ser mostrada no programa")]
    public bool Exibir {
        get => exibir;
        set => SetPropertyValue(nameof(Exibir), ref exibir, value);
    }

    [ToolTip("Marque essa opção se desajar destacar a parte. Por exemplo, para indicar o início de uma sessão.")]
    public bool Destacar {
        get => destacar;
        set => SetPropertyValue(nameof(Destacar), ref destacar, value);
    }

    [XafDisplayName("Exibir detalhes"), ToolTip("Desmarque essa opção se desajar ocultar os detalhes da designação.")]
    public bool ExibirDetalhes {
        get => exibirDetalhes;
        set => SetPropertyValue(nameof(ExibirDetalhes), ref exibirDetalhes, value);
    }

    [XafDisplayName("Exibir Hora"), ToolTip("Desmarque essa opção se desajar ocultar o horário de início.")]
    public bool ExibirHora {
        get => exibirHora;
        set => SetPropertyValue(nameof(ExibirHora), ref exibirHora, value);
    }
    public MeetingTimerStyle Estilo {
        get => estilo;
        set => SetPropertyValue(nameof(Estilo), ref estilo, value);
    }

    EscolaMinisterioReino escola;
    int numero;
    TimeSpan inicio;
    int duracao;
    string tema;
    Participacao participacao;
    bool exibir;
    bool destacar;
    bool exibirDetalhes;
    bool exibirHora;
    MeetingTimerStyle estilo;
    ReuniaoAnual evento;
}
