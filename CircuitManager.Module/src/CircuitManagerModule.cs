/*
 * Configures this XAF module. The constructor registers extra exported persistent types and the
 * framework modules it depends on, and GetModuleUpdaters hands the database updater to the
 * framework. The two Setup overloads run at different stages: the application one hooks validation
 * logging, and the module-manager one registers the custom code rule and turns off the model
 * customization form. CustomizeTypesInfo adds calculated persistent alias support to the type
 * metadata.
 */
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Validations;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Updating;
using DevExpress.ExpressApp.Validation;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CircuitManager.Module;

public sealed class CircuitManagerModule : ModuleBase
{
    public CircuitManagerModule()
    {
        AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.ModelDifference));
        AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.ModelDifferenceAspect));
        AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.BaseObject));
        AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.FileData));
        AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.FileAttachmentBase));
        AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.Resource));

        RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.SystemModule.SystemModule));
        RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Security.SecurityModule));
        RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.ConditionalAppearance.ConditionalAppearanceModule));
        RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Dashboards.DashboardsModule));
        RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Office.OfficeModule));
        RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.ReportsV2.ReportsModuleV2));
        RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.TreeListEditors.TreeListEditorsModuleBase));
        RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Scheduler.SchedulerModuleBase));
        RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Validation.ValidationModule));
        RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Notifications.NotificationsModule));
    }

    public override IEnumerable<ModuleUpdater> GetModuleUpdaters(IObjectSpace objectSpace, Version versionFromDB)
    {
        // Returns a single updater built from the object space and the version stored in the
        // database.
        ModuleUpdater updater = new DatabaseUpdate.Updater(objectSpace, versionFromDB);
        return new ModuleUpdater[] { updater };
    }

    public override void Setup(XafApplication application)
    {
        base.Setup(application);

        // Subscription is deferred until SetupComplete, so the validator is taken from the
        // application's service provider only after setup has finished.
        application.SetupComplete += (s, e) =>
        {
            var validator = Validator.GetService(application.ServiceProvider);
            validator.ValidationCompleted += RuleSet_ValidationCompleted;
        };
    }

    private static void RuleSet_ValidationCompleted(object sender, ValidationCompletedEventArgs e)
    {
        // Successful runs and runs without a result object are skipped. Otherwise each Invalid
        // rule result is traced with its rule name, the target's full type name (null when there
        // is no target) and its context id.
        if (e.Successful || e.Result == null) return;
        foreach (var item in e.Result.Results.Where(r => r.State == ValidationState.Invalid))
            Tracer.LogText("Validação rejeitada: regra '{0}', tipo '{1}', contexto '{2}'.", item.RuleName, item.Target?.GetType().FullName, item.ContextId);
    }

    public override void Setup(ApplicationModulesManager moduleManager)
    {
        base.Setup(moduleManager);
        // Manage various aspects of the application UI and behavior at the module level.
        ValidationRulesRegistrator.RegisterRule(moduleManager, typeof(RuleIrmaoValidation), typeof(IRuleBaseProperties));
        // Null-conditional checks keep this from failing when Application or its model is not yet
        // available; in that case the setting is left unchanged.
        if (Application?.Model?.Options != null) Application.Model.Options.CustomizationFormEnabled = false;
    }
    public override void CustomizeTypesInfo(DevExpress.ExpressApp.DC.ITypesInfo typesInfo)
    {
        base.CustomizeTypesInfo(typesInfo);
        // Lets calculated properties defined through persistent alias expressions be described in
        // the types info.
        DevExpress.ExpressApp.Xpo.CalculatedPersistentAliasHelper.CustomizeTypesInfo(typesInfo);
    }
}
