/*
 * Persistent lookup of activity groups, each with a name, an order value, active and hours flags,
 * and the Atividade records linked to it. New groups start active. Groups with Bloqueado set are
 * system groups. For those, an appearance rule disables editing the name and the hours flag.
 * Delete rules refuse to remove them, or any group that still has activities, so the user clears
 * Ativo instead.
 */
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using System.ComponentModel;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Validation;
using CircuitManager.Module.Helpers;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Model;

namespace CircuitManager.Module.BusinessObjects;

/// <summary>
/// A delete is refused if either rule fails. A group with Bloqueado true cannot be removed, and
/// neither can a group with at least one Atividade, whichever condition holds.
/// </summary>
[DefaultClassOptions]
[NavigationItem("Tabelas"), ImageName("ModelEditor_Business_Object_Model"), DefaultProperty("Descricao")]
[XafDisplayName("Tipos de Atividade")]
[Persistent("TipoAtividades")]
[CircuitoGlobal]
// Grupos do sistema (Bloqueado): nome imutável e indestrutível.
[Appearance("GrupoDoSistema", AppearanceItemType = "ViewItem", TargetItems = "Descricao;InformaHora", Criteria = "Bloqueado = True", Enabled = false)]
[RuleCriteria("GrupoDoSistemaNaoExclui", DefaultContexts.Delete, "Bloqueado = False", CustomMessageTemplate = "'{TargetObject}' é um grupo do sistema e não pode ser excluído. Se não quiser usá-lo, desmarque 'Ativo'.")]
// Grupo com atividades não pode ser excluído (regra de preservação de histórico).
[RuleCriteria("GrupoComAtividadesNaoExclui", DefaultContexts.Delete, "Atividades.Count() = 0", CustomMessageTemplate = "O grupo '{TargetObject}' tem atividades. Para não perder o histórico das visitas, desmarque 'Ativo' em vez de excluir.")]
public class TipoAtividade : BaseObject
{
    bool informaHora;
    bool cartao;
    bool bloqueado;
    int ordem;
    bool ativo;
    string descricao;

    public TipoAtividade(Session session) : base(session) { }
    public override void AfterConstruction()
    {
        base.AfterConstruction();
        // Set only for new objects; loaded groups keep their stored value.
        Ativo = true;
    }

    /// <summary>
    /// Descricao must be non-empty and unique across all groups when saving.
    /// </summary>
    [RuleRequiredField]
    [Size(100), RuleUniqueValue(CustomMessageTemplate = "Já existe um grupo com esse nome."), XafDisplayName("Descrição")]
    public string Descricao { get => descricao; set => SetPropertyValue(nameof(Descricao), ref descricao, value); }

    public int Ordem { get => ordem; set => SetPropertyValue(nameof(Ordem), ref ordem, value); }

    /// <summary>
    /// Hidden from views and editors, so it can only be changed from code.
    /// </summary>
    [Browsable(false)]
    public bool Cartao { get => cartao; set => SetPropertyValue(nameof(Cartao), ref cartao, value); }

    public bool Ativo { get => ativo; set => SetPropertyValue(nameof(Ativo), ref ativo, value); }

    [XafDisplayName("Informa horas"), ToolTip("Marque se os lançamentos do cartão deste grupo têm horas.")]
    public bool InformaHora { get => informaHora; set => SetPropertyValue(nameof(InformaHora), ref informaHora, value); }

    /// <summary>
    /// AllowEdit false makes this read-only in the UI, so it is set from code. When it is true, the
    /// appearance rule also locks Descricao and InformaHora.
    /// </summary>
    [XafDisplayName("Do sistema"), ToolTip("Grupo usado nos cálculos do sistema: o nome não pode ser alterado."), ModelDefault("AllowEdit", "False")]
    public bool Bloqueado { get => bloqueado; set => SetPropertyValue(nameof(Bloqueado), ref bloqueado, value); }

    /// <summary>
    /// The delete rule counts this collection.
    /// </summary>
    [Association("TipoAtividade-Atividades")]
    public XPCollection<Atividade> Atividades => GetCollection<Atividade>();

    public override string ToString() => Descricao;
}
