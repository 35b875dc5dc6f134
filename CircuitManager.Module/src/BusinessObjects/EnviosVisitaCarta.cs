/*
 * Child row that adds one extra letter to a sending profile and joins it to the parent through the
 * EnviosVisita-Cartas association.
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
[ImageName("BO_Document")]
[DefaultProperty(nameof(Carta))]
[Persistent("EnviosVisitaCartas")]
public class EnviosVisitaCarta : BaseObject
{
    EnviosVisita enviosVisita;
    Carta carta;

    public EnviosVisitaCarta(Session session) : base(session) {
    }

    [Association("EnviosVisita-Cartas")]
    public EnviosVisita EnviosVisita {
        get => enviosVisita;
        set => SetPropertyValue(nameof(EnviosVisita), ref enviosVisita, value);
    }

    /// <summary>
    /// Only letters whose DataTypeName is the Visita type are offered, the same filter the parent
    /// profile uses for its email template.
    /// </summary>
    [XafDisplayName("Carta"), DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Visita'")]
    public Carta Carta {
        get => carta;
        set => SetPropertyValue(nameof(Carta), ref carta, value);
    }
}
