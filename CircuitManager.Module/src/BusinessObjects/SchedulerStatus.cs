/*
 * Editable scheduler status with a required description and color, stored in table EventStatus and
 * linked to a Configuracao. Being an XPLiteObject, it has no optimistic-locking or
 * deferred-deletion columns and uses its own auto-incremented integer key.
 */
namespace CircuitManager.Module.BusinessObjects;

[ImageName("Actions_Flag")]
[DefaultProperty(nameof(Descricao))]
[Persistent("EventStatus")]
[CircuitoGlobal]
public class SchedulerStatus(Session session) : XPLiteObject(session), IEditorInLoco, INoSort, INoFilter, INoHeader, IHideToolBar
{
    private Configuracao configuracao;
    private Color cor;
    private string descricao;

    [Key(AutoGenerate = true)]
    [Browsable(false)]
    public int Oid { get; set; }

    [Association("Configuracao-SchedulerStatus")]
    public Configuracao Configuracao
    {
        get => configuracao;
        set => SetPropertyValue(nameof(Configuracao), ref configuracao, value);
    }

    [Required]
    [XafDisplayName("Descrição")]
    [Size(100)]
    public string Descricao
    {
        get => descricao;
        set => SetPropertyValue(nameof(Descricao), ref descricao, value);
    }

    [Required]
    [ValueConverter(typeof(ColorValueConverter))]
    public Color Cor
    {
        get => cor;
        set => SetPropertyValue(nameof(Cor), ref cor, value);
    }

    /// <summary>
    /// Returns null until Descricao is set.
    /// </summary>
    public override string ToString()
    {
        return Descricao;
    }
}
