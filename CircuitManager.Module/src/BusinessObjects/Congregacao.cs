/*
 * Defines the persisted congregation record with its name, unique number, owned address, circuit
 * and part, coordinator and secretary, meeting days and times, notes, and collections of visits,
 * members and attachments. AfterConstruction seeds a new record with an empty address, the active
 * flag and the active circuit. Several lookups depend on that circuit or on the congregation's
 * members: Parte is filtered by Circuito, and Coordenador and Secretario are drawn from the Irmaos
 * collection. ReuniaoMeioSemana and ReuniaoFimSemana are not stored; each read rebuilds them from
 * the day and time fields through the shared Reuniao helper.
 */
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using FileSystemData.BusinessObjects;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using System;
using System.ComponentModel;

namespace CircuitManager.Module.BusinessObjects;

[NavigationItem("Tabelas")]
[XafDisplayName("Congregações")]
[ImageName("BO_Address")]
[VisibleInReports]
[VisibleInDashboards]
[DefaultProperty(nameof(Nome))]
[Persistent("Congregacoes")]
[CircuitoScope("Circuito.Ativo")]
public class Congregacao : BaseObject, IEndereco
{
    Guid importId;
    Irmao coordenador;
    Irmao secreatario;
    bool ativa;
    Circuito circuito;
    string observacoes;
    int numero;
    Endereco endereco;
    Parte parte;
    string nome;
    ReportDataV2 programacao;
    DiaSemana? diaMeioSemana;
    TimeSpan? horaMeioSemana;
    DiaSemana? diaFimSemana;
    TimeSpan? horaFimSemana;
    public Congregacao(Session session) : base(session) { }
    public override void AfterConstruction() {
        base.AfterConstruction();
        // The address is created in the same session, so it is saved with the congregation, and
        // the Aggregated attribute makes it belong to this record.
        Endereco = new(Session);
        Ativa = true;
        // Picks a circuit matching Ativo = true; if no active circuit exists, the reference stays
        // null and the required-field rule on Circuito blocks saving.
        Circuito = Session.FindObject<Circuito>(CriteriaOperator.Parse("Ativo = true"));
    }

    [Association("Circuito-Congregacoes"), RuleRequiredField, DataSourceCriteria("Ativo = True"), HideInUI((HideInUI)126)]
    public Circuito Circuito {
        get => circuito;
        set => SetPropertyValue(nameof(Circuito), ref circuito, value);
    }

    /// <summary>
    /// The criteria compares each part's circuit with this congregation's own circuit, so the parts
    /// offered depend on Circuito and change when it changes.
    /// </summary>
    [DataSourceCriteria(@"Circuito.Oid = '@This.Circuito.Oid'"), RuleRequiredField]
    public Parte Parte {
        get => parte;
        set => SetPropertyValue(nameof(Parte), ref parte, value);
    }

    [Browsable(false)]
    public Guid ImportId {
        get => importId;
        set => SetPropertyValue(nameof(ImportId), ref importId, value);
    }

    [Size(100), RuleRequiredField]
    public string Nome {
        get { return nome; }
        set { SetPropertyValue(nameof(Nome), ref nome, value); }
    }

