using System;
using System.Collections.Generic;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Cartoes;
using CircuitManager.Module.Models;

namespace CircuitManager.Forms;

/// <summary>Assistente de análise dos cartões da visita. Ainda por fazer.</summary>
public class AnaliseCartoes : Form
{
    public AnaliseCartoes(Visita visita) => throw new NotImplementedException();

    public IEnumerable<Etiqueta> Etiquetas => throw new NotImplementedException();

    public LancamentosImportados? Lancamentos => throw new NotImplementedException();
}
