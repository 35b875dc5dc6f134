// Stand-in for DevExpress XAF (DevExpress.ExpressApp): the application — modules, model, types, object spaces, security,
// the database update on start, the logon, windows, views and controllers — and the strategy that shows views and
// messages (the Win layer supplies the windows).
using System.Reflection;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Updating;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;

namespace DevExpress.ExpressApp
{
    public enum InformationType { None, Info, Warning, Error, Success }
    public enum InformationPosition { Default, Top, Bottom, Left, Right, Window, TopLeft, TopRight, BottomLeft, BottomRight }

    public class MessageOptions
    {
        public string Message { get; set; }
        public InformationType Type { get; set; }
        public int Duration { get; set; } = 3000;
        public WebMessageOptions Web { get; } = new();
        public WinMessageOptions Win { get; } = new();
        public Action OkDelegate { get; set; }
        public Action CancelDelegate { get; set; }
    }

    public class WebMessageOptions
    {
        public InformationPosition Position { get; set; }
    }

    public class WinMessageOptions
    {
        public string Caption { get; set; }
        public WinMessageType Type { get; set; }
    }

    public enum WinMessageType { Alert, Flyout, Toast }

    public abstract class ShowViewStrategyBase
    {
        protected ShowViewStrategyBase(XafApplication application) { Application = application; }
        public XafApplication Application { get; }
        /// <summary>The messages shown so far (kept, for whoever reads them back).</summary>
        public List<MessageOptions> Messages { get; } = new();

        public void ShowMessage(string messageText, InformationType type = InformationType.Info, int timer = 5000, InformationPosition position = InformationPosition.Top) =>
            ShowMessage(new MessageOptions { Message = messageText, Type = type, Duration = timer, Web = { Position = position } });

        public virtual void ShowMessage(MessageOptions options)
        {
            Messages.Add(options);
            DevExpress.Persistent.Base.Tracer.LogText("{0}: {1}", options.Type, options.Message);
            ShowMessageCore(options);
        }

        protected abstract void ShowMessageCore(MessageOptions options);
        public abstract void ShowView(ShowViewParameters parameters, ShowViewSource showViewSource);
        /// <summary>Shows a popup action's view as a dialog; accepted runs the action (and closes when it allows).</summary>
        public abstract void ShowPopup(PopupWindowShowAction action, Actions.CustomizePopupWindowParamsEventArgs parameters, Func<Window, bool> accepted, Action cancelled);

        public void ShowViewFromCommonView(View view, ActionBase action = null, Frame frame = null) =>
            ShowView(new ShowViewParameters(view) { TargetWindow = TargetWindow.Default }, new ShowViewSource(frame ?? Application.MainWindow, action));

        public void ShowViewInPopupWindow(View view, Action okDelegate = null, Action cancelDelegate = null, string okButtonCaption = null, string cancelButtonCaption = null)
        {
            ShowView(new ShowViewParameters(view) { TargetWindow = TargetWindow.NewModalWindow }, new ShowViewSource(Application.MainWindow, null));
            // The OK delegate runs at once, right after ShowView, and the cancel delegate and both
            // button captions are ignored; in XAF the OK or cancel delegate runs only when the
            // user closes the popup with that button.
            okDelegate?.Invoke();
        }
    }

    public interface ISecurityStrategyBase
    {
        object User { get; }
        object UserId { get; }
        string UserName { get; }
        bool IsAuthenticated { get; }
    }

    public static class SecuritySystem
    {
        public static ISecurityStrategyBase Instance { get; set; }
        public static object CurrentUser => Instance?.User;
        public static object CurrentUserId => Instance?.UserId;
        public static string CurrentUserName => Instance?.UserName;
    }

    public class ModuleList : List<ModuleBase>
    {
        public T FindModule<T>() where T : ModuleBase => this.OfType<T>().FirstOrDefault();
    }

    public class ObjectSpaceCreatedEventArgs(IObjectSpace objectSpace) : EventArgs
    {
        public IObjectSpace ObjectSpace { get; } = objectSpace;
    }

    public class DatabaseVersionMismatchEventArgs(DatabaseUpdater updater) : EventArgs
    {
        public DatabaseUpdater Updater { get; } = updater;
        public bool Handled { get; set; }
    }

    public class LogonEventArgs(object logonParameters) : EventArgs
    {
        public object LogonParameters { get; } = logonParameters;
    }

