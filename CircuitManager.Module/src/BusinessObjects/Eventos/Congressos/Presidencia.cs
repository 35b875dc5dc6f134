/*
 * Assigns a convention person to a day and shift, and derives notes about that choice. Presidencia
 * offers only assistants marked available for the slot. It then works out three facts about the
 * chosen person: whether the person already has a program part on the same weekday and shift,
 * which Responsabilidade the person holds, and whether the person is available. Each fact is
 * cached in a private field behind a check flag. Changing Dia or Turno clears the flags for the
 * first and third facts, changing Pessoa clears all three, and Observacoes joins the results into
 * text.
 */
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;


namespace CircuitManager.Module.BusinessObjects.Eventos.Congressos;
[DefaultProperty(nameof(Nome))]
[NavigationItem("Sistema")]
[ImageName("Customers")]
[VisibleInReports(true)]
[VisibleInDashboards(true)]
[XafDisplayName("Presidência do Congresso"), Persistent("CongressoPresidencias")]
[CircuitoScope("Congresso.Circuito.Ativo")]
public class Presidencia : BaseObject, IContato, IEditorInLoco {
    public Presidencia(Session session) : base(session) {
    }

    /// <summary>
    /// These start true so that the first read after construction or load computes each value. Each
    /// getter sets its flag false once it has a result.
    /// </summary>
    private bool checkDiscurso = true;
    private bool checkResponsabilidade = true;
    private bool checkDisponibilidade = true;

    [Association("Congresso-Presidencias")]
    [DataSourceCriteria("Circuito.Ativo = True")]
    public Congresso Congresso {
        get => congresso;
        set => SetPropertyValue(nameof(Congresso), ref congresso, value);
    }

    public CongressoDia Dia {
        get => dia;
        set {
            // Assigning the same day again returns early and keeps the cached results.
            if (dia == value) {
                return;
            }
            SetPropertyValue(nameof(Dia), ref dia, value);
            checkDiscurso = true;
            checkDisponibilidade = true;
        }
    }

    public EventoTurno Turno {
        get => turno;
        set {
            if (turno == value) {
                return;
            }
            SetPropertyValue(nameof(Turno), ref turno, value);
            checkDiscurso = true;
            checkDisponibilidade = true;
        }
    }

    /// <summary>
    /// Rebuilt on every read as an in-memory collection that does not load from the database. It
    /// holds this convention's people who are assistants and have a Disponivel row for exactly this
    /// Dia and Turno, so someone available only in another shift of the same day is left out.
    /// Returns null when no Congresso is set.
    /// </summary>
    [NonPersistent]
    [Browsable(false)]
    public XPCollection<CongressoPessoa> PessoasDisponiveis {
        get {
            if (Congresso == null) {
                return null;
            }
            XPCollection<CongressoPessoa> col = new(Session, false);
            foreach (CongressoPessoa pessoa in Congresso.Pessoas) {
                if (pessoa.Assistente && pessoa.Turnos.Any(t => t.Dia == Dia && t.Turno == Turno && t.Disponivel)) {
                    col.Add(pessoa);
                }
            }
            return col;
        }
    }

    [DataSourceProperty(nameof(PessoasDisponiveis))]
    public CongressoPessoa Pessoa {
        get => pessoa;
        set {
            // The flags are reset before the value is stored, with no equality check. Even
            // reassigning the same person forces all three values to recompute, including reads
            // made from the change notification.
            checkDiscurso = true;
            checkResponsabilidade = true;
            checkDisponibilidade = true;
            SetPropertyValue(nameof(Pessoa), ref pessoa, value);
        }
    }

    /// <summary>
    /// Computed text, empty when no Pessoa is set. For example, a person with a part in this slot,
    /// a responsibility, and an available row only for another slot gets "Discurso,
    /// &lt;responsibility&gt;, Disponível apenas: &lt;day&gt; - &lt;shift&gt;". With no available
    /// rows at all, the last item is "Indisponível".
    /// </summary>
    [XafDisplayName("Observações")]
    public string Observacoes {
        get {
            if (Pessoa != null) {
                List<string> values = [];
                if (Discurso) {
                    values.Add("Discurso");
                }
                if (Responsabilidade != null) {
                    values.Add(Responsabilidade.ToString());
                }
                if (!Disponibilidade) {
                    // Lists every available row of the person, not only those for this Dia.
                    if (Pessoa.Turnos.Any(a => a.Disponivel)) {
                        string text = string.Join(", ", Pessoa.Turnos.Where(w => w.Disponivel).Select(s => s.Dia + " - " + s.Turno));
                        values.Add($"Disponível apenas: {text}");
                    } else {
                        values.Add("Indisponível");
                    }
                }
                return string.Join(", ", values);
            }
            return "";
        }
    }

