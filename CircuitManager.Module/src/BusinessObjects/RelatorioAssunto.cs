/*
 * Persistent report record for a year and a date, stored in table RelatorioAssuntos. It belongs to
 * a Circuito that is picked automatically when the record is created and limited to active ones
 * when chosen. It keeps two separate associated lists of Irmao objects, evaluators and brothers.
 */
namespace CircuitManager.Module.BusinessObjects;

[DefaultClassOptions]
[ImageName("AllowUsersToEditRanges")]
[NavigationItem("Tabelas")]
[XafDisplayName("Relatório de Assuntos")]
[DefaultProperty("Descricao")]
[Persistent("RelatorioAssuntos")]
[CircuitoScope("Circuito.Ativo")]
public class RelatorioAssunto(Session session) : BaseObject(session)
{
    private DateTime data;
    private int ano;
    private Circuito circuito;

    /// <summary>
    /// Runs only for newly created objects, not for loaded ones. It preselects a Circuito with
    /// Ativo = true; if none exists, the field stays null and RuleRequiredField blocks saving.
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

    public DateTime Data
    {
        get => data;
        set => SetPropertyValue(nameof(Data), ref data, value);
    }
    
    /// <summary>
    /// Distinct association names let one Irmao appear in Avaliadores and Irmaos independently;
    /// GetCollection loads each list on first access.
    /// </summary>
    [Association("RelatorioAssunto-Avaliadores")]
    public XPCollection<Irmao> Avaliadores => GetCollection<Irmao>(nameof(Avaliadores));
    
    [XafDisplayName("Irmãos")]
    [Association("RelatorioAssunto-Irmaos")]
    public XPCollection<Irmao> Irmaos => GetCollection<Irmao>(nameof(Irmaos));
}