    public class ViewCreatedEventArgs(View view) : EventArgs
    {
        public View View { get; } = view;
    }

    public interface IObjectSpaceProvider
    {
        IObjectSpace CreateObjectSpace();
        IObjectSpace CreateUpdatingObjectSpace(bool allowUpdateSchema);
        string ConnectionString { get; }
    }

    public abstract class XafApplication : IDisposable
    {
        private bool configurado;

        protected XafApplication()
        {
            TypesInfo = XafTypesInfo.Instance;
            ServiceProvider = new XafServiceProvider(this);
        }

        public string ApplicationName { get; set; }
        public string ConnectionString { get; set; }
        public ModuleList Modules { get; } = new();
        public IModelApplication Model { get; protected set; }
        public ITypesInfo TypesInfo { get; set; }
        public ISecurityStrategyBase Security { get; set; }
        public IServiceProvider ServiceProvider { get; set; }
        public ShowViewStrategyBase ShowViewStrategy { get; set; }
        public List<IObjectSpaceProvider> ObjectSpaceProviders { get; } = new();
        public Window MainWindow { get; protected set; }
        public int MaxLogonAttemptCount { get; set; } = 3;
        public bool IsLoggedOn { get; protected set; }

        public event EventHandler SetupComplete;
        public event EventHandler<ObjectSpaceCreatedEventArgs> ObjectSpaceCreated;
        public event EventHandler<DatabaseVersionMismatchEventArgs> DatabaseVersionMismatch;
        public event EventHandler<LogonEventArgs> LoggingOn;
        public event EventHandler<LogonEventArgs> LoggedOn;
        public event EventHandler LoggedOff;
        public event EventHandler<ViewCreatedEventArgs> ViewCreated;

        /// <summary>The program's own assemblies whose controllers and business classes the application takes in.</summary>
        public List<Assembly> ControllerAssemblies { get; } = new();

        private readonly HashSet<IObjectSpace> validados = new();

        /// <summary>As XAF's validation module: what a view's object space saves or deletes is checked against its rules before the commit.</summary>
        private void ValidarAoSalvar(View view)
        {
            IObjectSpace os = view?.ObjectSpace;
            if (os == null || !validados.Add(os))
            {
                return;
            }
            os.Committing += (s, e) =>
            {
                foreach (object obj in os.ModifiedObjects.Cast<object>().ToList())
                {
                    DevExpress.Persistent.Validation.Validator.RuleSet.ValidateOrThrow(os, obj, os.IsObjectToDelete(obj) ? DevExpress.Persistent.Validation.DefaultContexts.Delete : DevExpress.Persistent.Validation.DefaultContexts.Save);
                }
            };
            os.Disposed += (s, e) => validados.Remove(os);
        }

        public void Setup()
        {
            if (configurado)
            {
                return;
            }
            configurado = true;
            if (ObjectSpaceProviders.Count == 0 && !string.IsNullOrEmpty(ConnectionString))
            {
                ObjectSpaceProviders.Add(new XPObjectSpaceProvider(ConnectionString, null));
            }
            for (int i = 0; i < Modules.Count; i++)
            {
                foreach (Type requerido in Modules[i].RequiredModuleTypes.Where(t => !Modules.Any(m => m.GetType() == t)))
                {
                    Modules.Add((ModuleBase)Activator.CreateInstance(requerido));
                }
            }
            var manager = new ApplicationModulesManager { Application = this };
            manager.Modules.AddRange(Modules);
            foreach (ModuleBase modulo in Modules)
            {
                modulo.Setup(this);
                modulo.Setup(manager);
                modulo.CustomizeTypesInfo(TypesInfo);
            }
            DevExpress.Xpo.Metadata.XPDictionary.Default.CollectClassInfos(Modules.Select(m => m.GetType().Assembly).Distinct().ToArray());
            Model = ModelBuilder.Build(this);
            SetupComplete?.Invoke(this, EventArgs.Empty);
        }

        public IObjectSpace CreateObjectSpace(Type objectType)
        {
            // The objectType argument is ignored, and the first provider serves every call,
            // throwing when there is none; in XAF the provider registered for that type is chosen.
            IObjectSpace os = ObjectSpaceProviders.First().CreateObjectSpace();
            ObjectSpaceCreated?.Invoke(this, new ObjectSpaceCreatedEventArgs(os));
            return os;
        }

