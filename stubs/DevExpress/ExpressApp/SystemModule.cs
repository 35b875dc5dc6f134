// Stand-in for DevExpress XAF (DevExpress.ExpressApp.SystemModule, .ReportsV2): the system controllers the program reaches
// (navigation, logon, new object, action containers) and the reports module with its report storage and data source helper.
using System.Collections;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Templates;

namespace DevExpress.ExpressApp.SystemModule
{
    public sealed class SystemModule : ModuleBase { }

    /// <summary>The navigation action of the main window: one item per model navigation item; executing one shows its view.</summary>
    public class ShowNavigationItemController : WindowController
    {
        public ShowNavigationItemController()
        {
            TargetWindowType = WindowType.Main;
            ShowNavigationItemAction = new SingleChoiceAction(this, "ShowNavigationItem", "ViewsNavigation") { Caption = "Navegação", ItemType = SingleChoiceActionItemType.ItemIsMode };
            ShowNavigationItemAction.Execute += Mostrar;
        }

        public SingleChoiceAction ShowNavigationItemAction { get; }

        protected override void OnActivated()
        {
            base.OnActivated();
            ShowNavigationItemAction.Items.Clear();
            var raiz = ((IModelApplicationNavigationItems)Application.Model).NavigationItems;
            foreach (IModelNavigationItem item in raiz.Items)
            {
                ShowNavigationItemAction.Items.Add(Item(item));
            }
        }

        private static ChoiceActionItem Item(IModelNavigationItem modelo)
        {
            var item = new ChoiceActionItem(modelo.Id, modelo.Caption, modelo) { ImageName = modelo.ImageName };
            foreach (IModelNavigationItem filho in modelo.Items)
            {
                item.Items.Add(Item(filho));
            }
            return item;
        }

        private void Mostrar(object sender, SingleChoiceActionExecuteEventArgs e)
        {
            if ((e.SelectedChoiceActionItem?.Data as IModelNavigationItem)?.View is IModelView vista && e.ShowViewParameters.CreatedView == null)
            {
                e.ShowViewParameters.CreatedView = Application.CreateView(vista);
                e.ShowViewParameters.TargetWindow = TargetWindow.Current;
            }
        }
    }

    /// <summary>The logon window's accept and cancel actions.</summary>
    public class LogonController : WindowController
    {
        public LogonController()
        {
            AcceptAction = new SimpleAction(this, "Logon", "PopupActions") { Caption = "Entrar", ActionMeaning = ActionMeaning.Accept };
            CancelAction = new SimpleAction(this, "Cancel", "PopupActions") { Caption = "Cancelar", ActionMeaning = ActionMeaning.Cancel };
        }

        public SimpleAction AcceptAction { get; }
        public SimpleAction CancelAction { get; }
        protected internal override bool Serve() => Frame?.Context == TemplateContext.LogonWindow;
    }

    public class ObjectCreatedEventArgs(object createdObject, IObjectSpace objectSpace) : EventArgs
    {
        public object CreatedObject { get; } = createdObject;
        public IObjectSpace ObjectSpace { get; } = objectSpace;
    }

    /// <summary>The "New" action of object views: creates an object of the view's type and shows it in a detail view.</summary>
    public class NewObjectViewController : ViewController<ObjectView>
    {
        public NewObjectViewController()
        {
            NewObjectAction = new SingleChoiceAction(this, "New", "ObjectsCreation") { Caption = "Novo", ImageName = "MenuBar_New", ItemType = SingleChoiceActionItemType.ItemIsOperation };
            NewObjectAction.Execute += Criar;
        }

        public SingleChoiceAction NewObjectAction { get; }
        public event EventHandler<ObjectCreatedEventArgs> ObjectCreated;

        protected override void OnActivated()
        {
            base.OnActivated();
            NewObjectAction.Items.Clear();
            if (View.ObjectTypeInfo != null)
            {
                // This stub offers a single item, the view's own type, whereas XAF's New action
                // also lists the creatable descendants of that type.
                NewObjectAction.Items.Add(new ChoiceActionItem(View.ObjectTypeInfo.Name, View.ObjectTypeInfo.Type));
            }
            NewObjectAction.Active.SetItemValue("AllowNew", View.AllowNew && View.ObjectTypeInfo?.IsPersistent == true);
        }

