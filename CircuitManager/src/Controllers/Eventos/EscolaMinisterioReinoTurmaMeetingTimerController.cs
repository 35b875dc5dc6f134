/*
 * Detail-view controller for EscolaMinisterioReinoTurma that adds one Meeting Timer action. The
 * action commits pending edits and requires at least one assignment with a MeetingTimerPrograma.
 * It then calls MeetingTimerManager.ProgramaToMeet for the class and shows either a success notice
 * or the exception's message.
 */
using System;
using System.Linq;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Templates;
using CircuitManager.Helpers;
using CircuitManager.Module.BusinessObjects.Escolas.EMR;

namespace CircuitManager.Controllers.Eventos
{
    /// <summary>
    /// Ação da turma da Escola do Ministério do Reino para criar os arquivos iniciais
    /// necessários para a integração com o Meeting Timer, a partir do programa já
    /// existente da turma.
    /// </summary>
    public class EscolaMinisterioReinoTurmaMeetingTimerController : ObjectViewController<DevExpress.ExpressApp.DetailView, EscolaMinisterioReinoTurma>
    {
        public EscolaMinisterioReinoTurmaMeetingTimerController()
        {
            var action = new SimpleAction(this, "meetingTimerEscolaMinisterioReinoTurmaAction", DevExpress.Persistent.Base.PredefinedCategory.ObjectsCreation)
            {
                Caption = "Meeting Timer",
                ImageName = "meetingtimercolor",
                ToolTip = "Gera os arquivos do Meeting Timer com o programa desta turma.",
                SelectionDependencyType = SelectionDependencyType.RequireSingleObject,
                TargetObjectsCriteria = "not IsNewObject(This)",
                PaintStyle = ActionItemPaintStyle.CaptionAndImage
            };

            action.Execute += MeetingTimerAction_Execute;
        }

        private void MeetingTimerAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            var turma = ViewCurrentObject;
            // Pending edits are committed first. A failing commit throws here, outside the try
            // block below, so its exception is not turned into a message by this handler.
            if (ObjectSpace.IsModified)
            {
                ObjectSpace.CommitChanges();
            }

            // Only MeetingTimerPrograma is checked, not Programa. A class with no assignments, or
            // with all of them null there, gets the 10-second warning and nothing is generated.
            if (!turma.Designacoes.Any(d => d.MeetingTimerPrograma != null))
            {
                Application.ShowViewStrategy.ShowMessage(
                    "A turma não tem partes do programa. Cadastre o programa da escola e use \"Atualizar Partes\" nas designações.",
                    InformationType.Warning,
                    10000,
                    InformationPosition.Bottom);
                return;
            }

            // Any exception from ProgramaToMeet is caught and its text shown for 10 seconds, twice
            // as long as the success message.
            try
            {
                MeetingTimerManager.ProgramaToMeet(turma);
                Application.ShowViewStrategy.ShowMessage(
                    "Arquivos do Meeting Timer gerados com sucesso!",
                    InformationType.Success,
                    5000,
                    InformationPosition.Bottom);
            }
            catch (Exception ex)
            {
                Application.ShowViewStrategy.ShowMessage(
                    ex.Message,
                    InformationType.Error,
                    10000,
                    InformationPosition.Bottom);
            }
        }
    }
}