        public IObjectSpace CreateObjectSpace() => CreateObjectSpace(typeof(object));

        /// <summary>Runs the modules' updaters when the database is new or older than the modules (XAF's DatabaseVersionMismatch).</summary>
        public void CheckCompatibility()
        {
            var updater = new DatabaseUpdater(() => ObjectSpaceProviders.First().CreateUpdatingObjectSpace(true), Modules);
            if (!updater.IsUpdateNeeded())
            {
                return;
            }
            var args = new DatabaseVersionMismatchEventArgs(updater);
            DatabaseVersionMismatch?.Invoke(this, args);
            // An unhandled mismatch runs the update here; in XAF, when no handler sets Handled,
            // the application throws instead of updating the database.
            if (!args.Handled)
            {
                updater.Update();
            }
        }

        /// <summary>Logs on with the given parameters through the security strategy; throws when they are refused.</summary>
        public void Logon(object logonParameters)
        {
            LoggingOn?.Invoke(this, new LogonEventArgs(logonParameters));
            if (Security is SecurityStrategy seguranca)
            {
                using IObjectSpace os = CreateObjectSpace(typeof(object));
                seguranca.Logon(os);
            }
            SecuritySystem.Instance = Security;
            IsLoggedOn = true;
            LoggedOn?.Invoke(this, new LogonEventArgs(logonParameters));
        }

