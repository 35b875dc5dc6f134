// Stand-in for DevExpress XAF (DevExpress.ExpressApp.Actions, DevExpress.ExpressApp.Utils): actions, their items and the
// boolean lists that switch them on and off, written from the project's callers.
using System.Collections;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Templates;

namespace DevExpress.ExpressApp.Utils
{
    /// <summary>A set of named switches that is true only while every switch is true.</summary>
    public class BoolList
    {
        private readonly Dictionary<string, bool> itens = new();
        public event EventHandler<EventArgs> Changed;
        public bool this[string key] { get => !itens.TryGetValue(key, out bool v) || v; set => SetItemValue(key, value); }
        public void SetItemValue(string key, bool value)
        {
            bool antes = (bool)this;
            itens[key] = value;
            if (antes != (bool)this)
            {
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }
        public bool RemoveItem(string key)
        {
            bool antes = (bool)this;
            bool removido = itens.Remove(key);
            if (antes != (bool)this)
            {
                Changed?.Invoke(this, EventArgs.Empty);
            }
            return removido;
        }
        public bool Contains(string key) => itens.ContainsKey(key);
        public IEnumerable<string> GetKeys() => itens.Keys;
        public void Clear() => itens.Clear();
        public static implicit operator bool(BoolList list) => list.itens.Values.All(v => v);
        public bool ResultValue => this;
        public override string ToString() => string.Join(", ", itens.Where(p => !p.Value).Select(p => p.Key));
    }
}

namespace DevExpress.ExpressApp.Actions
{
    public enum SelectionDependencyType { Independent, RequireSingleObject, RequireMultipleObjects }
    public enum SingleChoiceActionItemType { ItemIsMode, ItemIsOperation }
    public enum ActionMeaning { Unknown, Accept, Cancel }

    public class ActionBaseEventArgs(ActionBase action) : EventArgs
    {
        public ActionBase Action { get; } = action;
        public ShowViewParameters ShowViewParameters { get; } = new();
    }

    public class SimpleActionExecuteEventArgs(ActionBase action, ISelectionContext context) : ActionBaseEventArgs(action)
    {
        public object CurrentObject => context?.CurrentObject;
        public IList SelectedObjects => context?.SelectedObjects ?? new List<object>();
    }

    public class SingleChoiceActionExecuteEventArgs(ActionBase action, ISelectionContext context, ChoiceActionItem selectedItem) : SimpleActionExecuteEventArgs(action, context)
    {
        public ChoiceActionItem SelectedChoiceActionItem { get; } = selectedItem;
    }

    public class PopupWindowShowActionExecuteEventArgs(ActionBase action, ISelectionContext context, Window popupWindow) : SimpleActionExecuteEventArgs(action, context)
    {
        public Window PopupWindow { get; } = popupWindow;
        public View PopupWindowView => PopupWindow?.View;
        public object PopupWindowViewCurrentObject => PopupWindowView?.CurrentObject;
        public IList PopupWindowViewSelectedObjects => PopupWindowView?.SelectedObjects ?? new List<object>();
        public bool CanCloseWindow { get; set; } = true;
    }

    public class CustomizePopupWindowParamsEventArgs(PopupWindowShowAction action) : EventArgs
    {
        public PopupWindowShowAction Action { get; } = action;
        public XafApplication Application => Action.Application;
        public View View { get; set; }
        public DialogController DialogController { get; set; } = new();
        public bool IsSizeable { get; set; } = true;
        public Size Size { get; set; }
        public TargetWindow Context { get; set; } = TargetWindow.Default;
    }

    public delegate void SimpleActionExecuteEventHandler(object sender, SimpleActionExecuteEventArgs e);
    public delegate void SingleChoiceActionExecuteEventHandler(object sender, SingleChoiceActionExecuteEventArgs e);
    public delegate void PopupWindowShowActionExecuteEventHandler(object sender, PopupWindowShowActionExecuteEventArgs e);
    public delegate void CustomizePopupWindowParamsEventHandler(object sender, CustomizePopupWindowParamsEventArgs e);

    public class ChoiceActionItem
    {
        public ChoiceActionItem() { }
        public ChoiceActionItem(string caption, object data) { Caption = caption; Data = data; Id = caption; }
        public ChoiceActionItem(string id, string caption, object data) { Id = id; Caption = caption; Data = data; }
        public string Id { get; set; }
        public string Caption { get; set; }
        public object Data { get; set; }
        public string ImageName { get; set; }
        public string ToolTip { get; set; }
        public bool BeginGroup { get; set; }
        public Utils.BoolList Active { get; } = new();
        public Utils.BoolList Enabled { get; } = new();
        public ChoiceActionItemCollection Items { get; } = new();
        public override string ToString() => Caption;
    }

    public class ChoiceActionItemCollection : List<ChoiceActionItem>
    {
        public ChoiceActionItem FindItemByID(string id) => this.FirstOrDefault(i => i.Id == id);
    }

