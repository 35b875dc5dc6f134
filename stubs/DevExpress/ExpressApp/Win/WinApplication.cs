// Stand-in for DevExpress XAF Win (DevExpress.ExpressApp.Win, .Templates, .Templates.ActionControls): the Windows Forms
// application. It updates the database, asks for the logon in a dialog built from the logon parameters' detail view,
// then shows a plain ribbon main window: the navigation tree on the left, the current view in the middle, the active
// actions as buttons above it and the status bar below. Detail views and popup actions open as dialogs.
using System.Collections;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Templates.ActionControls;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.ExpressApp.Win.Layout;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;
using System.Windows.Forms;

namespace DevExpress.ExpressApp.Win
{
    /// <summary>
    /// Windows Forms host for an XAF application. The constructor points the view, control and
    /// editor factories at this class's own creators. Start loops on logon and then the main
    /// window: LogOff clears the exit flag so the loop asks for the logon again, while Exit sets
    /// it. WinShowViewStrategy puts lists and dashboards into the MainForm and opens everything
    /// else in modal ViewForms. Both forms rebuild an ActionButtonsPanel on each ShowView and
    /// refresh its enabled state when the selection or the view's objects change. Buttons placed
    /// through ButtonsContainer run their actions through ActionBinding, which calls the same
    /// ActionButtonsPanel.Executar.
    /// </summary>
    public class CustomizeTemplateEventArgs(IWindowTemplate template, TemplateContext context) : EventArgs
    {
        public IWindowTemplate Template { get; } = template;
        public TemplateContext Context { get; } = context;
    }

    public class CreateCustomLogonWindowControllersEventArgs : EventArgs
    {
        public List<Controller> Controllers { get; } = new();
    }

    public class WinApplication : XafApplication
    {
        private bool sair;

        public WinApplication()
        {
            ShowViewStrategy = new WinShowViewStrategy(this);
            ViewControlFactory.Creator = CriarControle;
            ViewControlFactory.Refresher = Atualizar;
            ViewItemControlFactory.Creator = CriarControleItem;
            ViewFactory.PropertyEditorCreator = PropertyEditorFactory.Create;
            // Lists of events get the scheduler's editor, as the scheduler module gives them, and lists of tree nodes the
            // tree list editor, as the tree list editors module does.
            ViewFactory.ListEditorCreator = modelo => typeof(DevExpress.Persistent.BaseImpl.Event).IsAssignableFrom(modelo?.ModelClass?.TypeInfo?.Type)
                ? new DevExpress.ExpressApp.Scheduler.Win.SchedulerListEditor(modelo)
                : typeof(DevExpress.Persistent.Base.ITreeNode).IsAssignableFrom(modelo?.ModelClass?.TypeInfo?.Type) ? new DevExpress.ExpressApp.TreeListEditors.Win.TreeListEditor(modelo) : new GridListEditor(modelo);
        }

        public event EventHandler<CustomizeTemplateEventArgs> CustomizeTemplate;
        public event EventHandler<CreateCustomLogonWindowControllersEventArgs> CreateCustomLogonWindowControllers;
        public Form MainForm => MainWindow?.Template as Form;

        /// <summary>Updates the database, logs on and shows the main window until the user leaves (a log off asks for the logon again).</summary>
        public void Start()
        {
            // Start runs Setup itself in this stub, whereas an XAF WinApplication expects the
            // program to call Setup before Start.
            Setup();
            CheckCompatibility();
            while (!sair)
            {
                sair = true;
                if (!PedirLogon())
                {
                    return;
                }
                MostrarJanelaPrincipal();
            }
        }

        public override void LogOff()
        {
            Form principal = MainForm;
            base.LogOff();
            sair = false;
            principal?.Close();
        }

        public override void Exit()
        {
            sair = true;
            MainForm?.Close();
        }