        public virtual void LogOff()
        {
            (Security as SecurityStrategy)?.Logoff();
            IsLoggedOn = false;
            MainWindow?.Dispose();
            MainWindow = null;
            LoggedOff?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Exit() => LogOff();

        /// <summary>The controller types of the modules' and the program's assemblies.</summary>
        public IEnumerable<Type> ControllerTypes() => Modules.Select(m => m.GetType().Assembly).Concat(ControllerAssemblies).Distinct()
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
            .Concat(Modules.SelectMany(m => m.AdditionalControllerTypes))
            .Concat(LibraryControllers)
            .Where(t => typeof(Controller).IsAssignableFrom(t) && !typeof(DialogController).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null)
            .Distinct();

        /// <summary>The library's own controllers that every frame gets (navigation, logon, new object, system and reports ones).</summary>
        private static IEnumerable<Type> LibraryControllers => typeof(XafApplication).Assembly.GetTypes()
            .Where(t => typeof(Controller).IsAssignableFrom(t) && !t.IsAbstract && t.IsPublic && t != typeof(DialogController) && !t.ContainsGenericParameters);

        public List<Controller> CreateControllers(Type baseType) =>
            ControllerTypes().Where(baseType.IsAssignableFrom).Select(t => (Controller)Activator.CreateInstance(t)).ToList();

        /// <summary>
        /// The controller is only constructed here, with no application or frame set; in XAF
        /// CreateController&lt;T&gt; ties the new controller to the application.
        /// </summary>
        public T CreateController<T>() where T : Controller, new() => new();

        public Window CreateWindow(TemplateContext context, ICollection<Controller> controllers, bool isMain)
        {
            var lista = CreateControllers(typeof(Controller)).Concat(controllers ?? Array.Empty<Controller>()).ToArray();
            var janela = new Window(this, context, isMain, lista);
            if (isMain)
            {
                MainWindow = janela;
            }
            return janela;
        }

        public Frame CreateFrame(TemplateContext context) => new(this, context, CreateControllers(typeof(Controller)).ToArray());

        /// <summary>
        /// The id argument is ignored, so the popup window gets the same library and program
        /// controllers as any other window, plus the ones given.
        /// </summary>
        public Window CreatePopupWindow(TemplateContext context, string id, params Controller[] controllers) => CreateWindow(context, controllers, false);

        public NestedFrame CreateNestedFrame(ViewItem viewItem, TemplateContext context) =>
            new(this, context, viewItem, CreateControllers(typeof(Controller)).ToArray());

        /// <summary>
        /// View ids are built from the class name alone; in XAF these methods read the class's
        /// default view from the application model, which can name another view.
        /// </summary>
        public string FindDetailViewId(Type objectType) => objectType.Name + "_DetailView";
        public string FindListViewId(Type objectType) => objectType.Name + "_ListView";
        public string FindLookupListViewId(Type objectType) => objectType.Name + "_LookupListView";

        /// <summary>
        /// The list view id and the server-mode flag are ignored, and a plain CollectionSource is
        /// made in both overloads; in XAF they select the view's data access mode.
        /// </summary>
        public CollectionSourceBase CreateCollectionSource(IObjectSpace objectSpace, Type objectType, string listViewId) => new CollectionSource(objectSpace, objectType);
        public CollectionSourceBase CreateCollectionSource(IObjectSpace objectSpace, Type objectType, string listViewId, bool isServerMode) => new CollectionSource(objectSpace, objectType);

        public DetailView CreateDetailView(IObjectSpace objectSpace, object obj, bool isRoot = true) =>
            CreateDetailView(objectSpace, FindDetailViewId(obj.GetType()), isRoot, obj);

        public DetailView CreateDetailView(IObjectSpace objectSpace, string detailViewId, bool isRoot, object obj = null)
        {
            var modelo = Model.Views[detailViewId] as IModelDetailView;
            var view = ViewFactory.CreateDetailView(this, modelo, objectSpace, obj, isRoot);
            ValidarAoSalvar(view);
            ViewCreated?.Invoke(this, new ViewCreatedEventArgs(view));
            return view;
        }

        public DetailView CreateDetailView(IObjectSpace objectSpace, IModelDetailView model, bool isRoot, object obj = null)
        {
            var view = ViewFactory.CreateDetailView(this, model, objectSpace, obj, isRoot);
            ValidarAoSalvar(view);
            ViewCreated?.Invoke(this, new ViewCreatedEventArgs(view));
            return view;
        }

        public ListView CreateListView(IObjectSpace objectSpace, Type objectType, bool isRoot) =>
            CreateListView(FindListViewId(objectType), CreateCollectionSource(objectSpace, objectType, FindListViewId(objectType)), isRoot);

        public ListView CreateListView(string listViewId, CollectionSourceBase collectionSource, bool isRoot)
        {
            var modelo = Model.Views[listViewId] as IModelListView;
            if (!string.IsNullOrEmpty(modelo?.Criteria))
            {
                collectionSource.Criteria["Model"] = DevExpress.Data.Filtering.CriteriaOperator.Parse(modelo.Criteria);
            }
            var view = ViewFactory.CreateListView(this, modelo, collectionSource, isRoot);
            ValidarAoSalvar(view);
            ViewCreated?.Invoke(this, new ViewCreatedEventArgs(view));
            return view;
        }

        public DashboardView CreateDashboardView(IObjectSpace objectSpace, string dashboardViewId, bool isRoot)
        {
            var view = ViewFactory.CreateDashboardView(this, (IModelDashboardView)Model.Views[dashboardViewId], objectSpace, isRoot);
            ValidarAoSalvar(view);
            ViewCreated?.Invoke(this, new ViewCreatedEventArgs(view));
            return view;
        }

        /// <summary>Creates the view a model node describes (detail, list or dashboard).</summary>
        public View CreateView(IModelView model, IObjectSpace objectSpace = null, object obj = null)
        {
            objectSpace ??= CreateObjectSpace(typeof(object));
            return model switch
            {
                IModelDashboardView d => CreateDashboardView(objectSpace, d.Id, true),
                IModelListView l => CreateListView(l.Id, CreateCollectionSource(objectSpace, l.ModelClass.TypeInfo.Type, l.Id), true),
                IModelDetailView dv => CreateDetailView(objectSpace, dv.Id, true, obj ?? objectSpace.CreateObject(dv.ModelClass.TypeInfo.Type)),
                _ => null
            };
        }

        public virtual void Dispose() { }
    }

    /// <summary>Answers the services the project asks the application for (the report storage, the validator).</summary>
    public class XafServiceProvider(XafApplication application) : IServiceProvider
    {
        private readonly Dictionary<Type, object> servicos = new();
        public void Add(Type serviceType, object service) => servicos[serviceType] = service;
        /// <summary>
        /// A service that was never added gives null, and the application passed to the constructor
        /// is not used.
        /// </summary>
        public object GetService(Type serviceType) => servicos.TryGetValue(serviceType, out object s) ? s : null;
    }

    /// <summary>Creates views with their items from their model nodes.</summary>
    public static class ViewFactory
    {
        /// <summary>View item classes by the model interface they are declared for ([ViewItem]).</summary>
        public static Dictionary<Type, Type> ViewItemTypes { get; } = new();

