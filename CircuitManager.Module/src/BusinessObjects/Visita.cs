/*
 * A persistent XPO object for one visit, stored in the "Visitas" table and tied to a Serie and a
 * Congregacao. It owns child collections for activities, schedules, agendas, recommendations and
 * meeting parts. The Data setter moves any date forward to a Tuesday, and the derived members (end
 * date, date text, scheme, flags) are computed from it and from the substitute fields on each
 * read. Assigning SupSubstituto, or a Congregacao on a new visit, calls ProgramacaoPadrao.Aplicar
 * outside loading and saving. Once any recommendation has a name, the designation and removal
 * texts are built from the recommendations instead of from the older persisted text fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Editors;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Actions;

using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using CircuitManager.Module.Models.Emails;

namespace CircuitManager.Module.BusinessObjects
{
    /// <summary>
    /// The uniqueness rule checks Congregacao plus Serie on save, but only for visits with Troca
    /// false, so a congregation can sit twice in one series only if one of those visits is marked
    /// as a swap. The appearance rule hides the ProgramacaoAcompanhante layout item in detail views
    /// while SupSubstituto is null.
    /// </summary>
    [DefaultClassOptions]
    [NavigationItem("Visitas")]
    [ImageName("BO_Task")]
    [XafDisplayName("Visitas")]
    [DefaultProperty(nameof(Congregacao))]
    [Persistent("Visitas")]
    [RuleCombinationOfPropertiesIsUnique("CongregacaoVisita", DefaultContexts.Save, nameof(Congregacao) + ", " + nameof(Serie), CustomMessageTemplate = "Essa congregação já foi designada para esta série.!", TargetCriteria = "Troca = False")]
    [CircuitoScope("Serie.Circuito.Ativo")]
    [AppearanceAttribute("ProgramacaoAcompanhanteOculta", TargetItems = "ProgramacaoAcompanhante", AppearanceItemType = "LayoutItem", Criteria = "SupSubstituto Is Null", Visibility = ViewItemVisibility.Hide, Context = "DetailView")]
    public class Visita : BaseObject, IEditorInLoco, INoSort, IMail
    {
        Irmao supSubstitutoParalelo;
        string pastoreio;
        Irmao supSubstituto;
        Reembolso despesas;
        bool emailEniado;
        bool acompanhado;
        bool substituto;
        VisitaSubstituto relatorioSubstituto;
        /// <summary>
        /// These three fields back the "Anterior" properties further down, which map them to
        /// columns named after the computed properties DesignacaoAnciaos, DesignacaoServos and
        /// RemocaoAnciaosServos.
        /// </summary>
        string remocaoAnciaosServos;
        string designacaoServos;
        string designacaoAnciaos;
        bool troca;
        Visita visitaAnterior;
        Cantico canticoSentinela;
        Cantico tercaCanticoMeio;
        Cantico tercaCanticoInicial;
        string relatorio;
        string sugestoesUltimaVisita;
        bool concluida;
        string temaDiscursoFinal;
        bool formulariosEnviados;
        bool avisoEnviadoCongregacao;
        bool avisoEnviadoBetel;
        bool contatoCCA;
        TipoVisita tipo;
        Congregacao congregacao;
        DateTime data;
        Serie serie;

        /// <summary>
        /// XPO requires this constructor; the session passed in owns the object and is used again
        /// when a VisitaSubstituto report is created.
        /// </summary>
        public Visita(Session session) : base(session)
        {
        }

        protected override void OnSaved()
        {
            base.OnSaved();
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // New visits start as non-swaps. Only those visits are held to the
            // one-congregation-per-series uniqueness rule.
            Troca = false;
            // On a freshly constructed object, SupSubstituto is still null, so this branch does
            // not run. The report is created in the SupSubstituto setter instead.
            if(this.Acompanhado)
            {
                this.RelatorioSubstituto = new VisitaSubstituto(this.Session);
            }
        }

        #region Association   
        /// <summary>
        /// The other side of this association is Serie.Visitas. The lookup offers only series whose
        /// circuit is active.
        /// </summary>
        [Association("Serie-Visitas"), DataSourceCriteria("Circuito.Ativo = True")]
        public Serie Serie
        {
            get { return serie; }
            set { SetPropertyValue(nameof(Serie), ref serie, value); }
        }
        
        /// <summary>
        /// This is read through Serie, so it is null when no series is set. It has no setter and is
        /// hidden from every view.
        /// </summary>
        [HideInUI(HideInUI.All)]
        public Circuito Circuito
        {
            get => Serie?.Circuito;
        }

        /// <summary>
        /// This is a plain reference with no association, so the earlier visit gets no back
        /// collection. The lookup lists only visits whose series belongs to an active circuit.
        /// </summary>
        [DataSourceCriteria("Serie.Circuito.Ativo = True")]
        public Visita VisitaAnterior
        {
            get { return visitaAnterior; }
            set { SetPropertyValue(nameof(VisitaAnterior), ref visitaAnterior, value); }
        }
        #endregion

        #region Propriedades
        [ToolTip("Essa data precisa ser sempre uma terça feira. Caso você informe um dia de semana diferente, o sistema vai ajustar para a próxima terça feira disponível.")]
        public DateTime Data
        {
            get { return data; }
            set
            {
                // Any date is moved forward to the next Tuesday, never backward; a Tuesday stays
                // as it is. For example, Wednesday 2 becomes Tuesday 8, six days later.
                while (value.DayOfWeek != DayOfWeek.Tuesday)
                {
                    value = value.AddDays(1);
                }

                // The value stored here has already been moved forward, so the data field always
                // holds a Tuesday. DataFinal and DataCompleta rely on that.
                SetPropertyValue(nameof(Data), ref data, value);
            }
        }

        public DateTime DataFinal
        {
            // The visit runs Tuesday to Sunday, so the end date is always five days after the
            // stored Tuesday.
            get { return Data.AddDays(5); }
        }

        public string DataCompleta
        {
            get
            {
                // The shortest form that stays unambiguous: the full dates when the week crosses a
                // year, the day and month on both sides when it crosses a month, otherwise just
                // the first day before the full end date.
                if(Data.Year !=  DataFinal.Year)
                {
                    // Both dates are printed in numeric form here. The "MMMM" month names in the
                    // branches below come from the current culture, so the text changes with the
                    // user's language.
                    return $"{Data:dd/MM/yyyy} a {DataFinal:dd/MM/yyyy}";
                }
                else if(Data.Month != DataFinal.Month)
                {
                    return $"{Data:dd\' de \'MMMM} a {DataFinal:dd\' de \'MMMM\' de \'yyyy}";
                }
                // The common case is a week inside one month, for example the 7th to the 12th,
                // which gives "07 a 12 de <month> de <year>".
                return $"{Data:dd} a {DataFinal:dd\' de \'MMMM\' de \'yyyy}";
            }
        }

        public string Esquema
        {
            get
            {
                // Only one scheme is shown, in this order of precedence: training (SupSubstituto),
                // then parallel substitution, then the pastoral helper's name. If none of them is
                // set, the result is an empty string.
                return Acompanhado ? "Treinando: " + SupSubstituto?.Nome : (Paralelo ? "Substituição: " + SupSubstitutoParalelo?.Nome : (!string.IsNullOrEmpty(Pastoreio) ? "Pastoreio: " + Pastoreio : string.Empty));
            }
        }

        /// <summary>
        /// The lookup offers only people flagged SupSubstituto whose congregation is in an active
        /// circuit. Setting this back to null clears only the reference: the setter creates reports
        /// and applies schedules, but it never removes an existing RelatorioSubstituto.
        /// </summary>
        [DataSourceCriteria("SupSubstituto = True And Congregacao.Circuito.Ativo = True")]
        public Irmao SupSubstituto
        {
            get { return supSubstituto; }
            set
            {
                // This returns early on an unchanged value, so setting the same person again
                // neither reapplies the default schedule nor creates a report.
                if (supSubstituto == value) return;

                SetPropertyValue(nameof(SupSubstituto), ref supSubstituto, value);

                if (value != null && !IsLoading)
                {
                    // Any assigned substitute needs a substitute report. An existing report is
                    // kept, so reassigning a substitute does not discard what was already entered.
                    if(RelatorioSubstituto == null)
                    {
                        RelatorioSubstituto = new VisitaSubstituto(Session);
                    }
                }

                // The default schedule is applied only for a user edit. It is skipped while XPO
                // loads or saves the object, so that reading a saved visit does not overwrite its
                // schedule.
                if (value != null && !IsLoading && !IsSaving)
                {
                    CircuitManager.Module.Programacao.ProgramacaoPadrao.Aplicar(this);
                }
            }
        }

        /// <summary>
        /// This is free text of up to 100 characters. Esquema shows it only when neither substitute
        /// field is set.
        /// </summary>
        [XafDisplayName("Pastoreio")]
        [ToolTip("Digite o nome da pessoa que está fazendo o pastoreio")]
        [Size(100)]
        public string Pastoreio
        {
            get => pastoreio;
            set
            {
                SetPropertyValue<string>(nameof(Pastoreio), ref pastoreio, value);
            }
        }

        /// <summary>
        /// Unlike SupSubstituto, this setter has no side effects: it creates no report and applies
        /// no default schedule. It only drives Paralelo and the Esquema text.
        /// </summary>
        [XafDisplayName("Visita Paralela")]
        [DataSourceCriteria("SupSubstituto = True And Congregacao.Circuito.Ativo = True")]
        public Irmao SupSubstitutoParalelo
        {
            get => supSubstitutoParalelo;
            set => SetPropertyValue(nameof(SupSubstitutoParalelo), ref supSubstitutoParalelo, value);
        }

        /// <summary>
        /// This is true whenever a parallel substitute is set. Esquema shows it only if Acompanhado
        /// is false.
        /// </summary>
        public bool Paralelo
        {
            get => SupSubstitutoParalelo != null;
        }

        /// <summary>
        /// This drives both the training label in Esquema and the class appearance rule that hides
        /// the ProgramacaoAcompanhante item while no substitute is set.
        /// </summary>
        public bool Acompanhado
        {
            get => SupSubstituto != null;
        }

        [RuleRequiredField]
        public TipoVisita Tipo
        {
            get => tipo;
            set => SetPropertyValue(nameof(Tipo), ref tipo, value);
        }

        [XafDisplayName("Congregação")]
        [Association("Congregacao-Visitas")]
        [DataSourceCriteria("[Ativa] = True And [Circuito.Ativo] = True And [Visitas][[Oid] <> '@This.Oid' And [Serie.Oid] = '@This.Serie.Oid'].Count() = 0")]
        public Congregacao Congregacao
        {
            get => congregacao;
            set
            {
                // The default schedule is applied only when the value actually changed, for a new
                // visit outside loading and saving. Changing the congregation of a saved visit
                // leaves its schedule alone.
                if (SetPropertyValue(nameof(Congregacao), ref congregacao, value) && !IsLoading && !IsSaving && value != null && Session.IsNewObject(this))
                {
                    CircuitManager.Module.Programacao.ProgramacaoPadrao.Aplicar(this);
                }
            }
        }

        /// <summary>
        /// This is hidden from the UI and set to false for each new visit. Setting it to true takes
        /// the visit out of the class-level uniqueness rule on Congregacao and Serie.
        /// </summary>
        [Browsable(false)]
        public bool Troca
        {
            get => troca;
            set => SetPropertyValue(nameof(Troca), ref troca, value);
        }

        [XafDisplayName("Cânt. inicial")]
        public Cantico TercaCanticoInicial
        {
            get => tercaCanticoInicial;
            set => SetPropertyValue(nameof(TercaCanticoInicial), ref tercaCanticoInicial, value);
        }

        [XafDisplayName("Cânt. meio")]
        public Cantico TercaCanticoMeio
        {
            get => tercaCanticoMeio;
            set => SetPropertyValue(nameof(TercaCanticoMeio), ref tercaCanticoMeio, value);
        }

        [XafDisplayName("Cânt. Sentinela")]
        public Cantico CanticoDeSentinela
        {
            get => canticoSentinela;
            set => SetPropertyValue(nameof(CanticoDeSentinela), ref canticoSentinela, value);
        }

        /// <summary>
        /// The final talk theme is limited to 100 characters, the same limit as Pastoreio.
        /// </summary>
        [XafDisplayName("Discurso Final")]
        [Size(100)]
        public string TemaDiscursoFinal
        {
            get => temaDiscursoFinal;
            set => SetPropertyValue(nameof(TemaDiscursoFinal), ref temaDiscursoFinal, value);
        }

        /// <summary>
        /// This text is the shared tooltip for the three read-only "Anterior" fields.
        /// </summary>
        const string SomenteLeitura = "Somente leitura: as designações e remoções agora vêm das recomendações, em Informações da Visita › Anciãos (confidencial).";

        // Anciaos recomendados/aprovados nas recomendacoes.
        private IEnumerable<VisitaRecomendacao> Aprovadas =>
            Recomendacoes.Where(r => !r.NaoAprovada && !string.IsNullOrWhiteSpace(r.Nome)).OrderBy(r => r.Ordem);

        // Ja ha lancamentos nas recomendacoes: passam a mandar nos campos abaixo.
        private bool PelasRecomendacoes =>
            Recomendacoes.Any(r => !string.IsNullOrWhiteSpace(r.Nome));

        private static string? Linhas(IEnumerable<string> linhas)
        {
            // The input is materialised once, so that the count and the join do not enumerate the
            // recommendation query twice.
            var lista = linhas.ToList();
            // Null rather than an empty string when there are no lines, so the Possui… flags treat
            // the field as empty.
            return lista.Count == 0 ? null : string.Join(Environment.NewLine, lista);
        }

        /// <summary>
        /// The null-forgiving Nome is safe to rely on here because Aprovadas already dropped blank
        /// names. A null Tipo is compared as the enum's default value, whereas RemocaoAnciaosServos
        /// compares Tipo directly and so never counts a null Tipo as a removal.
        /// </summary>
        private IEnumerable<string> Designados(RecomendacaoPara para) =>
            Aprovadas.Where(r => r.Tipo.GetValueOrDefault() == RecomendacaoTipo.Designacao && r.Para == para).Select(r => r.Nome!.Trim());

        /// <summary>
        /// This is computed on each read and appears only outside detail views. Once
        /// PelasRecomendacoes is true, the older text is ignored even if the recommendations give
        /// no elder designations. For example, a visit with only one removal recommendation returns
        /// null here, even if DesignacaoAnciaosAnterior holds text.
        /// </summary>
        [NonPersistent]
        [VisibleInDetailView(false)]
        [XafDisplayName("Desig. Anciãos")]
        public string DesignacaoAnciaos
        {
            get => PelasRecomendacoes ? Linhas(Designados(RecomendacaoPara.Anciao)) : DesignacaoAnciaosAnterior;
        }

        /// <summary>
        /// The same switch as DesignacaoAnciaos, applied to RecomendacaoPara.Servo and falling back
        /// to DesignacaoServosAnterior.
        /// </summary>
        [NonPersistent]
        [VisibleInDetailView(false)]
        [XafDisplayName("Desig. Servos")]
        public string DesignacaoServos
        {
            get => PelasRecomendacoes ? Linhas(Designados(RecomendacaoPara.Servo)) : DesignacaoServosAnterior;
        }

        /// <summary>
        /// Removals count only approved recommendations of type Cancelamento or Renuncia. Several
        /// of them are joined one per line by Linhas, and a recommendation for anyone other than an
        /// ancião or servo gets no role suffix.
        /// </summary>
        [NonPersistent]
        [VisibleInDetailView(false)]
        [XafDisplayName("Remoção anciãos e Servos")]
        public string RemocaoAnciaosServos
        {
            // Each removal line gets the role appended, plus "(renúncia)" for resignations. For
            // example, a resignation of a servo becomes "Name — servo ministerial (renúncia)".
            get => PelasRecomendacoes
                ? Linhas(Aprovadas.Where(r => r.Tipo == RecomendacaoTipo.Cancelamento || r.Tipo == RecomendacaoTipo.Renuncia)
                    .Select(r => r.Nome!.Trim()
                        + (r.Para == RecomendacaoPara.Anciao ? " — ancião" : r.Para == RecomendacaoPara.Servo ? " — servo ministerial" : string.Empty)
                        + (r.Tipo == RecomendacaoTipo.Renuncia ? " (renúncia)" : string.Empty)))
                : RemocaoAnciaosServosAnterior;
        }

        /// <summary>
        /// The report is aggregated, so XPO treats it as owned by this visit and deletes it along
        /// with the visit. It is created in AfterConstruction or in the SupSubstituto setter.
        /// </summary>
        [Aggregated]
        public VisitaSubstituto RelatorioSubstituto
        {
            get { return relatorioSubstituto; }
            set { SetPropertyValue(nameof(RelatorioSubstituto), ref relatorioSubstituto, value); }
        }

        /// <summary>
        /// This works on the computed texts, so it follows the recommendations when there are any
        /// and the older fields otherwise. Linhas returns null when there are no names, which makes
        /// this false.
        /// </summary>
        [XafDisplayName("Possui Designação")]
        public bool PossuiDesignacao
        {
            get => !string.IsNullOrEmpty(DesignacaoAnciaos) || !string.IsNullOrEmpty(DesignacaoServos);
        }

        [XafDisplayName("Possui Remoção")]
        public bool PossuiRemocao
        {
            // This is true only when RemocaoAnciaosServos yields text, from approved removal
            // recommendations or, without recommendations, from the older field.
            get => !string.IsNullOrEmpty(RemocaoAnciaosServos);
        }

        [XafDisplayName("Possui Desp.")]
        public bool PossuiDespesas
        {
            // Reembolso is cast to int, so any member other than the one with value 0 counts as
            // having expenses.
            get => (int)this.Despesas != 0;
        }

        /// <summary>
        /// The stored Reembolso value that PossuiDespesas tests against zero.
        /// </summary>
        public Reembolso Despesas
        {
            get => despesas; 
            set => SetPropertyValue(nameof(Despesas), ref despesas, value);
        }

        public string TextoEmailRelatorio
        {
            // The phrase is rebuilt from the whole visit on each read and is not stored.
            get => PhraseBuilderHelper.BuildPhrase(this);
        }

        /// <summary>
        /// Indica se o E-mail da visita já foi enviado.
        /// </summary>
        [Browsable(false)]
        public bool EmailEniado
        {
            get { return emailEniado; }
            set { SetPropertyValue(nameof(EmailEniado), ref emailEniado, value); }
        }
        #endregion

        #region Collections
        /// <summary>
        /// Every collection in this region except Lancamentos is aggregated, so its items are owned
        /// by the visit and deleted with it.
        /// </summary>
        [Association("Visita-Atividades"), Aggregated]
        public XPCollection<VisitaAtividade> Atividades
        {
            get { return GetCollection<VisitaAtividade>(nameof(Atividades)); }
        }

        [Association("Visita-Cartoes"), Aggregated]
        public XPCollection<Cartao> Cartoes
        {
            get { return GetCollection<Cartao>(nameof(Cartoes)); }
        }

        [Association("Visita-Assistencias"), Aggregated, XafDisplayName("Assistências")]
        public XPCollection<Assistencia> Assistencias
        {
            get { return GetCollection<Assistencia>(nameof(Assistencias)); }
        }

        /// <summary>
        /// This is not aggregated, so the expense entries are linked to the visit but not owned by
        /// it the way the other collections are.
        /// </summary>
        [Association("Visita-Lancamentos")]
        public XPCollection<DespesaLancamento> Lancamentos
        {
            get => GetCollection<DespesaLancamento>(nameof(Lancamentos));
        }

        [Association("Visita-ProgramacaoCampos"), Aggregated, XafDisplayName("Serviço de campo")]
        public XPCollection<ProgramacaoCampo> ProgramacaoCampos
        {
            get => GetCollection<ProgramacaoCampo>(nameof(ProgramacaoCampos));
        }

        [Association("Visita-ProgramacaoEstudos"), Aggregated, XafDisplayName("Estudos")]
        public XPCollection<ProgramacaoEstudo> ProgramacaoEstudos
        {
            get => GetCollection<ProgramacaoEstudo>(nameof(ProgramacaoEstudos));
        }

        [Association("Visita-ProgramacaoRefeicoes"), Aggregated, XafDisplayName("Refeições")]
        public XPCollection<ProgramacaoRefeicao> ProgramacaoRefeicoes
        {
            get => GetCollection<ProgramacaoRefeicao>(nameof(ProgramacaoRefeicoes));
        }

        [Association("Visita-ProgramacaoPastoreios"), Aggregated, XafDisplayName("Pastoreios")]
        public XPCollection<ProgramacaoPastoreio> ProgramacaoPastoreios
        {
            get => GetCollection<ProgramacaoPastoreio>(nameof(ProgramacaoPastoreios));
        }

        [Association("Visita-Pautas"), Aggregated, XafDisplayName("Pauta para a reunião de anciãos")]
        public XPCollection<VisitaPauta> Pautas
        {
            get => GetCollection<VisitaPauta>(nameof(Pautas));
        }

        /// <summary>
        /// These rows feed Aprovadas and PelasRecomendacoes. Adding one with a non-blank name
        /// switches all three computed designation and removal fields over to them.
        /// </summary>
        [Association("Visita-Recomendacoes"), Aggregated, XafDisplayName("Recomendações de anciãos e servos")]
        public XPCollection<VisitaRecomendacao> Recomendacoes
        {
            get => GetCollection<VisitaRecomendacao>(nameof(Recomendacoes));
        }

        [Association("Visita-PartesMeioSemana"), Aggregated, XafDisplayName("Partes do meio de semana"), ToolTip("Partes da reunião do meio de semana para o quadro de anúncios. Vêm do Meeting Timer; os temas podem ser alterados.")]
        public XPCollection<VisitaParteMeioSemana> PartesMeioSemana
        {
            get => GetCollection<VisitaParteMeioSemana>(nameof(PartesMeioSemana));
        }
        #endregion

        /// <summary>
        /// This and the next three flags are manual checkboxes. Nothing in this class reads or sets
        /// them.
        /// </summary>
        [XafDisplayName("Aviso Env. (Betel)"), ToolTip("Marque se o aviso da visita já foi enviando para Betel!")]
        public bool AvisoEnviadoBetel
        {
            get => avisoEnviadoBetel; 
            set => SetPropertyValue(nameof(AvisoEnviadoBetel), ref avisoEnviadoBetel, value);
        }

        [XafDisplayName("Aviso Env. (Cong.)"), ToolTip("Marque se o aviso da visita já foi enviado para a congregação!")]
        public bool AvisoEnviadoCongregacao
        {
            get => avisoEnviadoCongregacao; 
            set => SetPropertyValue(nameof(AvisoEnviadoCongregacao), ref avisoEnviadoCongregacao, value);
        }

        [XafDisplayName("Form. Env. (Cong.)"), ToolTip("Marque se os formulários da visita já foram enviado para a congregaão!")]
        public bool FormulariosEnviados
        {
            get => formulariosEnviados; 
            set => SetPropertyValue(nameof(FormulariosEnviados), ref formulariosEnviados, value);
        }

        /// <summary>
        ///  Marque se a visita já foi concluída!
        /// </summary>
        [XafDisplayName("Concluída"), ToolTip("Marque se a visita já foi concluída!")]
        public bool Concluida
        {
            get => concluida; 
            set => SetPropertyValue(nameof(Concluida), ref concluida, value);
        }

        /// <summary>
        /// The text has no length limit. The tooltip says it is used when the visit report document
        /// is generated.
        /// </summary>
        [XafDisplayName("Relatório"), ToolTip("Digite o relatório da visita e depois clique em 'Gerar Documentos' e depois em 'Relatório da Visita' para gerar o relatório."), Size(SizeAttribute.Unlimited)]
        public string Relatorio
        {
            get => relatorio;
            set => SetPropertyValue(nameof(Relatorio), ref relatorio, value);
        }
        
        /// <summary>
        /// Persistent maps this field to the column named DesignacaoAnciaos, the name of the
        /// NonPersistent computed property, so the earlier typed text stays readable there.
        /// AllowEdit false only blocks editing in the UI; code can still assign it.
        /// </summary>
        [XafDisplayName("Desig. Anciãos (digitado antes)"), ToolTip(SomenteLeitura), Size(SizeAttribute.Unlimited)]
        [Persistent(nameof(DesignacaoAnciaos))]
        [ModelDefault("AllowEdit", "False")]
        public string DesignacaoAnciaosAnterior
        {
            get => designacaoAnciaos;
            set => SetPropertyValue(nameof(DesignacaoAnciaosAnterior), ref designacaoAnciaos, value);
        }

        /// <summary>
        /// The same mapping as DesignacaoAnciaosAnterior, stored in the DesignacaoServos column.
        /// DesignacaoServos falls back to it only while no recommendation has a name.
        /// </summary>
        [XafDisplayName("Desig. Servos (digitado antes)"), ToolTip(SomenteLeitura), Size(SizeAttribute.Unlimited)]
        [Persistent(nameof(DesignacaoServos))]
        [ModelDefault("AllowEdit", "False")]
        public string DesignacaoServosAnterior
        {
            get => designacaoServos;
            set => SetPropertyValue(nameof(DesignacaoServosAnterior), ref designacaoServos, value);
        }

        /// <summary>
        /// The same mapping, stored in the RemocaoAnciaosServos column. RemocaoAnciaosServos and
        /// PossuiRemocao fall back to it only while there are no named recommendations.
        /// </summary>
        [XafDisplayName("Remoção anciãos e servos (digitado antes)"), ToolTip(SomenteLeitura), Size(SizeAttribute.Unlimited)]
        [Persistent(nameof(RemocaoAnciaosServos))]
        [ModelDefault("AllowEdit", "False")]
        public string RemocaoAnciaosServosAnterior
        {
            get => remocaoAnciaosServos;
            set => SetPropertyValue(nameof(RemocaoAnciaosServosAnterior), ref remocaoAnciaosServos, value);
        }

        /// <summary>
        /// O que foi sugerido na última visita? O que conseguiram colocar em prática?
        /// </summary>
        [XafDisplayName("Sugestões da última visita"), ToolTip("O que foi sugerido na última visita? O que conseguiram colocar em prática?"), Size(SizeAttribute.Unlimited)]
        public string SugestoesUltimaVisita
        {
            get => sugestoesUltimaVisita; 
            set => SetPropertyValue(nameof(SugestoesUltimaVisita), ref sugestoesUltimaVisita, value);
        }

        /// <summary>
        /// The text form is the date range, not the Congregacao named by DefaultProperty. So
        /// wherever ToString is used, a visit shows as something like "07 a 12 de &lt;month&gt; de
        /// &lt;year&gt;".
        /// </summary>
        public override string ToString()
        {
            return this.DataCompleta;
        }
    }
}
