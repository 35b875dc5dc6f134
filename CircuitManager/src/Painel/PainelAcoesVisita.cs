using System;
using System.Collections.Generic;
using System.Linq;
using CircuitManager.Module.BusinessObjects;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.ReportsV2;
using CircuitManager.Module.Painel;
namespace CircuitManager.Painel;
/// <summary>
/// Hospeda, num Frame próprio, as ações de relatório da Visita exibida no painel.
/// <para>
/// A cada visita exibida o Frame recebe uma DetailView nova; sem visita as ações
/// ficam desabilitadas.
/// </para>
/// </summary>
public sealed class PainelAcoesVisita: IDisposable {
	public const string DetailViewId = "Visita_Painel_DetailView";
	const string ChaveSemVisita = "PainelSemVisita";

	readonly XafApplication application;
	readonly Frame frame;

	public PainelAcoesVisita(XafApplication application) {
		this.application = application;
		frame = application.CreateFrame(TemplateContext.View);
		// A view is set before the actions are collected so the frame's controllers are bound to
		// one.
		TrocarView();

		// Actions are gathered once; later SetView calls keep the same controllers and actions.
		Acoes=[.. frame.Controllers.Values
			.SelectMany(controller => controller.Actions)
			.Where(EhAcaoDaVisita)];
		foreach(var acao in Acoes)
			acao.Executed+=Acao_Executed;
		// Starts with no visit, so every action begins disabled.
		Exibir(null);
	}

	public IReadOnlyList<ActionBase> Acoes { get; }

	// Do PrintSelectionBaseController só o ShowInReport; dos demais ViewControllers,
	// as ações dos que servem à Visita.
	static bool EhAcaoDaVisita(ActionBase acao) => acao.Controller switch {
		PrintSelectionBaseController print => acao==print.ShowInReportAction,
		ViewController controller => controller.TargetObjectType
			?.IsAssignableFrom(typeof(Visita))
			??false,
		_ => false,
	};

	public void Exibir(PainelAlvo visita) {
		var view=TrocarView();
		// Each view has its own new object space, so the visit is reloaded there by key.
		view.CurrentObject=visita is null? null: view.ObjectSpace.GetObjectByKey(visita.ObjectType,visita.Oid);
		foreach(var acao in Acoes)
			acao.Enabled[ChaveSemVisita]=view.CurrentObject is not null;
	}

	DetailView TrocarView() {
		var view=application.CreateDetailView(application.CreateObjectSpace(typeof(Visita)),DetailViewId,true);
		frame.SetView(view);

		var controller=frame.GetController<PrintSelectionBaseController>();
		// ShowInReport is reactivated under the ControlsCreated key on every new view.
		if(controller is not null)
			controller.ShowInReportAction.Active["ControlsCreated"]=true;
		return view;
	}

	void Acao_Executed(object sender,ActionBaseEventArgs e) {
		// Grava o que a ação deixou pendente no object space da view.
		if(frame.View?.ObjectSpace is {IsModified: true} objectSpace)
			objectSpace.CommitChanges();
	}

	/// <summary>
	/// Handlers go first, then the view is released before the frame is disposed.
	/// </summary>
	public void Dispose() {
		foreach(var acao in Acoes)
			acao.Executed-=Acao_Executed;
		frame.SetView(null);
		frame.Dispose();
	}
}
