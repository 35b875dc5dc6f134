/*
 * Adds a "Gerar Itinerário" action to the detail view of a saved Serie whose Circuito is set and
 * active. The action fills the series with weekly Visita records from Inicio to Fim. For each
 * weekly date that has no visit yet, the new visit takes its type from the first upcoming circuit
 * event within that seven-day window, or else from the TipoVisita in Configuracao. All new visits
 * are committed together. An exception rolls back the object space and shows the error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Xpo;
using CircuitManager.Module.BusinessObjects;

namespace CircuitManager.Module.Controllers
{
    public class ItinerarioViewController : ViewController
    {
        private SimpleAction itinerarioAction;
        private System.ComponentModel.IContainer components;

        public ItinerarioViewController()
        {
            InitializeComponent();

            TargetObjectType = typeof(Serie);
            TargetViewType = ViewType.DetailView;
            itinerarioAction = new SimpleAction(this, "ClearTaskAction", DevExpress.Persistent.Base.PredefinedCategory.Tools);
            itinerarioAction.Caption = "Gerar Itinerário";
            itinerarioAction.ImageName = "ProductSpecificationsSummary";
            itinerarioAction.TargetObjectsCriteria = "not IsNewObject(This) And not Circuito is null And Circuito.Ativo = True";            
            itinerarioAction.SelectionDependencyType = SelectionDependencyType.RequireSingleObject;

            itinerarioAction.Execute += GerarItinerario_Execute;
        }
        private void GerarItinerario_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            Serie ss = e.CurrentObject as Serie;

            // Only events dated after today count. Where is lazy, so the filter is evaluated again
            // in each Any and FirstOrDefault call below.
            IEnumerable<Evento> eventos = ss.Circuito.Eventos.Where(w => w.Data > DateTime.Now.Date);

            // If no Configuracao exists, config is null. Reaching the fallback branch then raises
            // an exception, which the catch turns into a rollback and an error message.
            Configuracao config = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();

            try
            {
                // Dates step by 7 days from Inicio. For example, Inicio on day 1 and Fim on day 20
                // give dates 1, 8 and 15, and day 22 ends the loop.
                for (DateTime data = ss.Inicio; data <= ss.Fim; data = data.AddDays(7))
                {
                    // An existing visit counts only if its DateTime equals this date exactly, time
                    // included. Rerunning the action therefore skips dates it already generated.
                    if (!ss.Visitas.Any(v => v.Data == data))
                    {
                        // The window includes both ends, so an event exactly 7 days after this
                        // date matches both this week and the next.
                        if (eventos.Any(k => k.Data >= data && k.Data <= data.AddDays(7)))
                        {
                            var evento = eventos.FirstOrDefault(l => l.Data >= data && l.Data <= data.AddDays(7));
                            Visita vist = ObjectSpace.CreateObject<Visita>();
                            vist.Data = data;
                            vist.Serie = ss;
                            vist.Tipo = evento.TipoEvento;
                            ss.Visitas.Add(vist);
                        }
                        else
                        {
                            Visita vist1 = ObjectSpace.CreateObject<Visita>();
                            vist1.Data = data;
                            vist1.Serie = ss;
                            vist1.Tipo = config.TipoVisita;
                            ss.Visitas.Add(vist1);
                        }
                    }
                }
                // The commit happens once, after the loop. Either every new visit is saved, or the
                // catch discards all of them with Rollback.
                ObjectSpace.CommitChanges();
                Application.ShowViewStrategy.ShowMessage("Itinerário gerado com sucesso!", InformationType.Success, 10000, InformationPosition.Top);
            }
            catch (Exception ex)
            {
                Application.ShowViewStrategy.ShowMessage(ex.Message, InformationType.Error, 6000, InformationPosition.Top);
                ObjectSpace.Rollback();
            }
        }

        protected override void OnActivated()
        {
            base.OnActivated();
        }
        protected override void OnViewControlsCreated()
        {
            base.OnViewControlsCreated();
        }
        protected override void OnDeactivated()
        {
            base.OnDeactivated();
        }

        #region Context Menu
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
