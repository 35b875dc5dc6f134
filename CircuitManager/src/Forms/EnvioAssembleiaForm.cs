/*
 * Runs a dialog that collects a letter, an email template and a set of congregations before an
 * email is generated. The constructor builds two lookups and two sorted list boxes. Arrow buttons
 * and double-clicks move congregations between the "available" and "will receive" lists through
 * the shared Mover routine. After the dialog closes with OK, the caller reads Carta, ModeloEmail
 * and Selecionadas. OkButton_Click validates first and blocks the close when something is missing.
 * Whether the letter may be left empty is fixed at construction by cartaObrigatoria.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CircuitManager.Module.BusinessObjects;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

namespace CircuitManager.Forms {
    /// Janela para redigir o email de envio de uma assembleia de designação: carta, modelo e congregações
    /// que receberão.
    public class EnvioAssembleiaForm : XtraForm {
        /// <summary>
        /// ConfigurarLookup clears ValueMember, so EditValue holds the chosen row object itself.
        /// The as-cast yields null when nothing is chosen.
        /// </summary>
        public Carta Carta => cartaEdit.EditValue as Carta;
        public ModeloEmail ModeloEmail => emailEdit.EditValue as ModeloEmail;
        /// <summary>
        /// Builds a new list on each read, so later moves between the list boxes don't change a
        /// list already returned.
        /// </summary>
        public IReadOnlyList<Congregacao> Selecionadas => selecionadasList.Items.Cast<Congregacao>().ToList();

        private readonly LookUpEdit cartaEdit = new LookUpEdit();
        private readonly LookUpEdit emailEdit = new LookUpEdit();
        private readonly ListBoxControl disponiveisList = new ListBoxControl();
        private readonly ListBoxControl selecionadasList = new ListBoxControl();
        private readonly SimpleButton okButton = new SimpleButton { Text = "Gerar email", DialogResult = DialogResult.OK };
        /// <summary>
        /// Read by OkButton_Click to decide whether a missing letter blocks the OK.
        /// </summary>
        private readonly bool cartaObrigatoria;

        public EnvioAssembleiaForm(string titulo, IList<Carta> cartas, Carta carta, bool cartaObrigatoria,
            IList<ModeloEmail> modelos, ModeloEmail modelo,
            IEnumerable<Congregacao> selecionadas, IEnumerable<Congregacao> disponiveis) {
            this.cartaObrigatoria = cartaObrigatoria;
            Text = titulo;
            StartPosition = FormStartPosition.CenterParent;
            Size = new System.Drawing.Size(820, 560);
            MinimumSize = new System.Drawing.Size(640, 420);
            ShowIcon = false;

            // An optional letter gets "(sem carta)" as its null text and allows clearing. A
            // required one passes null, which turns null input off.
            ConfigurarLookup(cartaEdit, cartas, carta, cartaObrigatoria ? null : "(sem carta)");
            ConfigurarLookup(emailEdit, modelos, modelo, null);

            // Both lists share these settings, so items moved by Mover are shown in ascending
            // order and can be multi-selected with Shift/Ctrl.
            foreach (var lista in new[] { disponiveisList, selecionadasList }) {
                lista.DisplayMember = "Nome";
                lista.SelectionMode = SelectionMode.MultiExtended;
                lista.SortOrder = SortOrder.Ascending;
                lista.Dock = DockStyle.Fill;
            }
            disponiveisList.Items.AddRange(disponiveis.ToArray());
            selecionadasList.Items.AddRange(selecionadas.ToArray());
            // A double-click moves only the selected items, like the single-arrow buttons.
            disponiveisList.DoubleClick += (_, _) => Mover(disponiveisList, selecionadasList, false);
            selecionadasList.DoubleClick += (_, _) => Mover(selecionadasList, disponiveisList, false);

            var setas = new FlowLayoutPanel {
                FlowDirection = FlowDirection.TopDown,
                Dock = DockStyle.Fill,
                Padding = new Padding(0, 40, 0, 0),
                AutoSize = true
            };
            // The ">>" and "<<" buttons pass true, so every item in the source list moves
            // regardless of selection.
            setas.Controls.AddRange(new Control[] {
                Botao(">", "Adicionar as selecionadas", () => Mover(disponiveisList, selecionadasList, false)),
                Botao(">>", "Adicionar todas", () => Mover(disponiveisList, selecionadasList, true)),
                Botao("<", "Remover as selecionadas", () => Mover(selecionadasList, disponiveisList, false)),
                Botao("<<", "Remover todas", () => Mover(selecionadasList, disponiveisList, true))
            });

            // The middle column shrinks to fit the arrow buttons. The two lists split the
            // remaining width evenly, and row 1 takes all height left under the labels.
            var grade = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 2 };
            grade.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            grade.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            grade.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            grade.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            grade.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            grade.Controls.Add(Rotulo("Congregações disponíveis"), 0, 0);
            grade.Controls.Add(Rotulo("Congregações que receberão o email"), 2, 0);
            grade.Controls.Add(disponiveisList, 0, 1);
            grade.Controls.Add(setas, 1, 1);
            grade.Controls.Add(selecionadasList, 2, 1);

            var linhas = new TableLayoutPanel {
                Dock = DockStyle.Top,
                ColumnCount = 2,
                RowCount = 2,
                AutoSize = true,
                Padding = new Padding(0, 0, 0, 8)
            };
            linhas.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            linhas.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            linhas.Controls.Add(Rotulo("Carta"), 0, 0);
            linhas.Controls.Add(cartaEdit, 1, 0);
            linhas.Controls.Add(Rotulo("Email"), 0, 1);
            linhas.Controls.Add(emailEdit, 1, 1);

            var cancelar = new SimpleButton { Text = "Cancelar", DialogResult = DialogResult.Cancel };
            var botoes = new FlowLayoutPanel {
                Dock = DockStyle.Bottom,
                FlowDirection = FlowDirection.RightToLeft,
                AutoSize = true,
                Padding = new Padding(0, 8, 0, 0)
            };
            botoes.Controls.AddRange(new Control[] { cancelar, okButton });

            var conteudo = new Panel { Dock = DockStyle.Fill, Padding = new Padding(12) };
            // The grid is added first so that docking lays out the bottom buttons and top rows
            // before it. The Fill-docked grid then takes only the remaining space.
            conteudo.Controls.Add(grade);
            conteudo.Controls.Add(linhas);
            conteudo.Controls.Add(botoes);
            Controls.Add(conteudo);

            // Enter clicks okButton and so runs the same validation as a mouse click.
            AcceptButton = okButton;
            CancelButton = cancelar;
            okButton.Click += OkButton_Click;
        }

        /// <summary>
        /// The button's DialogResult is OK, so the form would close after this handler. Setting
        /// DialogResult to None on an error keeps it open. The checks run in order and report only
        /// the first failure. For example, with a required letter unset and no congregations
        /// selected, only "Escolha a carta." is shown.
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e) {
            string erro = null;
            if (cartaObrigatoria && Carta == null) erro = "Escolha a carta.";
            else if (ModeloEmail == null) erro = "Escolha o modelo do email.";
            else if (selecionadasList.ItemCount == 0) erro = "Selecione ao menos uma congregação.";
            if (erro != null) {
                XtraMessageBox.Show(this, erro, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                DialogResult = DialogResult.None;
            }
        }

        /// <summary>
        /// Binds the lookup to the given list and shows one column, "Name", with no header or
        /// footer. A null textoVazio means a value must be chosen.
        /// </summary>
        private static void ConfigurarLookup<T>(LookUpEdit edit, IList<T> itens, T valor, string textoVazio) where T : class {
            edit.Dock = DockStyle.Fill;
            edit.Properties.DataSource = itens;
            edit.Properties.DisplayMember = "Name";
            edit.Properties.ValueMember = null;
            edit.Properties.Columns.Add(new LookUpColumnInfo("Name", "Nome"));
            edit.Properties.ShowHeader = false;
            edit.Properties.ShowFooter = false;
            // The user cannot type text and can only pick from the dropdown.
            edit.Properties.TextEditStyle = TextEditStyles.HideTextEditor;
            edit.Properties.NullText = textoVazio ?? string.Empty;
            edit.Properties.AllowNullInput = textoVazio == null ? DevExpress.Utils.DefaultBoolean.False : DevExpress.Utils.DefaultBoolean.True;
            // Set after the data source and columns, so the initial value can be shown as one of
            // the bound rows.
            edit.EditValue = valor;
        }

        private static LabelControl Rotulo(string texto) => new LabelControl {
            Text = texto,
            Padding = new Padding(0, 4, 8, 4),
            AutoSizeMode = LabelAutoSizeMode.Default
        };

        /// <summary>
        /// Creates a narrow button with a tooltip that runs the given action on click.
        /// </summary>
        private static SimpleButton Botao(string texto, string dica, Action acao) {
            var botao = new SimpleButton { Text = texto };
            botao.ToolTip = dica;
            botao.Width = 44;
            botao.Margin = new Padding(6, 3, 6, 3);
            botao.Click += (_, _) => acao();
            return botao;
        }

        private static void Mover(ListBoxControl origem, ListBoxControl destino, bool todas) {
            // Copies the items into a list first, because removing from origem inside the loop
            // would change the collection being enumerated. With nothing selected and todas false,
            // the list is empty and nothing moves.
            var itens = (todas ? origem.Items.Cast<object>() : origem.SelectedItems.Cast<object>()).ToList();
            // BeginUpdate/EndUpdate suspend redrawing of both lists while the batch is moved, so
            // they repaint once at the end.
            destino.BeginUpdate();
            origem.BeginUpdate();
            foreach (var item in itens) {
                origem.Items.Remove(item);
                destino.Items.Add(item);
            }
            origem.EndUpdate();
            destino.EndUpdate();
        }
    }
}
