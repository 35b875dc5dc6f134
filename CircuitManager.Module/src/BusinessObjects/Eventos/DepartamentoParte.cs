/*
 * Models departments and their per-Parte staffing. Departamento is marked CircuitoGlobal. When a
 * new Departamento is created, it builds one DepartamentoParte child for each Parte of the circuit
 * whose id is in AppInformation.CircuitoId. Each child holds the coordinator and helpers for that
 * single Parte. The coordinator and helper lookups use @This.Parte, so they only offer people
 * whose congregation belongs to the same Parte. Children are aggregated, so they are saved and
 * deleted with their department.
 */
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using System.ComponentModel;
using System.Linq;

namespace CircuitManager.Module.BusinessObjects.Eventos {

    /// <summary>
    /// One department's staffing inside one Parte. CircuitoScope receives the path
    /// Parte.Circuito.Ativo, which leads from this row through its Parte to the circuit's active
    /// flag.
    /// </summary>
    [DefaultClassOptions]
    [ImageName("ModelEditor_Action_Modules")]
    [NavigationItem("Sistema")]
    [XafDisplayName("Parte dos Departamentos")]
    [DefaultProperty(nameof(Departamento))]
    [Persistent("DepartamentoPartes")]
    [CircuitoScope("Parte.Circuito." + nameof(Circuito.Ativo))]
    public class DepartamentoParte : BaseObject {

        public DepartamentoParte(Session session)
            : base(session) {
        }

        [Association("Departamento-Partes")]
        public Departamento Departamento {
            get => departamento;
            set => SetPropertyValue(nameof(Departamento), ref departamento, value);
        }

        public Parte Parte {
            get => parte;
            set => SetPropertyValue(nameof(Parte), ref parte, value);
        }

        [XafDisplayName("Superintendente do Departamento")]
        [DataSourceCriteria($"{nameof(Irma)} = False And {nameof(Irma.Anciao)} = True" +
            $" And {nameof(Irma.Congregacao)}.{nameof(Irma.Congregacao.Circuito)}.{nameof(Circuito.Ativo)} = True" +
            $" And {nameof(Irma.Congregacao)}.{nameof(Parte)}.Oid = '@This.{nameof(Parte)}.Oid'")]
        public Irmao Coordenador {
            get => coordenador;
            set => SetPropertyValue(nameof(Coordenador), ref coordenador, value);
        }

        /// <summary>
        /// Because the collection is aggregated, helper rows are edited inside this object and
        /// deleted with it. The association name must match the one on
        /// DepartamentoParteAjudantePermanente.Departamento.
        /// </summary>
        [XafDisplayName("Assistentes do Departamento")]
        [Aggregated, Association("DepartamentoParte-AjudantePermanente")]
        public XPCollection<DepartamentoParteAjudantePermanente> Ajudantes {
            get => GetCollection<DepartamentoParteAjudantePermanente>(nameof(Ajudantes));
        }

        private Parte parte;
        private Departamento departamento;
        private Irmao coordenador;
    }

    /// <summary>
    /// A department record marked CircuitoGlobal. Its Partes collection holds one DepartamentoParte
    /// for each Parte it was created with.
    /// </summary>
    [DefaultClassOptions]
    [ImageName("BO_Position")]
    [NavigationItem("Sistema")]
    [XafDisplayName("Departamentos")]
    [DefaultProperty(nameof(Descricao))]
    [Persistent("Departamentos")]
    [CircuitoGlobal]
    public class Departamento : BaseObject, INoSort {

        public Departamento(Session session)
            : base(session) {
        }

        /// <summary>
        /// XPO runs AfterConstruction only for newly created objects, not for ones loaded from the
        /// database. Partes is therefore seeded once. Parte rows added later are not attached to
        /// existing departments.
        /// </summary>
        public override void AfterConstruction() {
            base.AfterConstruction();

            // Session.Query builds a LINQ to XPO query that runs when the foreach enumerates it.
            // If the current circuit has no Parte, no children are created. The local variable
            // Partes shadows the collection property, which is why the property is reached through
            // this.Partes.
            var Partes = Session.Query<Parte>().Where(w => w.Circuito.Oid == AppInformation.CircuitoId);

            foreach (var parte in Partes) {
                var DepartamentoParte = new DepartamentoParte(Session) { 
                    Parte = parte
                };

                // Adding to the aggregated association also sets the child's Departamento
                // back-reference, so the Departamento setter is not called directly.
                this.Partes.Add(DepartamentoParte);
            }

        }

        [RuleRequiredField]
        [XafDisplayName("Descrição")]
        [Size(100)]
        public string Descricao {
            get => descricao;
            set => SetPropertyValue(nameof(Descricao), ref descricao, value);
        }

        public bool Assembleia {
            get => assembleia;
            set => SetPropertyValue(nameof(Assembleia), ref assembleia, value);
        }

        public bool Congresso {
            get => congresso;
            set => SetPropertyValue(nameof(Congresso), ref congresso, value);
        }

        /// <summary>
        /// The tooltip marks this flag as putting the department under the assistant overseer's
        /// responsibility. This class only stores the flag.
        /// </summary>
        [XafDisplayName("Responsabilidade")]
        [ToolTip("Marque para indicar que o departamento está sob a responsabilidade do Sup. Ajudante")]
        public bool SupAjudante {
            get => supAjudante;
            set => SetPropertyValue(nameof(SupAjudante), ref supAjudante, value);
        }

        public int Ordem {
            get => ordem;
            set => SetPropertyValue(nameof(Ordem), ref ordem, value);
        }

        /// <summary>
        /// Hidden from the UI. Uses the same elder and active-circuit filter as
        /// DepartamentoParte.Coordenador, but without the Parte restriction.
        /// </summary>
        [Browsable(false)]
        [XafDisplayName("Superintendente do Departamento")]
        [DataSourceCriteria($"{nameof(Irma)} = False And {nameof(Irma.Anciao)} = True" +
            $" And {nameof(Irma.Congregacao)}.{nameof(Irma.Congregacao.Circuito)}.{nameof(Circuito.Ativo)} = True")]
        public Irmao Coordenador {
            get => coordenador;
            set => SetPropertyValue(nameof(Coordenador), ref coordenador, value);
        }

        [Browsable(false)]
        [XafDisplayName("Assistentes do Departamento")]
        [Association("Departamento-AjudantePermanente"), Aggregated]
        public XPCollection<DepartamentoAjudantePermanente> Ajudantes {
            get => GetCollection<DepartamentoAjudantePermanente>(nameof(Ajudantes));
        }

        /// <summary>
        /// This is the other end of DepartamentoParte.Departamento. Aggregated means the per-Parte
        /// rows are deleted with the department.
        /// </summary>
        [Association("Departamento-Partes"), Aggregated]
        public XPCollection<DepartamentoParte> Partes {
            get => GetCollection<DepartamentoParte>(nameof(Partes));
        }

        private bool supAjudante;
        private int ordem;
        private bool congresso;
        private bool assembleia;
        private string descricao;
        private Irmao coordenador;
    }
}