        /// <summary>The Win layer supplies the property editor for a member.</summary>
        public static Func<Type, IModelMemberViewItem, PropertyEditor> PropertyEditorCreator { get; set; }
        public static Func<IModelListView, ListEditor> ListEditorCreator { get; set; }

        public static DetailView CreateDetailView(XafApplication application, IModelDetailView model, IObjectSpace objectSpace, object obj, bool isRoot)
        {
            var view = new DetailView(model, objectSpace, obj, application, isRoot);
            Type tipo = model?.ModelClass?.TypeInfo?.Type ?? obj?.GetType();
            foreach (IModelViewItem item in (IEnumerable<IModelViewItem>)model?.Items ?? Array.Empty<IModelViewItem>())
            {
                ViewItem criado = CreateItem(tipo, item);
                if (criado != null)
                {
                    view.AddItem(criado);
                    criado.CurrentObject = obj;
                }
            }
            return view;
        }

        public static ViewItem CreateItem(Type objectType, IModelViewItem item)
        {
            switch (item)
            {
                case IModelMemberViewItem membro:
                    return PropertyEditorCreator?.Invoke(objectType, membro);
                case IModelStaticText texto:
                    return new StaticText(objectType, texto.Id, texto.Text);
                case IModelStaticImage imagem:
                    return new StaticImage(objectType, imagem.Id, imagem.ImageName);
                default:
                    Type noTipo = (item as ModelNode)?.NodeType;
                    if (noTipo != null && ViewItemTypes.TryGetValue(noTipo, out Type classe))
                    {
                        return (ViewItem)Activator.CreateInstance(classe, item, objectType);
                    }
                    return null;
            }
        }

        public static ListView CreateListView(XafApplication application, IModelListView model, CollectionSourceBase source, bool isRoot)
        {
            var view = new ListView(model, source, application, isRoot);
            view.Editor = ListEditorCreator?.Invoke(model);
            return view;
        }

        public static DashboardView CreateDashboardView(XafApplication application, IModelDashboardView model, IObjectSpace objectSpace, bool isRoot)
        {
            var view = new DashboardView(model, objectSpace, application, isRoot);
            foreach (IModelViewItem item in (IEnumerable<IModelViewItem>)model?.Items ?? Array.Empty<IModelViewItem>())
            {
                ViewItem criado = CreateItem(null, item);
                if (criado != null)
                {
                    view.AddItem(criado);
                }
            }
            return view;
        }
    }
}

namespace DevExpress.ExpressApp.Xpo
{
    public class XPObjectSpaceProvider : IObjectSpaceProvider
    {
        private IDataLayer camada;

        /// <summary>
        /// The connection argument is ignored, so the data layer is always built from the
        /// connection string.
        /// </summary>
        public XPObjectSpaceProvider(string connectionString, System.Data.IDbConnection connection)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// threadSafe is ignored, so no thread-safe data layer is made.
        /// </summary>
        public XPObjectSpaceProvider(string connectionString, System.Data.IDbConnection connection, bool threadSafe) : this(connectionString, connection) { }

        public string ConnectionString { get; }
        /// <summary>
        /// The data layer is created on first use with AutoCreateOption.DatabaseAndSchema, so any
        /// object space from this provider may create the database and its tables.
        /// </summary>
        public IDataLayer DataLayer => camada ??= XpoDefault.GetDataLayer(ConnectionString, AutoCreateOption.DatabaseAndSchema);
        public IObjectSpace CreateObjectSpace() => new XPObjectSpace(XafTypesInfo.Instance, new UnitOfWork(DataLayer));
        /// <summary>
        /// allowUpdateSchema is ignored, and an ordinary object space comes back; in XAF the flag
        /// decides whether the updating object space may change the schema.
        /// </summary>
        public IObjectSpace CreateUpdatingObjectSpace(bool allowUpdateSchema) => CreateObjectSpace();
    }

    public static class XpoTypesInfoHelper
    {
        public static XpoTypeInfoSource GetXpoTypeInfoSource() => new();
    }

    public class XpoTypeInfoSource
    {
        public DevExpress.Xpo.Metadata.XPDictionary XPDictionary => DevExpress.Xpo.Metadata.XPDictionary.Default;
    }
}