        private void Criar(object sender, SingleChoiceActionExecuteEventArgs e)
        {
            Type tipo = (e.SelectedChoiceActionItem?.Data as Type) ?? View.ObjectTypeInfo.Type;
            // A nested list creates in its owner's object space and adds the object to the owner's collection.
            var fonte = (View as ListView)?.CollectionSource as PropertyCollectionSource;
            IObjectSpace os = fonte != null ? View.ObjectSpace : Application.CreateObjectSpace(tipo);
            object novo = os.CreateObject(tipo);
            fonte?.Colecao?.Add(novo);
            ObjectCreated?.Invoke(this, new ObjectCreatedEventArgs(novo, os));
            e.ShowViewParameters.CreatedView = Application.CreateDetailView(os, novo, fonte == null);
            e.ShowViewParameters.TargetWindow = TargetWindow.NewModalWindow;
        }
    }

    /// <summary>Opens the list's current object in a detail view when its row is double-clicked.</summary>
    public class ListViewProcessCurrentObjectController : ViewController<ListView>
    {
        public ListViewProcessCurrentObjectController()
        {
            ProcessCurrentObjectAction = new SimpleAction(this, "ListViewShowObject", "ListView") { Caption = "Abrir", SelectionDependencyType = SelectionDependencyType.RequireSingleObject };
            ProcessCurrentObjectAction.Execute += Abrir;
        }

        public SimpleAction ProcessCurrentObjectAction { get; }

        protected override void OnViewControlsCreated()
        {
            base.OnViewControlsCreated();
            if (View.Editor != null)
            {
                View.Editor.ProcessSelectedItem -= Processar;
                View.Editor.ProcessSelectedItem += Processar;
            }
        }

        private void Processar(object sender, EventArgs e)
        {
            object atual = View.CurrentObject;
            if (atual == null) return;
            ProcessCurrentObjectAction.DoExecute();
            // The detail view saved in its own object space: the list shows the object as saved.
            if (View?.IsRoot == true && View.ObjectSpace is DevExpress.ExpressApp.Xpo.XPObjectSpace os) { os.ReloadObject(atual); View.Refresh(); }
        }

        private void Abrir(object sender, SimpleActionExecuteEventArgs e)
        {
            // A root list opens the object in its own object space; a nested list shares its owner's.
            IObjectSpace os = View.IsRoot ? Application.CreateObjectSpace(View.ObjectTypeInfo.Type) : View.ObjectSpace;
            e.ShowViewParameters.CreatedView = Application.CreateDetailView(os, os.GetObject(View.CurrentObject), View.IsRoot);
            e.ShowViewParameters.TargetWindow = TargetWindow.NewModalWindow;
        }
    }

    public class CustomRegisterActionInContainerEventArgs(ActionBase action, IActionContainer container) : HandledEventArgs
    {
        public ActionBase Action { get; } = action;
        public IActionContainer Container { get; } = container;
    }

    /// <summary>Places the frame's actions in the window's action containers (the Win templates ask it which actions to show).</summary>
    public class FillActionContainersController : WindowController
    {
        public event EventHandler<CustomRegisterActionInContainerEventArgs> CustomRegisterActionInContainer;

        /// <summary>Whether the action may be placed in the container (a handler may refuse it).</summary>
        public bool Register(ActionBase action, IActionContainer container)
        {
            var args = new CustomRegisterActionInContainerEventArgs(action, container);
            CustomRegisterActionInContainer?.Invoke(this, args);
            return !args.Handled;
        }
    }
}

namespace DevExpress.ExpressApp.Templates
{
    public interface IActionContainer
    {
        string ContainerId { get; }
        void Register(Actions.ActionBase action);
    }
}

namespace DevExpress.ExpressApp.ReportsV2
{
    public interface IReportStorage
    {
        DevExpress.XtraReports.UI.XtraReport LoadReport(IReportDataV2 reportData);
    }

    public interface IReportDataV2
    {
        string DisplayName { get; }
        byte[] Content { get; }
        Type DataType { get; }
        bool IsInplaceReport { get; }
    }

    public interface IReportDataV2Writable
    {
        void SetContent(byte[] content);
        void SetDisplayName(string displayName);
    }

    /// <summary>Reads a stored report's layout into a report.</summary>
    public class ReportStorageBase : IReportStorage
    {
        public DevExpress.XtraReports.UI.XtraReport LoadReport(IReportDataV2 reportData)
        {
            var report = new DevExpress.XtraReports.UI.XtraReport();
            using (var conteudo = new MemoryStream(reportData.Content ?? Array.Empty<byte>()))
            {
                report.LoadLayoutFromXml(conteudo);
            }
            report.DisplayName = reportData.DisplayName;
            return report;
        }
    }

