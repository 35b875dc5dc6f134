/*
 * Adds three actions to the About category of the main window: a backup and restore dialog, an
 * on-demand update check, and an about box. Messages produced by the UpdateChecker are forwarded
 * to the application's message strategy. The actions live in a component container that the
 * controller disposes together with itself.
 */
using CircuitManager.Forms;
using CircuitManager.Helpers;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Model.DomainLogics;
using DevExpress.ExpressApp.Model.NodeGenerators;
using DevExpress.ExpressApp.Editors;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.SystemModule;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace CircuitManager.Controllers
{
    public class CustomAboutInfoController : WindowController
    {
        private IContainer components;
        private SimpleAction backupAction;
        private SimpleAction updateAction;
        private SimpleAction aboutInfoAction;
        private readonly UpdateChecker updateChecker;

        public SimpleAction BackupAction => backupAction;
        public SimpleAction UpdateAction => updateAction;
        public SimpleAction AboutInfoAction => aboutInfoAction;

        public CustomAboutInfoController()
        {
            // Must run before RegisterActions, because it creates the container and the actions
            // that RegisterActions registers.
            InitializeComponent();
            updateChecker = new UpdateChecker();
            // Subscribed at construction, so any message the checker raises reaches the user.
            updateChecker.ShowMessage += new Action<MessageOptions>(this.UpdateChecker_ShowMessage);
            RegisterActions(components);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The Ids are distinct strings, which gives each action its own identity in the
        /// application model.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();

            this.TargetWindowType = WindowType.Main;

            backupAction = new SimpleAction(components);
            backupAction.Caption = "Backup e Restauração...";
            backupAction.Category = PredefinedCategory.About.ToString();
            backupAction.Id = "Custom Backup Info";
            backupAction.ImageName = "Action_SaveScript";
            backupAction.Execute += BackupAction_Execute;

            updateAction = new SimpleAction(components);
            updateAction.Caption = "Verificar Atualizações...";
            updateAction.Category = PredefinedCategory.About.ToString();
            updateAction.Id = "Custom Update Info";
            updateAction.ImageName = "Weather_Cloudy";
            updateAction.Execute += UpdateAction_Execute;

            aboutInfoAction = new SimpleAction(components);
            aboutInfoAction.Caption = "Sobre...";
            aboutInfoAction.Category = PredefinedCategory.About.ToString();
            aboutInfoAction.Id = "Custom About Info";
            aboutInfoAction.ImageName = "Action_AboutInfo";
            aboutInfoAction.Execute += CustomAbout_Execute;
        }

        private void BackupAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            var form = new BackupRestoreForm();
            form.ShowDialog();
        }

        private void ExportAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            var folderBrowserDialog = new DevExpress.XtraEditors.XtraFolderBrowserDialog();
            folderBrowserDialog.Multiselect = false;
            folderBrowserDialog.UseParentFormIcon = true;
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                DatabaseHelper.Export(folderBrowserDialog.SelectedPath);
            }
            folderBrowserDialog.Dispose();
        }

        private void UpdateAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            // Runs the check on demand with the arguments as they stand. Any result is reported
            // through UpdateChecker_ShowMessage.
            this.updateChecker.CheckUpdate(false, 0);
        }

        private void UpdateChecker_ShowMessage(MessageOptions options)
        {
            // Passes the checker's MessageOptions through unchanged.
            Application.ShowViewStrategy.ShowMessage(options);
        }

        private void CustomAbout_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            // Every exception from creating or showing the about form is ignored, so the action
            // then does nothing visible.
            try
            {
                var form = new AboutForm();
                form.ShowDialog();
            }
            catch
            {
            }
        }
    }
}