        /// <summary>Shows the logon parameters' detail view until the logon succeeds (or is cancelled).</summary>
        private bool PedirLogon()
        {
            if (Security is not SecurityStrategy seguranca)
            {
                Logon(null);
                return true;
            }
            if (!seguranca.Authentication.AskLogonParametersViaUI)
            {
                try
                {
                    Logon(seguranca.Authentication.LogonParameters);
                    return true;
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, ApplicationName);
                }
            }
            var args = new CreateCustomLogonWindowControllersEventArgs();
            CreateCustomLogonWindowControllers?.Invoke(this, args);
            object parametros = seguranca.Authentication.LogonParameters;
            IObjectSpace os = CreateObjectSpace(parametros.GetType());
            // The logon window has its own controllers: the logon actions and the ones meant for the logon parameters.
            var doLogon = CreateControllers(typeof(Controller)).Where(c => c is LogonController or DevExpress.ExpressApp.ConditionalAppearance.AppearanceController
                || c is ViewController v && v.TargetObjectType != null && v.TargetObjectType.IsInstanceOfType(seguranca.Authentication.LogonParameters));
            var janela = new Window(this, TemplateContext.LogonWindow, false, doLogon.Concat(args.Controllers).ToArray());
            var logon = janela.GetController<LogonController>();
            DetailView view = CreateDetailView(os, parametros.GetType().Name + "_DetailView", true, parametros);
            bool entrou = false;
            int tentativas = 0;
            using var form = new ViewForm(janela, "Login");
            logon.AcceptAction.Execute += (s, e) =>
            {
                try
                {
                    seguranca.Authentication.SetLogonParameters(parametros);
                    Logon(parametros);
                    entrou = true;
                    form.DialogResult = DialogResult.OK;
                    form.Close();
                }
                catch (Exception erro)
                {
                    tentativas++;
                    MessageBox.Show(form, (erro as System.Reflection.TargetInvocationException)?.InnerException?.Message ?? erro.Message, "Login", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    if (tentativas >= MaxLogonAttemptCount)
                    {
                        form.Close();
                    }
                }
            };
            logon.CancelAction.Execute += (s, e) => form.Close();
            janela.SetView(view);
            janela.SetTemplate(form);
            CustomizeTemplate?.Invoke(this, new CustomizeTemplateEventArgs(form, TemplateContext.LogonWindow));
            form.ShowView(view);
            form.ShowDialog();
            janela.Dispose();
            return entrou;
        }

        private void MostrarJanelaPrincipal()
        {
            Window janela = CreateWindow(TemplateContext.ApplicationWindow, null, true);
            using var form = new MainForm(janela, Model.Title ?? ApplicationName);
            janela.SetTemplate(form);
            CustomizeTemplate?.Invoke(this, new CustomizeTemplateEventArgs(form, TemplateContext.ApplicationWindow));
            janela.SetView(null);
            form.CarregarNavegacao();
            var navegacao = janela.GetController<ShowNavigationItemController>();
            var inicio = ((IModelApplicationNavigationItems)Model).NavigationItems.StartupNavigationItem;
            ChoiceActionItem item = inicio == null ? null : Procurar(navegacao.ShowNavigationItemAction.Items, inicio.Id);
            if (item != null)
            {
                form.Load += (s, e) => navegacao.ShowNavigationItemAction.DoExecute(item);
            }
            Application.Run(form);
            if (MainWindow == janela)
            {
                MainWindow = null;
                janela.Dispose();
            }
        }

        internal static ChoiceActionItem Procurar(IEnumerable<ChoiceActionItem> itens, string id) =>
            itens.FirstOrDefault(i => i.Id == id) ?? itens.Select(i => Procurar(i.Items, id)).FirstOrDefault(i => i != null);

        private static object CriarControle(View view)
        {
            switch (view)
            {
                case ListView lista when lista.Editor is GridListEditor grade:
                    return grade.CreateControls(lista);
                case ListView lista when lista.Editor is DevExpress.ExpressApp.TreeListEditors.Win.TreeListEditor arvore:
                    return arvore.CreateControls(lista);
                case DetailView detalhe:
                    var gerente = new WinLayoutManager();
                    detalhe.LayoutManager = gerente;
                    // A view opened in View mode (e.g. "Visita Anterior") shows its editors read-only.
                    if (detalhe.ViewEditMode == ViewEditMode.View)
                    {
                        foreach (PropertyEditor editor in detalhe.GetItems<PropertyEditor>())
                        {
                            editor.AllowEdit = false;
                        }
                    }
                    // Editors show the values code sets on the object, leaving alone the one being typed in, and the object as saved.
                    if (detalhe.ObjectSpace != null)
                    {
                        void Reler(object objeto)
                        {
                            foreach (PropertyEditor editor in detalhe.GetItems<PropertyEditor>().Where(p => p.CurrentObject == objeto && p.Control is Control { ContainsFocus: false, IsDisposed: false }))
                            {
                                editor.ReadValue();
                            }
                        }
                        detalhe.ObjectSpace.ObjectChanged += (s, e) => Reler(e.Object);
                        detalhe.ObjectSpace.Committed += (s, e) => Reler(detalhe.CurrentObject);
                    }
                    return gerente.Layout(detalhe);
                case DashboardView painel:
                    var fluxo = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, FlowDirection = FlowDirection.LeftToRight, WrapContents = true };
                    foreach (ViewItem item in painel.Items)
                    {
                        item.CreateControl();
                        if (item.Control is Control c)
                        {
                            c.Width = Math.Max(c.Width, 480);
                            c.Height = Math.Max(c.Height, 260);
                            fluxo.Controls.Add(c);
                        }
                    }
                    return fluxo;
                default:
                    return new Panel();
            }
        }

