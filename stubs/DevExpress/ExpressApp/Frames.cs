// Stand-in for DevExpress XAF (DevExpress.ExpressApp): frames, windows and controllers. A frame shows one view; the
// application creates every controller of the loaded assemblies for it, and a controller is active while its targets
// (window type, view type, view id, object type, nesting) match the frame's view.
using System.Collections;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Editors;

namespace DevExpress.ExpressApp
{
    public class ShowViewParameters
    {
        public ShowViewParameters() { }
        public ShowViewParameters(View view) { CreatedView = view; }
        public View CreatedView { get; set; }
        public TargetWindow TargetWindow { get; set; }
        public TemplateContext Context { get; set; }
        public List<Controller> Controllers { get; } = new();
    }

    public class ShowViewSource(Frame sourceFrame, ActionBase sourceAction)
    {
        public Frame SourceFrame { get; } = sourceFrame;
        public ActionBase SourceAction { get; } = sourceAction;
    }

    public class ViewChangedEventArgs(View view) : EventArgs
    {
        public View View { get; } = view;
    }

    public class Frame : IDisposable
    {
        private readonly List<Controller> controladores = new();
        private readonly ControllersDictionary dicionario = new();

        public Frame(XafApplication application, TemplateContext context, params Controller[] controllers)
        {
            Application = application;
            Context = context;
            foreach (Controller c in controllers)
            {
                RegisterController(c);
            }
        }

        public XafApplication Application { get; }
        public TemplateContext Context { get; }
        public View View { get; private set; }
        public IWindowTemplate Template { get; private set; }
        public bool IsViewControllersActivation { get; private set; }
        public ControllersDictionary Controllers => dicionario;
        public event EventHandler TemplateChanged;
        public event EventHandler<ViewChangedEventArgs> ViewChanged;
        public event EventHandler Disposing;

        public void RegisterController(Controller controller)
        {
            if (controladores.Any(c => c.GetType() == controller.GetType()))
            {
                return;
            }
            controladores.Add(controller);
            dicionario[controller.GetType()] = controller;
            controller.SetFrame(this);
        }

        public T GetController<T>() where T : Controller => controladores.OfType<T>().FirstOrDefault();
        public Controller GetController(Type type) => controladores.FirstOrDefault(type.IsInstanceOfType);

        public IEnumerable<ActionBase> Actions => controladores.Where(c => c.Active).SelectMany(c => c.Actions);

        public void SetTemplate(IWindowTemplate template)
        {
            Template = template;
            TemplateChanged?.Invoke(this, EventArgs.Empty);
        }

        public virtual bool SetView(View view)
        {
            foreach (Controller c in controladores)
            {
                c.Desativar();
                // As XAF's new frame for each view: what a controller's Active held for the former view does not stay.
                c.Active.Clear();
            }
            View = view;
            if (view != null)
            {
                view.Frame = this;
            }
            IsViewControllersActivation = true;
            foreach (Controller c in controladores)
            {
                c.Avaliar();
            }
            IsViewControllersActivation = false;
            ViewChanged?.Invoke(this, new ViewChangedEventArgs(view));
            // Always true in this stub. No ViewChanging step exists, so nothing can refuse or
            // cancel the change, unlike XAF, where SetView can return false.
            return true;
        }

        /// <summary>Tells the active controllers that the view's controls exist.</summary>
        public void NotifyControlsCreated()
        {
            // Controllers get ViewControlsCreated only through this call, and only those active at
            // that moment. SetView never raises it, whereas XAF raises it by itself once the
            // view's controls exist.
            foreach (ViewController c in controladores.OfType<ViewController>().Where(c => c.Active))
            {
                c.AvisarControles();
            }
        }

        public virtual void Dispose()
        {
            Disposing?.Invoke(this, EventArgs.Empty);
            foreach (Controller c in controladores)
            {
                c.Desativar();
                c.Dispose();
            }
            View?.Dispose();
        }
    }

    public class Window(XafApplication application, TemplateContext context, bool isMain, params Controller[] controllers) : Frame(application, context, controllers)
    {
        public bool IsMain { get; } = isMain;
        public event EventHandler Closed;
        public bool Close()
        {
            // Always returns true, and Closed fires before the form closes. Nothing can cancel the
            // close here, as a template's closing handler can in XAF.
            Closed?.Invoke(this, EventArgs.Empty);
            (Template as System.Windows.Forms.Form)?.Close();
            return true;
        }
        /// <summary>
        /// isForceRetry is ignored in this stub.
        /// </summary>
        public void Close(bool isForceRetry) => Close();
    }