    public static class ReportDataProvider
    {
        public static IReportStorage ReportsStorage { get; set; } = new ReportStorageBase();
        public static IReportStorage GetReportStorage(IServiceProvider serviceProvider) => serviceProvider?.GetService(typeof(IReportStorage)) as IReportStorage ?? ReportsStorage;
    }

    public sealed class ReportsModuleV2 : ModuleBase
    {
        public ReportsModuleV2() => AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.ReportDataV2));
        public override void Setup(XafApplication application) { base.Setup(application); DevExpress.XtraReports.UI.XtraReport.Application = application; }
        public ReportDataSourceHelper ReportsDataSourceHelper { get; } = new();
        public Type ReportDataType { get; set; } = typeof(DevExpress.Persistent.BaseImpl.ReportDataV2);
        /// <summary>
        /// When the list holds no reports module, this stub hands back one shared instance, whereas
        /// XAF's FindReportsModule gives null.
        /// </summary>
        public static ReportsModuleV2 FindReportsModule(ModuleList modules) => modules.FindModule<ReportsModuleV2>() ?? Compartilhado;
        internal static readonly ReportsModuleV2 Compartilhado = new();
    }

    public abstract class DataSourceBase
    {
        public CriteriaOperator Criteria { get; private set; }
        public Type ObjectType { get; set; }
        public Type DataType { get => ObjectType; set => ObjectType = value; }
        public void SetCriteria(CriteriaOperator criteria) => Criteria = criteria;
    }

    /// <summary>The data source of a report: the objects of its type that its criteria allow.</summary>
    public class CollectionDataSource : DataSourceBase { }

    public class CustomSetCriteriaEventArgs(object dataSource, CriteriaOperator criteria) : HandledEventArgs
    {
        public object DataSource { get; } = dataSource;
        public CriteriaOperator Criteria { get; } = criteria;
    }

    public class CustomSetupReportDataSourceEventArgs(DevExpress.XtraReports.UI.XtraReport report) : HandledEventArgs
    {
        public DevExpress.XtraReports.UI.XtraReport Report { get; } = report;
    }

    public class BeforeShowPreviewEventArgs(DevExpress.XtraReports.UI.XtraReport report) : EventArgs
    {
        public DevExpress.XtraReports.UI.XtraReport Report { get; } = report;
    }

    /// <summary>Prepares a report's data before printing: its criteria (through the handlers) and its data source.</summary>
    public class ReportDataSourceHelper
    {
        public event EventHandler<CustomSetCriteriaEventArgs> CustomSetCriteria;
        public event EventHandler<CustomSetupReportDataSourceEventArgs> CustomSetupReportDataSource;
        public event EventHandler<BeforeShowPreviewEventArgs> BeforeShowPreview;

        public void SetupBeforePrint(DevExpress.XtraReports.UI.XtraReport report, object parametersObject, CriteriaOperator criteria, bool canApplyCriteria, SortProperty[] sortProperty, bool isSingleObject)
        {
            var fonte = report.DataSource as DataSourceBase ?? new CollectionDataSource { ObjectType = Type.GetType((string)report.Layout.Root.Attribute("ObjectTypeName") ?? "") };
            var args = new CustomSetCriteriaEventArgs(fonte, criteria);
            CustomSetCriteria?.Invoke(this, args);
            if (!args.Handled)
            {
                fonte.SetCriteria(criteria);
            }
            if (report.DataSource == null)
            {
                report.DataSource = fonte;
            }
            var setup = new CustomSetupReportDataSourceEventArgs(report);
            CustomSetupReportDataSource?.Invoke(this, setup);
            BeforeShowPreview?.Invoke(this, new BeforeShowPreviewEventArgs(report));
        }
    }

    public class SortProperty(string propertyName) { public string PropertyName { get; } = propertyName; }
}

namespace DevExpress.ExpressApp.SystemModule
{
    public class CustomizeWindowStatusMessagesEventArgs(List<string> statusMessages) : EventArgs
    {
        public List<string> StatusMessages { get; } = statusMessages;
    }

    /// <summary>The window's caption and status messages (the logged-on user and what handlers add).</summary>
    public class WindowTemplateController : WindowController
    {
        public event EventHandler<CustomizeWindowStatusMessagesEventArgs> CustomizeWindowStatusMessages;

