// Stand-in for DevExpress XAF (DevExpress.ExpressApp): application, modules, object spaces and updaters, written from the project's callers.
using System.Collections;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Updating;

namespace DevExpress.ExpressApp
{
    public interface IObjectSpace : IDisposable
    {
        bool IsModified { get; }
        IList ModifiedObjects { get; }
        ITypesInfo TypesInfo { get; }
        event EventHandler Committed;
        event EventHandler<System.ComponentModel.CancelEventArgs> Committing;
        event EventHandler<ObjectChangedEventArgs> ObjectChanged;
        event EventHandler Disposed;
        event EventHandler Reloaded;
        T CreateObject<T>();
        object CreateObject(Type type);
        IList<T> GetObjects<T>();
        IList<T> GetObjects<T>(CriteriaOperator criteria);
        IList<T> GetObjects<T>(CriteriaOperator criteria, bool inTransaction);
        IList GetObjects(Type type, CriteriaOperator criteria);
        IList GetObjects(Type type);
        int GetObjectsCount(Type objectType, CriteriaOperator criteria = null);
        T FirstOrDefault<T>(System.Linq.Expressions.Expression<Func<T, bool>> criteriaExpression);
        T FirstOrDefault<T>(System.Linq.Expressions.Expression<Func<T, bool>> criteriaExpression, bool inTransaction);
        T FindObject<T>(CriteriaOperator criteria);
        T FindObject<T>(CriteriaOperator criteria, bool inTransaction);
        object FindObject(Type objectType, CriteriaOperator criteria);
        T GetObjectByKey<T>(object key);
        object GetObjectByKey(Type objectType, object key);
        T GetObject<T>(T obj);
        object GetObject(object obj);
        object GetKeyValue(object obj);
        string GetKeyValueAsString(object obj);
        bool IsNewObject(object obj);
        bool IsObjectToDelete(object obj);
        void Delete(object obj);
        void CommitChanges();
        void Rollback();
        void Rollback(bool askConfirmation);
        void Refresh();
        IQueryable<T> GetObjectsQuery<T>(bool inTransaction = false);
    }

    public class ObjectChangedEventArgs(object obj, string propertyName, object oldValue, object newValue) : EventArgs
    {
        public object Object { get; } = obj;
        public string PropertyName { get; } = propertyName;
        public object OldValue { get; } = oldValue;
        public object NewValue { get; } = newValue;
        public DevExpress.Xpo.Metadata.XPMemberInfo MemberInfo { get; set; }
    }

    public interface IXafEntityObject
    {
        void OnCreated();
        void OnSaving();
        void OnLoaded();
    }

    public interface IObjectSpaceLink
    {
        IObjectSpace ObjectSpace { get; set; }
    }

    public class UserFriendlyException : Exception
    {
        public UserFriendlyException(string message) : base(message) { }
        public UserFriendlyException(Exception innerException) : base(innerException.Message, innerException) { }
    }

    public interface IAuthenticationStandard
    {
    }

    public abstract class AuthenticationBase
    {
        public abstract object Authenticate(IObjectSpace objectSpace);
        public virtual void Logoff() { }
        public virtual void ClearSecuredLogonParameters() { }
        public virtual void SetLogonParameters(object logonParameters) { }
        public virtual IList<Type> GetBusinessClasses() => new List<Type>();
        public virtual bool AskLogonParametersViaUI => true;
        public virtual object LogonParameters => null;
        public virtual bool IsLogoffEnabled => false;
    }

    public class ApplicationModulesManager
    {
        public XafApplication Application { get; set; }
        public List<ModuleBase> Modules { get; } = new();
    }

    public abstract class ModuleBase
    {
        public List<Type> AdditionalExportedTypes { get; } = new();
        public List<Type> RequiredModuleTypes { get; } = new();
        public List<Type> AdditionalControllerTypes { get; } = new();
        public XafApplication Application { get; private set; }
        public virtual IEnumerable<ModuleUpdater> GetModuleUpdaters(IObjectSpace objectSpace, Version versionFromDB) => Array.Empty<ModuleUpdater>();
        public virtual void Setup(XafApplication application) { Application = application; }
        public virtual void Setup(ApplicationModulesManager moduleManager) { Application = moduleManager.Application; }
        public virtual void CustomizeTypesInfo(ITypesInfo typesInfo) { }
    }
}

namespace DevExpress.Persistent.Base
{
    public static class ReflectionHelper
    {
        public static Type FindType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName, false)).FirstOrDefault(t => t != null);
        }
    }
}

