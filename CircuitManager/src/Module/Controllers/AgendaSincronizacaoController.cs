/*
 * Rebuilds the agenda by watching every ObjectSpace created while the main window is active.
 * Committing marks a space if any modified object is one of the listed types. Committed then
 * restarts a 1.5-second timer, whose tick runs one synchronization in a fresh ObjectSpace. The
 * sincronizando flag keeps runs from overlapping and keeps the sync's own space out of observados.
 * The first Idle also triggers one run, and deactivation unhooks everything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.ESP;
using CircuitManager.Module.BusinessObjects.Escolas.EMR;
using CircuitManager.Module.BusinessObjects.Eventos;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
using CircuitManager.Module.BusinessObjects.RAP;
using CircuitManager.Module.Helpers;
using DevExpress.ExpressApp;
using static DevExpress.Persistent.Base.Tracing;
using Timer = System.Windows.Forms.Timer;

namespace CircuitManager.Module.Controllers;

/// <summary>
/// A agenda é montada a partir das reuniões e, para não depender do usuário lembrar de apertar
/// nada, é refeita sozinha: uma vez quando o aplicativo fica ocioso pela primeira vez e depois
/// sempre que um ObjectSpace grava objetos de um tipo com efeito sobre a agenda. O sincronizador
/// roda num ObjectSpace próprio, que este controle não vigia.
/// </summary>
public class AgendaSincronizacaoController : WindowController
{
    /// <summary>
    /// The match uses IsInstanceOfType, so subclasses of these types also trigger a
    /// synchronization.
    /// </summary>
    private static readonly Type[] TiposQueAfetamAgenda =
    {
        typeof(Visita), typeof(Congregacao), typeof(Endereco), typeof(Irmao), typeof(TipoVisita), typeof(Parte),
        typeof(Assembleia), typeof(AssembleiaParte), typeof(ParteProgramaDesignacao), typeof(PartePreDesignacao),
        typeof(ReuniaoAnual), typeof(ReuniaoAnualParte), typeof(ReuniaoAnualParteProgramaDesignacao),
        typeof(EscolaPioneiro), typeof(Turma),
        typeof(Congresso), typeof(Ensaio), typeof(EscolaMinisterioReino), typeof(EscolaMinisterioReinoTurma),
        typeof(Configuracao), typeof(Agenda), typeof(SchedulerLabel), typeof(SchedulerStatus)
    };

    /// <summary>
    /// This flag both blocks re-entry into Sincronizar and makes ObjectSpaceCreated ignore the
    /// space the sync creates.
    /// </summary>
    private bool sincronizando;
    /// <summary>
    /// A 1500 ms interval means the sync runs 1.5 s after the last qualifying commit.
    /// </summary>
    private readonly Timer temporizador = new() { Interval = 1500 };
    /// <summary>
    /// observados holds the spaces whose events are hooked; its Add returning false stops the same
    /// space from being hooked twice.
    /// </summary>
    private readonly HashSet<IObjectSpace> observados = new();
    /// <summary>
    /// Spaces whose pending commit touched an agenda type are kept here. They are marked in
    /// Committing and consumed in Committed.
    /// </summary>
    private readonly HashSet<IObjectSpace> comAlteracoes = new();

    public AgendaSincronizacaoController()
    {
        TargetWindowType = WindowType.Main;
        // The timer stops before syncing, so each Start produces a single tick.
        temporizador.Tick += (_, _) =>
        {
            temporizador.Stop();
            Sincronizar();
        };
    }

    protected override void OnActivated()
    {
        base.OnActivated();
        // Only spaces created after activation are seen; any created earlier are never watched.
        Application.ObjectSpaceCreated += Application_ObjectSpaceCreated;
        System.Windows.Forms.Application.Idle += Application_Idle;
    }

    protected override void OnDeactivated()
    {
        System.Windows.Forms.Application.Idle -= Application_Idle;
        Application.ObjectSpaceCreated -= Application_ObjectSpaceCreated;
        // Every hooked space is unhooked before the sets are cleared, so no handler outlives the
        // controller.
        foreach (IObjectSpace objectSpace in observados)
        {
            Desassinar(objectSpace);
        }
        observados.Clear();
        comAlteracoes.Clear();
        temporizador.Stop();
        base.OnDeactivated();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            temporizador.Dispose();
        }
        base.Dispose(disposing);
    }

    private void Application_Idle(object sender, EventArgs e)
    {
        // The handler removes itself, so only the first idle moment triggers this startup sync.
        System.Windows.Forms.Application.Idle -= Application_Idle;
        Sincronizar();
    }

    private void Application_ObjectSpaceCreated(object sender, ObjectSpaceCreatedEventArgs e)
    {
        // ObjectSpace criado por nós para sincronizar: não é o que o usuário gravou.
        if (sincronizando || !observados.Add(e.ObjectSpace))
        {
            return;
        }
        e.ObjectSpace.Committing += ObjectSpace_Committing;
        e.ObjectSpace.Committed += ObjectSpace_Committed;
        e.ObjectSpace.Disposed += ObjectSpace_Disposed;
    }

    private void ObjectSpace_Committing(object sender, CancelEventArgs e)
    {
        IObjectSpace objectSpace = (IObjectSpace)sender;
        // The check runs before the save, and its result waits in comAlteracoes until Committed
        // sees the save finish.
        if (objectSpace.ModifiedObjects.Cast<object>().Any(AfetaAgenda))
        {
            comAlteracoes.Add(objectSpace);
        }
    }

    private void ObjectSpace_Committed(object sender, EventArgs e)
    {
        // Commits that changed nothing on the agenda do not restart the timer.
        if (!comAlteracoes.Remove((IObjectSpace)sender))
        {
            return;
        }
        // Rajadas geram vários Commit em sequência; o timer reinicia a cada um para rodar uma
        // vez só, depois da última alteração.
        temporizador.Stop();
        temporizador.Start();
    }

    private void ObjectSpace_Disposed(object sender, EventArgs e)
    {
        IObjectSpace objectSpace = (IObjectSpace)sender;
        // Removing the space from both sets keeps disposed spaces from being held or unhooked
        // again.
        Desassinar(objectSpace);
        observados.Remove(objectSpace);
        comAlteracoes.Remove(objectSpace);
    }

    private void Desassinar(IObjectSpace objectSpace)
    {
        objectSpace.Committing -= ObjectSpace_Committing;
        objectSpace.Committed -= ObjectSpace_Committed;
        objectSpace.Disposed -= ObjectSpace_Disposed;
    }

    /// <summary>
    /// A null object never counts as affecting the agenda.
    /// </summary>
    private static bool AfetaAgenda(object? objeto) =>
        objeto is not null && TiposQueAfetamAgenda.Any(t => t.IsInstanceOfType(objeto));

    private void Sincronizar()
    {
        if (sincronizando)
        {
            return;
        }
        try
        {
            sincronizando = true;
            using IObjectSpace objectSpace = Application.CreateObjectSpace(typeof(Compromisso));
            // The sync result is logged as text. A thrown exception is logged and swallowed, and
            // the finally block clears the flag so the next trigger can run.
            Tracer.LogText(AgendaSincronizador.Sincronizar(objectSpace, DateTime.Now).ToString());
        }
        catch (Exception ex)
        {
            Tracer.LogError(ex);
        }
        finally
        {
            sincronizando = false;
        }
    }
}