        public List<string> StatusMessages()
        {
            var mensagens = new List<string>();
            if (SecuritySystem.CurrentUserName is string usuario)
            {
                mensagens.Add("Usuário: " + usuario);
            }
            CustomizeWindowStatusMessages?.Invoke(this, new CustomizeWindowStatusMessagesEventArgs(mensagens));
            return mensagens;
        }
    }
}


namespace DevExpress.ExpressApp.Win.SystemModule
{
    /// <summary>The built-in "About" action: the application's name and version.</summary>
    public class AboutInfoController : WindowController
    {
        public AboutInfoController()
        {
            TargetWindowType = WindowType.Main;
            AboutInfoAction = new SimpleAction(this, "About", "About") { Caption = "Sobre" };
            // This stub only shows the name and the entry assembly's version as a message, whereas
            // XAF's About action opens an About window.
            AboutInfoAction.Execute += (s, e) => Application.ShowViewStrategy.ShowMessage($"{Application.ApplicationName} {System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version}", InformationType.Info);
        }
        public SimpleAction AboutInfoAction { get; }
    }

    public class EditModelController : WindowController
    {
        public EditModelController()
        {
            EditModelAction = new SimpleAction(this, "EditModel", "Tools") { Caption = "Editar modelo" };
            // This stub only shows a warning, whereas XAF's Edit Model action opens the Model
            // Editor on the application model.
            EditModelAction.Execute += (s, e) => Application.ShowViewStrategy.ShowMessage("O editor do modelo não faz parte desta versão.", InformationType.Warning);
        }
        public SimpleAction EditModelAction { get; }
    }

    public class ConfigureSkinController : WindowController
    {
        public ConfigureSkinController()
        {
            ConfigureSkinAction = new SimpleAction(this, "ConfigureSkin", "Appearance") { Caption = "Aparência" };
            // This stub only shows a message, whereas XAF's skin action lets the user choose among
            // skins.
            ConfigureSkinAction.Execute += (s, e) => Application.ShowViewStrategy.ShowMessage("A aparência segue o tema do sistema.", InformationType.Info);
        }
        public SimpleAction ConfigureSkinAction { get; }
    }
}

namespace DevExpress.ExpressApp.Validation.AllContextsView
{
    /// <summary>Validates the current object of the view in every context and shows the broken rules.</summary>
    public class ShowAllContextsController : ViewController
    {
        public ShowAllContextsController()
        {
            ValidateAction = new SimpleAction(this, "ShowAllContexts", "RecordEdit") { Caption = "Validar", SelectionDependencyType = SelectionDependencyType.RequireSingleObject };
            ValidateAction.Execute += (s, e) =>
            {
                // This stub checks only the Save and Delete contexts and shows the joined error
                // text as a message, whereas XAF's Validate action covers every context the rules
                // declare and lists the broken rules in a view.
                var erros = new[] { DevExpress.Persistent.Validation.DefaultContexts.Save, DevExpress.Persistent.Validation.DefaultContexts.Delete }
                    .Select(c => DevExpress.Persistent.Validation.Validator.RuleSet.ValidateTarget(ObjectSpace, e.CurrentObject, c).GetFormattedErrorMessage())
                    .Where(m => m.Length > 0).ToList();
                Application.ShowViewStrategy.ShowMessage(erros.Count == 0 ? "Nenhum problema encontrado." : string.Join(Environment.NewLine, erros), erros.Count == 0 ? InformationType.Success : InformationType.Warning);
            };
        }
        public SimpleAction ValidateAction { get; }
    }
}

namespace DevExpress.ExpressApp.CodeAnalysis { internal static class NamespaceMarker { } }
namespace DevExpress.ExpressApp.Layout { internal static class NamespaceMarker { } }
namespace DevExpress.ExpressApp.Win.Templates { internal static class NamespaceMarker { } }
namespace DevExpress.ExpressApp.Win.Controls
{
    /// <summary>A tree of objects (the list control of tree-like lists).</summary>
    public class ObjectTreeList : DevExpress.XtraTreeList.TreeList { }
}

namespace DevExpress.ExpressApp.SystemModule
{
    /// <summary>Reloads the view's objects from the database.</summary>
    public class RefreshController : ViewController
    {
        public RefreshController()
        {
            RefreshAction = new SimpleAction(this, "Refresh", "View") { Caption = "Atualizar" };
            RefreshAction.Execute += (s, e) =>
            {
                ObjectSpace?.Refresh();
                View?.Refresh();
            };
        }
        public SimpleAction RefreshAction { get; }
    }