    /// <summary>
    /// Null when no Pessoa is chosen.
    /// </summary>
    public string Nome => Pessoa?.Nome.ObterNomeReduzido();
    public bool Discurso {
        get {
            // Skipped while the object loads or when no person is set; the last cached value is
            // returned instead, false by default.
            if (!IsLoading && Pessoa != null && checkDiscurso) {
                DayOfWeek dia = Dia.ToDayOfWeek();
                // Matches on the weekday and Turno, not the full date, and skips parts whose
                // Participacao abbreviation is "P" or "O". Turno is worked out from the
                // convention's afternoon start, so it is compared after the query.
                CongressoPrograma programa = Session.Query<CongressoPrograma>().Where(f => f.Designado.Oid == Pessoa.Oid &&
                    (f.Participacao == null || (f.Participacao.Abreviatura != "P" && f.Participacao.Abreviatura != "O")) &&
                    f.Data.DayOfWeek == dia).AsEnumerable().FirstOrDefault(f => f.Turno == Turno);
                // Only the first matching part is fetched, since one is enough to set Discurso.
                discurso = programa != null;
                checkDiscurso = false;
            }
            return discurso;
        }
    }

    public bool Disponibilidade {
        get {
            if (!IsLoading && Pessoa != null && checkDisponibilidade) {
                // Reuses PessoasDisponiveis, so this is false when the person is not an assistant,
                // has no available row for this Dia and Turno, or Congresso is null.
                disponibilidade = PessoasDisponiveis?.FirstOrDefault(f => f.Oid == Pessoa.Oid) != null;
                checkDisponibilidade = false;
            }
            return disponibilidade;
        }
    }

    public Responsabilidade Responsabilidade {
        get {
            if (!IsLoading && Pessoa != null && checkResponsabilidade) {
                // Looks at every CongressoResponsabilidade for the person, not only those of this
                // convention, and takes whichever is returned first. Null when none exists.
                CongressoResponsabilidade cargo = Session.Query<CongressoResponsabilidade>().FirstOrDefault(f => f.Pessoa.Oid == Pessoa.Oid);
                responsabilidade = cargo?.Responsabilidade;
                // Cleared only by a new Pessoa; changes to Dia or Turno leave this cached value in
                // place.
                checkResponsabilidade = false;
            }
            return responsabilidade;
        }
    }

    [Size(100)]
    public string Atividade {
        get => atividade;
        set => SetPropertyValue(nameof(Atividade), ref atividade, value);
    }

    Responsabilidade responsabilidade;
    private bool discurso;
    private bool disponibilidade;
    string atividade;
    EventoTurno turno;
    CongressoDia dia;
    Congresso congresso;
    CongressoPessoa pessoa;
}

/// <summary>
/// Lookup record referenced by CongressoResponsabilidade, and shown in Presidencia.Observacoes
/// through its ToString.
/// </summary>
[DefaultClassOptions]
[NavigationItem("Sistema")]
[DefaultProperty(nameof(Descricao))]
[ImageName("BO_Position")]
[XafDisplayName("Responsabilidades"), Persistent("Responsabilidades")]
public class Responsabilidade : BaseObject {
    public Responsabilidade(Session session) : base(session) {
    }

    [Size(100)]
    [XafDisplayName("Descrição")]
    public string Descricao {
        get => descricao;
        set => SetPropertyValue(nameof(Descricao), ref descricao, value);
    }

    [Browsable(false)]
    public Guid ResponsibilityGuid {
        get => responsibilityGuid;
        set => SetPropertyValue(nameof(ResponsibilityGuid), ref responsibilityGuid, value);
    }

    [XafDisplayName("Presidência do Congresso")]
    public bool IsAssignedByConventionCommittee {
        get => isAssignedByConventionCommittee;
        set => SetPropertyValue(nameof(IsAssignedByConventionCommittee), ref isAssignedByConventionCommittee, value);
    }

    [XafDisplayName("Comissão de Congresso")]
    public bool IsConventionCommittee {
        get => isConventionCommittee;
        set => SetPropertyValue(nameof(IsConventionCommittee), ref isConventionCommittee, value);
    }

    [XafDisplayName("Assistente de Comissão de Congresso")]
    public bool IsConventionCommitteeAssistant {
        get => isConventionCommitteeAssistant;
        set => SetPropertyValue(nameof(IsConventionCommitteeAssistant), ref isConventionCommitteeAssistant, value);
    }

    [XafDisplayName("Único")]
    public bool IsUnique {
        get => isUnique;
        set => SetPropertyValue(nameof(IsUnique), ref isUnique, value);
    }

    string descricao;
    Guid responsibilityGuid;
    bool isAssignedByConventionCommittee;
    bool isConventionCommittee;
    bool isConventionCommitteeAssistant;
    bool isUnique;
}
