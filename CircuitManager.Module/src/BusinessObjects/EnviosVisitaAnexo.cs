/*
 * Child row that attaches one linked file to a sending profile. The parent reference is hidden in
 * the UI because these rows are managed from the parent's Anexos list.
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
[ImageName("Attach")]
[DefaultProperty(nameof(Arquivo))]
[Persistent("EnviosVisitaAnexos")]
public class EnviosVisitaAnexo : BaseObject
{
    EnviosVisita enviosVisita;
    FileSystemLinkObject arquivo;

    public EnviosVisitaAnexo(Session session) : base(session) {
    }

    [Browsable(false), Association("EnviosVisita-Anexos")]
    public EnviosVisita EnviosVisita {
        get => enviosVisita;
        set => SetPropertyValue(nameof(EnviosVisita), ref enviosVisita, value);
    }

    /// <summary>
    /// The link object is shown as a single value rather than expanded into its own fields.
    /// </summary>
    [XafDisplayName("Arquivo"), ExpandObjectMembers(ExpandObjectMembers.Never)]
    public FileSystemLinkObject Arquivo {
        get => arquivo;
        set => SetPropertyValue(nameof(Arquivo), ref arquivo, value);
    }
}
