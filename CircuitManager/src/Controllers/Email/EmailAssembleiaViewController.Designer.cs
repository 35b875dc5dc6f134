using System.ComponentModel;
using DevExpress.ExpressApp;

namespace CircuitManager.Controllers.Email {
    partial class EmailAssembleiaViewController {
        private IContainer components = null;
        private void InitializeComponent() {
            components = new Container();
        }
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
