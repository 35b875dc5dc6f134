// Stand-in for DevExpress bar codes (DevExpress.BarCodes) and the namespaces the project only imports
// (DevExpress.CodeParser, DevExpress.Office.Crypto, DevExpress.Office.DigitalSignatures).
namespace DevExpress.BarCodes
{
    public enum Symbology { QRCode }
    public enum QRCodeCompactionMode { Byte }
    public enum QRCodeErrorLevel { H }

    public class QRCodeOptions
    {
        public QRCodeCompactionMode CompactionMode { get; set; }
        public QRCodeErrorLevel ErrorLevel { get; set; }
        public bool ShowCodeText { get; set; } = true;
    }

    public class BarCodeOptions
    {
        public QRCodeOptions QRCode { get; } = new();
    }

    /// <summary>A bar code's settings; drawing its image comes with the documents job.</summary>
    public class BarCode
    {
        public Symbology Symbology { get; set; }
        public string CodeText { get; set; }
        public byte[] CodeBinaryData { get; set; }
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public float RotationAngle { get; set; }
        public BarCodeOptions Options { get; } = new();
        public float DpiX { get; set; }
        public float DpiY { get; set; }
        public double Module { get; set; }
        /// <summary>
        /// Reading the image throws NotImplementedException in this stub, unlike DevExpress, where
        /// it returns the bar code drawn from these settings.
        /// </summary>
        public Image BarCodeImage => throw new NotImplementedException();
    }
}

namespace DevExpress.CodeParser { internal static class NamespaceMarker { } }

namespace DevExpress.Office.Crypto { internal static class NamespaceMarker { } }

namespace DevExpress.Office.DigitalSignatures { internal static class NamespaceMarker { } }
