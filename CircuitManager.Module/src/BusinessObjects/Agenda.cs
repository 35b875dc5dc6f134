/*
 * Describes a recurring weekly schedule entry that belongs to a Configuracao, with a day of the
 * week, start and end times, an interval, a status, a label and a reminder. Only RemindIn is
 * stored for the reminder. ReminderTime is a non-persistent lookup that maps between RemindIn and
 * the entries of PostponeTimeList. That list is built lazily once per instance, and
 * CustomizeReminderTimeLookup handlers can change it only if they are attached before its first
 * read. New instances default to a visit-type entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Editors;
using DevExpress.Persistent.Base.General;
using DevExpress.ExpressApp.Filtering;
using DevExpress.ExpressApp.DC;
using CircuitManager.Module.Helpers;
using DevExpress.ExpressApp.SystemModule.Notifications;

namespace CircuitManager.Module.BusinessObjects {
    [DefaultClassOptions]
    [ImageName("BO_Scheduler")]
    [DefaultProperty("Assunto")]
    [Persistent("Agendas")]
    [CircuitoGlobal()]
    public class Agenda : BaseObject {
        private SchedulerLabel label;
        private SchedulerStatus status;
        /// <summary>
        /// Null means no reminder. The "None" list entry has a null value and maps to this state.
        /// </summary>
        private TimeSpan? remindIn;
        /// <summary>
        /// Cache for PostponeTimeList. It stays null until the first read.
        /// </summary>
        private IList<PostponeTime> postponeTimes;
        private string assunto;
        private EventDayOfWeek dia;
        private Configuracao configuracao;
        private EventType tipo;
        private TipoVisita tipoVisita;
        private bool apos;
        private int intervalo;
        private TimeSpan fim;
        private TimeSpan inicio;
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [XafDisplayName("Configuração")]
        [Association("Configuracao-Agendas")]
        public Configuracao Configuracao
        {
            get { return configuracao; }
            set { SetPropertyValue(nameof(Configuracao), ref configuracao, value); }
        }

        [Model.Required]
        public EventType Tipo
        {
            get { return tipo; }
            set { SetPropertyValue(nameof(Tipo), ref tipo, value); }
        }

        [Model.Required]
        [Appearance("AgendaTipoVisita", Visibility = ViewItemVisibility.Show)]
        public TipoVisita TipoVisita
        {
            get { return tipoVisita; }
            set { SetPropertyValue(nameof(TipoVisita), ref tipoVisita, value); }
        }

        [Model.Required]
        [Size(100)]
        public String Assunto
        {
            get { return assunto; }
            set { SetPropertyValue(nameof(Assunto), ref assunto, value); }
        }
        [Model.Required]
        public EventDayOfWeek Dia
        {
            get { return dia; }
            set { SetPropertyValue(nameof(Dia), ref dia, value); }
        }

        [XafDisplayName("Durante ou após")]
        [ToolTip("Marque se o evento/tarefa for durante ou após a data inicial do evento. ")]
        public bool Apos
        {
            get { return apos; }
            set { SetPropertyValue(nameof(Apos), ref apos, value); }
        }

        [Model.Required]
        [XafDisplayName("Hora Início")]
        public TimeSpan Inicio
        {
            get { return inicio; }
            set { SetPropertyValue(nameof(Inicio), ref inicio, value); }
        }

        public int Intervalo
        {
            get { return intervalo; }
            // Negative input is clamped, so setting -5 stores 0.
            set { if (value < 0) value = 0; SetPropertyValue(nameof(Intervalo), ref intervalo, value); }
        }

        [Model.Required]
        [XafDisplayName("Hora Fim")]
        public TimeSpan Fim
        {
            get { return fim; }
            set { SetPropertyValue(nameof(Fim), ref fim, value); }
        }

        [XafDisplayName("Status")]
        public SchedulerStatus EventStatus {
            get { return status; }
            // The literal must match the property name for change notification to work.
            set { SetPropertyValue("EventStatus", ref status, value); }
        }

        [XafDisplayName("Legenda")]
        public SchedulerLabel EventLabel {
            get { return label; }
            set { SetPropertyValue("EventLabel", ref label, value); }
        }
        /// <summary>
        /// This is the stored reminder offset. The user edits it through ReminderTime.
        /// </summary>
        [Browsable(false)]
        public TimeSpan? RemindIn {
            get { return remindIn; }
            set {
                SetPropertyValue(nameof(RemindIn), ref remindIn, value);
            }
        }

        [XafDisplayName("Tempo de lembrete"), ImmediatePostData(true)]
        [NonPersistent, ModelDefault("AllowClear", "False")]
        [DataSourceProperty(nameof(PostponeTimeList))]
        [SearchMemberOptions(SearchMemberMode.Exclude)]
        [VisibleInDetailView(false), VisibleInListView(false)]
        public PostponeTime ReminderTime {
            // Finds the list entry whose value equals RemindIn. If no entry has that value, for
            // example a stored offset that a handler removed from the list, the getter returns
            // null.
            get {
                if(RemindIn.HasValue) {
                    return
                        PostponeTimeList.FirstOrDefault(
                            x => x.RemindIn.HasValue && x.RemindIn.Value == RemindIn.Value);
                }

                // With no reminder set, this picks the first valueless entry, normally "None".
                return PostponeTimeList.FirstOrDefault(x => !x.RemindIn.HasValue);
            }
            set {
                // Skipped while XPO is loading, so reading the object back does not write
                // RemindIn. A null selection is also ignored, so RemindIn keeps its value.
                // Choosing "None" sets RemindIn to null.
                if (!IsLoading && value != null) {
                    RemindIn = value.RemindIn ?? ((TimeSpan?)null);
                }
            }
        }
        [Browsable(false)]
        public IEnumerable<PostponeTime> PostponeTimeList {
            get {
                // The list is built on first access and reused afterwards.
                if(postponeTimes == null) {
                    postponeTimes = CreatePostponeTimes();
                }
                return postponeTimes;
            }
        }
        /// <summary>
        /// Raised once, while the list is being built, before sorting.
        /// </summary>
        public event EventHandler<CustomizeNotificationsPostponeTimeListEventArgs> CustomizeReminderTimeLookup;
        private IList<PostponeTime> CreatePostponeTimes() {
            IList<PostponeTime> postponeTimesList = PostponeTime.CreateDefaultPostponeTimesList();
            // Adds the explicit "no reminder" choice alongside the library defaults.
            postponeTimesList.Add(new PostponeTime("None", null, "None"));
            // Adds a zero offset, which reminds at the start time.
            postponeTimesList.Add(new PostponeTime("AtStartTime", TimeSpan.Zero, "0 minutes"));
            var args = new CustomizeNotificationsPostponeTimeListEventArgs(postponeTimesList);
            if(CustomizeReminderTimeLookup != null) {
                CustomizeReminderTimeLookup(this, args);
            }
            // Sorts and returns whatever list the args hold after the handlers have run.
            PostponeTime.SortPostponeTimesList(args.PostponeTimesList);
            return args.PostponeTimesList;
        }

        public Agenda(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
            // Defaults for new entries. TipoVisita becomes the first TipoVisita whose Visita flag
            // is true, or null if none exists.
            Apos = true;
            Tipo = EventType.Visita;
            TipoVisita = Session.Query<TipoVisita>().FirstOrDefault(w => w.Visita == true);
        }
    }
}