    /// <summary>Deletes the selected objects once the user confirms; a root view saves at once (a detail view then closes).</summary>
    public class DeleteObjectsViewController : ViewController<ObjectView>
    {
        public DeleteObjectsViewController()
        {
            DeleteAction = new SimpleAction(this, "Delete", "Edit") { Caption = "Excluir", ConfirmationMessage = "Deseja excluir o(s) registro(s) selecionado(s)?", SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects };
            DeleteAction.Execute += (s, e) =>
            {
                ObjectSpace.Delete(e.SelectedObjects);
                if (View.IsRoot)
                {
                    ObjectSpace.CommitChanges();
                }
                if (View.IsRoot && View is DetailView)
                {
                    View.Close();
                }
                else
                {
                    View.Refresh();
                }
            };
        }
        public SimpleAction DeleteAction { get; }
    }

    /// <summary>"Vincular" and "Desvincular" of a nested list whose collection is many-to-many or not aggregated: existing objects
    /// that the collection does not hold (and its DataSourceCriteria allows) are added to it, the selected ones taken out without
    /// being deleted; the master's save keeps both.</summary>
    public class LinkUnlinkController : ViewController<ListView>
    {
        public LinkUnlinkController()
        {
            LinkAction = new PopupWindowShowAction(this, "Link", "Link") { Caption = "Vincular" };
            LinkAction.CustomizePopupWindowParams += (s, e) =>
            {
                var fonte = (PropertyCollectionSource)View.CollectionSource;
                Type tipo = fonte.ObjectTypeInfo.Type;
                IObjectSpace os = Application.CreateObjectSpace(tipo);
                string id = Application.FindLookupListViewId(tipo);
                var chaves = Colecao.Cast<object>().Select(ObjectSpace.GetKeyValue).ToList();
                var cs = Application.CreateCollectionSource(os, tipo, id);
                cs.Criteria["Link"] = CriteriaOperator.And(CriteriaOperator.Parse(fonte.MemberInfo.FindAttribute<DevExpress.Persistent.Base.DataSourceCriteriaAttribute>()?.DataSourceCriteria),
                    chaves.Count == 0 ? null : new NotOperator(new InOperator(fonte.ObjectTypeInfo.KeyMember.Name, chaves)));
                e.View = Application.CreateListView(id, cs, true);
                e.DialogController.SaveOnAccept = false;
            };
            LinkAction.Execute += (s, e) =>
            {
                foreach (object objeto in e.PopupWindowViewSelectedObjects)
                {
                    Colecao.Add(ObjectSpace.GetObject(objeto));
                }
            };
            UnlinkAction = new SimpleAction(this, "Unlink", "Link") { Caption = "Desvincular", SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects };
            UnlinkAction.Execute += (s, e) =>
            {
                foreach (object objeto in e.SelectedObjects.Cast<object>().ToList())
                {
                    Colecao.Remove(objeto);
                }
            };
        }

        public PopupWindowShowAction LinkAction { get; }
        public SimpleAction UnlinkAction { get; }

        private IList Colecao => ((PropertyCollectionSource)View.CollectionSource).Colecao;

        protected override void OnActivated()
        {
            base.OnActivated();
            var membro = (View.CollectionSource as PropertyCollectionSource)?.MemberInfo;
            bool ligavel = membro is { IsAssociation: true } && (!membro.IsAggregated || membro.AssociatedMemberInfo?.IsList == true);
            LinkAction.Active["Link"] = ligavel;
            UnlinkAction.Active["Link"] = ligavel;
        }
    }

    /// <summary>Searches a list: "Pesquisar" keeps the rows whose visible text members contain what was typed; empty shows all.</summary>
    public class FilterController : ViewController<ListView>
    {
        public FilterController()
        {
            FullTextFilterAction = new ParametrizedAction(this, "FullTextSearch", "FullTextSearch", typeof(string)) { Caption = "Pesquisar" };
            FullTextFilterAction.Execute += (s, e) =>
            {
                string texto = e.ParameterCurrentValue as string;
                View.CollectionSource.Criteria.Remove("SearchCriteria");
                if (!string.IsNullOrWhiteSpace(texto))
                {
                    View.CollectionSource.Criteria["SearchCriteria"] = CriteriaOperator.Or(View.ObjectTypeInfo.Members.Where(m => m.IsPersistent && m.IsVisible).Select(Texto).Where(c => c != null)
                        .Select(c => (CriteriaOperator)new FunctionOperator(FunctionOperatorType.Contains, new OperandProperty(c), new OperandValue(texto.Trim()))));
                }
                View.Refresh();
            };
        }
        public ParametrizedAction FullTextFilterAction { get; }

