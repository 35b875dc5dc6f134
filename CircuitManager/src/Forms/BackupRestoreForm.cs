/*
 * Provides a two-tab dialog for backing up, exporting and restoring the application database, and
 * for exporting a single circuit. Four of the buttons open a folder or file dialog and pass the
 * chosen path straight to DatabaseHelper. The two restore buttons differ only in their file filter
 * and in the type tag they pass to StartRestore. The circuit export gathers a circuit, a folder, a
 * receiver login and a file key on the UI thread, then runs ExportacaoCircuito.Exportar on a
 * worker thread while an overlay covers the form.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using CircuitManager.Helpers;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Win;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Xpo;
using static DevExpress.Persistent.Base.Tracing;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraSplashScreen;

namespace CircuitManager.Forms
{
    public class BackupRestoreForm : XtraForm
    {
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraTab.XtraTabControl xtraTabControl1;
        private DevExpress.XtraTab.XtraTabPage tabBackup;
        private DevExpress.XtraTab.XtraTabPage tabRestore;
        private LabelControl labelControl4;
        private LabelControl labelControl3;
        private LabelControl labelControl1;
        private SimpleButton btnCancel;
        private SimpleButton btnExportar;
        private SimpleButton btnBackup;
        private LabelControl labelControl5;
        private SimpleButton btnRestaurarExportacao;
        private SimpleButton btnRestaurarBackup;
        private LabelControl labelControl2;
        private LabelControl labelControl6;
        private LabelControl labelControl7;
        private LabelControl labelControl8;
        private LabelControl labelControl9;
        private SimpleButton btnExportarCircuito;
        private LabelControl labelControl10;
        private LabelControl labelControl11;

        public BackupRestoreForm()
        {
            // This call must come first, because the next line reads btnExportar's image, which
            // only exists once the designer code has loaded it from resources.
            InitializeComponent();
            // The designer assigns no image to this button, so it reuses the Exportar button's
            // image.
            btnExportarCircuito.ImageOptions.SvgImage = btnExportar.ImageOptions.SvgImage;
        }

        /// <summary>
        /// Walks the user through choosing a circuit, a folder, a login for the receiver and a file
        /// key. Cancelling at any step returns without writing anything. Only the export itself
        /// runs off the UI thread.
        /// </summary>
        private async void btnExportarCircuito_Click(object sender, EventArgs e)
        {
            // The same application instance supplies the object space here and the connection
            // string further down, so the export reads the database the running application uses.
            CircuitManagerWindowsFormsApplication aplicacao = CircuitManagerWindowsFormsApplication.Instance;
            System.Collections.Generic.List<(Guid Oid, string Descricao, bool Ativo)> circuitos;
            // The circuit data is copied into plain tuples so nothing from the object space is
            // used after it is disposed, which happens before any dialog opens.
            using (IObjectSpace os = aplicacao.CreateObjectSpace(typeof(Circuito)))
            {
                // ToList runs the query while the object space is still open; a lazy query
                // enumerated after the using block would touch a disposed object space.
                circuitos = os.GetObjects<Circuito>()
                    .Select(c => (c.Oid, c.Descricao, c.Ativo)).OrderBy(c => c.Descricao).ToList();
            }
            // With no circuit there is nothing to pick, so the method stops before any dialog or
            // file is involved.
            if (circuitos.Count == 0)
            {
                XtraMessageBox.Show(this, "Não há circuito cadastrado.",
                    "Exportar um circuito", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            (Guid Oid, string Descricao, bool Ativo) escolhido = circuitos.FirstOrDefault(c => c.Ativo);
            // FirstOrDefault on a value tuple yields a default tuple with a null Descricao when no
            // circuit is active, so the first circuit by description is used instead.
            if (escolhido.Descricao == null) escolhido = circuitos[0];
            // With exactly one circuit the picker is skipped and that circuit is exported whether
            // it is active or not. For example, a single inactive circuit "Leste" is taken from
            // circuitos[0] without asking.
            if (circuitos.Count > 1)
            {
                // DisableTextEditor limits the answer to an item from the list, so the returned
                // text always matches a description and the First call below finds a circuit.
                ComboBoxEdit lista = new ComboBoxEdit();
                lista.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
                lista.Properties.Items.AddRange(circuitos.Select(c => c.Descricao).ToArray());
                // DefaultResponse preselects the active circuit, or the first one by description
                // when none is active.
                object escolha = XtraInputBox.Show(new XtraInputBoxArgs
                {
                    Owner = this,
                    Caption = "Exportar um circuito",
                    Prompt = "Qual circuito exportar?",
                    Editor = lista,
                    DefaultResponse = escolhido.Descricao
                });
                // The input box returns something other than a string when the user cancels.
                if (!(escolha is string descricao)) return; // cancelou
                // If two circuits share a description, the first in sorted order is taken.
                escolhido = circuitos.First(c => c.Descricao == descricao);
            }

            string pasta;
            // With Multiselect off, SelectedPath holds exactly one folder, which becomes the
            // target of Path.Combine below.
            using (XtraFolderBrowserDialog dialogFolder = new XtraFolderBrowserDialog { Multiselect = false })
            {
                dialogFolder.UseParentFormIcon = true;
                if (dialogFolder.ShowDialog() != DialogResult.OK) return;
                pasta = dialogFolder.SelectedPath;
            }

            string usuario;
            string senhaUsuario;
            // The circuit description is passed so the dialog can name the circuit. Usuario and
            // Senha are copied out before the dialog is disposed, and the final message shows the
            // receiver this login.
            using (UsuarioExportacaoForm ue = new UsuarioExportacaoForm(escolhido.Descricao))
            {
                if (ue.ShowDialog(this) != DialogResult.OK) return;
                usuario = ue.Usuario;
                senhaUsuario = ue.Senha;
            }

            string senha;
            // The key entered or generated here encrypts the file, and the receiver must type the
            // same key in Restaurar Exportação.
            using (InputPassword ip = new InputPassword($"Informe ou gere uma chave para o circuito {escolhido.Descricao}", true))
            {
                if (ip.ShowDialog() != DialogResult.OK) return;
                senha = ip.Senha;
            }
            // A key containing a single quote, double quote or semicolon is refused before any
            // file is written.
            if (senha.IndexOfAny(new[] { '\'', '"', ';' }) >= 0)
            {
                XtraMessageBox.Show(this, "A chave não pode ter aspas nem ponto e vírgula.",
                    "Exportar um circuito", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The database file path and its key are both parsed from this one connection string,
            // so the source of the export is the open database.
            string connectionString = aplicacao.ConnectionString;
            // The path is made absolute here so the worker thread gets a complete path and does
            // not depend on the current directory.
            string banco = Path.GetFullPath(DatabaseHelper.GetDatabasePathFromConnectionString(connectionString));
            string senhaBanco = DatabaseHelper.GetDatabaseKeyFromConnectionString(connectionString);
            // The prefix keeps exported files recognisable. For example, description "Sul" gives
            // "Circuito Sul".
            string nomeBase = "Circuito " + escolhido.Descricao;
            // Characters not allowed in file names become '-'. For example, "Norte/Sul" becomes
            // "Circuito Norte-Sul.exp".
            string nomeArquivo = string.Concat(nomeBase.Select(
                c => Path.GetInvalidFileNameChars().Contains(c) ? '-' : c));
            // The .exp extension matches the filter in btnRestaurarExportacao_Click, so the
            // receiver can pick the file there.
            string arquivo = Path.Combine(pasta, nomeArquivo + ".exp");

            // Every input is read on the UI thread before the export starts. The worker lambda
            // captures only these locals and does not read from the form or the application.
            DevExpress.Xpo.Metadata.XPDictionary dicionario = XpoTypesInfoHelper.GetXpoTypeInfoSource().XPDictionary;
            // The overlay blocks the form while the export runs so the buttons cannot start
            // another operation.
            IOverlaySplashScreenHandle espera = SplashScreenManager.ShowOverlayForm(this);
            // Declared outside the try so the success message after the finally block can read the
            // counts.
            ExportacaoCircuito.Resultado resultado;
            try
            {
                // Task.Run keeps the UI thread free during the export. The await resumes on the UI
                // thread, so the message boxes that follow can use this form as their owner.
                resultado = await Task.Run(() =>
                    ExportacaoCircuito.Exportar(banco, senhaBanco, escolhido.Oid, usuario, senhaUsuario,
                        arquivo, senha, dicionario));
            }
            catch (Exception ex)
            {
                // The full exception goes to the trace log, while the user sees only its Message.
                Tracer.LogError(ex);
                XtraMessageBox.Show(this, "Não foi possível exportar o circuito.\r\nErro: " + ex.Message,
                    "Exportar um circuito", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            finally
            {
                // The overlay closes in finally, so it also goes away on error. The return in the
                // catch still runs this block first.
                SplashScreenManager.CloseOverlayForm(espera);
            }
            // This message is only reached on success, because the catch returns.
            XtraMessageBox.Show(this,
                $"Circuito {escolhido.Descricao} exportado: {resultado.Congregacoes} congregação(ões), " +
                $"{resultado.Pessoas} pessoa(s) e {resultado.Visitas} visita(s).\r\n\r\n{arquivo}\r\n\r\n" +
                "Os dados dos outros circuitos ficaram de fora e o banco atual não foi alterado. " +
                "Envie o arquivo e a chave por caminhos separados. Quem recebe usa \"Restaurar Exportação\", " +
                "que substitui os dados que ele tiver, e entra com o usuário \"" + usuario + "\".",
                "Exportar um circuito", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Cancelling the dialog skips DatabaseHelper.Backup entirely. The dialog is disposed by
        /// hand because it is not wrapped in a using block.
        /// </summary>
        private void btnBackup_Click(object sender, EventArgs e)
        {
            XtraFolderBrowserDialog dialogFolder = new XtraFolderBrowserDialog();
            dialogFolder.Multiselect = false;
            dialogFolder.UseParentFormIcon = true;
            if (dialogFolder.ShowDialog() == DialogResult.OK)
            { DatabaseHelper.Backup(dialogFolder.SelectedPath); }
            dialogFolder.Dispose();
        }

        /// <summary>
        /// Works like btnBackup_Click, but hands the folder to DatabaseHelper.Export.
        /// </summary>
        private void btnExportar_Click(object sender, EventArgs e)
        {
            XtraFolderBrowserDialog dialogFolder = new XtraFolderBrowserDialog();
            dialogFolder.Multiselect = false;
            dialogFolder.UseParentFormIcon = true;
            if (dialogFolder.ShowDialog() == DialogResult.OK)
            { DatabaseHelper.Export(dialogFolder.SelectedPath); }
            dialogFolder.Dispose();
        }

        /// <summary>
        /// The filter allows only .dbs files. The "backup_type" tag tells StartRestore that the
        /// chosen file is a backup and not an export.
        /// </summary>
        private void btnRestaurarBackup_Click(object sender, EventArgs e)
        {
            XtraOpenFileDialog openBackupFile = new XtraOpenFileDialog();
            openBackupFile.Filter = "Arquivos de Backup (*.dbs)|*.dbs";
            openBackupFile.Multiselect = false;
            openBackupFile.UseParentFormIcon = true;
            openBackupFile.ValidateNames = true;
            if (openBackupFile.ShowDialog() == DialogResult.OK)
            { DatabaseHelper.StartRestore(openBackupFile.FileName, "backup_type"); }
            openBackupFile.Dispose();
        }

        /// <summary>
        /// The filter allows only .exp files, the extension the circuit export writes.
        /// "export_type" makes StartRestore treat the file as an export.
        /// </summary>
        private void btnRestaurarExportacao_Click(object sender, EventArgs e)
        {
            XtraOpenFileDialog openBackupFile = new XtraOpenFileDialog();
            openBackupFile.Filter = "Arquivos de Backup (*.exp)|*.exp";
            openBackupFile.Multiselect = false;
            openBackupFile.UseParentFormIcon = true;
            openBackupFile.ValidateNames = true;
            if (openBackupFile.ShowDialog() == DialogResult.OK)
            { DatabaseHelper.StartRestore(openBackupFile.FileName, "export_type"); }
            openBackupFile.Dispose();
        }

        /// <summary>
        /// Managed components are released only when disposing is true, which is not the case on
        /// the finalizer path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The base form is disposed on both paths, after the components.
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BackupRestoreForm));
            this.xtraTabControl1 = new DevExpress.XtraTab.XtraTabControl();
            this.tabBackup = new DevExpress.XtraTab.XtraTabPage();
            this.btnExportarCircuito = new SimpleButton();
            this.labelControl11 = new LabelControl();
            this.labelControl10 = new LabelControl();
            this.btnExportar = new SimpleButton();
            this.btnBackup = new SimpleButton();
            this.labelControl5 = new LabelControl();
            this.labelControl4 = new LabelControl();
            this.labelControl3 = new LabelControl();
            this.labelControl1 = new LabelControl();
            this.tabRestore = new DevExpress.XtraTab.XtraTabPage();
            this.btnRestaurarExportacao = new SimpleButton();
            this.btnRestaurarBackup = new SimpleButton();
            this.labelControl9 = new LabelControl();
            this.labelControl2 = new LabelControl();
            this.labelControl6 = new LabelControl();
            this.labelControl7 = new LabelControl();
            this.labelControl8 = new LabelControl();
            this.btnCancel = new SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.xtraTabControl1)).BeginInit();
            this.xtraTabControl1.SuspendLayout();
            this.tabBackup.SuspendLayout();
            this.tabRestore.SuspendLayout();
            this.SuspendLayout();
            //
            // xtraTabControl1
            //
            this.xtraTabControl1.Location = new System.Drawing.Point(12, 12);
            this.xtraTabControl1.Name = "xtraTabControl1";
            this.xtraTabControl1.SelectedTabPage = this.tabBackup;
            this.xtraTabControl1.Size = new System.Drawing.Size(559, 390);
            this.xtraTabControl1.TabIndex = 0;
            this.xtraTabControl1.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabBackup,
            this.tabRestore});
            //
            // tabBackup
            //
            this.tabBackup.Controls.Add(this.btnExportarCircuito);
            this.tabBackup.Controls.Add(this.labelControl11);
            this.tabBackup.Controls.Add(this.labelControl10);
            this.tabBackup.Controls.Add(this.btnExportar);
            this.tabBackup.Controls.Add(this.btnBackup);
            this.tabBackup.Controls.Add(this.labelControl5);
            this.tabBackup.Controls.Add(this.labelControl4);
            this.tabBackup.Controls.Add(this.labelControl3);
            this.tabBackup.Controls.Add(this.labelControl1);
            this.tabBackup.Margin = new System.Windows.Forms.Padding(10);
            this.tabBackup.Name = "tabBackup";
            this.tabBackup.Padding = new System.Windows.Forms.Padding(10);
            this.tabBackup.Size = new System.Drawing.Size(557, 366);
            this.tabBackup.Text = "Backup";
            //
            // btnExportarCircuito
            //
            this.btnExportarCircuito.ImageOptions.ImageToTextAlignment = DevExpress.XtraEditors.ImageAlignToText.TopCenter;
            this.btnExportarCircuito.ImageOptions.SvgImageSize = new System.Drawing.Size(48, 48);
            this.btnExportarCircuito.Location = new System.Drawing.Point(464, 258);
            this.btnExportarCircuito.Name = "btnExportarCircuito";
            this.btnExportarCircuito.Size = new System.Drawing.Size(80, 80);
            this.btnExportarCircuito.TabIndex = 2;
            this.btnExportarCircuito.Click += new EventHandler(this.btnExportarCircuito_Click);
            //
            // labelControl11
            //
            this.labelControl11.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.labelControl11.Appearance.Options.UseBackColor = true;
            this.labelControl11.Appearance.Options.UseTextOptions = true;
            this.labelControl11.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.labelControl11.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.labelControl11.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl11.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.labelControl11.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.DashLargeDot;
            this.labelControl11.Location = new System.Drawing.Point(13, 258);
            this.labelControl11.Name = "labelControl11";
            this.labelControl11.Size = new System.Drawing.Size(434, 80);
            this.labelControl11.TabIndex = 0;
            this.labelControl11.Text = "Gera um arquivo só com os dados de um circuito, para entregar a quem vai cuidar do" +
    " circuito. O banco atual não é alterado. Quem recebe usa \"Restaurar Exportação\" " +
    "com a chave informada aqui.";
            //
            // labelControl10
            //
            this.labelControl10.Appearance.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelControl10.Appearance.Options.UseFont = true;
            this.labelControl10.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.labelControl10.LineVisible = true;
            this.labelControl10.Location = new System.Drawing.Point(13, 241);
            this.labelControl10.Name = "labelControl10";
            this.labelControl10.Size = new System.Drawing.Size(531, 11);
            this.labelControl10.TabIndex = 0;
            this.labelControl10.Text = "Exportar um circuito";
            //
            // btnExportar
            //
            this.btnExportar.ImageOptions.ImageToTextAlignment = DevExpress.XtraEditors.ImageAlignToText.TopCenter;
            this.btnExportar.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnExportar.ImageOptions.SvgImage")));
            this.btnExportar.ImageOptions.SvgImageSize = new System.Drawing.Size(48, 48);
            this.btnExportar.Location = new System.Drawing.Point(464, 144);
            this.btnExportar.Name = "btnExportar";
            this.btnExportar.Size = new System.Drawing.Size(80, 80);
            this.btnExportar.TabIndex = 1;
            this.btnExportar.Click += new EventHandler(this.btnExportar_Click);
            //
            // btnBackup
            //
            this.btnBackup.ImageOptions.ImageToTextAlignment = DevExpress.XtraEditors.ImageAlignToText.TopCenter;
            this.btnBackup.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnBackup.ImageOptions.SvgImage")));
            this.btnBackup.ImageOptions.SvgImageSize = new System.Drawing.Size(48, 48);
            this.btnBackup.Location = new System.Drawing.Point(464, 30);
            this.btnBackup.Name = "btnBackup";
            this.btnBackup.Size = new System.Drawing.Size(80, 80);
            this.btnBackup.TabIndex = 1;
            this.btnBackup.Click += new EventHandler(this.btnBackup_Click);
            //
            // labelControl5
            //
            this.labelControl5.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.labelControl5.Appearance.Options.UseBackColor = true;
            this.labelControl5.Appearance.Options.UseTextOptions = true;
            this.labelControl5.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.labelControl5.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.labelControl5.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl5.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.labelControl5.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.DashLargeDot;
            this.labelControl5.Location = new System.Drawing.Point(13, 30);
            this.labelControl5.Name = "labelControl5";
            this.labelControl5.Size = new System.Drawing.Size(434, 80);
            this.labelControl5.TabIndex = 0;
            this.labelControl5.Text = resources.GetString("labelControl5.Text");
            //
            // labelControl4
            //
            this.labelControl4.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.labelControl4.Appearance.Options.UseBackColor = true;
            this.labelControl4.Appearance.Options.UseTextOptions = true;
            this.labelControl4.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.labelControl4.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.labelControl4.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl4.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.labelControl4.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.DashLargeDot;
            this.labelControl4.Location = new System.Drawing.Point(13, 144);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new System.Drawing.Size(434, 80);
            this.labelControl4.TabIndex = 0;
            this.labelControl4.Text = resources.GetString("labelControl4.Text");
            //
            // labelControl3
            //
            this.labelControl3.Appearance.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelControl3.Appearance.Options.UseFont = true;
            this.labelControl3.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.labelControl3.LineVisible = true;
            this.labelControl3.Location = new System.Drawing.Point(13, 127);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size(531, 11);
            this.labelControl3.TabIndex = 0;
            this.labelControl3.Text = "Exportação";
            //
            // labelControl1
            //
            this.labelControl1.Appearance.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelControl1.Appearance.Options.UseFont = true;
            this.labelControl1.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.labelControl1.LineVisible = true;
            this.labelControl1.Location = new System.Drawing.Point(13, 13);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(531, 11);
            this.labelControl1.TabIndex = 0;
            this.labelControl1.Text = "Backup";
            //
            // tabRestore
            //
            this.tabRestore.Controls.Add(this.btnRestaurarExportacao);
            this.tabRestore.Controls.Add(this.btnRestaurarBackup);
            this.tabRestore.Controls.Add(this.labelControl9);
            this.tabRestore.Controls.Add(this.labelControl2);
            this.tabRestore.Controls.Add(this.labelControl6);
            this.tabRestore.Controls.Add(this.labelControl7);
            this.tabRestore.Controls.Add(this.labelControl8);
            this.tabRestore.Name = "tabRestore";
            this.tabRestore.Size = new System.Drawing.Size(557, 366);
            this.tabRestore.Text = "Restauração";
            //
            // btnRestaurarExportacao
            //
            this.btnRestaurarExportacao.ImageOptions.ImageToTextAlignment = DevExpress.XtraEditors.ImageAlignToText.TopCenter;
            this.btnRestaurarExportacao.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnRestaurarExportacao.ImageOptions.SvgImage")));
            this.btnRestaurarExportacao.ImageOptions.SvgImageSize = new System.Drawing.Size(48, 48);
            this.btnRestaurarExportacao.Location = new System.Drawing.Point(464, 163);
            this.btnRestaurarExportacao.Name = "btnRestaurarExportacao";
            this.btnRestaurarExportacao.Size = new System.Drawing.Size(80, 74);
            this.btnRestaurarExportacao.TabIndex = 7;
            this.btnRestaurarExportacao.Click += new EventHandler(this.btnRestaurarExportacao_Click);
            //
            // btnRestaurarBackup
            //
            this.btnRestaurarBackup.ImageOptions.ImageToTextAlignment = DevExpress.XtraEditors.ImageAlignToText.TopCenter;
            this.btnRestaurarBackup.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnRestaurarBackup.ImageOptions.SvgImage")));
            this.btnRestaurarBackup.ImageOptions.SvgImageSize = new System.Drawing.Size(48, 48);
            this.btnRestaurarBackup.Location = new System.Drawing.Point(464, 66);
            this.btnRestaurarBackup.Name = "btnRestaurarBackup";
            this.btnRestaurarBackup.Size = new System.Drawing.Size(80, 74);
            this.btnRestaurarBackup.TabIndex = 7;
            this.btnRestaurarBackup.Click += new EventHandler(this.btnRestaurarBackup_Click);
            //
            // labelControl9
            //
            this.labelControl9.Appearance.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelControl9.Appearance.ForeColor = DevExpress.LookAndFeel.DXSkinColors.ForeColors.Critical;
            this.labelControl9.Appearance.Options.UseFont = true;
            this.labelControl9.Appearance.Options.UseForeColor = true;
            this.labelControl9.Appearance.Options.UseTextOptions = true;
            this.labelControl9.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.labelControl9.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.labelControl9.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl9.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.labelControl9.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.DashLargeDot;
            this.labelControl9.Location = new System.Drawing.Point(13, 14);
            this.labelControl9.Name = "labelControl9";
            this.labelControl9.Size = new System.Drawing.Size(531, 31);
            this.labelControl9.TabIndex = 2;
            this.labelControl9.Text = "IMPORTANTE! Os dados atuais serão substituídos.";
            //
            // labelControl2
            //
            this.labelControl2.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.labelControl2.Appearance.Options.UseBackColor = true;
            this.labelControl2.Appearance.Options.UseTextOptions = true;
            this.labelControl2.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.labelControl2.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.labelControl2.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl2.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.labelControl2.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.DashLargeDot;
            this.labelControl2.Location = new System.Drawing.Point(13, 66);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(434, 74);
            this.labelControl2.TabIndex = 2;
            this.labelControl2.Text = "Selecione o arquivo de backup para fazer a restauração. Lembre-se o arquivo de backup é restrito à máquina onde foi gerado e não pode ser restaurado em outro computador.";
            //
            // labelControl6
            //
            this.labelControl6.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.labelControl6.Appearance.Options.UseBackColor = true;
            this.labelControl6.Appearance.Options.UseTextOptions = true;
            this.labelControl6.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.labelControl6.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.labelControl6.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl6.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.labelControl6.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.DashLargeDot;
            this.labelControl6.Location = new System.Drawing.Point(13, 163);
            this.labelControl6.Name = "labelControl6";
            this.labelControl6.Size = new System.Drawing.Size(434, 74);
            this.labelControl6.TabIndex = 3;
            this.labelControl6.Text = "Para restaurar os dados exportados, tenha a chave de criptografia em mãos. Use a " +
    "chave para permitir a restauração do arquivo escolhido. O uso da chave incorreta " +
    "vai impedir a restauração.";
            //
            // labelControl7
            //
            this.labelControl7.Appearance.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelControl7.Appearance.Options.UseFont = true;
            this.labelControl7.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.labelControl7.LineVisible = true;
            this.labelControl7.Location = new System.Drawing.Point(13, 146);
            this.labelControl7.Name = "labelControl7";
            this.labelControl7.Size = new System.Drawing.Size(531, 11);
            this.labelControl7.TabIndex = 4;
            this.labelControl7.Text = "Restaurar Exportação";
            //
            // labelControl8
            //
            this.labelControl8.Appearance.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelControl8.Appearance.Options.UseFont = true;
            this.labelControl8.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.labelControl8.LineVisible = true;
            this.labelControl8.Location = new System.Drawing.Point(13, 49);
            this.labelControl8.Name = "labelControl8";
            this.labelControl8.Size = new System.Drawing.Size(531, 11);
            this.labelControl8.TabIndex = 5;
            this.labelControl8.Text = "Restaurar Backup";
            //
            // btnCancel
            //
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(438, 414);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(132, 28);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "&Cancelar";
            //
            // BackupRestoreForm
            //
            this.Appearance.Options.UseFont = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(586, 455);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.xtraTabControl1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.IconOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("BackupRestoreForm.IconOptions.SvgImage")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BackupRestoreForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Backup e Restauração";
            ((System.ComponentModel.ISupportInitialize)(this.xtraTabControl1)).EndInit();
            this.xtraTabControl1.ResumeLayout(false);
            this.tabBackup.ResumeLayout(false);
            this.tabRestore.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
