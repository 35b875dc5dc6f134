/*
 * Builds the application, then checks every controller type from the program's two assemblies. For
 * each one it creates a throwaway instance only to read its actions, then looks for a frame where
 * the controller that the frame itself creates and that action are both active. Window controllers
 * get a new window, dashboard controllers a dashboard view, and the rest every reachable view of
 * the target type. Failures are collected by name and reported together, and a floor on the number
 * of actions keeps an empty loop from passing.
 */
using CircuitManager.Win;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Xpo.Metadata;
using Xunit;

namespace CircuitManager.Tests;

/// <summary>The program creates the controllers of both parts for the views they target, with their actions.</summary>
public sealed class JoinTests : IDisposable
{
    private readonly string arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dbs");
    private XafApplication application;
    public void Dispose() => File.Delete(arquivo);

    /// <summary>
    /// A concrete type stands for itself. An interface or abstract type is replaced by every
    /// public, non-abstract XPO class assignable to it, ordered by name so the failure list comes
    /// out the same each run.
    /// </summary>
    private static IEnumerable<Type> Concretos(Type alvo) => !alvo.IsInterface && !alvo.IsAbstract ? new[] { alvo }
        : XPDictionary.Default.Classes.Cast<XPClassInfo>().Select(c => c.ClassType).Where(t => t.IsPublic && !t.IsAbstract && alvo.IsAssignableFrom(t)).OrderBy(t => t.Name);

    /// <summary>The views a user can reach for a type: each of its model views at the root, and its lists nested in an owner's detail view.</summary>
    private IEnumerable<View> Views(Type alvo)
    {
        // Every model view whose class is exactly this type gets a new object space, with a
        // collection source for a list view or a new unsaved object for a detail view.
        foreach (IModelObjectView modelo in application.Model.Views.OfType<IModelObjectView>().Where(v => v.ModelClass?.TypeInfo?.Type == alvo))
        {
            IObjectSpace os = application.CreateObjectSpace(alvo);
            yield return modelo is IModelListView ? application.CreateListView(modelo.Id, application.CreateCollectionSource(os, alvo, modelo.Id), true)
                : application.CreateDetailView(os, modelo.Id, true, os.CreateObject(alvo));
        }
        foreach (ITypeInfo dono in XafTypesInfo.Instance.PersistentTypes)
        {
            // Each non-abstract persistent owner that has a collection of this type yields that
            // type's default list view, bound to the collection of a new owner object.
            foreach (IMemberInfo lista in dono.Members.Where(m => m.IsList && m.ListElementType == alvo && !dono.IsAbstract))
            {
                IObjectSpace os = application.CreateObjectSpace(dono.Type);
                object mestre = os.CreateObject(dono.Type);
                var fonte = new PropertyCollectionSource(os, dono.Type, mestre, lista);
                yield return ViewFactory.CreateListView(application, (IModelListView)application.Model.Views[alvo.Name + "_ListView"], fonte, false);
            }
        }
    }

    [Fact]
    public void Every_action_of_the_two_parts_is_active_on_a_view_of_its_target_type()
    {
        application = ApplicationBuilder.BuildApplication($"XpoProvider=SQLite;Data Source={arquivo};Password=k;Pooling=False");
        application.Setup();
        application.CheckCompatibility();
        var proprios = new[] { typeof(ApplicationBuilder).Assembly, typeof(CircuitManager.Module.CircuitManagerModule).Assembly };
        var falhas = new List<string>();
        int acoes = 0;
        foreach (Type tipo in application.ControllerTypes().Where(t => proprios.Contains(t.Assembly)).OrderBy(t => t.FullName))
        {
            // This instance only supplies the action list and its targets; the check reads the
            // controller that each frame creates.
            var modelo = (Controller)Activator.CreateInstance(tipo);
            foreach (ActionBase acao in modelo.Actions.ToList())
            {
                acoes++;
                IEnumerable<Frame> frames;
                if (modelo is WindowController janela)
                {
                    // The last argument makes it the main window unless the controller targets
                    // child windows only.
                    Window w = application.CreateWindow(TemplateContext.ApplicationWindow, null, janela.TargetWindowType != WindowType.Child);
                    // Setting a null view still lets the window's controllers be activated.
                    w.SetView(null);
                    frames = new[] { w };
                }
                else if (modelo is ViewController<DashboardView> painel)
                {
                    Frame f = application.CreateFrame(TemplateContext.View);
                    f.SetView(application.CreateDashboardView(application.CreateObjectSpace(typeof(object)), painel.TargetViewId, true));
                    frames = new[] { f };
                }
                else
                {
                    var vc = (ViewController)modelo;
                    // The action's target type wins over the controller's, and Visita is used when
                    // neither is set.
                    Type alvo = acao.TargetObjectType ?? vc.TargetObjectType ?? typeof(CircuitManager.Module.BusinessObjects.Visita);
                    // The sequence is lazy, so Any below stops at the first frame where the action
                    // is active and builds no further views.
                    frames = Concretos(alvo).SelectMany(Views).Select(view =>
                    {
                        Frame f = application.CreateFrame(TemplateContext.View);
                        f.SetView(view);
                        return f;
                    });
                }
                // The action is looked up by Id in the frame's own controller, and both that
                // controller and the action must be active.
                if (!frames.Any(f => f.GetController(tipo) is Controller c && c.Active && c.Actions[acao.Id] is ActionBase a && a.Active))
                {
                    falhas.Add($"{tipo.Name}.{acao.Id} ({acao.Caption})");
                }
            }
        }
        // At least 70 actions must be seen, so a controller list that comes back empty cannot
        // pass.
        Assert.True(acoes >= 70, $"{acoes} actions");
        Assert.True(falhas.Count == 0, string.Join("\n", falhas));
    }
}
