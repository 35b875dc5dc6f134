/*
 * Draws a person's photo, with an optional smaller subtitle line, beside the text of grid cells
 * whose value resolves to a person. When the list's controls are created, it takes the GridView
 * from the GridListEditor and maps which columns show a person: the row itself, a person-typed
 * member, or that member's Nome/NomeReduzido path. It then raises the row height and subscribes to
 * CustomDrawCell. The grid reference and column map are shared state that Soltar clears on
 * rebinding and on deactivation, so the handler is never left on an old grid.
 */
using CircuitManager.Helpers;
using CircuitManager.Module.Painel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Layout;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.ExpressApp.Win.Templates;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace CircuitManager.Controllers
{
    // Desenha a foto (32px) ao lado do nome nas colunas de pessoas das listas e garante a altura mínima das linhas.
    public class PessoasListViewController : ViewController<DevExpress.ExpressApp.ListView>
    {
        private const int TamanhoFoto = 32;

        private GridView gridView;

        /// <summary>
        /// Pessoa pulls the person out of a row object. Membro is passed to PessoaVisual.De and is
        /// null when the row type is itself a person or the column shows the row itself.
        /// </summary>
        private sealed record ColunaPessoa(Func<object, object> Pessoa, string Membro);

        /// <summary>
        /// Keyed by the current grid's GridColumn instances, so it is only valid for the grid
        /// stored in gridView.
        /// </summary>
        private readonly Dictionary<GridColumn, ColunaPessoa> colunas = new();

        protected override void OnViewControlsCreated()
        {
            base.OnViewControlsCreated();

            // Returning when the same grid is already wired keeps a second CreateControls from
            // subscribing CustomDrawCell twice.
            if (View.Editor is not GridListEditor { GridView: { } grid } || ReferenceEquals(gridView, grid))
            {
                return;
            }

            // The previous grid is detached first because the map holds that grid's columns.
            Soltar();
            Mapear(grid);

            // With no person columns, gridView stays null and nothing is subscribed, so Soltar
            // later has nothing to undo.
            if (colunas.Count == 0)
            {
                return;
            }

            gridView = grid;
            // Columns carrying a member name get 32 + 8 = 40px, otherwise 36px; the height is only
            // ever raised, never lowered.
            var altura = colunas.Values.Any(c => c.Membro != null) ? TamanhoFoto + 8 : 36;
            if (gridView.RowHeight < altura)
            {
                gridView.RowHeight = altura;
            }

            gridView.CustomDrawCell += GridView_CustomDrawCell;
        }

        protected override void OnDeactivated()
        {
            Soltar();
            base.OnDeactivated();
        }

        /// <summary>
        /// The null check lets this run when nothing is attached, as on a first binding or a
        /// repeated deactivation.
        /// </summary>
        private void Soltar()
        {
            if (gridView != null)
            {
                gridView.CustomDrawCell -= GridView_CustomDrawCell;
            }

            gridView = null;
            colunas.Clear();
        }

        private void Mapear(GridView grid)
        {
            var type = View.ObjectTypeInfo;
            string membroFotoTopo = null;
            // When the listed type is itself a person, the photo goes on a single name column: the
            // default member, else Nome, else NomeReduzido, whichever comes first and is visible.
            var ehTopo = PessoaVisual.EhPessoa(type.Type);
            if (ehTopo)
            {
                var visiveis = grid.Columns.Where(c => c.Visible).Select(c => c.FieldName).ToList();
                membroFotoTopo = new[] { type.DefaultMember?.Name, "Nome", "NomeReduzido" }
                    .Where(n => n != null && visiveis.Contains(n)).FirstOrDefault();
            }

            foreach (GridColumn coluna in grid.Columns)
            {
                // A trailing '!' is stripped so the column matches its plain member name.
                var campo = coluna.FieldName.TrimEnd('!');
                if (campo == membroFotoTopo)
                {
                    colunas[coluna] = new ColunaPessoa(linha => linha, null);
                    continue;
                }

                var membro = type.FindMember(campo);
                if (membro != null && PessoaVisual.EhPessoa(membro.MemberType))
                {
                    // Membro is null on person-typed lists, so De receives a member name only when
                    // the row is not a person.
                    colunas[coluna] = new ColunaPessoa(membro.GetValue, ehTopo ? null : membro.Name);
                    continue;
                }

                // For a path such as "Dono.Nome", i = 4, the suffix "Nome" qualifies and "Dono" is
                // looked up; i > 0 rejects fields with no dot or a leading dot.
                var i = campo.LastIndexOf('.');
                if (i > 0 && campo[(i + 1)..] is "Nome" or "NomeReduzido")
                {
                    var caminho = type.FindMember(campo[..i]);
                    if (caminho != null && PessoaVisual.EhPessoa(caminho.MemberType))
                    {
                        colunas[coluna] = new ColunaPessoa(caminho.GetValue, ehTopo ? null : caminho.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Rows that are not of the view's type are resolved through the view's ObjectSpace; any
        /// failure yields null, so the cell keeps its default drawing.
        /// </summary>
        private object Linha(int handle)
        {
            var row = gridView.GetRow(handle);
            if (row == null || View.ObjectTypeInfo.Type.IsInstanceOfType(row))
            {
                return row;
            }

            try
            {
                return View.ObjectSpace.GetObject(row);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void GridView_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
        {
            // Negative handles (group and special rows) and unmapped columns are left to the grid.
            if (e.Column == null || !colunas.TryGetValue(e.Column, out var coluna) || e.RowHandle < 0)
            {
                return;
            }

            var linha = Linha(e.RowHandle);
            if (linha == null)
            {
                return;
            }

            PessoaVisual pessoa;
            // An exception while building the person falls back to default drawing instead of
            // breaking the paint.
            try
            {
                pessoa = PessoaVisual.De(coluna.Pessoa(linha), View.ObjectTypeInfo.Type, coluna.Membro);
            }
            catch (Exception)
            {
                return;
            }

            if (pessoa == null)
            {
                return;
            }

            // The text is read first, then the cell is default-drawn with empty text so the
            // background, borders and selection are painted without the name, and the text is
            // restored afterwards.
            var texto = gridView.GetRowCellDisplayText(e.RowHandle, e.Column);
            e.DisplayText = string.Empty;
            e.DefaultDraw();
            e.DisplayText = texto;

            var bounds = e.Bounds;
            // The side is capped at the cell height minus 4: a 40px cell gives 32 at y + 4, a 30px
            // cell gives 26.
            var lado = Math.Min(TamanhoFoto, bounds.Height - 4);
            e.Cache.DrawImage(pessoa.Foto(TamanhoFoto), new Rectangle(bounds.X + 3, bounds.Y + (bounds.Height - lado) / 2, lado, lado));

            // The text starts 9px past the photo (3px margin plus a 6px gap), and its width is
            // floored at 0 for narrow columns.
            var x = bounds.X + lado + 9;
            var areaTexto = new Rectangle(x, bounds.Y, Math.Max(0, bounds.Right - x - 2), bounds.Height);
            var cor = e.Appearance.GetForeColor();
            using var formato = new StringFormat(StringFormatFlags.NoWrap)
            {
                LineAlignment = StringAlignment.Center,
                Trimming = StringTrimming.EllipsisCharacter
            };

            if (string.IsNullOrEmpty(pessoa.Subtitulo))
            {
                e.Cache.DrawString(texto, e.Appearance.GetFont(), e.Cache.GetSolidBrush(cor), areaTexto, formato);
            }
            else
            {
                var fonte = e.Appearance.GetFont();
                // The name takes the upper half and the subtitle the lower half, in a font one
                // point smaller (never below 6.5) and the same colour at alpha 150.
                var meio = areaTexto.Y + areaTexto.Height / 2;
                e.Cache.DrawString(texto, fonte, e.Cache.GetSolidBrush(cor),
                    new Rectangle(areaTexto.X, areaTexto.Y + 2, areaTexto.Width, meio - areaTexto.Y - 1), formato);
                using var fonteSub = new Font(fonte.FontFamily, Math.Max(6.5f, fonte.Size - 1), FontStyle.Regular);
                e.Cache.DrawString(pessoa.Subtitulo, fonteSub, e.Cache.GetSolidBrush(Color.FromArgb(150, cor)),
                    new Rectangle(areaTexto.X, meio, areaTexto.Width, areaTexto.Bottom - meio - 2), formato);
            }

            // Handled stops the grid from drawing its own text over the custom drawing.
            e.Handled = true;
        }
    }
}
