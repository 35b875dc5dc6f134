/*
 * Persistent staff-report record for a year and a date, stored in table RelatorioPessoal, owned by
 * a required Circuito and holding an associated list of Irmao objects.
 */
namespace CircuitManager.Module.BusinessObjects;

[DefaultClassOptions]
[ImageName("GroupByDate")]
[NavigationItem("Tabelas")]
[XafDisplayName("Relatório de Pessoal")]
[DefaultProperty(nameof(Ano))]
[Persistent("RelatorioPessoal")]
[CircuitoScope("Circuito.Ativo")]
public class RelatorioPessoal(Session session) : BaseObject(session)
{
    private DateTime data;
    private int ano;
    private Circuito circuito;

    /// <summary>
    /// Called only when a new object is created; it fills Circuito with an active one if one
    /// exists, otherwise the required-field rule stops the save.
    /// </summary>
    public override void AfterConstruction()
    {
        base.AfterConstruction();
        Circuito = Session.FindObject<Circuito>(CriteriaOperator.Parse("Ativo = true"));
    }

    [RuleRequiredField]
    [DataSourceCriteria("Ativo = True")]
    [HideInUI((HideInUI)126)]
    public Circuito Circuito
    {
        get => circuito;
        set => SetPropertyValue(nameof(Circuito), ref circuito, value);
    }

    public int Ano
    {
        get => ano;
        set => SetPropertyValue(nameof(Ano), ref ano, value);
    }

    [ToolTip("Data da alimentação do relatório")]
    [HideInUI((HideInUI)126)]
    public DateTime Data
    {
        get => data;
        set => SetPropertyValue(nameof(Data), ref data, value);
    }

    [XafDisplayName("Irmãos")]
    [Association("RelatorioPessoal-Irmaos")]
    public XPCollection<Irmao> Irmaos => GetCollection<Irmao>(nameof(Irmaos));
}