    public class NestedFrame(XafApplication application, TemplateContext context, ViewItem viewItem, params Controller[] controllers) : Frame(application, context, controllers)
    {
        public ViewItem ViewItem { get; } = viewItem;
    }

    public class Controller : Component
    {
        public Controller() { }
        public string Name => GetType().FullName;
        public string Id => GetType().FullName;
        public Frame Frame { get; private set; }
        public XafApplication Application => Frame?.Application;
        public ActionList Actions { get; } = new();
        public Utils.BoolList Active { get; } = new();
        public event EventHandler Activated;
        public event EventHandler Deactivated;
        public event EventHandler FrameAssigned;
        internal bool Ativado;

        internal void SetFrame(Frame frame)
        {
            Frame = frame;
            OnFrameAssigned();
            FrameAssigned?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnFrameAssigned() { }
        protected virtual void OnActivated() { }
        protected virtual void OnDeactivated() { }

        /// <summary>Whether this controller's targets fit its frame now.</summary>
        protected internal virtual bool Serve() => true;

        internal void Avaliar()
        {
            Active.SetItemValue("Target", Serve());
            if (Active && !Ativado)
            {
                Ativado = true;
                OnActivated();
                Activated?.Invoke(this, EventArgs.Empty);
            }
        }

        internal void Desativar()
        {
            if (Ativado)
            {
                Ativado = false;
                OnDeactivated();
                Deactivated?.Invoke(this, EventArgs.Empty);
            }
        }

        public T CreateController<T>() where T : Controller, new() => new();
        public object Tag { get; set; }

        /// <summary>Takes in the actions that were built on a components container (designer-made controllers).</summary>
        protected void RegisterActions(IContainer components)
        {
            foreach (ActionBase acao in components?.Components.OfType<ActionBase>() ?? Enumerable.Empty<ActionBase>())
            {
                if (!Actions.Contains(acao))
                {
                    Actions.Add(acao);
                }
                acao.Controller = this;
            }
        }
    }

    public class ControllersDictionary : Dictionary<Type, Controller> { }

    public class ActionList : List<ActionBase>
    {
        public ActionBase this[string id] => this.FirstOrDefault(a => a.Id == id);
    }

    public class ViewController : Controller
    {
        public ViewController() { }
        public ViewController(IContainer container) : this() { }
        public Type TargetObjectType { get; set; }
        public ViewType TargetViewType { get; set; } = ViewType.Any;
        public Nesting TargetViewNesting { get; set; } = Nesting.Any;
        public string TargetViewId { get; set; }
        /// <summary>The view type the controller is meant for (kept as set; the generic forms check their type parameter).</summary>
        public Type TypeOfView { get; set; }
        public View View => Frame?.View;
        public IObjectSpace ObjectSpace => View?.ObjectSpace;
        public event EventHandler ViewControlsCreated;

        protected internal override bool Serve()
        {
            View view = View;
            if (view == null)
            {
                return false;
            }
            if (TargetViewType == ViewType.DetailView && view is not DetailView || TargetViewType == ViewType.ListView && view is not ListView
                || TargetViewType == ViewType.DashboardView && view is not DashboardView)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(TargetViewId) && !TargetViewId.Split(';').Select(s => s.Trim()).Contains(view.Id))
            {
                return false;
            }
            if (TargetObjectType != null && !(view is ObjectView ov && ov.ObjectTypeInfo != null && TargetObjectType.IsAssignableFrom(ov.ObjectTypeInfo.Type)))
            {
                return false;
            }
            if (TargetViewNesting == Nesting.Root && !view.IsRoot || TargetViewNesting == Nesting.Nested && view.IsRoot)
            {
                return false;
            }
            return TiposDaVisao(view) && (TypeOfView == null || TypeOfView.IsInstanceOfType(view));
        }

        /// <summary>For the generic forms: whether the view is of the type parameter.</summary>
        protected virtual bool TiposDaVisao(View view) => true;

        protected virtual void OnViewControlsCreated() { }
        protected virtual void OnViewChanging(View view) { }

        internal void AvisarControles()
        {
            OnViewControlsCreated();
            ViewControlsCreated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Points the actions' selection at the view and keeps their enabled state in step with it.</summary>
        protected override void OnActivated()
        {
            base.OnActivated();
            foreach (ActionBase acao in Actions)
            {
                acao.SelectionContext = View as ISelectionContext;
            }
        }
    }