    public abstract class ActionBase : Component
    {
        protected ActionBase(Controller owner, string id, string category)
        {
            Id = id;
            Category = category;
            Caption = id;
            Controller = owner;
            owner?.Actions.Add(this);
            // Only changes of Active and Enabled raise Changed in this stub, and with plain
            // EventArgs; in XAF, changing the caption, image, tooltip and other visible properties
            // also raises it, with arguments telling which property changed.
            Active.Changed += (s, e) => Changed?.Invoke(this, EventArgs.Empty);
            Enabled.Changed += (s, e) => Changed?.Invoke(this, EventArgs.Empty);
        }

        protected ActionBase(IContainer container) : this((Controller)null, null, null) { container?.Add(this); }

        public string Id { get; set; }
        public string Caption { get; set; }
        public string Category { get; set; }
        public string ImageName { get; set; }
        public string ToolTip { get; set; }
        public string Shortcut { get; set; }
        public string ConfirmationMessage { get; set; }
        public string TargetObjectsCriteria { get; set; }
        public TargetObjectsCriteriaMode TargetObjectsCriteriaMode { get; set; }
        public Type TargetObjectType { get; set; }
        public ViewType TargetViewType { get; set; } = ViewType.Any;
        public Nesting TargetViewNesting { get; set; } = Nesting.Any;
        public string TargetViewId { get; set; }
        public SelectionDependencyType SelectionDependencyType { get; set; }
        public ActionItemPaintStyle PaintStyle { get; set; }
        public bool QuickAccess { get; set; }
        public object Tag { get; set; }
        public ActionMeaning ActionMeaning { get; set; }
        public Controller Controller { get; internal set; }
        public XafApplication Application => Controller?.Application;
        public Utils.BoolList Active { get; } = new();
        public Utils.BoolList Enabled { get; } = new();
        /// <summary>
        /// Setting SelectionContext here subscribes to nothing and never touches Enabled; in XAF
        /// the action watches the context and updates Enabled itself from the selection dependency
        /// and TargetObjectsCriteria, whereas callers of this stub must ask SelectionAllows.
        /// </summary>
        public ISelectionContext SelectionContext { get; set; }
        public event EventHandler Changed;
        public event CancelEventHandler Executing;
        public event EventHandler<ActionBaseEventArgs> Executed;
        public event EventHandler<ActionBaseEventArgs> ExecuteCompleted;

        /// <summary>Whether the action is available for the current selection (its TargetObjectsCriteria and selection dependency).</summary>
        public bool SelectionAllows()
        {
            IList selecionados = SelectionContext?.SelectedObjects ?? new List<object>();
            if (SelectionDependencyType == SelectionDependencyType.RequireSingleObject && selecionados.Count != 1)
            {
                return false;
            }
            if (SelectionDependencyType == SelectionDependencyType.RequireMultipleObjects && selecionados.Count == 0)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(TargetObjectsCriteria) && selecionados.Count > 0)
            {
                CriteriaOperator criterio = CriteriaOperator.Parse(TargetObjectsCriteria);
                try
                {
                    // The criterion must hold for every selected object here, whatever
                    // TargetObjectsCriteriaMode says; in XAF the default mode, TrueAtLeastForOne,
                    // needs it to hold for only one.
                    return selecionados.Cast<object>().All(o => DevExpress.Data.Filtering.CriteriaEvaluator.Verdadeiro(criterio.Evaluate(o)));
                }
                catch (InvalidOperationException)
                {
                    // The criterion names members the selected objects do not have: not for them.
                    return false;
                }
            }
            return true;
        }

        protected bool IniciarExecucao()
        {
            var args = new CancelEventArgs();
            Executing?.Invoke(this, args);
            return !args.Cancel;
        }

        protected void ConcluirExecucao(ActionBaseEventArgs args)
        {
            Executed?.Invoke(this, args);
            ExecuteCompleted?.Invoke(this, args);
            if (args.ShowViewParameters.CreatedView != null)
            {
                Application?.ShowViewStrategy.ShowView(args.ShowViewParameters, new ShowViewSource(Controller?.Frame, this));
            }
        }

        public override string ToString() => Caption;
    }

    public enum TargetObjectsCriteriaMode { TrueAtLeastForOne, TrueForAll }

    public class SimpleAction : ActionBase
    {
        public SimpleAction() : base((Controller)null, null, null) { }
        public SimpleAction(IContainer container) : base(container) { }
        public SimpleAction(Controller owner, string id, string category) : base(owner, id, category) { }
        public SimpleAction(Controller owner, string id, DevExpress.Persistent.Base.PredefinedCategory category) : base(owner, id, category.ToString()) { }
        public event SimpleActionExecuteEventHandler Execute;

        public void DoExecute()
        {
            if (!IniciarExecucao())
            {
                return;
            }
            var args = new SimpleActionExecuteEventArgs(this, SelectionContext);
            Execute?.Invoke(this, args);
            ConcluirExecucao(args);
        }
    }