    [XafDisplayName("Programação")]
    [ToolTip("Só prenecha esse campo se desejar uma programação diferente para essa congregação!")]
    [DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Visita'")]
    public ReportDataV2 Programacao {
        get => programacao;
        set => SetPropertyValue(nameof(Programacao), ref programacao, value);
    }

    /// <summary>
    /// Candidates come only from this congregation's Irmaos collection, narrowed to records with
    /// Irma false and Anciao true whose congregation is in an active circuit; a new congregation
    /// with no members offers an empty list.
    /// </summary>
    [DataSourcePropertyAttribute("Irmaos"), DataSourceCriteria("Irma = False And Anciao = True And Congregacao.Circuito.Ativo = True")]
    public Irmao Coordenador {
        get => coordenador;
        set => SetPropertyValue(nameof(Coordenador), ref coordenador, value);
    }

    [DataSourcePropertyAttribute("Irmaos"), DataSourceCriteria("Irma = False And Anciao = True And Congregacao.Circuito.Ativo = True")]
    public Irmao Secretario {
        get => secreatario;
        set => SetPropertyValue(nameof(Secretario), ref secreatario, value);
    }

    /// <summary>
    /// Uniqueness is checked against other congregations, and an unset int is 0, so two records
    /// both left without a number conflict with each other.
    /// </summary>
    [XafDisplayName("Número"), RuleUniqueValue(CustomMessageTemplate = "Esse número já foi usando em outra congregação!")]
    public int Numero {
        get { return numero; }
        set { SetPropertyValue(nameof(Numero), ref numero, value); }
    }

    [Aggregated]
    public Endereco Endereco {
        get => endereco;
        set => SetPropertyValue(nameof(Endereco), ref endereco, value);
    }

    [Association("Congregacao-Visitas")]
    public XPCollection<Visita> Visitas => GetCollection<Visita>();

    /// <summary>
    /// Aggregated makes the members owned: deleting the congregation deletes its Irmao records.
    /// This collection is also the pool for Coordenador and Secretario.
    /// </summary>
    [XafDisplayName("Irmãos"), Association("Congregacao-Irmaos"), Aggregated]
    public XPCollection<Irmao> Irmaos => GetCollection<Irmao>();

    /// <summary>
    /// Size(-1) maps to an unlimited text column, and the validator issue about a large member that
    /// is not delayed-loaded is explicitly ignored.
    /// </summary>
    [XafDisplayName("Observações"), Size(- 1), EditorAlias("RichTextPropertyEditor"), ObjectValidatorIgnoreIssue(typeof(ObjectValidatorLargeNonDelayedMember))]
    public string Observacoes {
        get { return observacoes; }
        set { SetPropertyValue(nameof(Observacoes), ref observacoes, value); }
    }

    public bool Ativa {
        get { return ativa; }
        set { SetPropertyValue(nameof(Ativa), ref ativa, value); }
    }

    [XafDisplayName("Meio de semana")]
    public DiaSemana? DiaMeioSemana {
        get { return diaMeioSemana; }
        set { SetPropertyValue(nameof(DiaMeioSemana), ref diaMeioSemana, value); }
    }
    [XafDisplayName("Horário")]
    [ModelDefault("EditMask", "HH:mm"), ModelDefault("DisplayFormat", @"{0:hh\:mm}")]
    public TimeSpan? HoraMeioSemana {
        get { return horaMeioSemana; }
        set { SetPropertyValue(nameof(HoraMeioSemana), ref horaMeioSemana, value); }
    }

    [XafDisplayName("Fim de semana")]
    public DiaSemana? DiaFimSemana {
        get { return diaFimSemana; }
        set { SetPropertyValue(nameof(DiaFimSemana), ref diaFimSemana, value); }
    }
    [XafDisplayName("Horário"), ModelDefault("EditMask", "HH:mm"), ModelDefault("DisplayFormat", @"{0:hh\:mm}")]
    public TimeSpan? HoraFimSemana {
        get { return horaFimSemana; }
        set { SetPropertyValue(nameof(HoraFimSemana), ref horaFimSemana, value); }
    }

    [Browsable(false)]
    public string ReuniaoMeioSemana => Reuniao(DiaMeioSemana, HoraMeioSemana);

    [Browsable(false)]
    public string ReuniaoFimSemana => Reuniao(DiaFimSemana, HoraFimSemana);

    /// <summary>
    /// Builds the display text from whichever parts are present. Both null gives an empty string, a
    /// day alone gives the day text, and a time alone gives e.g. 19:30. Both together give the day
    /// text followed by " às 19:30". The four patterns cover every null combination, so the switch
    /// always matches.
    /// </summary>
    private static string Reuniao(DiaSemana? dia, TimeSpan? hora) {
        return
            (dia, hora) switch {
                (null, null) => string.Empty,
                (not null, null) => DiaSemanaTexto.Texto(dia.Value),
                (null, not null) => $@"{hora:hh\:mm}",
                (not null, not null) => $@"{DiaSemanaTexto.Texto(dia.Value)} às {hora:hh\:mm}",
            };
    }
    [Association("Anexo-Congregacoes")]
    public XPCollection<Anexo> Anexos => GetCollection<Anexo>();
    public override string ToString() {
        return Nome;
    }
}
