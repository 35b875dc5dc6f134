/*
 * Audits detail view widths. It builds the application on a throwaway SQLite file, then opens each
 * detail view model, in Id order, on an off-screen form as wide as the limit and reads the minimum
 * width its layout asks for. Each view that needs more than the limit, or that throws, adds a line
 * to a text report that ends with a totals line. The report is written whatever happens, and the
 * return value is 0 only when no view had a problem.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Win;
using DevExpress.LookAndFeel;
using DevExpress.Persistent.Base;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using System.Drawing;
using System.Text;
using System.Linq;

namespace CircuitManager.Win;

public static class AuditoriaLayout
{
    private const int LarguraPadrao = 1100;

    // Telas que o proprio XAF abre sobre outra, copiando os dados do anfitriao: nao tem
    // objeto proprio para dar a elas.
    private static readonly HashSet<string> SoAbremNoFluxo =
    [
        "CircuitLogonParameters_DetailView",
        "XafWizardParameters_DetailView"
    ];

    public static int Executar(string arquivoRelatorio, int larguraMaxima)
    {
        if (larguraMaxima <= 0)
        {
            larguraMaxima = LarguraPadrao;
        }

        var relatorio = new StringBuilder();
        // A new guid per run gives each audit its own empty database file in the temp folder.
        string arquivoBanco = Path.Combine(Path.GetTempPath(), $"AuditoriaLayout-{Guid.NewGuid():N}.db");
        int problemas = 0;
        int medidas = 0;

        try
        {
            // Set before the application is built, so the views are created and measured under
            // this skin.
            UserLookAndFeel.Default.SetSkinStyle(SkinStyle.WXICompact);

            WinApplication application = ApplicationBuilder.BuildApplication(
                $"XpoProvider=SQLite;Data Source={arquivoBanco}");
            application.Security = null;
            application.Setup();

            foreach (IModelDetailView modelo in application.Model.Views.OfType<IModelDetailView>()
                .OrderBy(v => v.Id))
            {
                // Views with no model class type, and the listed ones, are skipped and not counted
                // as measured.
                if (modelo.ModelClass?.TypeInfo?.Type == null || SoAbremNoFluxo.Contains(modelo.Id))
                {
                    continue;
                }

                try
                {
                    int minimo = Medir(application, modelo, larguraMaxima);
                    medidas++;

                    // Only a strictly larger width is a problem: with the default 1100, a view
                    // needing 1180 px is reported and one needing exactly 1100 is not.
                    if (minimo > larguraMaxima)
                    {
                        problemas++;
                        relatorio.AppendLine($"ESTOURA  {modelo.Id}: precisa de {minimo} px");
                    }
                }
                catch (Exception exception)
                {
                    // A failing view is reported and counted, and the loop goes on to the next
                    // one.
                    problemas++;
                    relatorio.AppendLine($"ERRO     {modelo.Id}: {exception.GetType().Name}: {exception.Message}");
                }
            }

            relatorio.AppendLine($"{medidas} telas medidas, limite de {larguraMaxima} px, {problemas} problema(s).");
            // Exit code: 0 when every measured view fits, 1 otherwise.
            return problemas == 0 ? 0 : 1;
        }
        catch (Exception exception)
        {
            relatorio.AppendLine($"A auditoria falhou: {exception}");
            return 1;
        }
        finally
        {
            File.WriteAllText(arquivoRelatorio, relatorio.ToString());

            try
            {
                File.Delete(arquivoBanco);
            }
            catch (IOException)
            {
                // Banco ainda trancado: o arquivo temporario fica para tras.
            }
        }
    }

    // Monta a tela inteira sobre um objeto vazio e le, no LayoutControl que o XAF cria,
    // a largura que o conteudo pede.
    private static int Medir(WinApplication application, IModelDetailView modelo, int larguraMaxima)
    {
        Type tipo = modelo.ModelClass.TypeInfo.Type;
        IObjectSpace objectSpace = application.CreateObjectSpace(tipo);

        object objeto = null;
        // Abstract types cannot be instantiated, so their views are built with a null object.
        if (!tipo.IsAbstract)
        {
            try
            {
                objeto = objectSpace.CreateObject(tipo);
            }
            catch (Exception)
            {
                // Tipo que o XAF nao materializa sozinho: a tela abre sem objeto, como vazia.
            }
        }

        DevExpress.ExpressApp.DetailView detailView =
            application.CreateDetailView(objectSpace, modelo.Id, true, objeto);

        using (Frame frame = application.CreateFrame(TemplateContext.View))
        {
            frame.SetView(detailView);
            detailView.CreateControls();

            Control conteudo = (Control)detailView.Control;

            // Placed manually far off screen and kept off the taskbar; its client width equals the
            // limit, so the layout is arranged at the width under test.
            var form = new XtraForm
            {
                StartPosition = FormStartPosition.Manual,
                Location = new Point(-5000, -5000),
                ClientSize = new Size(larguraMaxima, 830),
                ShowInTaskbar = false
            };

            using (form)
            {
                conteudo.Dock = DockStyle.Fill;
                form.Controls.Add(conteudo);
                form.Show();
                // Lets pending messages run so the layout has arranged itself before its size is
                // read.
                Application.DoEvents();

                // Content that is not a LayoutControl reads as 0, which never exceeds the limit.
                int largura = conteudo is LayoutControl layout ? layout.Root.MinSize.Width : 0;

                // Taken off the form before closing, because closing a shown modeless form
                // disposes it along with the controls it contains.
                form.Controls.Remove(conteudo);
                form.Close();
                return largura;
            }
        }
    }
}