    public class SingleChoiceAction : ActionBase
    {
        public SingleChoiceAction() : base((Controller)null, null, null) { }
        public SingleChoiceAction(IContainer container) : base(container) { }
        public SingleChoiceAction(Controller owner, string id, string category) : base(owner, id, category) { }
        public SingleChoiceAction(Controller owner, string id, DevExpress.Persistent.Base.PredefinedCategory category) : base(owner, id, category.ToString()) { }
        public ChoiceActionItemCollection Items { get; } = new();
        public SingleChoiceActionItemType ItemType { get; set; }
        public ChoiceActionItem SelectedItem { get; set; }
        public bool ShowItemsOnClick { get; set; }
        public DefaultItemMode DefaultItemMode { get; set; }
        public event SingleChoiceActionExecuteEventHandler Execute;
        public event EventHandler SelectedItemChanged;
        public bool IsHierarchical() => Items.Any(i => i.Items.Count > 0);

        public void DoExecute(ChoiceActionItem selectedItem)
        {
            if (!IniciarExecucao())
            {
                return;
            }
            if (ItemType == SingleChoiceActionItemType.ItemIsMode && SelectedItem != selectedItem)
            {
                SelectedItem = selectedItem;
                SelectedItemChanged?.Invoke(this, EventArgs.Empty);
            }
            var args = new SingleChoiceActionExecuteEventArgs(this, SelectionContext, selectedItem);
            Execute?.Invoke(this, args);
            ConcluirExecucao(args);
        }
    }

    public enum DefaultItemMode { FirstActiveItem, LastExecutedItem }

    public class PopupWindowShowAction : ActionBase
    {
        public PopupWindowShowAction() : base((Controller)null, null, null) { }
        public PopupWindowShowAction(IContainer container) : base(container) { }
        public PopupWindowShowAction(Controller owner, string id, string category) : base(owner, id, category) { }
        public PopupWindowShowAction(Controller owner, string id, DevExpress.Persistent.Base.PredefinedCategory category) : base(owner, id, category.ToString()) { }
        public string AcceptButtonCaption { get; set; }
        public string CancelButtonCaption { get; set; }
        public event CustomizePopupWindowParamsEventHandler CustomizePopupWindowParams;
        public event PopupWindowShowActionExecuteEventHandler Execute;
        public event EventHandler Cancel;

        /// <summary>Builds the popup view (CustomizePopupWindowParams), shows it as a dialog, and runs Execute when it is accepted.</summary>
        public void ShowPopupWindow()
        {
            if (!IniciarExecucao())
            {
                return;
            }
            var parametros = new CustomizePopupWindowParamsEventArgs(this);
            CustomizePopupWindowParams?.Invoke(this, parametros);
            if (parametros.View == null)
            {
                return;
            }
            Application.ShowViewStrategy.ShowPopup(this, parametros, janela => DoExecute(janela), () => Cancel?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>Runs Execute for an accepted popup window; returns whether the window may close.</summary>
        public bool DoExecute(Window popupWindow)
        {
            var args = new PopupWindowShowActionExecuteEventArgs(this, SelectionContext, popupWindow);
            Execute?.Invoke(this, args);
            ConcluirExecucao(args);
            return args.CanCloseWindow;
        }
    }

    public class ParametrizedAction : ActionBase
    {
        public ParametrizedAction(Controller owner, string id, string category, Type valueType) : base(owner, id, category) { ValueType = valueType; }
        public Type ValueType { get; }
        public object Value { get; set; }
        public string NullValuePrompt { get; set; }
        public event EventHandler<ParametrizedActionExecuteEventArgs> Execute;

        /// <summary>Runs the action with the value typed in its box.</summary>
        public void DoExecute(object value)
        {
            if (!IniciarExecucao())
            {
                return;
            }
            Value = value;
            var args = new ParametrizedActionExecuteEventArgs(this, SelectionContext, value);
            Execute?.Invoke(this, args);
            ConcluirExecucao(args);
        }
    }

    public class ParametrizedActionExecuteEventArgs(ActionBase action, ISelectionContext context, object value) : SimpleActionExecuteEventArgs(action, context)
    {
        public object ParameterCurrentValue { get; } = value;
    }
}

namespace DevExpress.ExpressApp.Templates
{
    public enum ActionItemPaintStyle { Default, Caption, Image, CaptionAndImage }
}

namespace DevExpress.ExpressApp
{
    public interface ISelectionContext
    {
        object CurrentObject { get; }
        IList SelectedObjects { get; }
        string Name { get; }
        event EventHandler SelectionChanged;
        event EventHandler CurrentObjectChanged;
    }

    public enum ViewType { Any, DetailView, ListView, DashboardView }
    public enum Nesting { Any, Root, Nested }
    public enum WindowType { Any, Main, Child }
    public enum TargetWindow { Default, Current, NewWindow, NewModalWindow }
}

namespace DevExpress.Persistent.Base
{
    public enum PredefinedCategory
    {
        Unspecified, Edit, RecordEdit, View, Reports, Export, Tools, ObjectsCreation, RecordsNavigation, Search, Filters, FullTextSearch, Save,
        CloseView, Options, Diagnostic, About, Appearance, Print, PopupActions, OpenObject, Menu, Link, Unlink, RecordActions, ViewsHistoryNavigation, ViewsNavigation, Export2, Undo, Notifications, Security
    }
}