namespace DevExpress.ExpressApp.Updating
{
    public class ModuleUpdater(IObjectSpace objectSpace, Version currentDBVersion)
    {
        protected IObjectSpace ObjectSpace { get; } = objectSpace;
        protected Version CurrentDBVersion { get; } = currentDBVersion;
        public virtual void UpdateDatabaseBeforeUpdateSchema() { }
        public virtual void UpdateDatabaseAfterUpdateSchema() { }
    }
}



namespace DevExpress.ExpressApp.Security
{
    public sealed class SecurityModule : ModuleBase { }

    public static class SecurityDefaults
    {
        public const string PasswordAuthentication = "Password";
        public const string WindowsAuthentication = "Windows";
        public const string WindowsAuthenticationProviderName = "Windows";
    }

    public interface IAuthenticationStandardUser
    {
        string UserName { get; set; }
        bool ChangePasswordOnFirstLogon { get; set; }
        bool ComparePassword(string password);
        void SetPassword(string password);
    }

    public interface ISecurityUserLoginInfo
    {
        string LoginProviderName { get; }
        string ProviderUserKey { get; }
        object User { get; }
    }

    public interface ISecurityUserWithLoginInfo
    {
        ISecurityUserLoginInfo CreateUserLoginInfo(string loginProviderName, string providerUserKey);
    }

    public interface IOAuthSecurityUser
    {
        IEnumerable<ISecurityUserLoginInfo> UserLogins { get; }
    }
}

namespace DevExpress.ExpressApp.ConditionalAppearance
{
    public sealed class ConditionalAppearanceModule : ModuleBase { }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = true)]
    public sealed class AppearanceAttribute(string id) : Attribute
    {
        public AppearanceAttribute(string id, string criteria) : this(id) { Criteria = criteria; }
        public AppearanceAttribute(string id, DevExpress.ExpressApp.Editors.AppearanceItemType appearanceItemType, string criteria) : this(id, criteria) { AppearanceItemType = appearanceItemType.ToString(); }
        public string Id { get; } = id;
        public string AppearanceItemType { get; set; } = "ViewItem";
        public string TargetItems { get; set; }
        public string Criteria { get; set; }
        public string Context { get; set; } = "Any";
        public bool Enabled { get; set; } = true;
        public string Method { get; set; }
        public int Priority { get; set; }
        public DevExpress.ExpressApp.Editors.ViewItemVisibility Visibility { get; set; } = DevExpress.ExpressApp.Editors.ViewItemVisibility.Show;
        public string BackColor { get; set; }
        public string FontColor { get; set; }
        public FontStyle FontStyle { get; set; }
    }
}

namespace DevExpress.ExpressApp.Editors
{
    public enum ViewItemVisibility { Show, Hide, ShowEmptySpace }
    public enum AppearanceItemType { ViewItem, Action, LayoutItem }
}

namespace DevExpress.ExpressApp.Validation
{
    public sealed class ValidationModule : ModuleBase { }

    public static class ValidationRulesRegistrator
    {
        public static readonly List<(Type Rule, Type Properties)> Rules = new();
        /// <summary>
        /// moduleManager is ignored in this stub; the pair only goes into this static list, shared
        /// by the whole process.
        /// </summary>
        public static void RegisterRule(ApplicationModulesManager moduleManager, Type ruleType, Type propertiesType) => Rules.Add((ruleType, propertiesType));
    }
}

namespace DevExpress.ExpressApp.Dashboards { public sealed class DashboardsModule : ModuleBase { } }
namespace DevExpress.ExpressApp.Office { public sealed class OfficeModule : ModuleBase { } }
namespace DevExpress.ExpressApp.TreeListEditors { public class TreeListEditorsModuleBase : ModuleBase { } }
namespace DevExpress.ExpressApp.Scheduler { public class SchedulerModuleBase : ModuleBase { } }
namespace DevExpress.ExpressApp.Notifications { public sealed class NotificationsModule : ModuleBase { } }
namespace DevExpress.ExpressApp.Filtering { internal static class NamespaceMarker { } }
namespace DevExpress.ExpressApp.ApplicationBuilder { internal static class NamespaceMarker { } }
namespace DevExpress.ExpressApp.Utils { internal static class NamespaceMarker { } }
namespace DevExpress.ExpressApp.Actions { internal static class NamespaceMarker { } }

