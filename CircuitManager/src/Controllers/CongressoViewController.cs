/*
 * Adds an image-only import action to detail views of saved Congresso objects. The action opens a
 * HubForm dialog, and each object the form raises through OnObjectUpdate is routed by its runtime
 * type to one of four handlers that merge it into the current Congresso through the view's
 * ObjectSpace. Each handler finds existing records by import GUID or other keys, creates what is
 * missing, commits once at the end and shows a success message. An exception inside a handler
 * rolls back the ObjectSpace and shows the error text in a maximized QuickInfoForm. GUIDs, dates
 * and numbers are read with Parse, so malformed input throws and ends in that error path.
 */
using CircuitManager.Forms;
using CircuitManager.Models.Imports;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Model.DomainLogics;
using DevExpress.ExpressApp.Model.NodeGenerators;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Templates;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.SystemModule;

namespace CircuitManager.Controllers
{
    public class CongressoViewController : ViewController
    {
        private SimpleAction wizardAction;
        public CongressoViewController()
        {
            TargetObjectType = typeof(Congresso);
            TargetViewType = ViewType.DetailView;
            wizardAction = new SimpleAction(this, "wizardCongressoAction", PredefinedCategory.ObjectsCreation);
            wizardAction.Caption = "Importar Dados do Congresso";
            wizardAction.ImageName = "ManageQueries";
            wizardAction.PaintStyle = ActionItemPaintStyle.Image;
            // The action is disabled while the Congresso is still unsaved, so imports attach only
            // to a Congresso that already exists.
            wizardAction.TargetObjectsCriteria = "not IsNewObject(This)";
            wizardAction.Execute += WizardAction_Execute;
        }

        private void WizardAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            try
            {
                var hubForm = new HubForm(true, false, true, false);
                // Subscribe before ShowDialog, because the modal call blocks until the user closes
                // the form.
                hubForm.OnObjectUpdate += HandleObjectUpdate;
                hubForm.ShowDialog();
            }
            catch (Exception ex)
            {
                var form = new QuickInfoForm();
                form.Text = "Erro ao carregar os dados";
                // Shows the message, the source and the inner message. The last part is empty when
                // there is no inner exception.
                form.Value = $"{ex.Message}\r\n{ex.Source}\r\n{ex.InnerException?.Message}";
                form.WindowState = FormWindowState.Maximized;
                form.ShowDialog();
            }
        }