        /// <summary>The path of the text a member shows: a text member itself, a reference its class's default property (as the grid shows it).</summary>
        private static string Texto(DevExpress.ExpressApp.DC.IMemberInfo membro)
        {
            string caminho = membro.Name;
            for (int nivel = 0; nivel < 3 && typeof(DevExpress.Xpo.IXPSimpleObject).IsAssignableFrom(membro.MemberType) && membro.MemberTypeInfo.DefaultMember is { } padrao; nivel++)
            {
                membro = padrao;
                caminho += "." + padrao.Name;
            }
            return membro.MemberType == typeof(string) ? caminho : null;
        }
    }

    /// <summary>Arranging a dashboard's items (the layout here is fixed).</summary>
    public class DashboardCustomizationController : ViewController<DashboardView>
    {
        public DashboardCustomizationController()
        {
            OrganizeDashboardAction = new SimpleAction(this, "OrganizeDashboard", "View") { Caption = "Organizar painel" };
            // This stub only shows a message, whereas XAF's Organize Dashboard action opens a
            // dialog where the user arranges the dashboard's items.
            OrganizeDashboardAction.Execute += (s, e) => Application.ShowViewStrategy.ShowMessage("A disposição do painel é fixa nesta versão.", InformationType.Info);
        }
        public SimpleAction OrganizeDashboardAction { get; }
    }
}

namespace DevExpress.ExpressApp.ReportsV2
{
    /// <summary>"Show in report": one item per stored report of the view's type; the chosen one is printed for the selected objects into a PDF that opens.</summary>
    public class PrintSelectionBaseController : ViewController<ObjectView>
    {
        public PrintSelectionBaseController()
        {
            ShowInReportAction = new SingleChoiceAction(this, "ShowInReportV2", "Reports") { Caption = "Mostrar em relatório", ItemType = SingleChoiceActionItemType.ItemIsOperation, SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects };
            ShowInReportAction.Execute += Imprimir;
        }

        public SingleChoiceAction ShowInReportAction { get; }

        protected override void OnActivated()
        {
            base.OnActivated();
            ShowInReportAction.Items.Clear();
            string tipo = View.ObjectTypeInfo?.FullName;
            foreach (var relatorio in ObjectSpace.GetObjects<DevExpress.Persistent.BaseImpl.ReportDataV2>().Where(r => r.DataTypeName == tipo))
            {
                ShowInReportAction.Items.Add(new ChoiceActionItem(relatorio.DisplayName, relatorio));
            }
        }

        private void Imprimir(object sender, SingleChoiceActionExecuteEventArgs e)
        {
            var dados = (DevExpress.Persistent.BaseImpl.ReportDataV2)e.SelectedChoiceActionItem.Data;
            var relatorio = ReportDataProvider.GetReportStorage(Application.ServiceProvider).LoadReport(dados);
            relatorio.DataSource = e.SelectedObjects;
            string arquivo = Path.Combine(Path.GetTempPath(), dados.DisplayName + ".pdf");
            // This stub writes the report to a PDF file in the temporary folder named after the
            // report, whereas XAF's Show in Report action opens the report in a preview window.
            relatorio.ExportToPdf(arquivo);
            // The preview is the system's PDF viewer; with none (as on a bare Linux), the file's place is told.
            try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(arquivo) { UseShellExecute = true }); }
            catch (System.ComponentModel.Win32Exception) { Application.ShowViewStrategy.ShowMessage($"Relatório gravado em {arquivo}", InformationType.Info); }
        }
    }
}

namespace DevExpress.ExpressApp.Win.Layout
{
    public class XafLayoutControlItem : DevExpress.XtraLayout.LayoutControlItem { }
}

namespace DevExpress.Persistent.Base
{
    /// <summary>Replaces {Property.Path} in a text with the object's values.</summary>
    public static class ObjectFormatter
    {
        public static string Format(string format, object obj) =>
            format == null ? null : System.Text.RegularExpressions.Regex.Replace(format, @"\{([^{}]+)\}", m =>
                obj == null ? "" : Convert.ToString(DevExpress.Data.Filtering.CriteriaOperator.Parse(m.Groups[1].Value).Evaluate(obj)));
    }
}

namespace DevExpress.Persistent.Base.General
{
    public interface ISupportNotifications
    {
        DateTime? AlarmTime { get; set; }
        bool IsPostponed { get; set; }
        string NotificationMessage { get; }
        object UniqueId { get; }
    }
}