namespace DevExpress.ExpressApp.Xpo
{
    public static class CalculatedPersistentAliasHelper
    {
        /// <summary>
        /// Empty in this stub. In XAF this call sets up members declared with PersistentAlias as
        /// calculated members; here they get nothing.
        /// </summary>
        public static void CustomizeTypesInfo(ITypesInfo typesInfo) { }
    }
}

namespace DevExpress.ExpressApp.ConditionalAppearance
{
    using DevExpress.Data.Filtering;
    using DevExpress.ExpressApp.Editors;

    /// <summary>Applies the [Appearance] rules of the view's class to its items: hidden items and read-only editors, again whenever the object changes.</summary>
    public class AppearanceController : ViewController<DetailView>
    {
        protected override void OnActivated()
        {
            base.OnActivated();
            View.ControlsCreated += Aplicar;
            View.CurrentObjectChanged += Aplicar;
            if (ObjectSpace != null)
            {
                ObjectSpace.ObjectChanged += Aplicar;
            }
            if (View.CurrentObject is INotifyPropertyChanged notificador)
            {
                notificador.PropertyChanged += Aplicar;
            }
        }

        private void Aplicar(object sender, EventArgs e)
        {
            object atual = View.CurrentObject;
            if (atual == null || !View.IsControlCreated)
            {
                return;
            }
            foreach (AppearanceAttribute regra in atual.GetType().GetCustomAttributes(typeof(AppearanceAttribute), true).Cast<AppearanceAttribute>()
                .Concat(atual.GetType().GetProperties().SelectMany(p => p.GetCustomAttributes(typeof(AppearanceAttribute), true).Cast<AppearanceAttribute>().Select(a => Alvo(a, p.Name)))))
            {
                // A rule passes this filter when its Context is "Any", "DetailView" or exactly
                // this view's id.
                if (regra.AppearanceItemType != "ViewItem" || (regra.Context != "Any" && regra.Context != "DetailView" && regra.Context != View.Id))
                {
                    continue;
                }
                bool vale;
                try
                {
                    // A rule with no Criteria always applies. A criteria whose parsing or
                    // evaluation throws InvalidOperationException counts as false, so the rule is
                    // then undone rather than applied.
                    vale = string.IsNullOrEmpty(regra.Criteria) || CriteriaEvaluator.Verdadeiro(CriteriaOperator.Parse(regra.Criteria).Evaluate(atual));
                }
                catch (InvalidOperationException)
                {
                    vale = false;
                }
                // TargetItems is split on ';', and blanks are dropped. Ids that match no item, or
                // an item without a WinForms control, are skipped without notice.
                foreach (string id in (regra.TargetItems ?? "").Split(';').Select(t => t.Trim()).Where(t => t.Length > 0))
                {
                    if (View.FindItem(id) is not ViewItem item || item.Control is not System.Windows.Forms.Control controle)
                    {
                        continue;
                    }
                    // Only Visibility and Enabled are applied by this stub. BackColor, FontColor,
                    // FontStyle, Priority and Method, which XAF uses, are read from nowhere here.
                    if (regra.Visibility != ViewItemVisibility.Show)
                    {
                        Ocultar(controle, vale, regra.Visibility == ViewItemVisibility.ShowEmptySpace);
                    }
                    if (!regra.Enabled)
                    {
                        // A disabling rule re-enables the editor when its criteria turns false.
                        // For example, Enabled = false with Criteria "IsClosed" gives Enabled =
                        // true while IsClosed is false.
                        controle.Enabled = !vale;
                    }
                }
            }
        }

        /// <summary>
        /// A rule on a property with no TargetItems targets that property's own item, as in XAF.
        /// </summary>
        private static AppearanceAttribute Alvo(AppearanceAttribute a, string propriedade)
        {
            a.TargetItems ??= propriedade;
            return a;
        }

        /// <summary>Hides the editor and its caption (its layout item); with the space kept, the item stays in its place, empty.</summary>
        private static void Ocultar(System.Windows.Forms.Control controle, bool oculto, bool espaco)
        {
            controle.Visible = !oculto;
            // Only an editor whose direct parent is a LayoutControl has its layout item changed;
            // otherwise only the control's Visible is set.
            if (controle.Parent is DevExpress.XtraLayout.LayoutControl layout)
            {
                foreach (var item in layout.Items.OfType<DevExpress.XtraLayout.LayoutControlItem>().Where(i => i.Control == controle))
                {
                    if (espaco)
                    {
                        item.TextVisible = !oculto;
                    }
                    else
                    {
                        item.Visibility = oculto ? DevExpress.XtraLayout.Utils.LayoutVisibility.Never : DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
                    }
                }
            }
        }
    }
}
