using System;

namespace CircuitManager.Forms;

/// <summary>Visualizador de PDF do programa, para um arquivo ou uma pasta. Ainda por fazer.</summary>
public class PDFViewerForm : Form
{
    public PDFViewerForm(string fileOrFolder) => throw new NotImplementedException();
}
