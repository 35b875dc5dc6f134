/*
 * Lists the Panorama alerts in a read-only grid and reports which publisher a row belongs to.
 * Atualizar copies each alert into a private Linha row and rebinds the grid with the new list. A
 * double click on the focused row raises PessoaEscolhida, but only when that row carries a
 * non-null Pessoa.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using CircuitManager.Module.Cartoes;
using CircuitManager.Module.Models;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace CircuitManager.Forms;

/// <summary>
/// Lista os avisos do Panorama numa grade só de leitura; o duplo clique numa linha com pessoa
/// avisa quem estiver ouvindo qual publicador foi escolhido.
/// </summary>
public sealed class AlertasControl : XtraUserControl
{
    private readonly GridControl grade = new() { Dock = DockStyle.Fill };
    private readonly GridView visao;

    public event Action<Publicador>? PessoaEscolhida;

    public AlertasControl()
    {
        // The view is built on this grid and then made its MainView; Atualizar and the
        // double-click handler both work through this view.
        visao = new GridView(grade);
        grade.MainView = visao;
        visao.OptionsBehavior.Editable = false;
        visao.OptionsView.ShowGroupPanel = false;
        visao.DoubleClick += (_, _) =>
        {
            // The pattern fails when no row is focused, when the row is not a Linha, or when
            // Pessoa is null, so alerts without a person never raise the event.
            if (visao.GetFocusedRow() is Linha { Pessoa: { } pessoa })
            {
                PessoaEscolhida?.Invoke(pessoa);
            }
        };

        Controls.Add(grade);
    }

    public void Atualizar(Panorama panorama)
    {
        // Each call replaces the whole data source with a fresh list, so earlier rows and their
        // focus are discarded.
        grade.DataSource = panorama.Alertas
            .Select(a => new Linha { Tipo = a.Tipo, Nome = a.Nome, Detalhe = a.Detalhe, Pessoa = a.Pessoa })
            .ToList();
        visao.BestFitColumns();
    }

    private sealed class Linha
    {
        public string Tipo { get; init; } = "";
        public string Nome { get; init; } = "";
        public string Detalhe { get; init; } = "";

        /// <summary>
        /// Hidden from the generated columns, but each row still carries it for the double-click
        /// handler.
        /// </summary>
        [Browsable(false)]
        public Publicador? Pessoa { get; init; }
    }
}