    public class ViewController<ViewType> : ViewController where ViewType : View
    {
        public ViewController() { }
        public new ViewType View => (ViewType)base.View;
        protected override bool TiposDaVisao(View view) => view is ViewType;
    }

    public class ObjectViewController<ViewType, ObjectType> : ViewController<ViewType> where ViewType : ObjectView
    {
        public ObjectViewController() { TargetObjectType = typeof(ObjectType); }
        public ObjectType ViewCurrentObject => View?.CurrentObject is ObjectType o ? o : default;
    }

    public class ObjectViewController<ViewType> : ViewController<ViewType> where ViewType : ObjectView { }

    public class WindowController : Controller
    {
        public WindowController() { }
        public WindowType TargetWindowType { get; set; }
        public Window Window => Frame as Window;

        protected internal override bool Serve() => TargetWindowType switch
        {
            WindowType.Main => Window?.IsMain == true,
            WindowType.Child => Window != null && !Window.IsMain,
            _ => Frame is Window
        };
    }

    public class DialogController : WindowController
    {
        public DialogController()
        {
            AcceptAction = new SimpleAction(this, "DialogOK", "PopupActions") { Caption = "OK", ActionMeaning = ActionMeaning.Accept };
            CancelAction = new SimpleAction(this, "DialogCancel", "PopupActions") { Caption = "Cancelar", ActionMeaning = ActionMeaning.Cancel };
            // Executing OK only raises Accepting and stores in Aceito whether it was left
            // uncancelled. Nothing here commits the object space or closes the window, whatever
            // SaveOnAccept and CanCloseWindow hold, unlike XAF's DialogController.
            AcceptAction.Execute += (s, e) => { var args = new CancelEventArgs(); Accepting?.Invoke(this, new DialogControllerAcceptingEventArgs(args)); Aceito = !args.Cancel; };
            CancelAction.Execute += (s, e) => Cancelling?.Invoke(this, EventArgs.Empty);
        }
        public SimpleAction AcceptAction { get; }
        public SimpleAction CancelAction { get; }
        public bool SaveOnAccept { get; set; } = true;
        public bool CanCloseWindow { get; set; } = true;
        internal bool Aceito;
        public event EventHandler<DialogControllerAcceptingEventArgs> Accepting;
        public event EventHandler Cancelling;
    }

    public class DialogControllerAcceptingEventArgs(CancelEventArgs cancelArgs) : EventArgs
    {
        public CancelEventArgs AcceptActionArgs { get; } = cancelArgs;
        public bool Cancel { get => cancelArgs.Cancel; set => cancelArgs.Cancel = value; }
    }

    public enum TemplateContextKind { ApplicationWindow, View, PopupWindow, LookupControl, LookupWindow, LogonWindow, NestedFrame }

    /// <summary>
    /// A class with no Equals or == override, so two contexts compare equal only when they are the
    /// same instance. The implicit conversion from string builds a new instance each time, so
    /// ("View" == TemplateContext.View) is false here, whereas XAF's TemplateContext compares by
    /// name.
    /// </summary>
    public class TemplateContext(string name)
    {
        public static readonly TemplateContext ApplicationWindow = new("ApplicationWindow");
        public static readonly TemplateContext View = new("View");
        public static readonly TemplateContext PopupWindow = new("PopupWindow");
        public static readonly TemplateContext LookupControl = new("LookupControl");
        public static readonly TemplateContext LookupWindow = new("LookupWindow");
        public static readonly TemplateContext LogonWindow = new("LogonWindow");
        public static readonly TemplateContext NestedFrame = new("NestedFrame");
        public static readonly TemplateContext Undefined = new("Undefined");
        public string Name { get; } = name;
        public override string ToString() => Name;
        public static implicit operator TemplateContext(string name) => new(name);
    }
}

namespace DevExpress.ExpressApp.Templates
{
    public interface IFrameTemplate
    {
        void SetView(View view);
    }

    public interface IWindowTemplate : IFrameTemplate { }

    /// <summary>A template whose actions toolbar can be hidden.</summary>
    public interface ISupportActionsToolbarVisibility
    {
        void SetVisible(bool isVisible);
    }

    public interface ISupportStoreSettings
    {
        event EventHandler SettingsReloaded;
    }
}
