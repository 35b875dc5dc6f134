/*
 * Persistent vehicle record holding the model, plate, last service date and mileage, tyre change
 * date, and its linked Abastecimento records. Model and plate are required, and ToString joins
 * them for display.
 */
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using System.ComponentModel;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Validation;
using CircuitManager.Module.Helpers;

namespace CircuitManager.Module.BusinessObjects;

[DefaultClassOptions]
[NavigationItem("Apoio"), ImageName("Travel_Car"), DefaultProperty("Placa")]
[XafDisplayName("Veículos")]
[Persistent("Veiculos")]
[CircuitoGlobal]
public class Veiculo : BaseObject
{
    DateTime dataTrocaPneus;
    int kilometragemRevisao;
    DateTime ultimaRevisao;
    string placa;
    string modelo;

    public Veiculo(Session session) : base(session) { }
    public override void AfterConstruction() { base.AfterConstruction(); }

    [RuleRequiredField]
    [Size(100)]
    public string Modelo { get => modelo; set => SetPropertyValue(nameof(Modelo), ref modelo, value); }

    /// <summary>
    /// Size(7) caps the plate at seven characters; the only other rule is that it is not empty.
    /// </summary>
    [RuleRequiredField]
    [Size(7)]
    public string Placa { get => placa; set => SetPropertyValue(nameof(Placa), ref placa, value); }

    /// <summary>
    /// DateTime is not nullable, so a date never entered stays at DateTime.MinValue rather than
    /// null.
    /// </summary>
    [XafDisplayName("Últ. Revisão")]
    public DateTime UltimaRevisao { get => ultimaRevisao; set => SetPropertyValue(nameof(UltimaRevisao), ref ultimaRevisao, value); }

    [XafDisplayName("Km Últ. Revisão")]
    public int KilometragemRevisao { get => kilometragemRevisao; set => SetPropertyValue(nameof(KilometragemRevisao), ref kilometragemRevisao, value); }

    [XafDisplayName("Data troca de pneus")]
    public DateTime DataTrocaPneus { get => dataTrocaPneus; set => SetPropertyValue(nameof(DataTrocaPneus), ref dataTrocaPneus, value); }

    /// <summary>
    /// Not aggregated, so these records are not deleted together with the vehicle.
    /// </summary>
    [Association("Veiculo-Abastecimentos")]
    public XPCollection<Abastecimento> Abastecimentos => GetCollection<Abastecimento>();

    /// <summary>
    /// Gives "Modelo, Placa", for example model X with plate Y gives "X, Y". A null part becomes an
    /// empty string in the concatenation.
    /// </summary>
    public override string ToString() => Modelo + ", " + Placa;
}
