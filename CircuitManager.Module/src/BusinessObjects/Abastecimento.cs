/*
 * Records one fuel fill-up for a Veiculo and derives trip figures from the stored odometer
 * readings. The distance is the current reading minus the previous one, and that distance is split
 * into personal kilometres and the rest, labelled Betel. Consumption and price per litre come from
 * that distance, the litres and the amount paid. The Betel share of the cost is pro-rated by
 * distance. Several derived values carry a PersistentAlias so XPO can filter and sort on them, and
 * each alias must stay in step with its C# getter.
 */
using System;
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.DC;

namespace CircuitManager.Module.BusinessObjects {
    [DefaultProperty("Descricao"), ImageName("Travel_Car"), NavigationItem("Pessoal")]
    [XafDisplayName("Abastecimentos")]
    [Persistent("Abastecimentos")]
    public class Abastecimento : BaseObject {
        /// <summary>
        /// Subtracted from the trip distance to give KilometragemBetel and the share of ValorBetel.
        /// </summary>
        private int kilometragemPessoal;
        private int ultimaKilometragem;
        private string local;
        private decimal valorPago;
        private int litros;
        private int kilometragemAtual;
        private DateTime data;
        private Veiculo veiculo;
        [XafDisplayName("Últ. quilometragem")]
        public int UltimaKilometragem
        {
            get { return ultimaKilometragem; }
            set { SetPropertyValue(nameof(UltimaKilometragem), ref ultimaKilometragem, value); }
        }
        [XafDisplayName("Quil. Atual")]
        public int KilometragemAtual
        {
            get { return kilometragemAtual; }
            set { SetPropertyValue(nameof(KilometragemAtual), ref kilometragemAtual, value); }
        }
        [XafDisplayName("Quil. Pessoal")]
        public int KilometragemPessoal
        {
            get { return kilometragemPessoal; }
            set { SetPropertyValue(nameof(KilometragemPessoal), ref kilometragemPessoal, value); }
        }
        public int Litros
        {
            get { return litros; }
            set { SetPropertyValue(nameof(Litros), ref litros, value); }
        }
        public decimal ValorPago
        {
            get { return valorPago; }
            set { SetPropertyValue(nameof(ValorPago), ref valorPago, value); }
        }
        [Browsable(false)]
        [Size(100)]
        public string Local
        {
            get { return local; }
            set { SetPropertyValue(nameof(Local), ref local, value); }
        }
        /// <summary>
        /// The value is negative when the current reading is below the previous one. For example,
        /// 12500 - 12000 = 500.
        /// </summary>
        [PersistentAlias("KilometragemAtual - UltimaKilometragem")]
        [XafDisplayName("Distância")]
        public int Distancia
        {
            get { return KilometragemAtual - UltimaKilometragem; }
        }
        [XafDisplayName("Quil. Betel")]
        [PersistentAlias("KilometragemAtual - UltimaKilometragem - KilometragemPessoal")]
        public int KilometragemBetel => (KilometragemAtual - UltimaKilometragem) - KilometragemPessoal;
        [XafDisplayName("Km por Litro")]
        public double KmPorLitro => Litros <= 0 ? 0 : (KilometragemAtual - UltimaKilometragem)/(double)Litros;
        [XafDisplayName("Preço por Litro")]
        public decimal PrecoLitro => Litros <= 0 ? 0 : ValorPago/Litros;
        /// <summary>
        /// The alias lets XPO compute the shared cost in queries and sorting; it must stay in step
        /// with the getter.
        /// </summary>
        [PersistentAlias("Iif(KilometragemAtual - UltimaKilometragem <= 0, 0m, ValorPago * (KilometragemAtual - UltimaKilometragem - KilometragemPessoal) / (KilometragemAtual - UltimaKilometragem))")]
        [XafDisplayName("Valor Betel")]
        public decimal ValorBetel
        {
            get
            {
                var kmBetel = (KilometragemAtual - UltimaKilometragem) - KilometragemPessoal;
                var dist = KilometragemAtual - UltimaKilometragem;
                // Pro-rates the amount paid by the Betel share of the distance: 250 * 380 / 500 =
                // 190. A distance of zero or less returns 0, matching the Iif in the alias.
                // Multiplying before dividing keeps decimal precision.
                return dist <= 0 ? 0 : ValorPago*kmBetel / dist;
            }
        }
        public Abastecimento(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
        [Association("Veiculo-Abastecimentos")]
        [RuleRequiredField]
        public Veiculo Veiculo
        {
            get { return veiculo; }
            set { SetPropertyValue(nameof(Veiculo), ref veiculo, value); }
        }
        [RuleRequiredField]
        public DateTime Data
        {
            get { return data; }
            set { SetPropertyValue(nameof(Data), ref data, value); }
        }
        public override string ToString() {
            // Uses the current culture's long date pattern.
            return $"{Data:D}";
        }
    }
}
