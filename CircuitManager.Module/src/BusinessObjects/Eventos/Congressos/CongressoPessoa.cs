/*
 * Stores the people taking part in a convention and, for each of them, which day and shift they
 * can work. CongressoPessoa keeps role flags, the congregation and circuit as free text, and a
 * Contato it creates and owns. It reaches its Congresso through the "Congresso-Pessoas"
 * association. Its Turnos rows pair a CongressoDia and an EventoTurno with a Disponivel flag, and
 * Presidencia.PessoasDisponiveis reads these rows together with the Assistente flag to offer
 * candidates for a slot. Appearance rules hide the acceptance checkbox and the shift list until
 * the person is marked as an assistant.
 */
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using System;
using System.ComponentModel;
using System.Linq;

namespace CircuitManager.Module.BusinessObjects.Eventos.Congressos;


[CircuitoScope("Congresso.Circuito.Ativo")]
[DefaultProperty(nameof(Nome))]
[NavigationItem("Sistema")]
[ImageName("Customers")]
[VisibleInReports(true)]
[VisibleInDashboards(true)]
[XafDisplayName("Pessoas do Congresso"), Persistent("CongressoPessoas")]
public class CongressoPessoa : BaseObject, IContato, IEditorInLoco {
    public CongressoPessoa(Session session) : base(session) {
    }

    public override void AfterConstruction() {
        base.AfterConstruction();
        // Each new person gets an empty Contato at once. Because Contato is aggregated, it is
        // deleted together with the person.
        Contato = new(Session);
    }

    [RuleRequiredField]
    [Size(100)]
    public string Nome {
        get => nome;
        set => SetPropertyValue(nameof(Nome), ref nome, value);
    }

    string nome;
    string congregacao;

    /// <summary>
    /// Not shown in views, so it is filled through the association. The criteria limits choices to
    /// conventions of active circuits.
    /// </summary>
    [HideInUI(HideInUI.All)]
    [DataSourceCriteria("Circuito.Ativo = True")]
    [Association("Congresso-Pessoas")]
    public Congresso Congresso {
        get => congresso;
        set => SetPropertyValue(nameof(Congresso), ref congresso, value);
    }

    [Browsable(false)]
    public Guid ImportId {
        get => importId;
        set => SetPropertyValue(nameof(ImportId), ref importId, value);
    }

    public bool Visitante {
        get => visitante;
        set => SetPropertyValue(nameof(Visitante), ref visitante, value);
    }

    public bool Betelita {
        get => betelita;
        set => SetPropertyValue(nameof(Betelita), ref betelita, value);
    }

    public bool Orador {
        get => orador;
        set => SetPropertyValue(nameof(Orador), ref orador, value);
    }

    [XafDisplayName("Ancião")]
    public bool Anciao {
        get => anciao;
        set => SetPropertyValue(nameof(Anciao), ref anciao, value);
    }

    public bool Servo {
        get => servo;
        set => SetPropertyValue(nameof(Servo), ref servo, value);
    }

    [XafDisplayName("Substituição")]
    public bool Substituicao {
        get => substituicao;
        set => SetPropertyValue(nameof(Substituicao), ref substituicao, value);
    }

    /// <summary>
    /// Posts the change immediately, so the rules on AssistenteAceito and Turnos show or hide those
    /// fields while the user is still editing.
    /// </summary>
    [ImmediatePostData]
    public bool Assistente {
        get => assistente;
        set => SetPropertyValue(nameof(Assistente), ref assistente, value);
    }

    /// <summary>
    /// Hidden in every view while Assistente is unchecked. Hiding the field does not clear its
    /// stored value.
    /// </summary>
    [ImmediatePostData]
    [XafDisplayName("Aceitou")]
    [Appearance("HideAceiteIfNotAssistente", Visibility = ViewItemVisibility.Hide, Criteria = "Assistente = False")]
    public bool AssistenteAceito {
        get => assistenteAceito;
        set => SetPropertyValue(nameof(AssistenteAceito), ref assistenteAceito, value);
    }

    public bool PioneiroEspecial {
        get => pioneiroEspecial;
        set => SetPropertyValue(nameof(PioneiroEspecial), ref pioneiroEspecial, value);
    }

    public bool Pioneiro {
        get => pioneiro;
        set => SetPropertyValue(nameof(Pioneiro), ref pioneiro, value);
    }

    [XafDisplayName("Sup. Circuito")]
    public bool SupCircuito {
        get => supCircuito;
        set => SetPropertyValue(nameof(SupCircuito), ref supCircuito, value);
    }

