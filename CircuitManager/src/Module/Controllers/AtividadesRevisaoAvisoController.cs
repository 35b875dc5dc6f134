/*
 * Shows, at most once per activation of the main window, the notice text waiting in a pending file
 * in the app data folder, then deletes that file. The work is deferred to the first WinForms Idle
 * event, and the handler detaches itself before doing anything. Blank lines are dropped, at most
 * LinhasNoAviso lines are shown, and the rest are counted. Any exception is only logged.
 */
using System;
using System.IO;
using System.Linq;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using CircuitManager.Module.Helpers;

namespace CircuitManager.Module.Controllers
{
    /// <summary>
    /// Ao abrir a janela principal, avisa que houve atividades revisadas.
    /// Lê o arquivo pendente e o apaga.
    /// </summary>
    public class AtividadesRevisaoAvisoController : WindowController
    {
        /// <summary>
        /// Example: 20 non-blank lines show the first 15, followed by "… e mais 5 item(ns)."
        /// </summary>
        private const int LinhasNoAviso = 15;

        public AtividadesRevisaoAvisoController()
        {
            TargetWindowType = WindowType.Main;
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            // Waiting for Idle defers the dialog until the message loop has nothing pending.
            System.Windows.Forms.Application.Idle += Application_Idle;
        }

        protected override void OnDeactivated()
        {
            System.Windows.Forms.Application.Idle -= Application_Idle;
            base.OnDeactivated();
        }

        private void Application_Idle(object sender, EventArgs e)
        {
            // Detaching first means the handler runs only once, even if reading the file or
            // showing the dialog throws.
            System.Windows.Forms.Application.Idle -= Application_Idle;

            try
            {
                var caminho = Path.Combine(Util.AppData(), "Atividades - revisão.pendente");
                if (!File.Exists(caminho)) return;

                var linhas = File.ReadAllLines(caminho).Where(l => !string.IsNullOrWhiteSpace(l)).ToList();
                // The file is deleted before the dialog appears, so the notice is not repeated. A
                // file with only blank lines is still deleted, and nothing is shown.
                File.Delete(caminho);
                if (linhas.Count == 0) return;

                var mensagem = string.Join(Environment.NewLine, linhas.Take(LinhasNoAviso));
                if (linhas.Count > LinhasNoAviso)
                    mensagem += $"{Environment.NewLine} • ... e mais {linhas.Count - LinhasNoAviso} item(ns).";

                mensagem += $"{Environment.NewLine}{Environment.NewLine}Nenhum valor digitado nas visitas foi perdido. " +
                            $"Resumo completo em:{Environment.NewLine}{Path.Combine(Util.AppData(), "Atividades - revisão.txt")}";

                DevExpress.XtraEditors.XtraMessageBox.Show(mensagem, "Atividades revisadas",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // File or dialog errors are written to the trace log and swallowed, so they do not
                // stop the main window.
                Tracing.Tracer.LogError(ex);
            }
        }
    }
}