        void HandleObjectUpdate(object objectUpdate)
        {
            try
            {
                // Updates that arrive while the view holds no Congresso are dropped without any
                // message.
                var congresso = View.CurrentObject as Congresso;
                if (congresso == null)
                {
                    return;
                }

                // Payloads of any other type fall through every branch and are ignored.
                if (objectUpdate is Convention convention)
                {
                    HandleConventionUpdate(congresso, convention);
                }
                else if (objectUpdate is IEnumerable<ConventionResponsibility> conventionResponsibilities)
                {
                    HandleConventionResponsibilitiesUpdate(congresso, conventionResponsibilities);
                }
                else if (objectUpdate is ConventionList congressoPessoas)
                {
                    HandleConventionListUpdate(congresso, congressoPessoas);
                }
                else if (objectUpdate is List<ProgramPartAssignment> assignments)
                {
                    HandleAssignmentsUpdate(congresso, assignments);
                }
            }
            catch (Exception ex)
            {
                // Handlers commit only at their end, so rolling back here discards everything a
                // failed handler changed before it threw.
                ObjectSpace.Rollback(true);

                var form = new QuickInfoForm();
                form.Text = "Erro ao carregar os dados";
                form.Value = $"{ex.Message}\r\n{ex.Source}\r\n{ex.InnerException?.Message}";
                form.WindowState = FormWindowState.Maximized;
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Maps each imported assignment to a CongressoPrograma of this congress and sets its
        /// speaker. Dates are shifted so the earliest assignment day lands on the congress start
        /// day. For example, assignments on days D and D+2 with StartDate S land on S and S+2. The
        /// time of day is matched separately through Inicio.
        /// </summary>
        private void HandleAssignmentsUpdate(Congresso congresso, List<ProgramPartAssignment> assignments)
        {
            if (assignments == null || assignments.Count == 0)
            {
                return;
            }

            // .Date drops the time of day, so the offsets computed below are whole days.
            var firstAssignmentDate = assignments.Min(a => a.date).Date;
            var firstCongressDay = congresso.StartDate.Date;

            foreach (var assignment in assignments)
            {
                var dayOffset = (assignment.date.Date - firstAssignmentDate).Days;
                var realCongressDate = firstCongressDay.AddDays(dayOffset);

                var importKey = assignment.programPartAssignmentKey;
                // Lookups run from most to least specific: import key, then part number, then real
                // day plus start time. Each is limited to this congress.
                var programa = ObjectSpace.FirstOrDefault<CongressoPrograma>(f => f.ImportId == importKey && f.Congresso == congresso);

                // A non-numeric, zero or negative outlineNumber skips the number lookup.
                if (programa == null &&
                    int.TryParse(assignment.outlineNumber, out var numero) &&
                    numero > 0)
                {
                    programa = ObjectSpace.FirstOrDefault<CongressoPrograma>(f => f.Numero == numero && f.Congresso == congresso);
                }

                if (programa == null)
                {
                    // busca por dia real + horário + congresso para não pegar parte de outro congresso
                    programa = ObjectSpace.FirstOrDefault<CongressoPrograma>(f =>
                        f.Data.Date == realCongressDate &&
                        f.Inicio == assignment.time &&
                        f.Congresso == congresso);
                }

                if (programa == null)
                {
                    // A new part is made visible with its details and time shown, and it is
                    // attached to both sides of the congress relation.
                    programa = ObjectSpace.CreateObject<CongressoPrograma>();
                    programa.Data = realCongressDate;
                    programa.Inicio = assignment.time;
                    if (string.IsNullOrEmpty(programa.Tema))
                    {
                        programa.Tema = assignment.theme;
                    }
                    programa.Exibir = true;
                    programa.ExibirDetalhes = true;
                    programa.ExibirHora = true;
                    programa.Congresso = congresso;
                    congresso.Programas.Add(programa);
                }

                // The key is written on every match, so a later import finds this part with the
                // first lookup.
                programa.ImportId = assignment.programPartAssignmentKey;
                // Designado becomes null when the assignment has no speaker.
                programa.Designado = GetOrCreatePerson(congresso, assignment.speaker);
            }

            // A single commit after the loop means a throw partway through leaves nothing saved.
            ObjectSpace.CommitChanges();

            Application.ShowViewStrategy.ShowMessage(
                "Dados dos oradores do congresso importados com sucesso!\n\n" +
                $"Designações importadas: {assignments.Count}\n" +
                $"Primeira data dos assignments: {firstAssignmentDate:dd/MM/yyyy}\n" +
                $"Primeira data do congresso: {firstCongressDay:dd/MM/yyyy}",
                InformationType.Success,
                7000,
                InformationPosition.Top);
        }

        /// <summary>
        /// Returns the congress person for the speaker's GUID, creating one if needed, and
        /// overwrites its data from the speaker. A null speaker returns null. A malformed
        /// personGuid throws.
        /// </summary>
        private CongressoPessoa GetOrCreatePerson(Congresso congresso, Speaker speaker)
        {
            if (speaker == null)
            {
                return null;
            }

            var personGuid = Guid.Parse(speaker.personGuid);

            // The true argument also searches objects created earlier in this import that are not
            // yet committed. Without it, a speaker with several assignments would get a duplicate
            // person.
            var congressoPessoa = ObjectSpace.FirstOrDefault<CongressoPessoa>(
                f => f.ImportId == personGuid && f.Congresso == congresso, true);

            if (congressoPessoa == null)
            {
                congressoPessoa = ObjectSpace.CreateObject<CongressoPessoa>();
                congressoPessoa.ImportId = personGuid;
            }

            // Every field is refreshed on each import. Orador and Anciao are forced to true for
            // every speaker.
            congressoPessoa.Nome = speaker.displayName;
            congressoPessoa.Contato.Email = speaker.emailAddress;
            congressoPessoa.Contato.Telefone1 = RemoveBrazilCode(speaker.mobilePhone);
            congressoPessoa.Contato.Telefone2 = RemoveBrazilCode(speaker.homePhone);
            congressoPessoa.Betelita = speaker.isBethelite;
            congressoPessoa.Congregacao = speaker.congregationName;
            congressoPessoa.Circuito = speaker.circuitNumber;
            congressoPessoa.Orador = true;
            congressoPessoa.Anciao = true;
            congressoPessoa.Congresso = congresso;

            return congressoPessoa;
        }

        /// <summary>
        /// Blank or whitespace input returns null. Otherwise the value is trimmed and a leading
        /// "+55" is stripped with the space after it, so " +55 12345 " becomes "12345". A value
        /// starting with "55" without the plus is kept unchanged.
        /// </summary>
        private static string RemoveBrazilCode(string phone)
        {
            if (string.IsNullOrWhiteSpace(phone))
            {
                return null;
            }

            var value = phone.Trim();

            if (value.StartsWith("+55"))
            {
                return value.Substring(3).Trim();
            }

            return value;
        }

        private void HandleConventionUpdate(Congresso congresso, Convention convention)
        {
            congresso.Name = convention.name;
            // DateTime.Parse and int.Parse use the current culture and throw on text they cannot
            // read.
            congresso.StartDate = DateTime.Parse(convention.startDate);
            congresso.EendDate = DateTime.Parse(convention.endDate);
            congresso.Local = convention.venueName;
            congresso.ServiceYear = int.Parse(convention.serviceYear);
            congresso.DistributionList = convention.distributionList;
            ObjectSpace.CommitChanges();
            Application.ShowViewStrategy.ShowMessage("Dados do congresso importados com sucesso!", InformationType.Success, 5000, InformationPosition.Top);
        }

        /// <summary>
        /// Responsabilidade records form a catalog keyed by GUID and not tied to a congress.
        /// Existing entries are not updated, only missing ones are created. The congress then gets
        /// one CongressoResponsabilidade link per GUID, without a person.
        /// </summary>
        private void HandleConventionResponsibilitiesUpdate(Congresso congresso, IEnumerable<ConventionResponsibility> conventionResponsibilities)
        {
            foreach (var conventionPersonResponsibility in conventionResponsibilities)
            {
                var responsibilityGuid = Guid.Parse(conventionPersonResponsibility.responsibilityGuid);
                var responsibilidade = ObjectSpace.FirstOrDefault<Responsabilidade>(f => f.ResponsibilityGuid == responsibilityGuid);

                if (responsibilidade == null)
                {
                    responsibilidade = ObjectSpace.CreateObject<Responsabilidade>();
                    responsibilidade.ResponsibilityGuid = responsibilityGuid;
                    responsibilidade.Descricao = conventionPersonResponsibility.description;
                    responsibilidade.IsAssignedByConventionCommittee = conventionPersonResponsibility.isAssignedByConventionCommittee;
                    responsibilidade.IsConventionCommittee = conventionPersonResponsibility.isConventionCommittee;
                    responsibilidade.IsConventionCommitteeAssistant = conventionPersonResponsibility.isConventionCommitteeAssistant;
                    responsibilidade.IsUnique = conventionPersonResponsibility.isUnique;
                }

                // Checks the in-memory collection, so links added earlier in this loop also count
                // and a repeated GUID is linked only once.
                if (!congresso.Responsabilidades.Any(f => f.Responsabilidade?.ResponsibilityGuid == responsibilityGuid))
                {
                    var congressoResponsibility = ObjectSpace.CreateObject<CongressoResponsabilidade>();
                    congressoResponsibility.Responsabilidade = responsibilidade;
                    congresso.Responsabilidades.Add(congressoResponsibility);
                }
            }

            ObjectSpace.CommitChanges();

            Application.ShowViewStrategy.ShowMessage("Dados das responsabilidades do congresso importados com sucesso!", InformationType.Success, 5000, InformationPosition.Top);
        }

        /// <summary>
        /// Runs in two passes whose order matters. The first creates or finds the congress persons.
        /// The second assigns responsibilities and looks those persons up with inTransaction, which
        /// finds the persons created in the first pass before anything is committed.
        /// </summary>
        private void HandleConventionListUpdate(Congresso congresso, ConventionList congressoPessoas)
        {
            foreach (var person in congressoPessoas.persons)
            {
                var personGuid = Guid.Parse(person.personGuid);
                var pessoa = ObjectSpace.FirstOrDefault<CongressoPessoa>(f => f.ImportId == personGuid && f.Congresso == congresso, true);
                if (pessoa == null)
                {
                    // For a new person, data is copied from a matching Irmao when one exists.
                    // SupCircuito is set only when that Irmao's origin is Circuito and it is not
                    // marked Irma.
                    var irmao = ObjectSpace.FirstOrDefault<Irmao>(f => f.ImportId == personGuid);
                    pessoa = ObjectSpace.CreateObject<CongressoPessoa>();
                    if (irmao != null)
                    {
                        pessoa.ImportId = irmao.ImportId;
                        pessoa.Nome = irmao.Nome;
                        pessoa.Congregacao = irmao.CongregacaoNome;
                        pessoa.Anciao = irmao.Anciao;
                        pessoa.Servo = irmao.Servo;
                        pessoa.PioneiroEspecial = irmao.PioneiroEspecial;
                        pessoa.SupCircuito = irmao.Origem == OrigemPessoa.Circuito && !irmao.Irma;
                    }
                    else
                    {
                        pessoa.ImportId = personGuid;
                        pessoa.Nome = person.displayName;
                    }
                }
                
                pessoa.Congresso = congresso;

                // Compares by ImportId, so the same person is never added twice to the collection.
                if (!congresso.Pessoas.Any(a => a.ImportId == pessoa.ImportId))
                {
                    congresso.Pessoas.Add(pessoa);
                }
            }

            foreach (var personResponsibility in congressoPessoas.personResponsibilities)
            {
                var responsibilityGuid = Guid.Parse(personResponsibility.responsibilityGuid);
                var personGuid = Guid.Parse(personResponsibility.personGuid);
                // Reuses a link for this responsibility that either belongs to this person or has
                // no person yet. This fills the empty slots that
                // HandleConventionResponsibilitiesUpdate creates. If no such link exists, a new
                // one is made.
                var congressoResponsabilidade = ObjectSpace.FirstOrDefault<CongressoResponsabilidade>(f => f.Congresso == congresso && f.Responsabilidade.ResponsibilityGuid == responsibilityGuid && (f.Pessoa.ImportId == personGuid || f.Pessoa == null), true);
                if (congressoResponsabilidade == null)
                {
                    congressoResponsabilidade = ObjectSpace.CreateObject<CongressoResponsabilidade>();
                }

                congressoResponsabilidade.Congresso = congresso;
                // If either lookup finds nothing, the property is set to null.
                congressoResponsabilidade.Responsabilidade = ObjectSpace.FirstOrDefault<Responsabilidade>(f => f.ResponsibilityGuid == responsibilityGuid, true);
                congressoResponsabilidade.Pessoa = ObjectSpace.FirstOrDefault<CongressoPessoa>(f => f.ImportId == personGuid && f.Congresso == congresso, true);
            }

            ObjectSpace.CommitChanges();

            Application.ShowViewStrategy.ShowMessage("Designações das responsabilidades do congresso importados com sucesso!", InformationType.Success, 5000, InformationPosition.Top);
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
    }
}
