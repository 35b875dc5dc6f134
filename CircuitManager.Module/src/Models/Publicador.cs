/*
 * Data shapes for export and for publisher records. The assembly, school and annual meeting
 * exports all share AssembleiaProgramaExportModel as their program row. Publicador holds flags
 * grouped by numbered category, hour totals that read as zero for non-pioneers, derived study
 * flags, monthly reports, two cards and family links. FamiliarPublicador offers a fixed list of
 * relation labels. Relatorio is one month's report, Etiqueta groups publishers under a total, and
 * TreeCartao carries a display name, ids and an untyped payload.
 */
namespace CircuitManager.Module.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using DevExpress.Xpo;
    using CircuitManager.Module.Cartoes;
    using DevExpress.Persistent.Base;

    /// <summary>
    /// Assembly export with theme, start and end years, pre-assembly theme, text, representative
    /// flag and program rows.
    /// </summary>
    public class AssembleiaExportModel
    {
        public string Tema { get; set; }
        public int AnoInicial { get; set; }
        public int AnoFinal { get; set; }
        public string TemaPreAssembleia { get; set; }
        public string Texto { get; set; }
        public bool Representante { get; set; }
        public List<AssembleiaProgramaExportModel> Programas { get; set; } = new List<AssembleiaProgramaExportModel>();
    }

    /// <summary>
    /// One program row: Inicio is kept as text, Duracao as an integer, and a null EstiloId means no
    /// style.
    /// </summary>
    public class AssembleiaProgramaExportModel
    {
        public int Numero { get; set; }
        public string Inicio { get; set; }
        public int Duracao { get; set; }
        public string Tema { get; set; }
        public string Participacao { get; set; }
        public bool Exibir { get; set; }
        public bool Destacar { get; set; }
        public bool ExibirDetalhes { get; set; }
        public bool ExibirHora { get; set; }
        public Guid? EstiloId { get; set; }
    }

    /// <summary>
    /// The numeric prefixes in the category names fix the group order when categories are sorted by
    /// name.
    /// </summary>
    public class Publicador
    {
        [Browsable(false)]
        public string DataNascimento { get; set; }

        [Browsable(false)]
        public string DataBatismo { get; set; }

        [Browsable(false)]
        public bool Revisado { get; set; }

        [Category("1 - Dados")]
        public bool Masculino { get; set; }

        [Category("1 - Dados")]
        [DisplayName("Com Potencial")]
        public bool Potencial { get; set; }

        [Browsable(false)]
        [Category("1 - Dados")]
        public bool Ungido { get; set; }

        [Category("2 - Privilégios")]
        [DisplayName("Ancião")]
        public bool Anciao { get; set; }

        [Category("2 - Privilégios")]
        public bool Servo { get; set; }

        [Category("2 - Privilégios")]
        [DisplayName("Pioneiro Regular")]
        public bool Pioneiro { get; set; }

        [Category("2 - Privilégios")]
        [DisplayName("Missionário")]
        public bool Missionario { get; set; }

        [Category("1 - Dados")]
        public bool Surdo { get; set; }

        [Category("2 - Privilégios")]
        [DisplayName("Pioneiro Especial")]
        public bool PioneiroEspecial { get; set; }

        [Category("3 - Formação")]
        [DisplayName("Formados na EBCC")]
        public bool FormadoEBCC { get; set; }

        [Category("3 - Formação")]
        [DisplayName("Formados na EER")]
        public bool FormadoEER { get; set; }

        [Category("4 - Atividades")]
        public bool Irregular { get; set; }

        [Category("1 - Dados")]
        [DisplayName("Removido")]
        public bool Desassociado { get; set; }

        [Category("1 - Dados")]
        [DisplayName("Novo Publicador")]
        public bool NovoPublicador { get; set; }

        [DisplayName("📄")]
        [Browsable(false)]
        public string Anotacoes { get; set; }

        [Category("1 - Dados")]
        [DisplayName("Novo Batizado")]
        public bool NovoBatizado { get; set; }

        /// <summary>
        /// Only Pioneiro, PioneiroEspecial or Missionario publishers report the stored total; for
        /// anyone else the getter returns 0, but the setter still keeps the value.
        /// </summary>
        [Category("5 - Horas (Período avaliado)")]
        [DisplayName("Total")]
        public double TotalHoras
        {
            set { totalHoras = value; }
            get { return (Pioneiro || PioneiroEspecial || Missionario) ? totalHoras : 0; }
        }

        /// <summary>
        /// Same rule as TotalHoras: a stored 12.5 reads as 12.5 for a pioneer and as 0 for a plain
        /// publisher.
        /// </summary>
        [Category("5 - Horas (Período avaliado)")]
        [DisplayName("Média")]
        public double MediaHoras
        {
            set { mediaHoras = value; }
            get { return (Pioneiro || PioneiroEspecial || Missionario) ? mediaHoras : 0; }
        }
        /// <summary>
        /// Backing values are kept even while the getters hide them, so turning on a pioneer flag
        /// brings them back.
        /// </summary>
        private double totalHoras;
        private double mediaHoras;

        [Category("4 - Atividades")]
        public bool Inativo { get; set; }

        [Category("4 - Atividades")]
        [DisplayName("Dirige Estudos")]
        public bool DirigeEstudo { get; set; }

        /// <summary>
        /// True only when DirigeEstudo is set and none of Pioneiro, PioneiroEspecial or Missionario
        /// is.
        /// </summary>
        [Browsable(false)]
        public bool DirigeEstudoPubAux
        {
            get
            {
                return DirigeEstudo && !this.Pioneiro && !this.PioneiroEspecial && !this.Missionario;
            }
        }

        /// <summary>
        /// True only for DirigeEstudo together with Pioneiro; special pioneers and missionaries are
        /// not counted here.
        /// </summary>
        [Browsable(false)]
        public bool DirigeEstudoRegular
        {
            get
            {
                return DirigeEstudo && this.Pioneiro;
            }
        }

        [DisplayName("Serviu como P. Auxiliar")]
        [Category("4 - Atividades")]
        public bool ServiuAuxiliar { get; set; }

        [Category("4 - Atividades")]
        [DisplayName("Publicador ativo")]
        public bool Ativo { get; set; }

        [Browsable(false)]
        public bool RemovidoSegundoCartao { get; set; }

        [Category("1 - Dados")]
        [DisplayName("Arquivado")]
        public bool Removido { get; set; }

        [Browsable(false)]
        public bool RecomendadoAnciao { get; set; }

        [Browsable(false)]
        public bool RecomendadoServo { get; set; }

        [Browsable(false)]
        public string Nome { get; set; } = string.Empty;

        /// <summary>
        /// Starts empty, so a new record has a list with no reports rather than null.
        /// </summary>
        [Browsable(false)]
        public IList<Relatorio> Relatorios { get; set; } = new List<Relatorio>();

        [Browsable(false)]
        public CartaoPublicador PrimeiroCartao { get; set; }

        [Browsable(false)]
        public CartaoPublicador SegundoCartao { get; set; }

        [Browsable(false)]
        public List<FamiliarPublicador> Familia { get; set; } = new List<FamiliarPublicador>();

    }

    public class FamiliarPublicador
    {
        public const string Conjuge = "Cônjuge";

        /// <summary>
        /// Conjuge is the first entry, and the constant can be compared with Relacao directly.
        /// </summary>
        public static readonly string[] Relacoes = { Conjuge, "Filho/Filha", "Enteado/Enteada", "Outro" };

        /// <summary>Vazio até o usuário selecionar a relação no combo.</summary>
        [DisplayName("Relação")]
        public string Relacao { get; set; }

        public string Pessoa { get; set; }
    }

    public class CartaoPublicador
    {
        [Browsable(false)]
        public int Ano { get; set; }

        [Browsable(false)]
        public bool Removido { get; set; }

        [Category("Atividades")]
        [Browsable(false)]
        public bool Editavel { get; set; }

        [Browsable(false)]
        public string FileName { get; set; }
    }

    public class Relatorio
    {
        public DateTime Mes { get; set; }

        public bool Participou { get; set; }

        public int Horas { get; set; }

        public int Estudos { get; set; }

        public string Observacoes { get; set; }

        public bool PioneiroAuxiliar { get; set; }

        /// <summary>
        /// Nullable, so a month can have no pioneer category at all.
        /// </summary>
        public TipoPioneiro? Categoria { get; set; }
    }

    /// <summary>
    /// Groups publishers under a description with a numeric total; the list starts empty.
    /// </summary>
    public class Etiqueta
    {
        public string Descricao { get; set; }

        public double Total { get; set; }

        public IList<Publicador> Publicadores { get; set; } = new List<Publicador>();
    }

    public class TreeCartao
    {
        [Browsable(false)]
        public string Id { get; set; }

        [Browsable(false)]
        public string IdParent { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Typed as object, so readers must cast it back to the stored type.
        /// </summary>
        [Browsable(false)]
        public object DataObject { get; set; }

        [Browsable(false)]
        public int ImageIndex { get; set; }
    }
}
