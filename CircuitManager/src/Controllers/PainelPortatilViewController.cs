/*
 * Adds a two-item command to visit views: one item writes an HTML panel file built from the visit,
 * the other reads such a file back and applies its notes. Both paths first commit pending edits in
 * the view's object space. They then work on a copy of the visit in a separate object space, which
 * is committed and disposed. Export takes its password from the first Configuracao record and may
 * ask the user to define one. Import first tries the stored password, then asks the user until the
 * file opens or they cancel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CircuitManager.Forms;
using CircuitManager.Helpers;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Painel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.ReportsV2;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.XtraEditors;
using DevExpress.XtraSplashScreen;

namespace CircuitManager.Controllers;

/// <summary>
/// Botão "Painel portátil" na visita: gera o arquivo HTML (senha opcional) e
/// importa as anotações do superintendente de volta.
/// </summary>
public class PainelPortatilViewController : ViewController {
    public PainelPortatilViewController() {
        TargetObjectType = typeof(Visita);
        TargetViewType = ViewType.Any;

        // With ItemIsOperation each item acts as a command that fires Execute with the chosen
        // item. RequireSingleObject keeps the action enabled only when exactly one visit is
        // selected.
        var action = new SingleChoiceAction(this, "painelPortatilAction", PredefinedCategory.Tools) {
            Caption = "Painel Portátil",
            ToolTip = "Leve a visita para o celular ou tablet num arquivo protegido por senha",
            ImageName = "Logo",
            ItemType = SingleChoiceActionItemType.ItemIsOperation,
            SelectionDependencyType = SelectionDependencyType.RequireSingleObject
        };
        gerarItem = new ChoiceActionItem("Gerar painel portátil", null) { ImageName = "Export" };
        importarItem = new ChoiceActionItem("Importar anotações", null) { ImageName = "Import" };
        action.Items.Add(gerarItem);
        action.Items.Add(importarItem);
        action.Execute += PainelAction_Execute;
        painelAction = action;
    }

    private readonly SingleChoiceAction painelAction;
    private readonly ChoiceActionItem gerarItem;
    private readonly ChoiceActionItem importarItem;

    private void PainelAction_Execute(object sender, SingleChoiceActionExecuteEventArgs e) {
        // With no current Visita (e.g. nothing focused), neither branch runs.
        if (e.CurrentObject is not Visita visita) {
            return;
        }
        // Items are compared by reference to the stored fields, so any item other than gerarItem
        // runs the import.
        if (e.SelectedChoiceActionItem == gerarItem) {
            Gerar(visita);
        } else {
            Importar(visita);
        }
    }

    // ---------------- Gerar ----------------

    private void Gerar(Visita visita) {
        // The suggested file name and the default folder both use the congregation, so visits
        // without one stop here.
        if (visita.Congregacao == null) {
            Application.ShowViewStrategy.ShowMessage("O painel portátil é feito para visitas a congregações.", InformationType.Warning);
            return;
        }
        // The export reads the visit through a new object space, which only sees committed data,
        // so unsaved edits in this view are saved first.
        if (ObjectSpace.IsModified) {
            ObjectSpace.CommitChanges();
        }
        // A false result means the user cancelled defining a password. A true result with a null
        // senha means the file is written without protection.
        if (!SenhaConfigurada(out var senha)) {
            return;
        }

        // NomeArquivo strips characters that are invalid in file names, such as slashes, from the
        // congregation name.
        using var salvar = new System.Windows.Forms.SaveFileDialog {
            Title = "Salvar painel portátil",
            Filter = "Painel portátil (*.html)|*.html",
            FileName = NomeArquivo($"Visita - {visita.Congregacao.Nome} - {visita.Data:dd-MM-yyyy}.html"),
            InitialDirectory = Diretorio(visita)
        };
        if (salvar.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
            return;
        }

        // The wait form is closed in the finally block, so an exception while building or writing
        // the file does not leave it on screen.
        SplashScreenManager.ShowDefaultWaitForm("Gerando painel portátil", "Aguarde...");
        try {
            using var os = Application.CreateObjectSpace(typeof(Visita));
            var v = os.GetObject(visita);
            var dados = PainelPortatil.Montar(os, v, DateTime.Now);
            // Fotos embutidas no arquivo.
            PainelPortatil.ColocarFotos(os, v, dados, irmao => FotoPessoa.DataUri(irmao, 64));
            // Anything Montar or ColocarFotos changed in this object space is committed before the
            // reports are loaded.
            if (os.IsModified) {
                os.CommitChanges();
            }
            // A failure loading either report is only logged, so the file is still written, just
            // without those report fields.
            try {
                var storage = ReportDataProvider.GetReportStorage(Application.ServiceProvider);
                dados.RelatorioAnterior = PainelPortatil.RelatorioAnterior(os, v, storage.LoadReport);
                dados.RelatorioAtual = PainelPortatil.RelatorioAtual(os, v, storage.LoadReport);
            } catch (Exception ex) {
                Tracer.LogError(ex);
            }
            var html = PainelPortatil.GerarHtml(new PortatilConteudo { Dados = dados }, senha);
            File.WriteAllText(salvar.FileName, html);
        } finally {
            SplashScreenManager.CloseDefaultWaitForm();
        }

        Application.ShowViewStrategy.ShowMessage(
            senha == null
                ? "Painel gerado sem senha (a segurança está desligada na Configuração). Envie o arquivo para o celular ou tablet e abra no navegador."
                : "Painel gerado. Envie o arquivo para o celular ou tablet e abra no navegador (Chrome ou Safari).",
            InformationType.Success);
        // Opens Explorer with the new file selected, so the user can send it on.
        Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{salvar.FileName}\"") { UseShellExecute = true });
    }

    // ---------------- Importar ----------------

    private void Importar(Visita visita) {
        using var abrir = new System.Windows.Forms.OpenFileDialog {
            Title = "Importar anotações do painel portátil",
            Filter = "Painel portátil (*.html)|*.html",
            InitialDirectory = Diretorio(visita)
        };
        if (abrir.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
            return;
        }
        var conteudoHtml = File.ReadAllText(abrir.FileName);

        // Primeira tentativa com a senha gravada na Configuração.
        PortatilConteudo conteudo = null;
        // If no Configuracao exists, the stored password is null. A CryptographicException is
        // taken to mean the stored password does not open the file, so the user is asked below.
        try {
            conteudo = PainelPortatil.LerHtml(conteudoHtml, ConfiguracaoAtual()?.SenhaPainel);
        } catch (System.Security.Cryptography.CryptographicException) {
            // pede a senha abaixo
        } catch (Exception ex) when (ex is InvalidDataException or System.Text.Json.JsonException) {
            // An InvalidDataException shows its own message, while a JSON error gets a generic
            // one. Both end the import, because retrying with another password would not help.
            XtraMessageBox.Show(ex is InvalidDataException ? ex.Message : "O arquivo não é um painel portátil válido.",
                "Importar anotações", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            return;
        }
        // One form is reused for every retry. The loop ends only after a successful read or when
        // the user cancels the dialog.
        using var digitarSenha = new SenhaPainelPortatilForm(false);
        while (conteudo == null) {
            if (digitarSenha.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
                return;
            }
            try {
                conteudo = PainelPortatil.LerHtml(conteudoHtml, digitarSenha.Senha);
            } catch (System.Security.Cryptography.CryptographicException) {
                XtraMessageBox.Show("Senha incorreta.", "Importar anotações",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }

        // If the user confirms, the data is still imported into the visit whose id is in the file,
        // not into the selected one.
        if (conteudo.Dados.VisitaId != visita.Oid) {
            var confirma = XtraMessageBox.Show(
                $"Este arquivo é da visita a {conteudo.Dados.Congregacao} ({conteudo.Dados.Periodo}), não da visita selecionada. Importar mesmo assim para a visita do arquivo?",
                "Importar anotações", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
            if (confirma != System.Windows.Forms.DialogResult.Yes) {
                return;
            }
        }
        // Observações da congregação editadas no painel só substituem as do sistema se o usuário confirmar.
        if (conteudo.Notas?.ObservacoesHtml != null) {
            // Answering No sets ObservacoesHtml to null, which is what keeps the observations
            // already stored in the system.
            var confirmaObs = XtraMessageBox.Show(
                "As observações da congregação foram editadas no painel. Substituir as observações gravadas no sistema pelas do painel?",
                "Importar anotações", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
            if (confirmaObs != System.Windows.Forms.DialogResult.Yes) {
                conteudo.Notas.ObservacoesHtml = null;
            }
        }

        if (ObjectSpace.IsModified) {
            ObjectSpace.CommitChanges();
        }
        PainelPortatil.ResultadoImportacao resultado;
        // The import runs in its own object space, and everything it changes is committed
        // together.
        using (var os = Application.CreateObjectSpace(typeof(Visita))) {
            resultado = PainelPortatil.Importar(os, conteudo);
            os.CommitChanges();
        }

        // Reloads the view so it shows the imported changes.
        ObjectSpace.Refresh();

        // Mensagem do que aconteceu
        var partes = new List<string>();
        if (resultado.Observacoes) {
            partes.Add("observações da congregação atualizadas");
        }
        if (resultado.Relatorio) {
            partes.Add("anotações gerais e das reuniões acrescentadas ao Relatório da visita");
        }
        if (resultado.Pessoas > 0) {
            partes.Add($"anotações de {resultado.Pessoas} pessoa(s) acrescentadas aos Comentários");
        }
        // Each true flag adds a clause joined by "; ". For example, Observacoes true and Pessoas 3
        // give "Importação concluída: observações da congregação atualizadas; anotações de 3
        // pessoa(s) acrescentadas aos Comentários." With no clauses, JaImportado chooses between
        // the two info messages.
        var mensagem = partes.Count > 0
            ? "Importação concluída: " + string.Join("; ", partes) + "."
            : resultado.JaImportado ? "Essas anotações já tinham sido importadas." : "O arquivo não tem anotações para importar.";
        Application.ShowViewStrategy.ShowMessage(mensagem, partes.Count > 0 ? InformationType.Success : InformationType.Info);
    }

    // ---------------- Auxiliares ----------------

    private Configuracao ConfiguracaoAtual()
        => ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();

    /// <summary>Descobre qual senha usar; se a Configuração tem segurança ligada e nenhuma senha, pede para definir (grava na Configuração).</summary>
    private bool SenhaConfigurada(out string senha) {
        senha = null;
        // A separate object space means the commit below saves only the configuration and none of
        // the view's pending edits.
        using var os = Application.CreateObjectSpace(typeof(Configuracao));
        var configuracao = os.GetObjects<Configuracao>().FirstOrDefault();
        if (configuracao == null || !configuracao.SegurancaPainel) {
            return true; // segurança desligada: arquivo sem proteção
        }
        // Clearing the value forces the prompt below. If the user cancels it, the object space is
        // disposed without a commit, so the stored value is unchanged.
        if (Configuracao.MesmaSenhaDoLogin(configuracao.SenhaPainel)) {
            // A senha do painel é inútil se igual à do login: o arquivo pode ser copiado
            // e testado à vontade. Limpa para o usuário escolher outra.
            XtraMessageBox.Show("A senha do painel não pode ser a mesma do login: o arquivo do painel pode ser copiado e testado à vontade. Escolha outra senha.",
                "Painel portátil", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            configuracao.SenhaPainel = null;
        }
        if (string.IsNullOrEmpty(configuracao.SenhaPainel)) {
            using var nova = new SenhaPainelPortatilForm(true);
            if (nova.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
                return false;
            }
            configuracao.SenhaPainel = nova.Senha;
            os.CommitChanges();
        }
        senha = configuracao.SenhaPainel;
        return true;
    }

    /// <summary>
    /// Falls back to My Documents when the congregation folder does not exist or finding it throws.
    /// </summary>
    private static string Diretorio(Visita visita) {
        try {
            var pasta = Util.DiretorioCongregacaoVisita(visita);
            return Directory.Exists(pasta) ? pasta : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        } catch {
            return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }
    }

    /// <summary>
    /// Splitting on every invalid character and concatenating the pieces removes those characters.
    /// For example, "a/b:c" becomes "abc".
    /// </summary>
    private static string NomeArquivo(string nome)
        => string.Concat(nome.Split(Path.GetInvalidFileNameChars()));
}
