namespace CircuitManager.Forms {
  partial class Donate {
    /// <summary>Variável de designer necessária.</summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>Limpar os recursos que estão sendo usados.</summary>
    /// <param name="disposing">true se for necessário descartar os recursos gerenciados; caso contrário, false.</param>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Código gerado pelo Windows Form Designer

    /// <summary>
    /// Método necessário para suporte ao Designer - não modifique 
    /// o conteúdo deste método com o editor de código.
    /// </summary>
    private void InitializeComponent() {
      components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Donate));
      svgImageCollection1 = new DevExpress.Utils.SvgImageCollection(components);
      ((System.ComponentModel.ISupportInitialize)(svgImageCollection1)).BeginInit();
      SuspendLayout();
      // 
      // svgImageCollection1
      // 
      svgImageCollection1.Add("profile-photo", (DevExpress.Utils.Svg.SvgImage)resources.GetObject("svgImageCollection1.profile-photo"));
      svgImageCollection1.Add("qrcode", (DevExpress.Utils.Svg.SvgImage)resources.GetObject("svgImageCollection1.qrcode"));
      // 
      // Donate
      // 
      AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      ClientSize = new System.Drawing.Size(980, 762);
      Font = new System.Drawing.Font("Segoe UI", 8.25F);
      IconOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("Donate.IconOptions.SvgImage");
      MinimizeBox = false;
      Name = "Donate";
      ShowInTaskbar = false;
      StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      Text = "Apoie o desenvolvedor";
      ((System.ComponentModel.ISupportInitialize)(svgImageCollection1)).EndInit();
      ResumeLayout(false);

    }

    #endregion
  }
}
