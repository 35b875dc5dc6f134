using System;
using System.Windows.Forms;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Templates;
using CircuitManager.Module.BusinessObjects;

namespace CircuitManager.Controllers.Email
{
    /// <summary>
    /// Controller para ajustar um tamanho fixo à janela de e-mail da Visita,
    /// sem alterar a fonte ou o texto do HtmlPropertyEditor.
    /// </summary>
    public class CustomWindowSizeController : ViewController
    {
        protected override void OnActivated()
        {
            base.OnActivated();

            // Only detail views of EnviosVisita get the fixed size; every other view leaves the
            // frame untouched.
            if (View is DetailView detailView && detailView.ObjectTypeInfo.Type == typeof(EnviosVisita))
            {
                // Only a Window frame raises TemplateChanged, so views shown in other frames are
                // not resized.
                if (Frame is Window window)
                {
                    // Adiciona um manipulador para redimensionar a janela da EnviosVisita
                    window.TemplateChanged += Window_TemplateChanged;
                }
            }
        }

        private void Window_TemplateChanged(object sender, EventArgs e)
        {
            IWindowTemplate template = ((Window)sender).Template;

            // Templates that are not a Form are ignored, so no size is applied to them.
            if (template is Form form)
            {
                // The size is set when the form's handle is created rather than when the template
                // is assigned.
                form.HandleCreated += (s, args) =>
                {
                    AdjustFormSize(form);
                };
            }
        }

        private void AdjustFormSize(Form form)
        {
            // Ajusta o formulário para o tamanho desejado
            form.Width = 900;  // Exemplo de largura fixa
            form.Height = 600; // Exemplo de altura fixa
        }

        protected override void OnDeactivated()
        {
            // Frame is read before the base call so the same window that was subscribed is
            // unsubscribed.
            if (Frame is Window window)
            {
                // Remove o manipulador para evitar memory leaks
                window.TemplateChanged -= Window_TemplateChanged;
            }
            base.OnDeactivated();
        }
    }
}