    [XafDisplayName("Servo de Construção")]
    public bool ServoConstrucao {
        get => servoConstrucao;
        set => SetPropertyValue(nameof(ServoConstrucao), ref servoConstrucao, value);
    }

    [Size(100)]
    [XafDisplayName("Congregação")]
    public string Congregacao {
        get => congregacao;
        set => SetPropertyValue(nameof(Congregacao), ref congregacao, value);
    }

    public bool Outro {
        get => outro;
        set => SetPropertyValue(nameof(Outro), ref outro, value);
    }

    /// <summary>
    /// This rule applies only in detail views, so list views still show this column whether or not
    /// Outro is set.
    /// </summary>
    [XafDisplayName("Descrição"), Size(100)]
    [Appearance("OutroServo",
        Visibility = ViewItemVisibility.Hide,
        Context = "DetailView",
        Criteria = "not Outro"
    )]
    public string OutroDescricao {
        get => outroDescricao;
        set => SetPropertyValue(nameof(OutroDescricao), ref outroDescricao, value);
    }

    public bool PortaVoz {
        get => portaVoz;
        set => SetPropertyValue(nameof(PortaVoz), ref portaVoz, value);
    }

    public bool COLIH {
        get => cOLIH;
        set => SetPropertyValue(nameof(COLIH), ref cOLIH, value);
    }

    [XafDisplayName("Servo à Distância")]
    public bool ServoDistancia {
        get => servoDistancia;
        set => SetPropertyValue(nameof(ServoDistancia), ref servoDistancia, value);
    }

    /// <summary>
    /// Plain text of up to 100 characters, unlike Congresso, which links to a Circuito object.
    /// </summary>
    [Size(100)]
    public string Circuito {
        get => circuito;
        set => SetPropertyValue(nameof(Circuito), ref circuito, value);
    }

    [Aggregated]
    public Contato Contato {
        get => contato;
        set => SetPropertyValue(nameof(Contato), ref contato, value);
    }

    Contato contato;

    /// <summary>
    /// Shown only when both Assistente and AssistenteAceito are set. Hiding leaves existing rows in
    /// place, and PessoasDisponiveis checks Assistente but not AssistenteAceito.
    /// </summary>
    [Association("CongressoPessoa-Turnos")]
    [Appearance("HideTurnosIfNotAssistente",
        Visibility = ViewItemVisibility.Hide,
        Criteria = "Assistente = False Or AssistenteAceito = False"
    )]
    public XPCollection<PessoaCongressoTurno> Turnos => GetCollection<PessoaCongressoTurno>(nameof(Turnos));

    Congresso congresso;
    Guid importId;
    bool servo;
    bool anciao;
    string circuito;
    bool assistente;
    bool assistenteAceito;
    bool supCircuito;
    bool pioneiro;
    bool outro;
    bool visitante;
    bool betelita;
    bool orador;
    bool presidenciaOracao;
    bool servoDistancia;
    bool cOLIH;
    bool portaVoz;
    bool substituicao;
    bool servoConstrucao;
    bool pioneiroEspecial;
    string outroDescricao;

    /// <summary>
    /// Returns Nome, which is null until a name is entered; validation requires a name before save.
    /// </summary>
    public override string ToString() => Nome;
}

/// <summary>
/// One availability entry for a person on one day and shift. Nothing here stops two rows with the
/// same Dia and Turno, and PessoasDisponiveis counts the slot as available if any of them has
/// Disponivel set.
/// </summary>
[ImageName("SwitchTimeScalesTo")]
[CircuitoScope("Pessoa.Congresso.Circuito.Ativo")]
public class PessoaCongressoTurno : BaseObject {
    public PessoaCongressoTurno(Session session) : base(session) {
    }

    [Association("CongressoPessoa-Turnos")]
    public CongressoPessoa Pessoa {
        get => pessoa;
        set => SetPropertyValue(nameof(Pessoa), ref pessoa, value);
    }

    public CongressoDia Dia {
        get => dia;
        set => SetPropertyValue(nameof(Dia), ref dia, value);
    }

    public EventoTurno Turno {
        get => turno;
        set => SetPropertyValue(nameof(Turno), ref turno, value);
    }

    /// <summary>
    /// Presidencia.Observacoes lists only rows with this flag set when describing where the person
    /// is available.
    /// </summary>
    [XafDisplayName("Disponível")]
    public bool Disponivel {
        get => disponivel;
        set => SetPropertyValue(nameof(Disponivel), ref disponivel, value);
    }

    CongressoPessoa pessoa;
    EventoTurno turno;
    bool disponivel;
    CongressoDia dia;
}
