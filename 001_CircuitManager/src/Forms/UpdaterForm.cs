using System;
using System.Collections.Generic;
using CircuitManager.Helpers;

namespace CircuitManager.Forms;

/// <summary>Mostra as notas da versão disponível e pede a atualização. Ainda por fazer.</summary>
public class UpdaterForm : Form
{
    public UpdaterForm(UpdateRelease asset, List<UpdateRelease> releases) => throw new NotImplementedException();
}