        private static void Atualizar(View view)
        {
            if (view is ListView lista && lista.Editor is GridListEditor grade && grade.Grid != null)
            {
                grade.Refresh(lista);
            }
            else if (view is ListView arvore && arvore.Editor is DevExpress.ExpressApp.TreeListEditors.Win.TreeListEditor editor && editor.TreeList != null)
            {
                editor.Refresh(arvore);
            }
            else if (view is CompositeView composta)
            {
                foreach (ViewItem item in composta.Items)
                {
                    (item as PropertyEditor)?.ReadValue();
                    item.Refresh();
                }
            }
        }

        private static object CriarControleItem(ViewItem item) => item switch
        {
            StaticText texto => new LabelControl { AllowHtmlString = true, Text = texto.Text ?? "", AutoSize = true },
            StaticImage => new PictureBox { Height = 48, Width = 48, SizeMode = PictureBoxSizeMode.Zoom },
            _ => new Panel()
        };
    }

    /// <summary>Shows views: lists and dashboards in the main window, detail views and popup views in dialogs.</summary>
    public class WinShowViewStrategy(XafApplication application) : ShowViewStrategyBase(application)
    {
        protected override void ShowMessageCore(MessageOptions options)
        {
            if ((Application.MainWindow?.Template as MainForm) is MainForm principal)
            {
                principal.MostrarMensagem(options.Message, options.Type);
            }
        }

        public override void ShowView(ShowViewParameters parameters, ShowViewSource showViewSource)
        {
            View view = parameters.CreatedView;
            if (view == null)
            {
                return;
            }
            Window principal = Application.MainWindow;
            // Detail views here always open as modal dialogs. XAF's Windows show-view strategies
            // open them in separate windows or tabs unless a modal window is asked for.
            bool dialogo = view is DetailView || parameters.TargetWindow is TargetWindow.NewModalWindow || principal == null;
            if (!dialogo)
            {
                principal.SetView(view);
                ((MainForm)principal.Template).ShowView(view);
                return;
            }
            var janela = new Window(Application, TemplateContext.View, false, Application.CreateControllers(typeof(Controller)).Concat(parameters.Controllers).ToArray());
            using var form = new ViewForm(janela, view.Caption);
            janela.SetTemplate(form);
            janela.SetView(view);
            form.ShowView(view);
            form.AdicionarFechar(view);
            // A dialog controller handed with the view closes the window on OK (saving, as its SaveOnAccept says) and on Cancel.
            foreach (var controlador in parameters.Controllers.OfType<DialogController>())
            {
                controlador.AcceptAction.Execute += (s, e) =>
                {
                    if (!controlador.Aceito || !controlador.CanCloseWindow) return;
                    if (controlador.SaveOnAccept) view.ObjectSpace?.CommitChanges();
                    form.DialogResult = DialogResult.OK;
                    form.Close();
                };
                controlador.CancelAction.Execute += (s, e) => form.Close();
            }
            form.ShowDialog(principal?.Template as IWin32Window);
            janela.Dispose();
            // A nested list's new object closed unsaved leaves the list as it was.
            if (showViewSource?.SourceAction?.Id == "New" && view is DetailView { IsRoot: false } && view.ObjectSpace.IsNewObject(view.CurrentObject)
                && showViewSource.SourceFrame is NestedFrame { View: ListView { CollectionSource: PropertyCollectionSource fonte } })
            {
                fonte.Colecao?.Remove(view.CurrentObject);
                view.ObjectSpace.Delete(view.CurrentObject);
            }
            // The main view shows what the dialog saved in its own object space: its objects are read again.
            if (principal?.View?.ObjectSpace is { IsModified: false } espaco && espaco != view.ObjectSpace) espaco.Refresh();
            else (principal?.View)?.Refresh();
            // A nested list that opened the dialog shows what it saved or added.
            if (showViewSource?.SourceFrame is NestedFrame { View: { } origem }) origem.Refresh();
        }

        public override void ShowPopup(PopupWindowShowAction action, CustomizePopupWindowParamsEventArgs parameters, Func<Window, bool> accepted, Action cancelled)
        {
            var dialogo = parameters.DialogController ?? new DialogController();
            var janela = new Window(Application, TemplateContext.PopupWindow, false, Application.CreateControllers(typeof(Controller)).Append(dialogo).ToArray());
            using var form = new ViewForm(janela, action.Caption);
            dialogo.AcceptAction.Caption = action.AcceptButtonCaption ?? dialogo.AcceptAction.Caption;
            dialogo.CancelAction.Caption = action.CancelButtonCaption ?? dialogo.CancelAction.Caption;
            dialogo.AcceptAction.Execute += (s, e) =>
            {
                if (dialogo.Aceito && accepted(janela))
                {
                    form.DialogResult = DialogResult.OK;
                    form.Close();
                }
            };
            dialogo.CancelAction.Execute += (s, e) =>
            {
                cancelled();
                form.Close();
            };
            janela.SetTemplate(form);
            janela.SetView(parameters.View);
            form.ShowView(parameters.View);
            if (!parameters.Size.IsEmpty)
            {
                form.ClientSize = parameters.Size;
            }
            form.ShowDialog(Application.MainWindow?.Template as IWin32Window);
            janela.Dispose();
            // The view the action ran from shows what the popup's Execute did to its objects.
            (action.Controller?.Frame?.View)?.Refresh();
        }
    }

    /// <summary>The buttons of a frame's actions: the active actions that fit the view, enabled for its selection. A nested frame
    /// has it as its template, whose toolbar can be hidden.</summary>
    public class ActionButtonsPanel : FlowLayoutPanel, IWindowTemplate, ISupportActionsToolbarVisibility
    {
        private readonly Frame frame;
        private readonly Func<ActionBase, bool> filtro;
        private IObjectSpace espaco;

        public ActionButtonsPanel(Frame frame, Func<ActionBase, bool> filtro)
        {
            this.frame = frame;
            this.filtro = filtro;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            WrapContents = true;
            Dock = DockStyle.Top;
        }

        public static bool Cabe(ActionBase acao, View view)
        {
            if (!acao.Active || acao.Controller?.Active == false)
            {
                return false;
            }
            if (acao.TargetViewType == ViewType.DetailView && view is not DetailView || acao.TargetViewType == ViewType.ListView && view is not ListView)
            {
                return false;
            }
            if (acao.TargetObjectType != null && !(view is ObjectView ov && ov.ObjectType != null && acao.TargetObjectType.IsAssignableFrom(ov.ObjectType)))
            {
                return false;
            }
            return string.IsNullOrEmpty(acao.TargetViewId) || acao.TargetViewId.Split(';').Contains(view?.Id);
        }

        public void Recriar()
        {
            SuspendLayout();
            foreach (Control c in Controls.Cast<Control>().ToList())
            {
                c.Dispose();
            }
            Controls.Clear();
            var fill = frame.GetController<FillActionContainersController>();
            foreach (ActionBase acao in frame.Controllers.Values.Where(c => c.Active).SelectMany(c => c.Actions).Where(filtro).Where(a => Cabe(a, frame.View)))
            {
                if (fill != null && !fill.Register(acao, null))
                {
                    continue;
                }
                Controls.Add(Botao(acao));
            }
            ResumeLayout();
            // The actions' criteria are evaluated again when the view's objects change, as when the selection does.
            if (espaco != null)
            {
                espaco.ObjectChanged -= ObjetoAlterado;
            }
            espaco = frame.View?.ObjectSpace;
            if (espaco != null)
            {
                espaco.ObjectChanged += ObjetoAlterado;
            }
        }

        private void ObjetoAlterado(object sender, ObjectChangedEventArgs e) => AtualizarEstado();

        private Control Botao(ActionBase acao)
        {
            if (acao is ParametrizedAction parametro)
            {
                // A box with the action's caption beside it: Enter runs the action with what was typed (e.g. "Pesquisar").
                var caixa = new TextBox { Width = 180 };
                // Enter stays with the box, even where a pop-up's OK is the form's AcceptButton.
                caixa.PreviewKeyDown += (s, e) => e.IsInputKey |= e.KeyCode == Keys.Enter;
                caixa.KeyDown += (s, e) =>
                {
                    if (e.KeyCode == Keys.Enter)
                    {
                        e.SuppressKeyPress = true;
                        parametro.Value = caixa.Text;
                        Executar(parametro, caixa);
                    }
                };
                var painel = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Tag = acao, Enabled = acao.Enabled && acao.SelectionAllows() };
                painel.Controls.Add(new Label { Text = acao.Caption, AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
                painel.Controls.Add(caixa);
                return painel;
            }
            var botao = new SimpleButton { Text = acao.Caption, AutoSize = true, Tag = acao, Enabled = acao.Enabled && acao.SelectionAllows() };
            if (!string.IsNullOrEmpty(acao.ToolTip))
            {
                SimpleButton.Tips.SetToolTip(botao, acao.ToolTip);
            }
            botao.Click += (s, e) => Executar(acao, botao);
            return botao;
        }

        public void AtualizarEstado()
        {
            foreach (Control c in Controls)
            {
                if (c.Tag is ActionBase acao)
                {
                    c.Enabled = acao.Enabled && acao.SelectionAllows();
                    c.Text = acao.Caption;
                }
            }
        }

        void IFrameTemplate.SetView(View view) { }
        public void SetVisible(bool isVisible) => Visible = isVisible;

        /// <summary>Runs an action as its button would: a simple one at once, a choice one from a menu of its items, a popup one in a dialog.</summary>
        public static void Executar(ActionBase acao, Control origem)
        {
            if (!string.IsNullOrEmpty(acao.ConfirmationMessage) && MessageBox.Show(acao.ConfirmationMessage, acao.Caption, MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return;
            }
            // A value still in its editor (Enter on a dialog's default button leaves no editor) reaches the object before the action reads it.
            foreach (DXPropertyEditor editor in (acao.Controller?.Frame?.View as CompositeView)?.GetItems<DXPropertyEditor>() ?? [])
            {
                editor.PostValue();
            }
            try
            {
                switch (acao)
                {
                    case SimpleAction simples:
                        simples.DoExecute();
                        break;
                    case PopupWindowShowAction popup:
                        popup.ShowPopupWindow();
                        break;
                    case ParametrizedAction parametro:
                        parametro.DoExecute(parametro.Value);
                        break;
                    case SingleChoiceAction escolha:
                        var menu = new ContextMenuStrip();
                        foreach (ChoiceActionItem item in escolha.Items.Where(i => i.Active))
                        {
                            menu.Items.Add(MenuItem(escolha, item));
                        }
                        menu.Show(origem, new Point(0, origem.Height));
                        break;
                }
            }
            catch (Exception erro)
            {
                Exception real = erro is System.Reflection.TargetInvocationException { InnerException: not null } t ? t.InnerException : erro;
                DevExpress.Persistent.Base.Tracer.LogError(real);
                MessageBox.Show(real.Message, acao.Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        public static void ExecutarEscolha(SingleChoiceAction acao, ChoiceActionItem item)
        {
            try
            {
                acao.DoExecute(item);
            }
            catch (Exception erro)
            {
                Exception real = erro is System.Reflection.TargetInvocationException { InnerException: not null } t ? t.InnerException : erro;
                DevExpress.Persistent.Base.Tracer.LogError(real);
                MessageBox.Show(real.Message, acao.Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private static ToolStripMenuItem MenuItem(SingleChoiceAction acao, ChoiceActionItem item)
        {
            var menu = new ToolStripMenuItem(item.Caption) { Enabled = item.Enabled };
            if (item.Items.Count > 0)
            {
                foreach (ChoiceActionItem filho in item.Items.Where(i => i.Active))
                {
                    menu.DropDownItems.Add(MenuItem(acao, filho));
                }
            }
            else
            {
                menu.Click += (s, e) =>
                {
                    try
                    {
                        acao.DoExecute(item);
                    }
                    catch (Exception erro)
                    {
                        Exception real = erro is System.Reflection.TargetInvocationException { InnerException: not null } t ? t.InnerException : erro;
                        DevExpress.Persistent.Base.Tracer.LogError(real);
                        MessageBox.Show(real.Message, acao.Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                };
            }
            return menu;
        }
    }

    /// <summary>The main window: navigation tree, action buttons, the current view and the status bar.</summary>
    public class MainForm : RibbonForm, IWindowTemplate, IActionControlsSite, ISupportStoreSettings
    {
        private readonly Window janela;
        // The navigation tree is hosted in a tree list, the control the Outlook layout looks for to put its folders in.
        private readonly DevExpress.XtraTreeList.TreeList lista = new() { Dock = DockStyle.Left, Width = 230 };
        private TreeView navegacao => lista.View;
        private readonly Panel conteudo = new() { Dock = DockStyle.Fill };
        private readonly ActionButtonsPanel botoes;
        private readonly LabelControl mensagem = new() { Dock = DockStyle.Bottom, AutoSize = false, Height = 22, Visible = false };
        private readonly System.Windows.Forms.Timer relogio = new() { Interval = 5000 };
        private View atual;

        public MainForm(Window janela, string titulo)
        {
            this.janela = janela;
            Text = titulo;
            Size = new Size(1280, 860);
            StartPosition = FormStartPosition.CenterScreen;
            botoes = new ActionButtonsPanel(janela, a => a.Category != "ViewsNavigation" && a.Controller is not ShowNavigationItemController);
            Ribbon = new RibbonControl { Dock = DockStyle.Top };
            StatusBar = new RibbonStatusBar { Dock = DockStyle.Bottom };
            Controls.Add(conteudo);
            Controls.Add(botoes);
            Controls.Add(mensagem);
            Controls.Add(lista);
            Controls.SetChildIndex(conteudo, 0);
            navegacao.AfterSelect += (s, e) =>
            {
                if (e.Action != TreeViewAction.Unknown && e.Node?.Tag is ChoiceActionItem item && item.Items.Count == 0)
                {
                    ActionButtonsPanel.ExecutarEscolha(janela.GetController<ShowNavigationItemController>().ShowNavigationItemAction, item);
                }
            };
            relogio.Tick += (s, e) => { mensagem.Visible = false; relogio.Stop(); };
            ActionContainers = new List<IActionControlContainer> { new ButtonsContainer("View", botoes), new ButtonsContainer("Edit", botoes), new ButtonsContainer("Tools", botoes) };
        }

        public IEnumerable<IActionControlContainer> ActionContainers { get; }
        public event EventHandler SettingsReloaded;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            SettingsReloaded?.Invoke(this, EventArgs.Empty);
            var mensagens = janela.GetController<WindowTemplateController>()?.StatusMessages();
            if (mensagens?.Count > 0)
            {
                StatusBar.Controls.Add(new Label { Text = string.Join("   ", mensagens), AutoSize = true, Dock = DockStyle.Right });
            }
        }

        public void CarregarNavegacao()
        {
            navegacao.Nodes.Clear();
            var acao = janela.GetController<ShowNavigationItemController>()?.ShowNavigationItemAction;
            foreach (ChoiceActionItem item in acao?.Items ?? new ChoiceActionItemCollection())
            {
                navegacao.Nodes.Add(No(item));
            }
            navegacao.ExpandAll();
            if (acao != null)
            {
                acao.SelectedItemChanged += (s, e) => MarcarNavegacao(acao.SelectedItem);
            }
        }

        private static TreeNode No(ChoiceActionItem item)
        {
            var no = new TreeNode(item.Caption) { Tag = item, Name = item.Id };
            foreach (ChoiceActionItem filho in item.Items)
            {
                no.Nodes.Add(No(filho));
            }
            return no;
        }

        private void MarcarNavegacao(ChoiceActionItem item)
        {
            TreeNode no = item == null ? null : navegacao.Nodes.Find(item.Id, true).FirstOrDefault();
            if (no != null && navegacao.SelectedNode != no)
            {
                navegacao.SelectedNode = no;
            }
        }

        public void SetView(View view) => ShowView(view);

        public void ShowView(View view)
        {
            if (atual != null)
            {
                atual.SelectionChanged -= Selecao;
            }
            conteudo.Controls.Clear();
            atual = view;
            if (view != null)
            {
                view.CreateControls();
                if (view.Control is Control c)
                {
                    c.Dock = DockStyle.Fill;
                    conteudo.Controls.Add(c);
                }
                view.SelectionChanged += Selecao;
                Text = $"{view.Caption} - {janela.Application.Model.Title ?? janela.Application.ApplicationName}";
            }
            botoes.Recriar();
        }

        private void Selecao(object sender, EventArgs e) => botoes.AtualizarEstado();

        public void MostrarMensagem(string texto, InformationType tipo)
        {
            mensagem.Text = texto;
            mensagem.BackColor = tipo switch { InformationType.Error => Color.MistyRose, InformationType.Warning => Color.LightYellow, InformationType.Success => Color.Honeydew, _ => Color.AliceBlue };
            mensagem.Visible = true;
            relogio.Stop();
            relogio.Start();
        }
    }

    /// <summary>A dialog that shows one view with its actions; detail views also get Save and Close.</summary>
    public class ViewForm : XtraForm, IWindowTemplate
    {
        private readonly Window janela;
        private readonly Panel conteudo = new() { Dock = DockStyle.Fill, AutoScroll = true };
        private readonly ActionButtonsPanel acoes;
        private readonly FlowLayoutPanel rodape = new() { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };

        public ViewForm(Window janela, string titulo)
        {
            this.janela = janela;
            Text = titulo;
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(820, 640);
            acoes = new ActionButtonsPanel(janela, a => a.Category != "PopupActions");
            Controls.Add(conteudo);
            Controls.Add(acoes);
            Controls.Add(rodape);
        }

        public void SetView(View view) => ShowView(view);

        public void ShowView(View view)
        {
            conteudo.Controls.Clear();
            if (view == null)
            {
                return;
            }
            view.CreateControls();
            if (view.Control is Control c)
            {
                c.Dock = DockStyle.Fill;
                conteudo.Controls.Add(c);
            }
            view.SelectionChanged += (s, e) => acoes.AtualizarEstado();
            acoes.Recriar();
            rodape.Controls.Clear();
            foreach (ActionBase acao in janela.Controllers.Values.Where(c => c.Active).SelectMany(c => c.Actions).Where(a => a.Category == "PopupActions" && ActionButtonsPanel.Cabe(a, view)).Reverse())
            {
                var botao = new SimpleButton { Text = acao.Caption, AutoSize = true, Tag = acao };
                botao.Click += (s, e) => ActionButtonsPanel.Executar(acao, botao);
                rodape.Controls.Add(botao);
                if (acao.ActionMeaning == ActionMeaning.Accept)
                {
                    AcceptButton = botao;
                }
            }
        }

        /// <summary>Save and Close for a detail view shown on its own: Save validates and commits its object space.</summary>
        public void AdicionarFechar(View view)
        {
            var fechar = new SimpleButton { Text = "Fechar", AutoSize = true };
            fechar.Click += (s, e) => Close();
            rodape.Controls.Add(fechar);
            if (view is DetailView { ViewEditMode: ViewEditMode.Edit } detalhe && detalhe.ObjectSpace != null)
            {
                var salvar = new SimpleButton { Text = "Salvar", AutoSize = true };
                salvar.Click += (s, e) =>
                {
                    try
                    {
                        foreach (PropertyEditor editor in detalhe.GetItems<PropertyEditor>())
                        {
                            editor.WriteValue();
                        }
                        DevExpress.Persistent.Validation.Validator.RuleSet.ValidateOrThrow(detalhe.ObjectSpace, detalhe.CurrentObject, DevExpress.Persistent.Validation.DefaultContexts.Save);
                        detalhe.ObjectSpace.CommitChanges();
                        Close();
                    }
                    catch (Exception erro)
                    {
                        MessageBox.Show(this, erro.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                };
                rodape.Controls.Add(salvar);
            }
        }
    }

    internal sealed class ButtonsContainer(string categoria, ActionButtonsPanel painel) : IActionControlContainer
    {
        private readonly Dictionary<string, ButtonActionControl> controles = new();
        public string ActionCategory { get; } = categoria;
        public IActionControl FindActionControl(string id) => controles.TryGetValue(id, out var c) ? c : null;
        public IActionControl AddSimpleActionControl(string id) => Novo(id);
        /// <summary>
        /// The hierarchy flag, item type and value type are ignored, and every action gets a plain
        /// button. XAF's containers give choice actions a drop-down and parametrized actions an
        /// editor.
        /// </summary>
        public IActionControl AddSingleChoiceActionControl(string id, bool isHierarchical, SingleChoiceActionItemType itemType) => Novo(id);
        public IActionControl AddParametrizedActionControl(string id, Type valueType) => Novo(id);

        private IActionControl Novo(string id)
        {
            var controle = new ButtonActionControl(id);
            controles[id] = controle;
            painel.Controls.Add(controle.Button);
            return controle;
        }
    }

    internal sealed class ButtonActionControl(string id) : IActionControl
    {
        public SimpleButton Button { get; } = new() { AutoSize = true };
        public string ActionId { get; } = id;
        public void SetVisible(bool visible) => Button.Visible = visible;
        public void SetEnabled(bool enabled) => Button.Enabled = enabled;
        public void SetCaption(string caption) => Button.Text = caption;
        public void SetToolTip(string toolTip) => SimpleButton.Tips.SetToolTip(Button, toolTip);
        public event EventHandler Execute
        {
            add => Button.Click += value;
            remove => Button.Click -= value;
        }
    }
}

namespace DevExpress.ExpressApp.Templates.ActionControls
{
    public interface IActionControl
    {
        string ActionId { get; }
        void SetVisible(bool visible);
        void SetEnabled(bool enabled);
        void SetCaption(string caption);
        void SetToolTip(string toolTip);
        event EventHandler Execute;
    }

    public interface IActionControlContainer
    {
        string ActionCategory { get; }
        IActionControl FindActionControl(string id);
        IActionControl AddSimpleActionControl(string id);
        IActionControl AddSingleChoiceActionControl(string id, bool isHierarchical, SingleChoiceActionItemType itemType);
        IActionControl AddParametrizedActionControl(string id, Type valueType);
    }

    public interface IActionControlsSite
    {
        IEnumerable<IActionControlContainer> ActionContainers { get; }
    }

    public class CustomAddActionControlEventArgs(ActionBase action, IActionControlContainer container) : HandledEventArgs
    {
        public ActionBase Action { get; } = action;
        public IActionControlContainer Container { get; } = container;
    }

    /// <summary>Places actions' controls in the template's containers.</summary>
    public class ActionControlsSiteController : WindowController
    {
        /// <summary>
        /// This stub declares the event but never raises it. XAF's ActionControlsSiteController
        /// raises it for each action before placing that action's control in a container, letting a
        /// handler place the control itself.
        /// </summary>
        public event EventHandler<CustomAddActionControlEventArgs> CustomAddActionControlToContainer;
    }
}

namespace DevExpress.ExpressApp.Templates.ActionControls.Binding
{
    /// <summary>Keeps an action control in step with its action (caption, enabled, visible) and runs the action on click.</summary>
    public class ActionBinding : IDisposable
    {
        private readonly EventHandler executar;

        public ActionBinding(ActionBase action, IActionControl actionControl)
        {
            Action = action;
            ActionControl = actionControl;
            executar = (s, e) => DevExpress.ExpressApp.Win.ActionButtonsPanel.Executar(action, (actionControl as DevExpress.ExpressApp.Win.ButtonActionControl)?.Button);
            actionControl.Execute += executar;
            action.Changed += Atualizar;
            Atualizar(this, EventArgs.Empty);
        }

        public ActionBase Action { get; }
        public IActionControl ActionControl { get; }

        private void Atualizar(object sender, EventArgs e)
        {
            ActionControl.SetCaption(Action.Caption);
            ActionControl.SetVisible(Action.Active);
            ActionControl.SetEnabled(Action.Enabled);
        }

        public void Dispose()
        {
            ActionControl.Execute -= executar;
            Action.Changed -= Atualizar;
        }
    }

    public class ActionBindingFactory
    {
        public static ActionBindingFactory Instance { get; } = new();
        public ActionBinding Create(ActionBase action, IActionControl actionControl) => new(action, actionControl);
    }
}
