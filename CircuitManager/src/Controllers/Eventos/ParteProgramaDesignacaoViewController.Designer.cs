using System.ComponentModel;

namespace CircuitManager.Controllers.Eventos {
    partial class ParteProgramaDesignacaoViewController {
        private IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    
        private void InitializeComponent() {
            this.components = new Container();
        }
    }
}
