using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.XtraGrid.Views.Grid;
using CircuitManager.Module.BusinessObjects;

namespace CircuitManager.Module.Controllers
{
    /// <summary>Action para matricular múltiplas pessoas numa turma de uma só vez.
    /// Mostra uma ListView de Irmaos elegíveis com seleção múltipla.</summary>
    public abstract class MatriculaAlunosController : ViewController<DevExpress.ExpressApp.ListView>
    {
        private readonly PopupWindowShowAction matricular;
        private PropertyCollectionSource lista;

        /// <summary>
        /// tipoAluno is the student type whose lists show the action, and id is the action id,
        /// which must be unique for each subclass.
        /// </summary>
        protected MatriculaAlunosController(Type tipoAluno, string id)
        {
            TargetObjectType = tipoAluno;

            matricular = new PopupWindowShowAction(this, id, DevExpress.Persistent.Base.PredefinedCategory.View)
            {
                Caption = "Matricular",
                ImageName = "NewCustomer",
                ToolTip = "Marque as pessoas que serão matriculadas nesta turma, todas de uma vez.",
            };
            matricular.CustomizePopupWindowParams += Matricular_CustomizePopupWindowParams;
            matricular.Execute += Matricular_Execute;
        }

        /// <summary>O objeto dono da coleção (a turma), ou null se a lista não for por turma.</summary>
        protected object Mestre
            => (View.CollectionSource as PropertyCollectionSource)?.MasterObject;

        /// <summary>Quem ainda pode ser matriculado nesta turma.</summary>
        protected abstract CriteriaOperator Elegiveis();

        /// <summary>Cria o aluno de cada pessoa escolhida e devolve quantos foram criados.</summary>
        protected abstract int Matricular(IReadOnlyList<Irmao> pessoas);

        protected override void OnActivated()
        {
            base.OnActivated();
            lista = View.CollectionSource as PropertyCollectionSource;
            if (lista != null)
            {
                lista.MasterObjectChanged += Lista_MasterObjectChanged;
            }
            AtualizarBotao();
        }

        protected override void OnDeactivated()
        {
            if (lista != null)
            {
                lista.MasterObjectChanged -= Lista_MasterObjectChanged;
            }
            lista = null;
            base.OnDeactivated();
        }

        private void Lista_MasterObjectChanged(object sender, System.EventArgs e) => AtualizarBotao();

        /// <summary>Matricular só faz sentido dentro de uma turma: sem ela, não há a quem associar.</summary>
        private void AtualizarBotao() => matricular.Active["Turma"] = Mestre != null;

        /// <summary>"Fora do conjunto <paramref name="pessoas"/>", pelo <c>Oid</c>.</summary>
        protected static CriteriaOperator ForaDe(IEnumerable<Irmao> pessoas)
        {
            // Null entries are skipped. An empty set returns a null criteria, which means no
            // restriction rather than excluding everyone.
            var ids = pessoas.Where(p => p != null).Select(p => p.Oid).ToList();
            return ids.Count == 0 ? null : new NotOperator(new InOperator("Oid", ids));
        }

        /// <summary>"Aluno deste tipo não está noutra turma da <paramref name="escola"/>".
        /// <paramref name="condicao"/> são critérios EXTRA de pertença do aluno.</summary>
        protected static CriteriaOperator ForaDeOutraTurma<TAluno>(
            Guid? escola, string condicao = null, params object[] parametros)
        {
            if (escola == null)
            {
                return null;   // sem escola ainda, não há conflito possível: não filtra nada
            }

            // Inside the join, ^.[Oid] refers to the outer Irmao. The join therefore matches a
            // student record of that person in any class of the same school.
            var base1 = CriteriaOperator.Parse("[Aluno] = ^.[Oid] And [Turma.Escola.Oid] = ?", escola.Value);
            var correspondencia = condicao == null ? base1 : CriteriaOperator.And(base1, CriteriaOperator.Parse(condicao, parametros));
            return new NotOperator(new JoinOperand(typeof(TAluno).FullName, correspondencia));
        }

        private void Matricular_CustomizePopupWindowParams(object sender, CustomizePopupWindowParamsEventArgs e)
        {
            // The picker uses its own object space, so the people chosen there are re-fetched into
            // this view's space before use.
            var os = Application.CreateObjectSpace(typeof(Irmao));
            var id = Application.FindLookupListViewId(typeof(Irmao));
            var cs = Application.CreateCollectionSource(os, typeof(Irmao), id);
            cs.Criteria["Matricula"] = Elegiveis();
            var lista = Application.CreateListView(id, cs, isRoot: true);
            lista.Caption = "Matricular";

            lista.ControlsCreated += (_, _) =>
            {
                if (lista.Editor is GridListEditor edit && edit.GridView != null)
                {
                    edit.GridView.OptionsSelection.MultiSelect = true;
                    edit.GridView.OptionsSelection.MultiSelectMode = GridMultiSelectMode.RowSelect;
                }
            };

            e.View = lista;
            // Accepting the dialog saves nothing. The new students stay pending until the class
            // itself is saved, as the success message says.
            e.DialogController.SaveOnAccept = false;
        }

        private void Matricular_Execute(object sender, PopupWindowShowActionExecuteEventArgs e)
        {
            // GetObject brings each selected person into the current object space, so the new
            // students can reference them.
            var pessoas = e.PopupWindowViewSelectedObjects.Cast<Irmao>().Select(p => ObjectSpace.GetObject(p)).ToList();

            var n = Matricular(pessoas);
            // No message appears when no student was created, for example with an empty selection.
            if (n > 0)
                Application.ShowViewStrategy.ShowMessage($"{n} aluno(s) matriculado(s). Salve a turma para gravar.",
                                                          InformationType.Success, 5000, InformationPosition.Top);
        }

        /// <summary>Uma vaga em branco da fila, se houver; senão, o resultado de <paramref name="criar"/>.</summary>
        protected static T Vaga<T>(Queue<T> vagasEmBranco, Func<T> criar)
            => vagasEmBranco.Count > 0 ? vagasEmBranco.Dequeue() : criar();
    }
}
