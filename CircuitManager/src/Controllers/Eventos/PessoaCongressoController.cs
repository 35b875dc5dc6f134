/*
 * Sets up availability shifts for a congress person when their assistant acceptance is switched
 * on. OnActivated subscribes to the object space's ObjectChanged event and OnDeactivated
 * unsubscribes. When AssistenteAceito becomes true and the person has no shifts yet, the handler
 * creates one available shift per combination of congress day and event shift, then commits.
 */
using CircuitManager.Forms;
using CircuitManager.Helpers;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
using DevExpress.ExpressApp;
using System;
using System.Windows.Forms;

namespace CircuitManager.Controllers.Eventos
{
    public class PessoaCongressoController : ObjectViewController<ObjectView, CongressoPessoa>
    {
        protected override void OnActivated()
        {
            base.OnActivated();
            View.ObjectSpace.ObjectChanged += ObjectSpace_ObjectChanged;
        }

        /// <summary>
        /// Fires for any change in the object space, but always inspects the view's current object
        /// rather than the changed one. It proceeds only when the changed property is
        /// AssistenteAceito, its value is now true and no shifts exist, so accepting a second time
        /// adds no duplicate set.
        /// </summary>
        private void ObjectSpace_ObjectChanged(object? sender, ObjectChangedEventArgs e)
        {
            var pessoa = View.CurrentObject as CongressoPessoa;
            if (pessoa == null) return;

            if (e.PropertyName == nameof(CongressoPessoa.AssistenteAceito) && pessoa.AssistenteAceito)
            {
                if (pessoa.Turnos == null || pessoa.Turnos.Count == 0)
                {
                    CriarTurnos(pessoa);
                }
            }
        }

        private void CriarTurnos(CongressoPessoa pessoa)
        {
            // The nested loops build the cross product of the two enums. For example, 3 days and 2
            // shifts give 6 new records, each linked to the person and marked available.
            foreach (CongressoDia dia in Enum.GetValues(typeof(CongressoDia)))
            {
                foreach (EventoTurno turno in Enum.GetValues(typeof(EventoTurno)))
                {
                    var novo = new PessoaCongressoTurno(pessoa.Session)
                    {
                        Pessoa = pessoa,
                        Dia = dia,
                        Turno = turno,
                        Disponivel = true
                    };
                    pessoa.Turnos.Add(novo);
                }
            }

            // CommitChanges saves every pending change in the view's object space, not only the
            // new shifts.
            View.ObjectSpace.CommitChanges();
        }

        protected override void OnDeactivated()
        {
            // Mirrors the subscription in OnActivated, so a deactivated controller stops reacting
            // to changes in this object space.
            View.ObjectSpace.ObjectChanged -= ObjectSpace_ObjectChanged;
            base.OnDeactivated();
        }
    }
}
