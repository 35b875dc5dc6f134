/*
 * Swaps the XAF main window between its full ribbon layout and a compact one, with a module bar
 * beside a folder tree, following Aparencia.Outlook and its LayoutMudou event. Preparar runs once
 * per RibbonForm template and adds two status-bar items; Aplicar then builds the bar and the
 * folder TreeList and saves every ribbon setting it overwrites, and Remover restores those saved
 * values. The navigation action's selected item is the shared state: bar and tree clicks execute
 * it, and its SelectedItemChanged event drives the bar index and tree focus back. Soltar must run
 * before Preparar on a new template, because Preparar returns early while form is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CircuitManager.Forms;
using CircuitManager.Helpers;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Utils;
using DevExpress.Images;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.Utils.Svg;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Navigation;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraNavBar;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace CircuitManager.Controllers;

/// <summary>
/// Substitui a faixa de opções do template XAF por uma barra de módulos
/// compacta ao lado de um painel de pastas.
/// Uma escolha do usuário, lembrada como os demais aspectos do tema.
/// </summary>
public class LayoutOutlookController : WindowController
{
    /// <summary>
    /// Indent per tree level in pixels, used as the TreeList's TreeLevelWidth.
    /// </summary>
    private const int Recuo = 12;
    /// <summary>
    /// Global TouchScaleFactor used while the compact layout is active; the previous factor is kept
    /// in toqueAntes.
    /// </summary>
    private const float EscalaFaixa = 1.3f;
    /// <summary>
    /// Loaded into setas under key "fechada" at index 0, which Seta shows on collapsed nodes that
    /// have children.
    /// </summary>
    private const string SetaFechada = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 16 16\"><style>.Black{fill:#727272;}</style><path class=\"Black\" d=\"M6 4l4 4-4 4-1-1 3-3-3-3z\"/></svg>";
    /// <summary>
    /// Loaded under key "aberta" at index 1, which Seta shows on expanded nodes.
    /// </summary>
    private const string SetaAberta = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 16 16\"><style>.Black{fill:#727272;}</style><path class=\"Black\" d=\"M4 6l4 4 4-4-1-1-3 3-3-3z\"/></svg>";

    private RibbonForm form;
    private BarCheckItem itemLayout;
    private BarButtonItem itemTema;
    private BarraModulos barra;
    private Control painelLateral;
    /// <summary>
    /// True while Encaixar reorders controls, so Form_Layout ignores the layout events that the
    /// reordering raises.
    /// </summary>
    private bool encaixando;
    /// <summary>
    /// layoutAntes, faixaLookAndFeel with compactoAntes, and toqueAntes hold what Aplicar
    /// overwrote; null means nothing was changed, so Remover restores only what was set.
    /// </summary>
    private CommandLayout? layoutAntes;
    private UserLookAndFeel faixaLookAndFeel;
    private DefaultBoolean compactoAntes;
    /// <summary>
    /// Holds TouchUI, AffectOnlyRibbon and the global TouchScaleFactor, in that order.
    /// </summary>
    private (DefaultBoolean, bool, float)? toqueAntes;
    private RibbonPage paginaExibir;
    private Control painelPastas;
    private ShowNavigationItemController navegacao;
    private TreeList pastas;
    private const int MargemPastas = 6;
    private Panel margemPastas;
    private SvgImageCollection imagensPastas;
    private SvgImageCollection setas;
    /// <summary>
    /// inicio is the startup leaf, shown as the first bar entry and kept out of the tree;
    /// grupoAberto is the module whose children the tree currently shows.
    /// </summary>
    private ChoiceActionItem inicio;
    private ChoiceActionItem grupoAberto;
    /// <summary>
    /// Set while MarcarAberto moves tree focus, so Abrir does not execute the action in response.
    /// </summary>
    private bool sincronizando;
    /// <summary>
    /// Children of the reused side panel paired with their visibility before Aplicar hid them,
    /// restored by Remover.
    /// </summary>
    private readonly List<(Control, bool)> navegacaoOriginal = new List<(Control, bool)>();
    /// <summary>
    /// Bar order: entry i in barra stands for modulos[i].
    /// </summary>
    private List<ChoiceActionItem> modulos = new List<ChoiceActionItem>();

    public LayoutOutlookController()
    {
        TargetWindowType = WindowType.Main;
    }

    protected override void OnActivated()
    {
        base.OnActivated();
        Aparencia.AplicarTema();
        // A template change brings a new form, so the handler drops everything built on the old
        // one and prepares the new one.
        Frame.TemplateChanged += Frame_TemplateChanged;
        Aparencia.LayoutMudou += Aparencia_LayoutMudou;
        Preparar();
    }

    protected override void OnDeactivated()
    {
        Frame.TemplateChanged -= Frame_TemplateChanged;
        Aparencia.LayoutMudou -= Aparencia_LayoutMudou;
        Soltar();
        base.OnDeactivated();
    }

    private void Frame_TemplateChanged(object sender, EventArgs e)
    {
        // Soltar clears form; without that, Preparar would return at once and the new template
        // would get no status-bar items.
        Soltar();
        Preparar();
    }

    private void Aparencia_LayoutMudou(object sender, EventArgs e)
    {
        if (itemLayout != null)
        {
            // The check means classic layout, so it is the inverse of Outlook; setting it raises
            // CheckedChanged, which writes back the same Outlook value.
            itemLayout.Checked = !Aparencia.Outlook;
        }
        if (Aparencia.Outlook)
        {
            Aplicar();
            return;
        }
        Remover();
    }

    private void Preparar()
    {
        // Needs a RibbonForm that has a status bar; a non-null form means this template is already
        // prepared.
        if (form != null || Frame.Template is not RibbonForm ribbonForm || ribbonForm.StatusBar == null)
        {
            return;
        }
        form = ribbonForm;
        RibbonBarManager manager = form.Ribbon.Manager;

        itemLayout = new BarCheckItem(manager, !Aparencia.Outlook)
        {
            Caption = "Layout Clássico",
            PaintStyle = BarItemPaintStyle.CaptionGlyph
        };
        itemLayout.ImageOptions.SvgImage = ImagemSvg("Action_WindowList");
        itemLayout.Hint = "Navegação e faixa de opções completas, como antes do layout Outlook";
        itemLayout.Alignment = BarItemLinkAlignment.Right;
        // Toggling the check writes Aparencia.Outlook, whose LayoutMudou handler then applies or
        // removes the compact layout.
        itemLayout.CheckedChanged += (_, _) => Aparencia.Outlook = !itemLayout.Checked;

        itemTema = new BarButtonItem(manager, TextoTema())
        {
            PaintStyle = BarItemPaintStyle.CaptionGlyph
        };
        itemTema.ImageOptions.SvgImage = IconeTema();
        itemTema.Hint = "Alternar entre o tema claro e o escuro";
        itemTema.Alignment = BarItemLinkAlignment.Right;
        itemTema.ItemClick += (_, _) => AlternarTema();

        form.StatusBar.ItemLinks.Add(itemTema);
        form.StatusBar.ItemLinks.Add(itemLayout);

        // An already visible form gets the layout now; otherwise it waits for the first Shown,
        // which unsubscribes itself.
        if (form.Visible)
        {
            AplicarSeOutlook();
            return;
        }
        form.Shown += Form_Shown;
    }

    private void Form_Shown(object sender, EventArgs e)
    {
        form.Shown -= Form_Shown;
        AplicarSeOutlook();
    }

    private void AplicarSeOutlook()
    {
        if (Aparencia.Outlook)
        {
            Aplicar();
            return;
        }
        // In classic mode the original navigation control and its top-level host are made visible.
        MostrarNavegacao();
    }

    /// <summary>
    /// Takes the first accordion, NavBar or TreeList in depth-first order, skipping pastas, then
    /// climbs to its ancestor directly under form. Returns (control, host); the host is the control
    /// itself when it sits on form, and both are null when none is found. When the chain never
    /// reaches form, the host is the topmost ancestor, which Aplicar rejects.
    /// </summary>
    private (Control, Control) NavegacaoOriginal()
    {
        Control navegacaoControle = Todos(form).FirstOrDefault(c =>
            (c is AccordionControl || c is NavBarControl || c is TreeList) && c != pastas);
        Control painel = navegacaoControle;
        while (painel?.Parent != null && painel.Parent != form)
        {
            painel = painel.Parent;
        }
        return (navegacaoControle, painel);
    }

    private void MostrarNavegacao()
    {
        var (navegacaoControle, painel) = NavegacaoOriginal();
        if (navegacaoControle != null)
        {
            navegacaoControle.Visible = true;
        }
        if (painel != null)
        {
            painel.Visible = true;
        }
    }

    private void Soltar()
    {
        if (form == null)
        {
            return;
        }
        // Remover restores the ribbon and panels while form is still set, before the status-bar
        // items are disposed.
        form.Shown -= Form_Shown;
        Remover();
        itemLayout?.Dispose();
        itemTema?.Dispose();
        itemLayout = null;
        itemTema = null;
        form = null;
    }

    private static string TextoTema()
    {
        return Aparencia.Escuro ? "Tema claro" : "Tema escuro";
    }

    private static SvgImage IconeTema()
    {
        return ImagemSvg(Aparencia.Escuro ? "Weather_Sunny" : "Weather_Moon");
    }

    /// <summary>
    /// The caption and icon name the theme a click switches to: in the dark theme the item reads
    /// "Tema claro" with the Weather_Sunny icon. The bar is invalidated so it repaints with the
    /// icon its IconeTema delegate now returns.
    /// </summary>
    private void AlternarTema()
    {
        Aparencia.Escuro = !Aparencia.Escuro;
        if (itemTema != null)
        {
            itemTema.Caption = TextoTema();
            itemTema.ImageOptions.SvgImage = IconeTema();
        }
        barra?.Invalidate();
    }

    /// <summary>
    /// Lazy pre-order walk: each control is yielded before all of its descendants.
    /// </summary>
    private static IEnumerable<Control> Todos(Control raiz)
    {
        foreach (Control filho in raiz.Controls)
        {
            yield return filho;
            foreach (Control c in Todos(filho))
            {
                yield return c;
            }
        }
    }

    /// <summary>
    /// Only items that are both active and enabled are shown or chosen.
    /// </summary>
    private static bool Ativo(ChoiceActionItem item)
    {
        return item.Active && item.Enabled;
    }

    /// <summary>
    /// Flattens the item tree in pre-order, each item before its descendants: A{B{C}}, D yields A,
    /// B, C, D.
    /// </summary>
    private static IEnumerable<ChoiceActionItem> Itens(IEnumerable<ChoiceActionItem> itens)
    {
        return itens.SelectMany(item => Itens(item.Items).Prepend(item));
    }

    /// <summary>
    /// Resolves the model's startup item id to an item in the action; returns null when there is no
    /// startup item or when the match has children or is inactive.
    /// </summary>
    private ChoiceActionItem ItemInicial(SingleChoiceAction acao)
    {
        string id = ((IModelApplicationNavigationItems)Application.Model).NavigationItems.StartupNavigationItem?.Id;
        if (id == null)
        {
            return null;
        }
        return Itens(acao.Items).FirstOrDefault(i => i.Id == id && i.Items.Count == 0 && Ativo(i));
    }

    private void Aplicar()
    {
        // Guards against applying twice or before Preparar has captured a form.
        if (form == null || barra != null)
        {
            return;
        }
        navegacao = Frame.GetController<ShowNavigationItemController>();
        SingleChoiceAction acao = navegacao?.ShowNavigationItemAction;
        if (acao == null)
        {
            return;
        }

        layoutAntes = form.Ribbon.CommandLayout;
        form.Ribbon.CommandLayout = CommandLayout.Simplified;

        BarAndDockingController controlador = ((BarManager)form.Ribbon.Manager).GetController();
        // The shared Default controller is left untouched; only a form-specific controller gets
        // compact mode off and ribbon-only touch UI, with old values saved first.
        if (controlador != null && controlador != BarAndDockingController.Default)
        {
            faixaLookAndFeel = controlador.LookAndFeel;
            compactoAntes = faixaLookAndFeel.CompactUIMode;
            faixaLookAndFeel.CompactUIMode = DefaultBoolean.False;
            RibbonOptionsTouch toque = form.Ribbon.OptionsTouch;
            toqueAntes = (toque.TouchUI, toque.AffectOnlyRibbon, WindowsFormsSettings.TouchScaleFactor);
            WindowsFormsSettings.TouchScaleFactor = EscalaFaixa;
            toque.AffectOnlyRibbon = true;
            toque.TouchUI = DefaultBoolean.True;
        }

        // Only a visible "viewPage" is hidden and remembered, so Remover never shows a page that
        // was hidden already.
        paginaExibir = form.Ribbon.Pages.Cast<RibbonPage>().FirstOrDefault(p => p.Name == "viewPage" && p.Visible);
        if (paginaExibir != null)
        {
            paginaExibir.Visible = false;
        }

        // The delegate lets the bar fetch the current theme icon whenever it needs one.
        barra = new BarraModulos { IconeTema = IconeTema };
        barra.ModuloEscolhido += Barra_ModuloEscolhido;
        barra.TemaClicado += (_, _) => AlternarTema();

        // Layout is suspended while the bar, docking order and panel contents change, then applied
        // in one pass by ResumeLayout(true).
        form.SuspendLayout();
        form.Controls.Add(barra);
        Control painel = NavegacaoOriginal().Item2;
        // The bar is docked beside the panel only when the panel sits directly on form; otherwise
        // Encaixar places it at the ribbon's z-index.
        painelLateral = painel?.Parent == form ? painel : null;
        Encaixar();
        // Later layout passes may reorder controls, so Form_Layout re-docks the bar when it ends
        // up inside the panel.
        form.Layout += Form_Layout;

        navegacaoOriginal.Clear();
        imagensPastas = new SvgImageCollection { ImageSize = new Size(16, 16) };
        setas = new SvgImageCollection { ImageSize = new Size(16, 16) };
        setas.Add("fechada", SvgImage.FromStream(new MemoryStream(Encoding.UTF8.GetBytes(SetaFechada))));
        setas.Add("aberta", SvgImage.FromStream(new MemoryStream(Encoding.UTF8.GetBytes(SetaAberta))));
        pastas = CriarPastas();

        // The original host panel is reused: its children are recorded and hidden, and the tree is
        // added inside a padded margin panel.
        if (painel != null)
        {
            painelPastas = painel;
            painel.Visible = true;
            foreach (Control filho in painel.Controls)
            {
                navegacaoOriginal.Add((filho, filho.Visible));
                filho.Visible = false;
            }
            margemPastas = new Panel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(MargemPastas, 0, 0, 0)
            };
            margemPastas.Controls.Add(pastas);
            // Colored once now, then again on every skin change until Remover unsubscribes.
            CorMargemPastas(this, EventArgs.Empty);
            UserLookAndFeel.Default.StyleChanged += CorMargemPastas;
            painel.Controls.Add(margemPastas);
            margemPastas.BringToFront();
        }
        form.ResumeLayout(true);

        // The startup leaf comes first, then the other active top-level items: with top-level
        // Visitas and Escolas plus a startup leaf, modulos is [inicio, Visitas, Escolas].
        inicio = ItemInicial(acao);
        modulos = acao.Items.Where(i => Ativo(i) && i != inicio).ToList();
        if (inicio != null)
        {
            modulos.Insert(0, inicio);
        }
        // Starts with no bar selection (-1); the calls below pick one.
        barra.Definir(modulos.Select(m => new BarraModulos.Modulo(m.Caption, Icone(m))).ToList(), -1);
        acao.SelectedItemChanged += Acao_SelectedItemChanged;

        // Opens the module whose caption matches Aparencia.Modulo, else the first non-startup
        // module.
        List<ChoiceActionItem> grupos = modulos.Where(m => m != inicio).ToList();
        if (grupos.Count > 0)
        {
            Preencher(grupos.Find(m => m.Caption == Aparencia.Modulo) ?? grupos[0]);
        }
        // Syncs with the current selection; if it belongs to no module, the bar still shows -1, so
        // the opened group is highlighted instead.
        Acao_SelectedItemChanged(acao, EventArgs.Empty);
        if (barra.Selecionado < 0 && grupoAberto != null)
        {
            barra.Selecionado = modulos.IndexOf(grupoAberto);
        }
    }

    /// <summary>
    /// WinForms docks controls from the back of the z-order to the front, so bringing the bar, then
    /// the panel, then Fill controls forward docks the bar at the edge first, the panel next to it,
    /// and Fill controls last in the remaining space.
    /// </summary>
    private void Encaixar()
    {
        if (painelLateral == null)
        {
            // Moving the bar to the ribbon's index pushes the ribbon one step back, so the ribbon
            // docks first and the bar sits below it.
            form.Controls.SetChildIndex(barra, form.Controls.GetChildIndex(form.Ribbon));
            return;
        }
        encaixando = true;
        try
        {
            barra.BringToFront();
            painelLateral.BringToFront();
            // MdiClient is skipped; ToList snapshots the list because BringToFront reorders the
            // collection during the loop.
            foreach (Control c in form.Controls.Cast<Control>()
                         .Where(c => c.Dock == DockStyle.Fill && c is not MdiClient)
                         .ToList())
            {
                c.BringToFront();
            }
        }
        finally
        {
            encaixando = false;
        }
    }

    /// <summary>
    /// True when the bar is in front of the side panel, which means it docks after the panel, on
    /// its inner side.
    /// </summary>
    private bool BarraPorDentro()
    {
        return barra != null
            && painelLateral?.Parent == form
            && form.Controls.GetChildIndex(barra) < form.Controls.GetChildIndex(painelLateral);
    }

    private void Form_Layout(object sender, LayoutEventArgs e)
    {
        // BeginInvoke needs a created handle and moves the reorder out of the current layout pass;
        // the condition is checked again because state may change before the callback runs.
        if (!encaixando && form.IsHandleCreated && BarraPorDentro())
        {
            form.BeginInvoke(new Action(() =>
            {
                if (BarraPorDentro())
                {
                    Encaixar();
                }
            }));
        }
    }

    private void CorMargemPastas(object sender, EventArgs e)
    {
        if (margemPastas != null)
        {
            // Fills the padding strip with the skin's window color.
            margemPastas.BackColor = LookAndFeelHelper.GetSystemColor(UserLookAndFeel.Default, SystemColors.Window);
        }
    }

    /// <summary>
    /// The arrows come from setas as the select image list and the folder icons from the state
    /// image list; built-in expand buttons and root lines are hidden, so the arrows alone show
    /// expansion.
    /// </summary>
    private TreeList CriarPastas()
    {
        var lista = new TreeList
        {
            Dock = DockStyle.Fill,
            BorderStyle = BorderStyles.NoBorder,
            TreeLevelWidth = Recuo,
            ViewStyle = TreeListViewStyle.TreeList,
            SelectImageList = setas,
            StateImageList = imagensPastas,
            RowHeight = 28
        };
        lista.Columns.Add(new TreeListColumn { Caption = "Item", Visible = true, VisibleIndex = 0 });
        lista.OptionsBehavior.Editable = false;
        lista.OptionsBehavior.AutoNodeHeight = false;
        lista.OptionsView.ShowButtons = false;
        lista.OptionsView.ShowRoot = false;
        lista.AfterExpand += (_, e) => Seta(e.Node);
        lista.AfterCollapse += (_, e) => Seta(e.Node);
        lista.OptionsView.ShowColumns = false;
        lista.OptionsView.ShowIndicator = false;
        lista.OptionsView.ShowHorzLines = false;
        lista.OptionsView.ShowVertLines = false;
        lista.OptionsView.FocusRectStyle = DrawFocusRectStyle.None;
        lista.OptionsSelection.EnableAppearanceFocusedCell = false;
        lista.MouseClick += Pastas_MouseClick;
        lista.KeyDown += Pastas_KeyDown;
        return lista;
    }

    /// <summary>
    /// Index 1 for expanded parents, 0 for collapsed parents, and -1 for leaves, which hides the
    /// arrow.
    /// </summary>
    private static void Seta(TreeListNode no)
    {
        no.ImageIndex = no.SelectImageIndex = no.HasChildren ? (no.Expanded ? 1 : 0) : -1;
    }

    /// <summary>
    /// True when item is raiz itself or any descendant of it.
    /// </summary>
    private static bool Contem(ChoiceActionItem raiz, ChoiceActionItem item)
    {
        return raiz == item || raiz.Items.Any(filho => Contem(filho, item));
    }

    /// <summary>
    /// Icons are cached by image name, and each index equals its key's position because icons are
    /// only appended: the first new name gets 0, and later lookups reuse it. Missing or non-SVG
    /// images give -1, meaning no icon.
    /// </summary>
    private int Imagem(ChoiceActionItem item)
    {
        if (string.IsNullOrEmpty(item.ImageName))
        {
            return -1;
        }
        int indice = imagensPastas.Keys.ToList().IndexOf(item.ImageName);
        if (indice >= 0)
        {
            return indice;
        }
        var info = ImageLoader.Instance.GetImageInfo(item.ImageName);
        if (!info.IsSvgImage)
        {
            return -1;
        }
        imagensPastas.Add(item.ImageName, SvgImage.FromStream(new MemoryStream(info.ImageBytes)));
        return imagensPastas.Count - 1;
    }

    /// <summary>
    /// Rebuilds the tree for one module, skipping inactive items and the startup leaf, with every
    /// node expanded, then focuses the current selection if it is in this module.
    /// </summary>
    private void Preencher(ChoiceActionItem modulo)
    {
        void Incluir(IEnumerable<ChoiceActionItem> itens, TreeListNode pai)
        {
            foreach (ChoiceActionItem item in itens.Where(i => Ativo(i) && i != inicio))
            {
                TreeListNode no = pastas.AppendNode(new object[] { item.Caption }, pai);
                no.Tag = item;
                no.StateImageIndex = Imagem(item);
                Incluir(item.Items, no);
                // Expanded after its children are appended, then Seta picks the arrow that
                // matches.
                no.Expanded = true;
                Seta(no);
            }
        }

        grupoAberto = modulo;
        // Unbound load batches the node additions; the finally ends it even if building fails.
        pastas.BeginUnboundLoad();
        try
        {
            pastas.Nodes.Clear();
            Incluir(modulo.Items, null);
        }
        finally
        {
            pastas.EndUnboundLoad();
        }
        MarcarAberto(navegacao.ShowNavigationItemAction.SelectedItem);
    }

    /// <summary>
    /// A group without Data toggles open or closed; any other item executes the navigation action.
    /// </summary>
    private void Abrir(TreeListNode no)
    {
        if (no?.Tag is not ChoiceActionItem item || sincronizando)
        {
            return;
        }
        if (item.Data == null && item.Items.Count > 0)
        {
            no.Expanded = !no.Expanded;
            return;
        }
        navegacao.ShowNavigationItemAction.DoExecute(item);
    }

    private void Pastas_MouseClick(object sender, MouseEventArgs e)
    {
        TreeListHitInfo info = pastas.CalcHitInfo(e.Location);
        if (e.Button != MouseButtons.Left || info.Node == null)
        {
            return;
        }
        // A click on the arrow image of a parent toggles it, even when that item has Data; any
        // other left click opens the node.
        if (info.HitInfoType == HitInfoType.SelectImage && info.Node.HasChildren)
        {
            info.Node.Expanded = !info.Node.Expanded;
            return;
        }
        Abrir(info.Node);
    }

    private void Pastas_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Enter)
        {
            Abrir(pastas.FocusedNode);
        }
    }

    /// <summary>
    /// Maps the action's selection to the bar and tree. The startup leaf selects its own entry and
    /// clears tree focus. Any other item finds the first module that contains it: if that module is
    /// not the open one, Selecionar rebuilds the tree, whose Preencher also focuses the node. An
    /// item in no module leaves everything as is.
    /// </summary>
    private void Acao_SelectedItemChanged(object sender, EventArgs e)
    {
        ChoiceActionItem item = navegacao.ShowNavigationItemAction.SelectedItem;
        if (item != null && item == inicio)
        {
            barra.Selecionado = modulos.IndexOf(inicio);
            MarcarAberto(null);
            return;
        }
        int indice = item == null ? -1 : modulos.FindIndex(m => m != inicio && Contem(m, item));
        if (indice < 0)
        {
            return;
        }
        if (modulos[indice] != grupoAberto)
        {
            Selecionar(indice);
            return;
        }
        barra.Selecionado = indice;
        MarcarAberto(item);
    }

    private void MarcarAberto(ChoiceActionItem item)
    {
        // A null item, or one not in the tree, clears both focus and selection.
        TreeListNode no = item == null ? null : pastas.FindNode(n => n.Tag == item);
        sincronizando = true;
        try
        {
            pastas.FocusedNode = no;
            if (no == null)
            {
                pastas.Selection.Clear();
            }
        }
        finally
        {
            sincronizando = false;
        }
    }

    /// <summary>
    /// Undoes Aplicar step by step; each step checks its saved field, so the method is safe to call
    /// when nothing was applied.
    /// </summary>
    private void Remover()
    {
        if (barra == null)
        {
            return;
        }
        if (navegacao?.ShowNavigationItemAction != null)
        {
            navegacao.ShowNavigationItemAction.SelectedItemChanged -= Acao_SelectedItemChanged;
        }
        barra.ModuloEscolhido -= Barra_ModuloEscolhido;
        form.Layout -= Form_Layout;
        painelLateral = null;
        form.Controls.Remove(barra);
        barra.Dispose();
        barra = null;

        if (pastas != null)
        {
            pastas.Parent?.Controls.Remove(pastas);
            pastas.Dispose();
            pastas = null;
        }
        if (margemPastas != null)
        {
            UserLookAndFeel.Default.StyleChanged -= CorMargemPastas;
            margemPastas.Parent?.Controls.Remove(margemPastas);
            margemPastas.Dispose();
            margemPastas = null;
        }
        imagensPastas?.Dispose();
        imagensPastas = null;
        setas?.Dispose();
        setas = null;

        foreach (var (controle, visivel) in navegacaoOriginal)
        {
            // The hidden panel children get back the visibility recorded by Aplicar before
            // MostrarNavegacao shows the original navigation.
            controle.Visible = visivel;
        }
        navegacaoOriginal.Clear();
        painelPastas = null;
        MostrarNavegacao();

        if (paginaExibir != null)
        {
            paginaExibir.Visible = true;
        }
        paginaExibir = null;

        if (layoutAntes is CommandLayout layout)
        {
            form.Ribbon.CommandLayout = layout;
        }
        layoutAntes = null;

        // Deconstructs only when a tuple was saved, that is, when a dedicated controller was
        // adjusted.
        if (toqueAntes is var (toqueUI, apenasFaixa, escala))
        {
            form.Ribbon.OptionsTouch.TouchUI = toqueUI;
            form.Ribbon.OptionsTouch.AffectOnlyRibbon = apenasFaixa;
            WindowsFormsSettings.TouchScaleFactor = escala;
        }
        toqueAntes = null;

        if (faixaLookAndFeel != null)
        {
            faixaLookAndFeel.CompactUIMode = compactoAntes;
        }
        faixaLookAndFeel = null;

        // State is reset so a later Aplicar starts fresh.
        modulos = new List<ChoiceActionItem>();
        inicio = null;
        grupoAberto = null;
        navegacao = null;
    }

    /// <summary>
    /// Clicking the module that is already selected toggles the folder panel; any other module
    /// shows the panel and switches to it.
    /// </summary>
    private void Barra_ModuloEscolhido(object sender, int indice)
    {
        if (indice == barra.Selecionado && painelPastas != null)
        {
            painelPastas.Visible = !painelPastas.Visible;
            return;
        }
        if (painelPastas != null)
        {
            painelPastas.Visible = true;
        }
        Selecionar(indice);
    }

    /// <summary>
    /// Out-of-range indexes are ignored. The startup entry executes its item only if it is not
    /// already selected, and the tree stays as is. Any other module rebuilds the tree and stores
    /// its caption in Aparencia.Modulo, which Aplicar reads back.
    /// </summary>
    private void Selecionar(int indice)
    {
        if (indice < 0 || indice >= modulos.Count)
        {
            return;
        }
        barra.Selecionado = indice;
        if (modulos[indice] == inicio)
        {
            if (navegacao.ShowNavigationItemAction.SelectedItem != inicio)
            {
                navegacao.ShowNavigationItemAction.DoExecute(inicio);
            }
            return;
        }
        Preencher(modulos[indice]);
        Aparencia.Modulo = modulos[indice].Caption;
    }

    private static SvgImage Icone(ChoiceActionItem modulo)
    {
        // Looks up Icones by Id, then by Caption, falling back to the item's own ImageName; the
        // first name that resolves to an SVG wins, or null if neither does.
        string nome = Icones.GetValueOrDefault(modulo.Id ?? string.Empty)
            ?? Icones.GetValueOrDefault(modulo.Caption ?? string.Empty);
        return new[] { nome, modulo.ImageName }
            .Select(ImagemSvg)
            .FirstOrDefault(i => i != null);
    }

    /// <summary>
    /// Tries the DevExpress SVG gallery by file name first, then XAF's ImageLoader; only SVG images
    /// are accepted, anything else returns null.
    /// </summary>
    private static SvgImage ImagemSvg(string nome)
    {
        if (string.IsNullOrEmpty(nome))
        {
            return null;
        }
        if (Galeria.Value.TryGetValue(nome, out string recurso))
        {
            SvgImage imagem = ImageResourceCache.Default.GetSvgImage(recurso);
            if (imagem != null)
            {
                return imagem;
            }
        }
        var info = ImageLoader.Instance.GetImageInfo(nome);
        if (!info.IsSvgImage)
        {
            return null;
        }
        return SvgImage.FromStream(new MemoryStream(info.ImageBytes));
    }

    /// <summary>
    /// Case-insensitive keys, matched against a navigation item's Id or Caption; the values are
    /// gallery file names.
    /// </summary>
    private static readonly Dictionary<string, string> Icones = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["Inicio"] = "gauges",
        ["Visitas"] = "meeting",
        ["Apoio"] = "productquickshippments",
        ["Eventos"] = "adateoccuring",
        ["Escolas"] = "emr",
        ["Sistema"] = "scatterchartlabeloptions"
    };

    /// <summary>
    /// Built once on first use: "svgimages/x/y.svg" maps to key "y", and when two paths share a
    /// file name the first key wins.
    /// </summary>
    private static readonly Lazy<Dictionary<string, string>> Galeria = new Lazy<Dictionary<string, string>>(() =>
        ImageResourceCache.Default.GetAllResourceKeys()
            .Where(k => k.StartsWith("svgimages/", StringComparison.OrdinalIgnoreCase)
                     && k.EndsWith(".svg", StringComparison.OrdinalIgnoreCase))
            .GroupBy(Path.GetFileNameWithoutExtension, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase));
}
